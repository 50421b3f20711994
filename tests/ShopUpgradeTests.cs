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

    static void Start(int seed = 3)
    {
        Play.Load();
        Random.InitState(seed);
        Assert.True(Play.Until(() => Play.Shown("play")));
        Play.Do("click play\nwait 0.2");
    }

    static void Teleport(Vector3 position)
    {
        PlayerMovement.Instance.CC.enabled = false;
        Player.SetPositionAndRotation(position, Quaternion.identity);
        PlayerMovement.Instance.CC.enabled = true;
    }

    /// <summary>Puts the player in the shop room 8 units short of a display spot and walks into it.</summary>
    static string WalkInto(int slot)
    {
        Vector3 spot = ShopDisplay.Instance.itemDisplayPositions[slot].position;
        Teleport(new Vector3(spot.x, 1f, spot.z - 8f));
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
        Vector3 at = Player.position + Player.forward * distance;
        box.transform.position = new Vector3(at.x, box.MaxHealth() > 8 ? 2f : 1f, at.z);
        box.gameObject.SetActive(true);
        return box;
    }

    [Fact]
    public void TheShopShowsThreeUpgradesAndBuySellsTheOneStoodAt()
    {
        Start();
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
        Assert.DoesNotContain("[store]", Play.Do("wait 0.1\nstatus"));
        Assert.Equal(10 + GameManager.Instance.gameSettings.itemWeightIncrease, Weight(U.Homerun));
    }

    [Fact]
    public void BoughtUpgradesTakeEffectInPlay()
    {
        Start();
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
        Teleport(new Vector3(10f, 1f, 90f));
        Assert.Equal(7, Upgrades.ammo);
        Play.Do("move 1 0 1");
        Assert.Equal(21f, Player.position.x, 1);
    }
}
