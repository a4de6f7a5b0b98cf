/*
 * Drives the game through a host that takes scripted commands (click, wait, key, call, set) and
 * checks what entering a slot machine does. It covers the age gate shown before the first entry,
 * locked and version-gated machines staying in the lobby, the sorted bet list, and the reels and
 * paytable built for a machine. It also checks that a board survives a restart from the same data
 * directory. Game.Start returns the host, Game.EnterMachine moves it into a machine by number, and
 * Game.State holds the player data each check reads.
 */
using UnityEngine;
using Xunit;

/// <summary>J3: entering a machine.</summary>
public class MachineTests
{
    [Fact]
    public void AnUnlockedMachineOpensAfterTheAgeGateWithReelsPaytableAndBets()
    {
        var host = Game.Start();
        // Without age verification the first click on a machine opens the verification screen
        // instead of the machine, so no spin button exists yet.
        host.Run("click Machine1");
        Assert.NotNull(host.Find("AgeVerify"));
        Assert.Null(host.Find("SpinButton"));

        // EnterMachine gets past the gate. Afterwards the lobby is gone and machine 1 is the fruit
        // machine, with five reels and five paytable rows.
        Game.EnterMachine(host, 1);
        var screen = host.Show();

        Assert.Equal("fruit", Game.State.ActiveMachineName);
        Assert.Null(host.Find("Lobby"));
        Assert.Contains("reels, top row first:", screen);
        Assert.Equal(5, host.Scene.Mach.Reels.ReelCount);
        Assert.Equal(5, host.Scene.Machine.GetComponentsInChildren<PaytableSymbolDisplay>().Length);
        Assert.Contains("BetText: 1 / 25", screen);
        Assert.Contains("LinesText: 1 / 9", screen);
    }

    [Fact]
    public void ALockedMachineOnlyPlaysTheLockedSound()
    {
        var host = Game.Start();
        host.Run("click Machine3");
        // A locked machine plays its locked sound exactly once, and neither asks for age nor
        // leaves the lobby.
        Assert.Equal(1, host.Find("LockedSound").GetComponent<AudioSource>().PlayCount);
        Assert.Null(host.Find("AgeVerify"));
        Assert.NotNull(host.Find("Lobby"));
    }

    [Fact]
    public void AMachineThatNeedsANewerVersionIsNotEntered()
    {
        var host = Game.Start();
        Game.State.IsAgeVerified = true;
        // The mod raises the gems machine's required version to 1.10, which compares above the
        // running 1.3 number by number. Clicking Machine2 therefore opens nothing, while machine 1
        // still enters.
        host.Run("call Lobby LobbyScreen.ApplyMod {\"target\":\"gems\",\"data\":{\"ver\":\"1.10\"}}");
        host.Run("click Machine2");
        host.Run("wait 1");
        Assert.Null(host.Find("Machine"));
        Game.EnterMachine(host, 1);
        Assert.Equal("fruit", Game.State.ActiveMachineName);
    }

    [Fact]
    public void BetListIsSortedWithDuplicatesDropped()
    {
        var host = Game.EnterMachine(Game.Start(), 2);
        // The gems defs' bets come back in ascending order, with each value appearing once.
        Assert.Equal(new long[] { 2, 5, 10, 20 }, host.Scene.Mach.Defs.BetAmounts);
    }

    [Fact]
    public void TheSavedBoardIsRestoredWhenTheMachineIsEnteredAgain()
    {
        var dir = Game.NewDataDir();
        var host = Game.EnterMachine(Game.Start(dir), 1);
        host.Run("click SpinButton");
        // Six seconds lets the spin finish and the board be saved. The second Start on the same
        // directory reloads the data, and every reel and row must show the saved code.
        host.Run("wait 6");
        var board = Game.State.ActiveMachine.GetBoard(null);

        host = Game.EnterMachine(Game.Start(dir), 1);
        var reels = host.Scene.Mach.Reels;
        for (int r = 0; r < reels.ReelCount; r++)
            for (int row = 0; row < reels.SymbolCount; row++) Assert.Equal(board[r, row], reels.GetCodeAt(r, row));
    }

    [Fact]
    public void AReelSourceLeftActiveInTheSceneStillMakesWorkingReels()
    {
        var exceptions = new System.Collections.Generic.List<string>();
        Application.LogCallback log = (c, s, t) => { if (t == LogType.Exception) exceptions.Add(c); };
        Application.logMessageReceived += log;
        var host = Game.Start();
        // Each reel made from an active source runs Awake before the manager is assigned.
        host.Scene.Mach.Reels.ReelSource.gameObject.SetActive(true);
        host.Run("wait 0.1");
        Game.EnterMachine(host, 1);
        host.Run("click SpinButton");
        host.Run("wait 6");
        Application.logMessageReceived -= log;

        Assert.Empty(exceptions);
        Assert.Equal(1, Game.State.TotalSpins);
        Assert.Contains("reels, top row first:", host.Show());
    }

    [Fact]
    public void ThePaytableRowsOfTheNextMachineReadTheirOwnBaseValues()
    {
        var host = Game.EnterMachine(Game.Start(), 1);
        // The same paytable row object is reused by the next machine, so both its small and big
        // base values must be re-read from machine 2's defs rather than keep fruit's.
        var row = host.Scene.Machine.GetComponentsInChildren<PaytableSymbolDisplay>()[0];
        Assert.Equal((BigInteger)row.BaseValue, row.BaseValueBig);
        var fruit = row.BaseValue;
        host.Run("key Escape");
        Game.EnterMachine(host, 2);
        Assert.NotEqual(fruit, row.BaseValue);
        Assert.Equal((BigInteger)row.BaseValue, row.BaseValueBig);
    }
}
