using System.Linq;
using UnityEngine;
using Xunit;
using U = UpgradeType;

// Jobs 13 and 14: the shop and the upgrades.
public class ShopUpgradeTests
{
    static UpgradeManager Upgrades => UpgradeManager.Instance;
    static StoreManager Store => StoreManager.Instance;
    static PlayerStats Stats => PlayerStats.Instance;
    static Transform Player => PlayerMovement.Instance.transform;

    /// <summary>Puts the player in the shop room 8 units short of a display spot and walks into it.</summary>
    static string WalkInto(int slot)
    {
        Vector3 spot = ShopDisplay.Instance.itemDisplayPositions[slot].position;
        Play.Teleport(new Vector3(spot.x, 1f, spot.z - 8f));
        return Play.Do("move 0 1 0.6\nstatus");
    }

    static void Level(U type, int level) => Upgrades.upgrades[(int)type].level = level;

    static int Weight(U type) => ((System.Collections.Generic.List<int>)Inspector.Get(Store, "itemWeights"))[(int)type];

    static bool Playing(string clip) =>
        AudioManager.Instance.GetComponentsInChildren<AudioSource>().Any(s => s.isPlaying && s.clip != null && s.clip.name == clip);

    /// <summary>A pooled box on the floor in front of the player.</summary>
    static Box BoxAhead(BoxType type, float distance)
    {
        Box box = PoolManager.Instance.GetPooledBoxByType(type).GetComponent<Box>();
        box.gameObject.SetActive(true);
        Vector3 at = Play.Ahead(distance);
        // A box is 2 units across times its scale.
        box.transform.position = new Vector3(at.x, box.transform.localScale.y, at.z);
        return box;
    }

    [Fact]
    public void TheShopShowsThreeUpgradesAndBuySellsTheOneStoodAt()
    {
        Play.StartRound(seed: 20);
        Assert.Equal(3, Store.storeItemTypes.Distinct().Count());
        for (int i = 0; i < 3; i++)
            Assert.Contains(PoolManager.Instance.storePools[(int)Store.storeItemTypes[i]].value.pool.Cast<Transform>(),
                t => t.gameObject.activeSelf && t.position == ShopDisplay.Instance.itemDisplayPositions[i].position);

        string shown = WalkInto(0);
        Assert.Equal(U.Homerun, Store.storeItemTypes[0]);
        Assert.Contains("storename: Home Run\nstoredesc: A bigger bat that reaches further.\nstoreprice: $500\nbuyhint:", shown);
        Assert.Equal("HomerunIcon", Store.itemUIAssets.icon.sprite.name);

        Play.Do("press Buy");
        Assert.Equal(1, Upgrades.HomeRunLevel);
        Assert.Equal(0, Stats.statData.cash);
        Assert.Equal("Purchased!", Store.itemUIAssets.price.text);
        Assert.True(Store.slotPurchased[0]);
        Transform item = PoolManager.Instance.storePools[(int)U.Homerun].value.pool.GetChild(0);
        Assert.True(item.GetComponent<Animator>().GetBool("Lower"));
        Assert.DoesNotContain("[store]", Play.Do("wait 0.1\nstatus"));
        Assert.Equal(10 + GameManager.Instance.gameSettings.itemWeightIncrease, Weight(U.Homerun));
    }

    [Fact]
    public void BoughtUpgradesTakeEffectInPlay()
    {
        Play.StartRound(seed: 3);
        Store.AssignItemsToStore(U.Armor, U.AmmoClip, U.MoveSpeed);
        Stats.AddPlayerCash(300);
        WalkInto(0);
        Assert.Contains("armor3: 1", Play.Do("press Buy\nstatus"));
        Play.Do("move 1 0 1\npress Buy\nmove 1 0 1\npress Buy");
        Assert.Equal(new[] { 3, 1, 1 }, new[] { Upgrades.ArmorLevel, Upgrades.AmmoClipLevel, Upgrades.MoveSpeedLevel });
        Assert.Equal(0, Stats.statData.cash);

        // The armour takes the next hit instead of the timer.
        float time = Stats.statData.remainingTime;
        Stats.TakeTimerDamage(10f);
        Assert.Equal(time, Stats.statData.remainingTime);
        Assert.DoesNotContain("armor3", Play.Do("status"));
        // The clip holds seven shots; the faster player walks 11 units a second.
        Vector3 start = ShopDisplay.Instance.itemDisplayPositions[0].position - new Vector3(0f, 0f, 8f);
        Play.Teleport(start);
        Assert.Equal(7, Upgrades.ammo);
        Play.Do("move 1 0 1");
        Assert.Equal(start.x + 11f, Player.position.x, 1);
    }

