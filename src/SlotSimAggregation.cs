/*
 * Runs SlotAutoSim SimulationCount times and summarizes the balances it recorded for each level.
 * OnEnable validates the settings and starts the first run. Update waits while the simulation is
 * enabled, then folds its SpinResults into one Stats entry per level and resets the player data
 * and lobby. On a later frame it either restarts the simulation or, once the count is used up,
 * writes the CSV.
 */
using System;
using System.IO;
using UnityEngine;

[RequireComponent(typeof(SlotAutoSim))]
public class SlotSimAggregation : MonoBehaviour
{
	public int SimulationCount;

	SlotAutoSim sim;
	Stats[] perLevelStats;

	void OnEnable()
	{
		sim = GetComponent<SlotAutoSim>();
		// Each invalid setting logs an error and disables this component without starting the
		// simulation.
		if(SimulationCount < 1) {
			Debug.LogError("Cannot run SlotSimAggregation if SimulationCount is less than 1.");
			enabled = false;
		} else if(sim.SimTargetLevel <= 1) {
			Debug.LogError("Cannot run SlotSimAggregation if SlotAutoSim.SimTargetLevel is less than 2.");
			enabled = false;
		} else if(sim.CalcLevelStats) {
			Debug.LogError("Cannot run SlotSimAggregation if SlotAutoSim.CalcLevelStats mode is enabled.");
			enabled = false;
		} else {
			// Index i holds level i + 1.
			perLevelStats = new Stats[sim.SimTargetLevel];
			for(int i = 0; i < perLevelStats.Length; i++) {
				perLevelStats[i] = new Stats(i + 1);
			}
			sim.enabled = true;
		}
	}

	void Update()
	{
		if(sim.enabled) {
			return;
		}

		// result collection
		if(sim.SpinResults.Count > 0) {
			for(var i = 0; i < sim.SpinResults.Count; i++) {
				// Levels are 1-based; a spin that jumped past SimTargetLevel has no row and is skipped.
				if(sim.SpinResults[i].Level > perLevelStats.Length) {
					continue;
				}
				perLevelStats[sim.SpinResults[i].Level - 1].AddData(sim.SpinResults[i].Balance);
			}
			sim.SpinResults.Clear();
			SaveDataMgr.Inst.ResetPlayerData();
			LobbyScreen.Inst.ReInitJson();
			return;
		}

		// sim delay between reset
		LobbyScreen.Inst.Hud.GoToLobby();
		LobbyScreen.Inst.ResetLobby();

		// have we finished?
		if(--SimulationCount > 0) {
			sim.enabled = true;
		} else {
			writeCsvData();
			this.enabled = false;
		}
	}

	void writeCsvData()
	{
		var now = DateTime.UtcNow;
		var strNow = string.Format("{0:yyyyMMdd-HHmmss}", now);
		// The file goes to persistentDataPath, named by UTC time to the second.
		var path = Application.persistentDataPath + "/sim-agg-" + strNow + ".csv.txt";
		var contents = "Level,MaxBalance,MinBalance,TotalBalance,Count,AverageBalance";
		for(var i = 0; i < perLevelStats.Length; i++) {
			contents += "\r\n" + perLevelStats[i].ToCSV();
		}
		File.WriteAllText(path, contents);
	}

	/// <summary>
	/// Holds running balance statistics for one level. Because it is a struct held in an array,
	/// calling AddData on the array element updates the stored value in place.
	/// </summary>
	struct Stats
	{
		public int Level;
		public BigInteger MaxBalance;
		public BigInteger MinBalance;
		public BigInteger BalanceSum;
		public int SumCount;

		public Stats(int level)
		{
			Level = level;
			MaxBalance = 0;
			// Min is taken from the first balance added.
			MinBalance = 0;
			BalanceSum = 0;
			SumCount = 0;
		}

		public BigInteger BalanceAvg {
			get {
				// With no samples, the average is 0, which avoids dividing by zero.
				if(SumCount == 0) {
					return 0;
				}
				return BalanceSum / SumCount;
			}
		}

		public void AddData(BigInteger balance)
		{
			if(balance > MaxBalance) {
				MaxBalance = balance;
			}
			if(SumCount == 0 || balance < MinBalance) {
				MinBalance = balance;
			}
			BalanceSum += balance;
			SumCount++;
		}

		public string ToCSV()
		{
			return Level + "," + MaxBalance + "," + MinBalance + "," + BalanceSum + "," + SumCount + "," + BalanceAvg;
		}
	}
}
