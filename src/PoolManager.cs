/*
 * Keeps reusable GameObjects as the children of one parent Transform per pool, grouped into
 * bullet, box, item, level-object, store and enemy arrays. Each getter casts its enum to an int,
 * uses it as an array index to find a pool, and passes that pool's parent and prefab to
 * PooledObject. PooledObject returns the first inactive child, or makes a new instance under the
 * parent when expandPools is set. The reparent methods put an object back under its pool parent,
 * usually deactivated at the origin. Awake and Reset hide every child so that all of them count as
 * free.
 */
using System;
using UnityEngine;

public class PoolManager : GameAssets
{
    // ---------------------------------------------------------------------------------
    private static PoolManager instance;
    /// <summary>
    /// Finds the first PoolManager in the scene on first access and caches it; if the scene has
    /// none, the lookup runs again on each access and returns null.
    /// </summary>
    internal static PoolManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<PoolManager>();
            }
            return instance;
        }
    }
    // ---------------------------------------------------------------------------------
    public bool expandPools = false;
    [Space]
    [Header("Pools")]
    public BulletPool[] bulletPools;
    [Space]
    public BoxPool[] boxPools;
    [Space]
    public ItemPool[] itemPools;
    [Space]
    public LevelObjectPool[] levelPools;
    [Space]
    public StorePool[] storePools;
    [Space]
    public EnemyPool[] enemyPools;

    /// <summary>
    /// Children placed under the pool parents in the scene start out hidden, so PooledObject can
    /// hand them out as free.
    /// </summary>
    private void Awake()
    {
        // Initialize and hide all pools
        DeactivateAllPooledObjects();
    }

    /// <summary>
    /// Reset variables back to default settings.
    /// </summary>
    public void Reset()
    {
        DeactivateAllPooledObjects();
    }
    #region Getters for Object by type
    public GameObject GetPooledBulletByType(BulletType type)
    {
        // The array is indexed by the enum's numeric value, so the inspector order must match the
        // enum: bulletPools[2] serves the BulletType whose value is 2. A value past the array's
        // end throws IndexOutOfRangeException.
        Transform parent = bulletPools[(int)type].value.pool;
        return PooledObject(bulletPools[(int)type].value.prefab, parent);
    }
    public GameObject GetPooledBoxByType(BoxType type)
    {
        Transform parent = boxPools[(int)type].value.pool;
        return PooledObject(boxPools[(int)type].value.prefab, parent);
    }
    public GameObject GetPooledItemByType(ItemType type)
    {
        Transform parent = itemPools[(int)type].value.pool;
        return PooledObject(itemPools[(int)type].value.prefab, parent);
    }
    public GameObject GetPooledLevelObjectByType(LevelObjectType type)
    {
        // A level pool with no parent or an empty prefab list returns null instead of throwing;
        // Unity's bool check on the Transform also treats a destroyed parent as missing.
        if (!levelPools[(int)type].pool || levelPools[(int)type].prefabs.Length < 1)
        {
            return null;
        }
        Transform parent = levelPools[(int)type].pool;
        // The random prefab only matters when a new object is instantiated. Any free child already
        // in the pool is returned first, whichever variant it is.
        int randomIndex = RandomIntRange(0, levelPools[(int)type].prefabs.Length);

        return PooledObject(levelPools[(int)type].prefabs[randomIndex], parent);
    }
    public GameObject GetPooledStoreObjectByType(UpgradeType type)
    {
        Transform parent = storePools[(int)type].value.pool;
        return PooledObject(storePools[(int)type].value.prefab, parent);
    }
    public GameObject GetPooledEnemyByType(EnemyType type)
    {
        Transform parent = enemyPools[(int)type].value.pool;
        return PooledObject(enemyPools[(int)type].value.prefab, parent);
    }
    #endregion
    #region Reparenting to pool
    public void ReparentBulletIntoPool(GameObject obj, BulletType type, bool leaveObjectActive = false)
    {
        Transform targetPool = bulletPools[(int)type].value.pool;
        // Reparent
        if (obj.transform.parent != targetPool.transform)
        {
            obj.transform.SetParent(targetPool.transform);
        }
        // SetParent keeps the world position by default, so a deactivated object is moved to the
        // world origin. An object left active keeps its place.
        if (!leaveObjectActive)
        {
            // Move to default atomatically
            obj.transform.position = Vector3.zero;
        }
        // Deactivate by default
        obj.SetActive(leaveObjectActive);
    }
    public void ReparentBoxIntoPool(GameObject obj, BoxType type, bool leaveObjectActive = false)
    {
        Transform targetPool = boxPools[(int)type].value.pool;

        // The pool is looked up before this check, so an out-of-range type throws even when obj is
        // null.
        if (obj == null) return;

        // Reparent
        if (obj.transform.parent != targetPool.transform)
        {
            obj.transform.SetParent(targetPool.transform);
        }
        if (!leaveObjectActive)
        {
            // Move to default atomatically
            obj.transform.position = Vector3.zero;
        }
        // Deactivate by default
        obj.SetActive(leaveObjectActive);
    }
    public void ReparentItemIntoPool(GameObject obj, ItemType type, bool leaveObjectActive = false)
    {
        Transform targetPool = itemPools[(int)type].value.pool;

        if (obj == null) return;

        // Reparent
        if (obj.transform.parent != targetPool.transform)
        {
            obj.transform.SetParent(targetPool.transform);
        }
        if (!leaveObjectActive)
        {
            // Move to default atomatically
            obj.transform.position = Vector3.zero;
        }
        // Deactivate by default
        obj.SetActive(leaveObjectActive);
    }
    public void ReparentLevelObjectIntoPool(GameObject obj, LevelObjectType type, bool leaveObjectActive = false)
    {
        Transform targetPool = levelPools[(int)type].pool;

        if (obj == null) return;

        // Reparent
        if (obj.transform.parent != targetPool.transform)
        {
            obj.transform.SetParent(targetPool.transform);
        }
        if (!leaveObjectActive)
        {
            // Move to default atomatically
            obj.transform.position = Vector3.zero;
        }
        // Deactivate by default
        obj.SetActive(leaveObjectActive);
    }
    public void ReparentStoreObjectIntoPool(GameObject obj, UpgradeType type, bool leaveObjectActive = false)
    {
        // This works like the other reparent methods, but with no null check on obj.
        Transform targetPool = storePools[(int)type].value.pool;
        // Reparent
        if (obj.transform.parent != targetPool.transform)
        {
            obj.transform.SetParent(targetPool.transform);
        }
        if (!leaveObjectActive)
        {
            // Move to default atomatically
            obj.transform.position = Vector3.zero;
        }
        // Deactivate by default
        obj.SetActive(leaveObjectActive);
    }
    public void ReparentEnemyIntoPool(GameObject obj, EnemyType type, bool leaveObjectActive = false)
    {
        Transform targetPool = enemyPools[(int)type].value.pool;
        // Reparent
        if (obj.transform.parent != targetPool.transform)
        {
            obj.transform.SetParent(targetPool.transform);
        }
        if (!leaveObjectActive)
        {
            // Move to default atomatically
            obj.transform.position = Vector3.zero;
        }
        // Deactivate by default
        obj.SetActive(leaveObjectActive);
    }
    #endregion
    #region Deactivate Pooled Object
    /// <summary>
    /// Only the direct children of each pool parent are visited. If a pool parent is itself
    /// inactive, activeInHierarchy is false for every child, so their own active flags are left
    /// unchanged.
    /// </summary>
    public void DeactivateAllBulletPooledObjects()
    {
        // Loop Bullet Pools
        for (int i = 0; i < bulletPools.Length; i++)
        {
            // Access object inside Pool
            foreach (Transform child in bulletPools[i].value.pool)
            {
                if (child.gameObject.activeInHierarchy)
                {
                    child.gameObject.SetActive(false);
                }
            }
        }
    }
    public void DeactivateAllBoxPooledObjects()
    {
        // Loop Box Pools
        for (int i = 0; i < boxPools.Length; i++)
        {
            // Access object inside Pool
            foreach (Transform child in boxPools[i].value.pool)
            {
                if (child.gameObject.activeInHierarchy)
                {
                    child.gameObject.SetActive(false);
                }
            }
        }
    }
    public void DeactivateAllItemPooledObjects()
    {
        // Loop Item Pools
        for (int i = 0; i < itemPools.Length; i++)
        {
            // Access object inside Pool
            foreach (Transform child in itemPools[i].value.pool)
            {
                if (child.gameObject.activeInHierarchy)
                {
                    child.gameObject.SetActive(false);
                }
            }
        }
    }
    public void DeactivateAllLevelPooledObjects()
    {
        // Loop Level Object Pools
        for (int i = 0; i < levelPools.Length; i++)
        {
            // Access object inside Pool
            foreach (Transform child in levelPools[i].pool)
            {
                if (child.gameObject.activeInHierarchy)
                {
                    child.gameObject.SetActive(false);
                }
            }
        }
    }
    public void DeactivateAllStorePooledObjects()
    {
        // Loop Store Pools
        for (int i = 0; i < storePools.Length; i++)
        {
            // Access object inside Pool
            foreach (Transform child in storePools[i].value.pool)
            {
                if (child.gameObject.activeInHierarchy)
                {
                    child.gameObject.SetActive(false);
                }
            }
        }
    }
    public void DeactivateAllEnemyPooledObjects()
    {
        // Loop Enemy Pools
        for (int i = 0; i < enemyPools.Length; i++)
        {
            // Access object inside Pool
            foreach (Transform child in enemyPools[i].value.pool)
            {
                if (child.gameObject.activeInHierarchy)
                {
                    child.gameObject.SetActive(false);
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Deactivates all Pooled Objects programmed into this manager.
    /// </summary>
    public void DeactivateAllPooledObjects()
    {
        // Each category is independent, so the order of these calls does not change the result.
        DeactivateAllBulletPooledObjects();
        DeactivateAllBoxPooledObjects();
        DeactivateAllItemPooledObjects();
        DeactivateAllLevelPooledObjects();
        DeactivateAllStorePooledObjects();
        DeactivateAllEnemyPooledObjects();
    }

    /// <summary>
    /// Handles Pool logic and fetches object.
    /// </summary>
    /// <param name="prefab"></param>
    /// <param name="pool"></param>
    /// <returns></returns>
    private GameObject PooledObject(GameObject prefab, Transform pool)
    {
        // While the game manager reports loading, the search for free children is skipped. Every
        // request then creates a new object when expandPools is set, or returns null.
        if (!_gameManager.IsLoading)
        {
            foreach (Transform child in pool)
            {
                // Destroyed children can still be listed during the frame they are destroyed;
                // Unity's null check lets the loop pass over them.
                if (child == null) continue;

                // The child is returned still inactive and nothing marks it as taken. Two calls
                // with no activation in between return the same object, so the caller must
                // activate it before asking again.
                if (!child.gameObject.activeInHierarchy)
                {
                    return child.gameObject;
                }
            }
        }

        // Unity's bool check rejects a missing or destroyed prefab. The new instance is parented
        // under the pool and takes the prefab's active state, so unlike reused children it may
        // come back already active.
        if (expandPools && prefab)
        {
            // Create new object for pool dynamically
            GameObject newObj = Instantiate(prefab, pool);

            return newObj;
        }
        else
        {
            return null;
        }
    }

    #region Structs
    public enum PoolType { Bullet, Box, Item, Level, Store, Enemy };
    /// <summary>
    /// Pairs the parent Transform that holds an object group with the prefab used to grow that
    /// group.
    /// </summary>
    [Serializable]
    public struct Pool
    {
        public Transform pool;
        public GameObject prefab;
    }
    [Serializable]
    public struct BulletPool
    {
        public string name;
        public Pool value;
    }

    [Serializable]
    public struct BoxPool
    {
        public string name;
        /// <summary>
        /// The name and type fields are never read by the shown code; only the array index picks
        /// the pool.
        /// </summary>
        public BoxType type;
        public Pool value;
    }
    [Serializable]
    public struct ItemPool
    {
        public string name;
        public ItemType type;
        public Pool value;
    }

    [Serializable]
    public struct LevelObjectPool
    {
        public string name;
        public LevelObjectType type;
        /// <summary>
        /// Holds several prefabs for one level-object type, each a possible variant for new
        /// instances, together with the single parent that all variants share.
        /// </summary>
        public GameObject[] prefabs;
        public Transform pool;
    }
    [Serializable]
    public struct StorePool
    {
        public string name;
        public UpgradeType type;
        public Pool value;
    }
    [Serializable]
    public struct EnemyPool
    {
        public string name;
        public EnemyType type;
        public Pool value;
    }
    #endregion
}
