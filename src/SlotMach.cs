using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A slot machine.</summary>
[RequireComponent(typeof(SlotMachDefs))]
[RequireComponent(typeof(SlotMachReelMgr))]
[RequireComponent(typeof(SlotMachVisuals))]
public class SlotMach : MonoBehaviour
{
    public GameObject[] BlockSpinWhenActive;

    private SlotMachDefs defs;
    private SlotMachReelMgr reelMgr;

    /// <summary>The unique ID for this machine, as defined in the Resources file.</summary>
    public string MachineId { get { return Defs.MachineId; } }

    /// <summary>The name to display for this machine.</summary>
    public string MachineName { get { return Defs.MachineName; } }

    /// <summary>Access to the user state data.</summary>
    public SlotPlayerData State
    {
        get
        {
            return (SaveDataMgr.Inst == null ? null : SaveDataMgr.Inst.PlayerState);
        }
    }

    /// <summary>The data defs for this machine.</summary>
    public SlotMachDefs Defs
    {
        get
        {
            if (defs != null)
            {
                return defs;
            }
            defs = GetComponent<SlotMachDefs>();
            return defs;
        }
    }

    /// <summary>The reels for this machine.</summary>
    public SlotMachReelMgr Reels
    {
        get
        {
            if (reelMgr != null)
            {
                return reelMgr;
            }
            reelMgr = GetComponent<SlotMachReelMgr>();
            return reelMgr;
        }
    }

    /// <summary>The bet amount for each individual payline.</summary>
    public long BetAmount
    {
        get
        {
            // Falls back to a bet of 1 before defs or player state exist. A stored bet level
            // outside the range is clamped to a valid index.
            if (Defs == null || State == null || State.ActiveMachine == null)
            {
                return 1;
            }
            return Defs.BetAmounts[Mathf.Clamp(State.ActiveMachine.BetLevelIndex, 0, Defs.BetAmounts.Length - 1)];
        }
    }

    /// <summary>The total bet amount for the paylines and paylines founds.</summary>
    public long TotalBetAmount { get { return BetAmount * (1 + (State == null ? 0 : State.ActiveMachine.PaylinesPlayed)); } }

    /// <summary>Returns true if the machine is ready to accept a spin action.</summary>
    public bool IsIdle
    {
        get
        {
            if (!Reels.IsReady)
            {
                // Reels are still spinning!
                return false;
            }

            for (int i = 0; i < BlockSpinWhenActive.Length; i++)
            {
                // Any listed object that is active, such as a popup, blocks spinning.
                if (BlockSpinWhenActive[i].activeInHierarchy)
                {
                    return false;
                }
            }

            // Wasn't blocked by anything...
            return true;
        }
    }

    /// <summary>Log the screen as a machine screen.</summary>
    public void LogMachineScreen()
    {
        SlotPlayerData userData = (SaveDataMgr.Inst == null ? null : SaveDataMgr.Inst.PlayerState);
        if (userData != null && userData.ActiveMachineName != null)
            AnalyticsScreenLog.LogScreen("Machine." + userData.ActiveMachineName);
    }

    /// <summary>Turns the machine buttons on or off.</summary>
    /// <param name="buttonsEnabled">If true, the buttons should work. If false, all buttons are disabled.</param>
    public void SetMachineButtonsActive(bool buttonsEnabled)
    {
        Button[] buttons = GetComponentsInChildren<Button>(true);
        foreach (Button b in buttons)
        {
            b.enabled = buttonsEnabled;
        }
    }

    internal void Init(Dictionary<string, System.Object> initializationData)
    {
        Debug.Log("Init with keys=" + PrintLists.Print(initializationData.Keys));

        // Initialize the machine as defined in the Resources data file.
        Defs.Init(initializationData);
        State.ActiveMachineName = MachineId;
        Debug.Log("Entering machine " + MachineId);
        LogMachineScreen();

        Debug.Log("Loaded machine. Setting up reels (in 2 frames)...");
        // Reel setup is deferred, while the defs and the active machine name are set right away.
        StartCoroutine(delayedReelInit());
    }

    private System.Collections.IEnumerator delayedReelInit()
    {
        // Wait two frames so that layout orders can finish running. (Otherwise, the local positions of
        // dependent transforms gets messed up after being initialized.)
        yield return null;
        yield return null;

        Debug.Log("Setting up reels.");
        Reels.Init();
    }

    /// <summary>Returns the total time for a spin animation according to segments.</summary>
    public float GetSpinTimeSegment(bool addStartSound, bool addReels, bool addRollup)
    {
        // The upgrade level is not used; every spin takes Reels.SpinTime. Example: 2s gives a
        // start of min(0.4, 0.3)=0.3, a rollup of min(0.75, 0.425)=0.425, and reels 1.275.
        float spinDur = GetSpinSpeedDuration(1);

        float startDuration = Mathf.Min(0.4f, spinDur * 0.15f);
        float rollupDuration = Mathf.Min(0.75f, (spinDur - startDuration) * 0.25f);
        float reelsDuration = spinDur - (startDuration + rollupDuration);

        return (addStartSound ? startDuration : 0f) + (addReels ? reelsDuration : 0f) + (addRollup ? rollupDuration : 0f);
    }

    /// <summary>Returns the spin speed duration.</summary>
    public float GetSpinSpeedDuration(int spinSpeedUpgradeLevels)
    {
        return Reels.SpinTime;
    }

    /// <summary>Returns a paylines multiplier based on the match length (minimum 1). This may be tuned based on multiplier upgrades.</summary>
    public BigInteger GetMatchMultiplier(int matchIndex, int upgradeLevel)
    {
        // Only match lengths of 3, 4 and 5 have multipliers; any other index returns 1.
        if (matchIndex < 0 || matchIndex >= 3)
        {
            // 0 = 3-cons, 1 = 4-cons, 2 = 5cons, total of 3 possible multipliers.
            return 1;
        }

        BigInteger baseMult;
        switch (matchIndex)
        {
            case 0: baseMult = 1; break;
            case 1: baseMult = 2; break;
            default: baseMult = 5; break;
        }

        // Example: a 5-match (base 5) at upgrade level 2 gives 15.
        return baseMult * (upgradeLevel + 1);
    }

    private void OnDisable()
    {
        if (State != null)
        {
            Debug.Log("Exiting machine " + MachineId);
            State.ActiveMachineName = string.Empty;
        }
    }
}
