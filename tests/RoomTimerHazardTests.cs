/*
 * Plays seeded rounds to check room flow, the level timer, game over and continue, and hazards.
 * Private fields are read with Inspector.Get and written with Set, and private LevelGenerator
 * methods are called by reflection through Call, so the tests depend on those member names.
 * TakeKey and WalkToHallway clear a room the way a player would: break the key box, collect the
 * key, then walk through the out hallway. The generator then builds the next room and removes the
 * oldest, so Levels[0] is the current room and Levels[1] the one ahead.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Jobs 11, 12 and 16: rooms, timer and game over, hazards.
public class RoomTimerHazardTests
{
    static LevelGenerator Gen => LevelGenerator.Instance;
    /// <summary>
    /// The generator's live rooms, oldest first.
    /// </summary>
    static List<Level> Levels => (List<Level>)Inspector.Get(Gen, "_levels");
    static PlayerStats Stats => PlayerStats.Instance;
    static Transform Player => PlayerMovement.Instance.transform;
    static GameObject Part(LoadingHallway h, string name) => (GameObject)Inspector.Get(h, name);
    /// <summary>
    /// True while the generator is still building a room.
    /// </summary>
    static bool Building => (bool)Inspector.Get(Gen, "_isCreatingLevel");
    static bool IsKey(Box b) => (ItemType)Inspector.Get(b, "assignedItem") == ItemType.Key;
    /// <summary>
    /// A renamed method makes GetMethod return null, so Invoke throws NullReferenceException.
    /// </summary>
    static object Call(string method, params object[] args) =>
        typeof(LevelGenerator).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Gen, args);
    /// <summary>
    /// A clip counts as sounded if any AudioSource under AudioManager is playing a clip whose name
    /// starts with the prefix.
    /// </summary>
    static bool Sounded(string clip) =>
        AudioManager.Instance.GetComponentsInChildren<AudioSource>().Any(s => s.isPlaying && s.clip.name.StartsWith(clip));

    static void StartRound(int seed, float timer = 0f)
    {
        Play.StartRound(seed: seed);
        // A timer above 0 starts the level timer at that many seconds right away; 0 leaves it
        // alone.
        if (timer > 0) Stats.StartLevelTimer(timer); // as entering a standard room does
    }

    static GameObject Spawn(GameObject pooled, Vector3 position)
    {
        // Placed before activation so the object is enabled at its final position.
        pooled.transform.position = position;
        pooled.SetActive(true);
        return pooled;
    }

    // Shoots the room's key box from in front of it and walks into the key.
    internal static void TakeKey()
    {
        // Single fails unless the current room holds exactly one box that drops the key.
        Box key = Levels[0].GetComponentsInChildren<Box>().Single(IsKey);
        // Teleport faces +z, so standing 4 units on -z, 0.1 up, puts the key box straight ahead.
        Play.Teleport(key.transform.position + new Vector3(0, 0.1f, -4));
        // Up to ten shots 0.3 s apart, stopping once the box breaks.
        for (int i = 0; i < 10 && !key.isBroken; i++) Play.Do("press Action\nwait 0.3");
        // Half a second forward walks over the dropped key.
        Play.Do("move 0 1 0.5");
    }

    // From 14 units before the room's hallway, walks forward for the given seconds.
    internal static void WalkToHallway(float seconds)
    {
        // The teleport stands 1.1 up so the character controller starts above the floor.
        Play.Teleport(Levels[0].outHallway.transform.position + new Vector3(0, 1.1f, -14));
        Play.Do("move 0 1 " + seconds);
    }

    /// <summary>
    /// The next room counts as ready only when it is standard and the generator has finished
    /// building.
    /// </summary>
    static bool NextStandardRoomBuilt() => Levels[1].levelType == LevelType.Standard && !Building;

    [Fact]
    public void WithTheKeyTheHallwayLeadsOnAndTheOldestRoomIsRemoved()
    {
        StartRound(1);
        Level tutorial = Levels[0], shop = Levels[1];
        LoadingHallway hall = tutorial.outHallway;
        Box tutorialBox = tutorial.GetComponentInChildren<Box>();
        // The in door starts closed; taking the key opens it.
        Assert.True(Part(hall, "inDoor").activeSelf);

        TakeKey();
        Assert.False(Part(hall, "inDoor").activeSelf);
        WalkToHallway(1f); // past the in trigger
        Assert.True(Part(hall, "inDoor").activeSelf);
        Assert.True(Stats.isTimerPaused);
        // Entering the hallway pauses the timer and runs an ad break whose last three SDK calls
        // are in this order; timeScale is back to 1 afterwards.
        Assert.Equal(new[] { "gameplayStop", "commercialBreak", "gameplayStart" }, PokiUnitySDK.Log.TakeLast(3));
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Part(hall, "outDoor").activeSelf);
        Play.Do("move 0 1 1"); // past the out trigger: the far door opens into the shop
        Assert.False(Part(hall, "outDoor").activeSelf);
        Play.Do("move 0 1 1"); // into the shop: the far door closes behind
        Assert.True(Part(hall, "outDoor").activeSelf);

        Assert.True(Play.Until(NextStandardRoomBuilt, 5));
        // Unity's overloaded == reports a destroyed object as null, which shows the tutorial room
        // was removed.
        Assert.True(tutorial == null);
        Assert.Same(shop, Levels[0]);
        Assert.False(tutorialBox.gameObject.activeSelf);
        // The room's boxes are not destroyed with it: each goes back, inactive, under the pool for
        // its BoxType.
        Assert.Equal(PoolManager.Instance.boxPools[(int)tutorialBox.BoxType].value.pool, tutorialBox.transform.parent);
        Assert.Single(Levels[1].GetComponentsInChildren<Box>(), IsKey);
        Assert.Equal("Level 1", Stats.statUI.levelText.text);

        Level next = Levels[1];
        WalkToHallway(3); // the shop's door is open from the start
        Assert.False(Stats.isTimerPaused);
        // About 2 s of walking is already taken off the 115.
        Assert.InRange(Stats.statData.remainingTime, 113f, 115f); // 120 - 5 x level 1
        var findKey = (UnityEngine.UI.Text)Scene.Hud["findkey"];
        // "findkey" is visible when the timer starts and hidden 3 s later, and the timer has lost
        // about 3 s more by then.
        Assert.True(findKey.enabled); // the timer text's intro
        Play.Do("wait 3");
        Assert.False(findKey.enabled);
        Assert.InRange(Stats.statData.remainingTime, 110f, 112f);
        Assert.True(Play.Until(() => shop == null));
        Assert.Same(next, Levels[0]);
    }

    [Fact]
    public void RoomsAlternateAndStandardRoomsFollowTheRulesOfTheirLevel()
    {
        StartRound(5);
        var formations = (BoxFormationData[])Inspector.Get(Gen, "_allBoxFormations");
        for (int entry = 1; entry <= 6; entry++)
        {
            Level left = Levels[0];
            Gen.StartCoroutine(Gen.OnDoorTriggerEntered()); // what a hallway's out trigger starts
            // Waits up to 20 s for the old room to be destroyed, two rooms to remain and building
            // to end.
            Assert.True(Play.Until(() => left == null && Levels.Count == 2 && !Building, 20));
            Level lv = Levels[1];
            // Starting from the tutorial, odd entries bring a standard room and even ones a shop.
            Assert.Equal(entry % 2 == 1 ? LevelType.Standard : LevelType.Shop, lv.levelType);
            if (lv.levelType == LevelType.Shop) continue;
            int n = (int)Inspector.Get(Gen, "_currentLevelToShowPlayer");
            // Worked case n = 3: (int)(4 + 0.5) = 4 up to (int)(7 + 1) - 1 = 7.
            Assert.InRange(lv.width, (int)(4 + (n - 1) * 0.25f), (int)(7 + (n - 1) * 0.5f) - 1); // sized before n was counted
            // The box types allowed are those of every formation whose level range contains n.
            var allowed = formations.Where(f => f._minLevel <= n && n <= f._maxLevel).SelectMany(f => f._boxes).Select(b => b._boxType);
            Assert.Equal(Enumerable.Range(0, formations.Length).Where(i => formations[i]._minLevel <= n && n <= formations[i]._maxLevel),
                (List<int>)Inspector.Get(Gen, "_allowedPallets")); // this room's formations, each once
            Assert.All(lv.GetComponentsInChildren<Box>(), b => Assert.Contains(b.BoxType, allowed));
            Assert.Single(lv.GetComponentsInChildren<Box>(), IsKey);
            // Bridges are not placed before level 3.
            if (n < 3) Assert.DoesNotContain(lv.GetComponentsInChildren<LevelObject>(), o => (LevelObjectType)Inspector.Get(o, "_levelObjectType") == LevelObjectType.Bridge);
        }
    }

    [Fact]
    public void TheLevelTimerLosesFiveSecondsALevelButNeverGoesBelowAMinute()
    {
        StartRound(1);
        // 120 − 5 × level, with a floor of 60: level 4 gives 100, level 12 gives 60, and level 30
        // (120 − 150) is held at 60.
        foreach (var (level, time) in new[] { (0, 120f), (4, 100f), (12, 60f), (30, 60f) })
        {
            Stats.statData.level = level;
            Call("UpdateLevelTimer");
            Assert.InRange(Stats.statData.remainingTime, time - 0.1f, time); // the timer runs at once
        }
    }

    [Fact]
    public void PalletsSkipTheDoorCellsAndInaccessibleNodes()
    {
        StartRound(1);
        var lv = new GameObject("test level").AddComponent<Level>();
        // A 3 × 3 level with empty nodes, so only the doors and the given cut-off nodes limit
        // placement.
        lv.width = lv.depth = 3;
        lv.doorInIndex = 1;
        lv.doorOutIndex = 2;
        lv.floorNodes = new FloorNode[3, 3];
        // Set writes private fields and returns the generator for chaining; a ratio of 1 for both
        // bounds removes the random pallet count.
        Gen.Set("_inaccessibleNodes", new List<(int, int)> { (0, 0), (0, 1), (2, 0) })
            .Set("minPalletToNodeRatio", 1f).Set("maxPalletToNodeRatio", 1f);
        // SpawnBoxes is a coroutine, drained here with MoveNext so it runs to the end without any
        // frames.
        var spawn = (System.Collections.IEnumerator)Call("SpawnBoxes", lv);
        while (spawn.MoveNext()) { }
        var placed = new List<(int, int)>();
        // Scanning x then z yields the same order as the expected list.
        for (int x = 0; x < 3; x++)
            for (int z = 0; z < 3; z++)
                if (lv.floorNodes[x, z]._occupied) placed.Add((x, z));
        // Left out: the in door (1, 0), the out door (2, 2) and the three cut-off nodes.
        Assert.Equal(new List<(int, int)> { (0, 2), (1, 1), (1, 2), (2, 1) }, placed);
    }

    [Fact]
    public void AtZeroTheGameIsOverAndContinueIsOfferedOnce()
    {
        StartRound(2);
        TakeKey();
        // After the key, the hallway leads to the shop; the second walk leads from the shop into a
        // standard room, where the timer runs.
        WalkToHallway(3);
        Assert.True(Play.Until(NextStandardRoomBuilt, 5));
        WalkToHallway(3);
        var timer = Stats.statUI.remainingTimeText;
        Assert.True(timer.enabled);
        float before = Stats.statData.remainingTime;
        Play.Do("wait 1");
        // One second of wait takes one second off the timer, within 0.05.
        Assert.InRange(before - Stats.statData.remainingTime, 0.95f, 1.05f);

        Stats.statData.remainingTime = 12f; // rather than waiting out the room's 115 s
        Play.Do("wait 1.1");
        Assert.True(timer.rectTransform.localScale.x > 1f); // popped out at 11 s
        Assert.NotEqual(Color.white, timer.color);
        Assert.True(Sounded("VO_TimeAlmostUp"));
        Assert.True(Sounded("VO_CountDown10"));
        // The text opens with minutes, then seconds.
        Assert.Matches("^0:10:", timer.text);

        Stats.statData.remainingTime = 0.5f;
        Play.Do("wait 1");
        Assert.True(GameManager.Instance.IsGameOver);
        // Game over freezes time with timeScale 0.
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("continue", Play.Do("status"));
        Play.Do("click continue"); // the stand-in's rewarded break gives no reward
        // The click asked for a rewarded break, and without a reward the game stays over.
        Assert.Equal("rewardedBreak", PokiUnitySDK.Log.Last());
        Assert.True(GameManager.Instance.IsGameOver);
        // With the next break rewarded, continue resumes play.
        PokiUnitySDK.Instance.rewardNextBreak = true;
        Play.Do("click continue\nwait 1");
        Assert.False(GameManager.Instance.IsGameOver);
        Assert.InRange(Stats.statData.remainingTime, 28.9f, 29.1f);

        Stats.statData.remainingTime = 0.5f;
        Play.Do("wait 1");
        Assert.True(((GameObject)Scene.Hud["gameover"]).activeInHierarchy);
        // The second game over hides continue, so it is offered once per round.
        Assert.False(Play.Shown("continue"));
        Play.Do("click restart");
        // Restart leaves play, sets timeScale back to 1 and returns to the title's play button.
        Assert.False(GameManager.Instance.IsPlaying);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Play.Until(() => Play.Shown("play")));
    }

    [Fact]
    public void WithAdsBlockedContinueIsGrantedWithoutABreak()
    {
        // The timer starts with 0.1 s, so the 0.2 s wait ends the game before continue is clicked.
        StartRound(2, 0.1f);
        PokiUnitySDK.Instance.adblocked = true; // what the BlockAdsPlaying setting gives
        Play.Do("wait 0.2\nclick continue");
        Assert.DoesNotContain("rewardedBreak", PokiUnitySDK.Log);
        Assert.False(GameManager.Instance.IsGameOver);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void BladesAndBombsCostTimeAndPushAndTheKillBoxReturnsTheFallen()
    {
        StartRound(3, 60f);
        var blade = Spawn(PoolManager.Instance.GetPooledLevelObjectByType(LevelObjectType.SpinningBlade), Player.position + new Vector3(0, -1, 4))
            .GetComponent<SpinningBlade>();
        // The blade is parented to the current room.
        blade.transform.parent = Levels[0].transform;
        Play.Do("move 0 1 0.3");
        // From 60, the 0.3 s walk plus the blade hit leave 54 to 55.5, so the hit costs about five
        // seconds.
        Assert.InRange(Stats.statData.remainingTime, 54f, 55.5f);
        Assert.True(Stats.statUI.flashUI.enabled);
        Assert.True(blade.animator.enabled); // spinning while the timer runs
        Assert.True(PlayerMovement.Instance._ImpactReciever.impact.z < -1f); // pushed back off the blade

        Play.Do("wait 1.5");
        Vector3 at = Player.position;
        // The bomb lands 3 units to +x of the player.
        var bomb = Spawn(PoolManager.Instance.GetPooledItemByType(ItemType.Bomb), at + new Vector3(3, 0, 0));
        Play.Do("wait 2.9");
        // Until the fuse ends, only normal ticking takes time off.
        Assert.InRange(Stats.statData.remainingTime, 49f, 52f);
        Play.Do("wait 0.15"); // the fuse clip ends in the explosion
        // The explosion then takes about ten seconds.
        Assert.InRange(Stats.statData.remainingTime, 39f, 42f);
        Assert.Contains("itemmessage: BOMB!", Play.Do("status"));
        Assert.True(Player.position.x < at.x - 0.5f); // blown away from the bomb
        Assert.NotEqual(new Vector3(0, 0.6f, 0), Camera.main.transform.localPosition); // screen shake
        Play.Do("wait 1");
        // A second after exploding, the bomb has gone back to its pool.
        Assert.False(bomb.activeSelf);

        // A grenade back in its pool before its target is reused free of that target.
        Box first = Spawn(PoolManager.Instance.GetPooledBoxByType(BoxType.Metal), at + new Vector3(20, 0, 0)).GetComponent<Box>();
        Box second = Spawn(PoolManager.Instance.GetPooledBoxByType(BoxType.Metal), at + new Vector3(20, 0, 10)).GetComponent<Box>();
        var stuck = Spawn(PoolManager.Instance.GetPooledBulletByType(BulletType.StickyBomb), first.transform.position)
            .GetComponent<StickyGrenade>();
        stuck.SetTarget(first.transform); // as a player bullet's hit does
        // 3.1 s is enough for the grenade to expire and return to its pool, inactive.
        Play.Do("wait 3.1");
        Assert.False(stuck.gameObject.activeSelf);
        stuck.gameObject.SetActive(true); // handed out again, onto the second box
        stuck.SetTarget(second.transform);
        first.OnReturnToPoolHandler();
        // Returning the first box to its pool leaves the reused grenade attached to the second
        // box.
        Assert.Same(second.transform, stuck.transform.parent);

        Play.Teleport(new Vector3(-30, 1, 30)); // off the room's floor
        // Within 3 s the kill box puts the player back near (5, 1, 5).
        Assert.True(Play.Until(() => Vector3.Distance(Player.position, new Vector3(5, 1, 5)) < 2.5f, 3));
    }

    [Fact]
    public void ArmourAbsorbsOneHitEachAndHitsAreSpacedByTheDamageWindow()
    {
        StartRound(3, 60f);
        UpgradeManager.Instance.AddUpgrade(UpgradeType.Armor);
        // The Armor upgrade gives three plates.
        Assert.Equal(3, UpgradeManager.Instance.ArmorLevel);
        float Laser()
        {
            float before = Stats.statData.remainingTime;
            // Shot at the player as an enemy shoots.
            var shot = Spawn(PoolManager.Instance.GetPooledBulletByType(BulletType.EnemyBullet), Player.position + new Vector3(0, 0, 3))
                .GetComponent<Bullet>();
            // Set up as an enemy shot with 3f, matching the three seconds an unarmoured hit costs
            // below.
            shot.SetupBullet(3f);
            shot.BulletForce = 900f;
            shot.SetBulletForce(Vector3.back);
            Play.Do("wait 0.3");
            // The 0.3 s the timer runs on its own is taken out, so the result is only what the hit
            // cost.
            return before - 0.3f - Stats.statData.remainingTime;
        }
        // Each of the first three hits removes one plate, costs no time and gives a white flash.
        for (int plates = 2; plates >= 0; plates--)
        {
            Assert.InRange(Laser(), -0.05f, 0.05f);
            Assert.Equal(plates, UpgradeManager.Instance.ArmorLevel);
            Assert.Equal(1f, Stats.statUI.flashUI.color.b); // a white flash, not red
        }
        Assert.False(UpgradeManager.Instance.armorPlates[0].enabled);
        // With no plates left, a hit costs the full three seconds.
        Assert.InRange(Laser(), 2.95f, 3.05f);
        Assert.InRange(Laser(), -0.05f, 0.05f); // within playerDamageTime of the last hit
        Play.Do("wait 0.5");
        // After 0.5 s the damage window has passed, and the next hit costs three seconds again.
        Assert.InRange(Laser(), 2.95f, 3.05f);
    }
}
