/// <summary>
/// Node kinds; None is 0, so an unset NodeType field reads None.
/// </summary>
public enum NodeType
{
    None,
    Floor,
    SmallRaised,
    MedRaised,
    LargeRaised,
    Column
}
