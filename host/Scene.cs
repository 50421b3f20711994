// The scene: what the game's Unity scene holds, in its plainest working form. The managers, the
// main camera, the player with the gun and the bat, the HUD, the title, loading, pause, game-over,
// store and item pop-ups, the mobile controls, the kill box and the shop, each with its inspector
// values and wiring. Prefabs, data assets and pool parents come from Prefabs.Fill. Buttons,
// Settings and Hud hand the host what Unity's UI would let the player click, set and see.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using TMPro;
using Rewired.ComponentControls;

/// <summary>
/// Builds the game's whole scene in code and hands the host three lookup tables. Load passes Build
/// to Engine.LoadScene. Build first makes new, empty Buttons, Settings and Hud dictionaries, and it
/// must do so before anything else, because the Label, Picture, Button, SliderSetting and
/// ToggleSetting helpers register each element into them as they create it. Build then creates the
/// managers, the player with its camera and two weapons, each UI panel, the audio sources, the
/// shop, the orbiting baseballs and the kill box. It wires them through public fields and chained
/// Set calls by field name. Prefabs.Fill runs last, on managers that already carry this wiring.
/// </summary>
public static class Scene
{
    /// <summary>UI buttons by host name: the object that must be shown, and what its OnClick calls.</summary>
    public static Dictionary<string, (GameObject obj, Action onClick)> Buttons;
    /// <summary>Pause-menu sliders and toggles by host name.</summary>
    public static Dictionary<string, UnityEngine.Object> Settings;
    /// <summary>The texts, images and panels that status prints, by name.</summary>
    public static Dictionary<string, UnityEngine.Object> Hud;

    /// <summary>
    /// The mobile flag is captured in the lambda; inside Build it only reaches enableDebug and
    /// overrideMobile in the game settings.
    /// </summary>
    public static void Load(bool mobile) => Engine.LoadScene(() => Build(mobile));

