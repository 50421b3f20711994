/*
 * Box that grows by scaleAmountPerHit on each counted hit; at 1.1, three hits make it about 1.33
 * times larger.
 */
using UnityEngine;

public class GrowingBox : Box
{
    [SerializeField] private float scaleAmountPerHit = 1.1f;

    public override void UpdateBoxDamage(float amount)
    {
        if (!_gameManager.IsTimerActive)
        {
            return;
        }
        
        base.UpdateBoxDamage(amount);
        
        IncreaseSize();
    }

    private void IncreaseSize()
    {
        transform.localScale *= scaleAmountPerHit;
    }
}
