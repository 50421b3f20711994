/*
 * Editor-created asset holding one enemy type's settings, grouped under inspector headers: states
 * and bullet type, combat attributes, drops, growth, waiting, sight distances and movement.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewEnemyTypeData", menuName = "ScriptableObjects/EnemyTypeData")]
public class EnemyTypeData : ScriptableObject
{
    [Header("Type")]
    public EnemyType enemyType;

    [Space]
    [Header("State")]
    public PrimaryState primaryState;
    public SecondaryState secondaryState;
    public BulletType bulletType;

    [ Space]
    [Header("Attributes")]
    public bool upsideDown;
    public bool hover;
    public float health;
    public float comboTime;
    public float bulletForce;
    public float bulletLifeTime;
    public float impactForce;
    public int score;

    [Space]
    public bool dropRandomPowerItem;
    public ItemType dropItemType;

    [Space]
    [Header("Grow")]
    public bool growEnemy;
    public float maxGrowScale;
    public float growAmount;

    [ Space]
    [Header("Wait")]
    public bool waitOnJump;
    /// <summary>
    /// Range limits minWait and maxWait to 0–10 only in the inspector; it does not make min less
    /// than or equal to max.
    /// </summary>
    [Range(0, 10)]
    public int minWait;
    [Range(0, 10)]
    public int maxWait;

    [Space]
    [Header("Visual")]
    public float obstructionLOS;
    public float playerLOS;
    public float boxLOS;

    [Space]
    [Header("Movement")]
    public float speed;
    public float travelDistance;

    [Space]
    public bool randomizeDistance;
    /// <summary>
    /// The 0–100 range applies only to inspector editing of minTravel and maxTravel.
    /// </summary>
    [Range(0,100)]
    public float minTravel;
    [Range(0, 100)]
    public float maxTravel;
}
