/*
 * Shows a bird model on the UI layer and, every six seconds, sets a random integer "StateId" on
 * its animator. It resets the value to 0 once "idle_01" is in transition. The animator is cached
 * in Create, so Update relies on Create having run.
 */
using UnityEngine;

class LobbyBirdBehaviour : IBehaviour
{
    int StateId = 0;
    float startFunTime = 0;
    float funAnimTime = 6;
    protected Animator animator = null;
    string currentStateName = string.Empty;

    public LobbyBirdBehaviour() 
    {
        
    }

    public override BehaviourType Type
    {
        get { return BehaviourType.LobbyBird; }
    }

    public override void Create(Entity owner)
    {
        base.Create(owner);

        // The layer is applied recursively, so every child object renders on the UI layer.
        int layer = LayerMask.NameToLayer("UI");

        Utils3D.SetLayerRecursively(owner.gameObject, layer);      

        owner.transform.localScale = Vector3.one;
        owner.transform.localPosition = Vector3.zero;

        animator = owner.Animator;
    }

    public override bool Update()
    {
        // startFunTime starts at 0, so the first pick happens on the first Update.
        if (Time.time > startFunTime)
        {
            startFunTime = Time.time + funAnimTime;
            // Gives 1 to 11 because the upper bound is excluded; the value 12 is set only by
            // MinigameBirdBehaviour.PointReaction.
            StateId = UnityEngine.Random.Range(1, 12);

            animator.SetInteger("StateId", StateId);
        }
        if (animator.GetCurrentAnimatorStateInfo(Layer).IsName("idle_01") &&
            animator.IsInTransition(Layer))
        {
            animator.SetInteger("StateId", 0);
        }
        return true;
    }
}
