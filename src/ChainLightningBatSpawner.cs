/*
 * Trigger on the bat that launches a chain lightning bolt from the pool when it touches anything
 * with an IAttackable. Update counts the cooldown down and keeps this capsule matching
 * batCollider, with a 0.1 wider radius. Launches are spaced at least 0.2 seconds apart. The bolt's
 * reach grows with the Energize level plus a base range from the game settings.
 */
using UnityEngine;

public class ChainLightningBatSpawner : GameAssets
{
    [SerializeField] private ChainLightning _chainLightningPrefab;
    [SerializeField] private CapsuleCollider batCollider;
    
    /// <summary>
    /// Falls below zero freely; any value of zero or less allows a launch.
    /// </summary>
    private float _currentCooldownRemaining;
    private CapsuleCollider capsuleCol;

    private float _cooldownBetweenChains = 0.2f;

    private float radius
    {
        get
        {
            return Col.radius;
        }
    }

    private float height
    {
        get
        {
            return Col.height;
        }
    }

    private Vector3 center
    {
        get
        {
            return Col.center;
        }
    }

    private CapsuleCollider Col
    {
        get
        {
            if (capsuleCol == null)
            {
                capsuleCol = GetComponent<CapsuleCollider>();
            }

            return capsuleCol;
        }
    }

    private void OnEnable()
    {
        _currentCooldownRemaining = 0;
    }

    private void Update()
    {
        // The cooldown ticks down every frame, so it lasts a fixed time.
        _currentCooldownRemaining -= deltaTime;

        // Without a bat collider the cooldown still ticks, but the shape is not synced.
        if(batCollider == null)
        {
            return;
        }

        // Copies only on a change; a bat radius of 0.5 gives a trigger radius of 0.6.
        if(radius != batCollider.radius + 0.1f || center != batCollider.center || height != batCollider.height)
        {
            Col.radius = batCollider.radius + 0.1f;
            Col.center = batCollider.center;
            Col.height = batCollider.height;
        }
    }

    private void OnTriggerEnter(Collider other) 
    {
        if(_currentCooldownRemaining > 0)
        {
            return;
        }

        // Searches the other object and its children.
        if (other.GetComponentInChildren(typeof(IAttackable)) == null)
        {
            return;
        }
        
        var chainLightning = _poolManager.GetPooledBulletByType(BulletType.ChainLightning);
        chainLightning.SetActive(true);
        
        if (chainLightning.TryGetComponent(out ChainLightning script))
        {
            // With Energize 2 and a base range of 3, 5 is added to the bolt's collider radius; the
            // x scale multiplies the search radius.
            script.SetupBatChainLightning(transform.position, (_upgradeManager.EnergizeLevel + _gameManager.gameSettings.energizeChainRangeBase), transform.localScale.x);
        }
        else
        { 
            Debug.LogError("Chain Lightning Component not accessed! Returning");
            // The cooldown is not restarted when the bolt has no ChainLightning component.
            return;
        }

        _currentCooldownRemaining = _cooldownBetweenChains;
    }
}
