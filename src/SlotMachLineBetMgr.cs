/*
 * Handles the bet-level and payline buttons, keeps the bet and winnings labels in step with the
 * player's machine state, and previews the played paylines. Any button pressed while the reels
 * spin cancels autospin instead of changing a value. Both kinds of change go through adjust, which
 * moves an index by one step inside its bounds and plays an accept or deny sound. Labels are
 * redrawn in Update only when the state's tick stamp moves, and the winnings label is set from the
 * static spin-result event.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class SlotMachLineBetMgr : MonoBehaviour 
{
    public AudioSource SfxAccepted, SfxDenied;
    public Text WinningsDisplay, BetDisplay, LinesDisplay, TotalBetDisplay;
    public float ShowLinesDuration = 1.0f;
    BigInteger wonTotal = BigInteger.Zero;
    // Parameter display
    public bool HideMaxValues; // for mobile

    public SlotMachPaylineRenderer PaylineRenderer;
    public SpinButtonController SpinButton;

    SlotMach mach;

    /// <summary>
    /// Resolved lazily from the parent hierarchy and cached after the first non-null lookup.
    /// </summary>
    SlotMach Machine 
    {
        get 
        {
            if (mach != null) return mach;
            return mach = GetComponentInParent<SlotMach>();
        }
    }

    SlotPlayerData State { get { return Machine.State; } }

    /// <summary>
    /// These button handlers only cancel autospin during a spin; the change itself needs the reels
    /// to be idle.
    /// </summary>
    public void IncreaseBet()
    {
        if (Machine.Reels.IsSpinning)
        {
            SpinButton.OnCancelAutoSpin();
        } 
        else
        {
            adjust(true, true, true);
        }
    }

    public void DecreaseBet()
    {
        if (Machine.Reels.IsSpinning)
        {
            SpinButton.OnCancelAutoSpin();
        } 
        else
        {
            adjust(true, false, true);
        }
    }

    public void IncreasePaylines()
    {
        if (Machine.Reels.IsSpinning)
        {
            SpinButton.OnCancelAutoSpin();
        } 
        else
        {
            adjust(false, true, true);
            showLines();
        }
    }

    public void DecreasePaylines()
    {
        if (Machine.Reels.IsSpinning)
        {
            SpinButton.OnCancelAutoSpin();
        } 
        else
        {
            adjust(false, false, true);
            showLines();
        }
    }

    long prevStateTime;
    Coroutine showLinesCo;

    /// <summary>
    /// Steps the bet index up until adjust refuses, then the payline count. Success is judged by
    /// whether UpdateTimeTicks changed across the whole operation, so one sound plays for the batch
    /// rather than one per step. Validation runs first so the stepping starts from values inside
    /// the machine's tables.
    /// </summary>
    public void MaxBetAndLines()
    {
        if (Machine.Reels.IsSpinning)
        {
            SpinButton.OnCancelAutoSpin();
        }
        else
        {
            var stateTMS = State.UpdateTimeTicks;

            State.ActiveMachine.ValidateBetAndLines(Machine.Defs);
            while (adjust(true, true, false));
            while (adjust(false, true, false));

            if (stateTMS != State.UpdateTimeTicks)
            {
                SfxAccepted.Play();
            }
            else
            {
                SfxDenied.Play();
            }

            showLines();
        }
    }

    /// <summary>
    /// Moves either BetLevelIndex or PaylinesPlayed by one, clamped to the machine's tables, and
    /// reports whether it moved. For example, with five BetAmounts, an increase at index 4 fails
    /// and a decrease at index 0 fails. PaylinesPlayed is zero-based, so its top value is
    /// Paylines.Length - 1. MaxBetAndLines loops on the return value with sounds off.
    /// </summary>
    bool adjust(bool isBet, bool isIncrease, bool playSfx)
    {
        if (Machine.Reels.IsSpinning)
        {
            if (playSfx)
            {
                SfxDenied.Play();
            }
            return false;
        }
        bool success = false;
        if (isBet)
        {
            int betIndex = State.ActiveMachine.BetLevelIndex;
            int maxIndex = Machine.Defs.BetAmounts.Length;
            success = (isIncrease && betIndex < maxIndex - 1) 
                || (!isIncrease && betIndex > 0);
            if (success)
            {
                State.ActiveMachine.BetLevelIndex += isIncrease ? 1 : -1;
            }
        }
        else
        {
            int paylines = State.ActiveMachine.PaylinesPlayed;
            int maxPaylines = Machine.Defs.Paylines.Length;
            success = (isIncrease && paylines < maxPaylines - 1) || (!isIncrease && paylines > 0);
            if (success)
            {
                State.ActiveMachine.PaylinesPlayed += isIncrease ? 1 : -1;
            }
        }

        if (playSfx)
        {
            (success ? SfxAccepted : SfxDenied).Play();
        }
        return success;
    }

    void Start()
    {
        SlotMachReelMgr.OnSpinResult += Machine_OnSpinDone;
        WinningsDisplay.text = string.Empty;
    }

    void OnDestroy()
    {
        SlotMachReelMgr.OnSpinResult -= Machine_OnSpinDone;
    }

    void Update()
    {
        if (State == null || State.ActiveMachine == null)
        {
            return;
        }

        // The labels are recomputed only when Utils.CheckDelta reports that the state's tick stamp
        // differs from prevStateTime.
        if (Utils.CheckDelta(State.UpdateTimeTicks, ref prevStateTime))
        {
            updateParamsText();
        }
    }

    private void Machine_OnSpinDone(ref float t, BigInteger amountWon, IEnumerable<Payline> paylinesHit, bool isScreenshot)
    {
        // Screenshot results show their own amount and leave the running total untouched.
        if (isScreenshot)
        {
            WinningsDisplay.text = CashDisplay.FormatCash(amountWon);
            return;
        }

        wonTotal += amountWon;
        // A spin that won nothing clears the label instead of showing zero. The total is reset
        // afterwards, so it only ever holds one spin's winnings.
        WinningsDisplay.text = wonTotal.IsZero ? string.Empty : CashDisplay.FormatCash(wonTotal);
        wonTotal = 0;
    }

    void updateParamsText()
    {
        BetDisplay.text = CashDisplay.FormatCash(Machine.BetAmount);
        if (!HideMaxValues)
        {
            BetDisplay.text += " / " + CashDisplay.FormatCash(Machine.Defs.BetAmounts[Machine.Defs.BetAmounts.Length - 1]);
        }
        // PaylinesPlayed is zero-based, so the label and the total use one more. For example,
        // PaylinesPlayed 9 with a bet of 50 shows "10" lines and a total bet of 500.
        var pl = (1 + State.ActiveMachine.PaylinesPlayed);
        LinesDisplay.text = pl + string.Empty;
        if (!HideMaxValues)
        {
            LinesDisplay.text += " / " + Machine.Defs.Paylines.Length;
        }
        TotalBetDisplay.text = CashDisplay.FormatCash(pl * Machine.BetAmount);
    }

    /// <summary>
    /// Any running preview is stopped first, so a quick second press gets its full duration instead
    /// of being cleared early by the older coroutine.
    /// </summary>
    void showLines()
    {
        if (showLinesCo != null)
        {
            StopCoroutine(showLinesCo);
        }
        showLinesCo = StartCoroutine(displayLines(ShowLinesDuration));
    }

    IEnumerator displayLines(float time)
    {
        if (State == null || State.ActiveMachine == null ||
            PaylineRenderer == null)
        {
            yield break;
        }

        var ix = State.ActiveMachine.PaylinesPlayed;
        PaylineRenderer.WinningPaylines.Clear();
        PaylineRenderer.HideParticles = true;

        // Adds paylines 0 through PaylinesPlayed inclusive, the same set that CalcWinsOnBoard
        // scores, with particles hidden so they read as a preview.
        for(int i=0; i <= ix; i++)
        {
            PaylineRenderer.WinningPaylines.Add(Machine.Defs.Paylines[i]);
        }

        yield return new WaitForSeconds(time);

        PaylineRenderer.WinningPaylines.Clear();
    }
}
