/*
 * Checks settings persistence, pausing and resuming, restarting, the pooled sound sources and
 * music cross-fades by driving the game with scripted input. The static helpers at the top read
 * private fields of the audio manager, the hallways and the level generator by string name, so
 * those names must match the game's members. Most tests start a round through Play, act mainly
 * through Play.Do command strings, and assert on singletons, the settings file on disk or the
 * mixer. The pause menu's controls take about two seconds to become usable, which is why several
 * scripts wait 2.1 seconds after Escape.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 2, 17 and 18: settings, pause menu, audio.
public class SettingsPauseAudioTests
{
    /// <summary>
    /// This is the exact text JsonUtility writes for default settings, and tests compare the file
    /// byte for byte, so field order, number format and spacing must match what the game saves.
    /// </summary>
    const string Defaults = "{\"xSensitivity\":2,\"ySensitivity\":2,\"musicVol\":0.5,\"soundVol\":0.75,\"invert\":false,\"mute\":false}";

    static PauseManager Pause => PauseManager.Instance;
    static AudioManager Audio => AudioManager.Instance;
    /// <summary>
    /// Renaming soundPoolSource, musicSrcMain or musicSrcAlt in AudioManager breaks these tests
    /// only when they run.
    /// </summary>
    static List<AudioSource> Pool => (List<AudioSource>)Inspector.Get(Audio, "soundPoolSource");
    static AudioSource Main => (AudioSource)Inspector.Get(Audio, "musicSrcMain");
    static AudioSource Alt => (AudioSource)Inspector.Get(Audio, "musicSrcAlt");
    static bool Shown(string hud) => ((GameObject)Scene.Hud[hud]).activeInHierarchy;
    /// <summary>
    /// Reads an exposed mixer parameter in decibels; the first test expects a saved volume of 0.1
    /// to give -80 and a volume of 1 to give 0.
    /// </summary>
    static float Mixer(string name) { Audio.mixer.GetFloat(name, out float v); return v; }
    /// <summary>
    /// Parses the settings file afresh on every access, so each read shows what is on disk at that
    /// moment.
    /// </summary>
    static SettingData Saved => JsonUtility.FromJson<SettingData>(File.ReadAllText(Play.SettingsFile));
    /// <summary>
    /// True once the loading spinner turns off within 2 seconds, false if it is still on.
    /// </summary>
    static bool Loaded() => Play.Until(() => !GameManager.Instance.gameUI.loadingImg.enabled, 2f);

    /// <summary>Puts the player into the out trigger of the hallway behind the given room.</summary>
    static void EnterNextRoom(Level from)
    {
        // The trigger is a private hallway field, and the single Engine.Step after the move lets
        // the trigger see the player inside it.
        GameObject trigger = (GameObject)Inspector.Get(from.outHallway, "outTrigger");
        PlayerMovement.Instance.transform.position = trigger.transform.position;
        Engine.Step();
    }

    static Level Room(System.Func<Level, bool> which) => Object.FindObjectsOfType<Level>().FirstOrDefault(which);
    /// <summary>
    /// Waits until a matching room exists and the generator's busy flag is clear, so a half-built
    /// room is never used.
    /// </summary>
    static bool Built(System.Func<Level, bool> which) =>
        Play.Until(() => Room(which) != null && !(bool)Inspector.Get(LevelGenerator.Instance, "_isCreatingLevel"));

    [Fact]
    public void SavedSettingsReachTheSlidersTheLookAndTheMixer()
    {
        // Music 0.1 and sound 1 map to the mixer values asserted below, and invert true is checked
        // both through the flag and through a real look.
        Play.Load(false, "{\"xSensitivity\":3,\"ySensitivity\":4,\"musicVol\":0.1,\"soundVol\":1,\"invert\":true,\"mute\":false}");
        Assert.True(Loaded());
        Assert.Equal(3f, Pause.xSensitivitySlider.value);
        Assert.Equal(3f, PlayerMovement.Instance.SensitivityX);
        Assert.Equal(4f, PlayerMovement.Instance.SensitivityY);
        Assert.Equal(-80f, Mixer("MUSIC"), 3);
        Assert.Equal(0f, Mixer("SOUND"), 3);
        Assert.True(Pause.IsInverted);
        Assert.True(Play.Until(() => Play.Shown("play")));
        Play.Do("click play\nwait 0.2\nlook 1 1");
        // Inverted, an upward look of 1 at sensitivity 4 pitches the view down by 4 degrees.
        Assert.Equal(4f, Camera.main.transform.localEulerAngles.x, 3);
        Assert.Equal(48f, PlayerMovement.Instance.transform.eulerAngles.y, 3);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("{\"xSensitivity\":3,")]
    public void AMissingOrBadSettingsFileGivesTheDefaultsWrittenBack(string json)
    {
        // Null means no settings file is written; the second case is JSON cut off mid-object,
        // which must also fall back to defaults and overwrite the file.
        Play.Load(false, json);
        Assert.True(Loaded());
        Assert.Equal(2f, PlayerMovement.Instance.SensitivityY);
        Assert.Equal(0.75f, Pause.soundFXSlider.value);
        Assert.Equal(Defaults, File.ReadAllText(Play.SettingsFile));
    }

    [Fact]
    public void ClosingThePauseWindowSavesAndF2LoadsTheDefaults()
    {
        Play.StartRound();
        // Before Escape the pause menu is hidden, so Play.Do reports the slider as not shown
        // instead of setting it.
        Assert.Contains("music is not shown", Play.Do("set music 0.2"));
        Play.Do("key Escape\nwait 2.1\nset music 0.2\nset invert on");
        // Moving a slider alone does not save, so the file keeps the default 0.5 until the window
        // is closed.
        Assert.Equal(0.5f, Saved.musicVol);
        Play.Do("click close");
        Assert.Equal(0.2f, Saved.musicVol);
        Assert.True(Saved.invert);
        Play.Do("key F2");
        Assert.Equal(0.5f, Pause.musicSlider.value);
        Assert.False(Pause.IsInverted);
        Assert.Equal(Defaults, File.ReadAllText(Play.SettingsFile));
    }

    [Fact]
    public void EscapePausesAndResumingRunsAnAdBreak()
    {
        Play.StartRound();
        Play.Do("key Escape");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Shown("pausemenu"));
        Assert.Same(Pause.xSensitivitySlider, Selectable.current);
        Assert.True(Cursor.visible);
        // Until the close button shows, pressing again leaves the menu open.
        Play.Do("key P\nwait 1.8");
        Assert.True(GameManager.Instance.IsPaused);
        Assert.False(Play.Shown("close"));
        Play.Do("wait 0.3");
        Assert.True(Play.Shown("close"));
        // The log is cleared so the assertion sees only the calls made on resume, in order: an ad
        // break first, then gameplay restarts.
        PokiUnitySDK.Log.Clear();
        Play.Do("key Escape");
        Assert.Equal(new[] { "commercialBreak", "gameplayStart" }, PokiUnitySDK.Log);
        Assert.False(Shown("pausemenu"));
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Cursor.visible);
    }

    [Fact]
    public void RestartAsksToConfirmAndReturnsToTheTitleWithAFreshRound()
    {
        Play.StartRound();
        Level tutorial = Room(l => l.name == "level0");
        Play.Do("key Escape\nclick pauserestart");
        Assert.True(Shown("confirmwindow"));
        Assert.False(Play.Shown("pauserestart"));
        Play.Do("click cancel");
        Assert.False(Shown("confirmwindow"));
        Assert.True(Play.Shown("pauserestart"));
        Assert.True(GameManager.Instance.IsPaused);
        Play.Do("click pauserestart\nclick confirm");
        Assert.False(GameManager.Instance.IsPlaying);
        Assert.False(GameManager.Instance.IsPaused);
        Assert.False(Shown("pausemenu"));
        Assert.True(Shown("titlescreen"));
        Assert.True(Play.Until(() => Play.Shown("play")));
        Play.Do("click play\nwait 0.2");
        Assert.True(GameManager.Instance.IsPlaying);
        // Unity's overloaded == makes the destroyed tutorial room compare equal to null, proving
        // the restart built new rooms.
        Assert.True(tutorial == null);
        Assert.NotNull(Room(l => l.name == "level0"));

        // From the shop, where the hallway has paused the timer, the new round's boxes still break.
        RoomTimerHazardTests.TakeKey();
        RoomTimerHazardTests.WalkToHallway(3);
        Assert.True(PlayerStats.Instance.isTimerPaused);
        Play.Do("key Escape\nclick pauserestart\nclick confirm");
        Assert.True(Play.Until(() => Play.Shown("play")));
        Play.Do("click play\nwait 0.2");
        RoomTimerHazardTests.TakeKey();
        Assert.Contains("itemmessage: KEY FOUND! GO TO THE EXIT", Play.Do("status"));
    }

    [Fact]
    public void SoundsTakePooledSourcesAndTheTutorialMusicFadesIn()
    {
        Play.StartRound();
        // Right after the round starts, exactly one pooled source holds a clip, and it plays
        // through the Sound mixer group.
        AudioSource boxEm = Pool.Single(s => s.clip != null);
        Assert.True(boxEm.isPlaying);
        Assert.Equal("Sound", boxEm.outputAudioMixerGroup.name);
        Play.Do("press Action\nwait 0.2");
        Assert.Contains(Pool, s => s.isPlaying && s.clip.name == "blasterShot");
        Play.Do("wait 1.5");
        Assert.Equal("TutorialMusic", Alt.clip.name);
        Assert.Equal(1f, Alt.volume);
        Assert.True(Alt.isPlaying && Alt.loop);
        Assert.False(Main.isPlaying);
        // Finished sources are freed for the next sound.
        Assert.DoesNotContain(Pool, s => s.clip != null);
    }

    [Fact]
    public void TheSoundLimitStopsEarlierCopiesAndThePoolGrows()
    {
        Play.StartRound();
        Play.Do("wait 1.5");
        // Three box breaks and five box hits take eight sources and fill the pool exactly, so the
        // next sound needs a new one.
        for (int i = 0; i < 3; i++) Audio.PlaySoundFX(SFXType.BoxBreak);
        for (int i = 0; i < 5; i++) Audio.PlaySoundFX(SFXType.BoxHit);
        List<AudioSource> first = Pool.Where(s => s.clip != null && s.clip.name == "boxHit").ToList();
        Assert.Equal(5, first.Count);
        Assert.Equal(8, Pool.Count);
        Audio.PlaySoundFX(SFXType.BoxHit);
        // The sixth copy stops the five before it and plays on a source grown from the prefab.
        Assert.Equal(9, Pool.Count);
        Assert.All(first, s => Assert.False(s.isPlaying));
        Assert.True(Pool[8].isPlaying);
        Assert.Equal(1, Pool.Count(s => s.clip != null && s.clip.name == "boxHit"));
        // With every source busy and no growth allowed, a sound or countdown line is skipped.
        PoolManager.Instance.expandPools = false;
        // Four reloads and a blaster shot take the five sources freed by the stopped hits, so all
        // nine are busy: three breaks, one hit and these five.
        for (int i = 0; i < 5; i++) Audio.PlaySoundFX(i < 4 ? SFXType.Reload : SFXType.BlasterShot);
        Assert.DoesNotContain(Pool, s => s.clip == null);
        Audio.PlaySoundFX(SFXType.BlasterShot);
        // Neither call finds a free source and expansion is off, so the pool stays at nine.
        Audio.PlayCountDownSFX(0);
        Assert.Equal(9, Pool.Count);
    }

    [Fact]
    public void NothingPlaysWhileLoadingOrMutedAndAdsOrMuteSilenceEverySource()
    {
        // Play.Load without a round leaves the game loading, and sound requests are dropped then.
        Play.Load();
        Audio.PlaySoundFX(SFXType.BoxHit);
        Assert.DoesNotContain(Pool, s => s.clip != null);
        Play.StartRound();
        PokiUnitySDK.Instance.isShowingAd = true;
        // The mute follows the ad flag only after a frame runs, hence the Engine.Step after each
        // change.
        Engine.Step();
        Assert.True(Alt.mute && Main.mute);
        Assert.All(Pool, s => Assert.True(s.mute));
        PokiUnitySDK.Instance.isShowingAd = false;
        Engine.Step();
        Assert.False(Alt.mute);
        Play.Do("key Escape\nwait 2.1\nset mute on\nwait 0.1");
        Assert.True(Alt.mute);
        Assert.All(Pool, s => Assert.True(s.mute));
        Play.Do("wait 2");
        Audio.PlaySoundFX(SFXType.BoxHit);
        Assert.DoesNotContain(Pool, s => s.clip != null);
    }

    [Fact]
    public void MusicCrossFadesOnRoomEntryAndStopsAtGameOver()
    {
        Play.Load();
        // A fixed seed makes the generated rooms and their types repeat between runs.
        Random.InitState(5);
        Assert.True(Play.Until(() => Play.Shown("play")));
        Play.Do("click play\nwait 0.2");
        Level tutorial = Room(l => l.name == "level0");
        EnterNextRoom(tutorial);
        Assert.True(Built(l => l.levelType == LevelType.Standard && l != tutorial));
        Level shop = Room(l => l.levelType == LevelType.Shop);
        Assert.Equal("TutorialMusic", Alt.clip.name);
        // Into the first standard room: the level track fades in, the other fades out and stops.
        EnterNextRoom(shop);
        // 1.1 seconds covers the cross-fade, after which the faded-out source has stopped.
        Play.Do("wait 1.1");
        Assert.Equal(1f, Main.volume);
        Assert.True(Main.isPlaying);
        Assert.Equal("LevelMusic", Main.clip.name);
        Assert.Equal(0f, Alt.volume);
        Assert.False(Alt.isPlaying);
        Assert.True(Built(l => l.levelType == LevelType.Shop && l != shop));
        // Into the next shop: the store track fades in and the level track stops.
        EnterNextRoom(Room(l => l.levelType == LevelType.Standard));
        Play.Do("wait 1.1");
        Assert.Equal("StoreMusic", Alt.clip.name);
        Assert.True(Alt.isPlaying);
        Assert.Equal(1f, Alt.volume);
        Assert.False(Main.isPlaying);
        Assert.True(Built(l => l.levelType == LevelType.Standard));
        EnterNextRoom(Room(l => l.levelType == LevelType.Shop));
        Play.Do("wait 1.1");
        Assert.True(Main.isPlaying);
        // A 0.1-second level timer ends the round: the alternate source stops at game over and the
        // main track a fade later.
        PlayerStats.Instance.StartLevelTimer(0.1f);
        Assert.True(Play.Until(() => GameManager.Instance.IsGameOver, 1f));
        Assert.False(Alt.isPlaying);
        Play.Do("wait 1.1");
        Assert.False(Main.isPlaying);
    }
}
