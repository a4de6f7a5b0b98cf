using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Rotates a series of images on an Image component to animate the thing.
/// </summary>
public class ImageAnimator : MonoBehaviour
{
    /// <summary>
    /// Image to animate, defaults to the Image component on this gob.
    /// </summary>
    public Image ImageTarget;

    /// <summary>
    /// Frame sprite, loops through back and forth.
    /// </summary>
    public Sprite[] AnimationFrames;

    /// <summary>
    /// Time per frame, in seconds. 
    /// 
    /// Default is 0.25s per frame.
    /// </summary>
    public float FrameTime = 0.25f;

    /// <summary>
    /// If true, when the game object gets disabled, it will force the animator to the 0th frame.
    /// </summary>
    public bool ResetOnDisable = false;

    /// <summary>
    /// Current index we're animating on. Begins as invalid.
    /// </summary>
    private int ix = -1;

    /// <summary>
    /// Updates the image field with an update to the frame.
    /// </summary>
    public void UpdateFrame()
    {
        // The -1 starting value and any out-of-range index leave the current sprite unchanged.
        if (AnimationFrames != null && AnimationFrames.Length > 0 && ix >= 0 && ix < AnimationFrames.Length)
        {
            // overrideSprite is used so the Image's own sprite field stays untouched.
            ImageTarget.overrideSprite = AnimationFrames[ix];
        }
    }

    private void Awake()
    {
        if (ImageTarget == null)
        {
            ImageTarget = GetComponent<Image>();
        }

        // Running Update here shows the correct frame before the first rendered frame.
        Update();
    }

    private void Update()
    {
        if (AnimationFrames == null || AnimationFrames.Length < 1)
        {
            return;
        }

        // FrameIndex = animationtime / frameTime
        var period = FrameTime * AnimationFrames.Length;

        // If the period is e.g. 1 second, this is going to cycle between 0.0 and 1.0 seconds repeatedly.
        float t = Time.time % period;

        // Now if we have 0.25s for 4 frames, we're now animating between 0 and 1 seconds and we really
        // need those to map to between frames 0 and 3, so we'll divide by frame time...
        int oldIx = ix;
        // The frame is only set on the next Update, so reset, for example 4 frames at 0.25s each
        // gives a 1s period, and t = 0.6 selects frame 2.
        ix = (int)(t / FrameTime);

        if (ix != oldIx)
        {
            UpdateFrame();
        }
    }

    private void OnDisable()
    {
        // This throws if AnimationFrames is null.
        if (ResetOnDisable && AnimationFrames.Length > 0) {
            ix = 0;
        }

        // When ResetOnDisable is off, this just reapplies the current frame.
        UpdateFrame();
    }
}
