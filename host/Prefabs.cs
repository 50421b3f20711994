// Fill signature, for host/Scene.cs (call it inside the scene build, after the managers exist):
//   Prefabs.Fill(PoolManager pools, LevelGenerator levels, ItemManager items, StoreManager store,
//                UpgradeManager upgrades, ItemPop itemPop, AudioManager audio, GameManager game)
//
// Plays the part of the game's prefabs and data assets: a prefab for every pooled type (in enum
// order), the ScriptableObject data they use, the pool parents under the PoolManager, and the
// manager fields that hold prefabs or data (drop tables, cash and rarity weights, upgrade caps,
// power durations, store types, box formations, the sound prefab, GameTypeData). Art is blank:
// placeholder materials, particles and sprites. Prefab roots are inactive, as a pooled object is
// until the game takes it out (the sound prefab stays active: its source must play at once).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

public static class Prefabs
{
    // The made prefabs and data, for the scene to reuse if it needs one.
    public static GameObject[] Bullets, Boxes, Items, LevelObjects, StoreItems, Enemies;
    public static ItemTypeData[] ItemData;

    const int BoxLayer = 12;

    public static void Fill(PoolManager pools, LevelGenerator levels, ItemManager items, StoreManager store,
        UpgradeManager upgrades, ItemPop itemPop, AudioManager audio, GameManager game)
    {
        ItemData = new ItemTypeData[8];
        for (int i = 0; i < ItemData.Length; i++)
            ItemData[i] = ItemTypeDataFor((ItemType)i);

        Bullets = new[] { PlayerBullet(), EnemyBullet(), EnemyBomb(), BatWave(), ChainLightningBolt(),
            StickyBomb(), GhostBullet(), BulletDeathParticles() };
        Boxes = new GameObject[27];
        for (int i = 0; i < Boxes.Length; i++)
            Boxes[i] = BoxPrefab((BoxType)i);
        Items = new GameObject[8];
        for (int i = 0; i < Items.Length; i++)
            Items[i] = (ItemType)i == ItemType.Bomb ? BombItem() : ItemPrefab(ItemData[i]);
        LevelObjects = new[]
        {
            // A 10 x 10 piece, top at y = 0; the generator scales it to the room (and flips it as ceiling).
            Block(LevelObjectType.Floor, new Vector3(10f, 1f, 10f), new Vector3(0f, -0.5f, 0f)),
            Hallway(), SpinningBladePrefab(),
            // A raised block on one node.
            Block(LevelObjectType.RaisedFloor, new Vector3(10f, 3f, 10f), new Vector3(0f, 1.5f, 0f)),
            Barrier(),
            // Unit size: the generator scales it to (room width, 1, 10).
            Block(LevelObjectType.Bridge, new Vector3(1f, 1f, 1f), new Vector3(0f, -0.5f, 0f)),
            Block(LevelObjectType.Platform, new Vector3(6f, 2f, 6f), new Vector3(0f, 1f, 0f)),
            Sign(),
            // Walls stand up by their 90 degree x rotation: x is the length (one or two pieces), y the
            // thickness, z the height. Centred at half the room height, 36 covers rooms up to 3 pieces
            // high (the generator's height) without reaching down to the kill box at y = -10.
            Block(LevelObjectType.Wall, new Vector3(20f, 1f, 36f)),
            Block(LevelObjectType.WallHalf, new Vector3(10f, 1f, 36f)),
        };
        StoreItems = new GameObject[18];
        for (int i = 0; i < StoreItems.Length; i++)
            StoreItems[i] = StoreItemPrefab((UpgradeType)i);
        Enemies = new GameObject[5];
        for (int i = 0; i < Enemies.Length; i++)
            Enemies[i] = EnemyPrefab((EnemyType)i);

        SetPools(pools);

        items.Set("dropTables", DropTables())
            // Cash by rarity, Frequent to Legendary; below 100, 100 to 249 and 250 up pick the
            // three cash models. Super cash rolls the last two.
            .Set("cashAmounts", new[] { 10, 25, 50, 100, 250, 500, 1000, 2500 })
            .Set("weightAmounts", new[] { 400, 200, 120, 80, 50, 30, 15, 5 });

        upgrades.upgrades = Upgrades();
        // Indexed by PowerType; Time adds timer time and Nuke breaks every box when they end.
        upgrades.powers = new[]
        {
            Power(PowerType.Frenzy, 10), Power(PowerType.Time, 5), Power(PowerType.Multiplier, 15), Power(PowerType.Nuke, 3)
        };

        store.Set("storeTypeDatas", StoreTypes());

        levels.Set("_doorPiece", LevelObjects[(int)LevelObjectType.Door])
            .Set("_allBoxFormations", Formations())
            .Set("_tutorialBoxFormation", TutorialFormation());

        itemPop.itemTypeDatas = ItemData;

        GameObject sound = GameObject.CreatePrefab("Sound");
        sound.AddComponent<AudioSource>();
        audio.Set("soundPrefab", sound);

        game.Set("gameSettings.gameTypeData", ScriptableObject.CreateInstance<GameTypeData>());
    }

    #region Pools

