/// <summary>
/// Eighteen upgrade kinds, numbered by default from Instagib as 0 to Magnet as 17.
/// </summary>
public enum UpgradeType
{
    Instagib,
    DoubleStrike,
    ComboKing,
    Homerun,
    Baseballs,
    Energize,
    BurstFire,
    BouncingBullets,
    MeteorBullets,
    PowerShot,
    SuperCharge,
    StickyGrenades,
    Armor,
    MoveSpeed,
    ActionSpeed,
    MaxDamage,
    AmmoClip,
    Magnet
}
