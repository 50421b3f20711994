using UnityEngine;
using UnityEngine.UI;

public class PauseManager : GameAssets
{
    // ---------------------------------------------------------------------------------
    internal static PauseManager instance;
    public static PauseManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<PauseManager>();
            }
            return instance;
        }
    }
    // ---------------------------------------------------------------------------------
    [SerializeField] private GameObject pauseWindow;
    [SerializeField] private GameObject confirmWindow;
    [Space]
    [SerializeField] private float closebuttonTime;
    [SerializeField] private GameObject closeButton;
    [SerializeField] private GameObject restartButton;
    [SerializeField] private Selectable firstSelected;
    [SerializeField] private Selectable firstSelectedConfirm;

    [Space]
    // Save referneces of option slider gameobject
    public Slider xSensitivitySlider;
    public Slider ySensitivitySlider;
    public Slider musicSlider;
    public Slider soundFXSlider;
    public Toggle invertYToggle;
    public Toggle muteToggle;
    // Save last close button timer state
    private float closebuttonTimer = 0;

    public bool IsMuted
    {
        get { return muteToggle.isOn; }
        set { muteToggle.isOn = value; }
    }
    public bool IsInverted
    {
        get { return invertYToggle.isOn; }
        set { invertYToggle.isOn = value; }
    }

    /// <summary>
    /// Keyboard shortcuts are read only off mobile; the close button timer runs on every platform.
    /// </summary>
    void Update()
    {
        // Ignore if not playing
        if (!_gameManager.IsPlaying || _gameManager.IsGameOver) return;

        if (!MobileActive)
        {
            // Open Pause Menu
            if (Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.P))
            {
                PauseGame();
            }

            // Load Defaults
            if (Input.GetKeyUp(KeyCode.F2))
            {
                _gameManager.LoadDefaults();
            }
        }

        CloseButtonHandler();
    }

    /// <summary>
    /// Reset pause-related variables on Restart
    /// </summary>
    public void Reset()
    {
        ResetCloseButtonState();
        IsPaused = false;
        Time.timeScale = 1.0f;
        OpenPauseWindow(false);
    }

    /// <summary>
    /// Open a commercial break and resume game once completed.
    /// </summary>
    /// <param name="overrideParameter"></param>
    public void PauseGame(bool overrideParameter = false)
    {
        // Ignoring this input while paused leaves the menu open until the close button appears or
        // the game is ready; passing true bypasses the check.
        if (!overrideParameter && IsPaused && !closeButton.activeInHierarchy && !_gameManager.IsGameReady) return;

        ResetCloseButtonState();

        IsPaused = !IsPaused;
        // A time scale of zero freezes scaled time, so the close button countdown must use
        // unscaled time. Resuming restores it in CommercialBreakComplete, after the ad.
        if (IsPaused) Time.timeScale = 0;
        if (IsPaused)
        {
            PokiUnitySDK.Instance.gameplayStop();
            OpenPauseWindow(true);     
        }
        else
        {
            // Resuming runs an ad break first unless ads are blocked or the call is forced; the
            // window closes and gameplay resumes only in the completion callback.
            if (!PokiUnitySDK.Instance.adblocked && !overrideParameter)
            {
                PokiUnitySDK.Instance.commercialBreakCallBack = CommercialBreakComplete;
                PokiUnitySDK.Instance.commercialBreak();
            }
            else
            {
                CommercialBreakComplete();
            }
        }
    }

    /// <summary>
    /// Called after a commercial break has finished to resume the game.
    /// </summary>
    public void CommercialBreakComplete()
    {
        Debug.LogWarning("Commercial Completed");
        Time.timeScale = 1;
        OpenPauseWindow(false);
        PokiUnitySDK.Instance.gameplayStart();
    }
    /// <summary>
    /// Public Mobile-Only method to toggle the pause state.
    /// </summary>
    public void OnMobilePause() => PauseGame();

    /// <summary>
    /// Closing the window always saves data, so every resume path persists the slider and toggle
    /// settings.
    /// </summary>
    public void OpenPauseWindow(bool active)
    {
        // Display pause window and mouse
        _gameManager.SetMouseVisible(active);
        pauseWindow.SetActive(active);
        if (active)
        {
            // Pre-select button of window
            firstSelected.Select();
        }
        else
        {
            // Save updated settings
            _gameManager.SaveData();
        }
        // Close confirm window
        OpenConfirmWindow(false);
    }
    public void OpenConfirmWindow(bool active)
    {
        confirmWindow.SetActive(active);
        // The restart button is hidden while the confirm window is shown, so a restart cannot be
        // started twice.
        restartButton.SetActive(!active);
        if (active)
        {
            // Pre-select button of window
            firstSelectedConfirm.Select();
        }
    }

    /// <summary>
    /// The countdown runs only while paused and the button is hidden, and stops once the button is
    /// shown.
    /// </summary>
    void CloseButtonHandler()
    {
        if (closeButton.activeInHierarchy || !IsPaused)
        {
            return;
        }

        // Update Timer
        closebuttonTimer -= unscaledDeltaTime;
        // Clamp
        closebuttonTimer = Mathf.Clamp(closebuttonTimer, 0, closebuttonTime);

        // Display Button
        if (closebuttonTimer == 0)
        {
            closeButton.SetActive(true);
        }
    }

    /// <summary>
    /// Nuke current level in favor of a new one.
    /// </summary>
    public void RestartGame()
    {
        // Passing true unpauses without an ad break before the title screen is loaded.
        PauseGame(true);
        _gameManager.StartTitle();
    }
    public bool IsPaused
    {
        get { return _gameManager.IsPaused; }
        set { _gameManager.IsPaused = value; }
    }
    private void ResetCloseButtonState()
    {
        closeButton.SetActive(false);
        // Reset Timer
        closebuttonTimer = closebuttonTime;
    }
    /// <summary>
    /// Setting the slider value keeps the UI in step when values are applied from code, such as
    /// loaded settings.
    /// </summary>
    public void SetSensitivityX(float value)
    {
        xSensitivitySlider.value = value;
        _playerMovement.SensitivityX = value;
    }
    public void SetSensitivityY(float value)
    {
        ySensitivitySlider.value = value;
        _playerMovement.SensitivityY = value;
    }
    public void SetMusicVol(float value)
    {
        musicSlider.value = value;
        _audioManager.SetVolume("MUSIC", value);
    }
    public void SetSoundVol(float value)
    {
        soundFXSlider.value = value;
        _audioManager.SetVolume("SOUND", value);
    }
}
