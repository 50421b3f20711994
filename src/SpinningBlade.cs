/*
 * Runs a pooled blade hazard that damages what it touches and gets knocked around. Collisions push
 * it away from the other body, and a hit from a listed tag restarts a fast animator spin that
 * eases back to 1. While the game is ready and the timer runs, the knockback impulse moves it
 * horizontally through the CharacterController, decays, and gravity pulls it down. Otherwise the
 * animator is paused.
 */
using UnityEngine;
public class SpinningBlade : GameAssets, IPoolable
{
    public float force;
    public float mass;
    [SerializeField] float damage;
    public Vector2 impact = Vector2.zero;
    public float spinMaxSpeed = 5;
    public float speedReduction = 2.5f;
    public CharacterController characterController;
    public Animator animator;

    public float gravity = 20.0f;
    public Vector3 moveDirection = Vector3.zero;
    float spinSpeed;
    public bool hit;
    string[] tags = new string[7] { "Player", "Enemy", "SpinningBlade", "Wave", "ChainLightning", "Bullet", "BaseballBat" };

    public bool grounded;

    public event System.Action OnReturnedToPool;

    void Update()
    {
        animator.enabled = (_gameManager.IsGameReady && _gameManager.IsTimerActive);

        if (!_gameManager.IsGameReady || !_gameManager.IsTimerActive)
            return;

        Impact();
        Hit();
    }

    public void WasHit()
    {
        _audioManager.PlaySoundFX(SFXType.SpinnerHit, "SOUND");
        spinSpeed = spinMaxSpeed;
        hit = true;
    }

    void Hit()
    {
        if (!hit)
            return;

        spinSpeed -= deltaTime * speedReduction;
        // The clamp at 1 lets the exact check below end the hit. Max 5 with reduction 2.5 reaches
        // 1 after 1.6 seconds.
        spinSpeed = Mathf.Clamp(spinSpeed, 1, spinMaxSpeed);

        if (spinSpeed == 1)
            hit = false;

        animator.SetFloat("Speed", spinSpeed);
    }

    void Impact()
    {
        if (impact.magnitude > 0.2f)
        {
            moveDirection.x = impact.x;
            // The y of the 2D impact maps to the world Z axis.
            moveDirection.z = impact.y;
        }
        else
        {
            moveDirection.x = 0f;
            moveDirection.z = 0f;
        }

        // Below 0.1 the impulse snaps to zero. Otherwise it is pulled toward zero by deltaTime
        // times force each frame.
        if (impact.magnitude < 0.1)
            impact = Vector2.zero;
        else
            impact = Vector3.SlerpUnclamped(impact, Vector3.zero, deltaTime * force);

        // Downward speed builds while airborne and is reset when the blade lands.
        moveDirection.y = grounded ? 0f : moveDirection.y - deltaTime * gravity;

        // Grounded comes from this move's collision flags, so falling speed resets on the frame
        // after landing.
        grounded = (characterController.Move(moveDirection * deltaTime) & CollisionFlags.Below) != 0;
    }

    public void AddImpact(Vector2 dir, float force, float customMass = 0)
    {
        dir.Normalize();
        if (customMass == 0)
            customMass = mass;
        impact += dir.normalized * force / customMass;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (!_gameManager.IsGameReady || !_gameManager.IsTimerActive)
            return;

        if (collision.collider)
        {
            // The vector points from the other body to the blade, so the blade is pushed away and
            // the enemy gets the opposite direction.
            Vector3 collisionPos = transform.position - collision.transform.position;
            Vector2 pos = new Vector2(collisionPos.x, collisionPos.z);

            if (collision.gameObject.TryGetComponent<IAttackable>(out var attackable))
            {
                if (collision.gameObject.TryGetComponent<Enemy>(out var enemyComp))
                {
                    enemyComp.Receiver.AddImpact(-collisionPos, enemyComp.enemyTypeData.impactForce);
                    // An enemy is attacked twice here, once with its full health and then with the
                    // blade's damage.
                    attackable.OnAttackedHandler(enemyComp.enemyTypeData.health);
                }

                attackable.OnAttackedHandler(damage);
            }

            // The tags are distinct, so WasHit runs at most once per collision.
            for (int i = 0; i < tags.Length; i++)
            {
                if (collision.transform.tag == tags[i])
                {
                    WasHit();
                }
            }

            // Knockback is force over mass, so force 10 and mass 2 add 5 to the impulse.
            AddImpact(pos, force, mass);
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.TryGetComponent<IAttackable>(out var attackable))
        {
            if (other.gameObject.TryGetComponent<Enemy>(out var enemyComp))
                attackable.OnAttackedHandler(enemyComp.enemyTypeData.health);

            attackable.OnAttackedHandler(damage);
        }
    }

    public void OnReturnToPoolHandler()
    {
        OnReturnedToPool?.Invoke();
        _poolManager.ReparentLevelObjectIntoPool(this.gameObject, LevelObjectType.SpinningBlade);
    }
}