    [Fact]
    public void PricesFollowTheLevelAndACappedUpgradeIsMaxedOut()
    {
        Play.StartRound(seed: 3);
        Store.AssignItemsToStore(U.BurstFire, U.MoveSpeed, U.Armor);
        Level(U.BurstFire, 1);
        Level(U.MoveSpeed, 2);
        Level(U.Armor, 1);
        Assert.Contains("storeprice: $1000", WalkInto(0));
        Assert.Contains("storeprice: $750", WalkInto(1));
        // Armour shows its base price whatever plates are left.
        Assert.Contains("storeprice: $300", WalkInto(2));

        Level(U.BurstFire, 3);
        Stats.AddPlayerCash(5000);
        Assert.Contains("storeprice: MaxedOut!", WalkInto(0));
        Play.Do("press Buy");
        Assert.True(Playing("VO_UpgradeMaxed"));
        Assert.Equal(3, Upgrades.BurstFireLevel);
        Assert.Equal(5500, Stats.statData.cash);
        Assert.False(Store.slotPurchased[0]);
    }

    [Fact]
    public void TooLittleCashTakesTheRewardedAdPath()
    {
        Play.StartRound(seed: 3);
        Store.AssignItemsToStore(U.PowerShot, U.Magnet, U.Armor);
        Stats.RemovePlayerCash(500);
        Assert.Contains("adhint:", WalkInto(0));
        PokiUnitySDK.Log.Clear();
        Play.Do("press Buy");
        Assert.Equal(new[] { "gameplayStop", "rewardedBreak", "gameplayStart" }, PokiUnitySDK.Log);
        Assert.Equal(0, Upgrades.PowerShotLevel);
        Assert.Equal(1f, Time.timeScale);

        PokiUnitySDK.Instance.rewardNextBreak = true;
        Play.Do("press Buy");
        Assert.Equal(1, Upgrades.PowerShotLevel);
        Assert.True(Store.slotPurchased[0]);
        Assert.Equal(0, Stats.statData.cash);
    }

    [Fact]
    public void ACappedTypeDropsOutAndThreeMeleeAndThreeGunUpgradesCloseThePools()
    {
        Play.StartRound(seed: 3);
        Store.AssignItemsToStore(U.BurstFire, U.PowerShot, U.Armor);
        Stats.AddPlayerCash(10000);
        Level(U.BurstFire, 2);
        foreach (U type in new[] { U.Instagib, U.DoubleStrike, U.ComboKing, U.MeteorBullets })
            Level(type, 1);
        WalkInto(0);
        Play.Do("press Buy");
        Assert.Equal(0, Weight(U.BurstFire));
        WalkInto(1);
        Play.Do("press Buy");
        Assert.All(new[] { U.Homerun, U.Baseballs, U.Energize, U.BouncingBullets, U.SuperCharge, U.StickyGrenades },
            type => Assert.Equal(0, Weight(type)));

        // A new upgrade is refused; an owned one still levels up.
        Store.AssignItemsToStore(U.Homerun, U.Instagib, U.Armor);
        int cash = Stats.statData.cash;
        WalkInto(0);
        Play.Do("press Buy");
        Assert.Equal(0, Upgrades.HomeRunLevel);
        Assert.Equal(cash, Stats.statData.cash);
        WalkInto(1);
        Play.Do("press Buy");
        Assert.Equal(2, Upgrades.InstaGibLevel);

        // The rolls only offer what still has weight.
        for (int i = 0; i < 10; i++)
        {
            Store.AssignItemsToStore(randomize: true);
            Assert.All(Store.storeItemTypes, type => Assert.True(Weight(type) > 0, type + " offered"));
        }
    }

