/*
 * Coordinates the game's lifecycle from one scene object. On Start it writes the version labels,
 * then a coroutine prewarms the object pools listed in gameBuild one category per frame while a
 * loading image spins, loads saved settings or defaults, and begins the title sequence. Each
 * Update frame advances that sequence as a chain of flags (zoom, then shake, then fade), which
 * ends by showing the play button that matches MobileActive. StartGame, GameOverHandler and
 * ContinueGame flip the state flags stored in gameSettings, freeze or resume Time.timeScale and
 * tell the ad SDK when gameplay starts or stops. Reset returns every subsystem and the UI to the
 * title state, and SaveData and LoadData keep the pause-menu settings in a JSON file.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Rewired.ComponentControls;

/// <summary>
/// Members used here but not declared here, such as _poolManager, _audioManager, deltaTime,
/// MobileActive and RandomFloatRange, are inherited through GameAssets.
/// </summary>
public class GameManager : GameAssets
{
    /// <summary>
    /// Holds Inspector tuning values together with live state flags; the flags are read and written
    /// through IsPlaying, IsGameOver and the other properties at the end of the class, so the
    /// Inspector shows the current state while running.
    /// </summary>
    [Serializable]
    public struct GameSettings
    {
        /// <summary>
        /// Gates other debug switches: DontHideMouse and overrideMobile only take effect when this
        /// is also true.
        /// </summary>
        [Header("[Debug]")]
        public bool enableDebug;
        /// <summary>
        /// When true, Awake keeps this object and the SDK object alive across scene loads.
        /// </summary>
        public bool DontDestroyOnLoad;
        /// <summary>
        /// When true, StartTitle clears the black screen and title texts at once and never arms the
        /// zoom, so FadeScreenHandler never runs and the play buttons and screenObj stay as Reset
        /// left them.
        /// </summary>
        public bool skipTitleScreen;
        public bool DontHideMouse;
        /// <summary>
        /// Copied into the SDK's adblocked flag in Awake; when set, ContinueGameHandler grants the
        /// continue without requesting a rewarded break.
        /// </summary>
        public bool BlockAdsPlaying;

        [Space]
        public GameTypeData gameTypeData;

        [Space]
        [Header("[MobileState] \nWhen debugging mobile in the editor, make sure override is enabled \nand switch view from [Game] to [Simulator].")]
        public bool overrideMobile;

        [Space]
        [Header("[GameState]")]
        public bool isPlaying;
        public bool isGameOver;
        public bool isLoading;
        public bool isPaused;
        public bool isContinued;

        [Space]
        [Header("[Debug Modifiers]")]
        public float timerAmount;
        public int scoreAmount;
        public int cashAmount;

        public float playerDamageTime;

        [Space]
        public float startXSensitivity;
        public float startYSensitivity;

        [Space]
        public float musicFadeTimeInSeconds;
        public float musicStartVolume;
        public float soundStartVolume;

        [Space]
        [Header("Loading Modifier")]
        public bool waitOnFrame;
        public float assetWaitTime;

        [Space]
        [Header("[Upgrade] Base Values")]
        public float moveSpeedBase;
        public float energizeSpeedBase;
        public int energizeChainRangeBase;
        public float clampMaxSpeedBase;
        public float coolDownReductionBase;
        public float maxActionSpeedBase;
        public float maxDamageBase;
        public float maxMultiplierBase;
        public float maxComboBase;
        public float meteorDamageBase;
        public float meteorScaleBase;
        public int ammoClipBase;
        public float magnetSpeedBase;
        public float magnetsRangeBase;

        public float baseballDamage;
        public int baseballRotationAdj;
        public int baseballRadiusAdj;

        [Space]
        [Header("[Upgrade] Modifiers")]
        public int upgradeLimit;

        [Space]
        public int itemWeightIncrease;
        public float superChargeModifier;
        public float instagibModifier;
        public int instagibRangeModifier;
        public float doubleStrikeRangeModifier;

        [Space]
        [Header("[Powerup] Modifiers")]
        [Range(1, 6)]
        public int spreadShotProjectiles;

        public float frenzyAnimationSpeed;
        public float frenzyMoveIncrease;

        public float addTimerAmount;

        public int multiplierAmount;

        public float batWaveLifeTime;
        public float batWaveForwardSpeed;

        [Space]
        [Header("[Store] Modifiers")]
        public UpgradeType item1;
        public UpgradeType item2;
        public UpgradeType item3;
        public bool randomize;
    }

    /// <summary>
    /// Scene references and tuning for the loading, title, game-over and mobile UI, assigned in the
    /// Inspector.
    /// </summary>
    [Serializable]
    public struct GameUI
    {
        public string gameName;
        /// <summary>
        /// LoadGameVersion writes Application.version into every entry.
        /// </summary>
        public TextMeshProUGUI[] gameVersionTexts;

        [Space]
        [Header("Loading Screen")]
        public float loadingRotationSpeed;
        public Image loadingImg;

        [Space]
        [Header("Title Screen")]
        public GameObject playButton;
        public GameObject mobilePlayButton;
        /// <summary>
        /// Its alpha and the alpha of every screenTexts entry fade together from 1 to 0 in
        /// FadeScreenHandler.
        /// </summary>
        public Image blackScreen;
        public GameObject screenObj;
        /// <summary>
        /// Element 0 is the title: StartTitle writes gameName into it and only it is zoomed and
        /// shaken, so the array needs at least one entry unless skipTitleScreen is set.
        /// </summary>
        public TextMeshProUGUI[] screenTexts;

        [Space]
        public int maxFontSize;
        /// <summary>
        /// fadeSpeed and zoomSpeed scale how fast fadeTime and zoomTime cross 0 to 1; shakeDuration
        /// and shakeMagnitude are handed to StartShake when the zoom finishes.
        /// </summary>
        public float fadeSpeed;
        public float zoomSpeed;
        public float shakeDuration;
        public float shakeMagnitude;

        [Space]
        [Header("GameOver Screen")]
        public GameObject GameOverUIPanel;
        /// <summary>
        /// Shown at game over only while IsContinued is false.
        /// </summary>
        public GameObject ContinueButton;

        [Space]
        [Header("Mobile Controls")]
        public TouchController touchController;
        public GameObject mobileControls;
    }

    /// <summary>
    /// Prewarm count for one pool type; its position in the sections array picks the type through
    /// the matching Get...TypeByIndex method.
    /// </summary>
    [Serializable]
    public struct Section
    {
        public string name;
        public int buildAmount;
    }

    /// <summary>
    /// gameBuild[k] is category k in PreBuild: 0 bullets, 1 boxes, 2 items, 3 level objects, 4
    /// store objects, 5 enemies, so at least six entries are needed.
    /// </summary>
    [Serializable]
    public struct GameBuild
    {
        public string name;
        public Section[] sections;
    }

    /// <summary>
    /// Filled lazily by the Instance getter.
    /// </summary>
    internal static GameManager instance;

    public GameSettings gameSettings;
    public GameUI gameUI;
    public GameBuild[] gameBuild;

    private SettingData _SettingData;

    /// <summary>
    /// Settings go to persistentDataPath + "/" + savePath + SAVE_FILE + FILE_EXTENSION, that is
    /// _Data/settings.data under the persistent data folder.
    /// </summary>
    private string savePath = "_Data/";
    private string SAVE_FILE = "settings";
    private string FILE_EXTENSION = ".data";

    /// <summary>
    /// Holds the running PreBuild enumerator so BuildGame can stop it before starting a new one.
    /// </summary>
    private IEnumerator buildRoutine;
    /// <summary>
    /// Title fade progress: 1 is fully opaque and it counts down to 0.
    /// </summary>
    private float fadeTime = 1f;
    /// <summary>
    /// Copies of the shake settings taken by StartShake.
    /// </summary>
    private float shakeDuration;
    private float shakeMagnitude;
    private float zoomTime;
    /// <summary>
    /// Time accumulated in the current shake; cleared by StartShake and StartTitle.
    /// </summary>
    private float elapsedTime;
    /// <summary>
    /// Title text position captured in StartTitle so ShakeTitle can offset from it and restore it
    /// afterwards.
    /// </summary>
    private Vector3 originalPosition;
    /// <summary>
    /// The three flags form the title chain: StartTitle sets titleZoomActive, ZoomTitle hands off
    /// to shakeActive, ShakeTitle hands off to titleFadeActive, and each Update step returns at
    /// once while its flag is false.
    /// </summary>
    private bool titleFadeActive;
    private bool titleZoomActive;
    private bool shakeActive;

    // Singleton control, makes an object of type GameManager
    // a Singleton object.
    public static GameManager Instance
    {
        get
        {
            // Searches the scene only while the cache is empty; if no GameManager exists, null is
            // returned and the next access searches again.
            if (instance == null)
            {
                instance = FindObjectOfType<GameManager>();
            }
            return instance;
        }
    }

    // Get the path where save data will reside.
    private string dataPath
    {
        get { return Application.persistentDataPath + "/"; }
    }

    // Get the game version and application version.
    private string version
    {
        get { return Application.version; }
    }

    // Detecting existing save directories in your save path.
    private bool directorySaveExist
    {
        get { return Directory.Exists(dataPath + savePath); }
    }

    /// <summary>
    /// Initialises the SDK before anything else; the adblocked flag set here later decides in
    /// ContinueGameHandler whether a rewarded break is requested.
    /// </summary>
    private void Awake()
    {
        PokiUnitySDK.Instance.init();

        if (gameSettings.DontDestroyOnLoad)
        {
            DontDestroyOnLoad(gameObject);
            DontDestroyOnLoad(PokiUnitySDK.Instance);
        }

        PokiUnitySDK.Instance.adblocked = gameSettings.BlockAdsPlaying;
    }

    /// <summary>
    /// GameOverHandler runs whenever PlayerStats raises OnTimerRanOut; the event is reached through
    /// the type name, so it is static and not tied to one PlayerStats object.
    /// </summary>
    private void OnEnable()
    {
        PlayerStats.OnTimerRanOut += GameOverHandler;
    }

    /// <summary>
    /// Runs after Awake; BuildGame only starts the loading coroutine, so settings and the title
    /// appear after it finishes on later frames.
    /// </summary>
    private void Start()
    {
        LoadGameVersion();
        BuildGame();
    }

    private void Update()
    {
        // loadingImg is enabled only from the start to the end of PreBuild, so the spinner turns
        // just during loading; with speed 180 and an unscaledDeltaTime of 0.02 it turns 3.6
        // degrees per frame toward negative z.
        if (gameUI.loadingImg.enabled)
        {
            gameUI.loadingImg.transform.Rotate(0, 0, gameUI.loadingRotationSpeed * -unscaledDeltaTime);
        }

        // Called in chain order, so when one title stage finishes and arms the next, the next
        // stage takes its first step in the same frame.
        CheckMobileState();
        ZoomTitle();
        ShakeTitle();
        FadeScreenHandler();
    }

    /// <summary>
    /// Returns to the pre-title condition: clears the loading, playing, game-over and continued
    /// flags (IsPaused is not set here), has each subsystem reset itself, hides mobile controls and
    /// the game-over panel, shows screenObj and the cursor, stops music and restores Time.timeScale
    /// to 1 after GameOverHandler set it to 0.
    /// </summary>
    private void Reset()
    {
        IsGameOver = false;
        IsPlaying = false;
        IsLoading = false;
        IsContinued = false;
        _levelGenerator.Reset();
        _poolManager.Reset();
        _upgradeManager.Reset();
        _playerStats.Reset();
        _weaponSwitching.Reset();
        _gunWeapon.Reset();
        _meleeWeapon.Reset();
        _storeManager.Reset();
        _itemManager.Reset();
        _baseballField.Reset();
        _playerMovement.Reset();
        _pauseManager.Reset();
        _audioManager.Reset();
        _itemPop.Reset();
        // Cleared together with hiding mobileControls, so when MobileActive is true
        // CheckMobileState sees a mismatch and turns the controls back on once play is ready.
        gameUI.touchController.disableMouseInputWhenEnabled = false;
        gameUI.mobileControls.SetActive(false);
        gameUI.screenObj.SetActive(true);
        gameUI.GameOverUIPanel.SetActive(false);
        SetMouseVisible(true);
        _audioManager.StopMusic();
        Time.timeScale = 1f;
    }

    public bool IsMobileMode
    {
        get
        {
            // True only when overrideMobile and enableDebug are both set; otherwise it defers to
            // MobileMode, which returns false.
            return gameSettings.overrideMobile && gameSettings.enableDebug ? gameSettings.overrideMobile : MobileMode();
        }
    }

    private bool MobileMode()
    {
        return false;
    }

    /// <summary>
    /// The __Internal import name binds to a native plugin compiled into the player, as Unity uses
    /// for WebGL JavaScript plugins.
    /// </summary>
    [DllImport("__Internal")]
    private static extern bool IsMobile();

    private void LoadGameVersion()
    {
        // With an empty array nothing is written.
        if (gameUI.gameVersionTexts.Length < 1)
            return;

        for (int index = 0; index < gameUI.gameVersionTexts.Length; index++)
        {
            gameUI.gameVersionTexts[index].text = version;
        }
    }

    /// <summary>
    /// Does nothing outside active play as defined by IsGameReady. It writes only when the touch
    /// controller's flag differs from MobileActive, so SetActive is not called every frame and
    /// mobileControls always follows that flag.
    /// </summary>
    private void CheckMobileState()
    {
        if (!_gameManager.IsGameReady)
            return;

        if (gameUI.touchController.disableMouseInputWhenEnabled != MobileActive)
        {
            gameUI.touchController.disableMouseInputWhenEnabled = MobileActive;
            gameUI.mobileControls.SetActive(MobileActive);
        }
    }

    /// <summary>
    /// A visible cursor is confined to the window and a hidden one is locked. With enableDebug and
    /// DontHideMouse both on, every call shows the cursor, so StartGame's SetMouseVisible(false)
    /// still leaves it visible and confined.
    /// </summary>
    public void SetMouseVisible(bool active)
    {
        if (gameSettings.enableDebug && gameSettings.DontHideMouse)
            active = true;

        Cursor.lockState = active ? CursorLockMode.Confined : CursorLockMode.Locked;
        Cursor.visible = active;
    }

    private void ResetGame()
    {
        Reset();
    }

    /// <summary>
    /// Moves from the title into play: notifies the SDK, plays the start voice line, clears
    /// IsLoading, sets IsPlaying, hides the cursor and starts music. Setting IsPlaying is what lets
    /// IsGameReady turn true, which CheckMobileState waits for.
    /// </summary>
    public void StartGame()
    {
        //Poki
        PokiUnitySDK.Instance.gameplayStart();
        _audioManager.PlaySoundFX(SFXType.VO_BoxEm, "SOUND");
        IsLoading = false;
        IsPlaying = true;
        SetMouseVisible(false);
        _playerMovement.CC.enabled = true;
        _audioManager.StartMusic();
    }

    /// <summary>
    /// Copies each pool's current child count into gameTypeData so the counts show in the
    /// Inspector; each index is paired with the same name the matching Get...TypeByIndex method
    /// returns for it, for example boxPools[26] with FloatyTank.
    /// </summary>
    private void DebugPoolAmounts()
    {
        gameSettings.gameTypeData.PlayerBullet = _poolManager.bulletPools[0].value.pool.childCount;
        gameSettings.gameTypeData.EnemyBullet = _poolManager.bulletPools[1].value.pool.childCount;
        gameSettings.gameTypeData.EnemyBomb = _poolManager.bulletPools[2].value.pool.childCount;
        gameSettings.gameTypeData.BatWave = _poolManager.bulletPools[3].value.pool.childCount;
        gameSettings.gameTypeData.ChainLightning = _poolManager.bulletPools[4].value.pool.childCount;
        gameSettings.gameTypeData.StickyBomb = _poolManager.bulletPools[5].value.pool.childCount;
        gameSettings.gameTypeData.GhostBullet = _poolManager.bulletPools[6].value.pool.childCount;
        gameSettings.gameTypeData.BulletDeathParticles = _poolManager.bulletPools[7].value.pool.childCount;

        gameSettings.gameTypeData.Wooden = _poolManager.boxPools[0].value.pool.childCount;
        gameSettings.gameTypeData.LargeWooden = _poolManager.boxPools[1].value.pool.childCount;
        gameSettings.gameTypeData.Metal = _poolManager.boxPools[2].value.pool.childCount;
        gameSettings.gameTypeData.LargeMetal = _poolManager.boxPools[3].value.pool.childCount;
        gameSettings.gameTypeData.Growing = _poolManager.boxPools[4].value.pool.childCount;
        gameSettings.gameTypeData.Black = _poolManager.boxPools[5].value.pool.childCount;
        gameSettings.gameTypeData.LargeBlack = _poolManager.boxPools[6].value.pool.childCount;
        gameSettings.gameTypeData.Ice = _poolManager.boxPools[7].value.pool.childCount;
        gameSettings.gameTypeData.LargeIce = _poolManager.boxPools[8].value.pool.childCount;
        gameSettings.gameTypeData.Gold = _poolManager.boxPools[9].value.pool.childCount;
        gameSettings.gameTypeData.SpawnGreen = _poolManager.boxPools[10].value.pool.childCount;
        gameSettings.gameTypeData.SpawnBlue = _poolManager.boxPools[11].value.pool.childCount;
        gameSettings.gameTypeData.SpawnRed = _poolManager.boxPools[12].value.pool.childCount;
        gameSettings.gameTypeData.SpawnBlack = _poolManager.boxPools[13].value.pool.childCount;
        gameSettings.gameTypeData.SpawnGold = _poolManager.boxPools[14].value.pool.childCount;
        gameSettings.gameTypeData.Green = _poolManager.boxPools[15].value.pool.childCount;
        gameSettings.gameTypeData.Shrinking = _poolManager.boxPools[16].value.pool.childCount;
        gameSettings.gameTypeData.Splitting = _poolManager.boxPools[17].value.pool.childCount;
        gameSettings.gameTypeData.Metal2 = _poolManager.boxPools[18].value.pool.childCount;
        gameSettings.gameTypeData.Metal3 = _poolManager.boxPools[19].value.pool.childCount;
        gameSettings.gameTypeData.Metal4 = _poolManager.boxPools[20].value.pool.childCount;
        gameSettings.gameTypeData.Metal5 = _poolManager.boxPools[21].value.pool.childCount;
        gameSettings.gameTypeData.Balloon = _poolManager.boxPools[22].value.pool.childCount;
        gameSettings.gameTypeData.Bat = _poolManager.boxPools[23].value.pool.childCount;
        gameSettings.gameTypeData.BatV2 = _poolManager.boxPools[24].value.pool.childCount;
        gameSettings.gameTypeData.BalloonV2 = _poolManager.boxPools[25].value.pool.childCount;
        gameSettings.gameTypeData.FloatyTank = _poolManager.boxPools[26].value.pool.childCount;

        gameSettings.gameTypeData.Cash = _poolManager.itemPools[0].value.pool.childCount;
        gameSettings.gameTypeData.Key = _poolManager.itemPools[1].value.pool.childCount;
        gameSettings.gameTypeData.Bomb = _poolManager.itemPools[2].value.pool.childCount;
        gameSettings.gameTypeData.Frenzy = _poolManager.itemPools[3].value.pool.childCount;
        gameSettings.gameTypeData.Multiplier = _poolManager.itemPools[4].value.pool.childCount;
        gameSettings.gameTypeData.Nuke = _poolManager.itemPools[5].value.pool.childCount;
        gameSettings.gameTypeData.Time = _poolManager.itemPools[6].value.pool.childCount;
        gameSettings.gameTypeData.SuperCash = _poolManager.itemPools[7].value.pool.childCount;

        // levelPools entries hold pool directly, without the value wrapper used by the other pool
        // arrays.
        gameSettings.gameTypeData.Floor = _poolManager.levelPools[0].pool.childCount;
        gameSettings.gameTypeData.Door = _poolManager.levelPools[1].pool.childCount;
        gameSettings.gameTypeData.SpinningBlade = _poolManager.levelPools[2].pool.childCount;
        gameSettings.gameTypeData.RaisedFloor = _poolManager.levelPools[3].pool.childCount;
        gameSettings.gameTypeData.Barrier = _poolManager.levelPools[4].pool.childCount;
        gameSettings.gameTypeData.Bridge = _poolManager.levelPools[5].pool.childCount;
        gameSettings.gameTypeData.Platform = _poolManager.levelPools[6].pool.childCount;
        gameSettings.gameTypeData.Sign = _poolManager.levelPools[7].pool.childCount;
        gameSettings.gameTypeData.Wall = _poolManager.levelPools[8].pool.childCount;
        gameSettings.gameTypeData.WallHalf = _poolManager.levelPools[9].pool.childCount;

        gameSettings.gameTypeData.Instagib = _poolManager.storePools[0].value.pool.childCount;
        gameSettings.gameTypeData.DoubleStrike = _poolManager.storePools[1].value.pool.childCount;
        gameSettings.gameTypeData.ComboKing = _poolManager.storePools[2].value.pool.childCount;
        gameSettings.gameTypeData.Homerun = _poolManager.storePools[3].value.pool.childCount;
        gameSettings.gameTypeData.Baseballs = _poolManager.storePools[4].value.pool.childCount;
        gameSettings.gameTypeData.Energize = _poolManager.storePools[5].value.pool.childCount;
        gameSettings.gameTypeData.BurstFire = _poolManager.storePools[6].value.pool.childCount;
        gameSettings.gameTypeData.BouncingBullets = _poolManager.storePools[7].value.pool.childCount;
        gameSettings.gameTypeData.MeteorBullets = _poolManager.storePools[8].value.pool.childCount;
        gameSettings.gameTypeData.PowerShot = _poolManager.storePools[9].value.pool.childCount;
        gameSettings.gameTypeData.SuperCharge = _poolManager.storePools[10].value.pool.childCount;
        gameSettings.gameTypeData.StickyGrenades = _poolManager.storePools[11].value.pool.childCount;
        gameSettings.gameTypeData.Armor = _poolManager.storePools[12].value.pool.childCount;
        gameSettings.gameTypeData.MoveSpeed = _poolManager.storePools[13].value.pool.childCount;
        gameSettings.gameTypeData.ActionSpeed = _poolManager.storePools[14].value.pool.childCount;
        gameSettings.gameTypeData.MaxDamage = _poolManager.storePools[15].value.pool.childCount;
        gameSettings.gameTypeData.AmmoClip = _poolManager.storePools[16].value.pool.childCount;
        gameSettings.gameTypeData.Magnet = _poolManager.storePools[17].value.pool.childCount;

        gameSettings.gameTypeData.GreenEnemy = _poolManager.enemyPools[0].value.pool.childCount;
        gameSettings.gameTypeData.BlueEnemy = _poolManager.enemyPools[1].value.pool.childCount;
        gameSettings.gameTypeData.RedEnemy = _poolManager.enemyPools[2].value.pool.childCount;
        gameSettings.gameTypeData.BlackEnemy = _poolManager.enemyPools[3].value.pool.childCount;
        gameSettings.gameTypeData.GoldEnemy = _poolManager.enemyPools[4].value.pool.childCount;
    }

    /// <summary>
    /// Counts fadeTime from 1 down to 0 and applies it as alpha to blackScreen and every
    /// screenText, keeping their RGB. With fadeSpeed 0.5 and a deltaTime of 0.02, fadeTime drops
    /// 0.01 per frame, so the fade takes 100 frames.
    /// </summary>
    private void FadeScreenHandler()
    {
        if (!titleFadeActive)
            return;

        fadeTime -= deltaTime * gameUI.fadeSpeed;
        // Clamping makes fadeTime land exactly on 0, which the equality check below needs to end
        // the fade.
        fadeTime = Mathf.Clamp01(fadeTime);

        // Lerp from 0 to 1 returns fadeTime itself, so the alpha equals fadeTime.
        float fadeValue = Mathf.Lerp(0, 1, fadeTime);

        gameUI.blackScreen.color = new Color(gameUI.blackScreen.color.r, gameUI.blackScreen.color.g,
            gameUI.blackScreen.color.b, fadeValue);

        for (int i = 0; i < gameUI.screenTexts.Length; i++)
        {
            gameUI.screenTexts[i].color = new Color(gameUI.screenTexts[i].color.r, gameUI.screenTexts[i].color.g,
                gameUI.screenTexts[i].color.b, fadeValue);
        }

        // Last step: stop fading, show whichever play button matches MobileActive and hide
        // screenObj.
        if (fadeTime == 0f)
        {
            titleFadeActive = false;

            if (MobileActive)
            {
                gameUI.mobilePlayButton.SetActive(true);
                gameUI.playButton.SetActive(false);
            }
            else
            {
                gameUI.mobilePlayButton.SetActive(false);
                gameUI.playButton.SetActive(true);
            }

            gameUI.screenObj.SetActive(false);
        }
    }

    /// <summary>
    /// Runs when PreBuild finishes. After ResetGame it either clears the title overlay at once when
    /// skipTitleScreen is set, or repaints the black screen opaque, sets the title text, records
    /// its position, makes all texts white, shrinks the title to zero scale and arms the zoom
    /// stage.
    /// </summary>
    public void StartTitle()
    {
        ResetGame();

        if (gameSettings.skipTitleScreen)
        {
            gameUI.blackScreen.color = Color.clear;

            for (int i = 0; i < gameUI.screenTexts.Length; i++)
            {
                gameUI.screenTexts[i].color = Color.clear;
            }

            return;
        }

        // All timers and flags are reset here so a restart never resumes a half-finished zoom,
        // shake or fade.
        fadeTime = 1f;
        zoomTime = 0f;
        elapsedTime = 0f;
        titleFadeActive = false;
        titleZoomActive = false;
        shakeActive = false;
        gameUI.blackScreen.color = Color.black;
        gameUI.screenTexts[0].text = gameUI.gameName;
        // Captured before any shake moves the title.
        originalPosition = gameUI.screenTexts[0].transform.localPosition;

        for (int i = 0; i < gameUI.screenTexts.Length; i++)
        {
            gameUI.screenTexts[i].color = Color.white;
        }

        // Zero scale is where ZoomTitle's Lerp starts.
        gameUI.screenTexts[0].transform.localScale = Vector2.zero;

        titleZoomActive = true;
    }

    /// <summary>
    /// Arms ShakeTitle for the given duration and maximum offset, restarting its elapsed time.
    /// </summary>
    private void StartShake(float duration, float magnitude)
    {
        shakeDuration = duration;
        shakeMagnitude = magnitude;
        elapsedTime = 0f;
        shakeActive = true;
    }

    /// <summary>
    /// Grows the title from zero to full scale as zoomTime goes from 0 to 1. With zoomSpeed 2 and a
    /// deltaTime of 0.02, zoomTime rises 0.04 per frame and reaches 1 after 25 frames.
    /// </summary>
    private void ZoomTitle()
    {
        if (!titleZoomActive)
            return;

        zoomTime += deltaTime * gameUI.zoomSpeed;
        // Clamping makes zoomTime hit exactly 1, so the check below fires and ends the zoom.
        zoomTime = Mathf.Clamp(zoomTime, 0f, 1f);

        gameUI.screenTexts[0].transform.localScale = Vector2.Lerp(Vector2.zero, Vector2.one, zoomTime);

        if (zoomTime == 1f)
        {
            // The zoom ends by starting the shake; clearing the flag keeps the shake from being
            // restarted on the next frame.
            StartShake(gameUI.shakeDuration, gameUI.shakeMagnitude);
            titleZoomActive = false;
        }
    }

    /// <summary>
    /// While elapsedTime is under shakeDuration it puts the title at a new random offset from
    /// originalPosition each frame; afterwards it restores the position and starts the fade.
    /// </summary>
    private void ShakeTitle()
    {
        if (!shakeActive)
            return;

        if (elapsedTime < shakeDuration)
        {
            elapsedTime += deltaTime;

            float modifiedShake = RandomFloatRange(-1.0f, 1.0f) * shakeMagnitude;
            float shakeValue = RandomFloatRange(-1.0f, 1.0f) * shakeMagnitude;
            Vector2 magnAmount = new Vector2(modifiedShake, shakeValue);

            // Caps the offset length at shakeMagnitude, keeping it inside a circle rather than the
            // square the two random values span. With magnitude 2 and values giving (1.8, 1.6),
            // the length is about 2.41, so it is scaled to about (1.50, 1.33).
            if (magnAmount.magnitude > shakeMagnitude)
            {
                magnAmount = magnAmount.normalized * shakeMagnitude;
            }

            gameUI.screenTexts[0].transform.localPosition = originalPosition + (Vector3)magnAmount;
        }
        else
        {
            // Snapping back to the stored position leaves no offset behind once the shake ends.
            gameUI.screenTexts[0].transform.localPosition = originalPosition;
            shakeActive = false;
            titleFadeActive = true;
        }
    }

    /// <summary>
    /// Runs when the player's timer runs out. Offers Continue only if this run has not been
    /// continued yet, tells the SDK gameplay stopped, swaps music for the game-over voice line,
    /// freezes time with timeScale 0 and shows the cursor and game-over panel. Clearing IsPlaying
    /// makes IsGameReady false.
    /// </summary>
    private void GameOverHandler()
    {
        gameUI.ContinueButton.SetActive(!IsContinued);
        PokiUnitySDK.Instance.gameplayStop();
        _audioManager.StopMusic();
        _audioManager.PlaySoundFX(SFXType.VO_GameOver, "SOUND");
        Time.timeScale = 0f;
        IsGameOver = true;
        IsPlaying = false;
        SetMouseVisible(true);
        gameUI.GameOverUIPanel.SetActive(true);
    }

    public void ContinueGameHandler()
    {
        PokiUnitySDK.Instance.gameplayStop();

        // With ads allowed, time is frozen and the SDK is asked for a rewarded break with
        // rewardedBreakComplete as its callback; with adblocked set, the callback is called
        // directly with true, so the continue is granted at once.
        if (PokiUnitySDK.Instance.adblocked == false)
        {
            Time.timeScale = 0f;
            // The callback is assigned before rewardedBreak is called, so it is in place when the
            // break finishes.
            PokiUnitySDK.Instance.rewardedBreakCallBack = rewardedBreakComplete;
            PokiUnitySDK.Instance.rewardedBreak();
        }
        else
        {
            rewardedBreakComplete(true);
        }
    }

    /// <summary>
    /// Continues only when the break reports a reward; otherwise the game stays in its game-over
    /// state with time frozen.
    /// </summary>
    private void rewardedBreakComplete(bool withReward)
    {
        Debug.Log("Rewarded break finished, should i get a reward:" + withReward);
        if (!withReward)
        {
            return;
        }
        ContinueGame();
    }

    /// <summary>
    /// Undoes GameOverHandler: restarts gameplay reporting, time, music and the start voice line,
    /// clears game over, hides the cursor and panel, and starts a new level timer with 30 passed to
    /// StartLevelTimer. Setting IsContinued hides the Continue button at the next game over, so a
    /// run gets one continue until Reset clears it.
    /// </summary>
    private void ContinueGame()
    {
        PokiUnitySDK.Instance.gameplayStart();
        Time.timeScale = 1f;
        _audioManager.StartMusic();
        _audioManager.PlaySoundFX(SFXType.VO_BoxEm, "SOUND");
        Time.timeScale = 1f;
        IsGameOver = false;
        IsPlaying = true;
        SetMouseVisible(false);
        gameUI.GameOverUIPanel.SetActive(false);
        _playerStats.StartLevelTimer(30f);
        IsContinued = true;
    }

    /// <summary>
    /// Marks loading and restarts PreBuild; stopping the previous enumerator keeps two builds from
    /// filling the pools at once. IsLoading stays true until Reset, called from StartTitle at the
    /// end of PreBuild, clears it.
    /// </summary>
    private void BuildGame()
    {
        IsLoading = true;

        if (buildRoutine != null)
        {
            StopCoroutine(buildRoutine);
        }

        buildRoutine = PreBuild();
        StartCoroutine(buildRoutine);
    }

    /// <summary>
    /// Prewarms the pools category by category: for gameBuild entry k it maps section i to a type
    /// with the matching Get...TypeByIndex method and cycles buildAmount objects of that type
    /// through the pool. buildIndex runs from 0 to 6; 6 matches no case and ends the loop, so one
    /// frame is yielded after each of the six categories. It then waits for end of frame, hides the
    /// spinner, loads settings and starts the title.
    /// </summary>
    private IEnumerator PreBuild()
    {
        WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();
        WaitForSeconds waitTime = new WaitForSeconds(gameSettings.assetWaitTime);

        gameUI.loadingImg.enabled = true;
        // The spinner starts from an upright rotation on every build.
        gameUI.loadingImg.rectTransform.rotation = Quaternion.identity;

        int numOfSections = 6; // Number of sections
        int buildIndex = 0;
        while (true)
        {
            switch (buildIndex)
            {
                case 0:
                    for (int i = 0; i < gameBuild[buildIndex].sections.Length; i++)
                    {
                        // A zero or negative buildAmount makes the inner loop skip this type.
                        int iterations = gameBuild[buildIndex].sections[i].buildAmount;

                        BulletType type = GetBulletTypeByIndex(i);

                        for (int j = 0; j < iterations; j++)
                        {
                            GameObject bullet = _poolManager.GetPooledBulletByType(type);
                            // Each fetched bullet is passed straight to ReparentBulletIntoPool, so
                            // PreBuild keeps none of them once its loop ends.
                            _poolManager.ReparentBulletIntoPool(bullet, type, false);
                        }
                    }
                    break;
                case 1:
                    for (int i = 0; i < gameBuild[buildIndex].sections.Length; i++)
                    {
                        int iterations = gameBuild[buildIndex].sections[i].buildAmount;

                        BoxType type = GetBoxTypeByIndex(i);

                        for (int j = 0; j < iterations; j++)
                        {
                            GameObject box = _poolManager.GetPooledBoxByType(type);
                            _poolManager.ReparentBoxIntoPool(box, type, false);
                        }
                    }
                    break;
                case 2:
                    for (int i = 0; i < gameBuild[buildIndex].sections.Length; i++)
                    {
                        int iterations = gameBuild[buildIndex].sections[i].buildAmount;

                        ItemType type = GetItemTypeByIndex(i);

                        for (int j = 0; j < iterations; j++)
                        {
                            GameObject item = _poolManager.GetPooledItemByType(type);
                            _poolManager.ReparentItemIntoPool(item, type, false);
                        }
                    }
                    break;
                case 3:
                    for (int i = 0; i < gameBuild[buildIndex].sections.Length; i++)
                    {
                        int iterations = gameBuild[buildIndex].sections[i].buildAmount;

                        LevelObjectType type = GetLevelObjectTypeByIndex(i);

                        for (int j = 0; j < iterations; j++)
                        {
                            GameObject levelObject = _poolManager.GetPooledLevelObjectByType(type);
                            _poolManager.ReparentLevelObjectIntoPool(levelObject, type, false);
                        }
                    }
                    break;
                case 4:
                    for (int i = 0; i < gameBuild[buildIndex].sections.Length; i++)
                    {
                        int iterations = gameBuild[buildIndex].sections[i].buildAmount;

                        UpgradeType type = GetStoreObjectTypeByIndex(i);

                        for (int j = 0; j < iterations; j++)
                        {
                            GameObject store = _poolManager.GetPooledStoreObjectByType(type);
                            _poolManager.ReparentStoreObjectIntoPool(store, type, false);
                        }
                    }
                    break;
                case 5:
                    for (int i = 0; i < gameBuild[buildIndex].sections.Length; i++)
                    {
                        int iterations = gameBuild[buildIndex].sections[i].buildAmount;

                        EnemyType type = GetEnemyTypeByIndex(i);

                        for (int j = 0; j < iterations; j++)
                        {
                            GameObject enemy = _poolManager.GetPooledEnemyByType(type);
                            _poolManager.ReparentEnemyIntoPool(enemy, type, false);
                        }
                    }
                    break;
            }

            if (buildIndex >= numOfSections)
                break;

            buildIndex++;
            // Yielding here spreads the categories over frames, so Update keeps spinning the
            // loading image between them.
            yield return null;
        }

        // LoadData and StartTitle run only after the last category and an end-of-frame wait.
        yield return endOfFrame;

        gameUI.loadingImg.enabled = false;
        LoadData();
        StartTitle();

        yield break;
    }

    // Explicit cast to the tools array type.
    public BulletType GetBulletTypeByIndex(int index)
    {
        // Maps a section position in gameBuild[0] to a bullet type; any index outside 0 to 7 falls
        // back to PlayerBullet, so an extra section adds to the PlayerBullet count.
        switch (index)
        {
            case 0:
                return BulletType.PlayerBullet;
            case 1:
                return BulletType.EnemyBullet;
            case 2:
                return BulletType.EnemyBomb;
            case 3:
                return BulletType.BatWave;
            case 4:
                return BulletType.ChainLightning;
            case 5:
                return BulletType.StickyBomb;
            case 6:
                return BulletType.GhostBullet;
            case 7:
                return BulletType.BulletDeathParticles;
            default:
                return BulletType.PlayerBullet;
        }
    }

    // Explicit cast to the tools array type.
    public BoxType GetBoxTypeByIndex(int index)
    {
        // Maps a section position in gameBuild[1] to a box type; any index outside 0 to 26 falls
        // back to Wooden.
        switch (index)
        {
            case 0:
                return BoxType.Wooden;
            case 1:
                return BoxType.LargeWooden;
            case 2:
                return BoxType.Metal;
            case 3:
                return BoxType.LargeMetal;
            case 4:
                return BoxType.Growing;
            case 5:
                return BoxType.Black;
            case 6:
                return BoxType.LargeBlack;
            case 7:
                return BoxType.Ice;
            case 8:
                return BoxType.LargeIce;
            case 9:
                return BoxType.Gold;
            case 10:
                return BoxType.SpawnGreen;
            case 11:
                return BoxType.SpawnBlue;
            case 12:
                return BoxType.SpawnRed;
            case 13:
                return BoxType.SpawnBlack;
            case 14:
                return BoxType.SpawnGold;
            case 15:
                return BoxType.Green;
            case 16:
                return BoxType.Shrinking;
            case 17:
                return BoxType.Splitting;
            case 18:
                return BoxType.Metal2;
            case 19:
                return BoxType.Metal3;
            case 20:
                return BoxType.Metal4;
            case 21:
                return BoxType.Metal5;
            case 22:
                return BoxType.Balloon;
            case 23:
                return BoxType.Bat;
            case 24:
                return BoxType.BatV2;
            case 25:
                return BoxType.BalloonV2;
            case 26:
                return BoxType.FloatyTank;
            default:
                return BoxType.Wooden;
        }
    }

    // Explicit cast to the tools array type.
    public ItemType GetItemTypeByIndex(int index)
    {
        // Maps a section position in gameBuild[2] to an item type; any index outside 0 to 7 falls
        // back to Cash.
        switch (index)
        {
            case 0:
                return ItemType.Cash;
            case 1:
                return ItemType.Key;
            case 2:
                return ItemType.Bomb;
            case 3:
                return ItemType.Frenzy;
            case 4:
                return ItemType.Multiplier;
            case 5:
                return ItemType.Nuke;
            case 6:
                return ItemType.Time;
            case 7:
                return ItemType.SuperCash;
            default:
                return ItemType.Cash;
        }
    }

    // Explicit cast to the tools array type.
    public LevelObjectType GetLevelObjectTypeByIndex(int index)
    {
        // Maps a section position in gameBuild[3] to a level object type; any index outside 0 to 9
        // falls back to Floor.
        switch (index)
        {
            case 0:
                return LevelObjectType.Floor;
            case 1:
                return LevelObjectType.Door;
            case 2:
                return LevelObjectType.SpinningBlade;
            case 3:
                return LevelObjectType.RaisedFloor;
            case 4:
                return LevelObjectType.Barrier;
            case 5:
                return LevelObjectType.Bridge;
            case 6:
                return LevelObjectType.Platform;
            case 7:
                return LevelObjectType.Sign;
            case 8:
                return LevelObjectType.Wall;
            case 9:
                return LevelObjectType.WallHalf;
            default:
                return LevelObjectType.Floor;
        }
    }

    // Explicit cast to the tools array type.
    public UpgradeType GetStoreObjectTypeByIndex(int index)
    {
        // Maps a section position in gameBuild[4] to an upgrade type; any index outside 0 to 17
        // falls back to Instagib.
        switch (index)
        {
            case 0:
                return UpgradeType.Instagib;
            case 1:
                return UpgradeType.DoubleStrike;
            case 2:
                return UpgradeType.ComboKing;
            case 3:
                return UpgradeType.Homerun;
            case 4:
                return UpgradeType.Baseballs;
            case 5:
                return UpgradeType.Energize;
            case 6:
                return UpgradeType.BurstFire;
            case 7:
                return UpgradeType.BouncingBullets;
            case 8:
                return UpgradeType.MeteorBullets;
            case 9:
                return UpgradeType.PowerShot;
            case 10:
                return UpgradeType.SuperCharge;
            case 11:
                return UpgradeType.StickyGrenades;
            case 12:
                return UpgradeType.Armor;
            case 13:
                return UpgradeType.MoveSpeed;
            case 14:
                return UpgradeType.ActionSpeed;
            case 15:
                return UpgradeType.MaxDamage;
            case 16:
                return UpgradeType.AmmoClip;
            case 17:
                return UpgradeType.Magnet;
            default:
                return UpgradeType.Instagib;
        }
    }

    // Explicit cast to the tools array type.
    public EnemyType GetEnemyTypeByIndex(int index)
    {
        // Maps a section position in gameBuild[5] to an enemy type; any index outside 0 to 4 falls
        // back to Green.
        switch (index)
        {
            case 0:
                return EnemyType.Green;
            case 1:
                return EnemyType.Blue;
            case 2:
                return EnemyType.Red;
            case 3:
                return EnemyType.Black;
            case 4:
                return EnemyType.Gold;
            default:
                return EnemyType.Green;
        }
    }

    /// <summary>
    /// Creates the save folder if needed, then File.Create creates or truncates settings.data and
    /// the current pause-menu values are written as one JSON object. LoadDefaults calls this, so a
    /// new default file is written whenever no readable one exists.
    /// </summary>
    public void SaveData()
    {
        if (!directorySaveExist)
        {
            Directory.CreateDirectory(dataPath + savePath);
        }

        StreamWriter writer = new StreamWriter(File.Create(dataPath + savePath + SAVE_FILE + FILE_EXTENSION));

        // Values come from the live UI controls rather than from the last loaded data, so whatever
        // the sliders and toggles show is what gets saved.
        _SettingData.xSensitivity = _pauseManager.xSensitivitySlider.value;
        _SettingData.ySensitivity = _pauseManager.ySensitivitySlider.value;
        _SettingData.musicVol = _pauseManager.musicSlider.value;
        _SettingData.soundVol = _pauseManager.soundFXSlider.value;
        _SettingData.invert = _pauseManager.invertYToggle.isOn;
        _SettingData.mute = _pauseManager.muteToggle.isOn;

        writer.Write(JsonUtility.ToJson(_SettingData));

        writer.Close();
    }

    /// <summary>
    /// Falls back to LoadDefaults when the file is missing or JsonUtility rejects it with
    /// ArgumentException; otherwise pushes the stored values into the pause-menu sliders and
    /// toggles.
    /// </summary>
    public void LoadData()
    {
        if (!File.Exists(dataPath + savePath + SAVE_FILE + FILE_EXTENSION))
        {
            Debug.Log("File does not Exist!, Loading Defaults.");
            LoadDefaults();
            return;
        }

        // ReadAllText sits outside the try, so only the parse failure below is caught.
        string json = File.ReadAllText(dataPath + savePath + SAVE_FILE + FILE_EXTENSION);

        try
        {
            _SettingData = JsonUtility.FromJson<SettingData>(json);
        }
        catch (ArgumentException)
        {
            Debug.Log("File could not be read!, Loading Defaults.");
            LoadDefaults();
            return;
        }

        _pauseManager.xSensitivitySlider.value = _SettingData.xSensitivity;
        _pauseManager.ySensitivitySlider.value = _SettingData.ySensitivity;
        _pauseManager.musicSlider.value = _SettingData.musicVol;
        _pauseManager.soundFXSlider.value = _SettingData.soundVol;
        _pauseManager.invertYToggle.isOn = _SettingData.invert;
        _pauseManager.muteToggle.isOn = _SettingData.mute;
    }

    /// <summary>
    /// Sets the sliders from the start values in gameSettings, turns invert and mute off, then
    /// saves, so a missing or unreadable file is replaced by one holding these defaults.
    /// </summary>
    public void LoadDefaults()
    {
        _pauseManager.xSensitivitySlider.value = _gameManager.gameSettings.startXSensitivity;
        _pauseManager.ySensitivitySlider.value = _gameManager.gameSettings.startYSensitivity;
        _pauseManager.musicSlider.value = _gameManager.gameSettings.musicStartVolume;
        _pauseManager.soundFXSlider.value = _gameManager.gameSettings.soundStartVolume;
        _pauseManager.invertYToggle.isOn = false;
        _pauseManager.muteToggle.isOn = false;

        _gameManager.SaveData();
    }

    /// <summary>
    /// The state properties store into gameSettings, so the Inspector shows them live.
    /// </summary>
    public bool IsLoading
    {
        get { return gameSettings.isLoading; }
        set { gameSettings.isLoading = value; }
    }

    public bool IsGameOver
    {
        get { return gameSettings.isGameOver; }
        set { gameSettings.isGameOver = value; }
    }

    public bool IsPlaying
    {
        get { return gameSettings.isPlaying; }
        set { gameSettings.isPlaying = value; }
    }

    public bool IsPaused
    {
        get { return gameSettings.isPaused; }
        set { gameSettings.isPaused = value; }
    }

    public bool IsContinued
    {
        get { return gameSettings.isContinued; }
        set { gameSettings.isContinued = value; }
    }

    public bool IsTimerActive
    {
        // True while _playerStats reports its timer as not paused.
        get { return !_playerStats.isTimerPaused; }
    }

    public bool IsGameReady
    {
        // Active play means playing, not game over, not loading and not paused; CheckMobileState
        // waits on this.
        get { return !IsGameOver && !IsLoading && IsPlaying && !IsPaused; }
    }

    public bool IsDebug
    {
        get { return gameSettings.enableDebug; }
    }
}
