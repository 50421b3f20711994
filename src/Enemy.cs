using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Enemy driven by a CharacterController. Per-enemy runtime state lives in the serialized
/// EnemySettings struct, and per-type tuning lives in EnemyTypeData. Instances are pooled, so Reset
/// runs on every OnEnable and must restore all state that a previous life changed.
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class Enemy : GameAssets, IAttackable, IPoolable
{
    public event Action OnReturnedToPool; // Callback for when the enemy is returned to the pool

    /// <summary>
    /// Filled lazily by RayDirectionVectors with the four axis directions. Wandering only ever
    /// picks one of these, so movement stays axis-aligned.
    /// </summary>
    private readonly List<Vector2> rayVectors = new List<Vector2>();
    /// <summary>
    /// Original material colors, indexed by renderer slot: 0 is body, 1 is eyes, 2 is face. Each
    /// list holds one entry per material on that renderer, and FlashEnemy indexes them by material
    /// index j.
    /// </summary>
    private readonly List<Color> originalBodyColors = new List<Color>();
    private readonly List<Color> originalEyeColors = new List<Color>();
    private readonly List<Color> originalFaceColors = new List<Color>();

    [SerializeField] private Animator animator; // Animator component for animations

    [Space] public EnemySettings enemySettings; // Store enemy settings
    [Space] public EnemyTypeData enemyTypeData; // Store enemy type data

    [SerializeField] private Transform bulletEmitter; // Transform for projectile emitter
    [SerializeField] private Transform[] bombEmitters; // Transforms for bomb emitters
    [SerializeField] private Renderer[] enemyRends; // Array of renderers for the enemy

    [HideInInspector] public EnemySpawner _spawner; // Reference to the enemy spawner

    [SerializeField] private Box boxObject; // The box the enemy is targeting

    private CharacterController characterController; // The characters controller
    private ImpactReceiver impactReceiver; // The impact receiver component
    private RaycastHit hit; // Raycast hit information

    private Vector2 destination; // Destination for the enemy to move towards
    private Vector3 previousPosition; // Previous position of the enemy
    private Vector3 forceBackDirection; // Direction for the enemy to be pushed back

    private bool isPlayerFound = false; // Flag to check if the player has been found

    private float waitTimer = 0f; // Timer for waiting

    private ItemType assignedItem = ItemType.None; // Item type assigned to the enemy

    /// <summary>
    /// Captured once in Start from the x scale. Growth adds to this value, so the enemy is assumed
    /// to be uniformly scaled.
    /// </summary>
    private float originalLocalScale = 1f; // Original local scale of the enemy
    private float damageTimer = 1f; // Timer for damage
    private float eatTimer = 1f; // Timer for eating
    private float bumpTimer = 1f; // Timer for bumping

    /// <summary>
    /// Last GrowIndex applied to the scale. It starts at -1 so the first OnGrow always applies
    /// GrowIndex 0, even though that leaves the size unchanged.
    /// </summary>
    private int currentGrowIndex = -1; // Current growth index
    private float currentTravelDistance; // Distance to travel before turning

    private void Start()
    {
        GetOriginalEnemyColors(); // Get the original colors of the enemy renderers
        originalLocalScale = transform.localScale.x; // Store the original local scale of the enemy
        // OnEnable already ran Reset before Start on first activation. This second call reapplies
        // colors now that the original colors have been captured.
        Reset(); // Reset the enemy settings
    }

    private void OnEnable()
    {
        Reset(); // Reset the enemy settings when the enemy is enabled
    }

    private void Update()
    {
        if (!_gameManager.IsGameReady || !_gameManager.IsTimerActive)
            return; // Exit the method if the game is not ready or the timer is not active

        // Damage flashing and movement still run after death, so a dying enemy keeps falling and
        // finishes its flash. All behaviour below the IsDead check stops.
        OnDamage(); // Handle damage
        OnMove(); // Handle movement

        if (IsDead)
            return; // Exit the method if the enemy is dead

        OnBump(); // Handle bumping
        OnEat(); // Handle eating
        OnLook(); // Handle looking
        OnWait(); // Handle waiting
        OnGrow(); // Handle growing
    }

    /// <summary>
    /// Restores a pooled enemy to a fresh state, so nothing a previous life found, waited for or
    /// fired carries over.
    /// </summary>
    private void Reset()
    {
        SetOriginalEnemyColors(); // Set the original colors of the enemy renderers

        // enemyTypeData must already be assigned by the time OnEnable runs, or this line throws.
        Health = enemyTypeData.health; // Set the enemy's health

        IsDamaged = false; // Reset the damaged flag
        IsEating = false; // Reset the eating flag
        IsDead = false; // Reset the dead flag
        IsBumped = false; // Reset the bumped flag
        IsWaiting = false; // Reset the waiting flag
        IsJumping = false; // Reset the jumping flag
        IsShooting = false; // Reset the shooting flag
        IsBombing = false; // Reset the bombing flag
        isPlayerFound = false; // Reset the player found flag

        animator.Rebind(); // Rebind the animator component

        damageTimer = 1f; // Reset the damage timer
        eatTimer = 1f; // Reset the eating timer
        bumpTimer = 1f; // Reset the bump timer

        // GrowIndex is 0 and currentGrowIndex is -1, so they differ and OnGrow restores the size
        // on the next frame.
        GrowIndex = 0; // Reset the growth index
        currentGrowIndex = -1; // Reset the current growth index

        assignedItem = ItemType.None; // Reset the assigned item type

        // Only the upside-down case sets the rotation. Otherwise the rotation left from the
        // previous life stays until OnLook overwrites it.
        if (enemyTypeData.upsideDown)
        {
            var rotation = new Vector3(0f, 0f, -180f);
            transform.rotation = Quaternion.Euler(rotation); // Rotate the enemy upside down
        }

        ChangeDirection(false); // Change the enemy's direction
        // The wander distance is measured from here, so each life starts counting afresh.
        previousPosition = transform.position; // Set the previous position
    }

    /// <summary>
    /// Determines the behavior of the enemy when it collides with another enemy or a box.
    /// </summary>
    /// <param name="collision">The collision information.</param>
    private void OnCollisionEnter(Collision collision)
    {
        // Enemy-on-enemy contact pushes both bodies apart with equal and opposite impacts. Both
        // enemies run this handler, so each pair may receive the impulse twice.
        if (!_gameManager.IsGameReady || !_gameManager.IsTimerActive || IsDead)
            return; // Exit the method if the game is not ready, the timer is not active, or the enemy is dead.

        // Check if the collided object is an enemy
        if (collision.transform.TryGetComponent(out Enemy enemy))
        {
            var dir = transform.position - collision.transform.position; // Calculate the direction from the enemy to the collided object.
            Receiver.AddImpact(dir, enemyTypeData.impactForce, 0f); // Apply an impact to the enemy in the calculated direction.

            enemy.Receiver.AddImpact(-dir, enemyTypeData.impactForce, 0f); // Apply an impact to the collided enemy in the opposite direction.

            IsBumped = true; // Set the IsBumped flag to true.
        }

        // Check if the collided object is a box
        if (collision.gameObject.TryGetComponent(out Box box))
        {
            // Passing the box's full health as damage breaks the box in a single hit.
            var damage = box.boxHealth; // Get the boxes health
            box.OnAttackedHandler(damage); // Call the OnAttackedHandler method of the collided box.

            var dir = transform.position - collision.transform.position; // Calculate the direction from the enemy to the collided object.
            // The recoil from a box is a quarter of the enemy-on-enemy force.
            Receiver.AddImpact(dir, enemyTypeData.impactForce / 4f, 0f); // Apply an impact to the enemy in the calculated direction.

            // Check if the enemy can eat boxes
            if (EatBoxes)
            {
                // Check if the enemy is growing size
                if (IsGrowing)
                    SetGrowValue(); // Call the SetGrowValue method.

                ChangeDirection(true); // Call the ChangeDirection method with true.
            }
            else
            {
                ChangeDirection(); // Call the ChangeDirection method with false.
            }
        }
    }

    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // Decides whether the contact point counts as landing: within one unit of the bottom of the
        // bounds, or of the top for an upside-down enemy.
        var hitGround = enemyTypeData.upsideDown ? hit.point.y > CC.bounds.max.y - 1f : hit.point.y < CC.bounds.min.y + 1f;

        if (IsJumping && hitGround)
        {
            IsJumping = false; // Stop the enemy from jumping if it hits the ground

            // Check if the enemy wait on jump
            if (enemyTypeData.waitOnJump)
                Wait(); // Call the wait function to initiate the waiting period
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, enemySettings.chaseRange);
    }

    /// <summary>
    /// With randomize false the result is zero, which leaves the enemy standing still.
    /// </summary>
    private Vector2 PickADirection(bool randomize = true)
    {
        if (randomize)
        {
            // The upper bound is exclusive, giving an index from 0 to 3 (assuming RandomIntRange
            // follows Unity's int Random.Range).
            var randomIndex = RandomIntRange(0, RayDirectionVectors.Count); // Generate a random index
            return RayDirectionVectors[randomIndex]; // Return a random ray direction
        }

        return Vector2.zero; // Return a zero vector if randomize is false
    }

    /// <summary>
    /// Returns a unit XZ direction toward the target, or away from it when reverse is true. The y
    /// component of the result carries world z. Example: enemy at (0,0,0) and target at (3,0,4)
    /// gives (0.6, 0.8).
    /// </summary>
    private Vector2 TargetDirection(Vector3 target, bool reverse = false)
    {
        var rayDir = transform.position - target; // Calculate the direction to the target

        var dir = new Vector2(rayDir.x, rayDir.z); // Convert the direction to a 2D vector

        return !reverse ? -dir.normalized : dir.normalized; // Normalize the direction
    }

    private void SetDestination(Vector2 position)
    {
        destination = position; // Set the enemy's destination to the specified position
    }

    private void OnGrow()
    {
        // Scale is rebuilt only when GrowIndex has changed since it was last applied, not every
        // frame.
        if (IsGrowing && GrowIndex != currentGrowIndex)
        {
            // Example: with original scale 1, growAmount 0.2 and GrowIndex 3, the size is 1.6
            // before clamping to maxGrowScale.
            float growth = enemyTypeData.growAmount * GrowIndex; // Calculate the growth amount

            float size = originalLocalScale + growth; // Calculate the new size

            size = Mathf.Clamp(size, 0f, enemyTypeData.maxGrowScale); // Clamp the size within the maximum growth scale

            // The green eating flash plays only while growth is strictly between 1 and the cap, so
            // a capped enemy no longer flashes.
            if (size > 1f && size < enemyTypeData.maxGrowScale) // If the enemy has grown but not reached the maximum scale
                IsEating = true; // Set the IsEating flag to true

            transform.localScale = new Vector3(size, size, size); // Set the new scale of the enemy

            currentGrowIndex = GrowIndex; // Update the current growth index
        }
    }

    private void OnWait()
    {
        if (!IsWaiting)
            return; // Exit the method if the enemy is not waiting

        waitTimer -= deltaTime; // Decrement the wait timer

        // The timer is clamped at zero so the exact comparison below can match.
        waitTimer = Mathf.Clamp(waitTimer, 0f, float.PositiveInfinity); // Clamp the wait timer

        if (waitTimer == 0f) // If the wait timer has reached zero
            IsWaiting = false; // Set the IsWaiting flag to false
    }

    private void OnLook()
    {
        var dir = -(transform.position - playerPosition).normalized; // Calculate the direction to look at the player

        // Idle enemies and damaged enemies face the player. All others face their movement
        // destination, whose y component maps to world z.
        var look_x = enemyTypeData.secondaryState == SecondaryState.Idle || IsDamaged ? dir.x : destination.x; // Get the x direction based on the enemy state
        var look_z = enemyTypeData.secondaryState == SecondaryState.Idle || IsDamaged ? dir.z : destination.y; // Get the y direction based on the enemy state

        Vector3 lookDir = new Vector3(look_x, 0f, look_z); // Create a new vector with the looking direction

        // LookRotation with a zero vector logs a warning and is meaningless, which happens for
        // example when the destination is zero.
        if (lookDir == Vector3.zero) // If the looking direction is zero
            return; // Exit the method

        Quaternion lookRot = Quaternion.LookRotation(lookDir, enemyTypeData.upsideDown ? Vector3.down : Vector3.up); // Calculate the rotation to look in the specified direction

        transform.rotation = lookRot; // Rotate the enemy to face the specified direction
    }

    /// <summary>
    /// Sets horizontal velocity from the current state, then applies accumulated gravity and moves.
    /// Gravity and the move still run while waiting or dead.
    /// </summary>
    private void OnMove()
    {
        // The threshold is rolled from TravelDistance once per heading, in ChangeDirection.
        var distanceTraveled = DistanceFromPrevPosition > currentTravelDistance; // Check if the enemy has traveled the specified distance since the last position update

        if (!IsWaiting) // If the enemy is not waiting
        {
            switch (enemyTypeData.primaryState) // Check the enemy's primary state
            {
                case PrimaryState.Avoid:
                    if (IsPlayerInRange) // If the player is in range
                    {
                        if (!IsJumping && !IsDamaged) // If the enemy is not already jumping and not damaged
                        {
                            // The jump impulse is flipped for upside-down enemies because their
                            // ground is above them. IsJumping blocks re-jumping until
                            // OnControllerColliderHit reports a landing.
                            enemySettings.moveDirection.y = enemyTypeData.upsideDown ? -enemySettings.jumpForce : enemySettings.jumpForce; // Set the vertical movement direction for jumping
                            IsJumping = true; // Set the IsJumping flag to true
                        }

                        // Avoid uses the reversed direction, so it flees from the player.
                        SetDestination(TargetDirection(playerPosition, true)); // Call the SetDestination method away from the player
                    }
                    break;

                case PrimaryState.Chase:
                    if (IsPlayerInRange) // If the player is in range
                    {
                        if (!IsJumping && !IsDamaged) // If the enemy is not already jumping and not damaged
                        {
                            enemySettings.moveDirection.y = enemyTypeData.upsideDown ? -enemySettings.jumpForce : enemySettings.jumpForce; // Set the vertical movement direction for jumping
                            IsJumping = true; // Set the IsJumping flag to true
                        }

                        SetDestination(TargetDirection(playerPosition)); // Call the SetDestination method with the player as the target
                    }
                    break;

                case PrimaryState.Hunt:
                    // Once a hunter has found the player it keeps targeting the player, regardless
                    // of range.
                    if (PlayerFound()) // If the player is found
                    {
                        if (IsPlayerInRange && !IsJumping && !IsDamaged) // If the player is in range and the enemy is not already jumping and not damaged
                        {
                            enemySettings.moveDirection.y = enemyTypeData.upsideDown ? -enemySettings.jumpForce : enemySettings.jumpForce; // Set the vertical movement direction for jumping
                            IsJumping = true; // Set the IsJumping flag to true
                        }

                        SetDestination(TargetDirection(playerPosition)); // Call the SetDestination method with the player as the target
                    }
                    break;

                case PrimaryState.Eat:
                    // Drops a blocked or broken box target and picks a new random heading. The
                    // early return skips the horizontal velocity update for this frame.
                    if (ObstructionFound() || (boxObject && boxObject.isBroken)) // If an obstruction is found or the boxObject is broken
                    {
                        boxObject = null; // Set the boxObject to null
                        ChangeDirection(); // Call the ChangeDirection method
                        previousPosition = transform.position; // Set the previous position
                        return; // Exit the method
                    }

                    if (BoxFound()) // If a box is found
                        SetDestination(TargetDirection(boxObject.transform.position)); // Call the SetDestination method with the box as the target
                    break;

                case PrimaryState.EatChase:
                    if (IsPlayerInRange) // If the player is in range
                    {
                        if (!IsJumping && !IsDamaged) // If the enemy is not already jumping and not damaged
                        {
                            enemySettings.moveDirection.y = enemyTypeData.upsideDown ? -enemySettings.jumpForce : enemySettings.jumpForce; // Set the vertical movement direction for jumping
                            IsJumping = true; // Set the IsJumping flag to true
                        }

                        SetDestination(TargetDirection(playerPosition)); // Call the SetDestination method with the player as the target
                    }
                    else
                    {
                        if (ObstructionFound() || (boxObject && boxObject.isBroken)) // If an obstruction is found or the boxObject is broken
                        {
                            boxObject = null; // Set the boxObject to null
                            ChangeDirection(); // Call the ChangeDirection method
                            previousPosition = transform.position; // Set the previous position
                            return; // Exit the method
                        }

                        if (BoxFound()) // If a box is found
                            SetDestination(TargetDirection(boxObject.transform.position)); // Call the SetDestination method with the box as the target
                    }
                    break;

                case PrimaryState.Shoot:
                    ShootProjectile();
                    break;

                case PrimaryState.ShootChase:
                    if (IsPlayerInRange) // If the player is in range
                    {
                        if (!IsJumping && !IsDamaged) // If the enemy is not already jumping and not damaged
                        {
                            enemySettings.moveDirection.y = enemyTypeData.upsideDown ? -enemySettings.jumpForce : enemySettings.jumpForce; // Set the vertical movement direction for jumping
                            IsJumping = true; // Set the IsJumping flag to true
                        }

                        SetDestination(TargetDirection(playerPosition)); // Call the SetDestination method with the player as the target
                    }

                    ShootProjectile();
                    break;
            }

            // Secondary behaviour applies only when no primary target exists. Each of these checks
            // casts its own ray.
            if (!PlayerFound() && !BoxFound() && !IsPlayerInRange) // If the player is not found, no boxes are found, and the player is not in range
            {
                switch (enemyTypeData.secondaryState) // Check the enemy's secondary state
                {
                    case SecondaryState.Idle:
                        // A zero destination makes the enemy stand still and face the player in
                        // OnLook.
                        SetDestination(Vector2.zero); // Call the SetDestination method with a zero vector
                        break;

                    case SecondaryState.Wander:
                        if (ObstructionFound() || distanceTraveled) // If an obstruction is found or the distance traveled is true
                        {
                            ChangeDirection(); // Call the ChangeDirection method
                            previousPosition = transform.position; // Set the previous position
                        }
                        break;

                    case SecondaryState.Wait:
                        if (ObstructionFound() || distanceTraveled) // If an obstruction is found or the distance traveled is true
                        {
                            Wait(); // Call the Wait method
                            ChangeDirection(); // Call the ChangeDirection method
                            previousPosition = transform.position; // Set the previous position
                        }
                        break;

                    // Bombing is armed when the enemy turns, and BombProjectile fires only while
                    // IsBombing is set.
                    case SecondaryState.Bomb:
                        if (ObstructionFound() || distanceTraveled) // If an obstruction is found or the distance traveled is true
                        {
                            Wait(); // Call the Wait method
                            IsBombing = true; // Set the IsBombing flag to true
                            ChangeDirection(); // Call the ChangeDirection method
                            previousPosition = transform.position; // Set the previous position
                        }

                        BombProjectile();
                        break;
                }
            }

            var direction = IsWaiting ? Vector2.zero : destination; // Get the current destination; none once a wait has begun
            // EatChase enemies double their speed while the player is within chase range.
            float moveSpeed = enemyTypeData.primaryState == PrimaryState.EatChase && IsPlayerInRange ? MoveSpeed * 2 : MoveSpeed; // Get the move speed

            enemySettings.moveDirection.x = direction.x * moveSpeed; // Set the horizontal movement direction
            enemySettings.moveDirection.z = direction.y * moveSpeed; // Set the forward movement direction
        }

        float fallVelocity;

        // Check if enemy is grounded or set to hover
        if (IsGrounded || enemyTypeData.hover)
        {
            // The chained assignment zeroes the stored accumulator and the local value together.
            fallVelocity = enemySettings.fallIncrease = 0f; // Reset fall increase
        }
        else
        {
            // Fall speed accumulates each frame while airborne, so gravity grows the longer the
            // enemy falls.
            fallVelocity = enemySettings.fallIncrease += deltaTime * enemySettings.fallRate; // Increase fall increase
        }

        float gravityForce = enemyTypeData.hover ? 0f : enemySettings.gravityForce * fallVelocity * deltaTime; // Calculate the gravity force

        // The y velocity only decreases while airborne. Upside-down enemies get the opposite sign,
        // so they fall upward.
        enemySettings.moveDirection.y -= IsGrounded ? 0f : enemyTypeData.upsideDown ? -gravityForce : gravityForce; // Set the vertical movement direction

        // Grounded is decided by the Below flag from this Move, or by Above for an upside-down
        // enemy, whose ground is the ceiling.
        IsGrounded = (CC.Move(MoveDirection * deltaTime) & (enemyTypeData.upsideDown ? CollisionFlags.Above : CollisionFlags.Below)) != 0; // Move the enemy and check if it is grounded
    }

    private void OnDamage()
    {
        if (!IsDamaged)
            return; // Exit the method if the enemy is not damaged

        // At three times frame time the flash fades from 1 to 0 in about a third of a second.
        damageTimer -= deltaTime * 3f; // Decrement the damage timer

        damageTimer = Mathf.Clamp01(damageTimer); // Clamp the damage timer within the range of 0 to 1

        FlashEnemy(damageTimer, Color.red); // Call the FlashEnemy method with the damage timer and red color

        if (damageTimer == 0f) // If the damage timer has reached zero
        {
            damageTimer = 1f; // Reset the damage timer
            IsDamaged = false; // Set the IsDamaged flag to false
        }
    }

    private void OnEat()
    {
        if (!IsEating)
            return; // Exit the method if the enemy is not eating

        eatTimer -= deltaTime * 3f; // Decrement the eat timer

        eatTimer = Mathf.Clamp01(eatTimer); // Clamp the eat timer within the range of 0 to 1

        FlashEnemy(eatTimer, Color.green); // Call the FlashEnemy method with the eat timer and green color

        if (eatTimer == 0f) // If the eat timer has reached zero
        {
            eatTimer = 1f; // Reset the eat timer
            IsEating = false; // Set the IsEating flag to false
        }
    }

    private void OnBump()
    {
        if (!IsBumped)
            return; // Exit the method if the enemy is not bumped

        bumpTimer -= deltaTime * 3f; // Decrement the bump timer

        bumpTimer = Mathf.Clamp01(bumpTimer); // Clamp the bump timer within the range of 0 to 1

        FlashEnemy(bumpTimer, Color.white); // Call the FlashEnemy method with the bump timer and white color

        if (bumpTimer == 0f) // If the bump timer has reached zero
        {
            bumpTimer = 1f; // Reset the bump timer
            IsBumped = false; // Set the IsBumped flag to false
        }
    }

    private void ShootProjectile()
    {
        if (!IsShooting)
            return; // Exit the method if the enemy is not shooting

        // Shooting is triggered by an animation event through Shoot. The flag is left set when the
        // pool is empty, so the shot is retried on the next frame.
        var projectile = _poolManager.GetPooledBulletByType(enemyTypeData.bulletType); // Get a projectile from the object pool

        if (!projectile)
            return; // Exit the method if no projectile is available in the pool

        var rb = projectile.GetComponent<Rigidbody>(); // Get the rigidbody component of the projectile
        rb.velocity = Vector3.zero; // Reset the rigidbody velocity

        // The emitter is re-aimed at the player for every shot, and the projectile copies that
        // aim.
        bulletEmitter.transform.LookAt(playerPosition); // Make the bullet emitter look at the player's position

        projectile.transform.SetPositionAndRotation(bulletEmitter.position, bulletEmitter.rotation); // Set the position and rotation of the projectile
        projectile.SetActive(true); // Activate the projectile

        if (projectile.TryGetComponent(out Bullet bullet)) // Check if the projectile has a Bullet component
        {
            bullet.SetupBullet(enemyTypeData.bulletLifeTime); // Setup the bullet with the original lifetime
            bullet.BulletForce = enemyTypeData.bulletForce; // Set the bullet force
            bullet.SetBulletForce(bulletEmitter.transform.forward); // Set the bullet force in the forward direction
        }

        IsShooting = false; // Set the IsShooting flag to false
    }

    private void BombProjectile()
    {
        if (!IsBombing)
            return; // Exit the method if the enemy is not bombing

        var bombProjectile = _poolManager.GetPooledBulletByType(enemyTypeData.bulletType); // Get a bomb projectile from the object pool

        if (!bombProjectile)
            return; // Exit the method if no bomb projectile is available in the pool

        var rb = bombProjectile.GetComponent<Rigidbody>(); // Get the rigidbody component of the bomb projectile
        rb.velocity = Vector3.zero; // Reset the rigidbody velocity
        rb.useGravity = true; // Enable gravity for the bomb projectile

        // bombEmitters needs at least two entries when upsideDown is set, because index 1 is used
        // in that case.
        int emitter = enemyTypeData.upsideDown ? 1 : 0; // Determine the emitter index based on the upside-down state
        bombProjectile.transform.position = bombEmitters[emitter].position; // Set the position of the bomb projectile

        var enemyRot = bulletEmitter.rotation; // Get the rotation of the bullet emitter
        var euler = enemyRot.eulerAngles; // Convert the rotation to Euler angles
        // For upside-down enemies the yaw is mirrored to match their flipped orientation.
        var rot = new Vector3(euler.x, enemyTypeData.upsideDown ? -euler.y : euler.y, euler.z); // Calculate the target rotation based on the Euler angles and upside-down state
        bombProjectile.transform.rotation = Quaternion.Euler(rot); // Set the rotation of the bomb projectile

        bombProjectile.SetActive(true); // Activate the bomb projectile

        IsBombing = false; // Set the IsBombing flag to false
    }

    private bool ObstructionFound()
    {
        var length = enemyTypeData.obstructionLOS; // Get the length of the line of sight

        var ray = new Ray(RayPosition, transform.forward * length); // Create a ray for obstruction detection
        Debug.DrawRay(RayPosition, transform.forward * length, Color.red); // Draw a debug ray for visualization

        // Layer 12 is the box layer used by BoxFound. Box eaters ignore it so a box doesn't count
        // as an obstruction, and -1 means all layers.
        int mask = EatBoxes ? ~(1 << 12) : -1; // Create a layer mask that ignores the box layer if the enemy can eat boxes

        return Physics.Raycast(ray, out hit, length, mask) && hit.collider; // Check if an obstruction is found using the ray
    }

    private bool BoxFound()
    {
        // Check if enemy can eat
        if (enemyTypeData.primaryState != PrimaryState.Eat && enemyTypeData.primaryState != PrimaryState.EatChase)
            return false;

        // Check if the stored box object is no longer active
        if (boxObject && !boxObject.gameObject.activeInHierarchy)
        {
            boxObject = null; // Reset the stored box object
            return false;
        }

        float distance = 100;

        var ray = new Ray(RayPosition, transform.forward * distance); // Create a ray for box detection
        Debug.DrawRay(RayPosition, transform.forward * distance, Color.yellow); // Draw a debug ray for visualization

        // Check if a box object was found
        if (Physics.Raycast(ray, out hit, distance, 1 << 12) && boxObject == null)
        {
            // Try to get the Box component from the collider
            if (hit.collider.gameObject.TryGetComponent(out Box box))
            {
                // Ignore spawn boxes
                if (box.BoxType == BoxType.SpawnGreen || box.BoxType == BoxType.SpawnRed || box.BoxType == BoxType.SpawnBlack || box.BoxType == BoxType.SpawnBlue || box.BoxType == BoxType.SpawnGold)
                    return false;

                boxObject = box; // Store the Box component
                return true; // Box found is true
            }
        }

        return boxObject != null; // Box found is true if there is a stored box object
    }

    private bool PlayerFound()
    {
        if (enemyTypeData.primaryState != PrimaryState.Hunt)
            return false; // Exit the method if the primary state is not Hunt

        if (isPlayerFound)
            return true; // Exit the method if the player is already found

        var distance = 50f; // The distance the enemy will ray cast

        var ray = new Ray(RayPosition, transform.forward * distance); // Create a ray for detecting the player
        Debug.DrawRay(RayPosition, transform.forward * distance, Color.cyan); // Draw the ray for debugging purposes

        // Check if the ray hits a player object
        if (Physics.Raycast(ray, out hit, distance, 1 << 9) && boxObject == null && hit.collider.CompareTag("Player"))
        {
            isPlayerFound = true; // Set the playerFound flag to true
        }

        return isPlayerFound; // Return the playerFound flag
    }

    private bool CheckPlayerRange()
    {
        // With no player movement component the distance is set past the range, so the check
        // fails.
        var distance = _playerMovement ? Vector3.Distance(transform.position, playerPosition) : enemySettings.chaseRange + 1f; // Calculate the distance to the player if the player exists

        return distance < enemySettings.chaseRange; // Return true if the distance is less than the chase range
    }

    private void Wait()
    {
        // The wait duration is a whole number of seconds taken from the min and max wait range.
        var duration = RandomIntRange(enemyTypeData.minWait, enemyTypeData.maxWait); // Generate a random wait duration

        waitTimer = duration; // Set the wait timer to the generated duration

        enemySettings.moveDirection.x = 0f; // Set the X direction to zero
        enemySettings.moveDirection.z = 0f; // Set the Z direction to zero

        IsWaiting = true; // Set the IsWaiting flag to true
    }

    public void Damage(float amt)
    {
        if (IsDead)
            return; // Exit the method if the enemy is already dead

        // Check if enemy is a hunter and doesn't know the player's position
        if (enemyTypeData.primaryState == PrimaryState.Hunt && !isPlayerFound)
            isPlayerFound = true; // However, if enemy was shot, enemy will know player's position

        animator.SetTrigger("Damage"); // Play the 'Damage' animation

        Health -= amt; // Subtract the damage amount from the health
        // Clamping keeps health within 0 and the type's maximum, so overkill lands exactly on zero
        // and negative damage cannot overheal.
        Health = Mathf.Clamp(Health, 0f, enemyTypeData.health); // Clamp the health value within the range of 0 and the maximum health

        if (Health == 0f) // If the health has reached 0
        {
            _playerStats.AddPlayerScore(enemyTypeData.score); // Add score to the player's stats

            // Check if combo king up is active
            if (_upgradeManager.ComboKingActive)
                _playerStats.AddComboTime(enemyTypeData.comboTime); // Add combo time to the player's stats

            // The enemy returns to the pool later, through the Death animation event.
            IsDead = true; // Set the IsDead flag to true
            animator.SetBool("Death", true); // Set the 'Death' animator parameter to true

            DropItem(); // Drop an item
        }

        _audioManager.PlaySoundFX(SFXType.EnemyHit, "SOUND", default, 128, 1f, 1f); // Play the 'EnemyHit' sound using the PlaySoundFX method

        IsDamaged = true; // Set the IsDamaged flag to true

        forceBackDirection = transform.position - playerPosition; // Calculate the backward force direction
        // An upward component is reversed and doubled, so the knockback pushes down rather than
        // launching the enemy.
        forceBackDirection.y = forceBackDirection.y > 0f ? forceBackDirection.y * -2f : forceBackDirection.y; // Adjust the Y component of the backward force direction

        Receiver.AddImpact(forceBackDirection, enemyTypeData.impactForce, 0f); // Add impact force in the backward direction
    }

    /// <summary>
    /// Blends every material from its stored original color toward the given color. A t of 1 gives
    /// the full flash color and 0 gives the original.
    /// </summary>
    private void FlashEnemy(float t, Color color)
    {
        for (int i = 0; i < enemyRends.Length; i++)
        {
            for (int j = 0; j < enemyRends[i].materials.Length; j++)
            {
                var baseColor = Color.clear;

                // Check the index and retrieve the corresponding original color
                switch (i)
                {
                    case 0:
                        // This assumes the material counts haven't changed since the colors were
                        // captured, or the index goes out of range.
                        baseColor = originalBodyColors[j];
                        break;
                    case 1:
                        baseColor = originalEyeColors[j];
                        break;
                    case 2:
                        baseColor = originalFaceColors[j];
                        break;
                }

                var lerpColor = Color.Lerp(baseColor, color, t); // Lerp between the original color and the target color using t

                // This writes _BaseColor, which SetOriginalEnemyColors restores.
                enemyRends[i].materials[j].SetColor("_BaseColor", lerpColor); // Set the new color for the enemy material
            }
        }
    }

    private void GetOriginalEnemyColors()
    {
        // Loop through the enemy renderers
        for (int i = 0; i < enemyRends.Length; i++)
        {
            // Loop through the materials of each renderer
            foreach (var mat in enemyRends[i].materials)
            {
                // Check the index and add the original color to the corresponding list
                switch (i)
                {
                    case 0:
                        originalBodyColors.Add(mat.color);
                        break;
                    case 1:
                        originalEyeColors.Add(mat.color);
                        break;
                    case 2:
                        originalFaceColors.Add(mat.color);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Missing lists are refilled first, so Reset still works if it runs before Start. A renderer
    /// with no materials leaves its list empty, and this then re-appends every frame it runs.
    /// </summary>
    private void SetOriginalEnemyColors()
    {
        // Check if the original body, eye, or face colors lists are empty
        if (originalBodyColors.Count < 1 || originalEyeColors.Count < 1 || originalFaceColors.Count < 1)
            GetOriginalEnemyColors(); // Call the method to populate the original color lists

        // Loop through the enemy renderers
        for (int i = 0; i < enemyRends.Length; i++)
        {
            // Loop through the materials of each renderer
            for (int j = 0; j < enemyRends[i].materials.Length; j++)
            {
                var originalColor = Color.clear;

                // Check the index and retrieve the corresponding original color
                switch (i)
                {
                    case 0:
                        originalColor = originalBodyColors[j];
                        break;
                    case 1:
                        originalColor = originalEyeColors[j];
                        break;
                    case 2:
                        originalColor = originalFaceColors[j];
                        break;
                }

                enemyRends[i].materials[j].SetColor("_BaseColor", originalColor); // Set the original color back to the material
            }
        }
    }

    private void DropItem()
    {
        if (assignedItem != ItemType.None)
        {
            GenerateItem(); // Drop the item assigned through AssignNewItem
            return;
        }

        if (enemyTypeData.dropRandomPowerItem == false) // Check if not dropping the random power item
        {
            if (enemyTypeData.dropItemType == ItemType.None)
                return; // Exit the method if the item type is none

            assignedItem = enemyTypeData.dropItemType; // Assign the specified item type
            GenerateItem(); // Generate the item
        }
        else
        {
            // Picks one of five power items with equal chance.
            var item = RandomIntRange(0, 5); // Generate a random value

            switch (item) // Assign a random item type based on the value
            {
                case 0:
                    assignedItem = ItemType.SuperCash;
                    break;
                case 1:
                    assignedItem = ItemType.Frenzy;
                    break;
                case 2:
                    assignedItem = ItemType.Multiplier;
                    break;
                case 3:
                    assignedItem = ItemType.Nuke;
                    break;
                case 4:
                    assignedItem = ItemType.Time;
                    break;
            }

            if (assignedItem == ItemType.None)
                return; // Exit the method if no item is assigned

            GenerateItem(); // Generate the item
        }
    }

    public void AssignNewItem(ItemType type)
    {
        assignedItem = type;
    }

    private GameObject AssignItem(ItemType type)
    {
        var item = _poolManager.GetPooledItemByType(type); // Get the pooled item of the specified type

        return item; // Return the item
    }

    protected virtual void GenerateItem()
    {
        if (assignedItem == ItemType.None) return; // Exit the method if the assigned item is none

        var item = AssignItem(assignedItem); // Assign the item to a game object

        if (item == null) return; // Exit the method if the item is null

        // Key items have their expiry timer turned off.
        if (assignedItem == ItemType.Key) // Check if the assigned item is a key
        {
            ItemOverride(item.transform).disableTimer = true; // Disable the timer for the key item
        }
        else if (assignedItem == ItemType.SuperCash)
        {
            ItemOverride(item.transform).SetCashAmountItem(); // Set the amount for the super cash item
        }

        // The item spawns one unit above the enemy.
        var position = new Vector3(transform.position.x, transform.position.y + 1f, transform.position.z); // Set the position of the item

        item.transform.position = position; // Assign the position to the item
        item.SetActive(true); // Make the item visible

        assignedItem = ItemType.None; // Indicate that no item is assigned
    }

    /// <summary>
    /// Depth-first search for an Item component. It descends only into the first child that has
    /// children, so later siblings after that child are never searched.
    /// </summary>
    private Item ItemOverride(Transform parent)
    {
        // Iterate through each child transform of the parent
        foreach (Transform child in parent)
        {
            // Check if the child has the Item component
            if (child.TryGetComponent(out Item item))
                return item; // Return the Item component if found

            // If the child has its own children, recursively call the ItemOverride method on the child
            if (child.childCount > 0)
                return ItemOverride(child);
        }

        return null; // Return null if no Item component is found
    }

    public void ChangeDirection(bool targetBox = false)
    {
        currentTravelDistance = TravelDistance; // Roll the distance to travel on the new heading

        // Check if the targetBox is set to true and the boxObject is not null
        if (targetBox && boxObject)
        {
            // Set the destination of the movement towards the targetBox's position
            SetDestination(TargetDirection(boxObject.transform.position));
            return;
        }

        // Set the destination of the movement to a random direction
        SetDestination(PickADirection());
    }

    /// <summary>
    /// Called from the death animation event. It removes the enemy from its spawner before
    /// returning it to the pool.
    /// </summary>
    public void Death()
    {
        if (_spawner != null)
            _spawner.RemoveEnemy(this); // Remove the enemy from the spawners list

        OnReturnToPoolHandler();
    }

    public void Shoot()
    {
        // A ShootChase enemy fires only while the player is in range, and bombers never use the
        // shoot path.
        if (enemyTypeData.primaryState == PrimaryState.ShootChase && !IsPlayerInRange)
            return; // Exit if the player is not in range for aggressive shooter

        if (enemyTypeData.secondaryState == SecondaryState.Bomb)
            return; // Exit if the enemy is a bomb shooter

        IsShooting = true; // Set the shooting flag to true
    }

    public void Bomb()
    {
        // Bombs are allowed only for hovering enemies.
        if (!enemyTypeData.hover)
        {
            Debug.LogWarning("Enemy object is not hovering, enable hovering in [enemyDataType] to drop bombs.");
            return; // Exit if the enemy is not hovering
        }

        IsBombing = true; // Set the bombing flag to true
    }

    public void SetGrowValue()
    {
        // Increase the growth index
        GrowIndex++;
    }

    public void OnAttackedHandler(float damageAmount)
    {
        Damage(damageAmount);
    }

    public float CurrentHealth()
    {
        // This reads the live health in enemySettings, not the type's maximum.
        return enemySettings.health;
    }

    public void OnReturnToPoolHandler()
    {
        OnReturnedToPool?.Invoke();
        _poolManager.ReparentEnemyIntoPool(gameObject, enemyTypeData.enemyType, false);
    }

    public float MaxHealth()
    {
        return enemyTypeData.health;
    }

    public CharacterController CC
    {
        get
        {
            if (characterController == null)
                characterController = GetComponent<CharacterController>(); // Retrieves the CharacterController component attached to the object

            return characterController; // Returns the CharacterController instance
        }
    }

    private Vector3 MoveDirection
    {
        get { return enemySettings.moveDirection; }
        set { enemySettings.moveDirection = value; }
    }

    private float Health
    {
        get { return enemySettings.health; }
        set { enemySettings.health = value; }
    }

    private bool IsJumping
    {
        get { return enemySettings.isJumping; }
        set { enemySettings.isJumping = value; }
    }

    private bool IsGrounded
    {
        get { return enemySettings.isGrounded; }
        set { enemySettings.isGrounded = value; }
    }

    private bool IsWaiting
    {
        get { return enemySettings.isWaiting; }
        set { enemySettings.isWaiting = value; }
    }

    private bool IsBombing
    {
        get { return enemySettings.isBombing; }
        set { enemySettings.isBombing = value; }
    }

    private bool IsShooting
    {
        get { return enemySettings.isShooting; }
        set { enemySettings.isShooting = value; }
    }

    private bool IsDamaged
    {
        get { return enemySettings.isDamaged; }
        set { enemySettings.isDamaged = value; }
    }

    private bool IsEating
    {
        get { return enemySettings.isEating; }
        set { enemySettings.isEating = value; }
    }

    public bool IsBumped
    {
        get { return enemySettings.isBumped; }
        set { enemySettings.isBumped = value; }
    }

    public bool IsDead
    {
        get { return enemySettings.isDead; }
        set { enemySettings.isDead = value; }
    }

    private int GrowIndex
    {
        get { return enemySettings.growIndex; }
        set { enemySettings.growIndex = value; }
    }

    public bool EatBoxes
    {
        get { return enemyTypeData.primaryState == PrimaryState.Eat || enemyTypeData.primaryState == PrimaryState.EatChase; }
    }

    public bool IsGrowing
    {
        get { return enemyTypeData.growEnemy; }
    }

    private float TravelDistance
    {
        get
        {
            float travelDistance = RandomFloatRange(enemyTypeData.minTravel, enemyTypeData.maxTravel); // Generate a random travel distance

            return enemyTypeData.randomizeDistance ? travelDistance : enemyTypeData.travelDistance; // Return the random travel distance if randomizeDistance is true, otherwise return the enemyTypeData travel distance
        }
    }

    private List<Vector2> RayDirectionVectors
    {
        get
        {
            // Check if the number of rayVectors is less than 1
            if (rayVectors.Count < 1)
            {
                // Add the rayVectors
                rayVectors.Add(Vector2.up);
                rayVectors.Add(Vector2.down);
                rayVectors.Add(Vector2.left);
                rayVectors.Add(Vector2.right);
            }

            return rayVectors; // Return the rayVectors
        }
    }

    public ImpactReceiver Receiver
    {
        get
        {
            if (impactReceiver == null)
                impactReceiver = GetComponent<ImpactReceiver>(); // Retrieves the ImpactReceiver component attached to the object

            return impactReceiver; // Returns the ImpactReceiver instance
        }
    }

    private Vector3 RayPosition
    {
        // Rays start a quarter unit above the bottom of the controller's bounds.
        get { return new Vector3(CC.bounds.center.x, CC.bounds.min.y + 0.25f, CC.bounds.center.z); }
    }

    private float DistanceFromPrevPosition
    {
        get { return Vector3.Distance(transform.position, previousPosition); }
    }

    private bool IsPlayerInRange
    {
        get { return CheckPlayerRange(); }
    }

    private float MoveSpeed
    {
        get { return enemyTypeData.speed; }
    }

    /// <summary>
    /// Serialized per-instance state. Several flags are mirrored through private properties on
    /// Enemy.
    /// </summary>
    [Serializable]
    public struct EnemySettings
    {
        [Header("Settings")]
        public float health; // The health of the enemy
        public float chaseRange; // The chase range of the enemy
        public float gravityForce; // The gravityForce of the enemy
        public float jumpForce; // The jumpForce of the enemy
        public float fallRate; // The rate at which the enemy falls
        public float fallIncrease; // The accumulated fall increase
        public int growIndex; // The growth index
        [Space] public Vector3 moveDirection; // The direction the enemy will move
        [Space]
        [Header("State")]
        public bool isDead; // True if the enemy is dead
        public bool isGrounded; // True if the enemy is grounded
        public bool isMoving; // True if the enemy is moving
        public bool isJumping; // True if the enemy is jumping
        public bool isChasing; // True if the enemy is chasing the player
        public bool isEating; // True if the enemy is eating
        public bool isBumped; // True if the enemy is bumping
        public bool isWaiting; // True if the enemy is waiting
        public bool isBombing; // True if the enemy is bombing
        public bool isFalling; // True if the enemy is falling
        public bool isShooting; // True if the enemy is shooting
        public bool isDamaged; // True if the enemy is damaged
    }
}
