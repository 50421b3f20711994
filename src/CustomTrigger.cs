/*
 * Relays each trigger entry to the onTriggerEnter event, but only once the game manager reports
 * the game ready.
 */
using UnityEngine;
using UnityEngine.Events;

public class CustomTrigger : GameAssets
{
    public UnityEvent<Collider> onTriggerEnter;

    void OnTriggerEnter(Collider other)
    {
        if (!_gameManager.IsGameReady)
            return;

        onTriggerEnter?.Invoke(other);
    }
}
