/*
 * Shows or hides this object's Renderer (by enabling it) and CanvasRenderer (by alpha) every
 * frame, going by State: On shows it, Blink alternates each half second, and any other state hides
 * it.
 */
using UnityEngine;

/// <summary>
/// Toggles a Renderer current visibility and enablement state every
/// half second when added to a gameobject.
/// </summary>
public class BlinkRenderer : MonoBehaviour
{
    public BlinkState State;

    private Renderer rend;
    private CanvasRenderer canvRend;

    private float lastAlpha = 0f;

    void Awake()
    {
        rend = GetComponent<Renderer>();
        canvRend = GetComponent<CanvasRenderer>();

        if (canvRend != null)
        {
            // The alpha read here is what a shown CanvasRenderer is set back to, so later alpha
            // changes made elsewhere get overwritten.
            lastAlpha = canvRend.GetAlpha();
        }
    }

	void Update()
	{
        if (rend == null && canvRend == null)
        {
            Debug.Log("BlinkRenderer attached to object without a Renderer or CanvasRenderer. gob=" + gameObject.name);
            enabled = false;
            return;
        }

        // The fractional part of real time since startup is below 0.5 for the first half of each
        // second, so Blink hides for half a second and then shows for half a second, regardless of
        // time scale.
        bool hidden = Time.realtimeSinceStartup - (int)Time.realtimeSinceStartup < 0.5f;
        if (State != BlinkState.Blink)
        {
            hidden = State != BlinkState.On;
        }

        updateVis(hidden);
	}

    private void updateVis(bool hidden)
    {
        if (rend != null)
        {
            rend.enabled = !hidden;
        }

        if (canvRend != null)
        {
            canvRend.SetAlpha(hidden ? 0f : lastAlpha);
        }
    }
}
