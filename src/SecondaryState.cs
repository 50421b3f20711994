/// <summary>
/// Four secondary states, numbered from Idle as 0, the default, to Bomb as 3.
/// </summary>
public enum SecondaryState
{
    Idle,
    Wander,
    Wait,
    Bomb
}
