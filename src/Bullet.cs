/*
 * A pooled projectile used as the player bullet, the ghost (burst) bullet and, when
 * ForwardMovement is set, a self-propelled wave. The launcher calls SetupBullet, then sets
 * BulletForce, then calls SetBulletForce, which pushes the rigidbody once. Forward-moving bullets
 * are instead translated every frame in Update. SetupBullet also arms the lifetime countdown and,
 * for player bullets only, applies the upgrade extras. OnCollisionEnter deals damage to any
 * IAttackable and then retires, bounces or pushes on the bullet. Returning to the pool raises
 * OnReturnedToPool first, so attached objects such as sticky grenades can detach before the bullet
 * is reparented.
 */
using UnityEngine;

public class Bullet : GameAssets, IPoolable {
    [SerializeField] private BulletType bulletType;
    [SerializeField] private Transform meteorField;
    [SerializeField] private ChainLightningSpawner chainLightning;
    [SerializeField] private PhysicMaterial bounceMaterial;

    private bool bounceBullets;
    private bool forwardMovement;
    /// <summary>
    /// Hits the bullet can still take before CheckBounce retires it. SetupBullet refills it from
    /// NumBounces, and only for player bullets.
    /// </summary>
    private int bouncesLeft;
    private float currentForce;

    private float forwardSpeed = 20f;
    private float bulletLifeTime = 1f;
    /// <summary>
    /// Counts down from bulletLifeTime while bulletActive is set. Both values change only when
    /// SetupBullet gets a positive lifetime; otherwise the previous values stay.
    /// </summary>
    private float bulletLifeTimer = 1f;

    private Rigidbody rb;
    private Collider col;

    private bool bulletActive;

    /// <summary>
    /// The last launch direction. It is kept so a bullet that kills its target can be pushed on
    /// along the same heading.
    /// </summary>
    public Vector3 currentBulletDirection;

    public event System.Action OnReturnedToPool;

    /// <summary>
    /// The component is looked up on first use and then cached.
    /// </summary>
    protected Rigidbody RB {
        get {
            if (rb == null) {
                rb = GetComponent<Rigidbody>();
            }

            return rb;
        }
    }
    protected Collider Col {
        get {
            if (col == null) {
                col = GetComponent<Collider>();
            }

            return col;
        }
    }

    public float BulletForce {
        get { return currentForce; }
        set { currentForce = value; }
    }
    public bool Bouncing {
        get { return bounceBullets; }
        set { bounceBullets = value; }
    }
    public bool ForwardMovement {
        get { return forwardMovement; }
        set { forwardMovement = value; }
    }
    public float ForwardSpeed {
        get { return forwardSpeed; }
        set { forwardSpeed = value; }
    }

    private int NumBounces {
        // The value is one more than the level, because CheckBounce retires the bullet once the
        // count drops below 1. Level 0 gives 1, so the first hit kills the bullet. Level 2 gives
        // 3, so the bullet survives two hits and dies on the third.
        get { return _upgradeManager.BouncinBulletsLevel + 1; } // add 1 for easier bounce logic
    }
    private int MeteorMultiplier {
        get { return _upgradeManager.MeteorBulletsLevel; }
    }