    static void Build(bool mobile)
    {
        // New dictionaries on every build, so no entry from an earlier build remains.
        Buttons = new Dictionary<string, (GameObject obj, Action onClick)>();
        Settings = new Dictionary<string, UnityEngine.Object>();
        Hud = new Dictionary<string, UnityEngine.Object>();

        // ---- managers ----
        GameManager game = Obj("GameManager").AddComponent<GameManager>();
        PoolManager pool = Obj("PoolManager").AddComponent<PoolManager>();
        pool.expandPools = true;
        LevelGenerator levels = Obj("LevelGenerator").AddComponent<LevelGenerator>();
        ItemManager items = Obj("ItemManager").AddComponent<ItemManager>();
        UpgradeManager upgrades = Obj("UpgradeManager").AddComponent<UpgradeManager>();
        StoreManager store = Obj("StoreManager").AddComponent<StoreManager>();
        AudioManager audio = Obj("AudioManager").AddComponent<AudioManager>();
        PauseManager pause = Obj("PauseManager").AddComponent<PauseManager>();
        WeaponSwitching switching = Obj("WeaponSwitching").AddComponent<WeaponSwitching>();
        BaseBallField field = Obj("BaseBallField").AddComponent<BaseBallField>();
        Obj("ScreenShake").AddComponent<ScreenShake>();

        // ---- player ----
        GameObject player = Obj("Player");
        player.tag = "Player";
        player.layer = 9;
        player.transform.position = new Vector3(5, 1.1f, 5);
        player.transform.eulerAngles = new Vector3(0, 45, 0);
        CharacterController cc = player.AddComponent<CharacterController>();
        cc.height = 2f;
        cc.radius = 0.5f;
        PlayerMovement movement = player.AddComponent<PlayerMovement>();
        PlayerStats stats = player.AddComponent<PlayerStats>();
        // The impact receiver moves the same controller that PlayerMovement uses.
        player.AddComponent<ImpactReceiver>().characterController = cc;

        // The camera is the view PlayerMovement pitches and ScreenShake shakes.
        GameObject view = Obj("Main Camera", player.transform);
        view.tag = "MainCamera";
        // The camera is a child of the player, 0.6 above its origin, so it turns with the player's
        // yaw and carries the pitch that Status reads.
        view.transform.localPosition = new Vector3(0, 0.6f, 0);
        view.AddComponent<Camera>();
        movement.Set("viewTransform", view.transform).Set("mobileLookMultiplier", 1f);
        movement.controlSettings = new PlayerMovement.ControlSettings
        {
            movementSpeed = 10f, maxSpeed = 1f, jumpForce = 10f, fallRate = 2f, gravityForce = 20f,
            lookSensitivity = new Vector2(2, 2), lookRotationClamp = 80f
        };

        // The magnet's trigger rides on the player; the Magnet component is handed to
        // UpgradeManager further down as playerMagnet.
        SphereCollider magnetRange = Obj("Magnet", player.transform).AddComponent<SphereCollider>();
        magnetRange.isTrigger = true;
        Magnet magnet = magnetRange.gameObject.AddComponent<Magnet>();

        // Both weapons hang from the camera, so they follow the view's pitch as well as the
        // player's yaw.
        GunWeapon gun = BuildGun(view.transform);
        MeleeWeapon melee = BuildBat(view.transform);

        // ---- UI ----
        Transform canvas = UI("Canvas", null).transform;
        Transform hud = UI("HUD", canvas).transform;

        // The last argument is the status name, so this element prints as "cash: $0" until the
        // game changes the text.
        Text cashText = Label("Cash", hud, "$0", "cash");
        Text scoreText = Label("Score", hud, "0", "score");
        Text levelText = Label("Level", hud, "", "level");
        Text timerText = Label("Timer", hud, "0:00:00", "timer");
        Animator timerAnimator = Prefabs.Anim(timerText.gameObject, "TimeTextIdle");
        // Off until a standard room's timer starts; its intro shows "GO TO THE KEY" through its
        // events, then it rests in TimeTextIdle.
        timerAnimator.enabled = false;
        timerAnimator.entryState = "TimeTextIntro";
        // The intro lasts 3 s; its first event passes 1 at the start and its second passes 0 at
        // the very end.
        timerAnimator.AddClip("TimeTextIntro", null, 3f,
            Prefabs.Event(0f, "FindKeyTextAnimation", 1), Prefabs.Event(3f, "FindKeyTextAnimation", 0));
        // A child of the timer text and disabled at first, so it shows only when it is enabled and
        // the timer object is also shown.
        Text findKeyText = Label("FindKey", timerText.transform, "GO TO THE KEY", "findkey");
        findKeyText.enabled = false;
        timerText.gameObject.AddComponent<FindKeyAnimation>().Set("findKeyText", findKeyText);
        // The combo panel starts inactive; its text and bar are listed in Hud, but status skips
        // them while the panel is hidden.
        GameObject comboObject = UI("Combo", hud, false);
        Hud["combo"] = comboObject;
        Text comboText = Label("ComboText", comboObject.transform, "", "combotext");
        Image comboBar = Picture("ComboBar", comboObject.transform, "combobar");
        Image flash = Picture("Flash", hud, "flash", false);
        // Five plates, listed as armor1 to armor5, all disabled at start; UpgradeManager receives
        // the array below.
        Image[] armorPlates = new Image[5];
        for (int i = 0; i < armorPlates.Length; i++)
            armorPlates[i] = Picture("ArmorPlate" + (i + 1), hud, "armor" + (i + 1), false);

        stats.impactForce = 40f;
        stats.Set("_timeTextAnimator", timerAnimator).Set("comboDecrease", 20f);
        stats.statUI = new PlayerStats.UIStat
        {
            cashText = cashText, scoreText = scoreText, remainingTimeText = timerText, levelText = levelText,
            levelLocalizedString = new LocalizedString("Level {0}"),
            comboFillBar = comboBar, comboObject = comboObject, comboText = comboText,
            comboLocalizedString = new LocalizedString("x{0:0.00}"),
            flashUI = flash, flashSpeed = 2f
        };

        // Weapon switch icons; nothing in the code shows them, so the play buttons do.
        GameObject weaponUI = UI("WeaponSwitch", hud, false);
        Hud["weapons"] = weaponUI;
        Image gunIcon = Picture("GunIcon", weaponUI.transform, null);
        Image batIcon = Picture("BatIcon", weaponUI.transform, null);
        gunIcon.rectTransform.sizeDelta = batIcon.rectTransform.sizeDelta = new Vector2(100, 100);
        // Slot order, gun then bat, matches the order of switching.weapons set two lines below.
        switching.weaponSlots = new[] { gunIcon, batIcon };
        switching.switchArrows = Picture("SwitchArrows", weaponUI.transform, null);
        switching.weaponSwitchObj = weaponUI;
        switching.weapons = new WeaponBase[] { gun, melee };
        switching.swapText = TmpLabel("SwapText", weaponUI.transform, " F ", "swap");

        // The arrow, its exit text and its key image all start disabled and are listed as arrow,
        // exit and keyicon.
        Image arrow = Picture("ArrowPointer", hud, "arrow", false);
        arrow.color = Color.green;
        arrow.gameObject.AddComponent<ArrowPointer>()
            .Set("exitText", Label("ExitText", hud, "EXIT", "exit", false))
            .Set("keyImage", Picture("KeyImage", hud, "keyicon", false));

        // Item pop-up: three turning spirals behind the item's icon and its message.
        ItemPop itemPop = UI("ItemPop", hud).AddComponent<ItemPop>();
        // Three spirals, one for each entry in spiralSpeeds below, matched by index (90, -120 and
        // 180).
        Image[] spirals = new Image[3];
        for (int i = 0; i < spirals.Length; i++)
            spirals[i] = Picture("TimeSpiral" + i, itemPop.transform, null, false);
        Text popText = Label("PopText", itemPop.transform, "", "itemmessage");
        itemPop.Set("spiralSpeeds", new float[] { 90f, -120f, 180f }).Set("timeSpirals", spirals)
            .Set("popIcon", Picture("PopIcon", itemPop.transform, "itempop", false))
            .Set("popEvent", popText.gameObject.AddComponent<LocalizeStringEvent>()).Set("popText", popText);
        // Indexed by ItemPop.SetItemPop: frenzy, time, multiplier, nuke, key, cash, bomb.
        itemPop.itemPopupLocalizedMessages = new[]
        {
            new LocalizedString("FRENZY!"), new LocalizedString("EXTRA TIME!"), new LocalizedString("SCORE MULTIPLIER!"),
            new LocalizedString("NUKE!"), new LocalizedString("KEY FOUND! GO TO THE EXIT"), new LocalizedString("CASH!"),
            new LocalizedString("BOMB!")
        };

        // Store pop-up, shown while the player stands at a shop spot.
        GameObject storeWindow = UI("StorePopUp", canvas, false);
        Hud["store"] = storeWindow;
        Text storeName = Label("Name", storeWindow.transform, "", "storename");
        Text storeDescription = Label("Description", storeWindow.transform, "", "storedesc");
        // Both mobile buttons call BuyItem and start hidden; the key hints are plain labels that
        // StoreManager switches between.
        store.itemUIAssets = new StoreManager.PopUp
        {
            icon = Picture("Icon", storeWindow.transform, null),
            name = storeName.gameObject.AddComponent<LocalizeStringEvent>(),
            price = Label("Price", storeWindow.transform, "", "storeprice"),
            discription = storeDescription.gameObject.AddComponent<LocalizeStringEvent>(),
            MobileButtons = new[]
            {
                Button("mobilebuy", storeWindow.transform, "BUY", store.BuyItem, false),
                Button("mobilead", storeWindow.transform, "WATCH AD", store.BuyItem, false)
            },
            KeyButtons = new[]
            {
                Label("BuyKey", storeWindow.transform, "Press Buy to purchase", "buyhint").gameObject,
                Label("AdKey", storeWindow.transform, "Press Buy to watch an ad", "adhint").gameObject
            }
        };
        // StoreManager shows one hint by activating its object.
        foreach (GameObject hint in store.itemUIAssets.KeyButtons) hint.SetActive(false);
        store.Set("itemPopUpWindow", storeWindow.transform as RectTransform);

        // Mobile controls: shown by GameManager during play in mobile mode.
        GameObject mobileControls = UI("MobileControls", canvas, false);
        Hud["mobilecontrols"] = mobileControls;
        TouchController touch = mobileControls.AddComponent<TouchController>();
        Picture("MoveStick", mobileControls.transform, null);
        Picture("LookStick", mobileControls.transform, null);
        // The shoot button's pointer down and up, as two host names for the one button.
        GameObject shoot = Button("shoot", mobileControls.transform, "SHOOT", () => { gun.OnMobileShootDown(); melee.OnMobileShootDown(); });
        // Shares the shoot button's object, so "stopshoot" can be clicked exactly when "shoot"
        // can, for example "click shoot", "wait 1", "click stopshoot". Each name calls both
        // weapons.
        Buttons["stopshoot"] = (shoot, () => { gun.OnMobileShootUp(); melee.OnMobileShootUp(); });
        Button("jump", mobileControls.transform, "JUMP", movement.MobileJump);
        Button("swap", mobileControls.transform, "SWAP", switching.SwapWeapons);
        Button("pause", mobileControls.transform, "II", () => pause.OnMobilePause());

        // Pause menu.
        GameObject pauseWindow = UI("PauseWindow", canvas, false);
        Hud["pausemenu"] = pauseWindow;
        // The sensitivity sliders run from 0.1 to 10 and the volume sliders from 0.0001 to 1; each
        // slider calls its PauseManager setter on every change.
        Slider xSens = SliderSetting("xsens", pauseWindow.transform, 0.1f, 10f, pause.SetSensitivityX);
        Slider ySens = SliderSetting("ysens", pauseWindow.transform, 0.1f, 10f, pause.SetSensitivityY);
        Slider music = SliderSetting("music", pauseWindow.transform, 0.0001f, 1f, pause.SetMusicVol);
        Slider sound = SliderSetting("sound", pauseWindow.transform, 0.0001f, 1f, pause.SetSoundVol);
        // PauseManager reads the toggles directly (IsInverted, IsMuted); they need no listener.
        Toggle invert = ToggleSetting("invert", pauseWindow.transform);
        Toggle mute = ToggleSetting("mute", pauseWindow.transform);
        pause.xSensitivitySlider = xSens;
        pause.ySensitivitySlider = ySens;
        pause.musicSlider = music;
        pause.soundFXSlider = sound;
        pause.invertYToggle = invert;
        pause.muteToggle = mute;
        // The close button starts hidden; "resume" is a second name for the same object and
        // action.
        GameObject closeButton = Button("close", pauseWindow.transform, "X", () => pause.PauseGame(), false);
        Buttons["resume"] = Buttons["close"];
        // Restart opens the confirm window, and "cancel" closes it again through the same method
        // with false.
        GameObject restartButton = Button("pauserestart", pauseWindow.transform, "RESTART", () => pause.OpenConfirmWindow(true));
        GameObject confirmWindow = UI("ConfirmWindow", pauseWindow.transform, false);
        Hud["confirmwindow"] = confirmWindow;
        Label("Question", confirmWindow.transform, "Restart the game?", null);
        Button("confirm", confirmWindow.transform, "YES", pause.RestartGame);
        GameObject cancel = Button("cancel", confirmWindow.transform, "NO", () => pause.OpenConfirmWindow(false));
        // The x-sensitivity slider is first selected in the menu; in the confirm window it is the
        // Selectable that Button added to the cancel button.
        pause.Set("pauseWindow", pauseWindow).Set("confirmWindow", confirmWindow).Set("closebuttonTime", 2f)
            .Set("closeButton", closeButton).Set("restartButton", restartButton)
            .Set("firstSelected", xSens).Set("firstSelectedConfirm", cancel.GetComponent<Selectable>());

        // Game over.
        GameObject gameOver = UI("GameOverPanel", canvas, false);
        Hud["gameover"] = gameOver;
        Label("GameOverText", gameOver.transform, "GAME OVER", null);
        // Continue calls the game manager's continue handler, while restart returns to the title
        // through StartTitle.
        GameObject continueButton = Button("continue", gameOver.transform, "CONTINUE", game.ContinueGameHandler);
        Button("restart", gameOver.transform, "RESTART", game.StartTitle);

        // Title screen over everything: black screen, title and version; the play buttons outside it.
        GameObject titleScreen = UI("TitleScreen", canvas);
        Hud["titlescreen"] = titleScreen;
        Image blackScreen = Picture("BlackScreen", titleScreen.transform, null);
        blackScreen.color = Color.black;
        TextMeshProUGUI title = TmpLabel("Title", titleScreen.transform, "", "title");
        TextMeshProUGUI version = TmpLabel("Version", titleScreen.transform, "", "version");
        Image loading = Picture("Loading", canvas, "loading");
        // Declared before the lambda so that it can refer to both buttons; they are assigned just
        // after it, and the lambda only runs on a click, once both exist.
        GameObject playButton = null, mobilePlayButton = null;
        // Either play button hides both of them, starts the game and then shows the weapon icons.
        Action play = () =>
        {
            playButton.SetActive(false);
            mobilePlayButton.SetActive(false);
            game.StartGame();
            switching.ActivateWeaponUI(true);
        };
        // Both play buttons start hidden and are handed to GameManager in gameUI.
        playButton = Button("play", canvas, "PLAY", play, false);
        mobilePlayButton = Button("mobileplay", canvas, "TAP TO PLAY", play, false);

        // ---- game manager settings ----
        game.gameSettings = new GameManager.GameSettings
        {
            enableDebug = mobile, overrideMobile = mobile,
            timerAmount = 120f, playerDamageTime = 1f,
            startXSensitivity = 2f, startYSensitivity = 2f,
            musicFadeTimeInSeconds = 1f, musicStartVolume = 0.5f, soundStartVolume = 0.75f,
            waitOnFrame = true, assetWaitTime = 0.1f,
            moveSpeedBase = 0.1f, energizeSpeedBase = 0.1f, energizeChainRangeBase = 5, clampMaxSpeedBase = 2f,
            coolDownReductionBase = 0.1f, maxActionSpeedBase = 1f, maxDamageBase = 1f,
            maxMultiplierBase = 2f, maxComboBase = 0.5f, meteorDamageBase = 1f, meteorScaleBase = 0.25f,
            ammoClipBase = 6, magnetSpeedBase = 10f, magnetsRangeBase = 5f,
            baseballDamage = 1f, baseballRotationAdj = 1, baseballRadiusAdj = 1,
            upgradeLimit = 3, itemWeightIncrease = 5, superChargeModifier = 2f, instagibModifier = 1f,
            instagibRangeModifier = 10, doubleStrikeRangeModifier = 1f,
            spreadShotProjectiles = 3, frenzyAnimationSpeed = 2f, frenzyMoveIncrease = 0.5f,
            addTimerAmount = 10f, multiplierAmount = 2, batWaveLifeTime = 1f, batWaveForwardSpeed = 30f,
            randomize = true
        };
        // The version label is both a version text and one of the screen texts, together with the
        // title.
        game.gameUI = new GameManager.GameUI
        {
            gameName = "BOXES", gameVersionTexts = new[] { version },
            loadingRotationSpeed = 180f, loadingImg = loading,
            playButton = playButton, mobilePlayButton = mobilePlayButton, blackScreen = blackScreen,
            screenObj = titleScreen, screenTexts = new[] { title, version },
            maxFontSize = 120, fadeSpeed = 1f, zoomSpeed = 1f, shakeDuration = 0.5f, shakeMagnitude = 10f,
            GameOverUIPanel = gameOver, ContinueButton = continueButton,
            touchController = touch, mobileControls = mobileControls
        };
        // One entry per pool kind, in PreBuild's order; sections follow the GetXTypeByIndex order.
        game.gameBuild = new[]
        {
            Sections("Bullets", game.GetBulletTypeByIndex, 10, 10, 5, 3, 5, 5, 5, 10),
            Sections("Boxes", game.GetBoxTypeByIndex, 20, 5, 5, 3, 3, 3, 3, 3, 3, 3, 2, 2, 2, 2, 2, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3),
            Sections("Items", game.GetItemTypeByIndex, 10, 2, 2, 2, 2, 2, 2, 2),
            Sections("LevelObjects", game.GetLevelObjectTypeByIndex, 4, 3, 2, 10, 4, 2, 4, 4, 20, 6),
            Sections("StoreObjects", game.GetStoreObjectTypeByIndex, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1),
            Sections("Enemies", game.GetEnemyTypeByIndex, 3, 3, 3, 3, 3)
        };

        // Caps, powers, drop tables, cash amounts and weights are data: Prefabs.Fill sets them.
        upgrades.armorPlates = armorPlates;
        upgrades.Set("playerMagnet", magnet);
        upgrades.comboMultiplier = 1f;

        // ---- audio ----
        audio.mixer = ScriptableObject.CreateInstance<AudioMixer>();
        Transform soundPool = Obj("SoundPool", audio.transform).transform;
        List<AudioSource> sources = new List<AudioSource>();
        // Eight pooled sources sit under SoundPool, with a sound-effect limit of 5.
        for (int i = 0; i < 8; i++)
            sources.Add(Obj("Sound", soundPool).AddComponent<AudioSource>());
        audio.Set("musicSrcMain", Obj("MusicMain", audio.transform).AddComponent<AudioSource>())
            .Set("musicSrcAlt", Obj("MusicAlt", audio.transform).AddComponent<AudioSource>())
            .Set("tutorialMusic", new AudioClip("TutorialMusic", 60f))
            .Set("levelMusic", new AudioClip("LevelMusic", 60f))
            .Set("storeMusic", new AudioClip("StoreMusic", 60f))
            .Set("soundPool", soundPool).Set("soundPoolSource", sources)
            .Set("soundFXLimit", 5)
            .Set("VO_countDownClips", Clips("VO_CountDown", 11, 1f));
        foreach (string clips in new[]
        {
            "boxBreakClips", "boxHitClips", "itemPickupClips", "itemPickupKeyClips", "VO_FrenzyClips", "VO_KeyFoundClips",
            "VO_MultiplierClips", "VO_NukeClips", "VO_TimerClips", "VO_TimeAlmostUpClips", "batSwooshClips",
            "chainLightningClips", "blasterShotClips", "grenadeClips", "reloadClips", "playerDamageClips", "VO_BoxEmClips",
            "armorDamageClips", "enemyHitClips", "itemPurchaseClips", "instagibHitClips", "bombExplodeClips",
            "burstFireShotClips", "spinningBladeImpactClips", "boxForceFieldClips", "VO_UpgradeMaxedClips",
            "VO_GameOverClips", "VO_ExpensiveClips", "batWaveClips", "arrowBeepClips", "VO_CashClips", "VO_BombClips"
        })
            audio.Set(clips, Clips(clips.Replace("Clips", ""), 1, clips.StartsWith("VO_") ? 1.5f : 0.5f));

        // ---- level generation and the shop ----
        GameObject shop = Obj("Shop");
        // The shop is placed far below the rooms, at y -100.
        shop.transform.position = new Vector3(0, -100, 0);
        ShopDisplay display = shop.AddComponent<ShopDisplay>();
        for (int i = 0; i < 3; i++)
        {
            BoxCollider spot = Obj("ItemDisplay" + i, shop.transform).AddComponent<BoxCollider>();
            spot.isTrigger = true;
            spot.size = new Vector3(6, 4, 6);
            // Local x is (i - 1) * 10, so the three spots sit at -10, 0 and 10; each trigger box
            // is 6 by 4 by 6.
            spot.transform.localPosition = new Vector3((i - 1) * 10f, 1f, 0);
            // ShopDisplay's array must already hold at least three slots, or this assignment
            // throws.
            display.itemDisplayPositions[i] = spot.transform;
        }
        // Width, height, pillar and bridge limits for the generator, which also receives the shop
        // object.
        levels.Set("_minWidth", 4).Set("_maxWidth", 7).Set("_minHeight", 2).Set("_maxHeight", 4)
            .Set("_minPillarsReductionValue", 5).Set("_maxPillarsReductionValue", 2)
            .Set("percentChanceOfBridge", 30).Set("bridgeHeight", 5).Set("minLevelForBridges", 3)
            .Set("_shop", shop)
            // One message per sign of the tutorial formation, in its order.
            .Set("_tutorialMsgKeys", Signs("Move with WASD, aim with the mouse", "Click to attack, F to switch weapons",
                "Break boxes to find the key, then take it to the exit"))
            .Set("_tutorialMsgKeysMobile", Signs("Move and aim with the sticks", "Tap shoot to attack, swap to switch weapons",
                "Break boxes to find the key, then take it to the exit"));

        // ---- baseballs orbiting the player with the bat ----
        GameObject orbit = Obj("Orbit", field.transform, false);
        GameObject[] balls = new GameObject[3];
        for (int i = 0; i < balls.Length; i++)
        {
            balls[i] = Obj("Baseball" + i, orbit.transform, false);
            balls[i].AddComponent<SphereCollider>().isTrigger = true;
            balls[i].AddComponent<BallCollision>();
        }
        field.Set("orbitObj", orbit.transform);
        field.balls = balls;

        // ---- the kill box below the floor ----
        BoxCollider kill = Obj("KillBox").AddComponent<BoxCollider>();
        kill.isTrigger = true;
        // A 400 by 2 by 400 trigger centred at y -10, spanning y -11 to -9.
        kill.size = new Vector3(400, 2, 400);
        kill.transform.position = new Vector3(0, -10, 0);
        kill.gameObject.AddComponent<KillBox>();

        // Runs last, so the managers and the item pop-up it receives already carry all the wiring
        // above.
        Prefabs.Fill(pool, levels, items, store, upgrades, itemPop, audio, game);
    }

