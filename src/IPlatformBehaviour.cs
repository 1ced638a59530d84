/*
 * Drives a platform's Animator in one of two modes chosen by SetState. A time of 0 sets the
 * state's bool and clears it once the base layer enters that state. A time in (0, 1] plays the
 * state manually from that normalised time, advancing it each frame in Update.
 */
using UnityEngine;

class IPlatformBehaviour : MonoBehaviour
{
    private float time;
    private Animator animator;
    private string state;
    private int hash;
    private bool isActivated;
    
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

    public void SetState(string state, float time)
    {
        this.time = time;
        this.state = state;
        // Full-path hash of "Base Layer.<state>", compared in Update with the hash of the
        // currently playing state.
        this.hash = Animator.StringToHash(string.Format("Base Layer.{0}", state));
        
        // triggered
        if(time == 0)
        {
            Animator a = Animator;
            if(a != null)
            {
                a.SetBool(state, true);
                isActivated = true;
            }
        }
    }

    void Update()
    {
        Animator a = Animator;
        if(a == null)
            return;
        
        // Scrubs the state forward by frame time, capped at 1: from 0.5 with a 0.02 s frame it
        // plays at 0.52. At 1 it keeps replaying the last frame. Times outside 0..1 do nothing.
        if(time > 0.0f && time <= 1.0f)
        {
            time += Time.deltaTime;
            time = Mathf.Min(1.0f, time);
            
            a.Play(hash, 0, time);
        }
        // time == 0 => triggered
        else if(isActivated)
        {
            // Once the triggered state is reached the bool is cleared, so the transition fires
            // once per SetState.
            if(a.GetCurrentAnimatorStateInfo(0).nameHash == hash)
            {
                a.SetBool(state, false);
                isActivated = false;
            }
        }
    }
}
