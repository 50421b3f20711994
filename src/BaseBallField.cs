/*
 * Spins a ring of balls around the player while the melee weapon is equipped and the Baseballs
 * upgrade is active. Each frame, Update shows or hides the orbit object to match the weapon and
 * re-places the balls when the computed radius changes. It also turns on one more ball when the
 * upgrade level differs from the last level seen. The balls are laid out evenly on a circle by
 * index, and the whole orbit object then rotates at a speed scaled by the melee weapon's action
 * speed.
 */
using UnityEngine;

public class BaseBallField : GameAssets
{
    private static BaseBallField instance;

    [Space]
    [Range(-2, 2)]
    [SerializeField]
    private float heightFromPlayer = 0.4f;

    [SerializeField]
    private float distanceFromPlayer = 7.5f;
    [SerializeField]
    private float rotationSpeed = 220;

    [SerializeField]
    private Transform orbitObj = null;

    [Space]
    [SerializeField]
    public GameObject[] balls;

    private int currentLevel = 0;

    private bool currentlyActive;
    private float currentRadius;

    internal static BaseBallField Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<BaseBallField>();
            }
            return instance;
        }
    }

    private void Update()
    {
        // The remembered state means SetActive runs only on the frame the equipped state actually
        // changes.
        if (currentlyActive != MeleeWeaponActive)
        {
            orbitObj.gameObject.SetActive(MeleeWeaponActive);
            currentlyActive = MeleeWeaponActive;
        }

        // The radius depends on player speed and upgrade level, so the balls are re-placed only
        // when that product changes.
        if (currentRadius != playerRadius)
        {
            PositionBalls();
            currentRadius = playerRadius;
        }

        if (_upgradeManager.BaseballsActive == true && orbitObj.gameObject.activeInHierarchy == true)
        {
            CheckBaseballsUpgradeLevel();

            // With no visible balls the field neither follows the player nor spins.
            if (BallsActive < 1)
            {
                return;
            }

            transform.position = new Vector3(playerPosition.x, playerPosition.y + heightFromPlayer, playerPosition.z);

            // Degrees per frame: with rotationSpeed 220 and totalActionSpeed 1.5, the ring turns
            // 330 degrees per second.
            orbitObj.transform.Rotate(0, deltaTime * (rotationSpeed * _meleeWeapon.totalActionSpeed), 0);
        }
    }

    private void CheckBaseballsUpgradeLevel()
    {
        if (currentLevel == _upgradeManager.BaseballsLevel)
        {
            return;
        }

        // Only one ball is added per detected change, so a jump from level 0 to level 3 still
        // turns on a single ball.
        AddNewBall();

        currentLevel = _upgradeManager.BaseballsLevel;
    }

    public void AddNewBall()
    {
        // Every ball is already on, so there is nothing to add or re-place.
        if (BallsActive == balls.Length)
        {
            return;
        }
        //set the next ball to active
        for (int i = 0; i < balls.Length; i++)
        {
            if (!balls[i].gameObject.activeInHierarchy)
            {
                balls[i].gameObject.SetActive(true);
                break;
            }
        }

        PositionBalls();
    }
    private void PositionBalls()
    {
        if (balls.Length == 0)
        {
            Debug.Log("Balls not assigned in Inspector");
            return;
        }

        // Place balls around a circle
        for (int i = 0; i < BallsActive; i++)
        {
            // The loop covers only the first BallsActive indices, so it relies on the active balls
            // being the leading entries, which AddNewBall keeps by enabling the first inactive
            // one.
            if (balls[i].activeInHierarchy == true)
            {
                //are spaced according to their index.
                float angle = i * angleStep;
                // Every ball sits on the same ring, playerRadius from the player.
                float x = transform.position.x + (playerRadius * Mathf.Cos(angle * Mathf.Deg2Rad)); // X position
                float y = transform.position.y;   // Y position (same for all balls)
                float z = transform.position.z + (playerRadius * Mathf.Sin(angle * Mathf.Deg2Rad)); // Z position
                // With three balls and a radius of 2, ball 1 sits at 120 degrees: x is centre plus
                // 2 * cos 120 = -1, and z is centre plus about 1.73.
                balls[i].transform.position = new Vector3(x, y, z);
            }
        }
    }

    private int ActiveBalls()
    {
        int total = 0;

        for (int i = 0; i < balls.Length; i++)
        {
            if (balls[i].gameObject.activeInHierarchy)
            {
                total++;
            }
        }
        return total;
    }

    /// <summary>
    /// Hides every ball and sets the remembered level to 0, so the next level check adds a ball
    /// again if the upgrade level is above 0.
    /// </summary>
    public void Reset()
    {
        for (int i = 0; i < balls.Length; i++)
        {
            balls[i].gameObject.SetActive(false);
        }

        currentLevel = 0;
    }

    private int BallsActive => ActiveBalls();
    /// <summary>
    /// With 3 balls the step is 120 degrees, with 7 it is about 51.4.
    /// </summary>
    private float angleStep => 360f / BallsActive;
    private bool MeleeWeaponActive => _meleeWeapon.IsEquipped;
    /// <summary>
    /// With distanceFromPlayer 7.5, clampedTotalSpeed 0.2 and level 2, the radius is 7.5 * 0.4 = 3.
    /// A speed or level of 0 puts every ball on the centre.
    /// </summary>
    private float playerRadius => distanceFromPlayer * (_playerMovement.clampedTotalSpeed * _upgradeManager.BaseballsLevel);
}
