/*
 * Fires rockets at a cooldown taken from RpgData.RateOfFire while attack input is held, or once
 * when forceOneShot is set. It pushes a RocketeerReloadBehaviour when the magazine is empty. Shots
 * are signalled through a bool animator parameter named by GetTrigger. On Dispose with rounds
 * left, the current bird is attached to the fire point.
 */
using UnityEngine;

class RocketeerAttackBehaviour : DelayedAttackBehaviour
{
    /// <summary>
    /// Fires one shot regardless of attack input and is cleared after that shot.
    /// </summary>
    private bool forceOneShot = false;
    private PersonsConfig personCfg;

    public RocketeerAttackBehaviour(UserInputManager inputManager, FxManager fxManager, AppConfig cfg, bool forceOneShot, PersonsConfig personCfg) : base(inputManager,fxManager,cfg)
    {
        this.forceOneShot = forceOneShot;
        this.personCfg = personCfg;
    }

    public override bool Update()
    {
        if (owner == null || owner.RpgData == null)
        {
            return false;
        }

        Animator animator = owner.Animator;
        if (animator == null)
        {
            return false;
        }

        if (inputManager == null)
        {
            return false;
        }

        owner.RpgData.IsHandLayerActive = true;

        bool executed = false;
        AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(Layer);
        // This branch is taken when input is released or the shoot state is already playing, and
        // no forced shot is pending. It lowers the bool, and once the cooldown has passed it marks
        // the attack as able to end.
        if ((!inputManager.CanAttack || stateInfo.IsName(GetState())) && !forceOneShot)
        {
            //Сбросим одиночныйтриггер
            animator.SetBool(GetTrigger(), false);
            // RateOfFire is in milliseconds, so 500 means a 0.5 s gap between shots.
            if (Time.time - lastShoot > owner.RpgData.RateOfFire / 1000)
            {
                executed = true; //следующий удар возможен          
            }
        }
        else if (owner.RpgData.CurrentCapacity > 0)
        {
            if (Time.time - lastShoot > owner.RpgData.RateOfFire / 1000)
            {
                    if (inputManager.CanAttack || forceOneShot)
                    {
                        VibrationManager.Instance.Play(VibrationPattern.s_atk_09);
                        CreateBullet(owner);
                        animType = AnimType.ShootSlow;
                        lastShoot = Time.time;                        

                        animator.SetBool(GetTrigger(), true);

                        // Clearing the flag means a forced shot fires only once.
                        forceOneShot = false;
                    }                    

            }
        }
        else
        {
            // With an empty magazine, a reload is pushed and the attack may end.
            RocketeerReloadBehaviour rb = new RocketeerReloadBehaviour(inputManager);
            owner.PushBehaviour(rb);
            executed = true; //следующий удар возможен

        }
        // Returns false only on a frame where the shoot state reports complete and executed was
        // set in this same frame.
        if (CheckCompleted(GetState()) && executed)
        {
            return false;
        }

        return true;
    }

    public override void Dispose()
    {
        if (owner.RpgData.CurrentCapacity > 0)
        {//если мы закончили раньше, чем отдали все, курица (ракета) будет привязана к разбрасывателю и улетит вместе с ним
            EntityLoader loaderFly = IAmmoManager.Instance.GetBird(owner.RpgData.CurrentBirdId);
            if (loaderFly != null)
            {
                Entity entFly = loaderFly.Entity;
                if (entFly != null)
                {
                    RocketBirdBehaviour birdBehav = entFly.FindBehaviour(BehaviourType.RocketBird) as RocketBirdBehaviour;
                    if (birdBehav != null)
                    {
                        Transform t = Utils3D.FindTransformByName(owner.Transform, "fx_bullet_point");
                        if (t != null)
                        {
                            birdBehav.AttachBird(t, "fx_bullet_point", false);
                        }
                    }
                }
            }
        }
        base.Dispose();
    }
}