    [Fact]
    public void ActionSpeedMaxDamageAndMagnetReachTheWeaponsAndTheMagnet()
    {
        Play.StartRound(seed: 3);
        Upgrades.AddUpgrade(U.ActionSpeed);
        Upgrades.AddUpgrade(U.MaxDamage);
        Box box = BoxAhead(BoxType.LargeMetal, 8f);
        Play.Do("press Action");
        Assert.Equal(1.1f, GunWeapon.Instance.weapon.animator.GetFloat("Speed"), 3);
        Play.Do("wait 0.3");
        // Both weapons add maxDamageBase / level to the one shared maxDamage.
        Assert.Equal(16f - 3f, box.boxHealth);
        Assert.Equal(2f + 2f, MeleeWeapon.Instance.MeleeDmg);

        // Cash 8 units away is out of the magnet's reach until the upgrade doubles it.
        GameObject cash = PoolManager.Instance.GetPooledItemByType(ItemType.Cash);
        cash.transform.position = Player.position + Vector3.right * 8f;
        cash.GetComponentInChildren<Item>(true).SetCashAmountItem();
        cash.SetActive(true);
        Play.Do("wait 0.5");
        Assert.True(cash.activeSelf);
        int before = Stats.statData.cash;
        Upgrades.AddUpgrade(U.Magnet);
        Assert.True(Play.Until(() => !cash.activeSelf, 2f));
        Assert.True(Stats.statData.cash > before);
    }

    [Fact]
    public void HomeRunEnergizeAndDoubleStrikeChangeTheSwing()
    {
        Play.StartRound(seed: 3);
        Play.Do("press SwitchWeapon\nwait 0.5");
        foreach (U type in new[] { U.DoubleStrike, U.Homerun, U.Energize })
            Upgrades.AddUpgrade(type);
        // Energize speeds the player while the bat is out.
        Assert.Equal(1.1f, PlayerMovement.Instance.clampedTotalSpeed, 3);

        // Only the home run bat reaches a box 8 units away; the energized bat throws lightning at it.
        Box box = BoxAhead(BoxType.LargeMetal, 8f);
        Play.Do("press Action\nwait 0.1");
        Assert.Contains(PoolManager.Instance.bulletPools[(int)BulletType.ChainLightning].value.pool.Cast<Transform>(),
            t => t.gameObject.activeSelf);
        Play.Do("wait 0.6");
        Assert.Equal(16f - 2f, box.boxHealth);

        // At level 1 every fifth swing strikes twice.
        Animator bat = MeleeWeapon.Instance.weapon.animator;
        for (int i = 0; i < 4; i++)
        {
            Play.Do("press Action");
            Assert.Equal(i == 3, bat.GetCurrentAnimatorStateInfo(0).IsName("BatDoubleStrike"));
            if (i < 3) Play.Do("wait 0.7");
        }
        // The energized bat throws lightning again at a box it touches past the cooldown.
        Play.Do("wait 0.3");
        int Bolts() => PoolManager.Instance.bulletPools[(int)BulletType.ChainLightning].value.pool.Cast<Transform>().Count(t => t.gameObject.activeSelf);
        int bolts = Bolts();
        BoxAhead(BoxType.Metal, 4.5f);
        Play.Do("wait 0.05");
        Assert.Equal(bolts + 1, Bolts());
    }

