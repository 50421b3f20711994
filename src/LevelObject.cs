/*
 * Raises OnReturnedToPool for listeners, then hands the object to PoolManager for reparenting
 * under its configured type.
 */
using System;
using UnityEngine;

public class LevelObject : MonoBehaviour, IPoolable
{
    [SerializeField]
    private LevelObjectType _levelObjectType;

    public event Action OnReturnedToPool;

    public void OnReturnToPoolHandler()
    {
        OnReturnedToPool?.Invoke();
        PoolManager.Instance.ReparentLevelObjectIntoPool(this.gameObject, _levelObjectType);
    }
}
