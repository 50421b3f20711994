/*
 * Lowers a store item through its Animator's Lower flag while deactivating its hover bubble; Reset
 * undoes both. The Animator is fetched on first use.
 */
using UnityEngine;

public class StoreItemAnimation : MonoBehaviour
{
    private Animator animator;
    public ItemHover bubble;

    private Animator _Animator 
    {
        get
        {
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }
            return animator;
        }
        set
        {
            animator = value;
        }
    }

    public void LowerObject()
    {
        bubble.Deactivate = true;
        _Animator.SetBool("Lower", true);
    }

    public void Reset()
    {
        bubble.Deactivate = false;
        // Rebind returns the Animator to its default state, which clears the Lower flag set by
        // LowerObject.
        _Animator.Rebind();
    }
}
