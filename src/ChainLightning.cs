/*
 * Pooled bolt that jumps between attackable colliders and then returns itself to the bullet pool.
 * The two setup methods set damage and bounce count from an upgrade level, widen the sphere
 * collider and restart DoChain. Each bounce searches a sphere, hits one attackable, moves onto it
 * and waits 0.1 seconds. A search that finds nothing ends the chain early.
 */
using UnityEngine;

public class ChainLightning : GameAssets
{
    private int _bounces;

    [SerializeField] private float _radius;
    [SerializeField] private int _damage = 1;
    public float _scale = 1;
    private SphereCollider _sphereCollider;
    
    /// <summary>
    /// Fixed buffer: overlaps past 20 are not returned by OverlapSphereNonAlloc.
    /// </summary>
    private Collider[] allocatedResults = new Collider[20];
    private System.Collections.IEnumerator chainRoutine;

    private WaitForSeconds wfs = new WaitForSeconds(0.1f);

    private SphereCollider Col
    {
        get
        {
            if (_sphereCollider == null)
            {
                _sphereCollider = GetComponent<SphereCollider>();
            }

            return _sphereCollider;
        }
    }
    
    public void SetupChainLightning(Vector3 startPos, float sphereRadius, float scale)
    {
        // Damage equals the level, and bounces are level plus 2, so level 3 gives 3 damage over up
        // to 5 hops.
        _damage = _upgradeManager.SuperChargeLevel;

        transform.position = startPos;

        _bounces = _upgradeManager.SuperChargeLevel + 2; 

        _scale = scale;

        // With _radius 2 and sphereRadius 4 the collider radius becomes 6.
        Col.radius = _radius + sphereRadius;
        
        // Stopping the old coroutine keeps a reused pooled bolt from running two chains at once.
        if (chainRoutine != null)
        {
            StopCoroutine(chainRoutine);
        }

        chainRoutine = DoChain();
        StartCoroutine(chainRoutine);
    }

    public void SetupBatChainLightning(Vector3 startPos, float sphereRadius, float scale)
    {
        _damage = _upgradeManager.EnergizeLevel;

        transform.position = startPos;

        _bounces = _upgradeManager.EnergizeLevel + 2;

        _scale = scale;

        Col.radius = _radius + sphereRadius;

        if (chainRoutine != null)
        {
            StopCoroutine(chainRoutine);
        }

        chainRoutine = DoChain();
        StartCoroutine(chainRoutine);
    }

    private System.Collections.IEnumerator DoChain()
    {
        // The first search happens one frame after setup.
        yield return null;

        // The hop search reaches as far as the collider, which the spawner's range widens.
        float sphereRadius = (Col.radius) * _scale;

        // With radius 6 and scale 1.5, each search covers radius 9.
        for (var i = 0; i < _bounces; i++)
        {
            var colCount = Physics.OverlapSphereNonAlloc(transform.position, sphereRadius, allocatedResults);
            if (colCount > 0) 
            { 
                // Makes up to colCount random picks, repeats included; if none is attackable, this
                // hop deals no damage and the next search starts from the same spot.
                for (var j = 0; j < colCount; j++) 
                {
                    var tempObj = allocatedResults[Random.Range(0, colCount)];
                    if(tempObj.gameObject.TryGetComponent<IAttackable>(out IAttackable attackable))
                    {
                        _audioManager.PlaySoundFX(SFXType.ChainLightning);
                        attackable.OnAttackedHandler(_damage);
                        // The next hop is centered on the struck object, which can be picked
                        // again.
                        transform.position = tempObj.transform.position;
                        break;
                    }
                }
            }
            else
            {
                Debug.Log("No objects hit within range.");
                break;
            }

            yield return wfs;
        }

        // One last wait before the bolt goes back to the pool.
        yield return wfs;
        _poolManager.ReparentBulletIntoPool(gameObject, BulletType.ChainLightning);
    }
}
