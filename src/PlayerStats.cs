/*
 * Keeps the player's cash, score, level and remaining time, and writes them to HUD text, with
 * localized level and combo strings refreshed through StringChanged callbacks. StartLevelTimer
 * starts a coroutine that counts the time down, pulses and recolors the timer text, plays warning
 * and countdown sounds, and raises OnTimerRanOut at zero. Hits from enemies and spinning hazards
 * push the player and take away time unless armor absorbs them. A short window after each hit
 * ignores further damage. Update, gated on game readiness, fades the hit flash, ticks that window,
 * eases the shown score and drains the combo meter.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using System.Text;

public class PlayerStats : GameAssets, IRespawnable
{
    private static PlayerStats instance;
    public delegate void TimerRanOutHandler();
    /// <summary>
    /// Static, so listeners subscribe without a reference to this component; it is raised only from
    /// the timer coroutine, and only while the game manager reports ready.
    /// </summary>
    public static event TimerRanOutHandler OnTimerRanOut;

    [Header("PlayerImpact")]
    public float impactForce;

    [Space]
    [Header("GameTimer")]
    [SerializeField]
    private Animator _timeTextAnimator;

    [Space]
    public Stat statData;
    [System.Serializable]
    public struct Stat
    {
        [Header("Stats")]
        public int cash;
        public double score;
        public int level;
        public int boxes;
        /// <summary>
        /// Seconds left: the coroutine lowers it and clamps it at zero, while damage and
        /// AddTimerTime change it directly.
        /// </summary>
        public float remainingTime;
    }

    [Space]
    public UIStat statUI;

    [System.Serializable]
    public struct UIStat
    {
        public Text cashText, scoreText, remainingTimeText, levelText;
        public LocalizedString levelLocalizedString;
        public Image comboFillBar;
        public GameObject comboObject;
        public Text comboText;
        public LocalizedString comboLocalizedString;

        [Space]
        public Image flashUI;
        public float flashSpeed;
    }


    [Space]
    public float gameTimeFlashSpeed = 2.0f;

    /// <summary>
    /// Each formatter clears and reuses its own builder, so one formatter's result is not
    /// overwritten by another's.
    /// </summary>
    readonly StringBuilder stringBuilder = new StringBuilder();
    readonly StringBuilder scoreSb = new StringBuilder();
    readonly StringBuilder timeSb = new StringBuilder();

    public float popOutScale = 2f; // The scale factor to pop out to
    public float popOutSpeed = 2f; // The speed of scaling the object up and down

    readonly WaitForEndOfFrame endofFrame = new WaitForEndOfFrame();

    /// <summary>
    /// While set, the coroutine still redraws the timer but stops taking away time and playing
    /// countdown sounds.
    /// </summary>
    [HideInInspector]
    public bool isTimerPaused;


    #region Main Functions
    private IEnumerator timerRoutine;

    internal static PlayerStats Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<PlayerStats>();
            }
            return instance;
        }
    }

    #region Unity Functions
    private void Awake()
    {
        instance = this;
        // Remembers the inspector color, so the timer and score text can return to it after the
        // red warning or the cyan multiplier tint.
        currentTextColor = statUI.remainingTimeText.color;
    }

    private void OnEnable()
    {

        // One-element argument arrays; later code replaces index 0 and calls RefreshString, which
        // hands the formatted text to the handlers.
        statUI.levelLocalizedString.Arguments = new object[] { statData.level };
        statUI.levelLocalizedString.StringChanged += UpdateLevelText;

        statUI.comboLocalizedString.Arguments = new object[] { _upgradeManager.comboMultiplier };
        statUI.comboLocalizedString.StringChanged += UpdateComboText;
    }

    private void OnDisable()
    {
        // Matches the subscriptions in OnEnable, so enabling again does not add duplicate
        // handlers.
        statUI.levelLocalizedString.StringChanged -= UpdateLevelText;
        statUI.comboLocalizedString.StringChanged -= UpdateComboText;
    }

    private void Update()
    {
        if (!_gameManager.IsGameReady) return;

        Flash();
        UpdateDamageTime();
        UpdateScore();
        UpdateCombo();
    }

    #endregion
    #region Reset
    public void Reset()
    {
        // Stops the running countdown with any other coroutine, so a timer from the previous run
        // cannot raise OnTimerRanOut later.
        StopAllCoroutines();
        timerActive = false;
        SetTimerPause(false);

        totalScore = 0;

        statData.level = 0;
        statData.score = 0;
        // A new run starts with 500 cash and level index 1, which stores level 0.
        statData.cash = 500;
        statData.remainingTime = 0;
        statData.boxes = 0;
        ResetCombo();

        UpdateLevelIndex(1, true);
        SetFlashInactive();
        SetTimeTextAnimation(false);

        statUI.cashText.text = "$" + StringConversion(statData.cash);
        statUI.remainingTimeText.color = currentTextColor;
        statUI.remainingTimeText.text = GameTimerFormat(0, 0, 0);
        statUI.scoreText.text = ScoreConversion(totalScore);
        statUI.comboFillBar.fillAmount = Map(comboTimer, 0, 100, 0, 1);
        statUI.comboObject.SetActive(false);
        ResetCountDown();
        SetScoreTextColor();
    }
    #endregion

    #region Hunting

    void OnCollisionEnter(Collision collision)
    {
        if (collision.collider)
        {
            if (collision.gameObject.TryGetComponent<Enemy>(out Enemy enemy))
            {
                if (enemy.IsDead) return;
                // Points from the hazard to the player, so the impact pushes the player away.
                Vector3 direction = transform.position - enemy.transform.position;

                enemy.IsBumped = true;
                ApplyImpactForce(direction);

                // Black enemies cost 2.5 seconds and others 0.5; nothing is taken during the
                // damage window.
                float damageTime = enemy.enemyTypeData.enemyType == EnemyType.Black ? 2.5f : 0.5f;
                TakeTimerDamage(damageTime);
            }

            if (collision.gameObject.TryGetComponent<SpinningBlade>(out SpinningBlade spinBlade))
            {
                Vector3 direction = transform.position - spinBlade.transform.position;
                ApplyImpactForce(direction);
                float damageTime = 5f;
                TakeTimerDamage(damageTime);
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.TryGetComponent<SpinningTrigger>(out SpinningTrigger spinTrig))
        {
            Vector3 direction = transform.position - spinTrig.transform.position;
            ApplyImpactForce(direction);
            float damageTime = 5f;
            TakeTimerDamage(damageTime);
        }
    }

    public void SetTimeTextAnimation(bool active)
    {
        statUI.remainingTimeText.enabled = active;
        _timeTextAnimator.enabled = active;
        // Rebind restarts the animator from its default state when the text comes back.
        if (active) _timeTextAnimator.Rebind();
    }
    void Flash()
    {
        if (!flashActive) return;
        // flashTimer starts at 1 and is used as alpha. Example: flashSpeed 2 fades the overlay out
        // after 0.5 units of deltaTime, then disables it.
        flashTimer -= deltaTime * statUI.flashSpeed;
        flashTimer = Mathf.Clamp01(flashTimer);
        float alpha = Mathf.Lerp(0f, 1f, flashTimer);
        statUI.flashUI.color = new Color(flashColor.r, flashColor.g, flashColor.b, alpha);
        if (flashTimer == 0)
            SetFlashInactive();
    }
    #endregion

    #region Hub

    public void SetFlashActive(Color color)
    {
        flashColor = color;
        statUI.flashUI.color = flashColor;
        statUI.flashUI.enabled = true;
        flashTimer = 1;
        flashActive = true;
    }
    public void SetFlashInactive()
    {
        statUI.flashUI.enabled = false;
        flashActive = false;
    }

    private void UpdateLevelText(string value) => statUI.levelText.text = value;


    private bool flashActive, timerActive, comboActive;
    private Color flashColor, currentTextColor;
    double totalScore;
    float comboTimer, flashTimer;
    [SerializeField]
    float comboDecrease;
    float comboIncrease;
    public void UpdateLevelIndex(int levelIndex = 1, bool reset = false)
    {
        // The stored level is one below the index: index 3 stores 2, and reset always stores 0.
        statData.level = reset ? 0 : levelIndex - 1;
        statUI.levelLocalizedString.Arguments[0] = statData.level;
        statUI.levelLocalizedString.RefreshString();
    }

    public void AddPlayerCash(int amount)
    {
        statData.cash += amount;
        statUI.cashText.text = "$" + StringConversion(statData.cash);
    }

    public void RemovePlayerCash(int amount)
    {
        statData.cash -= amount;
        // Cash never goes below zero, even when the amount is larger than the balance.
        if (statData.cash < 0) statData.cash = 0;
        statUI.cashText.text = "$" + StringConversion(statData.cash);
    }

    public bool CheckIfEnoughCash(int amount)
    {
        return statData.cash >= amount;
    }

    public void AddPlayerScore(int amount)
    {
        // With the Multiplier power active, 100 points add 100 times multiplierAmount.
        int multiplier = _upgradeManager.powers[(int)PowerType.Multiplier].active ? _gameManager.gameSettings.multiplierAmount : 1;
        // Only the target changes here; UpdateScore moves the shown score toward it.
        statData.score += amount * multiplier;
    }

    public void SetScoreTextColor()
    {
        Color newColor = _upgradeManager.powers[(int)PowerType.Multiplier].active ? Color.cyan : currentTextColor;
        if (statUI.scoreText.color != newColor) statUI.scoreText.color = newColor;
    }

    public void RemovePlayerScore(int amount)
    {
        statData.score -= amount;
        if (statData.score < 0) statData.score = 0;
        // The shown score snaps to the new value, because UpdateScore only counts upward.
        totalScore = statData.score;
        statUI.scoreText.text = ScoreConversion(totalScore);
    }

    public void SetTimerPause(bool isPaused)
    {
        isTimerPaused = isPaused;
    }

    public void StartLevelTimer(float time)
    {
        SetTimerPause(false);
        statData.remainingTime = time;
        // Only one countdown runs; a new level replaces the previous coroutine.
        if (timerRoutine != null) StopCoroutine(timerRoutine);
        timerRoutine = GameTimer();
        _ = StartCoroutine(timerRoutine);
        // Re-arms the 15-second voice line and the countdown sounds.
        ResetCountDown();
        timerActive = true;
    }

    public void AddTimerTime(float amount)
    {
        statData.remainingTime += amount;
    }
    float damageTimer;
    bool wasDamaged;
    float damageTime => _gameManager.gameSettings.playerDamageTime;
    void UpdateDamageTime()
    {
        if (!wasDamaged) return;

        damageTimer -= deltaTime;
        damageTimer = Mathf.Clamp(damageTimer, 0f, damageTime);
        if (damageTimer == 0f) wasDamaged = false;
    }

    void UpdateCombo()
    {
        if (!comboActive) return;
        // Drain speed grows with each combo step. Example: comboDecrease 10 with comboIncrease 2
        // removes 20 per unit of deltaTime.
        comboTimer -= deltaTime * comboDecrease * comboIncrease;
        float comboMaxMultiplier = ComboMaxMultiplier;
        // Filling past 100 raises the multiplier by 0.05. Below the cap, the bar restarts at 50
        // and drains faster; at the cap, the multiplier is capped and the bar held at 100.
        if (comboTimer > 100)
        {
            _upgradeManager.comboMultiplier += 0.05f;
            if (_upgradeManager.comboMultiplier > comboMaxMultiplier)
            {
                _upgradeManager.comboMultiplier = comboMaxMultiplier;
                comboTimer = 100;
            }
            else
            {
                comboTimer = 50;
                comboIncrease++;
            }
        }
        else if (comboTimer < 0 && _upgradeManager.comboMultiplier > 1)
        {
            // Emptying with a multiplier above 1 refills the bar and lowers the multiplier by 0.05
            // and the drain factor by one, neither going below 1.
            comboTimer = 100;
            _upgradeManager.comboMultiplier -= 0.05f;
            if (_upgradeManager.comboMultiplier < 1) _upgradeManager.comboMultiplier = 1;
            comboIncrease--;
            if (comboIncrease < 1) comboIncrease = 1;
        }
        else if (comboTimer < 0 && _upgradeManager.comboMultiplier < 1.1f)
        {
            // Emptying with a multiplier under 1.1 ends the combo and hides its UI.
            ResetCombo();
        };

        statUI.comboFillBar.fillAmount = Map(comboTimer, 0, 100, 0, 1);
        statUI.comboLocalizedString.Arguments[0] = _upgradeManager.comboMultiplier;
        statUI.comboLocalizedString.RefreshString();
    }

    void UpdateComboText(string value) => statUI.comboText.text = value;



    public void ResetCombo()
    {
        comboIncrease = 1;
        comboTimer = 0;
        statUI.comboObject.SetActive(false);
        _upgradeManager.comboMultiplier = 1;
        comboActive = false;
    }

    public void AddComboTime(float seconds)
    {
        // Combo time only builds up while the melee weapon is equipped.
        if (!_meleeWeapon.IsEquipped) return;
        if (!statUI.comboObject.activeInHierarchy) statUI.comboObject.SetActive(true);
        comboActive = true;
        comboTimer += seconds;
    }

    void UpdateScore()
    {
        SetScoreTextColor();
        if (totalScore < statData.score)
        {
            // Closes a tenth of the remaining gap each frame. Example: a gap of 500 adds 50, then
            // 45, then 40.5.
            double diff = (statData.score - totalScore) / 10;
            if (diff == 0) diff = 1;
            totalScore += diff;
            statUI.scoreText.text = ScoreConversion(totalScore);
        }
    }

    string ScoreConversion(double score)
    {

        if (scoreSb.Length > 0) scoreSb.Clear();

        // The format also rounds to a whole number using the current culture's separators, so
        // 1234567.6 shows as 1,234,568 under a culture that groups with commas.
        scoreSb.Append(string.Format("{0:#,###0}", score)); // Does the thousand comma
        return scoreSb.ToString();
    }

    string StringConversion(int val)
    {

        if (stringBuilder.Length > 0) stringBuilder.Clear();

        stringBuilder.Append(val);
        return stringBuilder.ToString();
    }

    string GameTimerFormat(int min, int sec, int mil)
    {

        if (timeSb.Length > 0) timeSb.Clear();

        // Example: 1, 5 and 7 format as "1:05:07".
        timeSb.Append(string.Format("{0:0}:{1:00}:{2:00}", min, sec, mil));
        return timeSb.ToString();
    }

    IEnumerator GameTimer()
    {
        // counter holds the next pop threshold in tens of seconds. Example: 60 seconds gives 6, so
        // pops come below 50, then below 40, and so on.
        float counter = statData.remainingTime / 10;
        bool popOut = false;
        float currentScale = 1;
        while (true)
        {
            // The animator runs only while it is outside its idle state.
            _timeTextAnimator.enabled = !_timeTextAnimator.GetCurrentAnimatorStateInfo(0).IsName("TimeTextIdle");

            if (popOut)
            {
                currentScale = popOutScale;
                popOut = false;
            }

            // A pop snaps the scale to popOutScale, and it then shrinks back to 1 at popOutSpeed
            // per deltaTime. Example: 2 and 2 return to 1 after 0.5.
            currentScale -= deltaTime * popOutSpeed;
            currentScale = Mathf.Clamp(currentScale, 1f, popOutScale);
            statUI.remainingTimeText.rectTransform.localScale = new Vector2(currentScale, currentScale);

            int minutes = Mathf.FloorToInt(statData.remainingTime / 60);
            int seconds = Mathf.FloorToInt(statData.remainingTime % 60);
            // The third field holds hundredths: 75.437 seconds gives 1, 15 and 43.
            int milliseconds = Mathf.FloorToInt((statData.remainingTime * 100) % 100);
            bool timeAlmostUp = statData.remainingTime <= 11;
            // At 11 seconds or less, the threshold moves by 0.1 tens, so pops come each second.
            // Example: counter 1 pops below 9, then below 8.
            if (statData.remainingTime < (counter * 10) - (timeAlmostUp ? 1 : 10))
            {
                popOut = true;
                counter -= timeAlmostUp ? 0.1f : 1;
            };

            // At 11 seconds or less, the text swings between its original color and red, one full
            // swing every 2/gameTimeFlashSpeed of time.
            Color mixColor = Color.Lerp(currentTextColor, Color.red, Mathf.PingPong(time * gameTimeFlashSpeed, 1));
            statUI.remainingTimeText.color = timeAlmostUp ? mixColor : currentTextColor;


            statUI.remainingTimeText.text = GameTimerFormat(minutes, seconds, milliseconds);

            if (!isTimerPaused)
            {
                statData.remainingTime -= deltaTime;
                // The voice line plays once, until ResetCountDown clears timeRunningOut.
                if (statData.remainingTime <= 15 && !timeRunningOut)
                {
                    _audioManager.PlaySoundFX(SFXType.VO_TimeAlmostUp);
                    timeRunningOut = true;
                }

                // countDown starts at 10, and each cue fires once time falls to countDown+1. At 11
                // seconds it plays 10, at 10 it plays 9, and so on down to 0; after that countDown
                // is -1 and no more cues play.
                if (statData.remainingTime > 0 && statData.remainingTime <= 11 && countDown > -1 && statData.remainingTime <= countDown + 1)
                {
                    _audioManager.PlayCountDownSFX(countDown);
                    countDown--;
                }
            }

            //Clamps the time so it doesn't go below 0
            statData.remainingTime = Mathf.Clamp(statData.remainingTime, 0, float.PositiveInfinity);

            if (statData.remainingTime == 0)
            {
                timerActive = false;

                // Stops without raising OnTimerRanOut once the game is no longer ready.
                if (!_gameManager.IsGameReady) break;
                OnTimerRanOut?.Invoke();
                break;
            }
            yield return endofFrame;
        }
        // Runs after either break, so the display ends at 0:00:00.
        statUI.remainingTimeText.text = GameTimerFormat(0, 0, 0);
    }
    #endregion
    #region Stats

    public void TakeTimerDamage(float seconds)
    {
        if (wasDamaged) return;
        // Armor absorbs the whole hit: one armor upgrade is removed, the flash is white, no time
        // is lost and no damage window starts.
        if (_upgradeManager.ArmorLevel > 0)
        {
            _playerStats.SetFlashActive(Color.white);
            _upgradeManager.RemoveUpgrade(UpgradeType.Armor);
            _audioManager.PlaySoundFX(SFXType.ArmorDamage);
            return;
        }
        _audioManager.PlaySoundFX(SFXType.playerDamage);
        _playerStats.SetFlashActive(Color.red);
        statData.remainingTime -= seconds;
        damageTimer = damageTime;
        wasDamaged = true;
    }
    #endregion

    #endregion

    #region Utility Functions

    public Vector3 PlayerPosition => transform.position;
    public Vector3 directionalImpact;

    public void ApplyImpactForce(Vector3 direction, float force = 0, float mass = 0)
    {
        // Any force below 1, including the default 0, falls back to impactForce.
        if (force < 1) force = impactForce;
        _playerMovement._ImpactReciever.AddImpact(direction, force, mass);
    }

    float ComboMaxMultiplier => MaxMultiplier();
    float MaxMultiplier()
    {
        int level = _upgradeManager.ComboKingLevel;
        float multiplier = _gameManager.gameSettings.maxMultiplierBase;
        // Example: maxMultiplierBase 2, maxComboBase 0.5 and ComboKing level 2 give a cap of 3;
        // level 0 or below gives the base.
        return level <= 0 ? multiplier : multiplier + (_gameManager.gameSettings.maxComboBase * level);
    }
    int countDown = 10;
    public void ResetCountDown()
    {
        timeRunningOut = false;
        countDown = 10;
    }

    public void IRespawnHandler()
    {
        Debug.Log(LevelGenerator.Instance.SafeRespawnPoint);
        // The controller is disabled around the move so it does not override the teleport, then
        // enabled again.
        var characterController = GetComponent<CharacterController>();
        characterController.enabled = false;
        transform.position = LevelGenerator.Instance.SafeRespawnPoint;
        characterController.enabled = true;
    }
    public bool IsTimerActive => timerActive;
    bool timeRunningOut;
    #endregion
}
