using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Jobs 15 and 19: enemies, mobile mode.
public class EnemyMobileTests
{
    // Loads, adds a box to the first room's formation before the room is built (x, z from its
    // centre; the player starts at -20, -20, which is 5, 5 in the world) and clicks play.
    static void StartWith(BoxType type, float x, float z, float yaw)
    {
        Play.Load();
        Random.InitState(1);
        var data = (BoxFormationData)Inspector.Get(LevelGenerator.Instance, "_tutorialBoxFormation");
        data._boxes = data._boxes.Append(new BoxSaveData
            { _boxType = type, _position = new Vector3(x, 1, z), _eulerAngles = new Vector3(0, yaw, 0) }).ToArray();
        Assert.True(Play.Until(() => Play.Shown("play")));
        Play.Do("click play");
    }

    // Starts a round in the first room, its randomness seeded.
    static void Round(bool mobile = false)
    {
        Play.StartRound(mobile);
        Random.InitState(1);
    }

    // An enemy out of its pool as a spawner sends it, its primary state changed if given.
    static Enemy Put(EnemyType type, float x, float z, PrimaryState? state = null)
    {
        var e = PoolManager.Instance.GetPooledEnemyByType(type).GetComponent<Enemy>();
        if (state != null)
        {
            e.enemyTypeData = Object.Instantiate(e.enemyTypeData);
            e.enemyTypeData.primaryState = state.Value;
        }
        e.transform.position = new Vector3(x, 1, z);
        e.gameObject.SetActive(true);
        return e;
    }