    protected virtual void Update() {
        LifeTime();
        MoveForward();
    }
    private void SpawnBulletDeathParticles() {
        // Position and scale are copied from the bullet, so the effect matches a bullet that
        // SetupBullet enlarged.
        GameObject obj = PoolManager.Instance.GetPooledBulletByType(BulletType.BulletDeathParticles);
        obj.transform.position = transform.position;
        obj.transform.localScale = transform.localScale;
        obj.SetActive(true);
    }
    protected virtual void OnCollisionEnter(Collision collision) {
        if (collision.gameObject.TryGetComponent(out IAttackable target)) {


            // Objects tagged "Wave" deal a fixed 9999. All other bullets use the gun's current
            // GunDmg.
            float damage = transform.tag == "Wave" ? 9999f : _gunWeapon.GunDmg;

            if (bulletType.Equals(BulletType.GhostBullet)) {
                // Ghost damage scales with the target's max health. For example, max health 100 at
                // BurstFireLevel 2 gives 100 × 0.03 × 2 + 0.05 = 6.05. The check below floors the
                // result at the level, so max health 10 gives 0.65, which is raised to 2.
                damage = target.MaxHealth() * 0.03f * _upgradeManager.BurstFireLevel + 0.05f;

                if (damage < _upgradeManager.BurstFireLevel)
                {
                    damage = _upgradeManager.BurstFireLevel;
                }


                target.OnAttackedHandler(damage);
                SpawnBulletDeathParticles();
                gameObject.SetActive(false);
                return;
            }


            // Forward-moving waves skip this block and only deal damage. For other bullets, a
            // target that survives the hit (health above damage) costs the bullet a bounce or
            // retires it.
            if (!ForwardMovement) {
                if ((target.CurrentHealth() > damage && _upgradeManager.BouncinBulletsActive)
                    || (target.CurrentHealth() > damage && !_upgradeManager.BouncinBulletsActive)) {

                    if (_upgradeManager.BouncinBulletsActive) {
                        CheckBounce();
                    }
                    else {
                        SpawnBulletDeathParticles();
                        gameObject.SetActive(false);
                    }
                    SpawnStickyGrenade(collision.transform);

                }
                else {
                    // The hit would kill the target, so the bullet keeps going. Its velocity is
                    // cleared and the launch force is applied again along the stored direction.
                    RB.velocity = Vector3.zero;
                    SetBulletForce(currentBulletDirection);
                }
            }

            // Damage is applied after the steps above, even when they have already deactivated the
            // bullet.
            target.OnAttackedHandler(damage);

            return;
        }

        // Every non-attackable surface that is hit can also receive a sticky grenade.
        SpawnStickyGrenade(collision.transform);

        // If there is anything here other than another enemy just destroy the bullet
        if (collision.gameObject) {

            // Waves are never stopped by scenery; they only expire through LifeTime.
            if (ForwardMovement) {
                return;
            }


            if (_upgradeManager.BouncinBulletsActive) {
                CheckBounce();
            }
            else {
                SpawnBulletDeathParticles();
                gameObject.SetActive(false);
            }
        }
    }
    private void SpawnStickyGrenade(Transform target) {
        // A grenade is spawned only for player bullets, and only while the upgrade is active and
        // the melee weapon is not equipped. The grenade is parented to whatever was hit.
        if (bulletType == BulletType.PlayerBullet && _upgradeManager.StickyGrenadeActive && !_meleeWeapon.IsEquipped) {
            StickyGrenade stickyGrenade = _poolManager.GetPooledBulletByType(BulletType.StickyBomb).GetComponent<StickyGrenade>();
            stickyGrenade.transform.position = transform.position;
            stickyGrenade.SetTarget(target);
            stickyGrenade.gameObject.SetActive(true);
        }

    }
    private void CheckBounce() {
        // The count is clamped at 0 before the bullet is retired, so it can never go negative.
        bouncesLeft--;

        if (bouncesLeft < 1) {
            bouncesLeft = 0;
            SpawnBulletDeathParticles();
            gameObject.SetActive(false);
        }
    }
    private void MoveForward() {
        if (!ForwardMovement) {
            return;
        }

        // Translate works in local space, so the wave travels along its own facing, at
        // ForwardSpeed units per second.
        transform.Translate(deltaTime * ForwardSpeed * Vector3.forward);
    }
    private void LifeTime() {
        if (!bulletActive) {
            return;
        }

        bulletLifeTimer -= deltaTime;
        // Clamping keeps the timer at exactly 0 once it runs out, which makes the equality test
        // below reliable.
        bulletLifeTimer = Mathf.Clamp(bulletLifeTimer, 0f, bulletLifeTime);

        if (bulletLifeTimer == 0) {
            bulletActive = false;
            gameObject.SetActive(false);
            if (ForwardMovement) {
                // ForwardMovement is cleared so that the pooled object is not treated as a wave
                // when it is reused.
                ForwardMovement = false;
            }
        }
    }
    /// <summary>
    /// A lifetime of 0 (the default) leaves the countdown untouched. Only a positive value re-arms
    /// it.
    /// </summary>
    public void SetupBullet(float lifeTime = 0f) {

        if (lifeTime > 0) {
            bulletLifeTime = lifeTime;
            bulletLifeTimer = bulletLifeTime;
            bulletActive = true;
        }

        // Ghost bullets, waves and other types stop here. The upgrade extras below are for player
        // bullets only.
        if (bulletType != BulletType.PlayerBullet) {
            return;
        }

        // The bounce material is swapped in or out each time the bullet is set up, so a reused
        // bullet matches the current upgrade state.
        Col.sharedMaterial = _upgradeManager.BouncinBulletsActive ? bounceMaterial : null;

        bouncesLeft = NumBounces;

        if (chainLightning) {
            chainLightning.gameObject.SetActive(_upgradeManager.SuperChargeActive);
        }


        if (!meteorField) {
            return;
        }

        // Bullet size grows with PowerShotLevel. For example, meteorScaleBase 0.25 at level 2
        // gives 0.5 + 0.5 = 1.
        float initialScale = 0.5f + _gameManager.gameSettings.meteorScaleBase * _upgradeManager.PowerShotLevel;
        transform.localScale = new Vector3(initialScale, initialScale, initialScale);
        meteorField.gameObject.SetActive(_upgradeManager.MeteorBulletsActive);

        // The field scales with MeteorBulletsLevel. Level 3 gives a scale of 6, and level 0 gives
        // 0.
        float fieldScale = 2 * MeteorMultiplier;
        meteorField.localScale = new Vector3(fieldScale, fieldScale, fieldScale);
    }
    public void SetBulletForce(Vector3 direction) {
        currentBulletDirection = direction;
        // ForceMode.Acceleration ignores the rigidbody's mass. BulletForce must therefore be set
        // before this call.
        RB.AddForce(currentBulletDirection * currentForce, ForceMode.Acceleration);
    }

    public void OnReturnToPoolHandler() {
        // Listeners are notified before the object is reparented into the pool.
        OnReturnedToPool?.Invoke();
        _poolManager.ReparentBulletIntoPool(gameObject, bulletType, false);
    }
}
