/// <summary>
/// Lists box kinds, numbered by default from Wooden as 0 to FloatyTank as 26; inserting a member
/// shifts every later value.
/// </summary>
public enum BoxType
{
    Wooden,
    LargeWooden,
    Metal,
    LargeMetal,
    Growing,
    Black,
    LargeBlack,
    Ice,
    LargeIce,
    Gold,
    SpawnGreen,
    SpawnBlue,
    SpawnRed,
    SpawnBlack,
    SpawnGold,
    Green,
    Shrinking,
    Splitting,
    Metal2,
    Metal3,
    Metal4,
    Metal5,
    Balloon,
    Bat,
    BatV2,
    BalloonV2,
    FloatyTank
}
