/*
 * A pooled effect that returns itself after a fixed time. The age resets on enable and grows each
 * frame; when it reaches _maxLifeTime, OnReturnedToPool is raised and the object is reparented
 * under its _bulletType. Calling OnReturnToPoolHandler directly reparents the object without
 * raising the event.
 */
using UnityEngine;

public class TemporaryBullet : MonoBehaviour, IPoolable
{
    [SerializeField] private BulletType _bulletType;
    [SerializeField] private float _maxLifeTime;
    private float _currentLifeTime;

    public event System.Action OnReturnedToPool;

    void OnEnable()
    {
        _currentLifeTime = 0;
    }

    public void OnReturnToPoolHandler() {
        PoolManager.Instance.ReparentBulletIntoPool(gameObject, _bulletType, false);
    }

    void Update()
    {
        _currentLifeTime += Time.deltaTime;
        if(_currentLifeTime < _maxLifeTime) {
            return;
        }
        OnReturnedToPool?.Invoke();
        OnReturnToPoolHandler();
    }
}
