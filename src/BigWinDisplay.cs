using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Controller for an animating BIG WIN! display when the user wins a lot in the main game.
/// </summary>
public class BigWinDisplay : MonoBehaviour
{
    /// <summary>
    /// Display amount to show. This should be set prior to animation time.
    /// </summary>
    public BigInteger DisplayAmount
    {
        get { return dispAmt; }
        set
        {
            // Assigning the same value again skips the text refresh.
            if (dispAmt == value)
            {
                return;
            }

            dispAmt = value;
            // The setter can run before Start, when the text array may still be unassigned, so the
            // refresh is skipped then.
            if (CashDisplayText != null) // Invoked from start, so ignore initial nulls.
            {
                updateText();
            }
        }
    }

    /// <summary>
    /// Animation time in seconds for the thing to grow from zero scale to fully-visible scale.
    /// </summary>
    public float FadeInTime;

    /// <summary>
    /// Time in seconds for the thing to stay displayed
    /// </summary>
    public float PauseTime;

    /// <summary>
    /// Time in seconds for the thing to fade out after it's stayed for the pause time.
    /// </summary>
    public float FadeOutTime;

    /// <summary>
    /// Text controllers for the game to update and show when the text is to be animated.
    /// </summary>
    public Text[] CashDisplayText;

    /// <summary>
    /// Text to display for any multiplier applied to the wins, usually x2 {cash}.
    /// </summary>
    public Text[] MultiplierDisplay;

    /// <summary>
    /// If specified, we'll attach this number of newlines to the bottom of the display.
    /// Horizontal padding (or lack thereof) was acting in strange ways, and padding newlines
    /// seems to be the fix.
    /// </summary>
    public int PaddingNewlines;

    /// <summary>
    /// Routine started from an Animate() call, lets us identify whether something is currently being
    /// tracked.
    /// </summary>
    private Coroutine curCo;

    /// <summary>
    /// Current display amount (copied onto UI when updateText is called).
    /// </summary>
    private BigInteger dispAmt;

    /// <summary>
    /// True if we have already kicked off an animation and it is currently animating.
    /// </summary>
    public bool IsAnimating
    {
        get { return curCo != null; }
    }

    /// <summary>
    /// The int converts to BigInteger, so UI events that only pass an int can set the amount.
    /// </summary>
    public void SetDisplayAmount(int amount)
    {
        DisplayAmount = amount;
    }

    /// <summary>
    /// Invokes once to do the full animation thing.
    /// </summary>
    public void Animate()
    {
        Animate(false);
    }

    /// <summary>
    /// Runs the animation, optionally showing the doubled amount on the multiplier displays.
    /// </summary>
    public void Animate(bool multiplier2x)
    {
        // A running animation is restarted from zero scale instead of overlapping with a second
        // one.
        if (curCo != null)
        {
            StopCoroutine(curCo);
        }

        // The text shows twice the stored amount, for example 500 shows as "x2 = 1,000", while
        // DisplayAmount itself is left unchanged.
        string m2 = multiplier2x ? "x2 = " + CashDisplay.FormatCash(DisplayAmount * 2) : string.Empty;

        var multCount = MultiplierDisplay.Length;
        for (int i = 0; i < multCount; i++)
		{
            MultiplierDisplay[i].gameObject.SetActive(multiplier2x);
            MultiplierDisplay[i].text = m2;
		}

        curCo = StartCoroutine(animate());
    }

    private void Start()
    {
        updateText();
        // Starts hidden, with zero scale and zero alpha, until Animate is called.
        updateAnimation(0f, 0f);
    }

    private void updateText()
    {
        // This null check guards against a default BigInteger reference when nothing has been
        // assigned yet.
        string amt = CashDisplay.FormatCash(dispAmt == null ? BigInteger.Zero : dispAmt);
        if (PaddingNewlines > 0)
        {
            amt += new string('\n', PaddingNewlines);
        }

        int textCount = CashDisplayText.Length;
        for (int i = 0; i < textCount; i++)
        {
            CashDisplayText[i].text = amt;
        }
    }

    private void updateAnimation(float scale, float alpha)
    {
        gameObject.transform.localScale = Vector3.one * scale;

        alpha = Mathf.Clamp(alpha, 0f, 1f);
        // The search includes inactive children, so the multiplier texts that get hidden still
        // pick up the alpha.
        var graphics = GetComponentsInChildren<Graphic>(true);
        var graphicCount = graphics.Length;
        for (int i = 0; i < graphicCount; i++)
        {
            var gfxClr = graphics[i].color;
            gfxClr.a = alpha;
            graphics[i].color = gfxClr;
        }
    }

    private IEnumerator animate()
    {
        // Grow from zero to normal scale, letting the text get really visible.
        float curScale = 0;
        while (curScale < 1)
        {
            // Scale is capped at exactly 1, so the fade-out phase always starts from 1. A
            // FadeInTime of zero makes this jump straight to 1.
            curScale = Mathf.Min(1f, curScale + Time.deltaTime / FadeInTime);
            updateAnimation(curScale, 1f);
            yield return null;
        }

        // Pause:
        yield return new WaitForSeconds(PauseTime);

        // Fade out:
        while (curScale < 3)
        {
            // Scale goes from 1 to 3 over FadeOutTime, two scale units.
            curScale += (2f * Time.deltaTime / FadeOutTime);

            // Double-size while fading out.
            updateAnimation(curScale, 1f - (curScale - 1f) / 2);
            yield return null;
        }

        updateAnimation(0f, 0f);

        // Reset the 2x Multiplier animation way back to Off at the end.
        var multCount = MultiplierDisplay.Length;
        for (int i = 0; i < multCount; i++)
        {
            MultiplierDisplay[i].gameObject.SetActive(false);
        }

        // Clearing this reference marks the animation as finished for IsAnimating.
        curCo = null;
    }
}
