using UnityEngine;

/// <summary>
/// Floats in place with gravity off until the first hit, then falls under a manually applied
/// downward acceleration.
/// </summary>
public class BatBox : Box
{
    private bool activated;

    /// <summary>
    /// Gravity is switched off after the base reset, which turns it back on.
    /// </summary>
    protected override void OnEnable() 
    {
        base.OnEnable();
        activated = false;
        Rb.useGravity = false;
    }
    
    public override void OnAttackedHandler(float damageAmount) 
    {
        base.OnAttackedHandler(damageAmount);
        activated = true;
    }

    /// <summary>
    /// Replaces the base Update, so the broken-box lifetime countdown never runs and a broken bat
    /// box is never repooled by the timer.
    /// </summary>
    protected override void Update() 
    {
        if(activated)
        {
            Rb.AddForce(Vector3.up * -9.81f, ForceMode.Acceleration);
        }
    }
}
