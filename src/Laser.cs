/*
 * Deals flat damage to any attackable found on or under the entered collider. If none is found, a
 * collider tagged Player loses time from its timer instead.
 */
using UnityEngine;

public class Laser : MonoBehaviour
{
    private float damage = 1f;
    private float timeDamage = 3f;

    private void OnTriggerEnter(Collider other)
    {
        IAttackable attackableRoot = other.GetComponentInChildren<IAttackable>();

        if (attackableRoot != null)
        {
            attackableRoot.OnAttackedHandler(damage);
        }
        else if (other.CompareTag("Player"))
        {
            PlayerStats.Instance.TakeTimerDamage(timeDamage);
        }
    }
}
