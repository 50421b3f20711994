/*
 * Self-healing box: while below max health, every _healInverval seconds it applies _healAmount as
 * negative damage, which also fades the red tint.
 */
using UnityEngine;

public class GreenBox : Box
{
    [SerializeField] private float _healAmount;
    [SerializeField] private float _healInverval;

    private float _timer;
    
    protected override void Update()
    {
        base.Update();
        
        if(boxHealth >= boxData.health)
        {
            return;
        }

        _timer += deltaTime;
        
        if (_timer >= _healInverval)
        {
            _timer = 0;
            
            UpdateBoxDamage(-_healAmount);
        }
    }
}