    // ---- the weapons ----

    static GunWeapon BuildGun(Transform view)
    {
        // The weapon script sits on an always-active holder, so it is found while the gun is hidden.
        GameObject holder = Obj("GunHolder", view);
        // The holder sits to the right of, below and ahead of the camera.
        holder.transform.localPosition = new Vector3(0.4f, -0.3f, 0.6f);
        holder.AddComponent<AudioSource>();
        GunWeapon gun = holder.AddComponent<GunWeapon>();
        GameObject gunObj = Obj("Gun", holder.transform);
        Animator animator = Prefabs.Anim(gunObj, "GunIdle");
        // Reload first: after the last shot it plays before the next trigger is taken.
        animator.AddClip("GunReload", "Reload", 1f);
        // The single shot is 0.25 s with a Shoot event at its start; the burst is 0.35 s and adds
        // a ShootGhost event at 0.15 s.
        animator.AddClip("GunShoot", "Action", 0.25f, Prefabs.Event(0f, "Shoot"));
        animator.AddClip("GunBurst", "Burst", 0.35f, Prefabs.Event(0f, "Shoot"), Prefabs.Event(0.15f, "ShootGhost"));
        gunObj.AddComponent<PistolShot>();
        GameObject model = Obj("GunModel", gunObj.transform);
        // Odd counts fire from the centre out, even counts either side of it; side by side, so a
        // spread's bullets (0.5 across) do not start inside one another.
        gun.Set("oddEmitters", Emitters(gunObj.transform, "OddEmitter", 0f, -10f, 10f, -20f, 20f))
            .Set("evenEmitters", Emitters(gunObj.transform, "EvenEmitter", -5f, 5f, -15f, 15f, -25f, 25f))
            .Set("bulletForce", 3000f).Set("bulletLifeTime", 2f).Set("bobTransform", model.transform);
        // Idle state GunIdle and action speed 1; weaponObj is the gun object, not the holder.
        gun.weapon = new WeaponBase.Weapon { animator = animator, actionSpeed = 1f, animationName = "GunIdle", weaponObj = gunObj };
        return gun;
    }

