/*
 * Reloads the rocketeer one round per cycle and chains further cycles through
 * inputManager.DelayedReload until the magazine is full or attack is requested. An attack request
 * with rounds loaded stops the reload early and hands over through DelayedAttack. Bird entities
 * are cleared through IAmmoManager at the start and when stopping.
 */
using UnityEngine;

class RocketeerReloadBehaviour : ReloadBehaviour
{
    UserInputManager inputManager;
    bool forceStop;

    public RocketeerReloadBehaviour(UserInputManager inputManager) : base(AnimType.Simple)
    {
        this.inputManager = inputManager;
    }

    public override void Create(Entity owner)
    {
        // Assigns the owner directly instead of calling base.Create, then repeats
        // ReloadBehaviour's trigger, report and stand-by steps and also clears the birds.
        this.owner = owner;
        Animator animator = owner.Animator;
        animator.SetTrigger(GetTrigger());

        IAmmoManager.Instance.DestroyBirds(false);

        PersonDataReceiver receiver = owner.GetComponent<PersonDataReceiver>();
        if (receiver != null)
        {
            receiver.RequestMagazineCapacityOnReloadAmmo(owner.RpgData.CurrentCapacity);
        }
        owner.RpgData.ShowStandByFx = false;
    }

    public override bool Update()
    {
        Animator animator = owner.Animator;
        if (animator == null)
        {
            return false;
        }

        // forceStop latches: after the first stop, StopReload is set again every frame while
        // DestroyBirds runs only once.
        if ((owner.RpgData.CurrentCapacity > 0 && inputManager.CanAttack) || forceStop)
        {
            if (!forceStop)
            {
                IAmmoManager.Instance.DestroyBirds(false);
            }
            animator.SetBool("StopReload", true);
            forceStop = true;
        }

        owner.RpgData.IsHandLayerActive = true;
        animator.SetFloat("ReloadSpeed", owner.RpgData.ReloadSpeed);

        if (CheckCompleted(GetState()))
        {
            return false;
        }

        return true;
    }

    public override void Dispose()
    {
        Animator animator = owner.Animator;
        owner.RpgData.IsHandLayerActive = false;
        animator.ResetTrigger(GetTrigger());
        animator.SetBool("StopReload", false);

        // Any nonzero TotalAmmo passes this check, including a negative one.
        if (owner.RpgData.TotalAmmo != 0)
        {
            if (!forceStop)
            {
                int loaded = 0;
                if (owner.RpgData.CurrentCapacity < owner.RpgData.MagazineCapacity)
                {
                    // Loads at most one round per cycle. For example, capacity 3 with 1 loaded and
                    // 5 in reserve gives 2 loaded and 4 left, and because 2 is still below 3 and
                    // attack is not held, another reload is scheduled.
                    loaded = 1;
                }
                owner.RpgData.CurrentCapacity += loaded;
                owner.RpgData.TotalAmmo -= loaded;

                if (owner.RpgData.CurrentCapacity < owner.RpgData.MagazineCapacity && !inputManager.CanAttack)
                {
                    inputManager.DelayedReload();
                }
            }
            else
            {
                // After a forced stop, the pending attack is handed back to the input manager.
                inputManager.DelayedAttack();
            }
        }

        PersonDataReceiver receiver = owner.GetComponent<PersonDataReceiver>();
        if (receiver != null)
        {
            receiver.SendReloadWeapon(owner.RpgData.CurrentCapacity);
        }
    }
}
