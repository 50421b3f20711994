using UnityEngine;

// This is the area of Effect
public class MeteorField : GameAssets {

    /// <summary>
    /// Deals meteorDamageBase + MeteorBulletsLevel to each attackable that enters, then pushes
    /// enemies away from the field's center. Bullet.SetupBullet toggles and scales this field.
    /// </summary>
    private void OnTriggerEnter(Collider other) {
        if (other.gameObject.TryGetComponent(out IAttackable target)) {
            Vector3 dir = transform.position - other.transform.position;
            target.OnAttackedHandler(_gameManager.gameSettings.meteorDamageBase + _upgradeManager.MeteorBulletsLevel);
            if (other.gameObject.TryGetComponent(out Enemy enemy)) {
                enemy.Receiver.AddImpact(-dir, (enemy.enemyTypeData.impactForce), 0);
            }
        }
    }
}
