/// <summary>
/// Power kinds; None is -1, so the default value is Frenzy, not None.
/// </summary>
public enum PowerType
{
    None = -1,
    Frenzy,
    Time,
    Multiplier,
    Nuke

}
