/// <summary>
/// Sound effect kinds, 33 in all, numbered by default from BoxBreak as 0 to VO_Bomb as 32;
/// inserting a member anywhere renumbers all members after it.
/// </summary>
public enum SFXType
{
    BoxBreak,
    BoxHit,
    BoxField,
    ItemPickup,
    ItemPickupKey,
    VO_Frenzy,
    VO_KeyFound,
    VO_Multiplier,
    VO_Nuke,
    VO_Timer,
    VO_TimeAlmostUp,
    VO_GameOver,
    VO_CountDown,
    VO_BoxEm,
    VO_UpgradeMax,
    BatSwoosh,
    ChainLightning,
    BlasterShot,
    Grenade,
    Reload,
    playerDamage,
    ArmorDamage,
    EnemyHit,
    ItemPurchased,
    InstagibHit,
    SpinnerHit,
    BombExplode,
    BurstFireShot,
    ArrowBeep,
    BatWave,
    VO_Expensive,
    VO_Cash,
    VO_Bomb
}