    static MeleeWeapon BuildBat(Transform view)
    {
        GameObject holder = Obj("BatHolder", view);
        holder.transform.localPosition = new Vector3(0.4f, -0.4f, 0.3f);
        holder.AddComponent<AudioSource>();
        MeleeWeapon melee = holder.AddComponent<MeleeWeapon>();
        // The bat starts hidden: the gun is the first weapon.
        GameObject batObj = Obj("Bat", holder.transform, false);
        Animator animator = Prefabs.Anim(batObj, "BatIdle");
        // A swing is 0.4 s: the collider and the chain lightning are on from 0.05 s to 0.3 s, and
        // instagib is shut off at 0.35 s.
        animator.AddClip("BatSwing", "Action", 0.4f,
            Prefabs.Event(0.05f, "SetColliderActive", 1), Prefabs.Event(0.05f, "SetBatChainLightningActive", 1),
            Prefabs.Event(0.3f, "SetColliderActive", 0), Prefabs.Event(0.3f, "SetBatChainLightningActive", 0), Prefabs.Event(0.35f, "ShutOffInstagib"));
        // The double strike is 0.6 s: the collider is on from 0.05 to 0.25 s and again from 0.3 to
        // 0.5 s, while the lightning stays on across both hits until 0.5 s.
        animator.AddClip("BatDoubleStrike", "Action2", 0.6f,
            Prefabs.Event(0.05f, "SetColliderActive", 1), Prefabs.Event(0.05f, "SetBatChainLightningActive", 1),
            Prefabs.Event(0.25f, "SetColliderActive", 0), Prefabs.Event(0.3f, "SetColliderActive", 1),
            Prefabs.Event(0.5f, "SetColliderActive", 0), Prefabs.Event(0.5f, "SetBatChainLightningActive", 0), Prefabs.Event(0.55f, "ShutOffInstagib"));
        GameObject model = Obj("BatModel", batObj.transform);

        // The bat's capsule lies along the view (its local up turned forward), in front of the player.
        GameObject batCollider = Obj("BatCollider", batObj.transform);
        batCollider.transform.localPosition = new Vector3(-0.4f, 0.2f, 0.9f);
        batCollider.transform.localEulerAngles = new Vector3(90, 0, 0);
        CapsuleCollider col = batCollider.AddComponent<CapsuleCollider>();
        col.radius = 0.2f;
        col.height = 5f;
        // With height 5 and centre 1.8, the capsule spans local y -0.7 to 4.3; turned by 90 about
        // x, that runs from 0.7 behind this point to 4.3 ahead of it.
        col.center = new Vector3(0, 1.8f, 0);
        // Starts disabled; MeleeCollider and the lightning spawner both receive this same
        // collider.
        col.enabled = false;
        batCollider.AddComponent<MeleeCollision>();
        GameObject lightning = Obj("BatLightning", batCollider.transform, false);
        lightning.AddComponent<CapsuleCollider>().isTrigger = true;
        ChainLightningBatSpawner spawner = lightning.AddComponent<ChainLightningBatSpawner>();
        spawner.Set("batCollider", col);
        batObj.AddComponent<MeleeCollider>().Set("col", col).Set("chainLightningBat", spawner);

        // Placed on the holder rather than the bat, so it stays active while the bat object is
        // hidden.
        GameObject waveEmitter = Obj("WaveEmitter", holder.transform);
        waveEmitter.transform.localPosition = new Vector3(-0.4f, 0.2f, 1f);
        ParticleSystem particles = Obj("DoubleStrikeParticles", batObj.transform).AddComponent<ParticleSystem>();
        melee.Set("waveEmitter", waveEmitter.transform).Set("_doubleStrikeParticles", particles)
            .Set("bobTransform", model.transform);
        melee.weapon = new WeaponBase.Weapon { animator = animator, actionSpeed = 1f, animationName = "BatIdle", weaponObj = batObj };
        return melee;
    }

