/*
 * Covers the screens around play: the app rater and its start-up rules, version comparison, the
 * stats, paylines, menu and settings screens, machine themes and fonts, TV pad navigation, and
 * lobby decorations. restartWith runs a change through a real save and reload, so start-up logic
 * sees it as a returning player's data. The TV cases add the leanback feature to the static
 * AndroidDevice.Features list and clear it at the end, because later starts read the same list.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J22 app rater, J23 stats, J24 paylines, J25 themes, J26 menus, J27 settings, J31 decorations.</summary>
public class ScreensTests
{
    /// <summary>
    /// Starts once on a fresh data directory, applies the change to Game.State, forces a save, then
    /// starts again on the same directory. The returned host therefore began from the saved data.
    /// </summary>
    static Host restartWith(Action<SlotPlayerData> change)
    {
        var dir = Game.NewDataDir();
        Game.Start(dir);
        change(Game.State);
        SaveDataMgr.Inst.ForceSave();
        return Game.Start(dir);
    }

    [Fact]
    public void TheRaterPromptsAfterEnoughDaysAndSpinsAndTheStarsChooseTheAnswer()
    {
        // Two days and 20 spins are not yet enough: no popup appears and the day count is
        // unchanged.
        var host = restartWith(s => { s.DaysSinceShownAppRater = 2; s.TotalSpins = 20; });
        Assert.Null(host.Find("RaterPopup"));
        Assert.Equal(2, Game.State.DaysSinceShownAppRater);

        // Backdating the saved "t" time by one day makes start-up count a new day, so 2 becomes 3.
        // With 20 spins the popup then shows and the count resets to 3-5, that is -2.
        host = restartWith(s => { s.DaysSinceShownAppRater = 2; s.TotalSpins = 20; s.Data["t"] = DateTime.UtcNow.AddDays(-1).Ticks; });
        Assert.NotNull(host.Find("RaterPopup"));
        Assert.Equal(3 - 5, Game.State.DaysSinceShownAppRater);

        // Three days with 19 spins stays silent, because 20 spins is the threshold.
        host = restartWith(s => { s.DaysSinceShownAppRater = 3; s.TotalSpins = 19; });
        Assert.Null(host.Find("RaterPopup"));

        host = restartWith(s => { s.DaysSinceShownAppRater = 3; s.TotalSpins = 20; });
        Assert.NotNull(host.Find("RaterPopup"));
        Assert.Equal(3 - 5, Game.State.DaysSinceShownAppRater);
        // Showing the popup records the running version 1.3 as the last shown version.
        Assert.Equal("1.3", Game.State.LastAppRaterShownVersion);

        // Stars up to the clicked one turn yellow and later ones gray. A rating of 2 offers
        // feedback, a 5 removes that button, and RateApp opens the store page.
        host.Run("click Star2");
        Assert.Equal(Color.yellow, host.Find("Star2").GetComponent<Image>().color);
        Assert.Equal(Color.gray, host.Find("Star3").GetComponent<Image>().color);
        Assert.NotNull(host.Find("SendFeedback"));
        host.Run("click Star5");
        Assert.Null(host.Find("SendFeedback"));
        host.Run("click RateApp");
        Assert.Contains("market://details?id=com.lordalia.slots", Application.OpenedUrls);
    }

    [Fact]
    public void AnUpdateFromAnOlderVersionPromptsAndATvGetsTheAdvertInstead()
    {
        // A last-shown version older than the running one prompts again on start.
        var host = restartWith(s => s.LastAppRaterShownVersion = "1.2");
        Assert.NotNull(host.Find("RaterPopup"));

        var dir = Game.NewDataDir();
        Game.Start(dir);
        Game.State.LastAppRaterShownVersion = "1.0.2";
        SaveDataMgr.Inst.ForceSave();
        // With the TV feature present, the same older version shows the advert popup and not the
        // rater.
        AndroidDevice.Features.Add("android.software.leanback");
        host = Game.Start(dir);
        Assert.NotNull(host.Find("AdvertPopup"));
        Assert.Null(host.Find("RaterPopup"));
        AndroidDevice.Features.Clear();
    }

    [Fact]
    public void VersionsCompareNumberByNumber()
    {
        // Parts compare as numbers, so "1.10" is above 1.3. A version with an extra part, as 1.0
        // against "1.0.1", is lower, while 0.6 is not above "0.6.0".
        Assert.True("1.0.2" < TrackedBundleVersion.Version_1_1);
        Assert.True("1.10" > TrackedBundleVersion.Version_1_3);
        Assert.False("1.3" < TrackedBundleVersion.Current);
        Assert.True(TrackedBundleVersion.Version_1_0 < "1.0.1");
        Assert.False(TrackedBundleVersion.Version_0_6 > "0.6.0");
    }

    [Fact]
    public void StatsShowSpinsWinningsAndTheLargestWin()
    {
        var host = Game.EnterMachine(Game.Start(), 1);
        host.Run("click SpinButton");
        host.Run("wait 6");
        host.Run("click MenuButton");
        host.Run("click StatsButton");
        host.Run("wait 0.3");
        var screen = host.Show();
        Assert.Contains("TotalSpins: 1", screen);
        // Both money lines use the same CashDisplay formatting as the state values they show.
        Assert.Contains("LifetimeWinnings: " + CashDisplay.FormatCash(Game.State.TotalWinnings), screen);
        Assert.Contains("LargestWin: " + CashDisplay.FormatCash(Game.State.BiggestWin), screen);
    }

    [Fact]
    public void ThePaylinesScreenShowsANumberedPictureForEveryPayline()
    {
        var host = Game.EnterMachine(Game.Start(), 1);
        host.Run("click PaylinesButton");
        var displays = host.Scene.PaylinesInfo.GetComponentsInChildren<SinglePaylineDisplay>();
        // Machine 1 has nine paylines numbered from 1, so the ninth display reads "9".
        Assert.Equal(9, displays.Length);
        Assert.Equal("9", displays[8].LineNumberLabelUI.text);
        var picture = (Texture2D)displays[3].DisplayUI.texture;
        // The picture sizes are asserted as sums: 2*2+4*1+5*6 = 38 pixels wide for five reels, and
        // 2*2+2*1+3*4 = 18 high for three rows.
        Assert.Equal(2 * 2 + 4 * 1 + 5 * 6, picture.width);
        Assert.Equal(2 * 2 + 2 * 1 + 3 * 4, picture.height);
    }

    [Fact]
    public void PaylinePicturesColourTheActiveCellOfEachReelFromTheBottomRow()
    {
        Game.Start();
        // Traced from the pixel checks, reel 0's cell 0 is yellow at (3,3), reel 1's cell 1 at
        // (10,8) and reel 2's cell 2 at (17,13). Each reel therefore steps 7 pixels right and each
        // cell 5 up from the bottom. Reel 0's unused cell at (3,8) is gray, and (0,0) and (8,3),
        // outside any cell, are white.
        var picture = PaylineTextureRenderer.GetInstance().GetImage(3, new[] { 0, 1, 2, 1, 0 }, true);
        Color32 white = Color.white, yellow = Color.yellow, gray = Color.gray;
        Assert.Equal(white, (Color32)picture.GetPixel(0, 0));
        Assert.Equal(yellow, (Color32)picture.GetPixel(3, 3));
        Assert.Equal(gray, (Color32)picture.GetPixel(3, 8));
        Assert.Equal(yellow, (Color32)picture.GetPixel(10, 8));
        Assert.Equal(yellow, (Color32)picture.GetPixel(17, 13));
        Assert.Equal(white, (Color32)picture.GetPixel(8, 3));
        // With the active flag false the path cell is gray too, and a cell index of 3 makes
        // GetImage return null.
        var locked = PaylineTextureRenderer.GetInstance().GetImage(3, new[] { 0, 1, 2, 1, 0 }, false);
        Assert.Equal(gray, (Color32)locked.GetPixel(3, 3));
        Assert.Null(PaylineTextureRenderer.GetInstance().GetImage(3, new[] { 0, 3, 0, 0, 0 }, true));
    }

    [Fact]
    public void AMachineThemeSetsSpritesButtonsMusicAndScatterAndTheNextMachineResetsIt()
    {
        var host = Game.Start();
        // BetUp is held before entering any machine so its scene sprite can be compared after
        // themes have changed it.
        var betUp = host.Scene.Machine.GetComponentsInChildren<Button>(true).First(b => b.name == "BetUp");
        var sceneSprite = betUp.image.sprite;
        Game.EnterMachine(host, 1);
        // Machine 1's theme gives sprite-swap buttons, its background, its own music and the wheel
        // scatter image, which the scatter icon shows as well.
        host.Run("wait 3");
        Assert.Equal("fruit-background", host.Find("MachineBackground").GetComponent<Image>().sprite.name);
        Assert.Equal(Selectable.Transition.SpriteSwap, betUp.transition);
        Assert.Equal("button-up-pressed", betUp.spriteState.pressedSprite.name);
        Assert.Equal("fruit", host.Find("Music").GetComponent<AudioSource>().clip.name);
        Assert.Equal("wheel-scatter", host.Scene.Mach.Defs.ScatterSymbolImage.name);
        Assert.Equal("wheel-scatter", host.Find("ScatterIcon").GetComponent<Image>().sprite.name);

        host.Run("key Escape");
        // Machine 2 turns BetUp back to colour tint and animates the background over two frames.
        Game.EnterMachine(host, 2);
        host.Run("wait 3");
        Assert.Equal(Selectable.Transition.ColorTint, betUp.transition);
        var frames = host.Find("MachineBackground").GetComponent<ImageAnimator>().AnimationFrames;
        Assert.Equal(new[] { "gems-background", "gems-background-2" }, frames.Select(f => f.name));
        Assert.Equal("gems", host.Find("Music").GetComponent<AudioSource>().clip.name);
        Assert.Equal("pachinko-scatter", host.Scene.Mach.Defs.ScatterSymbolImage.name);

        host.Run("key Escape");
        Game.EnterMachine(host, 1);
        // Returning to machine 1 removes the animator that machine 2 added.
        Assert.Null(host.Find("MachineBackground").GetComponent<ImageAnimator>());

        // A button animated by one theme and given sprite states by the next shows the states only.
        host.Run("call MachineTheme SlotMachThemeReplacer.SetTheme {\"BetUp\":[\"ui/button-up\",\"ui/button-up-lit\",\"ui/button-up\",\"ui/button-up-lit\",\"ui/button-up\"]}");
        host.Run("wait 1");
        // Five paths give the button an animator with five frames; the following single path must
        // then leave the pressed sprite as the override.
        Assert.Equal(5, betUp.GetComponent<ImageAnimator>().AnimationFrames.Length);
        host.Run("call MachineTheme SlotMachThemeReplacer.SetTheme {\"BetUp\":[\"ui/button-up-pressed\"]}");
        host.Run("wait 1");
        Assert.Equal("button-up-pressed", betUp.image.overrideSprite.name);

        // A theme without the button leaves it as the scene made it.
        host.Run("call MachineTheme SlotMachThemeReplacer.SetTheme {}");
        Assert.Same(sceneSprite, betUp.image.sprite);
    }

    [Fact]
    public void AThemeFontRecoloursAndScalesTheTexts()
    {
        var host = Game.Start();
        var bet = host.Scene.Machine.GetComponentsInChildren<Text>(true).First(t => t.name == "BetText");
        // The scene's font, size, colour and position are captured as one tuple before any theme
        // touches them.
        var sceneLook = (bet.font, bet.fontSize, bet.color, bet.rectTransform.anchoredPosition);
        // Reaching level 4's XP lets machine 3, locked at start, be entered; LevelUpOk closes the
        // level-up popup first.
        Game.State.XpEarned = SlotPlayerData.GetMinXpForLevel(4);
        host.Run("click LevelUpOk");
        Game.EnterMachine(host, 3);
        Assert.Equal("casino", bet.font.name);
        Assert.Equal(21, bet.fontSize);
        // Machine 3's theme font also sets size 21 and the colour (255, 215, 0).
        Assert.Equal(new Color32(255, 215, 0, 255), (Color32)bet.color);

        // The next machine's theme has no font: the texts look as the scene made them.
        host.Run("click LevelUpOk");
        host.Run("key Escape");
        Game.EnterMachine(host, 1);
        Assert.Equal(sceneLook, (bet.font, bet.fontSize, bet.color, bet.rectTransform.anchoredPosition));
    }

    [Fact]
    public void TheMenuSlidesOpenSelectsItsFirstButtonAndClosesAgain()
    {
        var host = Game.Start();
        // With no object set, the menu selects its first button all the same.
        host.Run("set Menu SelectOnEnable.ObjectToSelect null");
        host.Run("click MenuButton");
        host.Run("wait 0.5");
        // Opened, the menu sits at x 0 and its first button, StatsButton, is selected with a shade
        // behind it. A second click slides it shut, deactivating the menu and removing the shade.
        Assert.Equal(0f, ((RectTransform)host.Scene.Menu.transform).anchoredPosition.x);
        Assert.Same(host.Find("StatsButton"), host.Scene.Events.currentSelectedGameObject);
        Assert.NotNull(host.Find("MenuShade"));
        host.Run("click MenuButton");
        host.Run("wait 0.5");
        Assert.False(host.Scene.Menu.activeSelf);
        Assert.Null(host.Find("MenuShade"));
    }

    [Fact]
    public void OnATvTheMenuClosesWhenTheSelectionLeavesItAndThePadHasADefaultAndAHighlight()
    {
        var host = Game.Start();
        // Clearing the selection lets the pad default choose Machine1 within a second, and the
        // highlight frame moves onto it.
        host.Scene.Events.SetSelectedGameObject(null);
        host.Run("wait 1");
        Assert.Same(host.Find("Machine1"), host.Scene.Events.currentSelectedGameObject);
        var frame = host.Find("HighlightFrame").transform;
        Assert.Equal(host.Find("Machine1").transform.position, frame.position);

        // On a TV, moving the selection to a lobby machine outside the open menu closes the menu.
        AndroidDevice.Features.Add("android.software.leanback");
        host.Run("click MenuButton");
        host.Run("wait 0.5");
        Assert.True(host.Scene.Menu.activeSelf);
        host.Scene.Events.SetSelectedGameObject(host.Find("Machine2"));
        host.Run("wait 0.5");
        Assert.False(host.Scene.Menu.activeSelf);
        AndroidDevice.Features.Clear();
    }

    [Fact]
    public void TheVolumeSliderIsRestoredFromTheSavedVolumeAndSettingsSetOrientationAndShowTheVersion()
    {
        var dir = Game.NewDataDir();
        var host = Game.Start(dir);
        host.Run("click MenuButton");
        host.Run("click SettingsButton");
        // The slider is set through its property; the second Start on the same directory checks
        // that 0.3 reaches AudioListener.volume and the slider's restored value, each to three
        // decimals.
        host.Run("call VolumeSlider Slider.set_value 0.3");
        host.Run("click Portrait");
        Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
        // LandscapeFlipped maps to LandscapeRight.
        host.Run("click LandscapeFlipped");
        Assert.Equal(ScreenOrientation.LandscapeRight, Screen.orientation);
        Assert.Contains("Version: version 1.3", host.Show());

        host = Game.Start(dir);
        Assert.Equal(0.3f, AudioListener.volume, 3);
        host.Run("click MenuButton");
        host.Run("click SettingsButton");
        Assert.Equal(0.3f, host.Find("VolumeSlider").GetComponent<Slider>().value, 3);
    }

    [Fact]
    public void DecorationsAnimateLightsPulsesFlipsTextsAndTheXpBar()
    {
        var host = Game.EnterMachine(Game.Start(), 1);
        var lights = host.Scene.Machine.GetComponentsInChildren<MeshRenderer>().Where(r => r.name.StartsWith("Light")).ToList();
        // Machine 1 has 22 light meshes, and at least one of them is textured.
        Assert.Equal(22, lights.Count);
        Assert.Contains(lights, l => l.material.mainTexture != null);

        host.Run("key Escape");
        var claim = host.Find("ClaimBonus").transform;
        // Sampled ten times 0.1 s apart, the claim button's scale must pulse above 1.05 at some
        // point.
        var scales = Enumerable.Range(0, 10).Select(i => { host.Run("wait 0.1"); return claim.localScale.x; }).ToList();
        Assert.True(scales.Max() > 1.05f);
        var flip = host.Find("LobbyStar").GetComponent<UIFlippable>();
        // Over six 0.25 s waits the star's horizontal flag takes both values.
        var flips = Enumerable.Range(0, 6).Select(i => { host.Run("wait 0.25"); return flip.horizontal; }).Distinct().Count();
        Assert.Equal(2, flips);
        var title = host.Find("LobbyTitle").GetComponent<Text>();
        // Across 90 frames the title alternates between its text and empty, and shows nothing
        // else.
        var texts = Enumerable.Range(0, 90).Select(i => { EngineHost.Frame(); return title.text; }).Distinct().ToList();
        Assert.Equal(new[] { "Choose a machine", "" }, texts.OrderByDescending(t => t));

        // 10 XP is half of the 20 needed for level 2, so the bar climbs over time but stays at or
        // below 0.5.
        Game.State.XpEarned = 10;
        host.Run("wait 0.1");
        var bar = host.Find("XpBar").GetComponent<Slider>();
        var before = bar.value;
        host.Run("wait 1");
        Assert.True(bar.value > before && bar.value <= 0.5f);

        var cache = TextureLoadHelper.Inst;
        // The texture helper caches by path, returning the same object for repeated loads.
        Assert.Same(cache.Get("ui/reel-frame"), cache.Get("ui/reel-frame"));
    }
}
