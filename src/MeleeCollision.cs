/*
 * Forwards this object's collisions to the melee weapon's hit handling.
 */
using UnityEngine;

public class MeleeCollision : GameAssets {

    private void OnCollisionEnter(Collision collision) {
        _meleeWeapon.OnCollisionEnter(collision);
    }
}
