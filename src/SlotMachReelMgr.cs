/*
 * Builds the reel columns for a machine and runs each spin as a coroutine. Init clones a template
 * reel once per column, restores the saved board and marks the manager ready. A spin raises the
 * static start, spinning and stopping events. Subscribers can lengthen each pause through
 * SpinDelaySecs. The reels are then enabled, ReelAlgorithms settles the outcome, and the reels are
 * disabled one at a time, each waited on until stopped. The visible board is then scored over the
 * played paylines and passed to State.EndSpin and OnSpinResult. IsReady stays false from the start
 * of a spin until the result delay has passed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Collections;


public class SlotMachReelMgr : MonoBehaviour
{
    public static event Action<SlotMachReelMgr> OnStart;
    public static event Action<SlotMachReelMgr> OnReelsSpinning;
    public static event Action<SlotMachReelMgr> OnReelsStopping;
    public static event SpinResultDelegate OnSpinResult;

    public GameObject ReelSourceRoot;
    public bool DebugOutput;
    public AudioSource PlayOnBonusSymbol;

    SlotMachReel[] ReelSources
    {
        get
        {
            if (sourceReels == null)
            {
                sourceReels = ReelSourceRoot.GetComponentsInChildren<SlotMachReel>(true);
            }
            return sourceReels;
        }
    }

    public SlotMachReel ReelSource
    {
        // A negative index, meaning no name matched, falls back to the first reel under
        // ReelSourceRoot.
        get { return reelSourceIx < 0 ? ReelSources[0] : ReelSources[reelSourceIx]; }
    }

    SlotMach machine;
    public SlotMach Machine
    {
        get
        {
            if (machine != null) return machine;
            return machine = GetComponent<SlotMach>();
        }
    }

    public SlotMachDefs Defs { get { return Machine.Defs; } }
    public int ReelCount { get { return Defs.ReelsColumnCount; } }
    public int SymbolCount { get { return Defs.ReelsRowCount; } }
    public float SpinTime { get { return Defs.ReelSpinTime; } }
    public bool IsReady { get; private set; }
    public bool IsSpinning { get; private set; }
    public bool FastStopSpin;
    public float SpinDelaySecs { get; set; }
    public Vector2 ReelSize { get; private set; }

    public char GetCodeAt(int reelIndex, int rowIx)
    {
        return reels[reelIndex].CodesShowing[rowIx];
    }

    /// <summary>
    /// Animates only the leftmost run of cells whose code equals the first reel's cell, stopping at
    /// the first mismatch. It throws when the payline does not have one cell per reel.
    /// </summary>
    public void AnimateSymbolsOnPayline(Payline payline)
    {
        if (reels.Length != payline.CellIndices.Length)
        {
            throw new UnityException("AnimateSymbolsOnPayline: reels.length != payline.length");
        }
        char c = reels[0].CodesShowing[payline.CellIndices[0]];
        for (int i = 0; i < reels.Length; i++)
        {
            if (reels[i].CodesShowing[payline.CellIndices[i]] != c)
            {
                break;
            }
            reels[i].AnimateSymbol(payline.CellIndices[i]);
        }
    }

    ReelAlgorithms reelAlgoProvider;
    SlotMachReel[] reels, sourceReels;
    char[,] codes;
    int[] curSymIxs;

    /// <summary>
    /// IsReady is cleared before the coroutine starts, so a second call during a spin is ignored.
    /// </summary>
    public void Spin()
    {
        if (!IsReady)
        {
            if (DebugOutput) Debug.Log("IsReady=false when trying to Spin()!");
            return;
        }
        IsReady = false;
        StartCoroutine(runOneSpin(true));
    }

    public Coroutine SimulateSpins(int count)
    {
        return StartCoroutine(simRoutine(count));
    }

    /// <summary>
    /// Steps each spin's enumerator by hand, one frame per step and without events. With events off
    /// there are no timed waits, and the stop loop forces every reel to stop immediately.
    /// </summary>
    IEnumerator simRoutine(int count)
    {
        for(int i=0; i < count; i++)
        {
            var it = runOneSpin(false);
            while (it.MoveNext()) yield return null;
        }
    }

	private static int spinsSinceStartup = 0;

    List<Payline> winningLines = new List<Payline>();

    public long CalcWinsOnBoard(out int longestMatch, List<Payline> linesHit)
    {
        if (linesHit != null)
        {
            linesHit.Clear();
        }
        // PaylinesPlayed is zero-based, so a value of 9 scores the first 10 lines. The loop is
        // also capped at the machine's payline count.
        var paylinesPlayed = Machine.State.ActiveMachine.PaylinesPlayed + 1;

        long ret = 0L;
        longestMatch = 1;
        for (int i = 0; i < paylinesPlayed && i < Defs.Paylines.Length; i++)
        {
            var pline = Defs.Paylines[i];
            char code;
            int matchcount = pline.GetMatchLength(this, out code);

            // Lines whose run is made of scatters are never paid here.
            if (code == '*')
            {
                continue;
            }

            if (matchcount > longestMatch)
            {
                longestMatch = matchcount;
            }
            if (matchcount >= 3)
            {
                var sym = Defs.GetSymbolWithCode(code);
                // Payout tables start at three in a row, so a 3-match reads index 0 and a 5-match
                // reads index 2. For example, line payouts of 5 and 20 at a bet of 10 give 250, or
                // 500 while the rewarded multiplier is active.
                var win = sym.BasePayouts[matchcount - 3];
                ret += win;
                if (linesHit != null)
                {
                    linesHit.Add(pline);
                }
                if (DebugOutput)
                {
                    Debug.Log("found match len=" + matchcount + ", code=" + code + ", win=" + win + "pline=" + Defs.Paylines[i]);
                }
            }
        }

        ret *= Machine.BetAmount;

        if (RewardedMultiplier.Inst != null && RewardedMultiplier.Inst.IsMultiplierActive() ) {
             ret *= 2;
         }

        return ret;
    }

    IEnumerator runOneSpin(bool raiseEvents)
    {
        
        FastStopSpin = false;
        IsReady = false;

        if (raiseEvents)
        {
            // Each event's handlers run synchronously and return a pause length. A fast stop cuts
            // that pause short.
            yield return StartCoroutine(waitForSeconds(invokeAsyncHandlers(OnStart)));
        }
        IsSpinning = true;

        if (DebugOutput)
        {
            Debug.Log("session spins=" + ++spinsSinceStartup);
        }

        {
            Machine.State.StartSpin(Machine.BetAmount);

            // reset on each spin
            for (int i = 0; i < reels.Length; i++)
            {
                reels[i].StopsImmediately = false;
                reels[i].enabled = true;
            }
        }
        // Stop times are spread over the reels only when spinning subscribers exist. Otherwise
        // they stay at the zero set by OnEnable, and each reel slows for 0.05 s.
        if (OnReelsSpinning != null && raiseEvents)
        {
            yield return StartCoroutine(waitForSeconds(invokeAsyncHandlers(OnReelsSpinning)));

            float initialWait = setReelSpinTimes();
            yield return StartCoroutine(waitForSeconds(initialWait));
        }

        reelAlgoProvider.SetReels();

        if (raiseEvents)
        {
            yield return StartCoroutine(waitForSeconds(invokeAsyncHandlers(OnReelsStopping)));
        }

        for (int i = 0; i < reels.Length; i++)
        {
            // Reels are stopped strictly left to right. Each one must finish before the next is
            // disabled, so the per-reel stop times add up along the row.
            reels[i].enabled = false;
            while (!reels[i].IsStopped) // wait for stop anim
            {
                // Re-applied every frame, so a fast stop requested mid-slowdown ends the current
                // reel's slowdown loop and every later reel snaps.
                reels[i].StopsImmediately = FastStopSpin || !raiseEvents;
                yield return null;
            }
            // reel i just stopped
			for(int j=0; j < reels[i].CodesShowing.Length && PlayOnBonusSymbol != null; j++)
			{
				if (reels[i].CodesShowing[j] == '*') {
					PlayOnBonusSymbol.Play ();
					break;
				}
			}
		}

        int matchlen;
        // Scores the board after every reel has stopped, because CodesShowing reflects each reel's
        // codes only once it has snapped to index 0.
        var totalWon = (BigInteger)CalcWinsOnBoard(out matchlen, winningLines);
        Machine.State.EndSpin(totalWon, this);
        IsSpinning = false;

        if (OnSpinResult != null && raiseEvents)
        {
            float delayShowSecs = 0f;
            OnSpinResult(ref delayShowSecs, totalWon, winningLines, false);
            yield return new WaitForSeconds(delayShowSecs);
        }

        IsReady = true;

        FastStopSpin = false;
    }

    /// <summary>
    /// Resets SpinDelaySecs, lets every subscriber write to it during the call, then returns the
    /// final value clamped at zero and clears it again. Handlers that want to lengthen an existing
    /// delay must add to the value rather than overwrite it.
    /// </summary>
    float invokeAsyncHandlers(Action<SlotMachReelMgr> eventToRaise)
    {
        SpinDelaySecs = 0f;
        if (eventToRaise != null)
        {
            eventToRaise(this);
        }
        float ret = Mathf.Max(0f, SpinDelaySecs);
        SpinDelaySecs = 0f;
        return ret;
    }

    IEnumerator waitForSeconds(float secsToWait)
    {
        // Ends early when FastStopSpin is set, so every timed pause honours a fast stop.
        var t = Time.time;
        while (Time.time - t < secsToWait && !FastStopSpin) yield return null;
    }

    /// <summary>
    /// Splits the machine's spin time into fractions. A random 0.1 to 0.25 share is returned as the
    /// wait before the stop phase. Each reel except the last takes the remaining share divided by
    /// the reels left, times a random factor of 0.8 to 1.2. The last reel gets whatever remains.
    /// For example, with 5 reels, a 0.2 wait and factors of 1, each reel gets 0.16.
    /// </summary>
    float setReelSpinTimes()
    {
        var totalTime = Machine.GetSpinTimeSegment(false, true, false);
        var lastReelTime = 0.1f + (0.15f * UnityEngine.Random.value);
        var nonLastReelTime = 1f - lastReelTime;
        var currentTime = nonLastReelTime;
        for (int i = 0; i < reels.Length - 1; i++)
        {
            var reelDur = currentTime * (1f / (reels.Length - i)) * (0.8f + 0.4f * UnityEngine.Random.value);
            currentTime -= reelDur;
            reels[i].TargetStopTime = totalTime * reelDur;
        }
        reels[reels.Length - 1].TargetStopTime = totalTime * currentTime;
        return totalTime * lastReelTime;
    }

    int reelSourceIx = -1;

    /// <summary>
    /// Safe to call again: earlier clones are destroyed and every table below is rebuilt for the
    /// current definitions.
    /// </summary>
    internal void Init()
    {
        DebugOutput = false;
        if (reels != null && reels.Length > 0)
        {
            // destroy existing ones for re-init
            for (int i = 0; i < reels.Length; i++)
            {
                Destroy(reels[i].gameObject);
            }
        }
        reels = new SlotMachReel[Defs.ReelsColumnCount];
        reelSourceIx = -1;
        if (!string.IsNullOrEmpty(Defs.ReelDisplayObjectName))
        {
            // When several reels share the configured name, the last match wins.
            for (int i = 0; i < ReelSources.Length; i++)
            {
                // clumsy way to get additional reels
                if (ReelSources[i].gameObject.name == Defs.ReelDisplayObjectName)
                {
                    reelSourceIx = i;
                }
            }
        }

        var img = ReelSource.GetComponent<Image>();
        img.sprite = Resources.Load<Sprite>(Defs.ReelFrameBackground);

        var sourceRect = (ReelSource.transform as RectTransform).rect;
        ReelSize = sourceRect.size;
        // The template is hidden before cloning, so every clone starts inactive and wakes only
        // when initOneReel activates it.
        ReelSource.gameObject.SetActive(false);
        for (int i = 0; i < reels.Length; i++)
        {
            initOneReel(i, Defs.ReelCodes[i].ToString());
        }

        // Lists every symbol with run lengths from 3 up to the reel count, weighted by the
        // definitions' bias, and keeps the sum of those weights.
        allWins.Clear();
        allWinsValueSum = 0;
        for (int i = 0; i < Defs.AllSymbols.Length; i++)
        {
            for (int j = 3; j <= ReelCount; j++)
            {
                PotentialWinLine l = new PotentialWinLine();
                l.LineIndex = -1;
                l.Symbol = Defs.AllSymbols[i];
                l.Count = j;
                //this is just points value of symbols on reels
                l.WinAmount = Defs.GetSymbolBias(Defs.AllSymbols[i].Code, j);
                allWins.Add(l);
                allWinsValueSum += (int)l.WinAmount;
            }
        }

        // A failed restore is only logged, so Init still creates the algorithm provider and
        // becomes ready.
        try
        {
            RestoreReelCodes(SaveDataMgr.Inst.PlayerState);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            Debug.LogError("Couldn't restore reels.");
        }

        reelAlgoProvider = new ReelAlgorithms(Machine, 0);
        reelAlgoProvider.DebugOutput = DebugOutput;
        IsReady = true;
        IsSpinning = false;
    }

    private void initOneReel(int i, string codeString)
    {
        var reel = reels[i] = Instantiate(ReelSource.gameObject).GetComponent<SlotMachReel>();
        var count = reels.Length;
        // Offsets centre the row of reels on the template. With 5 reels, x runs from -2 to 2 in
        // multiples of the reel width.
        var x = 0.5f + -count / 2f + i;
        reel.transform.position += new Vector3(x * ReelSize.x, 0, 0);
        reel.transform.SetParent(ReelSource.transform.parent, false);
        reel.gameObject.name = "Reel-" + i;
        // Manager and codes are assigned before activation, so the clone's Awake and Start see
        // them. Init then rebuilds the cells for the machine's actual row count.
        reel.ReelMgr = this;
        reel.SymbolCodes = codeString;
        reel.gameObject.SetActive(true);
        reel.Init(SymbolCount);
    }

    internal SlotMachReel[] GetReels()
    {
        return reels;
    }

    internal void RestoreReelCodes(SlotPlayerData playerData)
    {
        var rc = ReelCount;
        var rr = SymbolCount;
        // The buffer is reused across calls and reallocated only when the board dimensions change.
        if (codes == null || codes.GetLength(0) != rc || codes.GetLength(1) != rr)
        {
            codes = new char[rc, rr];
        }

        if (playerData == null || playerData.ActiveMachine == null)
        {
            Debug.Log("Couldn't find active machine=" + Defs.MachineId);
            return;
        }
        var board = playerData.ActiveMachine.GetBoard(codes);

        if (board == null) return;

        for(int i=0; i < rc; i++)
        {
            for(int j=0; j < rr; j++)
            {
                doSymbolSwap(reels[i], j, board[i, j]);
            }
        }
    }

    public int GetScattersOnBoard()
    {
        var count = 0;
        // New reels are not scanned once three scatters are found. The current reel is still
        // finished, though, so 2 scatters followed by a reel with 2 returns 4.
        for(int i=0; i < reels.Length && count < 3; i++)
        {
            for(int j=0; j < reels[i].CodesShowing.Length; j++)
            {
                if (reels[i].CodesShowing[j] == '*')
                {
                    count++;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Places targetSymbol at visible row y by swapping it with a copy found at or after index
    /// SymbolCount. This keeps the reel's set of symbols unchanged. For example, with 3 rows,
    /// "ABCDE", y 1 and target 'E' becomes "AECDB". A target present only among the visible rows is
    /// not used, so nothing changes and a warning is logged.
    /// </summary>
    internal void doSymbolSwap(SlotMachReel reel, int y, char targetSymbol)
    {
        if (reel.SymbolCodes[y] == targetSymbol)
        {
            return;
        }
        var swapWith = reel.SymbolCodes.IndexOf(targetSymbol, SymbolCount);
        if (swapWith < 0)
        {
            Debug.LogWarning("Couldn't find symbol to swap! reel=" + reel.gameObject.name + ", cell=" + y +
                ", code=" + targetSymbol + ", codes=" + reel.SymbolCodes);
            return;
        }
        reel.SymbolCodes = setChar(reel.SymbolCodes, swapWith, reel.SymbolCodes[y]);
        reel.SymbolCodes = setChar(reel.SymbolCodes, y, targetSymbol);
    }

    List<PotentialWinLine> allWins = new List<PotentialWinLine>();
    System.Text.StringBuilder swapSB = new System.Text.StringBuilder();

    /// <summary>
    /// Reuses one builder across calls, returning a new string with a single character replaced.
    /// </summary>
    internal string setChar(string reelcodes, int setIndex, char code)
    {
        swapSB.Length = 0;
        swapSB.Append(reelcodes);
        swapSB[setIndex] = code;
        return swapSB.ToString();
    }

    int allWinsValueSum = -1;
}
