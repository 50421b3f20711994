/// <summary>
/// Five enemy colours, numbered by default from Green as 0 to Gold as 4.
/// </summary>
public enum EnemyType
{
    Green,
    Blue,
    Red,
    Black,
    Gold
}
