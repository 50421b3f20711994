/*
 * Makes a box float once it has been attacked: an attack sets a flag that OnEnable clears, and
 * while the flag is set, each Update adds an upward acceleration of 9.81.
 */
using UnityEngine;

public class BalloonBox : Box
{
    bool activated;
    protected override void OnEnable()
    {
        base.OnEnable();
        activated = false;
    }
    public override void OnAttackedHandler(float damageAmount)
    {
        base.OnAttackedHandler(damageAmount);
        activated = true;
    }

    protected override void Update()
    {
        base.Update();
        if (activated)
        {
            Rb.AddForce(Vector3.up * 9.81f, ForceMode.Acceleration);
        }
    }
}
