/*
 * Starts the linked bomb's activation animation when any collider enters this object's trigger.
 */
using UnityEngine;

public class BombCollisionActivation : MonoBehaviour
{
    [SerializeField] private Bomb bomb;
    private void OnTriggerEnter(Collider collision)
    {
        if (collision.gameObject)
        {
            bomb.anim.SetTrigger("ActivateBomb");
        }
    }
}
