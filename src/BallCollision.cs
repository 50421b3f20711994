/*
 * When a ball's trigger touches an object with an IAttackable component, it deals the baseball
 * damage setting multiplied by the current Baseballs upgrade level.
 */
using UnityEngine;

public class BallCollision : GameAssets
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.TryGetComponent(out IAttackable attackable))
        {
            var totalDamage = _gameManager.gameSettings.baseballDamage * _upgradeManager.BaseballsLevel;
            attackable.OnAttackedHandler(totalDamage);
        }
    }
}
