using UnityEngine;

public class SplittingBox : Box
{
    [SerializeField] private int percentChanceToSplit = 0;

    /// <summary>
    /// While still alive after a hit, may pull another splitting box from the pool at the same
    /// spot.
    /// </summary>
    public override void UpdateBoxDamage(float amount)
    {
        if (!_gameManager.IsTimerActive)
        {
            return;
        }
        
        base.UpdateBoxDamage(amount);

        if (boxHealth > 0)
        {
            // Range(0, 100) gives 0 to 99, so the split happens when the roll is below
            // percentChanceToSplit, percent% of hits.
            if(Random.Range(0, 100) >= percentChanceToSplit)
            {
                return;
            }
        
            GameObject newBox = _poolManager.GetPooledBoxByType(BoxType.Splitting);
            newBox.transform.position = transform.position;
            newBox.transform.parent = transform.parent;
            newBox.SetActive(true);
        }
    }
}
