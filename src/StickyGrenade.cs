/*
 * A pooled grenade that sticks to what a player bullet hit and explodes after a delay. SetTarget
 * parents the grenade to the hit transform. If that transform is IPoolable, the grenade subscribes
 * to its OnReturnedToPool so it can unparent before the host is recycled. Each time the grenade is
 * enabled, its timer resets and its particle sizes are set from StickyGrenadeLevel. Update
 * triggers the explosion once the timer reaches the first particle system's start delay, and
 * returns the grenade to the pool after 3 seconds.
 */
using System.Collections.Generic;
using UnityEngine;

public class StickyGrenade : GameAssets, IPoolable
{
    [SerializeField] private List<ParticleSystem> particleSystems = new List<ParticleSystem>(5);
    private float _lifetime = 3f;
    private float _detonationDelay;
    private float _currentTimer = 0f;
    public float _explosionRadius;
    /// <summary>
    /// Damage is indexed by StickyGrenadeLevel, which covers levels 0 to 5.
    /// </summary>
    public float[] _damage = new float[6];
    [SerializeField]
    private float shakeAmount;
    [SerializeField]
    private float shakeDuration;

    public event System.Action OnReturnedToPool;
    private IPoolable poolableParent;

    /// <summary>
    /// A reusable overlap buffer: at most 20 colliders are considered per explosion.
    /// </summary>
    private Collider[] allocatedResults = new Collider[20];


    private bool _detonated = false;

    public void SetTarget(Transform target)
    {
        this.transform.parent = target;

        if((target.GetComponent(typeof(IPoolable)) as IPoolable) == null) {
            return;
        }
        // The subscription below lets the host's return to the pool detach this grenade.
        this.poolableParent = target.GetComponent(typeof(IPoolable)) as IPoolable;

        poolableParent.OnReturnedToPool += RemoveTarget;
    }

    public void RemoveTarget()
    {
        transform.parent = null;
        if(this.poolableParent == null) {
            return;
        }
        this.poolableParent.OnReturnedToPool -= RemoveTarget;
        this.poolableParent = null;
    }
    private void Awake()
    {
        // The explosion damage is timed to the delay of the first particle system's visual.
        _detonationDelay = particleSystems[0].main.startDelay.constant;
    }

    private void OnEnable()
    {
        AdjustStickyGrenadeUpgradeParticleSystems();
        _currentTimer = 0;
        _detonated = false;
        _audioManager.PlaySoundFX(SFXType.Grenade, "SOUND", false, 128);
    }

    private void Update()
    {
        _currentTimer += deltaTime;

        if (_currentTimer >= _lifetime)
        {
            // This runs before the detonation check, so the rest of this frame's Update still
            // executes.
            OnReturnToPoolHandler();
        }

        if(_detonated) {
            return;
        }
        if (_currentTimer >= _detonationDelay)
        {
            DoExplosionDamage();
        }

    }

    private void AdjustStickyGrenadeUpgradeParticleSystems()
    {
        foreach (var psystem in particleSystems)
        {
            ParticleSystem.MainModule main = psystem.main;
            ParticleSystem.ShapeModule shape = psystem.shape;
            int lvl = _upgradeManager.StickyGrenadeLevel;

            // The list position picks how each system scales. At level 2, systems 0–2 get a size
            // of 1 and a radius of 0.2, the flash gets a size of 1, and the casing gets a Y size
            // of 4.
            switch (particleSystems.IndexOf(psystem))
            {
                // Explosion psystem
                case 0:
                    main.startSize = 0.5f * lvl;
                    shape.radius = 0.1f * lvl;
                    break;
                // EnergyExplosion psystem
                case 1:
                    main.startSize = 0.5f * lvl;
                    shape.radius = 0.1f * lvl;
                    break;
                // BubblePoof psystem
                case 2:
                    main.startSize = 0.5f * lvl;
                    shape.radius = 0.1f * lvl;
                    break;
                // Casing psystem
                case 3:
                    main.startSize3D = true;
                    main.startSizeX = 0.24f;
                    main.startSizeY = 2 + lvl;
                    main.startSizeZ = 0.24f;
                    break;
                // Flash psystem
                case 4:
                    main.startSize = 0.5f * lvl;
                    break;
            }
        }
    }

    private void DoExplosionDamage()
    {
        // The camera shakes only when the player is within 30 units.
        if(Vector3.Distance(transform.position, playerPosition) < 30) {
            _screenShake.TriggerShake(shakeDuration, shakeAmount);
        }
        int actualResults;
        actualResults = Physics.OverlapSphereNonAlloc(transform.position, _explosionRadius, allocatedResults);

        // With nothing in range, the method returns before marking detonation, so Update retries
        // every frame until the lifetime ends.
        if (actualResults == 0)
        {
            return;
        }

        for (int i = 0; i < actualResults; i++)
        {
            Collider collider = allocatedResults[i];
            if (collider.gameObject.TryGetComponent(out IAttackable target))
            {

                Vector3 dir = transform.position - collider.transform.position;

                target.OnAttackedHandler(_damage[_upgradeManager.StickyGrenadeLevel]);
                if (collider.gameObject.TryGetComponent(out Enemy enemy))
                {
                    // The push goes away from the grenade's center.
                    enemy.Receiver.AddImpact(-dir, (enemy.enemyTypeData.impactForce), 0);
                }

            }
        }

        _detonated = true;
    }

    public void OnReturnToPoolHandler()
    {
        // The grenade detaches from its pooled target first, so the target's later recycling
        // cannot reach the reused grenade.
        RemoveTarget();
        OnReturnedToPool?.Invoke();
        _poolManager.ReparentBulletIntoPool(gameObject, BulletType.StickyBomb, false);
    }

}
