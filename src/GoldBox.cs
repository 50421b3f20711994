/*
 * Box that, on each hit counted while the timer runs, spins to a random rotation, plays its hit
 * animation, spawns any assigned item and queues cash for the next hit.
 */
using UnityEngine;

public class GoldBox : Box
{
    [SerializeField] private Animator _anim;

    public override void UpdateBoxDamage(float amount)
    {
        if (!_gameManager.IsTimerActive)
        {
            return;
        }
        
        base.UpdateBoxDamage(amount);
        
        transform.eulerAngles = new Vector3(Random.Range(0, 360), Random.Range(0, 360), Random.Range(0, 360));
        
        _anim.SetTrigger("HitTrigger");
        
        // The item is spawned before cash is assigned, so the first hit drops only an item that
        // was assigned elsewhere.
        GenerateItem();
        AssignNewItem(ItemType.Cash);
    }
}
