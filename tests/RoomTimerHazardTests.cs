using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 11, 12 and 16: rooms, timer and game over, hazards.
public class RoomTimerHazardTests
{
    static LevelGenerator Gen => LevelGenerator.Instance;
    static List<Level> Levels => (List<Level>)Inspector.Get(Gen, "_levels");
    static PlayerStats Stats => PlayerStats.Instance;
    static Transform Player => PlayerMovement.Instance.transform;
    static GameObject Part(LoadingHallway h, string name) => (GameObject)Inspector.Get(h, name);
    static bool Building => (bool)Inspector.Get(Gen, "_isCreatingLevel");
    static bool Sounded(string clip) =>
        AudioManager.Instance.GetComponentsInChildren<AudioSource>().Any(s => s.isPlaying && s.clip != null && s.clip.name.StartsWith(clip));

    internal static void StartRound(int seed)
    {
        Play.Load();
        Random.InitState(seed);
        Assert.True(Play.Until(() => Play.Shown("play")));
        Play.Do("click play\nwait 0.2");
    }

    internal static void Teleport(Vector3 position, float yaw = 0f)
    {
        CharacterController cc = PlayerMovement.Instance.CC;
        cc.enabled = false;
        Player.position = position;
        Player.eulerAngles = new Vector3(0, yaw, 0);
        cc.enabled = true;
    }

    // Shoots the room's key box from in front of it and walks into the key.
    static void TakeKey()
    {
        Box key = Levels[0].GetComponentsInChildren<Box>().Single(b => (ItemType)Inspector.Get(b, "assignedItem") == ItemType.Key);
        Teleport(key.transform.position + new Vector3(0, 0.1f, -4));
        for (int i = 0; i < 10 && !key.isBroken; i++) Play.Do("press Action\nwait 0.3");
        Play.Do("move 0 1 0.5");
    }

    // From 14 units before the room's hallway, walks the given seconds towards and through it.
    static void WalkToHallway(float seconds)
    {
        Teleport(Levels[0].outHallway.transform.position + new Vector3(0, 1.1f, -14));
        Play.Do("move 0 1 " + seconds);
    }

    // Plays the tutorial and the shop through to the first standard room (level 1).
    internal static void EnterFirstStandardRoom()
    {
        TakeKey();
        WalkToHallway(3);
        Assert.True(Play.Until(() => Levels.Count == 2 && !Building, 5));
        WalkToHallway(3);
    }

    [Fact]
    public void WithTheKeyTheHallwayLeadsOnAndTheOldestRoomIsRemoved()
    {
        StartRound(1);
        var entered = new List<LevelType>();
        LevelGenerator.OnRoomEntered += entered.Add;
        Level tutorial = Levels[0], shop = Levels[1];
        LoadingHallway hall = tutorial.outHallway;
        Box tutorialBox = tutorial.GetComponentInChildren<Box>();
        Assert.True(Part(hall, "inDoor").activeSelf);

        TakeKey();
        Assert.False(Part(hall, "inDoor").activeSelf);
        WalkToHallway(1f); // past the in trigger
        Assert.True(Part(hall, "inDoor").activeSelf);
        Assert.True(Stats.isTimerPaused);
        Assert.Equal(new[] { "gameplayStop", "commercialBreak", "gameplayStart" }, PokiUnitySDK.Log.TakeLast(3));
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Part(hall, "outDoor").activeSelf);
        Play.Do("move 0 1 1"); // past the out trigger: the far door opens into the shop
        Assert.False(Part(hall, "outDoor").activeSelf);
        Assert.Equal(new[] { LevelType.Shop }, entered);
        Play.Do("move 0 1 1"); // into the shop: the far door closes behind
        Assert.True(Part(hall, "outDoor").activeSelf);

        Assert.True(Play.Until(() => tutorial == null && Levels.Count == 2 && !Building, 5));
        Assert.Same(shop, Levels[0]);
        Assert.False(tutorialBox.gameObject.activeSelf);
        Assert.Equal(PoolManager.Instance.boxPools[(int)tutorialBox.BoxType].value.pool, tutorialBox.transform.parent);
        Level next = Levels[1];
        Assert.Equal(LevelType.Standard, next.levelType);
        Assert.Single(next.GetComponentsInChildren<Box>(), b => (ItemType)Inspector.Get(b, "assignedItem") == ItemType.Key);
        Assert.Equal("Level 1", Stats.statUI.levelText.text);

