/*
 * Drives the player's gun. Action reads input every frame, and UseWeapon starts the fire or burst
 * animation at a speed derived from upgrades. Bullets are only spawned when Shoot or ShootGhost
 * runs, and these are reached through PistolShot. Shoot draws player bullets from the pool, places
 * one at each chosen emitter, and launches it. It then spends one unit of ammo, which lives on the
 * upgrade manager and is shared with it, and reloads when the ammo reaches zero. GunDmg is read by
 * Bullet when its shots hit.
 */
using System.Collections.Generic;
using UnityEngine;

public class GunWeapon : WeaponBase {
    private static GunWeapon instance;

    [SerializeField] private Transform[] evenEmitters;
    [SerializeField] private Transform[] oddEmitters;
    [Space]
    [SerializeField] private float bulletForce;
    [SerializeField] private float bulletLifeTime;

    private List<Transform> emitterList = new List<Transform>();

    private bool mobileShoot;

    #region Properties


    private int Ammo {
        get { return _upgradeManager.ammo; }
        set { _upgradeManager.ammo = value; }
    }
    private int PowerShotLevel {
        get { return _upgradeManager.PowerShotLevel; }
    }
    private int SuperChargeLevel {
        get { return _upgradeManager.SuperChargeLevel; }
    }
    private bool SuperChargeActive {
        get { return _upgradeManager.SuperChargeActive; }
    }
    private bool IsAmmoEmpty {
        // Ammo counts as empty at 0 or below.
        get { return Ammo < 1; }
    }
    #endregion



    #region Instance
    internal static GunWeapon Instance {
        get {
            if (instance == null) {
                // The instance is found in the scene on first access and then cached.
                instance = FindObjectOfType<GunWeapon>();
            }

            return instance;
        }
    }
    #endregion



    #region Methods
    protected override void Action() {
        if (inputPlayer == null) {
            return;
        }

        if (IsAmmoEmpty) {
            return;
        }


        // Firing happens on the Action button when MobileActive is false, while powers[0] is
        // active, or in mobile mode while the on-screen button is held.
        if ((inputPlayer.GetButton("Action") && !MobileActive) || (_upgradeManager.powers[0].active || (_gameManager.IsMobileMode && mobileShoot))) {
            UseWeapon();
        }
    }
    public override void Reset() {
        base.Reset();
    }
    public override void UseWeapon() {
        // WeaponAvailable is true only while the animator's current state is weapon.animationName.
        if (!_gameManager.IsGameReady || _storeManager.PlayerInStore || !WeaponAvailable) {
            return;
        }

        if (weapon.animator == null || Ammo < 1) {
            return;
        }
        // For example, SuperChargeLevel 1 with superChargeModifier 4 gives 0.5. With an
        // actionSpeed of 1, the speed becomes 1.5 while super charge is active.
        float superCharge = ((SuperChargeLevel + 1f) / _gameManager.gameSettings.superChargeModifier);
        float speed = SuperChargeActive ? weapon.actionSpeed + superCharge : weapon.actionSpeed;

        float maxFrenzyAnimSpeed = _gameManager.gameSettings.frenzyAnimationSpeed;

        // During frenzy the animation runs at the larger of the normal speed and
        // frenzyAnimationSpeed.
        float totalSpeed = FrenzyActive ?
            (maxFrenzyAnimSpeed <= speed ? speed : maxFrenzyAnimSpeed)
            : speed;

        weapon.animator.SetFloat("Speed", totalSpeed);

        string actionParam = "Action";

        // The burst upgrade swaps the "Action" trigger for "Burst".
        if (_upgradeManager.BurstFireActive) {
            actionParam = "Burst";
        }


        weapon.animator.SetTrigger(actionParam);
    }

    public void ShootGhost() {
        _audioManager.PlaySoundFX(SFXType.BurstFireShot, "SOUND", false, 128);
        GameObject ghostObj = _poolManager.GetPooledBulletByType(BulletType.GhostBullet);

        if (!ghostObj) {
            return;
        }

        // The pooled body's leftover velocity is cleared before reuse. The ghost bullet always
        // fires from the first odd emitter.
        ghostObj.GetComponent<Rigidbody>().velocity = Vector3.zero;
        ghostObj.transform.SetPositionAndRotation(oddEmitters[0].position, oddEmitters[0].rotation);
        ghostObj.SetActive(true);

        if (ghostObj.TryGetComponent(out Bullet ghostBullet)) {
            // SetupBullet only sets the lifetime here, because ghost bullets skip the
            // player-bullet upgrades.
            ghostBullet.SetupBullet(bulletLifeTime);
            ghostBullet.BulletForce = bulletForce;
            ghostBullet.SetBulletForce(oddEmitters[0].transform.forward);

        }
    }
    public void Shoot() {
        _audioManager.PlaySoundFX(SFXType.BlasterShot, "SOUND", false, 128);

        // Frenzy fires spreadShotProjectiles bullets, and otherwise one. The parity of that count
        // picks the emitter array. For example, 3 uses oddEmitters[0..2] and 2 uses
        // evenEmitters[0..1], so each array needs at least that many entries.
        int count = FrenzyActive ? _gameManager.gameSettings.spreadShotProjectiles : 1;

        bool isEven = count % 2 == 0;

        if (emitterList.Count > 0) {
            emitterList.Clear();
        }


        Transform[] emitterToUse = isEven ? evenEmitters : oddEmitters;

        for (int i = 0; i < count; i++) {
            emitterList.Add(emitterToUse[i]);
        }

        for (int i = 0; i < emitterList.Count; i++) {
            GameObject go = _poolManager.GetPooledBulletByType(BulletType.PlayerBullet);

            if (!go) {
                // If the pool runs out, the method returns, and no ammo is spent for that shot.
                return;
            }

            go.GetComponent<Rigidbody>().velocity = Vector3.zero;
            go.transform.SetPositionAndRotation(emitterList[i].position, emitterList[i].rotation);
            go.SetActive(true);

            if (go.TryGetComponent(out Bullet bullet)) {
                bullet.SetupBullet(bulletLifeTime);
                bullet.BulletForce = bulletForce;
                bullet.SetBulletForce(emitterList[i].transform.forward);
            }
        }
        // Decrement Number of bullets in the clip, if the player activated FRENZY they will have unlimited ammo
        if (FrenzyActive) {
            return;
        }

        // Ammo is clamped to 0 before the reload.
        Ammo--;
        if (Ammo < 1) {
            Ammo = 0;
            ReloadWeapon(weapon);
        }
    }
    private void ReloadWeapon(Weapon weapon) {
        _audioManager.PlaySoundFX(SFXType.Reload, "SOUND", false, 128);
        weapon.animator.SetTrigger("Reload");
        // The clip is refilled through the upgrade manager.
        _upgradeManager.ObtainAmmo();
    }

    public void OnMobileShootDown() {
        mobileShoot = true;
    }

    public void OnMobileShootUp() {
        mobileShoot = false;
    }

    #endregion
    #region Utils


    [HideInInspector]
    public float GunDmg {
        // For example, PowerShotLevel 2 with maxDamage 0 gives 2 × 2 + 1 = 5.
        get { return (PowerShotLevel * 2f) + 1 + _upgradeManager.maxDamage; }
    }

    #endregion
}
