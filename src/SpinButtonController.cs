using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The spin button. A tap spins, or fast-stops the spin that is running; holding the button down
/// starts auto-spin, which OnCancelAutoSpin (or a fast stop) ends.
/// </summary>
public class SpinButtonController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public SlotMach Machine;
    public SlotMachAutoSpin AutoSpin;
    public float HoldSecsForAutoSpin = 1f;

    /// <summary>Seconds the button has been held; negative when it is up or the hold was used.</summary>
    private float heldSecs = -1f;

    public void OnPointerDown(PointerEventData data)
    {
        heldSecs = 0f;
    }

    public void OnPointerUp(PointerEventData data)
    {
        if (heldSecs < 0f) return;
        heldSecs = -1f;

        if (Machine.Reels.IsSpinning)
        {
            Machine.Reels.FastStopSpin = true;
        }
        else if (AutoSpin.AutoSpinning)
        {
            OnCancelAutoSpin();
        }
        else if (Machine.IsIdle && Machine.TotalBetAmount <= SaveDataMgr.Inst.PlayerState.Balance)
        {
            Machine.Reels.Spin();
        }
    }

    void Update()
    {
        if (heldSecs >= 0f && (heldSecs += Time.unscaledDeltaTime) >= HoldSecsForAutoSpin)
        {
            heldSecs = -1f;
            AutoSpin.AutoSpinning = true;
        }
    }

    public void OnCancelAutoSpin()
    {
        AutoSpin.AutoSpinning = false;
    }
}
