/*
 * Fires a "LobbyStart" animator trigger at random intervals while the owner and its animator
 * exist, and clears any pending trigger on Dispose.
 */
using UnityEngine;

class LobbyBehaviour : IBehaviour
{
    float lastFunTime;
    /// <summary>
    /// lastFunTime starts at 0, so the first trigger fires once Time.time passes this initial 3
    /// seconds.
    /// </summary>
    float funTimespan = 3;

    public LobbyBehaviour()
    {
        
    }

    public override BehaviourType Type
    {
        get { return BehaviourType.Lobby; }
    }

    string GetState() { return string.Format("Base Layer.{0}", GetTrigger()); }
    string GetTrigger() { return "LobbyStart"; }

    void StartFun()
    {
        if (GetOwner() != null)
        {
            Animator animator = GetOwner().Animator;
            if (animator != null)
            {
                animator.SetTrigger(GetTrigger());
            }
        }
    }

    public override bool Update()
    {
        if (GetOwner() == null)
            return false;

        Animator animator = GetOwner().Animator;

        if (animator == null)
            return false;

        if (Time.time - lastFunTime > funTimespan)
        {
            StartFun();

            // The integer overload of Random.Range excludes its upper bound, so the next wait is 3
            // to 9 whole seconds.
            funTimespan = Random.Range(3, 10);
            lastFunTime = Time.time;
        }

        return true;
    }

    public override void Dispose()
    {
        Animator animator = GetOwner() != null ? GetOwner().Animator : null;

        if (animator != null)
        {
            // Removes a trigger that is still pending, so it cannot start the animation after this
            // behaviour is gone.
            animator.ResetTrigger(GetTrigger());
        }
        base.Dispose();
    }
}
