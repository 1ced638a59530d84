/*
 * Caches the object's Animator on first use and sets a named bool parameter on it, doing nothing
 * when no Animator is attached.
 */
using UnityEngine;

class IControllerBehaviour : MonoBehaviour
{
    private Animator animator;
    private string condition;

    /// <summary>
    /// GetComponent runs again on every access until an Animator is found, so a component added
    /// later is still picked up.
    /// </summary>
    private Animator Animator
    {
        get
        {
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }
            return animator;
        }
    }

    public void SetState(string condition, bool value)
    {
        this.condition = condition;
        
        Animator a = Animator;
        if(a != null)
        {
            a.SetBool(condition, value);
        }
    }
}
