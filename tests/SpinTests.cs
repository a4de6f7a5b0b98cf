/*
 * Drives a slot machine through the game host to check whole spins, with every test entering
 * machine 1 and reading results from the shared Game.State. The first test clicks the spin button
 * and waits on engine time. The others set the bet, the lines and the visible symbols directly,
 * then call the reel manager's win count or the state's spin bookkeeping.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>J4: a spin, and the win rules it rests on.</summary>
public class SpinTests
{
    /// <summary>Puts these symbols in the visible rows, one string a reel, top row first.</summary>
    static void setBoard(SlotMachReelMgr reels, params string[] columns)
    {
        // Each reel keeps its rows in SymbolCodes, and only the leading characters are replaced,
        // so the rest of the strip stays as it was; columns needs one entry for every reel.
        var rs = reels.GetReels();
        for (int i = 0; i < rs.Length; i++) rs[i].SymbolCodes = columns[i] + rs[i].SymbolCodes.Substring(columns[i].Length);
    }

    [Fact]
    public void ASpinTakesTheBetStopsTheReelsPaysTheLinesAndSavesEverything()
    {
        var dir = Game.NewDataDir();
        var host = Game.EnterMachine(Game.Start(dir), 1);
        host.Run("click SpinButton");
        host.Run("wait 0.5");
        // Half a second in, the reels still turn, but the spin is already counted.
        Assert.True(host.Scene.Mach.Reels.IsSpinning);
        Assert.Equal(1, Game.State.TotalSpins);
        host.Run("wait 6");

        var state = Game.State;
        var won = state.LastSpinWinnings;
        Assert.False(host.Scene.Mach.Reels.IsSpinning);
        // 49 is the fresh balance of 50 less a one-coin bet, which also gives the single XP below.
        Assert.Equal(49 + won, state.Balance);
        Assert.Equal((BigInteger)1, state.XpEarned);
        Assert.True(won > 0, "the first spin is set up to win");
        Assert.Contains("WinningsText: " + CashDisplay.FormatCash(won), host.Show());
        Assert.NotNull(host.Find("PaylineSource(Clone)"));
        Assert.True(host.Find("WinSound").GetComponent<AudioSource>().PlayCount > 0);
        int len;
        // Counting the stopped board again must give what was paid, so the payout depends on the
        // board alone.
        Assert.Equal(BigInteger.ToInt64(won), host.Scene.Mach.Reels.CalcWinsOnBoard(out len, null));

        host.Run("wait 1");
        var saved = System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "save.dat.txt"));
        // The balance is saved as a base-36 string.
        Assert.Contains("\"bal\":\"" + state.Balance.ToString(36) + "\"", saved);
        Assert.Contains("\"reelcodes\"", saved);
    }

    [Fact]
    public void PlayedLinesPayMatchesFromTheLeftTimesTheBetButNotScatterLines()
    {
        var host = Game.EnterMachine(Game.Start(), 1);
        var reels = host.Scene.Mach.Reels;
        var machine = Game.State.ActiveMachine;
        machine.BetLevelIndex = 2; // bet 5
        machine.PaylinesPlayed = 2; // lines 11111, 00000, 22222

        // top row: 3 cherries; middle: 4 lemons broken by a grape; bottom: scatters lead.
        setBoard(reels, "AB*", "AB*", "AB*", "CBA", "DCA");
        var lines = new List<Payline>();
        int longest;
        // The top line has 3 of a kind, which pays 5, and the middle line has 4, which pays 40;
        // the three leading scatters on the bottom line pay nothing, so the sum times the bet of 5
        // is 225.
        Assert.Equal((5 + 40) * 5, reels.CalcWinsOnBoard(out longest, lines));
        Assert.Equal(4, longest);
        // Sorting makes the check independent of the order in which lines are found; each digit is
        // the row on a reel, counted from 0 at the top.
        Assert.Equal(new[] { "[11111]", "[00000]" }, lines.Select(l => l.ToString()).OrderByDescending(s => s));

        // five sevens on the middle line; only the first line is played.
        machine.PaylinesPlayed = 0;
        setBoard(reels, "AEA", "BEB", "CEC", "DED", "AEA");
        // A value of 0 plays only the middle line, and five sevens on it pay 2500 times the bet of
        // 5.
        Assert.Equal(2500 * 5, reels.CalcWinsOnBoard(out longest, lines));
        Assert.Equal(5, longest);
    }

    [Fact]
    public void SpinBookkeepingNeverTakesTheBalanceBelowZeroAndTracksStreaksAndBiggestWin()
    {
        var host = Game.EnterMachine(Game.Start(), 1);
        var state = Game.State;
        state.Balance = 3;
        state.ActiveMachine.BetLevelIndex = 2; // bet 5
        // A balance of 3 cannot cover the bet of 5, so it stops at 0 and XP grows by the 3
        // actually taken.
        state.StartSpin(5);
        Assert.Equal((BigInteger)0, state.Balance);
        Assert.Equal((BigInteger)3, state.XpEarned);

        state.StartWinStreak(3);
        // A losing spin still uses up one of the three streak spins.
        state.EndSpin(0, host.Scene.Mach.Reels);
        Assert.Equal(1, state.LosingStreakSpins);
        Assert.Equal(2, state.WinStreakSpins);
        state.EndSpin(70, host.Scene.Mach.Reels);
        state.EndSpin(20, host.Scene.Mach.Reels);
        Assert.Equal(0, state.LosingStreakSpins);
        Assert.Equal((BigInteger)70, state.BiggestWin);
        // EndSpin adds each win to the balance: 0 + 70 + 20.
        Assert.Equal((BigInteger)90, state.Balance);
        Assert.Equal(0, state.WinStreakSpins);
    }
}
