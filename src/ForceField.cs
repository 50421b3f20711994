/*
 * Plays a hit sound and triggers the hit animation on every collision.
 */
using UnityEngine;

public class ForceField : GameAssets
{
    [SerializeField] private Animator _anim;

    private void OnCollisionEnter(Collision collision) 
    {
        _audioManager.PlaySoundFX(SFXType.BoxField);
        _anim.SetTrigger("ForceFieldHit");
    }
}
