/*
 * Keeps the level of each upgrade in the upgrades array, indexed by an upgrade type's integer
 * value, and applies an upgrade's immediate effect when AddUpgrade raises its level. The store
 * reads levels and caps from here to price items and to stop purchases at the cap. The armor level
 * decides how many armor plate images show, and ammo is the game's base clip plus the AmmoClip
 * level. Timed powers live in powers: SetPowerActive starts one coroutine per power, which counts
 * the timer down each frame and, on reaching zero, applies the Time or Nuke ending and switches
 * the power off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeManager : GameAssets
{
    private static UpgradeManager instance;
    #region Upgrades
    /// <summary>
    /// One entry per upgrade type, indexed by the type's integer value, matching the 0 to 17
    /// mapping in StoreManager.GetUpgradeTypebyIndex.
    /// </summary>
    [Header("Upgrades")]
    public Upgrade[] upgrades = new Upgrade[18];
    #endregion
    #region UI
    /// <summary>
    /// Plate images, enabled in index order up to the armor level.
    /// </summary>
    [Space]
    [Header("UI")]
    public Image[] armorPlates = new Image[5];
    #endregion
    #region Powerups
    /// <summary>
    /// SetPowerActive and UpdatePower index this by (int)PowerType, so entry order must match the
    /// enum; GetPowerUpActive instead finds an entry by its type field.
    /// </summary>
    [Space]
    [Header("Powerups")]
    public Power[] powers;
    #endregion

    [SerializeField] private Magnet playerMagnet;

    /// <summary>
    /// ammo is set by ObtainAmmo.
    /// </summary>
    [Space]
    public int ammo;

    [Space]
    public float maxDamage;
    [Space]
    public float comboMultiplier = 1f;

    /// <summary>
    /// Lazy singleton: the first read finds an UpgradeManager in the scene and caches it for later
    /// reads.
    /// </summary>
    internal static UpgradeManager Instance
    {
        get
        {
            if(instance == null)
            {
                instance =
                    UnityEngine.Object.FindObjectOfType<UpgradeManager>();
            }    
            return instance;
        }
    }

    /// <summary>
    /// Stopping all coroutines first ends every power countdown; the powers are then marked
    /// inactive without running their ending effects.
    /// </summary>
    public void Reset()
    {
        StopAllCoroutines();
        ClearAllUpgrades();
        DeactivateAllPowers();
    }

    /// <summary>
    /// Armor jumps straight to level 3 while other types rise by one. A level above the cap is
    /// pulled back to the cap and no effect is applied. Example: cap 2 at level 2 becomes 3, is
    /// clamped to 2 and only logs; Armor with cap 3 lands exactly on 3 and still updates the
    /// plates.
    /// </summary>
    public void AddUpgrade(UpgradeType upgradeType)
    {
        int index = (int)upgradeType;

        if (upgradeType == UpgradeType.Armor)
            _upgradeManager.upgrades[index].level = 3;
        else
            _upgradeManager.upgrades[index].level++;

        int level = _upgradeManager.upgrades[index].level;
        int maxLevel = _upgradeManager.upgrades[index].levelCap;

        if (level > maxLevel)
        {
            _upgradeManager.upgrades[index].level = maxLevel;
            Debug.Log(" Upgrade " + upgrades[index].name + " Fully Upgraded!");
            return;
        }
        ApplyUpgradeAttributes(upgradeType);
    }
    /// <summary>
    /// Only the six types from Armor to Magnet have immediate effects; the other types are read
    /// through the Active and Level properties.
    /// </summary>
    void ApplyUpgradeAttributes(UpgradeType type)
    {
        switch (type)
        {
            case UpgradeType.Armor:
                UpdateArmorUI();
                break;
            case UpgradeType.MoveSpeed:
                _playerMovement.IncreaseMaxSpeed();
                break;
            case UpgradeType.ActionSpeed:
                _meleeWeapon.IncreaseActionSpeed();
                _gunWeapon.IncreaseActionSpeed();
                break;
            case UpgradeType.MaxDamage:
                _meleeWeapon.IncreaseMaxDamage();
                _gunWeapon.IncreaseMaxDamage();
                break;
            case UpgradeType.AmmoClip:
                ObtainAmmo();
                break;
            case UpgradeType.Magnet:
                playerMagnet.UpdateTriggerRange();
                break;
        }
    }
    /// <summary>
    /// Only the Armor display is refreshed here; effects applied by ApplyUpgradeAttributes are not
    /// reverted.
    /// </summary>
    public void RemoveUpgrade(UpgradeType upgradeType)
    {
        int index = (int)upgradeType;

        _upgradeManager.upgrades[index].level--;

        if(upgradeType == UpgradeType.Armor)
            UpdateArmorUI();
    }

    public int UpgradeLevel(UpgradeType upgradeType)
    {
        return _upgradeManager.upgrades[(int)upgradeType].level;
    }

    public int UpgradeLevelCap(UpgradeType upgradeType)
    {
        return _upgradeManager.upgrades[(int)upgradeType].levelCap;
    }

    /// <summary>
    /// ObtainAmmo runs after the levels are zeroed, so ammo returns to the base clip.
    /// </summary>
    public void ClearAllUpgrades()
    {
        for (int i = 0; i < upgrades.Length; i++)
        {
            upgrades[i].level = 0;
        }
        UpdateArmorUI();
        ObtainAmmo();
    }

    /// <summary>
    /// Example: a base clip of 6 and AmmoClip level 2 give 8.
    /// </summary>
    public void ObtainAmmo()
    {
        ammo = _gameManager.gameSettings.ammoClipBase + AmmoClipLevel;
    }

    /// <summary>
    /// Plate i shows when i is below ArmorLevel; with level 3 and five plates, plates 0 to 2 show.
    /// </summary>
    void UpdateArmorUI()
    {
        if(ArmorLevel < 1)
        {
            for (int i = 0; i < armorPlates.Length; i++)
            {
                armorPlates[i].enabled = false;
            }
            return;
        }
        for (int i = 0; i < armorPlates.Length; i++)
        {
            armorPlates[i].enabled = i <= ArmorLevel - 1;
        }
    }

    #region POWERS

    public bool InstaGibActive
    { get { return UpgradeLevel(UpgradeType.Instagib) != 0; } }
    public bool DoubleStrikeActive
    { get { return UpgradeLevel(UpgradeType.DoubleStrike) != 0; } }
    /// <summary>
    /// ComboKing also needs the melee weapon to be equipped.
    /// </summary>
    public bool ComboKingActive
    { get { return UpgradeLevel(UpgradeType.ComboKing) != 0
                && _meleeWeapon.IsEquipped;}}
    public bool HomeRunActive
    { get { return UpgradeLevel(UpgradeType.Homerun) != 0; } }
    public bool BaseballsActive
    { get { return UpgradeLevel(UpgradeType.Baseballs) != 0; } }
    public bool EnergizeActive
    { get { return UpgradeLevel(UpgradeType.Energize) != 0; } }
    public bool BurstFireActive
    { get { return UpgradeLevel(UpgradeType.BurstFire) != 0; } }
    public bool BouncinBulletsActive
    { get { return UpgradeLevel(UpgradeType.BouncingBullets) != 0; } }
    public bool MeteorBulletsActive
    { get { return UpgradeLevel(UpgradeType.MeteorBullets) != 0; } }
    public bool PowerShotActive
    { get { return UpgradeLevel(UpgradeType.PowerShot) != 0; } }
    public bool SuperChargeActive
    { get { return UpgradeLevel(UpgradeType.SuperCharge) != 0; } }
    public bool StickyGrenadeActive
    { get { return UpgradeLevel(UpgradeType.StickyGrenades) != 0; } }
    #region Power Levels
    public int InstaGibLevel => UpgradeLevel(UpgradeType.Instagib);
    public int DoubleStrikeLevel => UpgradeLevel(UpgradeType.DoubleStrike);
    public int ComboKingLevel => UpgradeLevel(UpgradeType.ComboKing);
    public int HomeRunLevel => UpgradeLevel(UpgradeType.Homerun);
    public int BaseballsLevel => UpgradeLevel(UpgradeType.Baseballs);
    public int EnergizeLevel => UpgradeLevel(UpgradeType.Energize);
    public int BurstFireLevel => UpgradeLevel(UpgradeType.BurstFire);
    public int BouncinBulletsLevel => UpgradeLevel(UpgradeType.BouncingBullets);
    public int MeteorBulletsLevel => UpgradeLevel(UpgradeType.MeteorBullets);
    public int PowerShotLevel => UpgradeLevel(UpgradeType.PowerShot);
    public int SuperChargeLevel => UpgradeLevel(UpgradeType.SuperCharge);
    public int StickyGrenadeLevel => UpgradeLevel(UpgradeType.StickyGrenades);
    public int ArmorLevel => UpgradeLevel(UpgradeType.Armor);
    public int MoveSpeedLevel => UpgradeLevel(UpgradeType.MoveSpeed);
    public int ActionSpeedLevel => UpgradeLevel(UpgradeType.ActionSpeed);
    public int MaxDamageLevel => UpgradeLevel(UpgradeType.MaxDamage);
    public int AmmoClipLevel => UpgradeLevel(UpgradeType.AmmoClip);
    /// <summary>
    /// Offset by one, so with no Magnet upgrade this reports 1.
    /// </summary>
    public int MagnetLevel => UpgradeLevel(UpgradeType.Magnet) + 1;
    #endregion

    private WaitForEndOfFrame[] endOfFrames =
        new WaitForEndOfFrame[4];

    /// <summary>
    /// Holds each power's running countdown so SetPowerActive can stop it before starting a new
    /// one.
    /// </summary>
    private IEnumerator[] powerRoutines =
        new IEnumerator[4];

    /// <summary>
    /// Each iteration lowers the timer by deltaTime, clamps it to 0 through duration and yields. At
    /// 0, Time adds timer time and Nuke fires the level nuke, then the power is switched off;
    /// Frenzy and Multiplier simply expire.
    /// </summary>
    private IEnumerator UpdatePower(PowerType type)
    {
        int index = (int)type;

        while (powers[index].active)
        {
            powers[index].powerTimer -= deltaTime;
            powers[index].powerTimer = Mathf.Clamp(powers[index].powerTimer,
                0f, powers[index].duration);

            if (powers[index].powerTimer == 0f)
            {
                switch (type)
                {
                    case PowerType.Time:
                        _playerStats.AddTimerTime
                            (_gameManager.gameSettings.addTimerAmount);
                        break;
                    case PowerType.Nuke:
                        _levelGenerator.ActivateNuke();
                        break;
                }
                // Switching off here stops this coroutine and clears its slot in powerRoutines.
                SetPowerActive(powers[index].type, false);
            }
            yield return endOfFrames[index];
        }
    }

    public bool FrenzyActive => GetPowerUpActive(PowerType.Frenzy);
    public bool TimeActive => GetPowerUpActive(PowerType.Time);
    public bool MultiplierActive => GetPowerUpActive(PowerType.Multiplier);
    public bool NukeActive => GetPowerUpActive(PowerType.Nuke);


    /// <summary>
    /// Returns the active flag of the first entry with the given type; None and unlisted types read
    /// as inactive.
    /// </summary>
    private bool GetPowerUpActive(PowerType powerType)
    {
        if (powerType == PowerType.None)
            return false;

        foreach (var item in powers)
        {
            if (item.type == powerType)
                return item.active;
        }
        return false;
    }
    /// <summary>
    /// These calls never run the Time or Nuke endings, which happen only when a timer runs out.
    /// </summary>
    public void DeactivateAllPowers()
    {
        SetPowerActive(PowerType.Frenzy, false);
        SetPowerActive(PowerType.Multiplier, false);
        SetPowerActive(PowerType.Time, false);
        SetPowerActive(PowerType.Nuke, false);
    }
    /// <summary>
    /// Activating refills the timer to duration. Any countdown already running for the power is
    /// stopped first, so activating again restarts the timer instead of running two countdowns.
    /// </summary>
    public void SetPowerActive(PowerType powerType, bool active)
    {
        int index = (int)powerType;

        if (active)
            powers[index].powerTimer = powers[index].duration;

        powers[(int)powerType].active = active;

        if (powerRoutines[index] != null)
            StopCoroutine(powerRoutines[index]);

        powerRoutines[index] = active ? UpdatePower(powerType) : null;

        if (powerRoutines[index] != null)
            StartCoroutine(powerRoutines[index]);

    }
    #endregion
    /// <summary>
    /// A level of 0 means the upgrade is not owned, which is what the Active properties test;
    /// AddUpgrade keeps the level at or below levelCap.
    /// </summary>
    [System.Serializable]
    public struct Upgrade
    {
        public string name;
        public int level;
        public int levelCap;
    }
    /// <summary>
    /// powerTimer counts down from duration while the power is active.
    /// </summary>
    [System.Serializable]
    public struct Power
    {
        public string name;
        public PowerType type;
        public int duration;
        public bool active;
        public float powerTimer;
    }
}
