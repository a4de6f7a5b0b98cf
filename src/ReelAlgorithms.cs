/*
 * Decides each spin's board for a slot machine using one of two strategies, chosen by an index
 * fixed at construction. The second version first decides whether the spin should win, with odds
 * raised for streaks and new players, then rerolls the whole board until the board's total win
 * agrees with that decision. The first version picks symbol runs per payline by a weighted draw
 * and writes them onto their paylines. It then counts the lines those forced cells form alone,
 * with every untouched cell masked by '*', and refills the untouched cells until the board has
 * exactly that many winning lines. Both edit the machine's reel strings in place.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary> When the user spins, these algorigms are used to decide what kind of wins they should get (if any).
/// The idea is that you should create new algorithms over time as new machines and other games get designed.</summary>
public class ReelAlgorithms {
	public bool DebugOutput = false;
	public readonly SlotMach Machine;
	public readonly int AlgorithmIndex;
	private readonly List<Payline> winningLines = new List<Payline>();
	private readonly List<PotentialWinLine> allWins = new List<PotentialWinLine>();
	private int allWinsValueSum = -1;
	private readonly List<PotentialWinLine> linesWon = new List<PotentialWinLine>();
	private readonly List<Vector2> unmodifiedCells = new List<Vector2>();
	private readonly List<char> unmodifiedCodes = new List<char>();
	private readonly List<int> bonusScatterCells = new List<int>();

	/// <summary>
	/// Builds the weighted table used by createWinningLine: one entry per symbol and run length
	/// from 3 up to the reel count, each weighted by the symbol's bias, with all weights summed.
	/// For example, 8 symbols on 5 reels give 8 × 3 = 24 entries.
	/// </summary>
	public ReelAlgorithms(SlotMach machine, int algorithmIndex) {
		this.Machine = machine;
		this.AlgorithmIndex = algorithmIndex;
		allWins.Clear();
		this.allWinsValueSum = 0;
		for (int i = 0; i < this.Defs.AllSymbols.Length; i++) {
			for (int j = 3; j <= this.Machine.Reels.ReelCount; j++) {
				var o = new PotentialWinLine() { LineIndex = -1, Symbol = Defs.AllSymbols[i], Count = j,
					WinAmount = this.Defs.GetSymbolBias(Defs.AllSymbols[i].Code, j) }; // bias changes speed of roulette
				allWins.Add(o);
				this.allWinsValueSum += (int) o.WinAmount;
			}
		}
	}
	public void SetReels() {
		if (this.AlgorithmIndex == 0) {
			setReelsVer1();
		} else if (this.AlgorithmIndex == 1) {
			setReelsVer2();
		} else {
			throw new UnityException("Algorithm ix=" + this.AlgorithmIndex + " is not defined.");
		}
	}

	private SlotMachDefs Defs { get { return this.Machine.Defs; } }

	private void setReelsVer2() { // Slightly clunky. More readable than the conditionals stuffed into the while loop head.
		// The machine's first two spins (a total of 0 or 1) always aim for a win.
		bool willCheat = this.Machine.State.TotalSpins <= 1;

		float odds = (float)Defs.WinPercent;
		if (SaveDataMgr.Inst.PlayerState.WinStreakSpins > 0) {
			// Multipliers stack: a base of 0.1 with a win streak and a losing streak of 10 or more
			// gives 0.1 × 2.5 × 2 = 0.5. Any odds above 1 make every spin a win.
			odds *= 2.5f;
		}
		if (SaveDataMgr.Inst.PlayerState.LosingStreakSpins >= 10) {
			odds *= 2;
		}
		if (SaveDataMgr.Inst.PlayerState.TotalSpins <= 5) { // 1 is (chip level up) very noticeable, 2 is nice, 3 is getting night; 10 is wat
			odds *= 2;
		}
		bool wantWin = willCheat || UnityEngine.Random.value < odds;
		
		long bet = this.Machine.TotalBetAmount;

		// Setting and clearing reels is important to the above readonly field Machine.
		int maxWinLineCount;
		int tries = 0;
		BigInteger lastBalVal = null;
		do {
			setReelsRandomly();
			lastBalVal = this.Machine.Reels.CalcWinsOnBoard(out maxWinLineCount, null);
			++tries;
			if (tries > 1500) {
				Debug.LogError("Retries maxed out!");
				break;
			}
		} while (wantWin != (lastBalVal >= bet));
		if (wantWin) {
			Debug.Log("tries="+tries);
		}
	}

	private void setReelsRandomly() {
		var machReels = this.Machine.Reels;
		var reels = machReels.GetReels();
		int symCount = machReels.SymbolCount;
		for (int i = 0; i < reels.Length; i++) {
			// Draws skip the first symCount positions, which hold the shown cells, and any '*' is
			// redrawn, so this version never places that symbol.
			for (int j = 0; j < symCount; j++) { // 3-5 per reel
				char symCode = '*';
				while (symCode == '*') { // this effectively skips the first 3 and treats them differently.
					symCode = reels[i].SymbolCodes[UnityEngine.Random.Range(symCount, reels[i].SymbolCodes.Length)];
				}
				machReels.doSymbolSwap(reels[i], j, symCode);
			}
		}
	}

	private void setReelsVer1() {
		bool willCheat = this.Machine.State.TotalSpins <= 1;
		var reels = this.Machine.Reels.GetReels();

		float winPercent = (float)Defs.WinPercent;
		bool winStreaks = SaveDataMgr.Inst.PlayerState.WinStreakSpins > 0;
		bool losingStreaks = SaveDataMgr.Inst.PlayerState.LosingStreakSpins >= 10;
		bool levelUpStreaks = SaveDataMgr.Inst.PlayerState.TotalSpins <= 5;
		if (winStreaks) winPercent *= 1.75f;
		if (losingStreaks || levelUpStreaks) winPercent *= 2;


		bool wantsWin = false;
		this.linesWon.Clear();
		int maxLines = Mathf.Min(Defs.Paylines.Length, this.Machine.State.ActiveMachine.PaylinesPlayed+1);
		for (int i = 0; i < maxLines; i++) {
			float tryWin = UnityEngine.Random.value;
			if (this.DebugOutput) Debug.Log("win=" + (tryWin <= winPercent) + ", odds=" + winPercent + ", rnd=" + tryWin +", bonuses="+winStreaks + "," + (losingStreaks||levelUpStreaks));
			var potentialWin = new PotentialWinLine() { LineIndex = i };
			if (tryWin <= winPercent || (willCheat && i == 0)) {
				wantsWin = true;
				createWinningLine(ref potentialWin);
				// Up to three redraws try to avoid a symbol already chosen on an earlier line;
				// after that, a repeat is kept.
				for (int j = 0; j < 3; j++) {
					if (!alreadyHasWinForSymbol(potentialWin.Symbol)) break;
					createWinningLine(ref potentialWin);
				}
			}
			linesWon.Add(potentialWin);
		}
		// Sorted by ascending WinAmount, so the largest wins are written last and take any cells
		// they share with smaller ones.
		linesWon.Sort();
		if (this.DebugOutput) Debug.Log(PrintLists.Print(linesWon));

		this.unmodifiedCells.Clear();
		for (int j = 0; j < Defs.ReelsColumnCount; j++) {
			for (int k = 0; k < Defs.ReelsRowCount; k++) {
				this.unmodifiedCells.Add(new Vector2(j, k));
			}
		}
		int remainingMaxLines = 0;
		if (wantsWin) {
			if (this.DebugOutput) printReels("Before:");
			for (int i = 0; i < linesWon.Count; i++) {
				var lineWon = linesWon[i];
				if (lineWon.Count > 0) {	
					try {
						this.setLineOnReels(linesWon[i]);
					} catch (Exception e) {
						Debug.LogError("Error setting payline " + i + " to a winning line");
						Debug.LogException(e);
					}
				}
			}
			if (this.DebugOutput) printReels("After unmod.count=" + this.unmodifiedCells.Count + ":");
			// Masking every untouched cell with '*' lets CalcWinsOnBoard count only the lines the
			// forced cells make by themselves; the saved codes are restored right after.
			unmodifiedCodes.Clear();
			for (int j = 0; j < unmodifiedCells.Count; j++) {
				int reelIx = (int)unmodifiedCells[j].x;
				int cell = (int) unmodifiedCells[j].y;
				this.unmodifiedCodes.Add(reels[reelIx].SymbolCodes[cell]);
				reels[reelIx].SymbolCodes = this.Machine.Reels.setChar(reels[reelIx].SymbolCodes, cell, '*');
			}

			int longestMatch;
			this.Machine.Reels.CalcWinsOnBoard(out longestMatch, this.winningLines);
			remainingMaxLines = this.winningLines.Count;
			if (DebugOutput) printReels("With *s, lines=" + remainingMaxLines);

			for (int j = 0; j < unmodifiedCells.Count; j++) { // put the ... back in
				int reelIx = (int)unmodifiedCells[j].x;
				int cell = (int) unmodifiedCells[j].y;
				reels[reelIx].SymbolCodes = this.Machine.Reels.setChar(reels[reelIx].SymbolCodes, cell, unmodifiedCodes[j]);
			}
		}

		// We usually want to set bonus to false, since the wins they give are grotesque compared to everything else.
		// However, we do pass it through in case we were given a winning line that we actually didn't count.
		bool giveBonus = UnityEngine.Random.value <= Defs.BonusPercent;
		int doingSwaps, maxLineLength;
		// When no win was wanted, the target is zero lines. Otherwise the target is the count from
		// the masked board. If 100 refills never hit it, the last board stays.
		for (doingSwaps = 0; doingSwaps < 100; doingSwaps++) {
			fillRemainingCells(giveBonus);

			this.Machine.Reels.CalcWinsOnBoard(out maxLineLength, this.winningLines);
			if (this.DebugOutput) printReels("try=" + doingSwaps + ", lines=" + PrintLists.Print(this.winningLines) + 
			                     " maxlen=" + maxLineLength + ", Reels:");

			if (winningLines.Count == remainingMaxLines) break;
		}
		if (this.DebugOutput) printReels("Finally:");
	}

	private void createWinningLine(ref PotentialWinLine line) {
		// Weighted draw: with weights 5, 3 and 2 (sum 10), a value of 6 becomes 1 and then -2, so
		// the second entry is picked.
		int randValue = UnityEngine.Random.Range(0, allWinsValueSum - 1);
		for (int i = 0; i < allWins.Count; i++) {
			randValue -= (int) allWins[i].WinAmount;
			if (randValue <= 0) {
				line.Count = allWins[i].Count;
				line.Symbol = allWins[i].Symbol;
				line.WinAmount = line.Count < 3 ? 0 : line.Symbol.BasePayouts[line.Count-3];
				return;
			}
		}
		Debug.LogError("Failed to find winning line.");
	}

	private bool alreadyHasWinForSymbol(SymbolData data) {
		foreach (var line in this.linesWon) {
			if (line.Symbol != null && line.Symbol.Code == data.Code) return true;
		}
		return false;
	}

	private void setLineOnReels(PotentialWinLine win) {
		var reels = Machine.Reels.GetReels();
		// Runs start at reel 0: a run of 3 writes reels 0 to 2 at the rows the payline lists. Each
		// written cell is removed from the untouched list.
		var line = Defs.Paylines[win.LineIndex];
		for (int i=0; i<win.Count; i++) {
			int row = line.CellIndices[i];
			this.Machine.Reels.doSymbolSwap(reels[i], row, win.Symbol.Code);

			// Remove cell from candidate list
			for (int j = 0; j < this.unmodifiedCells.Count; j++) {
				if (unmodifiedCells[j].x == i && unmodifiedCells[j].y == row) {
					unmodifiedCells.RemoveAt(j);
					break;
				}
			}
		}
	}

	private void fillRemainingCells(bool giveBonusGame) {
		var reels = this.Machine.Reels.GetReels();

		this.bonusScatterCells.Clear();
		for (int i = 0; i < unmodifiedCells.Count; i++) {
			int reelX = (int) unmodifiedCells[i].x;
			int reelPositionY = (int) unmodifiedCells[i].y;
			
			int randCell;
			do {
				// Draws come from past the visible rows. A drawn '*' is accepted only while fewer
				// than two have been drawn, and each one is remembered by its position in the
				// untouched list.
				randCell = UnityEngine.Random.Range(Defs.ReelsRowCount, reels[reelX].SymbolCodes.Length);
			} while (reels[reelX].SymbolCodes[randCell] == '*' && bonusScatterCells.Count >= 2);

			if (reels[reelX].SymbolCodes[randCell] == '*') {
				this.bonusScatterCells.Add(i);
			}
			this.Machine.Reels.doSymbolSwap(reels[reelX], reelPositionY, reels[reelX].SymbolCodes[randCell]);
		}

		// Give 'em a bonus: force *'s into the remaining symbols without paying out for them.
		if (giveBonusGame && unmodifiedCells.Count >= 3) {
			if (DebugOutput) Debug.Log("GIVING BONUS GAME!");
			// Swap out some random symbols on our board for bonuses to boost resulting bonus game % winnings
			for (int i = bonusScatterCells.Count; i < 3; i++) { // top up to 3 bonus symbols in total.
				int randomCell, tries = 0;
				// A reel whose scatters all show already has none left to swap in, so its cells are
				// passed over for the first 100 tries.
				do {
					randomCell = UnityEngine.Random.Range(0, unmodifiedCells.Count);
				} while (bonusScatterCells.Contains(randomCell) ||
					(reels[(int) unmodifiedCells[randomCell].x].SymbolCodes.IndexOf('*', Defs.ReelsRowCount) < 0 && ++tries < 100));
				int reelX = (int) unmodifiedCells[randomCell].x;
				int reelPositionY = (int) unmodifiedCells[randomCell].y;
				Machine.Reels.doSymbolSwap(reels[reelX], reelPositionY, '*');
				bonusScatterCells.Add(randomCell);
			}
		}
	}
	private void printReels(string prefix = "Reels:") {
		var reels = Machine.Reels.GetReels();
		string msg = prefix + "\n";
		for (int i = 0; i < reels.Length; i++) {
			msg += reels[i].SymbolCodes + "\n";
		}
		Debug.Log(msg);
	}
}
/// <summary>
/// A candidate run on one payline; Count 0 with a null Symbol means the line has no win. Ordering
/// uses WinAmount alone, which holds the bias weight in the constructor's table and a payout
/// elsewhere.
/// </summary>
internal struct PotentialWinLine : IComparable, IComparable<PotentialWinLine> {
	public int LineIndex;
	public SymbolData Symbol;
	public int Count;
	public long WinAmount;

	public int CompareTo(object obj) {
		return this.CompareTo((PotentialWinLine) obj);
	}

	public int CompareTo(PotentialWinLine other) {
		return WinAmount.CompareTo(other.WinAmount);
	}

	public override string ToString() {
		return "PWL(ix=" + LineIndex + (Symbol == null ? ")" : ", sym=" + Symbol.Code + ", #=" + Count + ", v=" + WinAmount+")");
	}
}
