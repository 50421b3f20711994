/*
 * Trigger that launches a pooled chain lightning bolt when it touches an attackable, at most once
 * every 0.2 seconds.
 */
using UnityEngine;

public class ChainLightningSpawner : GameAssets
{
    [SerializeField] private ChainLightning _chainLightningPrefab;
    
    private float _cooldownBetweenChains = 0.2f;
    private float _currentCooldownRemaining;

    private void OnEnable()
    {
        _currentCooldownRemaining = 0;
    }

    private void Update()
    {
        // Counts down every frame, so it lasts a fixed time.
        _currentCooldownRemaining -= deltaTime;
    }

    private void OnTriggerEnter(Collider other) 
    {
        if(_currentCooldownRemaining > 0)
        {
            return;
        }

        if (other.GetComponentInChildren(typeof(IAttackable)) == null)
        {
            return;
        }
        
        GameObject bullet = _poolManager.GetPooledBulletByType(BulletType.ChainLightning);
        bullet.SetActive(true);
        
        if (bullet.TryGetComponent(out ChainLightning script))
        {
            // The SuperCharge level is passed as the extra collider radius.
            script.SetupChainLightning(transform.position, (_upgradeManager.SuperChargeLevel), transform.localScale.x);
        }
        else
        {
            Debug.LogError("Chain Lightning Component not accessed! Returning");
            return;
        }

        _currentCooldownRemaining = _cooldownBetweenChains;
    }
}
