/*
 * Checks the paid and remote services through the game's hooks into the ad, store, sign-in and
 * analytics libraries. Each test drives the UI, then reads the counters, results and recorded
 * calls those library types expose. Examples are Advertisement.ShownCount and NextResult,
 * StoreEvents.PurchasesStarted, the games platform's Scores and Achievements, and the analytics
 * Screens and Events lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Soomla.Store;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

/// <summary>J13 rewarded multiplier, J14 interstitials, J15 coin store, J20 sign-in, J21 analytics.</summary>
public class ServicesTests
{
    [Fact]
    public void AWatchedVideoDoublesWinsForTheNextSpinsAndShowsWhatItEarned()
    {
        var host = Game.EnterMachine(Game.Start(), 1);
        Assert.NotNull(host.Find("WatchAd"));
        // A completed video arms the multiplier for 10 spins.
        host.Run("click WatchAd");
        Assert.Equal(1, Advertisement.ShownCount);
        Assert.Contains("MultiplierSpins: 10 spins", host.Show());
        Assert.True(RewardedMultiplier.Inst.IsMultiplierActive());

        host.Run("click SpinButton");
        host.Run("wait 6");
        var won = Game.State.LastSpinWinnings;
        int len;
        // The recorded win equals what the board computes and is even. Half of it is counted as ad
        // winnings and shown as earned, and the spin counter drops to 9.
        Assert.Equal(BigInteger.ToInt64(won), host.Scene.Mach.Reels.CalcWinsOnBoard(out len, null));
        Assert.True(won > 0 && BigInteger.ToInt64(won) % 2 == 0);
        Assert.Equal(won / 2, Game.State.TotalAdWinnings);
        var screen = host.Show();
        Assert.Contains("MultiplierSpins: 9 spins", screen);
        Assert.Contains("AdEarned: EARNED: " + CashDisplay.FormatCash(won / 2), screen);
    }

    [Fact]
    public void ASkippedOrUnavailableVideoGivesNoMultiplier()
    {
        var host = Game.EnterMachine(Game.Start(), 1);
        // A skipped video leaves no multiplier. With no ad ready, clicking shows NoAdPopup and
        // plays nothing, so the count stays at 1 from the skipped video.
        Advertisement.NextResult = ShowResult.Skipped;
        host.Run("click WatchAd");
        Assert.False(RewardedMultiplier.Inst.IsMultiplierActive());
        Advertisement.Ready = false;
        host.Run("click WatchAd");
        Assert.NotNull(host.Find("NoAdPopup"));
        Assert.Equal(1, Advertisement.ShownCount);
    }

    [Fact]
    public void AnInterstitialShowsOnlyOnceTheDefsSpinAndTimeThresholdsHavePassed()
    {
        var dir = Game.NewDataDir();
        var host = Game.Start(dir);
        host.Run("wait 2");
        // Nine spins is below the threshold. At 10 spins one interstitial shows and its time is
        // saved.
        Game.State.TotalSpins = 9;
        host.Run("wait 2");
        Assert.Equal(0, Advertisement.ShownCount);

        Game.State.TotalSpins = 10;
        host.Run("wait 2");
        Assert.Equal(1, Advertisement.ShownCount);
        Assert.True(Game.State.LastInterstitialShownTicks > DateTime.UtcNow.AddMinutes(-1).Ticks);

        // Thirty spins within ten seconds show nothing more, because the time since the last ad
        // has not passed its threshold.
        Game.State.TotalSpins = 30;
        host.Run("wait 10");
        Assert.Equal(1, Advertisement.ShownCount);

        // A returning player's last ad and spins come from the save: no ad right after start.
        host = Game.Start(dir);
        host.Run("wait 3");
        Assert.Equal(0, Advertisement.ShownCount);
    }

    [Fact]
    public void TheStoreShowsPacksFromTheDefsAndAnUnpaidPurchaseCreditsNothing()
    {
        var host = Game.Start();
        host.Run("click StoreButton");
        host.Run("wait 0.2");
        var screen = host.Show();
        Assert.Contains("Pack2Coins: 3,000", screen);
        Assert.Contains("Pack2Bonus: +10%", screen);
        // Pack 2 is 3000 coins plus 10%, giving 3300 in all.
        Assert.Contains("Pack2Total: 3,300", screen);
        Assert.Contains("Pack2Price: $2.99", screen);

        // Starting the purchase shows a loading screen that closes within a second, and no chips
        // are added until the market reports payment.
        host.Run("click Pack2");
        Assert.Contains("coin_2", StoreEvents.PurchasesStarted);
        Assert.NotNull(host.Find("StoreLoading"));
        host.Run("wait 1");
        Assert.Null(host.Find("StoreLoading"));
        Assert.Equal((BigInteger)50, Game.State.Balance);

        StoreEvents.RaiseMarketPurchase((PurchasableVirtualItem)StoreInfo.GetItemByItemId("coin_2"), "test");
        // The reported purchase adds 3300 to 50, giving 3350, and sets 100 win-streak spins.
        Assert.Equal((BigInteger)3350, Game.State.Balance);
        Assert.Equal(100, Game.State.WinStreakSpins);
    }

    [Fact]
    public void MalformedBuyChipsDefsFallBackToAHundredCoins()
    {
        var host = Game.Start();
        // A string where the values list is expected makes pack 1 fall back to 100 coins with tier
        // 0.
        host.Scene.LobbyScreen.ApplyMod(MiniJSON.Json.Deserialize("{\"target\":\"global\",\"data\":{\"buy-chips\":{\"values\":\"bad\"}}}") as Dictionary<string, object>);
        long coins; double factor, tier, bonus;
        host.Scene.LobbyScreen.GetBuyChipsAmount(1, out coins, out factor, out tier, out bonus);
        Assert.Equal(100, coins);
        Assert.Equal(0, tier);
    }

    [Fact]
    public void SignInReportsScoresAndAchievementsIsRememberedAndSignOutForgetsIt()
    {
        var dir = Game.NewDataDir();
        var host = Game.EnterMachine(Game.Start(dir), 1);
        // Signing in swaps the sign-in button for leaderboards and saves the flag.
        host.Run("click SignIn");
        Assert.Null(host.Find("SignIn"));
        Assert.NotNull(host.Find("Leaderboards"));
        Assert.True(Game.State.SignedInToSocial);

        // One XP short of level 2, a spin levels up. It sends the XP score, a winnings score
        // asserted as TotalWinnings minus 200, and an achievement completed at 100.
        Game.State.XpEarned = SlotPlayerData.GetMinXpForLevel(2) - 1;
        host.Run("click SpinButton");
        host.Run("wait 6");
        var games = GooglePlayGames.PlayGamesPlatform.Instance;
        Assert.Equal(BigInteger.ToInt64(Game.State.XpEarned), games.Scores["CgkIpYDIivYREAIQBw"]);
        Assert.Equal(BigInteger.ToInt64(Game.State.TotalWinnings) - 200, games.Scores["CgkIpYDIivYREAIQCA"]);
        Assert.Equal(100.0, games.Achievements["CgkIpYDIivYREAIQAQ"]);

        // Restarting on the same directory signs in again from the saved flag, and signing out
        // clears the flag and brings the button back.
        host = Game.Start(dir);
        Assert.True(Social.localUser.authenticated);
        host.Run("click SignOut");
        Assert.False(Game.State.SignedInToSocial);
        Assert.NotNull(host.Find("SignIn"));
    }

    [Fact]
    public void ScreensSpinsAndLevelUpsAreSentToAnalytics()
    {
        var host = Game.EnterMachine(Game.Start(), 1);
        Game.State.XpEarned = SlotPlayerData.GetMinXpForLevel(2) - 1;
        host.Run("click SpinButton");
        host.Run("wait 6");
        host.Run("click LevelUpOk");
        host.Run("click StoreButton");
        // Events are recorded as category, action, label and value joined by commas.
        var ga = GoogleAnalyticsV3.getInstance();
        Assert.Contains("Lobby", ga.Screens);
        Assert.Contains("Machine.fruit", ga.Screens);
        Assert.Contains("Store", ga.Screens);
        // The spin event's value part varies, so only its prefix is checked.
        Assert.Contains(ga.Events, e => e.StartsWith("game,spin_outcome,fruit,"));
        Assert.Contains("game,level_up,Level Up,2", ga.Events);
        Assert.Contains("store,open,Store,0", ga.Events);
    }
}
