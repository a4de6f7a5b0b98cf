/*
 * Toggles the horizontal and/or vertical flip of a UIFlippable on a fixed period. The flip is
 * applied on top of the flip state found at Start. A timer runs down from flipTime; the component
 * shows flipped while the timer is negative and wraps it by two periods.
 */
using UnityEngine;

[RequireComponent(typeof(UIFlippable))]
public class SpriteFlipper : MonoBehaviour
{
    public bool IsPaused;
    [Range(0.001f, 3600)]
    public float TimeBetweenFlips;
    
    public bool FlipX;
    public bool FlipY;

    UIFlippable flip;
    /// <summary>
    /// Cycles over (-TimeBetweenFlips, TimeBetweenFlips]. Example: with period 1, a value of 0.5 is
    /// unflipped, -0.3 is flipped, and -1.01 wraps to 0.99.
    /// </summary>
    [SerializeField] float flipTime;

    bool initX;
    bool initY;
    
    void Start()
    {
        flip = GetComponent<UIFlippable>();
        initX = flip.horizontal;
        initY = flip.vertical;
        // Applies the current phase straight away instead of waiting for the first frame.
        Update();
    }

    void Update()
    {
        if (IsPaused)
            return;

        flipTime -= Time.deltaTime;
        if (flipTime < -TimeBetweenFlips)
        {
            flipTime += 2 * TimeBetweenFlips;
        }

        bool flipped = flipTime < 0;
        if (FlipX)
            flip.horizontal = flipped ^ initX;
        if (FlipY)
            flip.vertical = flipped ^ initY;
    }
}
