/*
 * Base class that gives game components shorthand access to manager instances, the level
 * generator, time values, random helpers and the first Rewired player. The manager accessors read
 * each class's static Instance on every use. The level generator is found with FindObjectOfType
 * and cached in a field.
 */
using UnityEngine;
using Rewired;
public abstract class GameAssets : MonoBehaviour
{
    protected LevelGenerator levelGenerator;
    protected PlayerStats _playerStats => PlayerStats.Instance;
    protected ItemPop _itemPop => ItemPop.Instance;
    protected PlayerMovement _playerMovement => PlayerMovement.Instance;
    protected GunWeapon _gunWeapon => GunWeapon.Instance;
    protected MeleeWeapon _meleeWeapon => MeleeWeapon.Instance;
    protected GameManager _gameManager => GameManager.Instance;
    protected PoolManager _poolManager => PoolManager.Instance;
    protected ShopDisplay _shopDisplay => ShopDisplay.Instance;
    protected StoreManager _storeManager => StoreManager.Instance;
    protected ItemManager _itemManager => ItemManager.Instance;
    protected UpgradeManager _upgradeManager => UpgradeManager.Instance;
    protected BaseBallField _baseballField => BaseBallField.Instance;
    protected PauseManager _pauseManager => PauseManager.Instance;
    protected AudioManager _audioManager => AudioManager.Instance;
    protected ScreenShake _screenShake => ScreenShake.Instance;
    protected WeaponSwitching _weaponSwitching => WeaponSwitching.Instance;
    protected ArrowPointer _arrowPointer => ArrowPointer.Instance;
    public LevelGenerator _levelGenerator
    {
        get
        {
            // The scene search runs only while the cached reference is null, so it repeats on
            // every access if no LevelGenerator exists.
            if (levelGenerator == null)
            {
                levelGenerator = FindObjectOfType<LevelGenerator>();
            }

            return levelGenerator;
        }
    }

    protected float RandomFloatRange(float min, float max) => Random.Range(min, max);
    /// <summary>
    /// Unity's integer Random.Range excludes max, so RandomIntRange(6, 8) yields 6 or 7.
    /// </summary>
    protected int RandomIntRange(int min, int max) => Random.Range(min, max);
    /// <summary>
    /// Linearly remaps value from the input range to the output range, for example Map(5, 0, 10, 0,
    /// 100) gives 50. Values outside the input range extrapolate rather than clamp, and equal inMin
    /// and inMax divide by zero.
    /// </summary>
    protected float Map(float value, float inMin, float inMax, float outMin, float outMax) => ((value - inMin) * (outMax - outMin) / (inMax - inMin)) + outMin;

    protected float deltaTime => Time.deltaTime;
    protected float time => Time.time;
    protected float unscaledDeltaTime => Time.unscaledDeltaTime;

    protected Rewired.Player inputPlayer => ReInput.players.GetPlayer(0);

    protected bool MobileActive => _gameManager.IsMobileMode;
    /// <summary>
    /// Falls back to the world origin when no PlayerStats instance is available.
    /// </summary>
    protected Vector3 playerPosition => _playerStats == null ? Vector3.zero : _playerStats.PlayerPosition;
}
