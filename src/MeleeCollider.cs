/*
 * Resizes and toggles the bat's hit capsule. SetColliderActive(index) grows the capsule with
 * HomeRunLevel and enables it only for indexes above 0; index 1 also plays the swoosh.
 */
using UnityEngine;

public class MeleeCollider : GameAssets {
    [SerializeField] private CapsuleCollider col;
    [SerializeField] private TrailRenderer trail;
    [SerializeField] private ChainLightningBatSpawner chainLightningBat;
    private float orgHeight = 5;
    private float growthPerLevel = 4.05f;
    private void Start() {
        SetColliderActive(0);
    }
    private void SetColliderActive(int index) {
        if (!col) {
            return;
        }

        if (index == 1) {
            _audioManager.PlaySoundFX(SFXType.BatSwoosh, "SOUND", false, 128);
        }

        float lvl = _upgradeManager.HomeRunLevel;

        if (lvl == 0) {
            col.height = orgHeight;
        }
        else {
            // At level 2 this gives a height of 5 + 8.1 = 13.1, a radius of (3 + 1) × 0.2 = 0.8
            // and a center y of 4.05 + 1.8 = 5.85. At level 0 the values are 5, 0.2 and 1.8.
            col.height = orgHeight + (lvl * growthPerLevel);
        }
        col.radius = (lvl * 1.5f + 1) * 0.2f;
        float bonusHeight = ((col.height - orgHeight) / 2) + 1.8f;
        col.center = new Vector3(0, bonusHeight, 0);
        col.enabled = index > 0;

    }
    private void SetBatChainLightningActive(int i) {
        if (!chainLightningBat) {
            return;
        }
        // The chain lightning shows only when i is 1 and Energize is active.
        chainLightningBat.gameObject.SetActive(i == 1 && _upgradeManager.EnergizeActive);
    }
    public void ShutOffInstagib() {
        _meleeWeapon.InstagibDamage = false;
    }
}
