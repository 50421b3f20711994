/// <summary>
/// Ten level object kinds, numbered from Floor as 0 to WallHalf as 9.
/// </summary>
public enum LevelObjectType
{
    Floor,
    Door,
    SpinningBlade,
    RaisedFloor,
    Barrier,
    Bridge,
    Platform,
    Sign,
    Wall,
    WallHalf
}
