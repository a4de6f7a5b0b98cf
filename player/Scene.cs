// The game's scene, built in code as Unity would load it: the objects, their names, their links and the
// buttons' events. Nothing here plays the game; the scripts in src/ do.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SlotsScene
{
    /// <summary>
    /// Public so the host can reach the main screens; each is filled while the constructor builds
    /// the scene.
    /// </summary>
    public GameObject Canvas, Lobby, Hud, Machine, AgeVerify, ExitPopup, LevelUpPopup;
    public LobbyScreen LobbyScreen;
    public SlotMach Mach;
    public SaveDataMgr SaveMgr;
    public EventSystem Events;

    /// <summary>Static state the scripts keep across scenes (in Unity too); a fresh start clears it.</summary>
    public static void ResetStatics()
    {
        // Each listed type must have a public static property named Inst or Instance. Setting it
        // to null lets the new scene's objects register afresh. A type with neither would leave p
        // null and throw here.
        foreach (var t in new[] { typeof(LobbyScreen), typeof(SaveDataMgr), typeof(LaglessSoundEffectPlayer), typeof(TakeScreenshotHelper),
            typeof(RewardedMultiplier), typeof(SocialPlatformMgr) })
        {
            var p = t.GetProperty("Inst") ?? t.GetProperty("Instance");
            p.SetValue(null, null);
        }
        // Private static flags and fields are cleared by name through reflection; a renamed field
        // makes GetField return null, and the reset throws.
        typeof(SoomlaStoreDefs).GetField("isInit", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
        Soomla.Store.SoomlaStore.Reset();
        Soomla.Store.StoreEvents.Reset();
        UnityEngine.Advertisements.Advertisement.Reset();
        GooglePlayGames.PlayGamesPlatform.Reset();
        foreach (var name in new[] { "sharer", "cachedDataDirectory" })
        {
            typeof(SlotMach).Assembly.GetType("SharingHelpers").GetField(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        }
        // The static event fields are set to null so handlers from objects of an earlier scene are
        // no longer called.
        foreach (var name in new[] { "OnStart", "OnReelsSpinning", "OnReelsStopping", "OnSpinResult" })
        {
            typeof(SlotMachReelMgr).GetField(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        }
        EngineHost.Reset();
        AndroidDevice.Reset();
    }

    /// <summary>
    /// UI objects are made by the engine host; the plain objects below are made here.
    /// </summary>
    static GameObject ui(string name, Transform parent, params Type[] types) { return EngineHost.NewUiObject(name, parent, types); }

    static GameObject obj(string name, Transform parent, params Type[] types)
    {
        var g = new GameObject(name, types);
        // With false, the new object keeps its local position, rotation and scale, now counted
        // relative to the parent.
        if (parent != null) g.transform.SetParent(parent, false);
        return g;
    }

    static Text label(string name, Transform parent, string text = "")
    {
        var t = ui(name, parent, typeof(CanvasRenderer), typeof(Text)).GetComponent<Text>();
        t.text = text;
        return t;
    }

    static Button button(string name, Transform parent, string caption, UnityAction onClick)
    {
        // A button is an Image used as the target graphic plus a Button. A caption becomes a child
        // Text named after the button plus "Label", so the host's show prints "BetUpLabel: Bet +".
        var go = ui(name, parent, typeof(CanvasRenderer), typeof(Image), typeof(Button));
        var b = go.GetComponent<Button>();
        b.targetGraphic = go.GetComponent<Image>();
        if (caption != null) label(name + "Label", go.transform, caption);
        // A null caption or a null listener is simply left out, as for the lobby's machine buttons
        // and the age gate's Confirm.
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    static AudioSource sound(string name, Transform parent, string clip = null)
    {
        var s = obj(name, parent, typeof(AudioSource)).GetComponent<AudioSource>();
        // The clip is given only a name; without a clip name the source gets no clip at all.
        if (clip != null) s.clip = new AudioClip { name = clip };
        return s;
    }

    /// <summary>
    /// Returns the same object, so hiding can wrap an expression that builds something.
    /// </summary>
    static GameObject hidden(GameObject g) { g.SetActive(false); return g; }

    readonly string remoteDefsUrl;

    /// <param name="remoteDefsUrl">Where the lobby fetches its defs; null keeps to the built-in ones.</param>
    public SlotsScene(string remoteDefsUrl = null)
    {
        // Stored before building because buildLobby reads it.
        this.remoteDefsUrl = remoteDefsUrl;
        EngineHost.BeginScene();

        SaveMgr = obj("SaveDataMgr", null, typeof(SaveDataMgr)).GetComponent<SaveDataMgr>();
        SaveMgr.AllowDeleteAtStartup = true;
        obj("Analytics", null, typeof(GoogleAnalyticsV3));
        Events = obj("EventSystem", null, typeof(EventSystem)).GetComponent<EventSystem>();

        var sfx = obj("SoundEffects", null, typeof(AudioCenter), typeof(LaglessSoundEffectPlayer)).GetComponent<LaglessSoundEffectPlayer>();
        sfx.StreamedClipNames = new[] { "levelup" };
        sound("LevelUpSound", sfx.transform, "levelup");
        sound("CoinSound", sfx.transform, "coins");

        var music = obj("Music", null, typeof(AudioSource), typeof(CrossfadeManager));
        music.GetComponent<CrossfadeManager>().Source = music.GetComponent<AudioSource>();
        music.GetComponent<AudioSource>().clip = new AudioClip { name = "default-music" };

        Canvas = ui("Canvas", null, typeof(Canvas));
        var canvas = Canvas.transform;

        // The build order matters. The machine comes first because the lobby, the HUD and the
        // screens link to Mach, the paylines, the spin button, the wheel and pachinko. The HUD
        // builds the timed bonus that the age gate links to. Services add to the HUD's
        // machine-only list. wire runs last, once both theme replacers exist.
        buildMachine(canvas);
        buildLobby(canvas);
        buildHud(canvas);
        buildAgeVerify(canvas);
        buildServices(canvas);
        wire();

        // Closes what BeginScene opened; every object above is created between the two calls.
        EngineHost.EndScene();
    }

    // ---- the machine ----
    SlotMachReelMgr reels;
    /// <summary>
    /// Kept as fields so later steps (the HUD, the screens and wire) can link to parts made while
    /// building the machine.
    /// </summary>
    SlotMachLineBetMgr lineBets;
    SpinButtonController spinButton;
    SlotMachAutoSpin autoSpin;
    SlotMachPaylineRenderer paylines;
    SlotMachThemeReplacer machineTheme;

    void buildMachine(Transform canvas)
    {
        // Only SlotMach is added here; the defs, the reel manager and the visuals are read from
        // the same object afterwards, not added.
        Machine = ui("Machine", canvas, typeof(SlotMach));
        Mach = Machine.GetComponent<SlotMach>();
        var defs = Machine.GetComponent<SlotMachDefs>();
        reels = Machine.GetComponent<SlotMachReelMgr>();
        var visuals = Machine.GetComponent<SlotMachVisuals>();
        var m = Machine.transform;

        obj("MachineCamera", m, typeof(Camera));
        ui("MachineBackground", m, typeof(CanvasRenderer), typeof(Image));

        // Reels: the source reel stays inactive; the reel manager clones it per reel.
        var reelCanvas = ui("ReelCanvas", m, typeof(Canvas));
        var reelRoot = ui("Reels", reelCanvas.transform);
        reels.ReelSourceRoot = reelRoot;
        reels.PlayOnBonusSymbol = sound("BonusSymbolSound", m);
        // The source reel is 150 by 450. Its stop sound and its cell image are built under it
        // before it is hidden.
        var source = ui("ReelSource", reelRoot.transform, typeof(CanvasRenderer), typeof(Image), typeof(SlotMachReel));
        ((RectTransform)source.transform).sizeDelta = new Vector2(150, 450);
        var reel = source.GetComponent<SlotMachReel>();
        reel.ScrollsPerSecond = 12f;
        reel.PlayOnStop = sound("ReelStopSound", source.transform);
        var cell = ui("Cell", source.transform, typeof(CanvasRenderer), typeof(Image), typeof(ImageAnimator));
        reel.SymbolCellDisplay = cell.GetComponent<Image>();
        // The source is hidden last, after its sound and cell are attached.
        hidden(source);

        // Paytable: one row is the template the defs clone per symbol.
        var paytable = ui("Paytable", m);
        defs.PaytableScaleRoot = paytable;
        // The x3, x4 and x5 headers line up with the Pays3 to Pays5 labels that each row gets
        // below.
        defs.Paytable3xDisplay = label("Paytable3x", paytable.transform, "x3").gameObject;
        defs.Paytable4xDisplay = label("Paytable4x", paytable.transform, "x4").gameObject;
        defs.Paytable5xDisplay = label("Paytable5x", paytable.transform, "x5").gameObject;
        var rows = ui("PaytableRows", paytable.transform);
        var row = ui("PaytableRow", rows.transform, typeof(PaytableSymbolDisplay));
        row.GetComponent<PaytableSymbolDisplay>().SymbolIcon = ui("SymbolIcon", row.transform, typeof(CanvasRenderer), typeof(Image)).GetComponent<Image>();
        // Three labels, Pays3, Pays4 and Pays5, one for each match count.
        for (int i = 3; i <= 5; i++) label("Pays" + i, row.transform);
        defs.PaytableBonusDisplay = ui("PaytableBonus", paytable.transform);
        ui("ScatterIcon", defs.PaytableBonusDisplay.transform, typeof(CanvasRenderer), typeof(Image));
        // Loaded by resource path; a missing resource leaves null here.
        defs.ScatterSymbolImage = Resources.Load<Sprite>("reel-symbol-sprites/wheel-scatter");

        machineTheme = ui("MachineTheme", m, typeof(SlotMachThemeReplacer)).GetComponent<SlotMachThemeReplacer>();
        defs.ThemeReplacer = machineTheme;

        // Payline renderer: a source line with a particle per segment and a label at each end.
        paylines = obj("PaylineRenderer", m, typeof(SlotMachPaylineRenderer)).GetComponent<SlotMachPaylineRenderer>();
        paylines.Mach = Mach;
        paylines.LineColors = new[] { Color.yellow, Color.red, Color.green };
        paylines.OverlapSpreadDistance = 0.05f;
        paylines.LineLabelDistance = 0.3f;
        var line = obj("PaylineSource", paylines.transform, typeof(LineRenderer));
        // Eight particle segments and two line-number labels sit under the one source line.
        for (int i = 0; i < 8; i++) obj("Segment" + i, line.transform, typeof(ParticleSystem));
        for (int i = 0; i < 2; i++) obj("LineNumber" + i, line.transform, typeof(TextMesh));

        // Bet and line controls.
        var controls = ui("Controls", m, typeof(SlotMachLineBetMgr));
        lineBets = controls.GetComponent<SlotMachLineBetMgr>();
        lineBets.SfxAccepted = sound("AcceptedSound", controls.transform);
        lineBets.SfxDenied = sound("DeniedSound", controls.transform);
        lineBets.PaylineRenderer = paylines;
        // Each button calls the bet manager's method directly, with no arguments.
        button("BetUp", controls.transform, "Bet +", lineBets.IncreaseBet);
        button("BetDown", controls.transform, "Bet -", lineBets.DecreaseBet);
        button("LinesUp", controls.transform, "Lines +", lineBets.IncreasePaylines);
        button("LinesDown", controls.transform, "Lines -", lineBets.DecreasePaylines);
        button("MaxBet", controls.transform, "Max bet", lineBets.MaxBetAndLines);
        lineBets.BetDisplay = label("BetText", controls.transform);
        lineBets.LinesDisplay = label("LinesText", controls.transform);
        lineBets.TotalBetDisplay = label("TotalBetText", controls.transform);
        lineBets.WinningsDisplay = label("WinningsText", controls.transform);

        // The spin button carries only an Image and its controller, with no Button component.
        spinButton = ui("SpinButton", m, typeof(CanvasRenderer), typeof(Image), typeof(SpinButtonController)).GetComponent<SpinButtonController>();
        label("SpinLabel", spinButton.transform, "SPIN");
        spinButton.Machine = Mach;
        lineBets.SpinButton = spinButton;
        autoSpin = ui("AutoSpin", m, typeof(SlotMachAutoSpin)).GetComponent<SlotMachAutoSpin>();
        autoSpin.Machine = Mach;
        autoSpin.AutoInstructText = label("AutoSpinHint", autoSpin.transform, "Hold to auto-spin");
        // The AUTO badge starts hidden under the auto-spin object.
        autoSpin.ActivateDuringAutoSpin = hidden(ui("AutoSpinning", autoSpin.transform));
        label("AutoSpinningText", autoSpin.ActivateDuringAutoSpin.transform, "AUTO");
        spinButton.AutoSpin = autoSpin;

        // Win display.
        var bigWin = ui("BigWin", m, typeof(BigWinDisplay)).GetComponent<BigWinDisplay>();
        // A win shows for 0.5 + 1 + 0.5 = 2 seconds when the three phases run one after another.
        bigWin.FadeInTime = 0.5f; bigWin.PauseTime = 1f; bigWin.FadeOutTime = 0.5f;
        bigWin.CashDisplayText = new[] { label("BigWinText", bigWin.transform) };
        bigWin.MultiplierDisplay = new[] { label("BigWinMultiplier", bigWin.transform) };
        visuals.BigWinnerDisplay = bigWin;
        visuals.WinningPaylineRenderer = paylines;
        visuals.WinParticles = obj("WinCoins", m, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        // Coin effects run for 1 to 3 seconds at 10 to 100 coins a second; slow motion runs time
        // at 0.3 for one second.
        visuals.MinCoinFxSecs = 1f; visuals.MaxCoinFxSecs = 3f;
        visuals.MinCoinsPerSec = 10; visuals.MaxCoinsPerSec = 100;
        visuals.SlowMoDuration = 1f; visuals.SlowMoTimeScale = 0.3f;
        visuals.GlobalMultDisplay = ui("GlobalMultiplier", m);
        visuals.PlayOnStart = sound("SpinStartSound", m);
        visuals.PlayWhileSpinning = sound("SpinningSound", m);
        visuals.PlayOnStop = sound("SpinStopSound", m);
        visuals.PlayOnWin = sound("WinSound", m);
        visuals.PlayOnMatch5 = sound("BigWinSound", m);
        visuals.PlayOnCameraFlash = sound("CameraFlashSound", m);
        // The flash camera and the photo-save animation both start hidden.
        visuals.FlashCam = hidden(obj("FlashCamera", m, typeof(Camera))).GetComponent<Camera>();
        visuals.FlashCamSaveAnim = hidden(obj("PhotoSave", m, typeof(PhotoSaveAnimation))).GetComponent<PhotoSaveAnimation>();
        visuals.FlashCamSaveAnim.AnimTime = 0.5f;
        visuals.FlashCamSaveAnim.TargetScale = 0.2f;

        // Scatter symbols fly from the reels to the bonus; the defs name the bonus game it opens.
        var earn = obj("BonusEarn", m, typeof(WheelEarnAnimation)).GetComponent<WheelEarnAnimation>();
        // The flying scatter is a hidden MeshRenderer. Its flight lasts 1.5 seconds and doubles
        // its scale, from 1 to 2.
        earn.SymbolGraphicSource = hidden(obj("FlyingScatter", earn.transform, typeof(MeshRenderer)));
        earn.AnimationDestination = (RectTransform)ui("BonusTarget", m).transform;
        earn.AnimationDuration = 1.5f;
        earn.ScaleAtStart = 1f; earn.ScaleAtDestination = 2f;
        earn.BonusSoundEffect = sound("BonusSound", earn.transform);
        visuals.WheelReelAnimation = earn;
        // The bonus games are built inside the machine and before the HUD, which lists them in
        // BlockSpinWhenActive.
        buildWheel(m);
        buildPachinko(m);

        // Lights around the frame, laid out from the machine camera's view.
        visuals.Lights = obj("Lights", m, typeof(LightManager)).GetComponent<LightManager>();
        // Transform.Find here looks only at direct children by name, so it relies on MachineCamera
        // being made directly under Machine at the top of this method.
        visuals.Lights.SizingCamera = m.Find("MachineCamera").GetComponent<Camera>();
        visuals.Lights.MinimumSpacing = 2f;
        visuals.Lights.TexOn = new Texture2D(2, 2);
        visuals.Lights.TexOff = new Texture2D(2, 2);
        obj("Light", visuals.Lights.transform, typeof(MeshRenderer));

        // Made at the scene root, outside the machine. The spin button is disabled during a shot,
        // and the reel canvas is among the canvases swapped to the camera.
        var shots = obj("Screenshots", null, typeof(TakeScreenshotHelper)).GetComponent<TakeScreenshotHelper>();
        shots.Machine = Mach;
        shots.MainCam = m.Find("MachineCamera").GetComponent<Camera>();
        shots.DisabledDuringScreenshot = new[] { spinButton.gameObject };
        shots.CamSwapCanvases = new[] { reelCanvas.GetComponent<Canvas>() };

        // The machine starts hidden; until it is shown, the host can tap nothing inside it,
        // because Find only sees active objects.
        hidden(Machine);
    }

    // ---- bonus games, named as the machine defs' "scatter" says ----
    public GameObject Wheel, Pachinko;

    static BigWinDisplay winDisplay(string name, Transform parent)
    {
        var win = ui(name, parent, typeof(BigWinDisplay)).GetComponent<BigWinDisplay>();
        win.FadeInTime = 0.5f; win.PauseTime = 1f; win.FadeOutTime = 0.5f;
        win.CashDisplayText = new[] { label(name + "Text", win.transform) };
        // An empty multiplier list rather than null, so the bonus wins show only cash.
        win.MultiplierDisplay = new Text[0];
        return win;
    }

    void buildWheel(Transform m)
    {
        // The trigger collider is enabled, so the host's click sends mouse messages to the wheel;
        // that is how a tap on it arrives.
        Wheel = obj("BonusWheel", m, typeof(BoxCollider2D), typeof(BonusWheel));
        Wheel.GetComponent<BoxCollider2D>().size = new Vector2(6, 6);
        Wheel.GetComponent<BoxCollider2D>().isTrigger = true;
        var wheel = Wheel.GetComponent<BonusWheel>();
        // The disc sits two levels down, under WheelParent, and a gravity scale of 0 keeps its
        // rigidbody from falling.
        var spinning = obj("WheelDisc", obj("WheelParent", Wheel.transform).transform, typeof(Rigidbody2D)).GetComponent<Rigidbody2D>();
        spinning.gravityScale = 0f;
        wheel.RotatingWheel = spinning;
        wheel.CloneSource = hidden(obj("SliceSource", Wheel.transform));
        obj("SliceValue", wheel.CloneSource.transform, typeof(TextMesh));
        wheel.PointerRoot = obj("WheelPointer", Wheel.transform).transform;
        wheel.PointerDisplacementAngle = 20f;
        // Eight base values.
        wheel.BaseSliceValues = new[] { 50, 100, 200, 500, 100, 250, 1000, 150 };
        wheel.Radius = 2f;
        wheel.SpinInitialSpeed = 720f;
        wheel.SecsOfFreeSpin = 1f;
        wheel.StoppingCutoffSpeed = 90f;
        wheel.AngDragWhileSlowing = 0.8f;
        wheel.AngDragWhileStopping = 3f;
        // The tap hint is listed to hide when the wheel spins.
        wheel.HideOnSpin = new[] { label("TapToSpin", Wheel.transform, "Tap the wheel to spin!").gameObject };
        wheel.WinningsDisplay = winDisplay("WheelWin", Wheel.transform);
        wheel.PSystem = obj("WheelCoins", Wheel.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        wheel.ParticlesDuration = 2f;
        wheel.SfxClicking = sound("WheelClicking", Wheel.transform);
        wheel.SfxShowWinnings = sound("WheelWinSound", Wheel.transform);
        hidden(Wheel);
    }

    /// <summary>
    /// A collider with a local position and size and no rigidbody; it is used for the pachinko
    /// walls and the chest floor.
    /// </summary>
    static GameObject staticBox(string name, Transform parent, float x, float y, float w, float h)
    {
        var box = obj(name, parent, typeof(BoxCollider2D));
        box.transform.localPosition = new Vector3(x, y, 0);
        box.GetComponent<BoxCollider2D>().size = new Vector2(w, h);
        return box;
    }

    void buildPachinko(Transform m)
    {
        Pachinko = obj("Pachinko", m, typeof(PachinkoMinigame));
        var game = Pachinko.GetComponent<PachinkoMinigame>();
        var board = Pachinko.transform;
        game.WinningsDisplay = winDisplay("PachinkoWin", board);
        game.SfxShowWinnings = sound("PachinkoWinSound", board);
        game.ActiveSlotColor = Color.yellow;
        // Five payouts, one for each landing slot, to match the five-entry DisplayText and
        // SlotTriggers arrays.
        game.PayoutBaseValues = new[] { 100, 20, 50, 20, 100 };
        game.DisplayText = new TextMesh[5];
        game.SlotTriggers = new PachinkoLandingSlot[5];
        for (int i = 0; i < 5; i++)
        {
            // Slots sit at x = -4, -2, 0, 2 and 4 along y = -4.5, each 1.6 wide. Walls at x + 1
            // (-3, -1, 1, 3) separate them, and only between slots, hence i < 4.
            float x = -4f + 2f * i;
            var slot = staticBox("Slot" + (i + 1), board, x, -4.5f, 1.6f, 1f);
            slot.GetComponent<BoxCollider2D>().isTrigger = true;
            game.SlotTriggers[i] = slot.AddComponent<PachinkoLandingSlot>();
            game.DisplayText[i] = obj("SlotValue" + (i + 1), slot.transform, typeof(TextMesh)).GetComponent<TextMesh>();
            if (i < 4) staticBox("SlotWall" + (i + 1), board, x + 1f, -4.5f, 0.2f, 1.2f);
        }
        // The floor and the two sides close the board at 5.5 units out.
        staticBox("Floor", board, 0f, -5.5f, 12f, 1f);
        staticBox("LeftSide", board, -5.5f, 0f, 1f, 12f);
        staticBox("RightSide", board, 5.5f, 0f, 1f, 12f);
        // One lit texture is shared by every peg.
        var lit = new Texture2D(2, 2);
        for (int row = 0; row < 4; row++)
            for (int col = 0; col < 5 - row % 2; col++)
            {
                // Every peg has the same name, so the host's Find returns only the first one.
                var peg = obj("Peg", board, typeof(CircleCollider2D), typeof(MeshRenderer), typeof(TextureSwapOnHit));
                // Rows alternate between 5 and 4 pegs (5 - row % 2), 18 in all. Odd rows shift
                // right by 1, so their pegs fall between those above: row 0 runs from x = -4 to 4
                // and row 1 from -3 to 3. Rows are 1.6 apart, from y = 2.5 down to -2.3.
                peg.transform.localPosition = new Vector3(-4f + 2f * col + (row % 2), 2.5f - 1.6f * row, 0);
                peg.GetComponent<CircleCollider2D>().radius = 0.15f;
                var swap = peg.GetComponent<TextureSwapOnHit>();
                swap.TexOnHit = lit;
                swap.TextureSwapDuration = 0.2f;
            }
        var bumper = obj("Bumper", board, typeof(CircleCollider2D), typeof(PachinkoTrigger));
        bumper.transform.localPosition = new Vector3(4.2f, -2.6f, 0);
        // The bumper is a trigger at (4.2, -2.6), with a hidden lit child.
        bumper.GetComponent<CircleCollider2D>().isTrigger = true;
        bumper.GetComponent<PachinkoTrigger>().ActivationDuration = 1f;
        bumper.GetComponent<PachinkoTrigger>().RepulsionForce = 4f;
        bumper.GetComponent<PachinkoTrigger>().ActivateWhileTriggered = hidden(obj("BumperLit", bumper.transform));

        // Coin controls: one drop button a lane over each gap of the top pegs, each dropping its own coin; cloned on
        // every game. "Drop coins" drops three of the four lanes at random.
        game.CoinControlSource = obj("CoinControls", board);
        var lanes = new[] { -3.3f, -1.5f, 0.5f, 2.9f };
        for (int i = 0; i < lanes.Length; i++)
        {
            // Each drop has a collider, so the host's click delivers mouse messages to its
            // OnMouseUpAction. That action lists its own hidden coin to activate.
            var drop = obj("Drop" + (i + 1), game.CoinControlSource.transform, typeof(Collider), typeof(OnMouseUpAction));
            drop.transform.localPosition = new Vector3(lanes[i], 4.5f, 0);
            var coin = hidden(obj("Coin", drop.transform, typeof(Rigidbody2D), typeof(CircleCollider2D)));
            coin.GetComponent<CircleCollider2D>().radius = 0.3f;
            drop.GetComponent<OnMouseUpAction>().ActivateOnTrigger = new[] { coin };
        }
        button("DropCoins", board, "Drop coins", game.DropRandomBalls);
        hidden(Pachinko);
    }

    // ---- the lobby ----
    const int MachineSlots = 3;

    void buildLobby(Transform canvas)
    {
        Lobby = ui("Lobby", canvas, typeof(LobbyScreen));
        LobbyScreen = Lobby.GetComponent<LobbyScreen>();
        LobbyScreen.BuiltInDefFilename = "lobby";
        LobbyScreen.RemoteDefUrl = remoteDefsUrl;
        // Server config is ignored exactly when no remote URL was given.
        LobbyScreen.IgnoreServerConfig = remoteDefsUrl == null;
        LobbyScreen.SaveMgr = SaveMgr;
        LobbyScreen.Machine = Mach;
        // This must match the name of the overlay made under each machine button below.
        LobbyScreen.UnlockOverlayName = "Locked";
        LobbyScreen.PlayOnClick = sound("MachineClickSound", Lobby.transform);
        LobbyScreen.PlayOnClickedLocked = sound("LockedSound", Lobby.transform);
        ui("LobbyBackground", Lobby.transform, typeof(CanvasRenderer), typeof(Image));
        LobbyScreen.LobbyThemeReplacer = ui("LobbyTheme", Lobby.transform, typeof(SlotMachThemeReplacer)).GetComponent<SlotMachThemeReplacer>();
        LobbyScreen.MachineButtons = new Button[MachineSlots];
        LobbyScreen.MachineModels = new Renderer[MachineSlots];
        // Three machine buttons are made, none with a caption or listener. Each has a thumbnail
        // renderer and a Locked overlay whose text holds a {0} placeholder.
        for (int i = 0; i < MachineSlots; i++)
        {
            var b = button("Machine" + (i + 1), Lobby.transform, null, null);
            LobbyScreen.MachineButtons[i] = b;
            LobbyScreen.MachineModels[i] = obj("Thumbnail" + (i + 1), b.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            var overlay = ui("Locked", b.transform);
            label("LockedText", overlay.transform, "Unlocks at level {0}");
        }
        label("LobbyTitle", Lobby.transform, "Choose a machine");
    }

    // ---- heads-up display: balance, level, back key, level-up popup, exit popup ----
    SlotMachHud hud;
    LevelUpMgr levelUp;

    void buildHud(Transform canvas)
    {
        // The HUD object carries both the HUD script and the cash display.
        Hud = ui("Hud", canvas, typeof(SlotMachHud), typeof(CashDisplay));
        hud = Hud.GetComponent<SlotMachHud>();
        var cash = Hud.GetComponent<CashDisplay>();
        cash.BalanceDisplays = new[] { label("Balance", Hud.transform).gameObject };
        cash.XpLevelDisplay = label("Level", Hud.transform);
        cash.XpTotalDisplay = label("Xp", Hud.transform);
        cash.XpNextLvDisplay = label("XpNextLevel", Hud.transform);
        cash.XpProgressDisplay = ui("XpBar", Hud.transform, typeof(Slider)).GetComponent<Slider>();

        hud.Lobby = LobbyScreen;
        hud.Machine = Mach;
        hud.PaylineRenderer = paylines;
        hud.LobbyTransition = hidden(ui("LobbyTransition", Hud.transform));
        // The exit popup starts hidden. Stay closes it by reading the ExitPopup field when tapped.
        ExitPopup = hidden(ui("ExitPopup", Hud.transform));
        label("ExitQuestion", ExitPopup.transform, "Leave the game?");
        button("Quit", ExitPopup.transform, "Quit", hud.QuitApplication);
        button("Stay", ExitPopup.transform, "Stay", () => ExitPopup.SetActive(false));
        hud.ExitGamePopup = ExitPopup;
        // For now this holds only the Back button; buildServices appends the multiplier later.
        hud.MachineOnlyObjs = new[] { button("Back", Hud.transform, "Lobby", hud.GoToLobby).gameObject };
        // An empty array rather than null.
        hud.LobbyOnlyObjs = new GameObject[0];

        levelUp = ui("LevelUp", Hud.transform, typeof(LevelUpMgr)).GetComponent<LevelUpMgr>();
        levelUp.Machine = Mach;
        // The level-up manager is given the spin button controller as the auto-spin it cancels.
        levelUp.AutoSpinToCancel = spinButton;
        LevelUpPopup = hidden(ui("LevelUpPopup", levelUp.transform));
        label("LevelUpTitle", LevelUpPopup.transform, "LEVEL UP!");
        levelUp.LvDisplay = label("LevelUpLevel", LevelUpPopup.transform);
        levelUp.PrizeDisplay = label("LevelUpPrize", LevelUpPopup.transform);
        button("LevelUpOk", LevelUpPopup.transform, "OK", () => LevelUpPopup.SetActive(false));
        levelUp.LvUpPopup = LevelUpPopup;
        LobbyScreen.LvUpMgr = levelUp;
        LobbyScreen.Hud = hud;
        hud.EscToLobbyWhenInactive = new[] { ExitPopup, LevelUpPopup };
        // Wheel and Pachinko are set here only because buildMachine ran first; otherwise this
        // would store null entries.
        Mach.BlockSpinWhenActive = new[] { LevelUpPopup, Wheel, Pachinko };
        buildTimedBonus(Hud.transform);
    }

    // ---- timed bonus: a countdown, then a chest drops, opens and pays ----
    TimedBonusController timedBonus;

    void buildTimedBonus(Transform hudRoot)
    {
        // The chest lives at the scene root, outside the HUD, and is hidden along with its parts.
        var chestRoot = obj("BonusChest", null, typeof(BonusChest));
        var chest = chestRoot.GetComponent<BonusChest>();
        chest.Chest = hidden(obj("Chest", chestRoot.transform, typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(MeshRenderer))).GetComponent<Rigidbody2D>();
        // The chest body starts at y = 6 above a floor at y = -2, both local to the chest root,
        // and stays hidden until used.
        chest.Chest.transform.localPosition = new Vector3(0, 6, 0);
        // A texture scale of 0.25 across shows a quarter of the texture's width at a time.
        chest.Chest.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(0.25f, 1f);
        staticBox("ChestFloor", chestRoot.transform, 0, -2, 10, 1);
        chest.WinningsDisplay = winDisplay("ChestWin", chestRoot.transform);
        chest.FinalDelay = 0.5f;
        chest.PlayOnBeginOpen = sound("ChestOpenSound", chestRoot.transform);
        chest.PlayForWinnings = sound("ChestWinSound", chestRoot.transform);
        hidden(chestRoot);

        timedBonus = ui("TimedBonus", hudRoot, typeof(TimedBonusController)).GetComponent<TimedBonusController>();
        timedBonus.BonusGiver = chest;
        // 2 * 3600 = 7200.
        timedBonus.TimeBetweenBonuses = 2 * 3600;
        timedBonus.PossibleBonusBaseValues = new[] { 100, 150, 200, 300 };
        timedBonus.ActiveWhenWaiting = ui("BonusWaiting", timedBonus.transform);
        label("BonusWaitingText", timedBonus.ActiveWhenWaiting.transform, "Next bonus in");
        timedBonus.TimeRemainingDisplay = label("BonusCountdown", timedBonus.ActiveWhenWaiting.transform);
        timedBonus.ActiveWhenReady = ui("BonusReady", timedBonus.transform);
        // The decorations step later finds this button by the path
        // TimedBonus/BonusReady/ClaimBonus, so renaming any of those objects breaks that lookup.
        button("ClaimBonus", timedBonus.ActiveWhenReady.transform, "Collect bonus!", timedBonus.ClaimBonus);
        timedBonus.BlinkWhenReady = new[] { ui("BonusGlow", timedBonus.transform, typeof(CanvasRenderer), typeof(BlinkRenderer)).GetComponent<BlinkRenderer>() };
    }

    // ---- age gate: keypad buttons enter the digit on their label ----
    void buildAgeVerify(Transform canvas)
    {
        AgeVerify = ui("AgeVerify", canvas, typeof(AgeVerifyScreen));
        var age = AgeVerify.GetComponent<AgeVerifyScreen>();
        label("AgeQuestion", AgeVerify.transform, "Enter your age");
        age.AgeDisplayText = label("AgeText", AgeVerify.transform);
        // Each key calls EnterDigit with no argument.
        for (int d = 0; d <= 9; d++) button("Key" + d, AgeVerify.transform, d.ToString(), age.EnterDigit);
        button("Backspace", AgeVerify.transform, "<", age.Backspace);
        button("Clear", AgeVerify.transform, "C", age.ClearEntry);
        // Confirm gets no listener here.
        age.ConfirmButton = button("Confirm", AgeVerify.transform, "OK", null);
        // The wrong-input dialog starts hidden, and its OK hides it again.
        age.IncorrectInputDialog = hidden(ui("IncorrectInput", AgeVerify.transform));
        label("IncorrectInputText", age.IncorrectInputDialog.transform, "Please enter your age again.");
        button("IncorrectInputOk", age.IncorrectInputDialog.transform, "OK", () => age.IncorrectInputDialog.SetActive(false));
        // A dialog: its shade is stretched over the age gate and drawn last, so it takes the taps meant for the keypad.
        age.EntryBlockedDialog = hidden(ui("EntryBlocked", AgeVerify.transform, typeof(CanvasRenderer), typeof(Image)));
        ((RectTransform)age.EntryBlockedDialog.transform).anchorMin = Vector2.zero;
        ((RectTransform)age.EntryBlockedDialog.transform).anchorMax = Vector2.one;
        // The shade is the last child of AgeVerify, after every keypad button, which is what lets
        // the host's cover test find it; moving it before the keys would leave them tappable.
        label("EntryBlockedText", age.EntryBlockedDialog.transform, "Entry is locked. Try again later.");
        LobbyScreen.AgeVerifierScreen = age;
        // buildHud made timedBonus, so buildHud must run before this method.
        timedBonus.AgeVerifier = age;
        hidden(AgeVerify);
    }

    // ---- services: ads and the multiplier, the coin store, promo codes, sign-in ----
    public GameObject Store, Promo;

    void buildServices(Transform canvas)
    {
        // A hidden root at the scene top; the promo result modal is kept under it.
        var prefabs = hidden(obj("Prefabs", null));
        // One object carries the rewarded video, the rewarder and the periodic activator, and the
        // activator is given the rewarder.
        var ads = obj("Ads", null, typeof(UnityRewardedVideoAd), typeof(AdViewRewarder), typeof(PeriodicInterstitialActivator));
        ads.GetComponent<PeriodicInterstitialActivator>().AdController = ads.GetComponent<AdViewRewarder>();

        var multi = ui("Multiplier", Hud.transform, typeof(RewardedMultiplier)).GetComponent<RewardedMultiplier>();
        multi.UnityAdRewarder = ads.GetComponent<UnityRewardedVideoAd>();
        // 10 spins.
        multi.SpinsBetweenBonuses = 10;
        multi.ActiveWhenWaiting = ui("MultiplierActive", multi.transform);
        label("MultiplierTitle", multi.ActiveWhenWaiting.transform, "x2 wins for");
        multi.TimeRemainingDisplay = label("MultiplierSpins", multi.ActiveWhenWaiting.transform);
        multi.ActiveWhenReady = ui("MultiplierReady", multi.transform);
        var noAd = hidden(ui("NoAdPopup", multi.transform));
        label("NoAdText", noAd.transform, "No video right now. Try again later.");
        button("NoAdOk", noAd.transform, "OK", () => noAd.SetActive(false));
        // The no-ad popup is passed to ShowAd; the popup's OK hides it.
        button("WatchAd", multi.ActiveWhenReady.transform, "Watch a video: x2 wins", () => multi.UnityAdRewarder.ShowAd(noAd));
        multi.BlinkWhenReady = new BlinkRenderer[0];
        multi.AdWinningsDisplay = label("AdEarned", multi.transform);
        // Appends to the Back button array set in buildHud; running this before buildHud would
        // fail on a null hud.
        hud.MachineOnlyObjs = hud.MachineOnlyObjs.Concat(new[] { multi.gameObject }).ToArray();
        // Starts hidden.
        hidden(multi.gameObject);

        Store = ui("Store", canvas, typeof(SoomlaStoreDefs), typeof(AnalyticsScreenLog), typeof(AnalyticsEventLog));
        Store.GetComponent<AnalyticsScreenLog>().ScreenName = "Store";
        var opened = Store.GetComponent<AnalyticsEventLog>();
        opened.Category = "store"; opened.Action = "open"; opened.Label = "Store";
        var storeDefs = Store.GetComponent<SoomlaStoreDefs>();
        storeDefs.ShowWhileLoadingIAP = hidden(ui("StoreLoading", Store.transform));
        label("StoreLoadingText", storeDefs.ShowWhileLoadingIAP.transform, "Contacting the store...");
        // One pack per entry of CoinPrices, numbered from 1.
        for (int i = 1; i <= SoomlaStoreDefs.CoinPrices.Length; i++)
        {
            // A copy for each iteration is needed because the for variable is shared by every
            // lambda. Without it, with four prices, each pack would buy number 5, the loop's final
            // value.
            int id = i;
            var pack = button("Pack" + i, Store.transform, null, () => storeDefs.BuyCash(id)).gameObject.AddComponent<BuyCashButton>();
            pack.IapIdNumber = i;
            pack.InitialAmount = label("Pack" + i + "Coins", pack.transform);
            pack.BonusPercent = label("Pack" + i + "Bonus", pack.transform);
            pack.TotalAmount = label("Pack" + i + "Total", pack.transform);
            pack.RealmoneyPrice = label("Pack" + i + "Price", pack.transform);
        }
        button("CloseStore", Store.transform, "Close", () => Store.SetActive(false));
        hidden(Store);
        // The HUD button opens the store; the store's Close button hides it again.
        button("StoreButton", Hud.transform, "Buy coins", () => Store.SetActive(true));

        Promo = ui("Promo", canvas, typeof(PromoCodeSubmit), typeof(AnalyticsScreenLog));
        Promo.GetComponent<AnalyticsScreenLog>().ScreenName = "Promo";
        var promo = Promo.GetComponent<PromoCodeSubmit>();
        // The input's text component is the PromoText label, and Submit passes that Text, not the
        // InputField, to SubmitCode.
        var input = ui("PromoInput", Promo.transform, typeof(InputField)).GetComponent<InputField>();
        input.textComponent = label("PromoText", input.transform);
        promo.SubmitButton = button("SubmitPromo", Promo.transform, "Submit", () => promo.SubmitCode(input.textComponent)).gameObject;
        // The result modal sits under the hidden Prefabs root.
        promo.ResultsModal = ui("PromoResult", prefabs.transform);
        label("PromoResultText", promo.ResultsModal.transform);
        button("ClosePromo", Promo.transform, "Close", () => Promo.SetActive(false));
        hidden(Promo);
        button("PromoButton", Hud.transform, "Promo code", () => Promo.SetActive(true));

        var social = ui("Social", Hud.transform, typeof(SocialPlatformMgr)).GetComponent<SocialPlatformMgr>();
        social.SignInButton = button("SignIn", social.transform, "Sign in", null);
        // The sign-in button carries both platform icons.
        var look = social.SignInButton.gameObject.AddComponent<SocialButton>();
        look.GoogleImage = ui("GoogleIcon", social.SignInButton.transform, typeof(CanvasRenderer), typeof(Image)).GetComponent<Image>();
        look.GameCenterImage = ui("GameCenterIcon", social.SignInButton.transform, typeof(CanvasRenderer), typeof(Image)).GetComponent<Image>();
        social.AchievementsButton = button("Achievements", social.transform, "Achievements", null);
        social.LeaderboardButton = button("Leaderboards", social.transform, "Leaderboards", null);
        social.GPGSignOutButton = button("SignOut", social.transform, "Sign out", social.SignOutGPG);
        // Achievements, leaderboards and sign-out start hidden, so only Sign in shows.
        foreach (var b in new[] { social.AchievementsButton, social.LeaderboardButton, social.GPGSignOutButton }) hidden(b.gameObject);

        // The lobby's screen log is added here, after the lobby itself was built.
        Lobby.AddComponent<AnalyticsScreenLog>().ScreenName = "Lobby";
        buildMemories(canvas);
        buildScreens(canvas);
    }

    // ---- screens and settings: slide menu, stats, paylines, settings, app rater, decorations ----
    public GameObject Menu, Stats, PaylinesInfo, Settings, RaterPopup, AdvertPopup;
    /// <summary>Where the rater's "Send feedback" button e-mails, as set in the scene.</summary>
    public const string FeedbackAddress = "feedback@slots.example";

    void buildScreens(Transform canvas)
    {
        // These root objects must exist before the volume slider below finds VolumeManager by
        // name.
        obj("TextureCache", null, typeof(TextureLoadHelper));
        obj("VolumeManager", null, typeof(VolumeManager));
        var tex = obj("PaylinePictures", null, typeof(PaylineTextureRenderer)).GetComponent<PaylineTextureRenderer>();
        // Payline pictures use cells 6 by 4, an outer border of 2 and an inner border of 1.
        tex.OuterBorderWidth = 2; tex.InnerBorderWidth = 1; tex.CellWidth = 6; tex.CellHeight = 4;
        tex.EnabledBorderColor = Color.white; tex.EnabledInactiveCell = Color.gray; tex.EnabledActiveCell = Color.yellow;
        tex.DisabledBorderColor = Color.gray; tex.DisabledInactiveCell = new Color(0, 0, 0); tex.DisabledActiveCell = Color.gray;

        // The slide menu: its buttons open the screens; on a TV it closes when the selection leaves it.
        Menu = ui("Menu", Hud.transform, typeof(MenuAnimator), typeof(SelectOnEnable));
        ((RectTransform)Menu.transform).sizeDelta = new Vector2(300, 600);
        var menu = Menu.GetComponent<MenuAnimator>();
        menu.MenuAnimTime = 0.3f;
        // Stats and Settings are made before the menu items. The items' lambdas read the fields
        // when tapped, but Settings is also used directly below.
        Stats = ui("Stats", canvas, typeof(StatsDisplay), typeof(AnalyticsScreenLog));
        Stats.GetComponent<AnalyticsScreenLog>().ScreenName = "Stats";
        Settings = ui("Settings", canvas, typeof(SetOrientation));
        var items = new[]
        {
            button("StatsButton", Menu.transform, "Stats", () => Stats.SetActive(true)),
            button("SettingsButton", Menu.transform, "Settings", () => Settings.SetActive(true)),
            button("CloseMenu", Menu.transform, "Close", menu.CloseMenu),
        };
        // The same three items are watched for deselection, and the first, Stats, is the object
        // named to select when the menu is enabled.
        menu.CloseMenuWhenDeselected = items;
        // The menu shade starts hidden.
        menu.ActiveWhenMenuOpened = new[] { hidden(ui("MenuShade", Hud.transform)) };
        Menu.GetComponent<SelectOnEnable>().ObjectToSelect = items[0];
        hidden(Menu);
        // The HUD's Menu button toggles the slide menu.
        button("MenuButton", Hud.transform, "Menu", menu.ToggleMenu);

        var stats = Stats.GetComponent<StatsDisplay>();
        stats.TotalSpins = label("TotalSpins", Stats.transform);
        stats.LifetimeWinnings = label("LifetimeWinnings", Stats.transform);
        stats.LargestWin = label("LargestWin", Stats.transform);
        button("CloseStats", Stats.transform, "Close", () => Stats.SetActive(false));
        hidden(Stats);

        var slider = ui("VolumeSlider", Settings.transform, typeof(Slider), typeof(RestoreSliderValue)).GetComponent<Slider>();
        // GameObject.Find sees only active objects; VolumeManager is an active root made at the
        // top of this method.
        var volume = GameObject.Find("VolumeManager").GetComponent<VolumeManager>();
        slider.GetComponent<RestoreSliderValue>().LinkedVolumeMgr = volume;
        // The slider drives the volume manager, and RestoreSliderValue is linked to the same
        // manager.
        slider.onValueChanged.AddListener(volume.SetVolume);
        var orientation = Settings.GetComponent<SetOrientation>();
        foreach (var o in new[] { "Portrait", "Landscape", "LandscapeFlipped", "AutoRotate" })
            button(o, Settings.transform, o, () => orientation.SetOrientationByString(o));
        // The version label is a Text driven by DisplayVersionNumber.
        ui("Version", Settings.transform, typeof(CanvasRenderer), typeof(Text), typeof(DisplayVersionNumber));
        button("CloseSettings", Settings.transform, "Close", () => Settings.SetActive(false));
        hidden(Settings);

        // One payline picture is the template; the screen clones one per payline of the machine.
        PaylinesInfo = ui("Paylines", Machine.transform, typeof(PaylinesScreen));
        var lines = PaylinesInfo.GetComponent<PaylinesScreen>();
        // Mach.Defs is read at build time, so the machine must already be built.
        lines.MachDefs = Mach.Defs;
        // Five pictures per column, with column spacing 200 and row spacing 60.
        lines.DisplaysPerColumn = 5; lines.ColumnSpacing = 200; lines.RowSpacing = 60;
        var single = ui("PaylineDisplay", PaylinesInfo.transform, typeof(SinglePaylineDisplay)).GetComponent<SinglePaylineDisplay>();
        single.DisplayUI = ui("PaylinePicture", single.transform, typeof(CanvasRenderer), typeof(RawImage)).GetComponent<RawImage>();
        single.LineNumberLabelUI = label("PaylineNumber", single.transform);
        single.TextColorLocked = Color.gray;
        button("ClosePaylines", PaylinesInfo.transform, "Close", () => PaylinesInfo.SetActive(false));
        hidden(PaylinesInfo);
        // The Paylines button lives on the machine, so it can only be tapped while the machine is
        // shown.
        button("PaylinesButton", Machine.transform, "Paylines", () => PaylinesInfo.SetActive(true));

        // The app rater prompts after days and spins, or after an update.
        var rater = obj("AppRater", null, typeof(AppRater)).GetComponent<AppRater>();
        // 20 spins, 3 days before the first prompt, 5 days until it prompts again.
        rater.SpinsBeforePrompt = 20; rater.DaysBeforePrompt = 3; rater.DaysUntilReprompt = 5;
        RaterPopup = ui("RaterPopup", canvas, typeof(AppRaterPopup));
        var popup = RaterPopup.GetComponent<AppRaterPopup>();
        label("RaterQuestion", RaterPopup.transform, "Enjoying the game? Rate it!");
        popup.Stars = new GameObject[5];
        for (int i = 1; i <= 5; i++)
        {
            // Copied for each iteration like the store pack id, so star 3 calls UpdateStars(3).
            int stars = i;
            popup.Stars[i - 1] = button("Star" + i, RaterPopup.transform, null, () => popup.UpdateStars(stars)).gameObject;
        }
        popup.TextFeedback = label("RaterFeedback", RaterPopup.transform);
        popup.SendFeedbackButton = hidden(button("SendFeedback", RaterPopup.transform, "Send feedback", () =>
        {
            // Sends to the scene's feedback constant, then closes the popup.
            SharingHelpers.Email(FeedbackAddress, "Feedback", "", false);
            RaterPopup.SetActive(false);
        }).gameObject);
        popup.RateAppButton = hidden(button("RateApp", RaterPopup.transform, "Rate", () =>
        {
            // Opens the store page by the bundle identifier, then closes the popup.
            Application.OpenURL("market://details?id=" + TrackedBundleVersion.bundleIdentifier);
            RaterPopup.SetActive(false);
        }).gameObject);
        button("NotNow", RaterPopup.transform, "Not now", () => RaterPopup.SetActive(false));
        // hidden returns the popup, so it is hidden and handed to the rater in one step.
        rater.AppRaterPopup = hidden(RaterPopup);
        AdvertPopup = ui("AdvertPopup", canvas);
        label("AdvertText", AdvertPopup.transform, "Take the game with you: get it on your phone and tablet!");
        button("CloseAdvert", AdvertPopup.transform, "OK", () => AdvertPopup.SetActive(false));
        rater.AdvertPopup = hidden(AdvertPopup);

        // Navigation for pads and TVs.
        Lobby.AddComponent<SelectDefaultButton>().SelectIfNoSelection = LobbyScreen.MachineButtons[0];
        // The lobby names the first machine button with a 0.5 second delay.
        Lobby.GetComponent<SelectDefaultButton>().SelectDelay = 0.5f;
        var highlight = obj("Highlight", null, typeof(HighlightSelectedObject)).GetComponent<HighlightSelectedObject>();
        // The highlight frame is a UI Image on the canvas, given to the highlighter at the scene
        // root.
        highlight.HighlightObject = ui("HighlightFrame", canvas, typeof(CanvasRenderer), typeof(Image));

        // The developers' simulation tools, off until turned on.
        var sim = obj("Simulation", null, typeof(SlotSimAggregation)).GetComponent<SlotAutoSim>();
        // The simulation is linked to the HUD, lobby, machine, bet manager and reel manager kept
        // from earlier steps.
        sim.HUD = hud; sim.Lobby = LobbyScreen; sim.Machine = Mach; sim.LineBets = lineBets; sim.ReelMgr = reels;
        // 3 is the value the host's set example changes.
        sim.SimTargetLevel = 3;
        // Both simulation components start disabled.
        sim.enabled = false;
        sim.GetComponent<SlotSimAggregation>().enabled = false;

        // Decorations.
        Hud.transform.Find("XpBar").gameObject.AddComponent<SliderAnimation>();
        // Transform.Find takes a path and also finds inactive children, so it reaches ClaimBonus
        // under the BonusReady object.
        var pulse = Hud.transform.Find("TimedBonus/BonusReady/ClaimBonus").gameObject.AddComponent<PulseScaleAnimation>();
        // The pulse scales from 1 to 1.2 over a one-second cycle, with a 0.5 second delay.
        pulse.CycleTime = 1f; pulse.DelayTime = 0.5f; pulse.ScaleMin = Vector3.one; pulse.ScaleMax = Vector3.one * 1.2f;
        var star = ui("LobbyStar", Lobby.transform, typeof(CanvasRenderer), typeof(Image), typeof(SpriteFlipper)).GetComponent<SpriteFlipper>();
        star.TimeBetweenFlips = 0.5f; star.FlipX = true;
        // The lobby title refreshes every 2 seconds, repeating.
        var title = Lobby.transform.Find("LobbyTitle").gameObject.AddComponent<TextRefresh>();
        title.RefreshDelay = 2f; title.Repeating = true;
        // GameObject.Find misses ChestWin because its BonusChest root is hidden, so the fallback
        // through all objects finds it; First throws if the name is gone.
        var chestWin = GameObject.Find("ChestWin") ?? EngineHost.AllObjects().First(g => g.name == "ChestWin");
        var lights = ui("ChestLights", chestWin.transform, typeof(LightsManager)).GetComponent<LightsManager>();
        ((RectTransform)lights.transform).sizeDelta = new Vector2(400, 200);
        // A 400 by 200 area with lights at least 50 apart.
        lights.MinimumSpacing = 50f;
        lights.TexOn = Resources.Load<Sprite>("ui/light-on");
        lights.TexOff = Resources.Load<Sprite>("ui/light-off");
        // The copied light starts hidden.
        lights.CopyLight = hidden(ui("ChestLight", lights.transform, typeof(CanvasRenderer), typeof(Image)));
    }

    // ---- memories of big wins: a gallery with dates, pictures and sharing ----
    public GameObject Memories;

    void buildMemories(Transform canvas)
    {
        Memories = ui("Memories", canvas, typeof(SlotMachMemories), typeof(NavButtonsHider), typeof(ShareAppButton));
        var gallery = Memories.GetComponent<SlotMachMemories>();
        gallery.ImageDisplay = ui("MemoryImage", Memories.transform, typeof(CanvasRenderer), typeof(RawImage)).GetComponent<RawImage>();
        // A named 64 by 36 texture, so the host's show prints "[memory-placeholder 64x36]" until
        // another image is set.
        gallery.ImageDisplay.texture = new Texture2D(64, 36) { name = "memory-placeholder" };
        gallery.DateDisplay = label("MemoryDate", Memories.transform);
        gallery.ShareText = "Look at my big win!";
        gallery.DefaultImageShareText = "Come and play slots with me!";
        gallery.ShareUrl = "https://play.google.com/store/apps/details?id=" + TrackedBundleVersion.bundleIdentifier;
        var nav = Memories.GetComponent<NavButtonsHider>();
        // A step of -1 goes back and a step of 1 goes forward.
        nav.LeftButton = button("PreviousMemory", Memories.transform, "<", () => gallery.OnNextImage(-1)).gameObject;
        nav.RightButton = button("NextMemory", Memories.transform, ">", () => gallery.OnNextImage(1)).gameObject;
        button("ShareMemory", Memories.transform, "Share", gallery.ShareCurrentImage);
        var shareApp = Memories.GetComponent<ShareAppButton>();
        shareApp.MemoriesShareHandler = gallery;
        button("ShareApp", Memories.transform, "Tell a friend", shareApp.DoShare);
        button("CloseMemories", Memories.transform, "Close", () => Memories.SetActive(false));
        hidden(Memories);
        // Opening also calls OnNextImage with a step of 0.
        var open = button("MemoriesButton", Hud.transform, "Memories", () => { Memories.SetActive(true); gallery.OnNextImage(0); });
        var badge = hidden(ui("NewMemories", open.transform));
        label("NewMemoriesText", badge.transform, "NEW");
        // A second listener hides the NEW badge on the same tap, after the opening listener.
        open.onClick.AddListener(() => badge.SetActive(false));
        // The machine's visuals get the badge, which needs buildMachine to have run.
        Machine.GetComponent<SlotMachVisuals>().NewMemsBlinker = badge;
    }

    void wire()
    {
        // Both theme replacers also search the lobby and the machine.
        var roots = new[] { Lobby, Machine };
        machineTheme.AlternateSearchRoots = roots;
        LobbyScreen.LobbyThemeReplacer.AlternateSearchRoots = roots;
        // GameObject.Find finds Music because it is an active root object.
        var music = GameObject.Find("Music").GetComponent<CrossfadeManager>();
        machineTheme.BgmCrossfadeMgr = music;
        LobbyScreen.LobbyThemeReplacer.BgmCrossfadeMgr = music;
    }
}
