/*
 * Eases a Slider toward the target in Value each frame, or sets it at once while SlotAutoSim runs
 * a simulation. When the target is below a slider that is still under 1, the slider runs up to its
 * maximum, wraps to zero and climbs from there.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class SliderAnimation : MonoBehaviour
{
    private const float AnimCompleteThreshold = 0.005f;
    public float Value;

    public float SpeedMult = 1f;

    /// <summary>
    /// True while the slider is more than 0.005 away from the clamped target.
    /// </summary>
    public bool IsAnimating { get { return Mathf.Abs(GetComponent<Slider>().value - Value) > AnimCompleteThreshold; } }

    void Start()
    {
        // Starting at zero makes the first target animate in from empty.
        GetComponent<Slider>().value = 0;
    }

    void Update()
    {
        var sli = GetComponent<Slider>();
        Value = Mathf.Clamp(Value, sli.minValue, sli.maxValue);

        if (SlotAutoSim.IsSimulationRunning)
        {
            sli.value = Value;
            return;
        }

        // Each frame covers the share deltaTime × SpeedMult of the remaining gap, so motion slows
        // near the target. Example: gap 10, deltaTime 0.02, SpeedMult 1 gives a 0.2 step.
        var dVal = (Value - sli.value) * Time.deltaTime;

        if (dVal < 0 && sli.value < 1f)
        {
            // run up to the end, then wrap around to zero
            dVal = (sli.maxValue*1.25f - sli.value) * Time.deltaTime;
            sli.value = Mathf.Clamp(sli.value + dVal * SpeedMult, sli.minValue, sli.maxValue);
            if (sli.value >= sli.maxValue)
            {
                sli.value = 0;
            }
        }
        else
        {
            sli.value = Mathf.Clamp(sli.value + dVal * SpeedMult, sli.minValue, Mathf.Max(sli.maxValue, Value));
        }
    }
}