    static Enemy[] Enemies() => Object.FindObjectsOfType<Enemy>();
    static Vector2 Heading(Enemy e) => (Vector2)Inspector.Get(e, "destination");
    static float TimeLeft => PlayerStats.Instance.statData.remainingTime;
    static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);
    static Item[] Drops(ItemType type, Enemy e) => Object.FindObjectsOfType<Item>().Where(i =>
        ((ItemTypeData)Inspector.Get(i, "itemData")).type == type && Flat(i.transform.position - e.transform.position).magnitude < 1f).ToArray();
    static void Ring(BoxType type, float x, float z)
    {
        foreach (var (dx, dz) in new[] { (-4, 0), (4, 0), (0, -4), (0, 4) })
        {
            var box = PoolManager.Instance.GetPooledBoxByType(type);
            box.transform.position = new Vector3(x + dx, 1, z + dz);
            box.SetActive(true);
        }
    }
    static bool Active(BulletType type) =>
        PoolManager.Instance.bulletPools[(int)type].value.pool.Cast<Transform>().Any(t => t.gameObject.activeSelf);

    [Fact]
    public void SpawnersOfTheEnteredRoomSendEnemiesThatShootAndDie()
    {
        StartWith(BoxType.SpawnBlue, -16.5f, -9, -90); // at 8.5, 16; its enemies come out at 5, 16
        var spawner = Object.FindObjectsOfType<EnemySpawner>().Single();
        Enemy blue = Enemies().Single();
        Assert.Equal(EnemyType.Blue, blue.enemyTypeData.enemyType);
        Assert.Same(spawner.transform.parent, blue.transform.parent);
        float time = TimeLeft;
        Assert.True(Play.Until(() => TimeLeft < time, 5f)); // its shot's laser
        Assert.Equal(time - 3f, TimeLeft);
        var score = PlayerStats.Instance.statData.score;
        Play.Do("look -22.5 0\nhold Action 1.5"); // face it and fire
        Assert.True(blue.IsDead);
        Assert.Equal(score + 150, PlayerStats.Instance.statData.score);
        Item drop = Drops(ItemType.SuperCash, blue).Single();
        Assert.True(Play.Until(() => !blue.gameObject.activeSelf, 1f)); // its death clip's event
        Assert.Same(PoolManager.Instance.enemyPools[1].value.pool, blue.transform.parent);
        int cash = PlayerStats.Instance.statData.cash;
        Play.Do("move 0 1 2"); // into its drop
        Assert.False(drop.gameObject.activeInHierarchy);
        Assert.True(PlayerStats.Instance.statData.cash >= cash + 1000); // super cash pays 1000 or 2500
    }

    [Fact]
    public void ChasersAndHitHuntersHeadForThePlayerAvoidersFleeItAndHitsFlashAndPush()
    {
        Round();
        Enemy red = Put(EnemyType.Red, 13, 5), gold = Put(EnemyType.Gold, 5, 13), black = Put(EnemyType.Black, 13, 13);
        Enemy seer = Put(EnemyType.Black, 5, 1.5f); // facing the player at first, it sees it
        Engine.Run(0.1f);
        Assert.Equal(new Vector2(0, 1), Heading(seer));
        Assert.Equal(new Vector2(-1, 0), Heading(red));
        Assert.Equal(new Vector2(0, 1), Heading(gold));
        Assert.True(red.enemySettings.isJumping && gold.enemySettings.isJumping);
        // The hunter looks only ahead, along an axis, so it has not seen the player on its diagonal.
        Vector3 toPlayer = Flat(PlayerMovement.Instance.transform.position - black.transform.position).normalized;
        Assert.True(Vector3.Dot(new Vector3(Heading(black).x, 0, Heading(black).y), toPlayer) < 0.9f);
        black.OnAttackedHandler(1f); // a hit flashes it red, pushes it away and shows it the player
        Engine.Step();
        Assert.True(((Renderer[])Inspector.Get(black, "enemyRends"))[0].materials[0].GetColor("_BaseColor").r > 0.8f);
        Assert.True(Vector3.Dot(Flat(black.Receiver.impact), toPlayer) < 0f);
        Assert.True(Vector3.Dot(new Vector3(Heading(black).x, 0, Heading(black).y), toPlayer) > 0.999f);
    }

    [Fact]
    public void EatersGoForBoxesButNotSpawnersAndGrowUpToTheirCap()
    {
        Round();
        // Each is ringed by boxes, so it sees one whichever way it faces.
        Enemy green = Put(EnemyType.Green, 50, 10), nextToSpawners = Put(EnemyType.Green, 50, 40);
        Ring(BoxType.Wooden, 50, 10);
        Ring(BoxType.SpawnGreen, 50, 40);
        Enemy chaser = Put(EnemyType.Green, 12, 5, PrimaryState.EatChase); // in range: it chases at double speed
        Engine.Run(0.1f);
        Box target = (Box)Inspector.Get(green, "boxObject");
        Assert.NotNull(target);
        Assert.Null(Inspector.Get(nextToSpawners, "boxObject"));
        Assert.Equal(new Vector2(-1, 0), Heading(chaser));
        Assert.Equal(-6f, chaser.enemySettings.moveDirection.x);
        Assert.True(Play.Until(() => target.isBroken, 3f));
        Engine.Step();
        Assert.Equal(1.25f, green.transform.localScale.x, 3);
        for (int i = 0; i < 10; i++) green.SetGrowValue();
        Engine.Step();
        Assert.Equal(green.enemyTypeData.maxGrowScale, green.transform.localScale.x);
    }

    [Fact]
    public void ShootersFireAtThePlayerOnTheirAnimationEventWhenTheirStateAllows()
    {
        Round();
        Put(EnemyType.Blue, 5, 15);
        Put(EnemyType.Blue, 50, 50, PrimaryState.ShootChase); // out of range: it holds its fire
        Engine.Run(1.1f);
        Bullet shot = Object.FindObjectsOfType<Bullet>().Single();
        Vector3 toPlayer = (PlayerMovement.Instance.transform.position - shot.transform.position).normalized;
        Assert.True(Vector3.Dot(shot.GetComponent<Rigidbody>().velocity.normalized, toPlayer) > 0.99f);
    }

    [Fact]
    public void WithoutATargetEnemiesIdleWanderWaitOrBomb()
    {
        Round();
        Enemy blue = Put(EnemyType.Blue, 55, 55), red = Put(EnemyType.Red, 50, 20), black = Put(EnemyType.Black, 10, 55);
        Enemy gold = Put(EnemyType.Gold, 30, 55);
        Vector2 heading = Heading(gold);
        Engine.Run(0.5f);
        Assert.Equal(Vector2.zero, Heading(blue));
        Assert.True(Vector3.Dot(blue.transform.forward, Flat(PlayerMovement.Instance.transform.position - blue.transform.position).normalized) > 0.99f);
        Assert.True(Play.Until(() => red.enemySettings.isWaiting, 4f));
        Vector3 at = red.transform.position;
        Engine.Run(0.5f);
        Assert.Equal(Flat(at), Flat(red.transform.position));
        Assert.True(red.enemySettings.isWaiting);
        Assert.True(Play.Until(() => Active(BulletType.EnemyBomb), 4f));
        Assert.True(black.enemySettings.isWaiting);
        Assert.True(Play.Until(() => Heading(gold) != heading, 4f));
        Assert.False(gold.enemySettings.isWaiting);

        // Upside down, an idler falls up and rests against the ceiling above it.
        var hanging = PoolManager.Instance.GetPooledEnemyByType(EnemyType.Blue).GetComponent<Enemy>();
        hanging.enemyTypeData = Object.Instantiate(hanging.enemyTypeData);
        hanging.enemyTypeData.upsideDown = true;
        hanging.transform.position = new Vector3(30, 1, 30);
        hanging.gameObject.SetActive(true);
        var ceiling = new GameObject("ceiling").AddComponent<BoxCollider>();
        ceiling.size = new Vector3(4, 1, 4);
        ceiling.transform.position = new Vector3(30, 3.5f, 30);
        Engine.Run(1f);
        Assert.True(hanging.enemySettings.isGrounded);
        Assert.Equal(0f, hanging.enemySettings.fallIncrease);
    }

    [Fact]
    public void TouchingThePlayerCostsTimeAndEnemiesBumpEachOther()
    {
        Round();
        float time = TimeLeft;
        Enemy red = Put(EnemyType.Red, 6.2f, 5);
        Engine.Step();
        Assert.Equal(time - 0.5f, TimeLeft);
        Assert.True(red.IsBumped);
        Engine.Run(1.5f);
        Vector3 p = PlayerMovement.Instance.transform.position;
        Put(EnemyType.Black, p.x, p.z + 1.2f); // a black one costs 2.5
        Engine.Step();
        Assert.Equal(time - 3f, TimeLeft);
        Enemy a = Put(EnemyType.Red, 40, 50), b = Put(EnemyType.Red, 41.4f, 50);
        Engine.Step();
        Assert.True(a.IsBumped && b.IsBumped);
        Assert.True(a.Receiver.impact.x < 0 && b.Receiver.impact.x > 0);

        // Handed out again after a life cut short mid bump and hit flash, as a room's removal does.
        a.OnAttackedHandler(1f);
        Engine.Step();
        a.OnReturnToPoolHandler();
        a.gameObject.SetActive(true);
        Material body = ((Renderer[])Inspector.Get(a, "enemyRends"))[0].materials[0];
        Assert.Equal(body.color, body.GetColor("_BaseColor"));
        Assert.False(a.IsBumped);
        // A dying enemy drops the item it was given.
        b.AssignNewItem(ItemType.Multiplier);
        b.OnAttackedHandler(99f);
        Assert.Single(Drops(ItemType.Multiplier, b));
    }

    [Fact]
    public void SpawnersKeepToTheirCapDeathScoresDropsAndFreesASlotAndANukeKillsTheirEnemies()
    {
        StartWith(BoxType.SpawnBlue, 25, -5, 180); // at 50, 20; its enemies come out at 50, 16.5
        var spawner = Object.FindObjectsOfType<EnemySpawner>().Single();
        spawner.Set("_requiredWaitTime", 0.5f);
        Engine.Run(1.5f);
        Enemy[] three = Enemies();
        Assert.Equal(3, three.Length);
        Engine.Run(1f);
        Assert.Equal(3, Enemies().Length);

        Enemy first = three[0];
        UpgradeManager.Instance.AddUpgrade(UpgradeType.ComboKing);
        Play.Do("press SwitchWeapon\nwait 0.6");
        var score = PlayerStats.Instance.statData.score;
        first.OnAttackedHandler(99f);
        Assert.Equal(score + 150, PlayerStats.Instance.statData.score);
        Assert.True(PlayerStats.Instance.statUI.comboObject.activeSelf);
        Assert.Single(Drops(ItemType.SuperCash, first));
        Assert.Equal(3, Enemies().Length);
        Assert.True(Play.Until(() => Enemies().Length == 2, 1.1f));
        Assert.True(Play.Until(() => Enemies().Length == 3, 0.6f)); // its slot is free again

        UpgradeManager.Instance.SetPowerActive(PowerType.Nuke, true); // a nuke breaks the spawner and kills its enemies
        Assert.True(Play.Until(() => spawner.isBroken, 3.5f));
        Assert.True(Enemies().All(e => e.IsDead));
        Assert.True(Play.Until(() => Enemies().Length == 0, 1.1f));
    }

    [Fact]
    public void MobileControlsMoveLookJumpShootAndPause()
    {
        Round(true);
        Assert.True(new[] { "shoot", "jump", "swap", "pause" }.All(Play.Shown));
        Assert.Equal("Tap", WeaponSwitching.Instance.swapText.text);
        Transform player = PlayerMovement.Instance.transform;
        Vector3 start = player.position;
        Play.Do("touch move 0 1 0.5\ntouch look 10 0");
        Assert.Equal(5f, Flat(player.position - start).magnitude, 1); // forward, at 45 degrees
        Assert.Equal(start.x - player.position.x, start.z - player.position.z, 3);
        Assert.Equal(65f, player.eulerAngles.y, 3);
        Play.Do("click jump\nwait 0.2");
        Assert.True(player.position.y > start.y + 1f);
        int ammo = UpgradeManager.Instance.ammo;
        Play.Do("click shoot\nwait 0.6\nclick stopshoot");
        Assert.Equal(ammo - 3, UpgradeManager.Instance.ammo);
        Play.Do("wait 0.6");
        Assert.Equal(ammo - 3, UpgradeManager.Instance.ammo);
        Play.Do("click pause");
        Assert.True(GameManager.Instance.IsPaused);
        Assert.True(((GameObject)Scene.Hud["pausemenu"]).activeSelf);
    }

    [Fact]
    public void TouchLookTurnsByTheDragSinceTheLastFrameAndADragStartsAfresh()
    {
        Round(true);
        Transform player = PlayerMovement.Instance.transform;
        Play.Do("touch look 5 0\ntouch look 10 0"); // two drags, each lifted: 5, then 10
        Assert.Equal(75f, player.eulerAngles.y, 3);
        PlayerMovement.Instance.MobileLook(new Vector2(10, 0)); // one drag over two frames: 10, then 3 more
        Engine.Step();
        PlayerMovement.Instance.MobileLook(new Vector2(13, 0));
        Engine.Step();
        Assert.Equal(101f, player.eulerAngles.y, 3);
        Play.Do("touch look 3 60"); // the pitch stops at its clamp
        Assert.Equal(280f, Camera.main.transform.localEulerAngles.x, 3);
    }

    [Fact]
    public void AtAShopSpotTheMobileBuyButtonBuysItsUpgrade()
    {
        Round(true);
        // Put at the first spot of the shop room (the walk there belongs to the rooms' job).
        PlayerMovement.Instance.transform.position = ShopDisplay.Instance.itemDisplayPositions[0].position;
        Engine.Step();
        Assert.True(Play.Shown("mobilebuy"));
        Assert.False(Play.Shown("mobilead"));
        UpgradeType type = StoreManager.Instance.storeItemTypes[0];
        Play.Do("click mobilebuy");
        Assert.NotEqual(0, UpgradeManager.Instance.UpgradeLevel(type));
        Assert.True(StoreManager.Instance.slotPurchased[0]);
    }
}