    static void SetPools(PoolManager pools)
    {
        var bullet = new PoolManager.BulletPool[Bullets.Length];
        Transform group = Group(pools, "BulletPools");
        for (int i = 0; i < bullet.Length; i++)
            bullet[i] = new PoolManager.BulletPool { name = ((BulletType)i).ToString(), value = Pool(group, (BulletType)i, Bullets[i]) };

        var box = new PoolManager.BoxPool[Boxes.Length];
        group = Group(pools, "BoxPools");
        for (int i = 0; i < box.Length; i++)
            box[i] = new PoolManager.BoxPool { name = ((BoxType)i).ToString(), type = (BoxType)i, value = Pool(group, (BoxType)i, Boxes[i]) };

        var item = new PoolManager.ItemPool[Items.Length];
        group = Group(pools, "ItemPools");
        for (int i = 0; i < item.Length; i++)
            item[i] = new PoolManager.ItemPool { name = ((ItemType)i).ToString(), type = (ItemType)i, value = Pool(group, (ItemType)i, Items[i]) };

        var level = new PoolManager.LevelObjectPool[LevelObjects.Length];
        group = Group(pools, "LevelPools");
        for (int i = 0; i < level.Length; i++)
        {
            var type = (LevelObjectType)i;
            level[i] = new PoolManager.LevelObjectPool
            {
                name = type.ToString(), type = type, prefabs = new[] { LevelObjects[i] }, pool = Group(group, type.ToString())
            };
        }

        var storePool = new PoolManager.StorePool[StoreItems.Length];
        group = Group(pools, "StorePools");
        for (int i = 0; i < storePool.Length; i++)
            storePool[i] = new PoolManager.StorePool { name = ((UpgradeType)i).ToString(), type = (UpgradeType)i, value = Pool(group, (UpgradeType)i, StoreItems[i]) };

        var enemy = new PoolManager.EnemyPool[Enemies.Length];
        group = Group(pools, "EnemyPools");
        for (int i = 0; i < enemy.Length; i++)
            enemy[i] = new PoolManager.EnemyPool { name = ((EnemyType)i).ToString(), type = (EnemyType)i, value = Pool(group, (EnemyType)i, Enemies[i]) };

        pools.bulletPools = bullet;
        pools.boxPools = box;
        pools.itemPools = item;
        pools.levelPools = level;
        pools.storePools = storePool;
        pools.enemyPools = enemy;
    }

    static PoolManager.Pool Pool(Transform group, Enum type, GameObject prefab) =>
        new PoolManager.Pool { pool = Group(group, type.ToString()), prefab = prefab };

    // A scene object (pool parent) under the given parent.
    static Transform Group(Component parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.transform;
    }

    #endregion

    #region Helpers

    static GameObject Root(string name)
    {
        GameObject root = GameObject.CreatePrefab(name);
        root.SetActive(false);
        return root;
    }

