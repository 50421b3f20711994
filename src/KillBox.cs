using UnityEngine;

/// <summary>
/// Represents a kill box that respawns the player when something with an `IRespawnable` component enters it.
/// </summary>
public class KillBox : GameAssets
{
    Vector3 targetPos;
    private void Update()
    {
        // The box follows the player horizontally and stays at y = -10, so anything falling off
        // the floor near the player enters it.
        targetPos = PlayerStats.Instance.PlayerPosition;
        targetPos.y = -10;
        transform.position = targetPos;
    }
    /// <summary>
    /// Trigger event that respawns entities entering the kill box.
    /// </summary>
    /// <param name="other">The collider that entered the kill box.</param>
    private void OnTriggerEnter(Collider other)
    {
        // Only respawn if the game manager is ready
        if (!_gameManager.IsGameReady)
        {
            // Entries that happen before the game is ready are ignored and get no later retry,
            // since OnTriggerEnter fires only once per entry.
            return;
        }

        // Check if the entering object has a component implementing `IRespawnable` interface
        IRespawnable respawnable = other.GetComponent(typeof(IRespawnable)) as IRespawnable;

        // ... then call its respawn
        if (respawnable == null)
        {
            Debug.Log("did NOT detect respawnable");
            return;
        }
        Debug.Log("detected respawnable");
        // Only the respawnable object itself handles the respawn; colliders without the interface
        // are logged and left alone.
        respawnable.IRespawnHandler();
    }
}
