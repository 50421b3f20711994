using System;
using UnityEngine;
using Rewired;

/// <summary>
/// Base class of the weapon used by the player
/// </summary>
public class WeaponBase : GameAssets {
    [Serializable]
    public struct Weapon {
        [Header("Animation--------------------------------------------------------")]
        [Space]
        public Animator animator; // animator of the weapon
        public float actionSpeed; // how fast the animation is for a shoot
        public string animationName; // name of the animation
        [Space]
        [Header("Assignment-------------------------------------------------------")]
        public GameObject weaponObj; // weapon's game object
    }

    [SerializeField] private float bobAmount = 0.05f;// amount to translate meewep attack frame
    [SerializeField] private float bobSpeed = 5f; // How slow / fast the weapon bob
    /// <summary>
    /// Bob cycles poses 0,1,2,1,0 and back; this tracks direction.
    /// </summary>
    private bool bobReverse = false; // truw when the meewep are bobbing like crazy
    private int bobIndex; // Which of the 3 bobbing poses to default too

    private AudioSource audioSrc; // the meep audio source.

    [Header("WeaponBase")]
    public Weapon weapon; // variable storing our weapons stats and information
    [SerializeField] private Transform bobTransform; // the transform that has the weapon bob nested in.

    public bool IsEquipped {
        get { return weapon.weaponObj != null && weapon.weaponObj.activeInHierarchy; }
    }

    // Update is called once per frame
    protected virtual void Update() {
        if (!_gameManager.IsGameReady || !weapon.weaponObj || !weapon.weaponObj.activeInHierarchy) {
            return;
        }

        Bob();
        Action();

    }
    public virtual void Reset() {
        bobIndex = 0;
    }

    protected AudioSource AudioSrc {
        get {
            if (audioSrc == null) {
                audioSrc = GetComponent<AudioSource>();
            }

            return audioSrc;
        }
    }

    public void IncreaseActionSpeed() {
        // Adds maxActionSpeedBase / 10 times the level on each call, so repeated calls compound.
        weapon.actionSpeed += _gameManager.gameSettings.maxActionSpeedBase / 10f * _upgradeManager.ActionSpeedLevel;
    }

    public void IncreaseMaxDamage() {
        // Divides by the level, so each upgrade adds less; level 0 divides by zero.
        _upgradeManager.maxDamage += _gameManager.gameSettings.maxDamageBase / _upgradeManager.MaxDamageLevel;
    }

    /// <summary>
    /// Causes the wepep to bob
    /// </summary>
    private void Bob() {
        if (!_playerMovement.IsMoving) {
            return;
        }

        Vector3 targetPos = Vector3.zero;

        switch (bobIndex) {
            case 0:
                targetPos = new Vector3(-bobAmount, 0, 0);
                break;
            case 1:
                targetPos = new Vector3(0, bobAmount / 2, 0);
                break;
            case 2:
                targetPos = new Vector3(0, 0, bobAmount);
                break;
        }

        bobTransform.localPosition = Vector3.MoveTowards(bobTransform.localPosition, targetPos, deltaTime * bobSpeed);

        // Exact equality holds because MoveTowards lands on the target.
        if (bobTransform.localPosition == targetPos) {
            if (bobReverse) {
                bobIndex--;
            }
            else {
                bobIndex++;
            }

            if (bobIndex > 2) {
                bobReverse = true;
                bobIndex = 1;
            }
            else if (bobIndex < 0) {
                bobReverse = false;
                bobIndex = 1;
            }
        }
    }

    /// <summary>
    /// Universal action for all derived classes
    /// </summary>
    protected virtual void Action() {
    }

    /// <summary>
    /// Utilizes player weapon
    /// </summary>
    public virtual void UseWeapon() {
    }

    /// <summary>
    /// Determines if weapon animation is playing
    /// </summary>
    /// <returns>bool</returns>
    protected bool IsAnimationPlaying() {
        Animator animator = weapon.animator;
        if (!animator.gameObject.activeInHierarchy) {
            return false;
        }
        return animator.GetCurrentAnimatorStateInfo(0).IsName(weapon.animationName);
    }
    #region Utils


    protected bool FrenzyActive {
        get { return _upgradeManager.FrenzyActive; }
    }
    /// <summary>
    /// The weapon can act only while the named animation is current.
    /// </summary>
    protected bool WeaponAvailable { get { return IsAnimationPlaying(); } }

    #endregion
}