    /// <summary>
    /// Each emitter sits at x = angle × 0.06 and 0.5 ahead, turned by its angle. For example, -10°
    /// gives x -0.6, so emitters 10° apart start 0.6 apart.
    /// </summary>
    static Transform[] Emitters(Transform parent, string name, params float[] angles)
    {
        Transform[] emitters = new Transform[angles.Length];
        for (int i = 0; i < angles.Length; i++)
        {
            emitters[i] = Obj(name + i, parent).transform;
            emitters[i].localPosition = new Vector3(angles[i] * 0.06f, 0, 0.5f);
            emitters[i].localEulerAngles = new Vector3(0, angles[i], 0);
        }
        return emitters;
    }

    // ---- data ----

    static GameManager.GameBuild Sections<T>(string name, Func<int, T> typeByIndex, params int[] amounts)
    {
        var sections = new GameManager.Section[amounts.Length];
        for (int i = 0; i < amounts.Length; i++)
            sections[i] = new GameManager.Section { name = typeByIndex(i).ToString(), buildAmount = amounts[i] };
        return new GameManager.GameBuild { name = name, sections = sections };
    }

    static LocalizedSprite[] Signs(params string[] messages)
    {
        var signs = new LocalizedSprite[messages.Length];
        // One sprite per message, in the given order, each wrapped as a localized sprite.
        for (int i = 0; i < messages.Length; i++) signs[i] = new LocalizedSprite(Sprite.Create(messages[i]));
        return signs;
    }