    [Fact]
    public void InstagibComboKingAndBaseballsHitWithTheBat()
    {
        Play.StartRound(seed: 6);
        Play.Do("press SwitchWeapon\nwait 0.5");
        Level(U.Instagib, 3);
        Upgrades.AddUpgrade(U.ComboKing);
        // Seven plain swings (2 each) cannot break 16 health: an instagib swing does.
        Box box = BoxAhead(BoxType.LargeMetal, 3f);
        for (int i = 0; i < 7 && !box.isBroken; i++)
            Play.Do("press Action\nwait 0.1");
        Assert.True(Play.Until(() => box.isBroken, 0.6f));
        // Combo King gives combo time for a box broken with the bat.
        Assert.True(Stats.statUI.comboObject.activeSelf);

        // A baseball orbits the player at 7.5 units and hits what it passes.
        Upgrades.AddUpgrade(U.Baseballs);
        Box target = BoxAhead(BoxType.Metal, 7.5f);
        Assert.True(Play.Until(() => target.boxHealth < 8f, 2f));
        Assert.Equal(8f - 1f, target.boxHealth);
        Assert.Equal(7.5f, Vector3.Distance(BaseBallField.Instance.balls[0].transform.position, BaseBallField.Instance.transform.position), 2);
        // A second ball shares the first one's ring.
        Upgrades.AddUpgrade(U.Baseballs);
        Play.Do("wait 0.1");
        GameObject[] balls = BaseBallField.Instance.balls;
        Assert.True(balls[1].activeSelf);
        Assert.Equal(Vector3.Distance(balls[0].transform.position, BaseBallField.Instance.transform.position),
            Vector3.Distance(balls[1].transform.position, BaseBallField.Instance.transform.position), 2);
    }

    static Transform ActiveBullet(BulletType type) =>
        PoolManager.Instance.bulletPools[(int)type].value.pool.Cast<Transform>().FirstOrDefault(t => t.gameObject.activeSelf);

    [Fact]
    public void BurstFirePowerShotAndBouncingChangeTheShot()
    {
        Play.StartRound(seed: 3);
        foreach (U type in new[] { U.BurstFire, U.PowerShot, U.BouncingBullets })
            Upgrades.AddUpgrade(type);
        Box box = BoxAhead(BoxType.LargeMetal, 8f);
        Play.Do("press Action\nwait 0.2");
        // A bigger bullet and a ghost bullet behind it.
        Transform bullet = ActiveBullet(BulletType.PlayerBullet);
        Assert.Equal(0.75f, bullet.localScale.x, 3);
        Assert.NotNull(ActiveBullet(BulletType.GhostBullet));
        Play.Do("wait 0.3");
        // The power shot deals 3, the ghost at least its level; the bouncing bullet outlives the hit.
        Assert.Equal(16f - 3f - 1f, box.boxHealth);
        Assert.True(bullet.gameObject.activeSelf);
    }

    [Fact]
    public void MeteorSuperchargeAndStickyGrenadesAddToTheShot()
    {
        Play.StartRound(seed: 3);
        foreach (U type in new[] { U.MeteorBullets, U.SuperCharge, U.StickyGrenades })
            Upgrades.AddUpgrade(type);
        Box box = BoxAhead(BoxType.LargeMetal, 8f);
        Play.Do("press Action");
        // Supercharge adds (level + 1) / 2 to the gun's speed.
        Assert.Equal(2f, GunWeapon.Instance.weapon.animator.GetFloat("Speed"));
        Transform bullet = ActiveBullet(BulletType.PlayerBullet);
        Assert.Equal(2f, bullet.Find("MeteorField").localScale.x);
        Assert.True(bullet.Find("ChainLightning").gameObject.activeSelf);
        // Lightning leaps to the box as the bullet nears it; the hit sticks a grenade on it.
        Assert.True(Play.Until(() => box.boxHealth < 16f, 1f));
        Assert.NotNull(ActiveBullet(BulletType.ChainLightning));
        Play.Do("wait 0.1");
        Assert.NotNull(box.GetComponentInChildren<StickyGrenade>());
        Play.Do("wait 0.3");
        // The bullet 1, the meteor field 1 + level, at least one bolt of lightning.
        float health = box.boxHealth;
        Assert.True(health <= 16f - 1f - 2f - 1f, health + "");
        // The grenade goes off half a second after it sticks, for 2 at level 1.
        Play.Do("wait 0.2");
        Assert.Equal(health - 2f, box.boxHealth);

        // Lightning leaps again from a shot that nears a second box half a second after the first.
        box.gameObject.SetActive(false);
        Vector3 side = PlayerMovement.Instance.transform.right * 3.5f;
        Box first = BoxAhead(BoxType.Metal, 3f), second = BoxAhead(BoxType.Metal, 28f);
        first.transform.position += side;
        second.transform.position += side;
        Play.Do("press Action\nwait 1");
        Assert.True(first.boxHealth < 8f);
        Assert.True(second.boxHealth < 8f);
    }
}
