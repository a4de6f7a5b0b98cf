/*
 * These tests check the machine's controls: bets and paylines, auto-spin, and the back key. Each
 * test starts a game and enters machine 1 through Game.EnterMachine, then drives the returned Host
 * with text commands such as click, hold, wait, key and set. After that it checks the screen text
 * from Show, how often named sounds played, and the shared Game.State.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>J5 bets and lines, J6 auto-spin, J7 the back key.</summary>
public class ControlsTests
{
    /// <summary>
    /// A refused action is detected by the denied sound's play counter rising, so the checks
    /// compare its running total after each step.
    /// </summary>
    static int plays(Host host, string sound) { return host.Find(sound).GetComponent<AudioSource>().PlayCount; }

    [Fact]
    public void BetAndLineButtonsStepWithinTheDefsAndShowTheTotalAndPlayedLines()
    {
        var host = Game.EnterMachine(Game.Start(), 1);
        // At the first bet level, BetDown is expected to be refused and play the denied sound
        // once.
        host.Run("click BetDown");
        Assert.Equal(1, plays(host, "DeniedSound"));
        host.Run("click BetUp");
        // Paylines are drawn at depth -1, so the segment particles checked below are expected at
        // -1.01.
        host.Run("set PaylineRenderer SlotMachPaylineRenderer.ZPos -1");
        host.Run("click LinesUp");
        host.Run("click LinesUp");
        host.Run("wait 0.1");
        // each segment's particle sits on the drawn lines' depth, just toward the camera.
        var drawn = host.Scene.Machine.GetComponentsInChildren<LineRenderer>().Where(l => l.name == "PaylineSource(Clone)").ToArray();
        Assert.Equal(3, drawn.Length);
        Assert.All(drawn.SelectMany(l => l.GetComponentsInChildren<ParticleSystem>().Take(6)), p => Assert.Equal(-1.01f, p.transform.position.z, 3));
        var screen = host.Show();
        // After one BetUp and two LinesUp, the bet is 2 on 3 lines, so the total bet is 2 × 3 = 6.
        Assert.Contains("BetText: 2 / 25", screen);
        Assert.Contains("LinesText: 3 / 9", screen);
        Assert.Contains("TotalBetText: 6", screen);
        Assert.Equal(3, host.Scene.Machine.GetComponentInChildren<SlotMachPaylineRenderer>().WinningPaylines.Count);
        // After 1.5 seconds the shown paylines are expected to be cleared.
        host.Run("wait 1.5");
        Assert.Empty(host.Scene.Machine.GetComponentInChildren<SlotMachPaylineRenderer>().WinningPaylines);

        host.Run("click MaxBet");
        // Max bet gives 25 on all 9 lines, which is 225, so a further LinesUp is refused.
        Assert.Contains("TotalBetText: 225", host.Show());
        host.Run("click LinesUp");
        Assert.Equal(2, plays(host, "DeniedSound"));
        host.Run("click LinesDown");
        Assert.Contains("LinesText: 8 / 9", host.Show());
    }

    [Fact]
    public void ABetManagerGoneFromTheSceneNoLongerTakesTheSpinResults()
    {
        var host = Game.EnterMachine(Game.Start(), 1);
        // The wait lets the destruction take effect before the spin, so no winnings text should
        // appear even though the spin wins.
        Object.Destroy(host.Find("Controls").GetComponent<SlotMachLineBetMgr>());
        host.Run("wait 0.1");
        host.Run("click SpinButton");
        host.Run("wait 6");
        Assert.True(Game.State.LastSpinWinnings > 0, "the first spin is set up to win");
        Assert.DoesNotContain("WinningsText", host.Show());
    }

    [Fact]
    public void OutOfRangeBetAndLineIndexesAreClampedToTheNearestEnd()
    {
        var host = Game.EnterMachine(Game.Start(), 1);
        var machine = Game.State.ActiveMachine;
        var defs = host.Scene.Mach.Defs;
        // Bet index 7 is expected to clamp to the top index 4, and -1 paylines to 0.
        machine.BetLevelIndex = 7;
        machine.PaylinesPlayed = -1;
        machine.ValidateBetAndLines(defs);
        Assert.Equal(4, machine.BetLevelIndex);
        Assert.Equal(0, machine.PaylinesPlayed);
    }

    [Fact]
    public void HoldingSpinStartsAutoSpinUntilAControlOrTheCoinsStopIt()
    {
        var host = Game.EnterMachine(Game.Start(), 1);
        var auto = host.Scene.Machine.GetComponentInChildren<SlotMachAutoSpin>();
        // Holding the spin button for 1.2 seconds is what starts auto-spin.
        host.Run("hold SpinButton 1.2");
        Assert.True(auto.AutoSpinning);
        Assert.NotNull(host.Find("AutoSpinning"));
        host.Run("wait 12");
        Assert.True(Game.State.TotalSpins >= 3);

        while (!host.Scene.Mach.Reels.IsSpinning) host.Run("wait 0.1");
        host.Run("click BetUp");
        Assert.False(auto.AutoSpinning);
        host.Run("wait 6");
        var spins = Game.State.TotalSpins;
        host.Run("wait 6");
        // No spin may start during the second six seconds, which shows auto-spin has stopped.
        Assert.Equal(spins, Game.State.TotalSpins);

        // With no coins, holding spin must neither start auto-spin nor add a spin.
        Game.State.Balance = 0;
        host.Run("hold SpinButton 1.2");
        host.Run("wait 2");
        Assert.False(auto.AutoSpinning);
        Assert.Equal(spins, Game.State.TotalSpins);
    }

    [Fact]
    public void BackKeyFastStopsASpinThenLeavesTheMachineThenAsksToQuit()
    {
        var host = Game.EnterMachine(Game.Start(), 1);
        host.Run("click SpinButton");
        host.Run("wait 0.5");
        // The first Escape during a spin only fast-stops the reels, so the machine is still shown.
        host.Run("key Escape");
        Assert.NotNull(host.Find("Machine"));
        host.Run("wait 1");
        Assert.False(host.Scene.Mach.Reels.IsSpinning);

        host.Run("wait 5");
        // The wheel is switched on here to check that leaving the machine also hides it.
        host.Scene.Wheel.SetActive(true);
        host.Run("key Escape");
        Assert.Null(host.Find("Machine"));
        Assert.False(host.Scene.Wheel.activeSelf);
        Assert.NotNull(host.Find("Lobby"));
        Assert.Equal("", Game.State.ActiveMachineName);

        host.Run("key Escape");
        Assert.NotNull(host.Find("ExitPopup"));
        host.Run("click Quit");
        Assert.True(host.Quit);
    }
}