    static AudioClip[] Clips(string name, int count, float length)
    {
        var clips = new AudioClip[count];
        // A lone clip keeps the plain name; with more than one, the index is appended.
        for (int i = 0; i < count; i++) clips[i] = new AudioClip(count > 1 ? name + i : name, length);
        return clips;
    }

    // ---- objects and UI elements ----

    static GameObject Obj(string name, Transform parent = null, bool active = true) => Place(new GameObject(name), parent, active);

    static GameObject UI(string name, Transform parent, bool active = true) => Place(GameObject.CreateUI(name), parent, active);

    static GameObject Place(GameObject go, Transform parent, bool active)
    {
        // SetParent with false keeps local values, so later localPosition settings are relative to
        // the parent.
        if (parent != null) go.transform.SetParent(parent, false);
        // An element made active under an inactive parent is still hidden in the hierarchy until
        // its parent is shown.
        go.SetActive(active);
        return go;
    }

    /// <summary>A UI text; a hud name lists it for status.</summary>
    static Text Label(string name, Transform parent, string text, string hud, bool enabled = true)
    {
        Text label = UI(name, parent).AddComponent<Text>();
        label.text = text;
        label.enabled = enabled;
        // A null hud name leaves the text unlisted; a repeated name replaces the earlier entry.
        if (hud != null) Hud[hud] = label;
        return label;
    }

