/// <summary>
/// Bullet kinds; None is -1, so PlayerBullet is 0 and is the default value.
/// </summary>
public enum BulletType
{
    None = -1,
    PlayerBullet,
    EnemyBullet,
    EnemyBomb,
    BatWave,
    ChainLightning,
    StickyBomb,
    GhostBullet,
    BulletDeathParticles
}
