/*
 * Fires shots while input allows attacking, spaced by RpgData.RateOfFire milliseconds, and hands
 * off to a ReloadBehaviour when the clip runs dry. Update checks the owner and input, then runs
 * UpdateAttack, passing whether a Reload behaviour is playing. It returns false once input stops
 * and the fire interval has passed. UpdateAttack creates bullets through CreateBullet and sets the
 * shoot animator bool and vibration. CreateBullet sets needReload when capacity reaches zero but
 * ammo remains, and the reload is pushed only when the animator is in the shoot state. Snipers get
 * a second vibration half a second after the first.
 */
using UnityEngine;

using Assets.Scripts.CommonServerData.Entries;

class DelayedAttackBehaviour : AttackBehaviour
{
    protected bool needReload;
    public DelayedAttackBehaviour(UserInputManager inputManager,  FxManager fxManager, AppConfig cfg) :
        base(inputManager, AnimType.Shoot, fxManager, cfg)
    {
        
    }

    public override void Create(Entity owner)
    {
        // Only the owner is stored; base.Create is not called.
        this.owner = owner;
    }

    protected override string GetTrigger()
    {
        switch (animType)
        {
            case AnimType.Shoot:
                return "Shoot";
            case AnimType.ShootAngry:
                return "ShootAngry";
            case AnimType.ShootSlow:
                return "ShootSlow";
        }
        return string.Empty;
    }

    /// <summary>
    /// Time of the sniper's first vibration. UpdateAttack plays the second pattern 0.5 seconds
    /// later, and vibrateSniper makes sure it plays once.
    /// </summary>
    float vibrateTime = 0f;
    bool vibrateSniper = false;
    protected override void Vibrate()
    {
        // vibrate allows one vibration per burst, and UpdateAttack clears it when input stops.
        if (!vibrate)
        {
            switch(owner.RpgData.PersonType)
            {
                case PersonType.Sniper:
                VibrationManager.Instance.Play(42);
                vibrateTime = Time.time;
                vibrateSniper = false;
                break;
            }
            vibrate = true;
        }
    }

    public override bool Update()
    {
        if (owner == null || owner.RpgData == null || isInterruped)
        {
            return false;
        }
        if (inputManager == null)
            return false;
        bool reload = owner.IsPlaying(BehaviourType.Reload);
        if (!UpdateAttack(reload))
            isPlayed = false;

        float delta = Time.time - lastShoot;
        // RateOfFire is in milliseconds. For example, with 250 this returns false only after input
        // is released, more than 0.25 seconds have passed since the last shot, and no reload is
        // playing.
        if (!inputManager.CanAttack && delta > owner.RpgData.RateOfFire / 1000f && !reload)
            return false;
        return true;
    }

    bool UpdateAttack(bool reload)
    {
        Entity ent = GetOwner();
        if (ent == null || ent.RpgData == null)
            return false;
        Animator animator = ent.Animator;
        if (animator == null)
            return false;
        if (inputManager == null)
            return false;
        if (isInterruped)
            return false;
        ent.RpgData.IsHandLayerActive = true;
        bool hasBullets = ent.RpgData.CurrentCapacity > 0;
        bool attackStopped = false;
        // When input is off or isPlayed is set, the shoot bool is cleared, unless a reload is
        // pending. In that case the rest runs on, so the reload can still be pushed.
        if (!inputManager.CanAttack || isPlayed)
        {
            if (!needReload)
            {
                animator.SetBool(GetTrigger(), false);
                vibrate = false;
                attackStopped = true;
            }
        }

        if (!attackStopped)
        {
            // All five conditions must hold. For example, RateOfFire 500 with lastShoot at 3.0
            // lets the next bullet fire after 3.5.
            if (Time.time - lastShoot > ent.RpgData.RateOfFire / 1000f &&
                !reload &&
                !needReload &&
                inputManager.CanAttack &&
                hasBullets)
            {
                CreateBullet(ent);
                // Resetting to Shoot makes GetTrigger and GetState use the "Shoot" name.
                animType = AnimType.Shoot;
                lastShoot = Time.time;
                Vibrate();
                animator.SetBool(GetTrigger(), true);
            }

            if (needReload)
            {
                AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(Layer);
                // The reload is pushed only once the animator is in the shoot state, and
                // needReload keeps the check running on later frames until then.
                if (info.IsName(GetState()))
                {
                    ent.PushBehaviour(new ReloadBehaviour(ReloadBehaviour.AnimType.Simple));
                    needReload = false;
                }
            }
        }
        // Returns false once the shoot state completes, but only when no reload is pending or
        // playing.
        if (CheckCompleted(GetState()) && !needReload && !reload)
            return false;

        if (owner.RpgData.PersonType == PersonType.Sniper)
        {
            if (!vibrateSniper && Time.time - vibrateTime > 0.5f)
            {
                VibrationManager.Instance.Play(0);
                vibrateSniper = true;
            }
        }

        return true;
    }

    protected virtual EntityLoader CreateBullet(Entity ent)
    {
        CreateFx(ent);
        EntityLoader ammo = IAmmoManager.Instance.CreateAmmo(ent, ammoId, false, ent.RpgData.PersonType);
        // An empty clip with reserve ammo schedules a reload. With no reserve, hasBullets stays
        // false and no further shots fire.
        if (ent.RpgData.CurrentCapacity <= 0 && ent.RpgData.HasAmmo)
            needReload = true;
        return ammo;
    }
}