    static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
    {
        var go = new GameObject(name) { layer = parent.layer };
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    static BoxCollider BoxCol(GameObject go, Vector3 size, Vector3 center = default, bool trigger = false)
    {
        var col = go.AddComponent<BoxCollider>();
        col.size = size;
        col.center = center;
        col.isTrigger = trigger;
        return col;
    }

    static SphereCollider SphereCol(GameObject go, float radius, bool trigger = false)
    {
        var col = go.AddComponent<SphereCollider>();
        col.radius = radius;
        col.isTrigger = trigger;
        return col;
    }

    static Rigidbody Body(GameObject go, bool gravity)
    {
        var rb = go.AddComponent<Rigidbody>();
        rb.useGravity = gravity;
        return rb;
    }

    static Renderer Mesh(GameObject go, Color color)
    {
        var rend = go.AddComponent<Renderer>();
        rend.sharedMaterials = new[] { new Material { color = color } };
        return rend;
    }

    static ParticleSystem Particles(GameObject parent, string name) => Child(parent, name).AddComponent<ParticleSystem>();

    internal static Animator Anim(GameObject go, string defaultState)
    {
        var anim = go.AddComponent<Animator>();
        anim.defaultState = defaultState;
        return anim;
    }

    internal static AnimationEvent Event(float time, string function, int arg = 0) =>
        new AnimationEvent { time = time, functionName = function, intParameter = arg };

    static T Data<T>(string name) where T : ScriptableObject, new()
    {
        T data = ScriptableObject.CreateInstance<T>();
        data.name = name;
        return data;
    }

    #endregion

    #region Bullets

    // Physics bullet: pushed by SetBulletForce, ended by its lifetime or a hit.
    static GameObject BulletBase(string name, BulletType type, out Bullet bullet)
    {
        GameObject root = Root(name);
        root.tag = "Bullet";
        Body(root, false);
        SphereCol(root, 0.25f);
        bullet = root.AddComponent<Bullet>();
        bullet.Set("bulletType", type);
        return root;
    }

    static GameObject PlayerBullet()
    {
        GameObject root = BulletBase("PlayerBullet", BulletType.PlayerBullet, out Bullet bullet);

        // Meteor bullets: the area of effect, scaled and shown by SetupBullet.
        GameObject meteor = Child(root, "MeteorField");
        SphereCol(meteor, 0.5f, true);
        meteor.AddComponent<MeteorField>();
        meteor.SetActive(false);

        // Supercharge: a trigger, wider than the bullet, that fires chain lightning at what it nears.
        GameObject chain = Child(root, "ChainLightning");
        SphereCol(chain, 3f, true);
        chain.AddComponent<ChainLightningSpawner>();
        chain.SetActive(false);

        bullet.Set("meteorField", meteor.transform)
            .Set("chainLightning", chain.GetComponent<ChainLightningSpawner>())
            .Set("bounceMaterial", new PhysicMaterial { name = "Bounce" });
        return root;
    }

    static GameObject GhostBullet() => BulletBase("GhostBullet", BulletType.GhostBullet, out _);

    // An enemy shot; its laser trigger costs the player time on contact.
    static GameObject EnemyBullet()
    {
        GameObject root = BulletBase("EnemyBullet", BulletType.EnemyBullet, out _);
        GameObject laser = Child(root, "Laser");
        SphereCol(laser, 0.35f, true);
        laser.AddComponent<Laser>();
        return root;
    }

    // A bomb dropped by a hovering enemy: it falls, explodes on its first trigger contact, and is
    // returned by its lifetime.
    static GameObject EnemyBomb()
    {
        GameObject root = Root("EnemyBomb");
        Body(root, true);
        root.AddComponent<TemporaryBullet>().Set("_bulletType", BulletType.EnemyBomb).Set("_maxLifeTime", 4f);

        GameObject child = Child(root, "Bomb");
        SphereCol(child, 0.25f, true);
        Animator anim = Anim(child, "Idle");
        anim.AddClip("Explode", "ActivateBomb", 0.2f, Event(0f, "ExplodeBomb"));
        anim.AddClip("Exploded", "DeactivateBomb", 0.5f);
        Bomb bomb = child.AddComponent<Bomb>();
        bomb.activateOnCollision = true;
        bomb.anim = anim;
        bomb.Set("_ps", Particles(child, "Explosion")).Set("shakeDuration", 0.3f).Set("shakeAmount", 0.3f);
        child.AddComponent<BombCollisionActivation>().Set("bomb", bomb);
        return root;
    }

    // The bat's frenzy wave: moved forward by the bullet, kills what it hits ("Wave" tag).
    static GameObject BatWave()
    {
        GameObject root = Root("BatWave");
        root.tag = "Wave";
        Body(root, false);
        BoxCol(root, new Vector3(3f, 1f, 1f));
        root.AddComponent<Bullet>().Set("bulletType", BulletType.BatWave);
        return root;
    }

    static GameObject ChainLightningBolt()
    {
        GameObject root = Root("ChainLightning");
        root.tag = "ChainLightning";
        SphereCol(root, 3f, true);
        root.AddComponent<ChainLightning>().Set("_radius", 3f).Set("_damage", 1);
        return root;
    }

    static GameObject StickyBomb()
    {
        GameObject root = Root("StickyBomb");
        // Explosion, EnergyExplosion, BubblePoof, Casing, Flash: the order StickyGrenade scales them in.
        var systems = new List<ParticleSystem>();
        foreach (string name in new[] { "Explosion", "EnergyExplosion", "BubblePoof", "Casing", "Flash" })
            systems.Add(Particles(root, name));
        // The first system's start delay is the fuse.
        ParticleSystem.MainModule main = systems[0].main;
        main.startDelay = 0.5f;
        StickyGrenade grenade = root.AddComponent<StickyGrenade>();
        grenade._explosionRadius = 4f;
        // By StickyGrenades level 0 to 5.
        grenade._damage = new[] { 1f, 2f, 3f, 4f, 5f, 6f };
        grenade.Set("particleSystems", systems).Set("shakeAmount", 0.2f).Set("shakeDuration", 0.2f);
        return root;
    }

    static GameObject BulletDeathParticles()
    {
        GameObject root = Root("BulletDeathParticles");
        root.AddComponent<ParticleSystem>();
        root.AddComponent<TemporaryBullet>().Set("_bulletType", BulletType.BulletDeathParticles).Set("_maxLifeTime", 0.5f);
        return root;
    }

    #endregion

    #region Boxes

    // type, health, scale, score, combo time (on the 0 to 100 combo bar), drop table, colour
    static readonly (BoxType type, float health, int scale, int score, int combo, DropTable drop, Color color)[] BoxKinds =
    {
        (BoxType.Wooden, 3, 1, 10, 10, DropTable.WoodenBox, new Color(0.6f, 0.4f, 0.2f)),
        (BoxType.LargeWooden, 6, 2, 25, 20, DropTable.WoodenBoxLarge, new Color(0.6f, 0.4f, 0.2f)),
        (BoxType.Metal, 8, 1, 30, 20, DropTable.MetalBox, new Color(0.6f, 0.6f, 0.65f)),
        (BoxType.LargeMetal, 16, 2, 60, 30, DropTable.MetalBoxLarge, new Color(0.6f, 0.6f, 0.65f)),
        (BoxType.Growing, 5, 1, 40, 20, DropTable.GrowBox, new Color(0.8f, 0.5f, 1f)),
        (BoxType.Black, 12, 1, 50, 30, DropTable.BlackBox, new Color(0.1f, 0.1f, 0.1f)),
        (BoxType.LargeBlack, 24, 2, 100, 40, DropTable.BlackBoxLarge, new Color(0.1f, 0.1f, 0.1f)),
        (BoxType.Ice, 2, 1, 15, 10, DropTable.Easy, new Color(0.7f, 0.9f, 1f)),
        (BoxType.LargeIce, 4, 2, 30, 20, DropTable.Normal, new Color(0.7f, 0.9f, 1f)),
        (BoxType.Gold, 20, 1, 200, 30, DropTable.GoldBox, new Color(1f, 0.84f, 0f)),
        (BoxType.SpawnGreen, 10, 1, 150, 30, DropTable.SpawnBoxGreen, Color.green),
        (BoxType.SpawnBlue, 10, 1, 150, 30, DropTable.SpawnBoxBlue, Color.blue),
        (BoxType.SpawnRed, 10, 1, 150, 30, DropTable.SpawnBoxRed, Color.red),
        (BoxType.SpawnBlack, 10, 1, 150, 30, DropTable.SpawnBoxBlack, Color.black),
        (BoxType.SpawnGold, 10, 1, 150, 30, DropTable.SpawnBoxGold, new Color(1f, 0.84f, 0f)),
        (BoxType.Green, 8, 1, 50, 20, DropTable.GreenBox, new Color(0.2f, 0.8f, 0.2f)),
        (BoxType.Shrinking, 5, 1, 40, 20, DropTable.ShrinkBox, new Color(1f, 0.6f, 0.8f)),
        (BoxType.Splitting, 4, 1, 30, 10, DropTable.SplitBox, new Color(1f, 0.5f, 0f)),
        (BoxType.Metal2, 10, 1, 40, 20, DropTable.MetalBox, new Color(0.55f, 0.55f, 0.6f)),
        (BoxType.Metal3, 12, 1, 50, 20, DropTable.MetalBox, new Color(0.5f, 0.5f, 0.55f)),
        (BoxType.Metal4, 14, 1, 60, 30, DropTable.MetalBoxLarge, new Color(0.45f, 0.45f, 0.5f)),
        (BoxType.Metal5, 16, 1, 70, 30, DropTable.MetalBoxLarge, new Color(0.4f, 0.4f, 0.45f)),
        (BoxType.Balloon, 3, 1, 20, 10, DropTable.VeryEasy, new Color(1f, 0.3f, 0.3f)),
        (BoxType.Bat, 3, 1, 20, 10, DropTable.VeryEasy, new Color(0.3f, 0.3f, 0.4f)),
        (BoxType.BatV2, 5, 1, 40, 20, DropTable.Easy, new Color(0.3f, 0.3f, 0.5f)),
        (BoxType.BalloonV2, 5, 1, 40, 20, DropTable.Easy, new Color(1f, 0.3f, 0.5f)),
        (BoxType.FloatyTank, 20, 2, 150, 40, DropTable.Hard, new Color(0.3f, 0.5f, 0.3f)),
    };

    // A box: root on the box layer with the box script, Rigidbody and collider; the "box" mesh
    // child (tinted), and the break particles child.
    static GameObject BoxPrefab(BoxType type)
    {
        var kind = BoxKinds[(int)type];
        BoxTypeData data = Data<BoxTypeData>(type + "BoxData");
        data.type = type;
        data.dropTable = kind.drop;
        data.health = kind.health;
        data.scale = kind.scale;
        data.score = kind.score;
        data.comboTime = kind.combo;
        data.colors = new[] { kind.color };

        GameObject root = Root(type + "Box");
        root.layer = BoxLayer;
        Body(root, true);
        BoxCol(root, new Vector3(2f, 2f, 2f));
        GameObject mesh = Child(root, "box");
        Mesh(mesh, kind.color);
        ParticleSystem particles = Particles(root, "BreakParticles");

        Box box = AddBoxScript(root, type, mesh);
        box.dropTable = kind.drop;
        box.Set("boxData", data).Set("boxBreakParticles", particles).Set("box", mesh);
        return root;
    }

    static Box AddBoxScript(GameObject root, BoxType type, GameObject mesh)
    {
        switch (type)
        {
            case BoxType.Growing:
                return root.AddComponent<GrowingBox>().Set("scaleAmountPerHit", 1.1f);
            case BoxType.Shrinking:
                // No shrinking script exists; a growing box below 1 shrinks with each hit.
                return root.AddComponent<GrowingBox>().Set("scaleAmountPerHit", 0.9f);
            case BoxType.Gold:
                Animator anim = Anim(mesh, "Idle");
                anim.AddClip("Hit", "HitTrigger", 0.3f);
                return root.AddComponent<GoldBox>().Set("_anim", anim);
            case BoxType.Green:
                return root.AddComponent<GreenBox>().Set("_healAmount", 1f).Set("_healInverval", 1f);
            case BoxType.Splitting:
                return root.AddComponent<SplittingBox>().Set("percentChanceToSplit", 25);
            case BoxType.Black:
            case BoxType.LargeBlack:
                return root.AddComponent<BlackBox>();
            case BoxType.Balloon:
            case BoxType.BalloonV2:
            case BoxType.FloatyTank:
                return root.AddComponent<BalloonBox>();
            case BoxType.Bat:
            case BoxType.BatV2:
                return root.AddComponent<BatBox>();
            case BoxType.SpawnGreen:
            case BoxType.SpawnBlue:
            case BoxType.SpawnRed:
            case BoxType.SpawnBlack:
            case BoxType.SpawnGold:
                var enemy = (EnemyType)(type - BoxType.SpawnGreen);
                // Enemies come out at the mesh: on the floor in front of the spawner, clear of its
                // collider, which they would otherwise break on their first contact.
                mesh.transform.localPosition = new Vector3(0f, -1f, 3.5f);
                return root.AddComponent<EnemySpawner>().Set("_enemy", enemy).Set("_maxEnemies", 3).Set("_requiredWaitTime", 6f);
            default:
                return root.AddComponent<Box>();
        }
    }

    #endregion

    #region Items

    static ItemTypeData ItemTypeDataFor(ItemType type)
    {
        ItemTypeData data = Data<ItemTypeData>(type + "ItemData");
        data.type = type;
        data.score = type switch
        {
            ItemType.Cash => 10,
            ItemType.Key => 100,
            ItemType.Bomb => 0,
            ItemType.SuperCash => 100,
            _ => 50
        };
        data.sprite = Sprite.Create(type + "Icon");
        return data;
    }

    // An item: root with the Rigidbody and a solid collider to land on; first child "Item" with the
    // pick-up trigger, and a hovering model under it (three cash models for cash).
    static GameObject ItemPrefab(ItemTypeData data)
    {
        GameObject root = Root(data.type + "Item");
        Body(root, true);
        BoxCol(root, new Vector3(1f, 1f, 1f));

        GameObject itemObj = Child(root, "Item");
        SphereCol(itemObj, 1f, true);
        Item item = itemObj.AddComponent<Item>();
        item.Set("itemData", data).Set("itemLifeTime", 10f).Set("itemForceDown", 10f);

        GameObject model = Child(itemObj, "Model");
        model.AddComponent<ItemHover>();
        if (data.type == ItemType.Cash || data.type == ItemType.SuperCash)
        {
            item.cashModels = new[] { Child(model, "CashSmall"), Child(model, "CashMedium"), Child(model, "CashLarge") };
        }
        else
        {
            item.cashModels = new GameObject[0];
        }
        return root;
    }

    // The bomb item: its fuse starts when it is dropped; it explodes, then returns to the pool.
    static GameObject BombItem()
    {
        GameObject root = Root("BombItem");
        Body(root, true);
        BoxCol(root, new Vector3(1f, 1f, 1f));

        GameObject child = Child(root, "Bomb");
        Animator anim = Anim(child, "Idle");
        anim.AddClip("Fuse", "ActivateBomb", 3f, Event(3f, "ExplodeBomb"));
        anim.AddClip("Exploded", "DeactivateBomb", 0.5f, Event(0.5f, "OnReturnToPoolHandler"));
        Bomb bomb = child.AddComponent<Bomb>();
        bomb.anim = anim;
        bomb.Set("_ps", Particles(child, "Explosion")).Set("shakeDuration", 0.3f).Set("shakeAmount", 0.3f);
        return root;
    }

    #endregion

    #region Level objects

    static GameObject LevelPiece(LevelObjectType type)
    {
        GameObject root = Root(type.ToString());
        root.AddComponent<LevelObject>().Set("_levelObjectType", type);
        return root;
    }

    // A level piece that is a solid box.
    static GameObject Block(LevelObjectType type, Vector3 size, Vector3 center = default)
    {
        GameObject root = LevelPiece(type);
        BoxCol(root, size, center);
        return root;
    }

    // A force-field wall: it sounds and flashes when something hits it.
    static GameObject Barrier()
    {
        GameObject root = Block(LevelObjectType.Barrier, new Vector3(8f, 4f, 1f), new Vector3(0f, 2.05f, 0f));
        Animator anim = Anim(root, "Idle");
        anim.AddClip("Hit", "ForceFieldHit", 0.3f);
        root.AddComponent<ForceField>().Set("_anim", anim);
        return root;
    }

    // A tutorial sign: the generator puts the message sprite into its image.
    static GameObject Sign()
    {
        GameObject root = LevelPiece(LevelObjectType.Sign);
        GameObject image = Child(root, "Image");
        image.AddComponent<Image>();
        image.AddComponent<LocalizeSpriteEvent>();
        return root;
    }

    static GameObject SpinningBladePrefab()
    {
        GameObject root = Root("SpinningBlade");
        root.tag = "SpinningBlade";
        // The pivot is at the bottom, so it stands on the floor it is placed on.
        var cc = root.AddComponent<CharacterController>();
        cc.radius = 1f;
        cc.height = 2f;
        cc.center = new Vector3(0f, 1f, 0f);
        Animator anim = Anim(root, "Spin");
        SpinningBlade blade = root.AddComponent<SpinningBlade>();
        blade.characterController = cc;
        blade.animator = anim;
        blade.force = 10f;
        blade.mass = 1f;
        blade.Set("damage", 1f);

        // The blades reach past the hub.
        GameObject trigger = Child(root, "Blades");
        BoxCol(trigger, new Vector3(4f, 1f, 4f), new Vector3(0f, 0.5f, 0f), true);
        trigger.AddComponent<SpinningTrigger>().blade = blade;
        return root;
    }

    // The door between two rooms: a 10 x 20 hallway centred between them, the in door on the room
    // side (z = -10) and the out door on the next room's side (z = +10), with the triggers in walking
    // order: door (in the room), in, out, next room.
    static GameObject Hallway()
    {
        GameObject root = Root("Hallway");
        LoadingHallway hallway = root.AddComponent<LoadingHallway>();
        BoxCol(root, new Vector3(10f, 1f, 20f), new Vector3(0f, -0.5f, 0f));

        GameObject left = Child(root, "LeftWall", new Vector3(-5.5f, 15f, 0f));
        BoxCol(left, new Vector3(1f, 30f, 20f));
        GameObject right = Child(root, "RightWall", new Vector3(5.5f, 15f, 0f));
        BoxCol(right, new Vector3(1f, 30f, 20f));

        GameObject inDoor = Child(root, "InDoor", new Vector3(0f, 15f, -10f));
        BoxCol(inDoor, new Vector3(10f, 30f, 1f));
        GameObject outDoor = Child(root, "OutDoor", new Vector3(0f, 15f, 10f));
        BoxCol(outDoor, new Vector3(10f, 30f, 1f));

        GameObject doorTrigger = Trigger(root, "DoorTrigger", -13f, 4f, hallway.WhenDoorTriggerEntered);
        GameObject inTrigger = Trigger(root, "InTrigger", -5f, 2f, hallway.WhenInTriggerEnter);
        GameObject outTrigger = Trigger(root, "OutTrigger", 5f, 2f, hallway.WhenOutTriggerEnter);
        Trigger(root, "NextRoomTrigger", 13f, 4f, hallway.WhenNextRoomTriggerEntered);

        hallway.doorTrigger = doorTrigger;
        hallway.Set("inDoor", inDoor).Set("outDoor", outDoor).Set("inTrigger", inTrigger).Set("outTrigger", outTrigger);
        return root;
    }

    static GameObject Trigger(GameObject parent, string name, float z, float depth, UnityAction<Collider> call)
    {
        GameObject go = Child(parent, name, new Vector3(0f, 5f, z));
        BoxCol(go, new Vector3(10f, 10f, depth), default, true);
        var trigger = go.AddComponent<CustomTrigger>();
        trigger.onTriggerEnter = new UnityEvent<Collider>();
        trigger.onTriggerEnter.AddListener(call);
        return go;
    }

    #endregion

    #region Store items

    static GameObject StoreItemPrefab(UpgradeType type)
    {
        GameObject root = Root("Store" + type);
        root.AddComponent<StoreItem>().Set("_upgradeType", type);
        Animator anim = Anim(root, "Idle");
        anim.AddClip("Lower", "Lower", 0.5f);
        GameObject bubble = Child(root, "Bubble", new Vector3(0f, 1.5f, 0f));
        ItemHover hover = bubble.AddComponent<ItemHover>();
        root.AddComponent<StoreItemAnimation>().bubble = hover;
        return root;
    }

    #endregion

    #region Enemies

    static EnemyTypeData EnemyData(EnemyType type)
    {
        EnemyTypeData data = Data<EnemyTypeData>(type + "EnemyData");
        data.enemyType = type;
        data.bulletType = BulletType.None;
        data.dropItemType = ItemType.SuperCash; // the cash drop that Enemy.GenerateItem prices
        data.comboTime = 2f;
        data.impactForce = 10f;
        data.minWait = 1;
        data.maxWait = 3;
        data.obstructionLOS = 3f;
        data.playerLOS = 20f;
        data.boxLOS = 30f;
        data.travelDistance = 10f;
        data.minTravel = 5f;
        data.maxTravel = 15f;
        switch (type)
        {
            case EnemyType.Green:
                // Eats boxes and grows.
                data.primaryState = PrimaryState.Eat;
                data.secondaryState = SecondaryState.Wander;
                data.health = 4f;
                data.score = 100;
                data.speed = 3f;
                data.growEnemy = true;
                data.maxGrowScale = 2.5f;
                data.growAmount = 0.25f;
                data.randomizeDistance = true;
                break;
            case EnemyType.Blue:
                // Stands and shoots at the player.
                data.primaryState = PrimaryState.Shoot;
                data.secondaryState = SecondaryState.Idle;
                data.bulletType = BulletType.EnemyBullet;
                data.bulletForce = 900f;
                data.bulletLifeTime = 3f;
                data.health = 5f;
                data.score = 150;
                data.speed = 2f;
                break;
            case EnemyType.Red:
                // Chases the player, pausing after each jump or turn.
                data.primaryState = PrimaryState.Chase;
                data.secondaryState = SecondaryState.Wait;
                data.waitOnJump = true;
                data.maxWait = 2;
                data.health = 6f;
                data.score = 200;
                data.speed = 5f;
                data.dropItemType = ItemType.Time;
                break;
            case EnemyType.Black:
                // Hovers, hunts the player and drops bombs.
                data.primaryState = PrimaryState.Hunt;
                data.secondaryState = SecondaryState.Bomb;
                data.bulletType = BulletType.EnemyBomb;
                data.hover = true;
                data.health = 10f;
                data.score = 300;
                data.speed = 3f;
                data.dropItemType = ItemType.Frenzy;
                break;
            case EnemyType.Gold:
                // Runs from the player; drops a random power.
                data.primaryState = PrimaryState.Avoid;
                data.secondaryState = SecondaryState.Wander;
                data.health = 8f;
                data.score = 500;
                data.speed = 6f;
                data.dropRandomPowerItem = true;
                break;
        }
        return data;
    }

    static readonly Color[] EnemyColors =
        { Color.green, Color.blue, Color.red, new Color(0.1f, 0.1f, 0.1f), new Color(1f, 0.84f, 0f) };

    // An enemy: root with the CharacterController, Enemy and ImpactReceiver; the "Model" child holds
    // the animator (damage, death with its event, and a looping idle that fires the projectile
    // event) and the body, eyes and face renderers; emitters in front, below and above. The pivot
    // is at the bottom, so growing scales the body up from the floor, not into it.
    static GameObject EnemyPrefab(EnemyType type)
    {
        EnemyTypeData data = EnemyData(type);

        GameObject root = Root(type + "Enemy");
        root.tag = "Enemy";
        var cc = root.AddComponent<CharacterController>();
        cc.radius = 0.75f;
        cc.height = 1.5f;
        cc.center = new Vector3(0f, 0.75f, 0f);
        Enemy enemy = root.AddComponent<Enemy>();
        root.AddComponent<ImpactReceiver>().characterController = cc;

        GameObject model = Child(root, "Model", new Vector3(0f, 0.75f, 0f));
        Animator anim = Anim(model, "Idle");
        // Death is listed first so it wins over the damage trigger set by the same hit.
        anim.AddClip("Death", "Death", 1f, Event(1f, "Death"));
        anim.AddClip("Damage", "Damage", 0.3f);
        // Looping default state: shooters shoot through this event.
        anim.AddClip("Idle", null, 2f, Event(1f, "Projectile"));
        model.AddComponent<EnemyAnimatorAccess>().Set("m_Enemy", enemy);
        var rends = new[]
        {
            Mesh(Child(model, "Body"), EnemyColors[(int)type]),
            Mesh(Child(model, "Eyes"), Color.white),
            Mesh(Child(model, "Face"), Color.black)
        };

        GameObject emitter = Child(root, "BulletEmitter", new Vector3(0f, 0.75f, 1.5f));
        GameObject bombLow = Child(root, "BombEmitter", new Vector3(0f, -0.3f, 0f));
        GameObject bombHigh = Child(root, "BombEmitterUpsideDown", new Vector3(0f, 1.8f, 0f));

        enemy.enemyTypeData = data;
        enemy.enemySettings = new Enemy.EnemySettings
        {
            health = data.health,
            chaseRange = type == EnemyType.Gold ? 12f : 15f,
            gravityForce = 10f,
            // A hovering enemy has no gravity to bring a jump down.
            jumpForce = data.hover ? 0f : 6f,
            fallRate = 3f
        };
        enemy.Set("animator", anim)
            .Set("bulletEmitter", emitter.transform)
            .Set("bombEmitters", new[] { bombLow.transform, bombHigh.transform })
            .Set("enemyRends", rends);
        return root;
    }

    #endregion

    #region Drop tables

    // Every list has one drop per rarity, Frequent to Legendary, so every roll uses the same
    // weights. None is no drop.
    static ItemManager.DropList[] DropTables()
    {
        const ItemType N = ItemType.None, C = ItemType.Cash, B = ItemType.Bomb, F = ItemType.Frenzy,
            M = ItemType.Multiplier, K = ItemType.Nuke, T = ItemType.Time, S = ItemType.SuperCash;
        ItemType[] easy = { N, C, C, T, B, F, M, S };
        ItemType[] normal = { C, N, C, T, B, F, M, K };
        ItemType[] rich = { C, C, T, F, M, B, K, S };
        ItemType[] all = { C, N, B, T, F, M, K, S };

        var tables = new ItemManager.DropList[27];
        for (int i = 0; i < tables.Length; i++)
        {
            var table = (DropTable)i;
            ItemType[] drops = table switch
            {
                DropTable.All => all,
                DropTable.VeryEasy or DropTable.Easy or DropTable.WoodenBox or DropTable.WoodenBoxLarge
                    or DropTable.GrowBox or DropTable.ShrinkBox or DropTable.SplitBox => easy,
                DropTable.GoldBox or DropTable.SpawnBoxGold or DropTable.EnemyGold
                    or DropTable.VeryHard or DropTable.BlackBoxLarge => rich,
                _ => normal
            };
            var list = new List<ItemManager.Drop>();
            for (int r = 0; r < drops.Length; r++)
                list.Add(new ItemManager.Drop { name = drops[r].ToString(), rarity = (Rarity)r, type = drops[r] });
            tables[i] = new ItemManager.DropList { name = table.ToString(), list = list };
        }
        return tables;
    }

    #endregion

    #region Upgrades and store

    static readonly (string name, string description)[] StoreTexts =
    {
        ("Instagib", "Bat hits have a chance to destroy anything in one blow."),
        ("Double Strike", "Every few swings the bat strikes twice."),
        ("Combo King", "Breaking boxes with the bat adds combo time."),
        ("Home Run", "A bigger bat that reaches further."),
        ("Baseballs", "Baseballs orbit you while you hold the bat."),
        ("Energize", "Bat hits set off chain lightning."),
        ("Burst Fire", "Each shot fires an extra ghost bullet."),
        ("Bouncing Bullets", "Bullets bounce off what they hit."),
        ("Meteor Bullets", "Bullets carry a damaging field."),
        ("Power Shot", "Bigger bullets that hit harder."),
        ("Supercharge", "Bullets throw chain lightning and fire faster."),
        ("Sticky Grenades", "Bullets stick grenades to what they hit."),
        ("Armor", "Three plates that each absorb one hit."),
        ("Move Speed", "Run faster."),
        ("Action Speed", "Swing and shoot faster."),
        ("Max Damage", "Every hit deals more damage."),
        ("Ammo Clip", "More shots before a reload."),
        ("Magnet", "Pull items in from further away."),
    };

    // Level caps by UpgradeType: melee and gun upgrades and Armor (bought straight to 3) take 3,
    // the others 5.
    static int Cap(UpgradeType type) => (int)type <= (int)UpgradeType.Armor ? 3 : 5;

    static UpgradeManager.Upgrade[] Upgrades()
    {
        var list = new UpgradeManager.Upgrade[18];
        for (int i = 0; i < list.Length; i++)
            list[i] = new UpgradeManager.Upgrade { name = ((UpgradeType)i).ToString(), levelCap = Cap((UpgradeType)i) };
        return list;
    }

    static UpgradeManager.Power Power(PowerType type, int duration) =>
        new UpgradeManager.Power { name = type.ToString(), type = type, duration = duration };

    // Indexed by UpgradeType. Types 0 to 11 price each level (one more entry than the cap, the
    // last shown only when maxed); 12 to 17 are price[0] plus increase per level.
    static List<StoreTypeData> StoreTypes()
    {
        var list = new List<StoreTypeData>();
        for (int i = 0; i < 18; i++)
        {
            var type = (UpgradeType)i;
            StoreTypeData data = Data<StoreTypeData>(type + "StoreData");
            data.type = type;
            data.localizedName = new LocalizedString(StoreTexts[i].name);
            data.localizedDiscription = new LocalizedString(StoreTexts[i].description);
            data.sprite = Sprite.Create(type + "Icon");
            if (i <= 11)
            {
                data.weight = 10;
                data.price = new[] { 500, 1000, 2000, 2000 };
            }
            else
            {
                data.weight = 15;
                data.price = new[] { type == UpgradeType.Armor ? 300 : 250 };
                data.increase = 250;
            }
            list.Add(data);
        }
        return list;
    }

    #endregion

    #region Box formations

    static BoxSaveData BoxAt(BoxType type, float x, float y, float z, float yaw = 0f) =>
        new BoxSaveData { _boxType = type, _position = new Vector3(x, y, z), _eulerAngles = new Vector3(0f, yaw, 0f) };

    static PalletableObjectData ObjectAt(LevelObjectType type, float x, float y, float z, float yaw = 0f) =>
        new PalletableObjectData { _objectType = type, _position = new Vector3(x, y, z), _eulerAngles = new Vector3(0f, yaw, 0f) };

    static BoxFormationData Formation(string name, int minLevel, int maxLevel, BoxSaveData[] boxes,
        params PalletableObjectData[] others)
    {
        BoxFormationData data = Data<BoxFormationData>(name);
        data._minLevel = minLevel;
        data._maxLevel = maxLevel;
        data._boxes = boxes;
        data._otherObjects = others;
        return data;
    }

    // Positions are relative to a floor node (10 x 10); a box is 2 units (4 when large), resting
    // at half its size.
    static BoxFormationData[] Formations()
    {
        const int Any = 999;
        return new[]
        {
            Formation("WoodenPair", 1, Any, new[] { BoxAt(BoxType.Wooden, -2, 1, 0), BoxAt(BoxType.Wooden, 2, 1, 0) }),
            Formation("WoodenStack", 1, Any, new[]
            {
                BoxAt(BoxType.LargeWooden, 0, 2, 0), BoxAt(BoxType.Wooden, 3, 1, 2), BoxAt(BoxType.Wooden, -3, 1, 2),
                BoxAt(BoxType.Wooden, 0, 1, -3, 45)
            }),
            Formation("IceRow", 1, Any, new[] { BoxAt(BoxType.Ice, -3, 1, 0), BoxAt(BoxType.Ice, 0, 1, 0), BoxAt(BoxType.LargeIce, 3, 2, 0) }),
            Formation("MetalCorner", 2, Any, new[] { BoxAt(BoxType.Metal, -2, 1, -2), BoxAt(BoxType.Wooden, 2, 1, 2), BoxAt(BoxType.Metal2, 2, 1, -2) }),
            Formation("Growers", 2, Any, new[] { BoxAt(BoxType.Growing, -2, 1, 0), BoxAt(BoxType.Shrinking, 2, 1, 0) }),
            Formation("Floaters", 2, Any, new[] { BoxAt(BoxType.Balloon, -2, 1, 0), BoxAt(BoxType.Bat, 2, 4, 0) }),
            Formation("GreenSpawner", 2, Any, new[] { BoxAt(BoxType.SpawnGreen, 0, 1, 0), BoxAt(BoxType.Wooden, 3, 1, 3), BoxAt(BoxType.Wooden, -3, 1, 3) }),
            Formation("Platform", 2, Any, new[] { BoxAt(BoxType.Metal, 0, 3, 0), BoxAt(BoxType.Wooden, 3, 1, -4) },
                ObjectAt(LevelObjectType.Platform, 0, 0, 0)),
            Formation("Healers", 3, Any, new[] { BoxAt(BoxType.Green, -2, 1, 0), BoxAt(BoxType.Splitting, 2, 1, 0) }),
            Formation("BlueSpawner", 3, Any, new[] { BoxAt(BoxType.SpawnBlue, 0, 1, 0), BoxAt(BoxType.Metal, 3, 1, 0) },
                ObjectAt(LevelObjectType.Barrier, 0, 0, -4)),
            Formation("Blade", 3, Any, new[] { BoxAt(BoxType.Wooden, -3, 1, 3), BoxAt(BoxType.Wooden, 3, 1, 3) },
                ObjectAt(LevelObjectType.SpinningBlade, 0, 0, -2)),
            Formation("RedSpawner", 4, Any, new[] { BoxAt(BoxType.SpawnRed, 0, 1, 0), BoxAt(BoxType.Black, 3, 1, 0) }),
            Formation("Gold", 4, Any, new[] { BoxAt(BoxType.Gold, 0, 1, 0), BoxAt(BoxType.Metal3, 3, 1, 3), BoxAt(BoxType.Metal3, -3, 1, 3) }),
            Formation("BlackSpawner", 5, Any, new[] { BoxAt(BoxType.SpawnBlack, 0, 1, 0), BoxAt(BoxType.LargeMetal, 3, 2, 3) }),
            Formation("Heavy", 5, Any, new[]
            {
                BoxAt(BoxType.LargeBlack, 0, 2, 0), BoxAt(BoxType.Metal4, 3, 1, -3), BoxAt(BoxType.Metal5, -3, 1, -3),
                BoxAt(BoxType.BatV2, 3, 4, 3), BoxAt(BoxType.BalloonV2, -3, 1, 3)
            }),
            Formation("GoldSpawner", 6, Any, new[] { BoxAt(BoxType.SpawnGold, 0, 1, 0), BoxAt(BoxType.FloatyTank, 3, 2, 3) }),
        };
    }

    // The first room (6 x 6 nodes), placed at node (2, 2): five cash boxes and the key box (the
    // fifth, index 4), and three signs. The player starts at node (0, 0), offset (-20, -20) here.
    static BoxFormationData TutorialFormation()
    {
        return Formation("Tutorial", 0, 0, new[]
            {
                BoxAt(BoxType.Wooden, -10, 1, -5),
                BoxAt(BoxType.Wooden, -5, 1, 5),
                BoxAt(BoxType.Wooden, 5, 1, -10),
                BoxAt(BoxType.Wooden, 10, 1, 5),
                BoxAt(BoxType.Wooden, 0, 1, 20),
                BoxAt(BoxType.Wooden, 15, 1, 15),
            },
            ObjectAt(LevelObjectType.Sign, -20, 3, -12),
            ObjectAt(LevelObjectType.Sign, -12, 3, -20, 90),
            ObjectAt(LevelObjectType.Sign, 0, 3, 10));
    }

    #endregion
}
