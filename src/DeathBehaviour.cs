/*
 * Plays a death animation chosen by AnimType, then either fades the body out or, after Resurrect,
 * brings it back. Create fires the trigger, clears some ammo and effects, makes the Rigidbody
 * kinematic and marks RpgData dead. Once the animation reaches its Loop state, Update notifies the
 * server once through PersonDataReceiver. In the last second of deathDuration it removes the
 * plasma effects and lowers the materials' _CutOff; until the loop state, flame deaths animate
 * _BurnCutOff instead. Resurrect moves the owner, tells the other peers by RPC and sets
 * isResurrected, so Update restores the materials and sets the Resurrect animator flag. Dispose
 * undoes the kinematic and animator changes.
 */
using System.Collections.Generic;
using uLink;
using UnityEngine;

internal class DeathBehaviour : IBehaviour
{
    public enum AnimType
    {
        DeathInFlame,
        OrdinaryDeath,
        BackAndDie,
        FrontAndDie,
        ElectroDeath,
        PoisonDeath
    }

    private AnimType animType;
    private ILogger logger;
    private bool isResurrected = false;
    private Renderer[] renderers;
    /// <summary>
    /// The fade value written to each material's _CutOff. HidePerson lowers it by Time.deltaTime
    /// per frame down to 0, and ShowPerson resets it to 1.
    /// </summary>
    private float alpha = 1;
    private float deathDuration = 0f;
    /// <summary>
    /// Counts seconds of Update calls. Fading starts when deathDuration - deathElapsed &lt;= 1; for
    /// example, deathDuration 5 starts the fade at 4 seconds elapsed, provided the loop state is
    /// playing.
    /// </summary>
    private float deathElapsed = 0f;
    
    /// <summary>
    /// _BurnCutOff starts at -1 and Burn raises it by Time.deltaTime per frame, capped at 1, so a
    /// full burn takes about two seconds.
    /// </summary>
    private float burnElapsed = -1f;
    /// <summary>
    /// Makes sure SendOnPersonDead is sent once. It stays false until a PersonDataReceiver is
    /// found.
    /// </summary>
    private bool notifyServer = false;

    /// <summary>
    /// These effects are removed when the fade begins. Create spawns the same two names for
    /// ElectroDeath.
    /// </summary>
    private List<string> fxList = new List<string>() { 
        "eff_plasma_chargedamage",
        "eff_plasma_chargedamage_body" 
    };

    public DeathBehaviour(AnimType type, ILogger logger, float deathDuration)
    {
        this.animType = type;
        this.logger = logger;
        this.deathDuration = deathDuration;
    }

    string GetState()
    {
        // For example, OrdinaryDeath gives "Base Layer.Death1", and GetStateLoop gives "Base
        // Layer.Death1Loop".
        return string.Format("Base Layer.{0}", GetTrigger());
    }

    string GetStateLoop()
    {
        return string.Format("Base Layer.{0}Loop", GetTrigger());
    }

    public void Resurrect(Vector3 position, Quaternion rotation)
    {
        Entity action = GetOwner();
        if (action != null && action.RpgData != null)
        {
            if (logger != null)
                logger.Send("Resurrect: id = " + action.RpgData.Id + ", position = " + position);
            // Only Y is replaced, by the height Utils3D.GetHeight reports for this X/Z point. The
            // camera found next is moved to the same point.
            position = new Vector3(position.x, Utils3D.GetHeight(position, 1f), position.z);
            GameObject camera = Utils3D.FindCamera();
            if (camera != null)
                camera.transform.position = position;
            action.Rotation = rotation;
            action.Position = position;
            action.RpgData.IsDead = false;
            uLink.NetworkView view = action.View;
            if (view != null)
            {
                // RPCMode.Others sends to every other connection but not to this one.
                view.RPC("ConfirmResurrection", uLink.RPCMode.Others, action.Position);
            }
            isResurrected = true;
        }
    }

    string GetTrigger()
    {
        switch(animType)
        {
            case AnimType.DeathInFlame:
                return "Death0";
            case AnimType.OrdinaryDeath:
                return "Death1";
            case AnimType.BackAndDie:
                return "FallBackDie";
            case AnimType.FrontAndDie:
                return "FallFrontDie";
            case AnimType.ElectroDeath:
                return "ElectroshockDeath";
            case AnimType.PoisonDeath:
                return "GasDeath";

        }
        // An unmatched type gives an empty trigger, and the state names then become "Base Layer."
        // and "Base Layer.Loop".
        return string.Empty;
    }

    public override BehaviourType Type { get { return BehaviourType.Death; } }

    public override void Create(Entity owner)
    {
        base.Create(owner);
        if (logger != null)
            logger.Send("Person id = " + owner.RpgData.Id + " is dead");
        Animator animator = owner.Animator;
        // Create dereferences owner, its Animator and its Rigidbody without checks, so all of them
        // must exist.
        animator.SetTrigger(GetTrigger());

        IAmmoManager.Instance.DestroyBirds(false);
        IFxManager.Instance.Destroy("eff_firetarget");
        IFxManager.Instance.Destroy("eff_plasma_target");

        renderers = owner.GetComponentsInChildren<Renderer>();

        var rb = owner.GetComponent<Rigidbody>();
        rb.isKinematic = true;

        // The current facing is stored in RpgData alongside the dead flag.
        owner.RpgData.Direction = owner.Direction;
        owner.RpgData.IsDead = true;
        if (animType == AnimType.ElectroDeath)
            CreateDeathEffect(new List<string>() { "eff_plasma_chargedamage", "eff_plasma_chargedamage_body" });
        VibrationManager.Instance.Stop(true);
    }

