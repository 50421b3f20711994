/*
 * Plays real rounds through Play and Engine to check that physics contacts reach game logic: a
 * bomb's blast radius against two boxes, a fired bullet breaking a box and raising the score, and
 * the player walking into a pooled cash item.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Issue 4: the game's paths that run through the physics stand-in, from the frames alone.
public class PhysicsTests
{
    /// <summary>
    /// Broken boxes are filtered out, so which box becomes "near" depends on the order
    /// FindObjectsOfType returns.
    /// </summary>
    static Box[] TutorialBoxes() => Object.FindObjectsOfType<Box>().Where(b => !b.isBroken).ToArray();

    [Fact]
    public void ABombDamagesTheBoxInRangeAndNotTheOneOutOfRange()
    {
        Play.StartRound();
        Box[] boxes = TutorialBoxes();
        Box near = boxes[0];
        Box far = boxes.OrderByDescending(b => Vector3.Distance(b.transform.position, near.transform.position)).First();
        GameObject bombItem = PoolManager.Instance.GetPooledItemByType(ItemType.Bomb);
        Bomb bomb = bombItem.GetComponentInChildren<Bomb>(true);
        // Guards the layout: the bomb sits 3 units from near, so far is at least radius + 1 from
        // the bomb and out of its reach.
        Assert.True(Vector3.Distance(far.transform.position, near.transform.position) > bomb._explosionRadius + 4f);
        bombItem.transform.position = near.transform.position + new Vector3(0, 0, 3f);
        bombItem.SetActive(true);
        Engine.Run(5f);
        // Near passes whether the blast broke it outright or only took health.
        Assert.True(near.isBroken || near.boxHealth < near.MaxHealth());
        Assert.False(far.isBroken);
        Assert.Equal(far.MaxHealth(), far.boxHealth);
    }

    [Fact]
    public void AShotBulletBreaksTheBoxItFliesInto()
    {
        Play.StartRound();
        Box box = TutorialBoxes()[0];
        // The box is set 6 units ahead at height 1, and half a second of frames lets it settle
        // before the score is read.
        box.transform.position = Play.Ahead(6f);
        Engine.Run(0.5f);
        double score = PlayerStats.Instance.statData.score;
        Play.Do("hold Action 2");
        Assert.True(box.isBroken);
        Assert.True(PlayerStats.Instance.statData.score > score);
    }

    [Fact]
    public void WalkingIntoAnItemPicksItUp()
    {
        Play.StartRound();
        GameObject cash = PoolManager.Instance.GetPooledItemByType(ItemType.Cash);
        cash.transform.position = Play.Ahead(4f);
        cash.SetActive(true);
        // The amount is set after activation and before cash is read, so the pickup has a value to
        // add.
        cash.GetComponentInChildren<Item>().SetCashAmountItem();
        int before = PlayerStats.Instance.statData.cash;
        Play.Do("move 0 1 1");
        Assert.True(PlayerStats.Instance.statData.cash > before);
        // Picking up returns the item to its pool by deactivating it.
        Assert.False(cash.activeSelf);
    }
}
