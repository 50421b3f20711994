/*
 * Passes trigger entries on this object to the linked blade's OnTriggerEnter handler.
 */
using UnityEngine;

public class SpinningTrigger : MonoBehaviour
{
    public SpinningBlade blade;

    void OnTriggerEnter(Collider other)
    {
        blade.OnTriggerEnter(other);
    }
}
