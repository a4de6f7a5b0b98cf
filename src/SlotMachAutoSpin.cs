using UnityEngine;
using UnityEngine.UI;

public class SlotMachAutoSpin : MonoBehaviour
{
    public SlotMach Machine;

    public Text SpinCountDisplay;
    public Text AutoInstructText;
    public float TimeBetweenSpins;

    /// <summary>This object is enabled while auto-spin is running. Contains an animation and auto-spin count display.</summary>
    public GameObject ActivateDuringAutoSpin;

    public bool AutoSpinning;
    private float t;
    private string startingText;

    void Start()
    {
        startingText = (AutoInstructText == null ? string.Empty : AutoInstructText.text);
    }

    private void Update()
    {
        // A fast-stop request cancels auto-spin for good; it stays off until something sets it
        // again.
        AutoSpinning &= (Machine == null || !Machine.Reels.FastStopSpin);
        updateVisuals(AutoSpinning);

        // Block system sleeping while the machine is auto-spinning
        int sleepTimeout = Screen.sleepTimeout;
        // The value is written only when it changes.
        if ((sleepTimeout == SleepTimeout.NeverSleep) != AutoSpinning)
        {
            Screen.sleepTimeout = (AutoSpinning ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting);
        }

        if (!Machine.IsIdle || !AutoSpinning)
        {
            // Not spinning-- reset interval
            t = TimeBetweenSpins = Machine.GetSpinTimeSegment(false, false, true);
        }
        else if (Machine.TotalBetAmount > SaveDataMgr.Inst.PlayerState.Balance)
        {
            AutoSpinning = false;
        }
        else if ((t -= Time.deltaTime) <= 0f)
        {
            Machine.Reels.Spin();
        }
    }

    private void updateVisuals(bool isAutoSpinning)
    {
        if (ActivateDuringAutoSpin.activeSelf != isAutoSpinning)
        {
            ActivateDuringAutoSpin.SetActive(isAutoSpinning);
        }

        if (AutoInstructText != null)
        {
            AutoInstructText.text = (isAutoSpinning ? string.Empty : startingText);
        }
    }
}
