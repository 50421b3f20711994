/*
 * Relays Shoot and ShootGhost to the gun weapon.
 */
using UnityEngine;

public class PistolShot : GameAssets {

    public void Shoot() {
        _gunWeapon.Shoot();
    }

    public void ShootGhost() {
        _gunWeapon.ShootGhost();
    }
}