        WalkToHallway(3); // the shop's door is open from the start
        LevelGenerator.OnRoomEntered -= entered.Add;
        Assert.Equal(new[] { LevelType.Shop, LevelType.Standard }, entered);
        Assert.False(Stats.isTimerPaused);
        Assert.InRange(Stats.statData.remainingTime, 113f, 115f); // 120 - 5 x level 1
        Assert.True(Play.Until(() => shop == null));
        Assert.Same(next, Levels[0]);
    }

    [Fact]
    public void TheLevelTimerLosesFiveSecondsALevelButNeverGoesBelowAMinute()
    {
        StartRound(1);
        var method = typeof(LevelGenerator).GetMethod("UpdateLevelTimer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        foreach (var (level, time) in new[] { (0, 120f), (4, 100f), (12, 60f), (30, 60f) })
        {
            Stats.statData.level = level;
            method.Invoke(Gen, null);
            Assert.InRange(Stats.statData.remainingTime, time - 0.1f, time); // the timer runs at once
        }
    }

    [Fact]
    public void PalletsSkipTheDoorCellsAndInaccessibleNodes()
    {
        StartRound(1);
        var lv = new GameObject("test level").AddComponent<Level>();
        lv.width = 3; lv.depth = 3; lv.doorInIndex = 1; lv.doorOutIndex = 2;
        lv.floorNodes = new FloorNode[3, 3];
        for (int x = 0; x < 3; x++)
            for (int z = 0; z < 3; z++) lv.floorNodes[x, z] = new FloorNode(NodeType.Floor);
        Gen.Set("_inaccessibleNodes", new List<(int, int)> { (0, 0), (0, 1), (2, 0) }).Set("minPalletToNodeRatio", 1f).Set("maxPalletToNodeRatio", 1f);
        var spawn = (System.Collections.IEnumerator)typeof(LevelGenerator).GetMethod("SpawnBoxes",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(Gen, new object[] { lv });
        while (spawn.MoveNext()) { }
        var placed = new List<(int, int)>();
        for (int x = 0; x < 3; x++)
            for (int z = 0; z < 3; z++)
                if (lv.floorNodes[x, z]._occupied) placed.Add((x, z));
        // Left out: in door (1, 0), out door (2, 2), and the three cut-off nodes.
        Assert.Equal(new List<(int, int)> { (0, 2), (1, 1), (1, 2), (2, 1) }, placed);
    }
}

public class TimerAndGameOverTests
{
    static PlayerStats Stats => PlayerStats.Instance;
    static bool Sounded(string clip) =>
        AudioManager.Instance.GetComponentsInChildren<AudioSource>().Any(s => s.isPlaying && s.clip != null && s.clip.name.StartsWith(clip));

    [Fact]
    public void AtZeroTheGameIsOverAndContinueIsOfferedOnce()
    {
        RoomTimerHazardTests.StartRound(2);
        RoomTimerHazardTests.EnterFirstStandardRoom();
        Text timer = Stats.statUI.remainingTimeText;
        Assert.True(timer.enabled);
        float before = Stats.statData.remainingTime;
        Play.Do("wait 1");
        Assert.InRange(before - Stats.statData.remainingTime, 0.95f, 1.05f);

        Stats.statData.remainingTime = 12f; // rather than waiting out the room's 115 s
        Play.Do("wait 1.1");
        Assert.True(timer.rectTransform.localScale.x > 1f); // popped out at 11 s
        Assert.NotEqual(Color.white, timer.color);
        Assert.True(Sounded("VO_TimeAlmostUp"));
        Assert.True(Sounded("VO_CountDown10"));
        Assert.Matches("^0:10:", timer.text);

        Play.Do("wait 11");
        Assert.True(GameManager.Instance.IsGameOver);
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("continue", Play.Do("status"));
        Play.Do("click continue"); // the stand-in's rewarded break gives no reward
        Assert.Equal("rewardedBreak", PokiUnitySDK.Log.Last());
        Assert.True(GameManager.Instance.IsGameOver);
        PokiUnitySDK.Instance.rewardNextBreak = true;
        Play.Do("click continue\nwait 1");
        Assert.False(Play.Shown("continue"));
        Assert.False(GameManager.Instance.IsGameOver);
        Assert.InRange(Stats.statData.remainingTime, 28.9f, 29.1f);

        Stats.statData.remainingTime = 0.5f;
        Play.Do("wait 1");
        Assert.True(GameManager.Instance.IsGameOver);
        Assert.True(Scene.Hud["gameover"] is GameObject panel && panel.activeInHierarchy);
        Assert.False(Play.Shown("continue"));
        Play.Do("click restart");
        Assert.False(GameManager.Instance.IsPlaying);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Play.Until(() => Play.Shown("play")));
    }
}

