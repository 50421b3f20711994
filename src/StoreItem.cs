/*
 * When the item is returned to the pool, it notifies its listeners first and then asks the pool
 * manager to reparent it under its upgrade type.
 */
using System;
using UnityEngine;

public class StoreItem : MonoBehaviour, IPoolable
{
    private UpgradeType _upgradeType;

    public event Action OnReturnedToPool;

    public void OnReturnToPoolHandler()
    {
        OnReturnedToPool?.Invoke();

        PoolManager.Instance.ReparentStoreObjectIntoPool(gameObject, _upgradeType);
    }
}
