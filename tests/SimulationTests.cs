/*
 * Runs the SlotAutoSim and SlotSimAggregation components on the scene's Simulation object and
 * checks their logs, files and the odds report. verifiedStart marks the player age-verified so
 * simulated entries skip the gate, and adds a log listener that collects every message into the
 * given list. Tests enable components with the host's set command, then poll with wait until the
 * components disable themselves or a result appears.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>J29 simulation tools, J30 odds report.</summary>
public class SimulationTests
{
    static Host verifiedStart(List<string> log)
    {
        var host = Game.Start();
        Game.State.IsAgeVerified = true;
        Application.logMessageReceived += (c, s, t) => log.Add(c);
        return host;
    }

    [Fact]
    public void TheSimulationPlaysToTheTargetLevelAndLogsACsvOfStates()
    {
        var log = new List<string>();
        var host = verifiedStart(log);
        host.Run("set Simulation SlotAutoSim.enabled true");
        host.Run("wait 2");
        Assert.True(SlotAutoSim.IsSimulationRunning);
        // Polls for up to 60 seconds for the run to end.
        for (int i = 0; i < 60 && SlotAutoSim.IsSimulationRunning; i++) host.Run("wait 1");

        var sim = host.Find("Simulation").GetComponent<SlotAutoSim>();
        Assert.False(sim.enabled);
        Assert.True(Game.State.Level >= 3);
        Assert.Equal("gems", Game.State.ActiveMachineName);
        // The results log splits into a title line, the column header, one row per spin, and an
        // empty part after the final newline, which gives Count + 3. The last balance is in the
        // row before that empty part.
        var csv = log.Single(l => l.StartsWith("Simulation results:")).Split('\n');
        Assert.Equal(" SPIN# , LV,    XP    ,  BALANCE ", csv[1]);
        Assert.Equal(sim.SpinResults.Count + 3, csv.Length);
        Assert.EndsWith(Game.State.Balance.ToString(), csv[csv.Length - 2]);
    }

    [Fact]
    public void AggregationRepeatsFromAFreshPlayerAndWritesPerLevelBalances()
    {
        var host = verifiedStart(new List<string>());
        host.Run("set Lobby LobbyScreen.AgeVerifierScreen null");
        host.Run("set Simulation SlotSimAggregation.SimulationCount 2");
        host.Run("set Simulation SlotSimAggregation.enabled true");
        var agg = host.Find("Simulation").GetComponent<SlotSimAggregation>();
        for (int i = 0; i < 120 && agg.enabled; i++) host.Run("wait 1");

        var file = Directory.GetFiles(Application.persistentDataPath, "sim-agg-*.csv.txt").Single();
        // Rows are separated by CRLF with no trailing newline, so the header plus levels 1 to 3
        // gives 4.
        var rows = File.ReadAllText(file).Split("\r\n");
        Assert.Equal("Level,MaxBalance,MinBalance,TotalBalance,Count,AverageBalance", rows[0]);
        Assert.Equal(4, rows.Length);
        var table = rows.Skip(1).Select(r => r.Split(',').Select(long.Parse).ToArray()).ToArray();
        Assert.Equal(new long[] { 1, 2, 3 }, table.Select(r => r[0]));
        // Two runs produce at least four level entries in all. Where a level has entries, the
        // average is the total divided by the count with integer division, and the max is not
        // below the min.
        Assert.True(table.Sum(r => r[4]) >= 4);
        foreach (var r in table.Where(r => r[4] > 0))
        {
            Assert.Equal(r[3] / r[4], r[5]);
            Assert.True(r[1] >= r[2]);
        }
    }

    [Fact]
    public void AggregationRefusesBadSettings()
    {
        var log = new List<string>();
        var host = verifiedStart(log);
        var agg = host.Find("Simulation").GetComponent<SlotSimAggregation>();
        // Three settings are refused in turn: zero runs, a target level of 1, and level-stats mode
        // on. Each logs a refusal and leaves both components off.
        host.Run("set Simulation SlotSimAggregation.SimulationCount 0");
        host.Run("set Simulation SlotSimAggregation.enabled true");
        host.Run("set Simulation SlotSimAggregation.SimulationCount 1");
        host.Run("set Simulation SlotAutoSim.SimTargetLevel 1");
        host.Run("set Simulation SlotSimAggregation.enabled true");
        host.Run("set Simulation SlotAutoSim.SimTargetLevel 3");
        host.Run("set Simulation SlotAutoSim.CalcLevelStats true");
        host.Run("set Simulation SlotSimAggregation.enabled true");
        Assert.Equal(3, log.Count(l => l.StartsWith("Cannot run SlotSimAggregation")));
        Assert.False(agg.enabled);
        Assert.False(SlotAutoSim.IsSimulationRunning);
    }

    [Fact]
    public void LevelStatsModePrintsMaxBetXpAndSpinsPerLevel()
    {
        var log = new List<string>();
        var host = verifiedStart(log);
        host.Run("set Simulation SlotAutoSim.CalcLevelStats true");
        host.Run("set Simulation SlotAutoSim.enabled true");
        for (int i = 0; i < 300 && !log.Any(l => l.StartsWith("results:")); i++) host.Run("wait 1");

        var table = log.Single(l => l.StartsWith("results:")).Split('\n');
        Assert.Equal("Level,MaxBet,XpNeeded,SpinsToNextLvl,TotalSpins", table[1]);
        var xpTo2 = SlotPlayerData.GetMinXpForLevel(2);
        // Level 1 allows a 225 bet and needs 20 XP, so spins to the next level is 20*2/225,
        // truncated to 0.
        Assert.Equal("1,225," + xpTo2 + "," + (xpTo2 * 2 / 225) + ",0", table[2]);
        // Row 101 is level 100, so the table runs through 100 levels.
        Assert.StartsWith("100,", table[101]);
    }

    [Fact]
    public void TheOddsReportWeighsEachPayoutByItsShareOfTheBias()
    {
        var host = Game.EnterMachine(Game.Start(), 1);
        var report = host.Run("call Machine SlotMachDefs.PrintOdds").Split('\n');
        Assert.Equal("Defs.Odds for Machine id=fruit:", report[0].Trim());
        // The bias sum is 396+588+165 = 1149, so Code A at M=3 weighs 5*300/1149, about 1.31.
        const float sum = 396 + 3 * 196 + 165;
        Assert.Contains("Code=A, M=3 [bias=300, val=5, weighted=" + (5 * 300 / sum) + "]", report[1]);
        Assert.Contains("M=5 [bias=5, val=2500, weighted=" + (2500 * 5 / sum) + "]", report[5]);
        Assert.Equal("Win Pct=0.3, Bonus Pct=0.05", report[6].Trim());
        Assert.StartsWith("  Code=A, M=3 [variance=", report[10]);
        Assert.Contains(", M=5 [variance=", report[10]);
        Assert.StartsWith("Payout Sigma=", report[15]);
    }
}
