/// <summary>
/// How a BlinkRenderer shows its object: hidden, shown, blinking twice a second, or idle (hidden).
/// </summary>
public enum BlinkState
{
    Off,
    On,
    Blink,
    Idle
}