public class HazardTests
{
    static PlayerStats Stats => PlayerStats.Instance;
    static Transform Player => PlayerMovement.Instance.transform;
    static Level Room => ((List<Level>)Inspector.Get(LevelGenerator.Instance, "_levels"))[0];

    // Starts a round with a running level timer in the tutorial room.
    static void StartTimedRound(float seconds)
    {
        RoomTimerHazardTests.StartRound(3);
        Stats.StartLevelTimer(seconds);
    }

    static GameObject Spawn(GameObject pooled, Vector3 position)
    {
        pooled.transform.position = position;
        pooled.SetActive(true);
        return pooled;
    }

    [Fact]
    public void BladesAndBombsCostTimeAndPushAndTheKillBoxReturnsTheFallen()
    {
        StartTimedRound(60f);
        var blade = Spawn(PoolManager.Instance.GetPooledLevelObjectByType(LevelObjectType.SpinningBlade), Player.position + new Vector3(0, -1, 4))
            .GetComponent<SpinningBlade>();
        blade.transform.parent = Room.transform;
        Play.Do("move 0 1 0.3");
        Assert.InRange(Stats.statData.remainingTime, 54f, 55.5f);
        Assert.True(Stats.statUI.flashUI.enabled);
        Assert.True(blade.animator.enabled);
        Assert.True(PlayerMovement.Instance._ImpactReciever.impact.z < -1f); // pushed back off the blade

        Play.Do("wait 1.5");
        Vector3 at = Player.position;
        var bomb = Spawn(PoolManager.Instance.GetPooledItemByType(ItemType.Bomb), at + new Vector3(3, 0, 0));
        Play.Do("wait 2.9");
        Assert.InRange(Stats.statData.remainingTime, 49f, 52f);
        Play.Do("wait 0.15");
        Assert.InRange(Stats.statData.remainingTime, 39f, 42f);
        Assert.Equal("BOMB!", Play.Do("status").Split('\n').First(l => l.StartsWith("itemmessage")).Substring(13).Trim());
        Assert.True(Player.position.x < at.x - 0.5f); // blown away from the bomb
        Assert.NotEqual(new Vector3(0, 0.6f, 0), Camera.main.transform.localPosition); // screen shake
        Play.Do("wait 1");
        Assert.False(bomb.activeSelf);

        RoomTimerHazardTests.Teleport(new Vector3(-30, 1, 30)); // off the room's floor
        Assert.True(Play.Until(() => Vector3.Distance(Player.position, new Vector3(5, 1, 5)) < 2.5f, 3));
    }

    [Fact]
    public void ArmourAbsorbsOneHitEachAndHitsAreSpacedByTheDamageWindow()
    {
        StartTimedRound(60f);
        UpgradeManager.Instance.AddUpgrade(UpgradeType.Armor);
        Assert.Equal(3, UpgradeManager.Instance.ArmorLevel);
        float Laser()
        {
            float before = Stats.statData.remainingTime;
            // Shot at the player as an enemy shoots.
            var shot = Spawn(PoolManager.Instance.GetPooledBulletByType(BulletType.EnemyBullet), Player.position + new Vector3(0, 0, 3))
                .GetComponent<Bullet>();
            shot.SetupBullet(3f);
            shot.BulletForce = 900f;
            shot.SetBulletForce(Vector3.back);
            Play.Do("wait 0.3");
            return before - 0.3f - Stats.statData.remainingTime;
        }
        for (int plates = 2; plates >= 0; plates--)
        {
            Assert.InRange(Laser(), -0.05f, 0.05f);
            Assert.Equal(plates, UpgradeManager.Instance.ArmorLevel);
            Assert.Equal(1f, Stats.statUI.flashUI.color.b); // a white flash, not red
        }
        Assert.False(UpgradeManager.Instance.armorPlates[0].enabled);
        Assert.InRange(Laser(), 2.95f, 3.05f);
        Assert.InRange(Laser(), -0.05f, 0.05f); // within playerDamageTime of the last hit
        Play.Do("wait 0.5");
        Assert.InRange(Laser(), 2.95f, 3.05f);
    }
}
