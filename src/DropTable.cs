/// <summary>
/// Drop table choices, numbered by default from All as 0 through EnemyGold as 26; adding a member
/// mid-list renumbers all members after it.
/// </summary>
public enum DropTable
{
    All,
    VeryEasy,
    Easy,
    Normal,
    Hard,
    VeryHard,
    WoodenBox,
    WoodenBoxLarge,
    MetalBox,
    MetalBoxLarge,
    BlackBox,
    BlackBoxLarge,
    GreenBox,
    GoldBox,
    GrowBox,
    ShrinkBox,
    SplitBox,
    SpawnBoxGreen,
    SpawnBoxBlue,
    SpawnBoxRed,
    SpawnBoxGold,
    SpawnBoxBlack,
    EnemyGreen,
    EnemyBlue,
    EnemyRed,
    EnemyBlack,
    EnemyGold
}
