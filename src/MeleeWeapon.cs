/*
 * Drives the player's bat. Action reads input, and UseWeapon sets the swing speed and fires the
 * swing trigger. A double-strike counter makes every few swings the "Action2" swing, and frenzy
 * also launches a forward-moving wave bullet. Hits arrive through MeleeCollision, which calls
 * OnCollisionEnter; that method may roll instagib, then deals damage and knocks back enemies.
 * InstagibDamage stays set across hits until Reset or MeleeCollider.ShutOffInstagib clears it.
 */
using UnityEngine;

public class MeleeWeapon : WeaponBase {
    private static MeleeWeapon instance;

    [SerializeField] private Transform waveEmitter;
    [SerializeField] private ParticleSystem _doubleStrikeParticles;

    [HideInInspector]
    public bool InstagibDamage;

    #region Properties

    private int InstagibRange {
        // Read as a percent chance against a roll from 0 to 100. For example, level 2 with a
        // modifier of 10 gives 20.
        get { return InstaGibLevel * _gameManager.gameSettings.instagibRangeModifier; }
    }
    private int InstaGibLevel {
        get { return _upgradeManager.InstaGibLevel; }
    }
    private int DoubleStrikeLevel {
        get { return _upgradeManager.DoubleStrikeLevel; }
    }
    private bool InstaGibActive {
        get { return _upgradeManager.InstaGibActive; }
    }
    private bool DoubleStrikeActive {
        get { return _upgradeManager.DoubleStrikeActive; }
    }
    /// <summary>
    /// Normal swings left before the next "Action2". It starts at 4 whatever the level; later
    /// refills use doubleStrikeCounter.
    /// </summary>
    private int doubleStrikeCount = 4;
    private int doubleStrikeCounter {
        // For example, DoubleStrikeLevel 2 refills the count to 3.
        get { return (5 - DoubleStrikeLevel); }
    }
    private float frenzySpeed {
        get { return _gameManager.gameSettings.frenzyAnimationSpeed; }
    }
    private float combospeed {
        // The base swing speed, scaled by the upgrade manager's comboMultiplier.
        get { return weapon.actionSpeed * _upgradeManager.comboMultiplier; }
    }
    private bool mobileShoot;

    #endregion


    #region Instance

    internal static MeleeWeapon Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType<MeleeWeapon>();
            }

            return instance;
        }
    }
    #endregion


    #region Functions
    private void Awake() {
        _doubleStrikeParticles.Stop();
    }
    public override void Reset() {
        base.Reset();
        InstagibDamage = false;
        _doubleStrikeParticles.Stop();
    }
    #endregion

    #region Collision Detection from the bat
    public void OnCollisionEnter(Collision collision) {
        if (collision.gameObject.TryGetComponent(out IAttackable target)) {

            // The roll happens only while instagib is not already set, so once a roll succeeds,
            // every later hit does 9999 until the flag is cleared.
            if (!InstagibDamage && InstaGibActive && RandomIntRange(0, 100) < InstagibRange) {
                InstagibDamage = true;
                _audioManager.PlaySoundFX(SFXType.InstagibHit, "SOUND", false, 128);
            }



            float damage = InstagibDamage ? 9999f : MeleeDmg;
            target.OnAttackedHandler(damage);

            // adds knockback
            if (collision.gameObject.TryGetComponent(out Enemy enemy)) {
                // The vector points from the enemy to the bat, so negating it pushes the enemy
                // away from the bat.
                Vector3 bonusDirection = transform.position - collision.transform.position;
                enemy.Receiver.AddImpact(-bonusDirection, (enemy.enemyTypeData.impactForce), 0);
            }
        }
    }
    #endregion

    #region Utils
    public float MeleeDmg {
        // Melee damage is 2 plus the damage shared with the gun through maxDamage.
        get { return 2 + _upgradeManager.maxDamage; }
    }

    private bool Mobile {
        get { return _gameManager.IsMobileMode; }
    }
    #endregion

    #region Functions

    protected override void Action() {
        if (inputPlayer == null) {
            return;
        }

        if ((inputPlayer.GetButton("Action") && !Mobile) || (_upgradeManager.powers[0].active || (Mobile && mobileShoot))) {
            UseWeapon();
        }
    }
    public override void UseWeapon() {
        if (!_gameManager.IsGameReady || _storeManager.PlayerInStore || !WeaponAvailable) {
            return;
        }



        weapon.animator.SetFloat("Speed", totalActionSpeed);

        if (DoubleStrikeActive) {


            // Normal swings count down. When the count reaches 0 the particles start as a cue, and
            // the next use fires "Action2", refills the count and stops the particles.
            if (doubleStrikeCount < 1) {
                weapon.animator.SetTrigger("Action2");
                this.doubleStrikeCount = doubleStrikeCounter;
                _doubleStrikeParticles.Stop();
            }
            else {
                weapon.animator.SetTrigger("Action");
                doubleStrikeCount--;
                if (doubleStrikeCount < 1) {
                    _doubleStrikeParticles.Play();
                }
            }

            if (FrenzyActive) {
                ActivateBatWave();
            }


        }
        else {
            if (FrenzyActive) {
                ActivateBatWave();
            }
            weapon.animator.SetTrigger("Action");
        }
    }

    public void OnMobileShootDown() {
        mobileShoot = true;
    }

    public void OnMobileShootUp() {
        mobileShoot = false;
    }

    private void ActivateBatWave() {
        if (!FrenzyActive) {
            return;
        }

        GameObject go = _poolManager.GetPooledBulletByType(BulletType.BatWave);

        if (!go) {
            return;
        }

        go.GetComponent<Rigidbody>().velocity = Vector3.zero;
        go.transform.SetPositionAndRotation(waveEmitter.transform.position, waveEmitter.rotation);
        go.SetActive(true);

        if (go.TryGetComponent(out Bullet bullet)) {
            bullet.SetupBullet(_gameManager.gameSettings.batWaveLifeTime);
            // Setting ForwardMovement makes Bullet translate the wave each frame and skip bounce
            // and retire handling on hits, so the wave lives until its lifetime ends.
            bullet.ForwardMovement = true;
            bullet.ForwardSpeed = _gameManager.gameSettings.batWaveForwardSpeed;
        }

        _audioManager.PlaySoundFX(SFXType.BatWave, "SOUND", false, 128);
    }
    public float totalActionSpeed {
        get {
            if (!FrenzyActive) {
                return combospeed;
            }
            // During frenzy the larger of the combo speed and the frenzy speed is used.
            return frenzySpeed <= combospeed ? combospeed : frenzySpeed;
        }
    }
    #endregion
}
