/*
 * Pulls items toward the player. Any Item that enters this trigger sphere gets SetTarget. The
 * sphere's radius is magnetsRangeBase × MagnetLevel, so at level 0 the radius is 0.
 * UpdateTriggerRange is public, so the radius can be recomputed when the level changes.
 */
using UnityEngine;


public class Magnet : GameAssets {
    private SphereCollider _sphereCollider; // the Sphere collider the magnet uses


    #region UnityMethods
    private void Start() {
        UpdateTriggerRange();
    }

    private void OnTriggerEnter(Collider other) {
        if (other.gameObject.TryGetComponent(out Item item)) {
            item.SetTarget();
        }
    }
    #endregion
    #region Properties
    private SphereCollider Col {
        get {
            if (_sphereCollider == null) {
                _sphereCollider = GetComponent<SphereCollider>();
            }

            return _sphereCollider;
        }
    }
    #endregion
    #region Methods
    public void UpdateTriggerRange() {
        Col.radius = _gameManager.gameSettings.magnetsRangeBase * _upgradeManager.MagnetLevel;
    }
    #endregion

}
