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
    /// Runs the base Update, so a broken bat box is repooled by the lifetime countdown.
    /// </summary>
    protected override void Update() 
    {
        base.Update();
        if(activated)
        {
            Rb.AddForce(Vector3.up * -9.81f, ForceMode.Acceleration);
        }
    }
}
