using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>J9 scatter bonus, J10 prize wheel, J11 pachinko, J12 timed bonus chest.</summary>
public class BonusTests
{
    [Fact]
    public void EnoughScattersFlyToTheBonusAndOpenTheMachinesBonusGame()
    {
        // The lobby applies the developers' mod while it shows: every spin gives the bonus, so the
        // first spin tops the board up to three scatters, one a reel (seed 2 once showed two).
        var host = Game.Start(seed: 2);
        host.Scene.LobbyScreen.DebugSlotMachMod = "{\"target\":\"fruit\",\"data\":{\"odds\":{\"bonus\":1}}}";
        host.Run("wait 0.5");
        Game.EnterMachine(host, 1);
        host.Run("hold SpinButton 1.2");
        for (int i = 0; i < 60 && !host.Scene.Wheel.activeSelf; i++) host.Run("wait 1");

        Assert.True(host.Scene.Wheel.activeSelf);
        Assert.Equal(1, Game.State.TotalSpins);
        Assert.True(host.Scene.Mach.Reels.GetScattersOnBoard() >= 3);
        Assert.Equal(1, host.Find("BonusSound").GetComponent<AudioSource>().PlayCount);
        Assert.False(host.Scene.Pachinko.activeSelf);
        var spins = Game.State.TotalSpins;
        host.Run("wait 5");
        Assert.Equal(spins, Game.State.TotalSpins);
    }

    [Fact]
    public void TappingTheWheelSpinsItUntilItStopsThenPaysTheSliceTimesTheBet()
    {
        var host = Game.EnterMachine(Game.Start(), 1);
        host.Scene.Wheel.SetActive(true);
        host.Run("wait 0.5");
        host.Scene.Wheel.SetActive(false);
        host.Run("click BetUp");
        host.Scene.Wheel.SetActive(true);
        host.Run("wait 0.5");
        // Opened again after the bet changed, it shows the prizes of the bet now.
        Assert.Contains("SliceValue: 2,000", host.Show());
        var wheel = host.Scene.Wheel.GetComponent<BonusWheel>();
        var balance = Game.State.Balance;
        host.Run("click BonusWheel");
        host.Run("wait 1");
        Assert.True(Mathf.Abs(wheel.RotatingWheel.angularVelocity) > 100);
        Assert.Null(host.Find("TapToSpin"));
        for (int i = 0; i < 40 && wheel.RotatingWheel.angularVelocity != 0; i++) host.Run("wait 0.5");

        var won = wheel.SliceValues[wheel.SelectedIndex];
        Assert.Equal(2 * wheel.BaseSliceValues[wheel.SelectedIndex], BigInteger.ToInt32(won));
        host.Run("wait 0.1");
        Assert.Equal(balance + won, Game.State.Balance);
        host.Run("wait 5");
        Assert.False(host.Scene.Wheel.activeSelf);

        // A prize past the int range is the slice times the bet all the same.
        wheel.BaseSliceValues[0] = 2000000000;
        host.Scene.Wheel.SetActive(true);
        host.Run("wait 0.1");
        Assert.Equal((BigInteger)4000000000L, wheel.SliceValues[0]);
    }

    [Fact]
    public void TheSliceUnderThePointerComesFromTheWheelAngle()
    {
        var host = Game.EnterMachine(Game.Start(), 1);
        host.Scene.Wheel.SetActive(true);
        host.Run("wait 0.1");
        var wheel = host.Scene.Wheel.GetComponent<BonusWheel>();
        var rb = wheel.RotatingWheel;
        // Each slice spans 45 degrees, centred on it: -22.5..22.5 is slice 0, and the slice under the pointer
        // steps down as the wheel turns.
        foreach (var (angle, index) in new[] { (0f, 0), (22f, 0), (23f, 7), (180f, 4), (315f, 1), (340f, 0) })
        {
            rb.rotation = angle;
            Assert.Equal(index, wheel.SelectedIndex);
        }
    }

    [Fact]
    public void PachinkoCoinsSettleInSlotsAndPayTheSumOfTheirSlotsTimesTheBet()
    {
        var host = Game.EnterMachine(Game.Start(), 2);
        host.Scene.Pachinko.SetActive(true);
        host.Run("wait 0.2");
        Assert.Contains("SlotValue1: 200", host.Show());
        var balance = Game.State.Balance;
        host.Run("click DropCoins");
        Assert.Equal(3, host.Scene.Pachinko.GetComponentsInChildren<Rigidbody2D>().Length);
        for (int i = 0; i < 30 && host.Scene.Pachinko.activeSelf; i++) host.Run("wait 0.5");

        Assert.False(host.Scene.Pachinko.activeSelf);
        var won = BigInteger.ToInt32(Game.State.Balance - balance);
        var slotPays = new[] { 200, 40, 100, 40, 200 };
        var sums = from a in slotPays from b in slotPays from c in slotPays select a + b + c;
        Assert.Contains(won, sums);
        Assert.Equal((BigInteger)won, host.Scene.Pachinko.GetComponent<PachinkoMinigame>().WinningsDisplay.DisplayAmount);
    }

    [Fact]
    public void TheTimedBonusAsksForTheAgeThenDropsTheChestPaysAndCountsDownAgain()
    {
        var host = Game.Start();
        host.Run("click ClaimBonus");
        Assert.NotNull(host.Find("AgeVerify"));
        host.Run("click Key4");
        host.Run("click Key0");
        host.Run("click Confirm");
        host.Run("click ClaimBonus");
        Assert.NotNull(host.Find("Chest"));
        host.Run("wait 6");

        Assert.Null(host.Find("Chest"));
        Assert.Equal((BigInteger)350, Game.State.Balance);
        Assert.True(Game.State.WinStreakSpins >= 10);
        var screen = host.Show();
        Assert.Contains("BonusCountdown: 01:59:5", screen);
        Assert.DoesNotContain("ClaimBonus", screen);

        Game.State.LastBonusTimeTicks = DateTime.UtcNow.AddHours(-3).Ticks;
        host.Run("wait 0.1");
        Assert.Contains("ClaimBonus", host.Show());
        // The ready glow blinks: hidden half of each second, shown the other half.
        var glow = host.Find("BonusGlow").GetComponent<CanvasRenderer>();
        var alphas = Enumerable.Range(0, 8).Select(i => { host.Run("wait 0.25"); return glow.GetAlpha(); }).ToList();
        Assert.Contains(0f, alphas);
        Assert.Contains(1f, alphas);
    }
}
