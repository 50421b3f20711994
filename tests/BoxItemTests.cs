/*
 * Tests for boxes, items, powers and the HUD, each run inside a round started through Play and
 * checked against PlayerStats, UpgradeManager, ItemManager and the object pools. The helpers read
 * the scene directly. Hud and Shown look up HUD elements by name, Items lists the active objects
 * under one item pool, and Breaks spawns a box with a chosen item and hits it once for 99. Several
 * tests call Random.InitState after the round starts, so their rolls give the same results on
 * every run.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 8, 9 and 10: boxes, items and powers, the HUD.
public class BoxItemTests
{
    static PlayerStats Stats => PlayerStats.Instance;

    /// <summary>
    /// The cast to Text throws for a HUD entry that is not a Text. Entries such as "combo" are read
    /// as a GameObject instead.
    /// </summary>
    static string Hud(string name) => ((Text)Scene.Hud[name]).text;

    /// <summary>
    /// This reads the component's enabled flag, not whether its GameObject is active.
    /// </summary>
    static bool Shown(string name) => ((Behaviour)Scene.Hud[name]).enabled;

    /// <summary>
    /// Each pool keeps its spare items as inactive children, so only the active ones are in play.
    /// The pool is chosen by the ItemType's numeric value.
    /// </summary>
    static GameObject[] Items(ItemType type) =>
        PoolManager.Instance.itemPools[(int)type].value.pool.Cast<Transform>().Select(t => t.gameObject).Where(g => g.activeSelf).ToArray();

    /// <summary>
    /// The single hit of 99 is far above the 3 health that the first test shows a wooden box taking
    /// to break.
    /// </summary>
    static Box Breaks(BoxType type, ItemType item, float distance)
    {
        Box box = Six.Spawn(type, distance);
        box.AssignNewItem(item);
        box.OnAttackedHandler(99);
        return box;
    }

    [Fact]
    public void HitsTintABoxAndBreakingItScoresCountsDropsItsItemAndRepoolsIt()
    {
        Play.StartRound();
        // The tutorial's cash box straight ahead of the start.
        Box box = Object.FindObjectsOfType<Box>().Single(b => b.transform.position == new Vector3(40, 1, 40));
        // The material is fetched once, before the hits, so the later reads see the tint written
        // to that same instance.
        Material paint = box.GetComponentInChildren<Renderer>().materials[0];
        Color wood = paint.GetColor("_BaseColor");
        Play.Do("press Action\nwait 1.2");
        Assert.Equal(2f, box.boxHealth);
        // One hit of 1 out of 3 leaves 2 health. The tint is then wood lerped a third of the way
        // toward red.
        Assert.Equal(Color.Lerp(wood, Color.red, 1f / 3), paint.GetColor("_BaseColor"));
        Play.Do("hold Action 0.4\nwait 1.2");
        Assert.True(box.isBroken);
        // When the box breaks, its mesh object is hidden and its particle object is shown.
        Assert.False(box.GetComponentInChildren<Renderer>(true).gameObject.activeSelf);
        Assert.True(box.GetComponentInChildren<ParticleSystem>().gameObject.activeSelf);
        Assert.Equal(10, Stats.statData.score);
        Assert.Equal(1, Stats.statData.boxes);
        // Only x and z are compared, because the height of the dropped cash is not fixed here.
        Assert.Equal(new Vector2(40, 40), new Vector2(Items(ItemType.Cash).Single().transform.position.x, Items(ItemType.Cash).Single().transform.position.z));
        Assert.True(Play.Until(() => !box.gameObject.activeSelf, 3f));
        // The box is back in the pool when its parent is again the wooden box pool's transform.
        Assert.Equal(PoolManager.Instance.boxPools[(int)BoxType.Wooden].value.pool, box.transform.parent);
    }

    [Fact]
    public void BoxKindsGrowPayHealFloatFallAndSplitAndTakeNoHitsWhileTheTimerIsPaused()
    {
        Play.StartRound();
        Box growing = Six.Spawn(BoxType.Growing, 5f);
        growing.OnAttackedHandler(1);
        growing.OnAttackedHandler(1);
        // After two hits of 1 the scale matches 1.21 to two decimal places.
        Assert.Equal(1.21f, growing.transform.localScale.x, 2);
        Box gold = Six.Spawn(BoxType.Gold, 10f);
        gold.OnAttackedHandler(1);
        // The first hit on the gold box drops no cash. The second hit drops one cash and turns the
        // box, so the rotation is saved between the two hits.
        Quaternion turned = gold.transform.rotation;
        Assert.Empty(Items(ItemType.Cash));
        gold.OnAttackedHandler(1);
        Assert.Single(Items(ItemType.Cash));
        Assert.NotEqual(turned, gold.transform.rotation);
        Box green = Six.Spawn(BoxType.Green, 15f);
        green.OnAttackedHandler(3);
        Box balloon = Six.Spawn(BoxType.Balloon, 20f);
        balloon.transform.position += Vector3.up * 4;
        balloon.OnAttackedHandler(1);
        Box bat = Six.Spawn(BoxType.Bat, 25f);
        bat.transform.position += Vector3.up * 4;
        // Set writes the named field and returns the box. A 99 percent split chance lets the
        // single hit split it into a second SplittingBox at the same spot.
        Box splitting = Six.Spawn(BoxType.Splitting, 30f).Set("percentChanceToSplit", 99);
        splitting.OnAttackedHandler(1);
        Assert.Equal(2, Object.FindObjectsOfType<SplittingBox>().Count(b => b.transform.position == splitting.transform.position));

        Play.Do("wait 1.05");
        // Spawned boxes sit at y 1, so the growing box has stayed on the floor.
        Assert.Equal(1f, growing.transform.position.y);
        Assert.Equal(6f, green.boxHealth);
        Assert.True(balloon.transform.position.y > 4.5f);
        // The bat was raised by 4 from y 1 and stays at 5 until it is hit. Then it falls back to 1
        // within 1.5 s.
        Assert.Equal(5f, bat.transform.position.y);
        bat.OnAttackedHandler(1);
        Play.Do("wait 1.5");
        Assert.Equal(1f, bat.transform.position.y, 1);
        bat.OnAttackedHandler(99);
        Assert.True(Play.Until(() => !bat.gameObject.activeSelf, 3.5f)); // repooled after its lifetime

        // With the timer paused, a hit of 3 leaves the green box's health unchanged a second
        // later.
        Stats.SetTimerPause(true);
        float health = green.boxHealth;
        green.OnAttackedHandler(3);
        Play.Do("wait 1");
        Assert.Equal(health, green.boxHealth);
    }

    [Fact]
    public void TheMagnetPullsInTheKeyWhichOpensTheDoorTurnsTheArrowAndPopsUp()
    {
        Play.StartRound();
        // The key's box is found through its private assignedItem field and moved 5 ahead, so
        // holding Action breaks it.
        Box keyBox = Object.FindObjectsOfType<Box>().Single(b => (ItemType)Inspector.Get(b, "assignedItem") == ItemType.Key);
        keyBox.transform.position = Play.Ahead(5f);
        Play.Do("hold Action 0.6\nwait 0.1");
        GameObject key = Items(ItemType.Key).Single();
        Assert.True(Shown("arrow") && Shown("keyicon") && !Shown("exit"));
        Vector3 player = PlayerMovement.Instance.transform.position;
        Assert.True(Play.Until(() => !key.activeSelf, 2f));
        // The player has not moved, so the key travelled to the player before it was collected.
        Assert.Equal(player, PlayerMovement.Instance.transform.position);
        Assert.Equal(110, Stats.statData.score);
        Assert.True(Shown("arrow") && !Shown("keyicon") && Shown("exit"));
        // The key opened the exit because the hallway's inDoor object is now inactive.
        Assert.False(((GameObject)Inspector.Get(Object.FindObjectOfType<LoadingHallway>(), "inDoor")).activeSelf);
        Assert.Equal("KEY FOUND! GO TO THE EXIT", Hud("itemmessage"));
        Assert.True(Shown("itempop"));
        // A pick-up while the pop-up fades out shows the new one in full.
        Play.Do("wait 3.3");
        // By 3.3 s the key pop-up is fading out. The new pick-up must show again in full with its
        // own message.
        ItemPop.Instance.SetItemPop(ItemType.Time, Color.green);
        Play.Do("wait 0.5");
        Assert.True(Shown("itempop"));
        Assert.Equal("EXTRA TIME!", Hud("itemmessage"));
        Assert.True(Play.Until(() => !Shown("itempop"), 5f));
        // Once the pop-up hides, its message is cleared to an empty string.
        Assert.Equal("", Hud("itemmessage"));
    }

    [Fact]
    public void PickedUpItemsGiveCashAndPowersAndUncollectedOnesExpire()
    {
        Play.StartRound();
        Random.InitState(5);
        // A frenzy drop 40 away is never reached. It expires within 7 s and never turns the power
        // on.
        Box far = Six.Spawn(BoxType.Wooden, 40f);
        far.AssignNewItem(ItemType.Frenzy);
        far.OnAttackedHandler(99);
        GameObject uncollected = Items(ItemType.Frenzy).Single();

        Breaks(BoxType.Wooden, ItemType.Cash, 4f);
        Play.Do("wait 1");
        // The round starts with $500, as the HUD test shows, so the difference is the one cash
        // drop's value.
        Assert.Contains(Stats.statData.cash - 500, new[] { 10, 25, 50, 100, 250, 500, 1000, 2500 });
        int cash = Stats.statData.cash;
        Breaks(BoxType.Wooden, ItemType.SuperCash, 4f);
        Play.Do("wait 1");
        Assert.Contains(Stats.statData.cash - cash, new[] { 1000, 2500 });
        Assert.Equal("CASH!", Hud("itemmessage"));
        // Each power item, once picked up, shows its own message and turns its power on.
        foreach (var (item, message) in new[] { (ItemType.Time, "EXTRA TIME!"), (ItemType.Multiplier, "SCORE MULTIPLIER!"), (ItemType.Nuke, "NUKE!") })
        {
            Breaks(BoxType.Wooden, item, 4f);
            Play.Do("wait 0.5");
            Assert.Equal(message, Hud("itemmessage"));
        }
        Assert.True(UpgradeManager.Instance.TimeActive && UpgradeManager.Instance.MultiplierActive && UpgradeManager.Instance.NukeActive);
        Assert.False(UpgradeManager.Instance.FrenzyActive);
        Assert.True(uncollected.activeSelf);
        Assert.True(Play.Until(() => !uncollected.activeSelf, 7f));
        Assert.False(UpgradeManager.Instance.FrenzyActive);
    }

    [Fact]
    public void PowersRunTheirDurationTimeAddsTimerSecondsNukeBreaksEveryBoxAndMultiplierDoublesScore()
    {
        Play.StartRound();
        UpgradeManager upgrades = UpgradeManager.Instance;
        upgrades.SetPowerActive(PowerType.Multiplier, true);
        upgrades.SetPowerActive(PowerType.Nuke, true);
        upgrades.SetPowerActive(PowerType.Time, true);
        // The multiplier doubles this 5 to 10.
        Stats.AddPlayerScore(5);
        Assert.Equal(10, Stats.statData.score);
        Play.Do("wait 2.9");
        // At 2.9 s the nuke has broken nothing yet. By 3.2 s it has broken all six tutorial boxes.
        Assert.Equal(0, Stats.statData.boxes);
        Play.Do("wait 0.3");
        Assert.False(upgrades.NukeActive);
        // The six tutorial boxes, 10 points each, doubled.
        Assert.Equal(6, Stats.statData.boxes);
        // The score is 10 + 6 boxes × 10 × 2 = 130.
        Assert.Equal(130, Stats.statData.score);
        // The remaining time reads 0 at 3.2 s and 10 once the Time power has ended by 5.2 s.
        Assert.Equal(0f, Stats.statData.remainingTime);
        Play.Do("wait 2");
        Assert.False(upgrades.TimeActive);
        Assert.Equal(10f, Stats.statData.remainingTime);
        Assert.True(upgrades.MultiplierActive);
        upgrades.SetPowerActive(PowerType.Multiplier, false);
        Stats.AddPlayerScore(5);
        // With the multiplier off, 5 adds only 5: 130 + 5 = 135.
        Assert.Equal(135, Stats.statData.score);
    }

    [Fact]
    public void DropsAreRolledByRarityWeightAndCashByRarity()
    {
        Play.Load();
        Random.InitState(3);
        ItemManager items = ItemManager.Instance;
        // The 3000 seeded rolls are expected near 3000 × 400/900 ≈ 1333 None, 3000 × 320/900 ≈
        // 1067 Cash and 3000 × 5/900 ≈ 17 SuperCash. Each range sits around these values.
        var rolls = Enumerable.Range(0, 3000).Select(_ => items.GenerateRandomItemTypeFromTable(DropTable.WoodenBox)).ToList();
        // Wooden boxes: None is Frequent (400 of 900), Cash Average and Uncommon (320), SuperCash Legendary (5).
        Assert.InRange(rolls.Count(t => t == ItemType.None), 1200, 1470);
        Assert.InRange(rolls.Count(t => t == ItemType.Cash), 930, 1200);
        Assert.InRange(rolls.Count(t => t == ItemType.SuperCash), 1, 40);
        // These pin the cash values for rarity arguments 6 and 7 to 1000 and 2500.
        Assert.Equal(1000, items.GenerateCashDropValue(6));
        Assert.Equal(2500, items.GenerateCashDropValue(7));
        // From a reset, as a restart does: cash rolled after a one-drop table takes its own weights and total.
        var tables = (ItemManager.DropList[])Inspector.Get(items, "dropTables");
        // The Easy table is replaced by a single Legendary SuperCash drop, and Reset runs before
        // the rolls. Every one of the 900 rolls must give SuperCash.
        tables[(int)DropTable.Easy].list = new() { new ItemManager.Drop { rarity = Rarity.Legendary, type = ItemType.SuperCash } };
        items.Reset();
        var cash = Enumerable.Range(0, 900).Select(_ =>
        {
            Assert.Equal(ItemType.SuperCash, items.GenerateRandomItemTypeFromTable(DropTable.Easy));
            return items.GenerateCashDropValue();
        }).ToList();
        // The cash rolls must favour 10 over 25 and still reach 250 or more at least once.
        Assert.True(cash.Count(c => c == 10) > cash.Count(c => c == 25));
        Assert.Contains(cash, c => c >= 250);
    }

    [Fact]
    public void TheHudShowsCashScoreCountingUpLevelTheComboWithTheBatAndTheFlash()
    {
        Play.StartRound();
        string status = Play.Do("status");
        Assert.Contains("cash: $500\nscore: 0\nlevel: Level 0\n", status.Replace("\r", ""));
        // ComboKing and a switch to the bat make the hit on the ice box start a combo at x1.00.
        UpgradeManager.Instance.AddUpgrade(UpgradeType.ComboKing);
        Play.Do("press SwitchWeapon\nwait 0.5");
        Six.Spawn(BoxType.Ice, 3f).AssignNewItem(ItemType.SuperCash);
        Play.Do("press Action\nwait 0.3");
        status = Play.Do("status");
        Assert.Contains("combotext: x1.00", status);
        Assert.Contains("combobar: ", status);
        Assert.Contains("CASH!", status);
        Assert.True(Shown("flash"));
        // The cash text is updated at once, but the score text counts up and reads 115 only after
        // a second.
        Assert.Equal("$" + Stats.statData.cash, Hud("cash"));
        Assert.Equal(115, Stats.statData.score);
        Play.Do("wait 1");
        Assert.Equal("115", Hud("score"));
        Assert.False(Shown("flash"));
        Assert.False(((GameObject)Scene.Hud["combo"]).activeSelf);

        Stats.AddPlayerScore(1000);
        Play.Do("wait 0.05");
        // 0.05 s after adding 1000, the shown score must lie strictly between 115 and 1115. It is
        // parsed after its commas are removed.
        Assert.InRange(int.Parse(Hud("score").Replace(",", "")), 116, 1114);
        Play.Do("wait 2");
        // After 2 s it reads 1,115, with a thousands separator.
        Assert.Equal("1,115", Hud("score"));
    }
}
