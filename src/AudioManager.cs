/*
 * Plays the game's music and pooled sound effects and keeps their mute state in step with ads and
 * the pause menu. Two music sources are crossfaded: FadeMusic only records a direction and a
 * duration, and MusicUpdate moves both volumes each frame until one reaches 0 and the other 1.
 * Effects are drawn at random from per-type clip arrays onto a free pooled AudioSource, routed to
 * a mixer group by name, and capped per clip by CheckSoundLimit. A pooled source counts as free
 * only after SoundUpdate has cleared the clip of a finished source, so a null clip is the shared
 * marker of availability.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : GameAssets
{
    /// <summary>
    /// Cached singleton; Instance fills it on first use with a scene search, and searches again on
    /// each access while none is found.
    /// </summary>
    internal static AudioManager instance;
    public AudioMixer mixer;

    private bool isMute, gameMuted;

    public static AudioManager Instance
    {
        get
        {
            if (!instance) { instance = FindObjectOfType<AudioManager>(); }
            return instance;
        }
    }

    [Space, Header("Music Settings")]
    [SerializeField] private AudioSource musicSrcMain;
    [SerializeField] private AudioSource musicSrcAlt;
    [Space]
    [SerializeField] private AudioClip tutorialMusic;
    [SerializeField] private AudioClip levelMusic;
    [SerializeField] private AudioClip storeMusic;

    [Space, Header("Sound Settings")]
    [SerializeField] private Transform soundPool;
    [SerializeField] private GameObject soundPrefab;
    /// <summary>
    /// Pooled effect sources; a source that is not playing and holds no clip is handed out by
    /// PooledSoundAudio, and the list grows only when the pool manager allows expansion.
    /// </summary>
    [SerializeField] private List<AudioSource> soundPoolSource = new List<AudioSource>();
    /// <summary>
    /// Number of pooled sources that may hold the same clip; reaching it makes CheckSoundLimit
    /// silence all of them before the next copy plays.
    /// </summary>
    [SerializeField] private int soundFXLimit = 5;

    [Space, Header("Sound Clips")]
    [SerializeField] private AudioClip[] boxBreakClips;
    [SerializeField] private AudioClip[] boxHitClips;
    [SerializeField] private AudioClip[] itemPickupClips;
    [SerializeField] private AudioClip[] itemPickupKeyClips;
    [SerializeField] private AudioClip[] VO_FrenzyClips;
    [SerializeField] private AudioClip[] VO_KeyFoundClips;
    [SerializeField] private AudioClip[] VO_MultiplierClips;
    [SerializeField] private AudioClip[] VO_NukeClips;
    [SerializeField] private AudioClip[] VO_TimerClips;
    [SerializeField] private AudioClip[] VO_TimeAlmostUpClips;
    [SerializeField] private AudioClip[] batSwooshClips;
    [SerializeField] private AudioClip[] chainLightningClips;
    [SerializeField] private AudioClip[] blasterShotClips;
    [SerializeField] private AudioClip[] grenadeClips;
    [SerializeField] private AudioClip[] reloadClips;
    [SerializeField] private AudioClip[] playerDamageClips;
    [SerializeField] private AudioClip[] VO_BoxEmClips;
    [SerializeField] private AudioClip[] armorDamageClips;
    [SerializeField] private AudioClip[] enemyHitClips;
    [SerializeField] private AudioClip[] itemPurchaseClips;
    [SerializeField] private AudioClip[] instagibHitClips;
    [SerializeField] private AudioClip[] bombExplodeClips;
    [SerializeField] private AudioClip[] burstFireShotClips;
    [SerializeField] private AudioClip[] spinningBladeImpactClips;
    [SerializeField] private AudioClip[] boxForceFieldClips;
    [SerializeField] private AudioClip[] VO_countDownClips;
    [SerializeField] private AudioClip[] VO_UpgradeMaxedClips;
    [SerializeField] private AudioClip[] VO_GameOverClips;
    [SerializeField] private AudioClip[] VO_ExpensiveClips;
    [SerializeField] private AudioClip[] batWaveClips;
    [SerializeField] private AudioClip[] arrowBeepClips;
    [SerializeField] private AudioClip[] VO_CashClips;
    [SerializeField] private AudioClip[] VO_BombClips;

    /// <summary>
    /// Scratch list reused by CheckSoundLimit and cleared at the start of each check.
    /// </summary>
    private List<AudioSource> gatheredSounds = new List<AudioSource>();

    /// <summary>
    /// Holds the array chosen by the last PlaySoundFX call and starts empty, so an SFXType with no
    /// case in the switch reuses the previous call's clips, or plays nothing on a first call.
    /// </summary>
    private AudioClip[] clips = new AudioClip[0];

    public AudioMixerGroup[] audioMixerGroups
    {
        get
        {
            // SetMixerGroup treats indexes 0, 1 and 2 of these matches as the master, music and
            // sound groups.
            return mixer.FindMatchingGroups("Master");
        }
    }


    private void Awake()
    {
        DeactivateAllPooledSounds();
    }

    private void Start()
    {
        LevelGenerator.OnRoomEntered += this.OnRoomEntered;
    }

    public void Reset()
    {
        DeactivateAllPooledSounds();
    }

    /// <summary>
    /// Update runs even while Time.timeScale is 0, so muting and fades still advance during an ad
    /// break.
    /// </summary>
    private void Update()
    {
        MuteUpdate();
        MusicUpdate();
        SoundUpdate();
    }

    /// <summary>
    /// Muted while an ad shows or the pause manager reports mute. Sources are written only when the
    /// state flips, and IsMuted is updated too, which PlaySoundFX checks before playing new
    /// effects.
    /// </summary>
    private void MuteUpdate()
    {
        bool mute = PokiUnitySDK.Instance.isShowingAd || _pauseManager.IsMuted;

        if (isMute != mute)
        {
            musicSrcMain.mute = mute;
            musicSrcAlt.mute = mute;
            foreach (AudioSource source in soundPoolSource)
            {
                source.mute = mute;
            }
            isMute = mute;
            IsMuted = isMute;
        }
    }

    /// <summary>
    /// From level 1 upward the alt source switches to store music. Both sources restart if stopped,
    /// because a finished fade stops the silent one. Standard rooms fade alt up and main down, shop
    /// rooms do the reverse, and other types leave the current fade alone.
    /// </summary>
    private void OnRoomEntered(LevelType levelType)
    {
        if(_playerStats.statData.level > 0 && musicSrcAlt.clip != storeMusic)
            musicSrcAlt.clip = storeMusic;

        if (!musicSrcAlt.isPlaying)
            musicSrcAlt.Play();

        if (!musicSrcMain.isPlaying)
            musicSrcMain.Play();

        switch (levelType)
        {
            case LevelType.Standard:
                FadeMusic(false, 1f);
                break;
            case LevelType.Shop:
                FadeMusic(true, 1f);
                break;
        }
    }

    /// <summary>
    /// With an empty pool this returns before the music is touched. Only playing sources are
    /// stopped and cleared; stopped ones still holding a clip wait for SoundUpdate. Both music
    /// clips are removed, so music needs StartMusic again.
    /// </summary>
    public void DeactivateAllPooledSounds()
    {
        if (soundPoolSource.Count < 1) { return; }
        for (int i = 0; i < soundPoolSource.Count; i++)
        {
            foreach (AudioSource source in soundPoolSource)
            {
                if (source.isPlaying)
                {
                    source.Stop();
                    source.clip = null;
                }
            }
        }
        musicSrcAlt.Stop();
        musicSrcAlt.clip = null;

        musicSrcMain.Stop();
        musicSrcMain.clip = null;
    }

    /// <summary>
    /// Frees finished sources by nulling their clip; a looping source keeps playing and so stays
    /// taken.
    /// </summary>
    private void SoundUpdate()
    {
        foreach (AudioSource source in soundPoolSource)
        {
            if (!source.isPlaying)
                source.clip = null;
        }
    }

    /// <summary>
    /// Picks the countdown clip by index, not at random, and skips the loading, IsMuted and
    /// per-clip limit checks of PlaySoundFX; an index outside VO_countDownClips throws.
    /// </summary>
    public void PlayCountDownSFX(int index, string mixerGroup = "SOUND", bool loop = false,
    int priority = 128, float volume = 1, float pitch = 1)
    {
        AudioSource source = PooledSoundAudio();
        if (!source) { return; }
        SetMixerGroup(source, mixerGroup);
        source.clip = VO_countDownClips[index];
        source.mute = isMute;
        source.loop = loop;
        source.priority = priority;
        source.volume = volume;
        source.pitch = pitch;
        source.Play();
    }

    public void PlaySoundFX(SFXType type, string mixerGroup = "SOUND", bool loop = false, 
        int priority = 128, float volume = 1, float pitch = 1)
    {
        if (_gameManager.IsLoading || IsMuted) { return; }
        switch (type)
        {
            case SFXType.BoxBreak:
                clips = boxBreakClips;
                break;
            case SFXType.BoxHit:
                clips = boxHitClips;
                break;
            case SFXType.ItemPickup:
                clips = itemPickupClips;
                break;
            case SFXType.ItemPickupKey:
                clips = itemPickupKeyClips;
                break;
            case SFXType.VO_Frenzy:
                clips = VO_FrenzyClips;
                break;
            case SFXType.VO_KeyFound:
                clips = VO_KeyFoundClips;
                break;
            case SFXType.VO_Multiplier:
                clips = VO_MultiplierClips;
                break;
            case SFXType.VO_Nuke:
                clips = VO_NukeClips;
                break;
            case SFXType.VO_Timer:
                clips = VO_TimerClips;
                break;
            case SFXType.VO_TimeAlmostUp:
                clips = VO_TimeAlmostUpClips;
                break;
            case SFXType.BatSwoosh:
                clips = batSwooshClips;
                break;
            case SFXType.ChainLightning:
                clips = chainLightningClips;
                break;
            case SFXType.BlasterShot:
                clips = blasterShotClips;
                break;
            case SFXType.Grenade:
                clips = grenadeClips;
                break;
            case SFXType.Reload:
                clips = reloadClips;
                break;
            case SFXType.playerDamage:
                clips = playerDamageClips;
                break;
            case SFXType.ArmorDamage:
                clips = armorDamageClips;
                break;
            case SFXType.EnemyHit:
                clips = enemyHitClips;
                break;
            case SFXType.ItemPurchased:
                clips = itemPurchaseClips;
                break;
            case SFXType.InstagibHit:
                clips = instagibHitClips;
                break;
            case SFXType.BombExplode:
                clips = bombExplodeClips;
                break;
            case SFXType.BurstFireShot:
                clips = burstFireShotClips;
                break;
            case SFXType.SpinnerHit:
                clips = spinningBladeImpactClips;
                break;
            case SFXType.BoxField:
                clips = boxForceFieldClips;
                break;
            case SFXType.VO_BoxEm:
                clips = VO_BoxEmClips;
                break;
            case SFXType.VO_CountDown:
                clips = VO_countDownClips;
                break;
            case SFXType.VO_UpgradeMax:
                clips = VO_UpgradeMaxedClips;
                break;
            case SFXType.VO_GameOver:
                clips = VO_GameOverClips;
                break;
            case SFXType.VO_Expensive:
                clips = VO_ExpensiveClips;
                break;
            case SFXType.BatWave:
                clips = batWaveClips;
                break;
            case SFXType.ArrowBeep:
                clips = arrowBeepClips;
                break;
            case SFXType.VO_Cash:
                clips = VO_CashClips;
                break;
            case SFXType.VO_Bomb:
                clips = VO_BombClips;
                break;
        }

        if (clips.Length < 1) { return; }
        // With every source busy and no pool growth allowed, the effect is skipped.
        AudioSource source = PooledSoundAudio();
        if (!source) { return; }
        SetMixerGroup(source, mixerGroup);
        // One index serves both the limit check and playback, so the clip counted is the clip
        // played.
        int random = RandomIntRange(0, clips.Length);
        // Runs before the clip is assigned, so the chosen source, whose clip is null, is not
        // counted.
        CheckSoundLimit(clips[random]);
        source.clip = clips[random];
        // Copied here because MuteUpdate only touches sources when the state changes.
        source.mute = isMute;
        source.loop = loop;
        source.priority = priority;
        source.volume = volume;
        source.pitch = pitch;
        source.Play();
    }

    /// <summary>
    /// Maps MASTER, MUSIC and SOUND to groups 0, 1 and 2 and assigns only when different; any other
    /// string keeps the current group. The same source is returned so StartMusic can chain the
    /// call.
    /// </summary>
    private AudioSource SetMixerGroup(AudioSource source, string mixerGroup)
    {
        switch (mixerGroup)
        {
            case "MASTER":
                if (source.outputAudioMixerGroup != audioMixerGroups[0])
                    source.outputAudioMixerGroup = audioMixerGroups[0];
                break;
            case "MUSIC":
                if (source.outputAudioMixerGroup != audioMixerGroups[1])
                    source.outputAudioMixerGroup = audioMixerGroups[1];
                break;
            case "SOUND":
                if (source.outputAudioMixerGroup != audioMixerGroups[2])
                    source.outputAudioMixerGroup = audioMixerGroups[2];
                break;
        }
        return source;
    }

    /// <summary>
    /// Returns the first source neither playing nor holding a clip. If none is free and expansion
    /// is allowed, a prefab copy is made under soundPool and added; a prefab without an AudioSource
    /// leaves that object unregistered and yields null.
    /// </summary>
    private AudioSource PooledSoundAudio()
    {
        if (soundPoolSource.Count > 0)
        {
            foreach (AudioSource source in soundPoolSource)
            {
                if (!source.isPlaying && source.clip == null)
                {
                    return source;
                }
            }
        }

        if (_poolManager.expandPools && soundPrefab)
        {
            GameObject soundObject = Instantiate(soundPrefab, soundPool);
            if (soundObject.TryGetComponent<AudioSource>(out var source))
            {
                soundPoolSource.Add(source);
                return source;
            }
        }
        return null;
    }

    /// <summary>
    /// Counts sources already holding this clip. With soundFXLimit 5, five matching sources are all
    /// stopped and cleared before the sixth copy plays; with four, nothing changes.
    /// </summary>
    private void CheckSoundLimit(AudioClip clip)
    {
        int _matchingClipCount = 0;
        if (gatheredSounds.Count > 0)
            gatheredSounds.Clear();

        foreach (AudioSource source in soundPoolSource)
        {
            if (source.clip == clip)
            {
                _matchingClipCount++;
                gatheredSounds.Add(source);
                if (_matchingClipCount >= soundFXLimit)
                {
                    foreach (AudioSource matchingSource in gatheredSounds)
                    {
                        matchingSource.Stop();
                        matchingSource.clip = null;
                    }
                    return;
                }
            }
        }
    }

    /// <summary>
    /// These zero volumes last one frame: MusicUpdate then writes the stored fade levels, so a
    /// restart continues from the last fade position. Players below level 1 get tutorial music on
    /// alt.
    /// </summary>
    public void StartMusic()
    {
        AudioSource sourceMain = SetMixerGroup(musicSrcMain, "MUSIC");
        AudioSource sourceAlt = SetMixerGroup(musicSrcAlt, "MUSIC");
        sourceMain.clip = levelMusic;
        sourceMain.loop = true;
        sourceMain.priority = 128;
        sourceMain.volume = 0;
        sourceMain.pitch = 1f;
        
        if(_playerStats.statData.level < 1)
            sourceAlt.clip = tutorialMusic;
        else
            sourceAlt.clip = storeMusic;
        
        sourceAlt.loop = true;
        sourceAlt.priority = 128;
        sourceAlt.volume = 0;
        sourceAlt.pitch = 1f;

        FadeMusic(false, 1f);
        sourceMain.Play();
        sourceAlt.Play();
    }

    /// <summary>
    /// Alt stops at once; the fade then lowers main to 0, where MusicUpdate stops it too.
    /// </summary>
    public void StopMusic()
    {
        musicSrcAlt.Stop();
        FadeMusic(false, 1);
    }

    /// <summary>
    /// Fade levels of main and alt in the range 0 to 1; they persist between fades and drive both
    /// music volumes while a fade runs.
    /// </summary>
    private float volPercentage;
    private float volAltPercentage;
    private float fadeTimeInSeconds;
    private bool isFading, fadeVolIn;

    /// <summary>
    /// fadeIn true raises main and lowers alt, false the opposite; a new call replaces any fade in
    /// progress.
    /// </summary>
    public void FadeMusic(bool fadeIn, float seconds)
    {
        isFading = true;
        fadeVolIn = fadeIn;
        fadeTimeInSeconds = seconds;
    }

    /// <summary>
    /// Each frame moves both levels by unscaledDeltaTime divided by seconds, in opposite
    /// directions, clamped to 0..1. Example: 1 second at a 0.02 delta steps 0.02 per frame, so from
    /// 0 and 1 the fade ends after 50 frames. A duration of 0 returns here without ever finishing
    /// the fade.
    /// </summary>
    private void MusicUpdate()
    {
        if (!isFading || fadeTimeInSeconds == 0) { return; }
        float percentagePerSec = 1f / fadeTimeInSeconds;
        float percentMultiplier = 1f * (fadeVolIn == true ? 1 : -1);
        float percentMultiplierAlt = 1f * (fadeVolIn == false ? 1 : -1);
        float scaledPerSec = percentagePerSec * percentMultiplier;
        float scaledPerSecAlt = percentagePerSec * percentMultiplierAlt;
        float scaledSecs = unscaledDeltaTime * scaledPerSec;
        float scaledSecsAlt = unscaledDeltaTime * scaledPerSecAlt;
        volPercentage += scaledSecs;
        volAltPercentage += scaledSecsAlt;
        volPercentage = Mathf.Clamp(volPercentage, 0f, 1f);
        volAltPercentage = Mathf.Clamp(volAltPercentage, 0f, 1f);
        musicSrcMain.volume = volPercentage;
        musicSrcAlt.volume = volAltPercentage;
        // The fade ends only with the levels at opposite ends; the silent source is stopped, and
        // OnRoomEntered restarts it later.
        if (volPercentage == 0 && volAltPercentage == 1f || volPercentage == 1f && volAltPercentage == 0f)
        {
            if(volPercentage == 0)
                musicSrcMain.Stop();
            if(volAltPercentage == 0)
                musicSrcAlt.Stop();
            isFading = false;
        }
    }

    public void SetVolume(string parameter, float value)
    {
        // Maps a linear value to decibels: 1 gives 0 dB, 0.5 about -24 dB, 0.1 gives -80 dB, and 0
        // gives negative infinity.
        float vol = Mathf.Log10(value) * 80f;
        mixer.SetFloat(parameter, vol);
    }

    /// <summary>
    /// Copy of the mute state that PlaySoundFX reads; only MuteUpdate writes it.
    /// </summary>
    private bool IsMuted
    {
        get { return gameMuted; }
        set { gameMuted = value; }
    }
}