    static TextMeshProUGUI TmpLabel(string name, Transform parent, string text, string hud)
    {
        TextMeshProUGUI label = UI(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        if (hud != null) Hud[hud] = label;
        return label;
    }

    /// <summary>A UI image with a blank sprite; a hud name lists it for status.</summary>
    static Image Picture(string name, Transform parent, string hud, bool enabled = true)
    {
        Image image = UI(name, parent).AddComponent<Image>();
        // The sprite is created from the element's name; enabled false switches off only the
        // image, not its object.
        image.sprite = Sprite.Create(name);
        image.enabled = enabled;
        if (hud != null) Hud[hud] = image;
        return image;
    }

    /// <summary>A button (its Selectable stands for the UI Button) with its label and OnClick.</summary>
    static GameObject Button(string key, Transform parent, string label, Action onClick, bool active = true)
    {
        // The object is named key plus "Button". Its text child is not listed in Hud, and a
        // repeated key replaces the earlier entry in Buttons.
        GameObject button = UI(key + "Button", parent, active);
        button.AddComponent<Image>();
        button.AddComponent<Selectable>();
        Label("Text", button.transform, label, null);
        Buttons[key] = (button, onClick);
        return button;
    }

    static Slider SliderSetting(string key, Transform parent, float min, float max, UnityAction<float> onChanged)
    {
        Slider slider = UI(key + "Slider", parent).AddComponent<Slider>();
        slider.minValue = min;
        slider.maxValue = max;
        // The listener is added before any value is set, so each later change, including one made
        // with "set", calls the setter.
        slider.onValueChanged.AddListener(onChanged);
        Settings[key] = slider;
        return slider;
    }

    static Toggle ToggleSetting(string key, Transform parent)
    {
        // No listener: PauseManager reads these toggles directly.
        Toggle toggle = UI(key + "Toggle", parent).AddComponent<Toggle>();
        Settings[key] = toggle;
        return toggle;
    }
}