    void ShowPerson()
    {
        alpha = 1;
        PersonDataReceiver rec = GetOwner().GetComponent<PersonDataReceiver>();
        if (rec != null && renderers != null)
        {
            for (int i = 0; i < rec.Materials.Length; i++)
            {
                Material mat = rec.Materials[i];
                if (mat == null)
                    continue;
                if (mat.HasProperty("_CutOff"))
                    mat.SetFloat("_CutOff", alpha);
                if (mat.HasProperty("_BurnCutOff"))
                    mat.SetFloat("_BurnCutOff", -1);
            }
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer r = renderers[i];
                if (r == null)
                    continue;
                r.castShadows = true;
            }
        }
    }

    void HidePerson()
    {
        if (renderers != null)
        {
            alpha -= Time.deltaTime;
            alpha = Mathf.Max(0, alpha);
            PersonDataReceiver rec = GetOwner().GetComponent<PersonDataReceiver>();
            if (rec != null)
            {
                for (int i = 0; i < rec.Materials.Length; i++)
                {
                    Material mat = rec.Materials[i];
                    if (mat == null)
                        continue;
                    if (mat.HasProperty("_CutOff"))
                        mat.SetFloat("_CutOff", alpha);
                }
                for (int i = 0; i < renderers.Length; i++)
                {
                    Renderer r = renderers[i];
                    if (r == null)
                        continue;
                    // Shadows go off once alpha drops below 0.5, which is about half a second into
                    // the fade.
                    if (alpha < 0.5f)
                        r.castShadows = false;
                }
            }
        }
    }

    public override bool Update()
    {
        Animator animator = owner.Animator;
        // Without an animator, the result depends only on whether the owner has been resurrected.
        if (animator == null)
            return !isResurrected;
        AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(Layer);
        
        if (isResurrected)
        {
            if (state.IsName(GetStateLoop()) && isPlayed)
            {             
                ShowPerson();
                animator.SetBool("Resurrect", true);
            }
        }
        else
        {
            if (state.IsName(GetStateLoop()) && isPlayed)
            {
                if (!notifyServer)
                {
                    PersonDataReceiver rec = owner.GetComponent<PersonDataReceiver>();
                    if (rec != null)
                    {
                        rec.SendOnPersonDead();
                        notifyServer = true;
                    }
                }
                if (deathDuration - deathElapsed <= 1f)
                {
                    DestroyDeathEffect(fxList);
                    HidePerson();
                }
            }
            else
            {
                Burn();
            }
        }
        
        deathElapsed += Time.deltaTime;
        // Update returns false only once CheckCompleted reports the loop state.
        if (CheckCompleted(GetStateLoop()))
            return false;
        return true;
    }

    void Burn()
    {
        if (animType == AnimType.DeathInFlame)
        {
            PersonDataReceiver rec = GetOwner().GetComponent<PersonDataReceiver>();
            if (rec != null)
            {
                for (int i = 0; i < rec.Materials.Length; i++)
                {
                    Material mat = rec.Materials[i];
                    if (mat == null)
                        continue;
                    if (mat.HasProperty("_BurnCutOff"))
                        mat.SetFloat("_BurnCutOff", burnElapsed);
                }
                burnElapsed += Time.deltaTime;
                burnElapsed = Mathf.Min(burnElapsed, 1);
            }
        }
    }

    void CreateDeathEffect(List<string> effList)
    {
        for (int e = 0; e < effList.Count; e++)
        {
            // Names missing from the config are skipped. Each configured bone gets its own
            // instance, lasting deathDuration seconds and tagged with the owner's ViewID.
            FxDesc fx = IFxManager.Instance.Config.Get(effList[e]);
            if (fx != null)
            {
                for (int i = 0; i < fx.bones.Count; i++)
                {
                    Transform bone = Utils3D.FindTransformByName(GetOwner().Transform, fx.bones[i]);
                    IFxManager.Instance.Create(new FxDescInstance()
                    {
                        Owner = bone,
                        Name = fx.Name,
                        Time = deathDuration,
                        CastorID = owner.RpgData.ViewID,
                        FxId = fx.Id
                    });
                }
            }
        }
    }

    void DestroyDeathEffect(List<string> effList)
    {
        for (int e = 0; e < effList.Count; e++)
        {
            IFxManager.Instance.Destroy(effList[e]);
        }
    }

    public override void Dispose()
    {
        if (owner != null)
        {
            Animator animator = owner.Animator;
            if (animator != null)
            {
                var rb = owner.GetComponent<Rigidbody>();
                // Restores the physics turned off in Create and clears the animator flags that
                // this behaviour set.
                rb.isKinematic = false;
                animator.ResetTrigger(GetTrigger());
                animator.SetBool("Resurrect", false);
                animator.SetBool("Run", false);
            }
        }
        base.Dispose();
    }

    public override bool CanPlay(BehaviourType state)
    {
        // While dying, Attack, Reload and ExtraAttack are refused, and every other type is
        // allowed.
        switch(state)
        {
            case BehaviourType.Attack:
            case BehaviourType.Reload:
            case BehaviourType.ExtraAttack:
                return false;
        }
        return true;
    }
}
