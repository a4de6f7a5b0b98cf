/*
 * Drives the slot game automatically to produce balancing data, in one of two modes. In the first
 * mode it moves to the right machine, sets bets, tops up the balance with bonuses when needed,
 * spins once, and records a deep copy of the player state; it repeats until the target level is
 * reached, then logs a CSV. In the second mode it forces the level from 1 to 100, visits every
 * unlocked machine to find the largest bet, and logs XP and spin estimates per level.
 * IsSimulationRunning is static and is true while a simulation run is active.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class SlotAutoSim : MonoBehaviour
{
	public int LockMachineIndex = -1;
	public int SimTargetLevel;
	public int BonusChestBaseAmt = 100;
	public bool HideColumnHeaders;
	public float AdBonusUsage;
	public bool SinglePayline;
	public SlotMachHud HUD;
	public LobbyScreen Lobby;
	public SlotMach Machine;
	public SlotMachLineBetMgr LineBets;
	public SlotMachReelMgr ReelMgr;
	public bool CalcLevelStats;

	public static bool IsSimulationRunning { get; private set; }

	public List<SlotPlayerData> SpinResults { get; private set; }

	void OnEnable()
	{
		if(CalcLevelStats) {
			StartCoroutine(calculateLevelUpStats(100));
		} else {
			StartCoroutine(runSimulation());
		}
	}

	IEnumerator runSimulation()
	{
		yield return null;
		IsSimulationRunning = true;
		SpinResults = new List<SlotPlayerData>();
		// Each simLoop coroutine finishes before the level is checked again.
		while(SaveDataMgr.Inst.PlayerState.Level < SimTargetLevel) {
			yield return StartCoroutine(simLoop());
		}
		Debug.Log("Simulation results:\n" + buildCsv());
		IsSimulationRunning = false;
		// Disabling the component marks completion, and SpinResults stays filled for
		// SlotSimAggregation to read.
		this.enabled = false;
	}

	int getTargetMachineIndex()
	{
		if(LockMachineIndex >= 0) {
			return LockMachineIndex;
		}
		for(var i = 0; i < Lobby.MachineCount - 1; i++) {
			if(!Lobby.IsMachineUnlocked(i + 1)) {
				return i;
			}
		}
		return Lobby.MachineCount - 1;
	}

	/// <summary>
	/// adSpins counts down loops until the next chance to clear the video-watched spin count.
	/// lastLevel detects level changes between loops.
	/// </summary>
	int adSpins;
	int lastLevel;
	IEnumerator simLoop()
	{
		int targetMachine = getTargetMachineIndex();
		// The game returns to the lobby only when a different machine is open, then waits for the
		// transition to finish plus 1.25 seconds.
		if(Machine.gameObject.activeSelf) {
			int curMachIndex = Lobby.GetIndexForId(Machine.MachineId);
			if(curMachIndex != targetMachine) {
				HUD.GoToLobby();
				while(Machine.gameObject.activeSelf || !Lobby.gameObject.activeSelf) {
					yield return null;
				}
				yield return new WaitForSeconds(1.25f);
			}
		}

		// make sure that machine selection control due to level-up is taken into account
		int level = SaveDataMgr.Inst.PlayerState.Level;
		// A level change, or entering a machine from the lobby, sets waitFrame, which adds two
		// frames before the spin.
		var waitFrame = level != lastLevel;
		lastLevel = level;

		if(Lobby.gameObject.activeSelf) {
			waitFrame = true;
			Lobby.OnSelectMachine(targetMachine, false);
			while(!Machine.gameObject.activeSelf || Lobby.gameObject.activeSelf) {
				yield return null;
			}
			yield return new WaitForSeconds(1.25f);
		}

		// check for performing ad clear
		if(--adSpins <= 0) {
			if(Random.value < AdBonusUsage) {
				SaveDataMgr.Inst.PlayerState.SpinsSinceVideoWatched = 0;
			}
			adSpins = RewardedMultiplier.Inst.SpinsBetweenBonuses;
		}

		// check for payline-only
		if(SinglePayline) {
			// This does ten bet increases and five payline decreases; the final bet and line count
			// depend on the limits inside LineBets.
			for(var i = 0; i < 10; i++) {
				LineBets.IncreaseBet();
			}
			for(var i = 0; i < 5; i++) {
				LineBets.DecreasePaylines();
			}
		} else {
			LineBets.MaxBetAndLines();
		}
		// While the total bet exceeds the balance, a bonus of BonusChestBaseAmt times the level is
		// added each frame, and each top-up is recorded as its own row.
		while(Machine.TotalBetAmount > SaveDataMgr.Inst.PlayerState.Balance) {
			yield return null;
			SaveDataMgr.Inst.PlayerState.AddBonus(BonusChestBaseAmt * SaveDataMgr.Inst.PlayerState.Level, true);
			appendCurrentState();
		}

		if(waitFrame) {
			yield return null;
			yield return null;
		}
		// Exactly one spin is simulated, and the state after it is recorded.
		yield return ReelMgr.SimulateSpins(1);
		appendCurrentState();
	}

	void appendCurrentState()
	{
		// The data dictionary is serialized and deserialized through JSON to make a deep copy, so
		// later changes to the live state do not alter earlier rows.
		var state = new SlotPlayerData(MiniJSON.Json.Deserialize(MiniJSON.Json.Serialize(SaveDataMgr.Inst.PlayerState.Data)) as Dictionary<string, object>);
		SpinResults.Add(state);
	}

	string buildCsv()
	{
		var sb = new StringBuilder();
		if(!HideColumnHeaders) {
			sb.AppendLine(" SPIN# , LV,    XP    ,  BALANCE ");
		}
		for(var i = 0; i < SpinResults.Count; i++) {
			var state = SpinResults[i];
			// Field widths of 7, 3, 10 and 10 line up with the header columns.
			sb.AppendFormat("{0,7}", state.TotalSpins).Append(',');
			sb.AppendFormat("{0,3}", state.Level).Append(',');
			sb.AppendFormat("{0,10}", state.XpEarned).Append(',');
			sb.AppendFormat("{0,10}", state.Balance);
			sb.AppendLine();
		}
		return sb.ToString();
	}

	IEnumerator calculateLevelUpStats(int maxLevel)
	{
		var lvUpMgr = Lobby.LvUpMgr;
		// The level-up screen stays suppressed during forced leveling and is restored after the
		// last level.
		lvUpMgr.SuppressLvUpScreen = true;
		var sb = new StringBuilder();
		BigInteger sumSpins = 0;
		sb.AppendLine("Level,MaxBet,XpNeeded,SpinsToNextLvl,TotalSpins");
		for(var level = 1; level <= maxLevel; level++) {
			levelUpTo(level);
			var activeMods = lvUpMgr.GetModsActiveAtLevel(level);
			foreach(var mod in activeMods) {
				Lobby.ApplyMod(mod);
			}
			yield return StartCoroutine(calcMaxBet());
			Debug.Log("COMPLETE Level " + level + " maxbet=" + curMaxBet);
			var xpDif = SlotPlayerData.GetMinXpForLevel(level + 1) - SaveDataMgr.Inst.PlayerState.XpEarned;
			sb.Append(level).Append(',');
			sb.Append(curMaxBet).Append(',');
			sb.Append(xpDif).Append(',');
			// Spins are estimated as twice the XP gap divided by the max bet; for example, a gap
			// of 1000 XP with a max bet of 50 gives 40 spins.
			var neededSpins = xpDif * 2 / curMaxBet;
			sb.Append(neededSpins).Append(',');
			// The TotalSpins column holds the running sum before this level's spins are added.
			sb.Append(sumSpins).AppendLine();
			sumSpins += neededSpins;
		}
		Debug.Log("LEVEL UP RESULTS");
		Debug.Log("Level Xp Sums: " + SlotPlayerData.cachedSums.Print());
		Debug.Log("Level Xp Values: " + SlotPlayerData.cachedVals.Print());
		Debug.Log("results:\n" + sb);
		lvUpMgr.SuppressLvUpScreen = false;
	}

	void levelUpTo(int levelTarget)
	{
		// Each pass adds exactly the XP missing for the next level. If Level does not advance, it
		// throws instead of looping forever.
		while(SaveDataMgr.Inst.PlayerState.Level < levelTarget) {
			var prevLevel = SaveDataMgr.Inst.PlayerState.Level;
			var neededXp = SlotPlayerData.GetMinXpForLevel(prevLevel + 1);
			neededXp -= SaveDataMgr.Inst.PlayerState.XpEarned;
			SaveDataMgr.Inst.PlayerState.XpEarned += neededXp;
			if(SaveDataMgr.Inst.PlayerState.Level == prevLevel) {
				throw new UnityException("Didn't add xp correctly");
			}
		}
	}

	BigInteger curMaxBet;
	IEnumerator calcMaxBet()
	{
		curMaxBet = 0;
		for(var i = 0; i < Lobby.MachineCount; i++) {
			if(!Lobby.IsMachineUnlocked(i)) {
				continue;
			}
			Debug.Log("Calc machine " + i);
			if(!Lobby.gameObject.activeSelf) {
				while(!Lobby.gameObject.activeSelf || Machine.gameObject.activeSelf) {
					HUD.GoToLobby();
					yield return null;
					Debug.Log("Waiting: lobby");
				}
			}
			Lobby.OnSelectMachine(i, false);
			while(Lobby.gameObject.activeSelf || !Machine.gameObject.activeSelf) {
				yield return null;
				Debug.Log("Waiting: machine");
			}
			// A machine's max bet is its payline count times its largest bet amount, read from the
			// last BetAmounts entry.
			var bet = Machine.Defs.Paylines.Length * Machine.Defs.BetAmounts[Machine.Defs.BetAmounts.Length - 1];
			if(bet > curMaxBet) {
				curMaxBet = bet;
			}
		}
		// After the scan, the lobby is reopened before the coroutine ends.
		while(!Lobby.gameObject.activeSelf || Machine.gameObject.activeSelf) {
			HUD.GoToLobby();
			yield return null;
		}
	}
}
