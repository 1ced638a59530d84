/*
 * Plays random idle fidgets. Outside the lobby, when both animator layers have sat in Idle and
 * health has not changed for more than ten seconds, it fires one of three idle triggers picked at
 * random. It then starts timing again. Any non-idle state or any health change restarts the
 * countdown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;

class StandBehaviour : IBehaviour
{
    /// <summary>
    /// Seconds of undisturbed idle needed before a fidget.
    /// </summary>
    private float funTimespan = 10f;

    private float lastFunTime = 0;

    /// <summary>
    /// Starts at 0, so the first Update with non-zero health also restarts the timer.
    /// </summary>
    private float lastHealth = 0f;

    private Dictionary<int, string> fun = null;

    public StandBehaviour()
    {
        fun = new Dictionary<int, string>
        {
            { 0, "Idle1" },
            { 1, "Idle2" },
            { 2, "Idle3" }
        };
    }

    public override BehaviourType Type { get { return BehaviourType.Stand; } }

    private string GetTrigger(int index)
    {
        // An out-of-range index falls back to the first trigger.
        if (index < 0 || index >= fun.Count)
            return fun[0];
        return fun[index];
    }

    public override void Create(Entity owner)
    {
        base.Create(owner);
        lastFunTime = Time.time;
    }

    public override bool Update()
    {
        Entity owner = GetOwner();
        if (owner == null || owner.RpgData == null)
            return false;
        Animator animator = owner.Animator;
        if (animator == null)
            return false;
        // In the lobby no fidget is ever played, but Update still returns true.
        if (!owner.RpgData.IsLobby)
        {
            AnimatorStateInfo state0 = animator.GetCurrentAnimatorStateInfo(0);
            AnimatorStateInfo state1 = animator.GetCurrentAnimatorStateInfo(1);
            // Either layer being outside Idle counts as activity.
            if (!state0.IsName("Base Layer.Idle") || !state1.IsName("Hand Layer.Idle"))
                lastFunTime = Time.time;
            if (lastHealth != owner.RpgData.Health)
            {
                lastFunTime = Time.time;
                lastHealth = owner.RpgData.Health;
            }

            if (Time.time - lastFunTime > funTimespan)
            {
                // The integer Range excludes its upper bound, so the index is 0, 1 or 2.
                StartFun(UnityEngine.Random.Range(0, fun.Count));
                lastFunTime = Time.time;
            }
        }
        return true;
    }

    private void StartFun(int index)
    {
        if (GetOwner() != null)
        {
            Animator animator = GetOwner().Animator;
            if (animator != null)
                animator.SetTrigger(GetTrigger(index));
        }
    }
}
