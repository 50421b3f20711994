/*
 * Checks the start of the game: pools fill across several frames behind a turning spinner and the
 * settings file is written, the title animates in over a black screen before the play button
 * appears, and pressing play starts a round in the tutorial room with a single key box and looping
 * music.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 1, 3 and 4: loading, title, play.
public class StartTests
{
    [Fact]
    public void LoadingFillsEveryPoolOverFramesWhileTheSpinnerTurns()
    {
        Play.Load();
        var spinner = GameManager.Instance.gameUI.loadingImg;
        Assert.True(GameManager.Instance.IsLoading);
        Assert.True(spinner.enabled);
        var pools = PoolManager.Instance;
        // Counts how many of six pools, one of each kind, already hold children.
        int Filled() => new[] { pools.bulletPools[0].value.pool, pools.boxPools[0].value.pool, pools.itemPools[0].value.pool,
            pools.levelPools[0].pool, pools.storePools[0].value.pool, pools.enemyPools[0].value.pool }.Count(p => p.childCount > 0);
        Engine.Step();
        // After one frame some but not all of them are filled, so loading is spread over frames.
        Assert.InRange(Filled(), 1, 5);
        Assert.NotEqual(Quaternion.identity, spinner.transform.rotation);
        Assert.True(Play.Until(() => !spinner.enabled, 2f));
        Assert.Equal(6, Filled());
        Assert.True(System.IO.File.Exists(Play.SettingsFile));
    }

    [Fact]
    public void TitleZoomsShakesAndFadesBeforeThePlayButtonShows()
    {
        Play.Load();
        Assert.True(Play.Until(() => !GameManager.Instance.gameUI.loadingImg.enabled, 2f));
        // The screen starts fully black and is clear by the time the play button shows.
        Assert.Equal(1f, GameManager.Instance.gameUI.blackScreen.color.a);
        var title = GameManager.Instance.gameUI.screenTexts[0].transform;
        Assert.True(title.localScale.x < 1f);
        Assert.False(Play.Shown("play"));
        Assert.True(Play.Until(() => title.localScale.x == 1f));
        Assert.True(Play.Until(() => Play.Shown("play")));
        Assert.Equal(0f, GameManager.Instance.gameUI.blackScreen.color.a);
        Assert.False(Play.Shown("mobileplay"));
    }

    [Fact]
    public void PlayStartsTheRoundInTheTutorialRoom()
    {
        Play.StartRound();
        Assert.True(GameManager.Instance.IsPlaying);
        Assert.False(Cursor.visible);
        Assert.True(PlayerMovement.Instance.CC.enabled);
        Assert.Contains("gameplayStart", PokiUnitySDK.Log);
        Level tutorial = Object.FindObjectsOfType<Level>().First(l => l.name == "level0");
        var boxes = tutorial.GetComponentsInChildren<Box>();
        Assert.NotEmpty(boxes);
        // Exactly one tutorial box carries the key, read from a private field.
        Assert.Single(boxes, b => (ItemType)Inspector.Get(b, "assignedItem") == ItemType.Key);
        Assert.NotEmpty(tutorial.GetComponentsInChildren<UnityEngine.Localization.Components.LocalizeSpriteEvent>());
        Assert.Contains(AudioManager.Instance.GetComponentsInChildren<AudioSource>(), s => s.isPlaying && s.loop);
    }
}
