/*
 * Checks player movement, looking, the gun, the bat and weapon switching. Each test starts a fresh
 * round through Play, drives input with host command strings (move, look, press, wait, click) or
 * sets a Rewired button directly, and reads state from singletons such as UpgradeManager,
 * GunWeapon and WeaponSwitching. Six supplies pooled boxes a set distance ahead of the player and
 * counts a bullet pool's active objects, which is how shots, particles and spread sizes are
 * measured.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 5, 6 and 7: move and look, the gun, the bat and weapon switching.
public class PlayerWeaponTests
{
    [Fact]
    public void MoveAxesWalkTheFloorUpToTheWallAndLookUsesTheSavedSensitivityAndInvert()
    {
        // The settings file is written before the scene loads, so look uses x sensitivity 3, y
        // sensitivity 2 and invert.
        Play.Load(settingsJson: "{\"xSensitivity\":3,\"ySensitivity\":2,\"musicVol\":0.5,\"soundVol\":0.5,\"invert\":true}");
        Assert.True(Play.Until(() => Play.Shown("play")));
        Play.Do("click play\nwait 0.2");
        Transform player = PlayerMovement.Instance.transform;
        Vector3 start = player.position;
        Play.Do("move 0 1 1");
        Vector3 walked = player.position - start;
        // One second forward covers ten units with x equal to z, so the player begins facing 45
        // degrees, between +x and +z.
        Assert.Equal(10f, new Vector2(walked.x, walked.z).magnitude, 0);
        Assert.Equal(walked.x, walked.z, 2);
        Assert.Equal(1f, player.position.y, 2);
        // Backwards past the start: the room's wall stops the player.
        Play.Do("move 0 -1 2");
        // Two seconds back would carry about twenty units; ending within 1.5 of the origin on both
        // axes shows the wall stopped the player.
        Assert.InRange(player.position.x, 0f, 1.5f);
        Assert.InRange(player.position.z, 0f, 1.5f);

        Play.Do("look 10 5");
        // Yaw: the starting 45 degrees plus 10 × sensitivity 3 = 75.
        Assert.Equal(75f, player.eulerAngles.y, 1);
        // Inverted: looking up pitches the view down, and the pitch stops at the 80 degree clamp.
        Assert.Equal(10f, Camera.main.transform.localEulerAngles.x, 1);
        Play.Do("look 0 -100");
        // -100 × 2 asks for 200 degrees upward, clamped to -80, which localEulerAngles reports as
        // 280.
        Assert.Equal(280f, Camera.main.transform.localEulerAngles.x, 1);
    }

    [Fact]
    public void ActionFiresFromTheEmittersEachShotCostsAmmoAndAnEmptyClipReloads()
    {
        Play.StartRound();
        UpgradeManager upgrades = UpgradeManager.Instance;
        Animator gun = GunWeapon.Instance.weapon.animator;
        Play.Do("press Action\nwait 0.1");
        // Single fails unless exactly one player bullet is active, so one press fires one bullet
        // along the player's facing.
        Rigidbody bullet = Six.Active(BulletType.PlayerBullet).Single().GetComponent<Rigidbody>();
        Assert.True(Vector3.Angle(bullet.velocity, PlayerMovement.Instance.transform.forward) < 1f);
        // A full clip of six drops to five after one shot, as the reload below shows.
        Assert.Equal(5, upgrades.ammo);

        var input = Rewired.ReInput.players.GetPlayer(0);
        // Holding the button through Rewired keeps firing until the clip empties and the GunReload
        // state plays.
        input.SetButton("Action", true);
        Assert.True(Play.Until(() => gun.GetCurrentAnimatorStateInfo(0).IsName("GunReload"), 3f));
        Assert.Equal(6, upgrades.ammo);
        Play.Do("wait 0.5");
        // Half a second later ammo is still six, so holding the button across the reload does not
        // fire again.
        Assert.Equal(6, upgrades.ammo);
        input.SetButton("Action", false);
        // Releasing and waiting 2.5 s lets the reload finish before the frenzy check.
        Play.Do("wait 2.5");

        // Frenzy fires the spread on its own, without ammo cost.
        int ammo = upgrades.ammo;
        upgrades.SetPowerActive(PowerType.Frenzy, true);
        Play.Do("wait 0.1");
        upgrades.SetPowerActive(PowerType.Frenzy, false);
        // In 0.1 s of frenzy one spread of three bullets leaves, and the ammo count does not move.
        Assert.Equal(3, Six.Active(BulletType.PlayerBullet).Length);
        Assert.Equal(ammo, upgrades.ammo);

        upgrades.AddUpgrade(UpgradeType.BurstFire);
        Play.Do("wait 0.5\npress Action\nwait 0.3");
        // With BurstFire a press adds one GhostBullet, and the press still costs its one round.
        Assert.Single(Six.Active(BulletType.GhostBullet));
        Assert.Equal(ammo - 1, upgrades.ammo);
    }

    [Fact]
    public void BulletsDamageByGunDmgAndDieOnAHitButPassThroughWhatTheyBreak()
    {
        Play.StartRound();
        Box box = Six.Spawn(BoxType.Metal, 5f);
        Play.Do("press Action\nwait 0.3");
        // One hit leaves the metal box at 7; the bullet goes back to its pool and a single
        // death-particle effect plays.
        Assert.Equal(7f, box.boxHealth);
        Assert.Empty(Six.Active(BulletType.PlayerBullet));
        Assert.Single(Six.Active(BulletType.BulletDeathParticles));

        // PowerShot level 3 is written straight into the upgrade array, which raises gun damage
        // enough to break the box in one hit.
        UpgradeManager.Instance.upgrades[(int)UpgradeType.PowerShot].level = 3;
        Play.Do("wait 0.5\npress Action\nwait 0.3");
        Assert.True(box.isBroken);
        // The breaking bullet is still active, so it passes through the box it broke instead of
        // dying.
        Assert.Single(Six.Active(BulletType.PlayerBullet));
    }

    [Fact]
    public void SwitchWeaponSwapsGunAndBatAndASwingHitsWithMeleeDmgAndKnockback()
    {
        Play.StartRound();
        // Seeded after StartRound so the Random draws later in this test repeat on every run.
        Random.InitState(1);
        WeaponSwitching switching = WeaponSwitching.Instance;
        Animator gun = GunWeapon.Instance.weapon.animator;
        Assert.True(((GameObject)Scene.Hud["weapons"]).activeInHierarchy);
        Play.Do("press Action\nwait 0.5\npress SwitchWeapon\nwait 0.1");
        Assert.True(MeleeWeapon.Instance.IsEquipped);
        Assert.False(GunWeapon.Instance.IsEquipped);
        // While the bat is out, the gun's animator Speed is zero.
        Assert.Equal(0f, gun.GetFloat("Speed"));
        // The arrows are still turned mid-switch; 0.4 s later the slots have slid into place and
        // the arrows are back at 0.
        Assert.NotEqual(0f, switching.switchArrows.rectTransform.eulerAngles.z);
        Play.Do("wait 0.4");
        Assert.Equal(new Vector2(100, 0), switching.weaponSlots[0].rectTransform.anchoredPosition);
        Assert.Equal(Vector2.zero, switching.weaponSlots[1].rectTransform.anchoredPosition);
        Assert.Equal(0f, switching.switchArrows.rectTransform.eulerAngles.z);

        Box box = Six.Spawn(BoxType.Metal, 3f);
        // Inspector.Get reads the private "col" collider of the bat.
        var bat = (CapsuleCollider)Inspector.Get(Object.FindObjectOfType<MeleeCollider>(), "col");
        Play.Do("press Action\nwait 0.1");
        Assert.True(bat.enabled);
        // The bat collider is enabled only while the swing is in progress; one swing leaves the
        // metal box at 6.
        Assert.Equal(6f, box.boxHealth);
        Play.Do("wait 0.5");
        Assert.False(bat.enabled);

        box.gameObject.SetActive(false);
        GameObject enemyObj = PoolManager.Instance.GetPooledEnemyByType(EnemyType.Gold);
        // Ahead adds one unit of height, so subtracting Vector3.up sets the enemy at floor level.
        enemyObj.transform.position = Play.Ahead(3f) - Vector3.up;
        enemyObj.SetActive(true);
        Enemy enemy = enemyObj.GetComponent<Enemy>();
        Play.Do("wait 0.1\npress Action\nwait 0.1");
        Assert.Equal(6f, enemy.CurrentHealth());
        // The swing's knockback points along the player's facing.
        Assert.True(Vector3.Dot(enemy.Receiver.impact, PlayerMovement.Instance.transform.forward) > 0);

        // Waiting 0.5 s lets the swing end before switching back to the gun.
        Play.Do("wait 0.5\npress SwitchWeapon\nwait 0.1");
        Assert.True(GunWeapon.Instance.IsEquipped);
    }
}

/// <summary>Helpers for issue 6's tests.</summary>
public static class Six
{
    /// <summary>A box out of its pool, on the floor the given distance ahead of the player.</summary>
    public static Box Spawn(BoxType type, float distance)
    {
        // The box is positioned before SetActive, so it is already in place when it is enabled.
        GameObject box = PoolManager.Instance.GetPooledBoxByType(type);
        box.transform.position = Play.Ahead(distance);
        box.SetActive(true);
        return box.GetComponent<Box>();
    }

    /// <summary>
    /// Returned bullets stay inactive in their pool's transform, so activeSelf picks out those
    /// still in play.
    /// </summary>
    public static GameObject[] Active(BulletType type) =>
        PoolManager.Instance.bulletPools[(int)type].value.pool.Cast<Transform>().Select(t => t.gameObject).Where(g => g.activeSelf).ToArray();
}
