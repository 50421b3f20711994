using UnityEngine;

/// <summary>
/// Receives animation events on the animator's object and forwards them to the Enemy component.
/// </summary>
public class EnemyAnimatorAccess : MonoBehaviour
{
    [SerializeField] private Enemy m_Enemy; // Reference to the Enemy component

    // Handle projectile
    private void Projectile()
    {
        if (m_Enemy == null) // Check if the enemy reference is null
        {
            Debug.LogError("Enemy is not assigned to EnemyAnimatorAccess."); // Log an error message
            return; // Exit the method if the enemy reference is not assigned
        }

        // Check if the enemy should shoot based on its primary state
        if (m_Enemy.enemyTypeData.primaryState == PrimaryState.Shoot || m_Enemy.enemyTypeData.primaryState == PrimaryState.ShootChase)
            m_Enemy.Shoot(); // Call the Shoot method on the enemy
    }

    // Handle death
    private void Death()
    {
        if (m_Enemy == null) // Check if the enemy reference is null
        {
            Debug.LogError("Enemy is not assigned to EnemyAnimatorAccess."); // Log an error message
            return; // Exit the method if the enemy reference is not assigned
        }

        m_Enemy.Death(); // Call the Death method on the enemy
    }
}
