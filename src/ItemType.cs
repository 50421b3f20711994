/// <summary>
/// Item kinds from Cash as 0 to SuperCash as 7; None is listed last but still equals -1.
/// </summary>
public enum ItemType
{
    Cash,
    Key,
    Bomb,
    Frenzy,
    Multiplier,
    Nuke,
    Time,
    SuperCash,
    None = -1
}
