/// <summary>
/// How a BlinkRenderer shows its object: hidden, shown, or blinking twice a second. Idle, the state
/// of a bonus that is ready and waiting, blinks.
/// </summary>
public enum BlinkState
{
    Off,
    On,
    Blink,
    Idle = Blink
}
