/*
 * Runs a bomb's blast. Enabling the bomb starts its activation animation, unless it is set to wait
 * for a trigger. ExplodeBomb plays particles, shakes the screen when the player is near and
 * affects every collider inside _explosionRadius: hit objects take damage, enemies and spinning
 * blades are pushed outward, and the player loses timer time and is knocked back. The bomb then
 * plays its deactivation animation and sound, and OnReturnToPoolHandler hands its parent object
 * back to the pool.
 */
using System;
using UnityEngine;

public class Bomb : GameAssets, IPoolable
{
    #region Impact
    [SerializeField] private ParticleSystem _ps;

    /// <summary>
    /// When set, OnEnable skips the automatic start, and the "ActivateBomb" trigger comes from
    /// BombCollisionActivation instead.
    /// </summary>
    public bool activateOnCollision;
    public Animator anim;

    [SerializeField] private float shakeDuration;
    [SerializeField] private float shakeAmount;
    #endregion

    private IPoolable parentPoolable;
    public event Action OnReturnedToPool;

    [SerializeField] private int _bombDamage = 1;
    [SerializeField] private float _bombTimeReductionAmount = 10f;
    public float _explosionRadius = 8f;
    private void OnEnable()
    {
        if (activateOnCollision)
            return;

        anim.SetTrigger("ActivateBomb");
    }

    /// <summary>
    /// Result buffer reused by every explosion; the non-allocating query returns at most 15
    /// colliders, so any colliders beyond that are not affected.
    /// </summary>
    Collider[] bufferedColliders = new Collider[15];
    public void ExplodeBomb()
    {
        _ps.Play();
        if(Vector3.Distance(transform.position, playerPosition) < 30f)
        {
            _screenShake.TriggerShake(shakeDuration, shakeAmount);
        }

        int count = Physics.OverlapSphereNonAlloc
            (transform.position, _explosionRadius, bufferedColliders);
        for (int i = 0; i < count; i++)
        {
            var item = bufferedColliders[i];
            // dir points from the hit object to the bomb, so -dir pushes the object away from the
            // blast centre.
            var dir = transform.position - item.transform.position;

            // These checks are independent, so one collider can take damage, a push and the player
            // effects in the same blast.
            if (item.gameObject.TryGetComponent<IAttackable>(out var attackable))
            {
                attackable.OnAttackedHandler(_bombDamage);

                if (item.TryGetComponent<Enemy>(out var enemy))
                {
                    enemy.Receiver.AddImpact
                        (-dir, enemy.enemyTypeData.impactForce, 0f);
                }
            }
            if (item.TryGetComponent<SpinningBlade>(out var blade))
            {
                blade.AddImpact(-dir, blade.force, blade.mass);
            }
            if (item.TryGetComponent<PlayerStats>(out var player))
            {
                _itemPop.SetItemPop(ItemType.Bomb, Color.red);
                player.TakeTimerDamage(_bombTimeReductionAmount);
                player.ApplyImpactForce(-dir, 0, 0);
            }
        }

        anim.SetTrigger("DeactivateBomb");
        _audioManager.PlaySoundFX(SFXType.BombExplode, "SOUND", false,
                128, 1f, 1f);
    }
    /// <summary>
    /// The event is raised before the bomb's parent object goes back to the pool, so the bomb must
    /// sit under the pooled parent.
    /// </summary>
    public void OnReturnToPoolHandler()
    {
        OnReturnedToPool?.Invoke();
        _poolManager.ReparentItemIntoPool
            (transform.parent.gameObject, ItemType.Bomb, false);
    }
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(transform.position,_explosionRadius);
    }
}
