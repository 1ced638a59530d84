/*
 * An effect behaviour that drives its animator from the attacking entity's state. For Rocketeers
 * it sets an upgrade float from the weapon upgrade, and for other person types it uses the base
 * animation. It then sets the start flag according to whether the stand-by effect should show.
 */
using UnityEngine;

class StandByBehaviour : BaseFxBehaviour
{
    /// <summary>
    /// Taken from the description in Create; PlayAnimation does nothing while it or its RPG data is
    /// null.
    /// </summary>
    private Entity attacker;
    
    public StandByBehaviour(IResourceManager resourceManager, IPathBuilder pathBuilder, FxConfig config, AppConfig appConfig, FxPool fxPool)
        : base(resourceManager, pathBuilder, config, appConfig, fxPool) { }

    public override void Create(GameObject prefab, FxDescInstance fxDesc, FxDesc cfg) 
    {
        base.Create(prefab, fxDesc, cfg);
        attacker = fxDesc.Attacker;
    }

    protected override void PlayAnimation()
    {
        if (attacker == null || attacker.RpgData == null) return;
        
        if (attacker.RpgData.PersonType != Assets.Scripts.CommonServerData.Entries.PersonType.Rocketeer)
        {
            base.PlayAnimation();
        }        
        else
        {
            int value = attacker.RpgData.WeaponUpgrade;
            // Upgrades round up to steps: 1 to 3 become 3, giving 0.5, and 4 to 6 become 6, giving
            // 1.0. Any other value is used as is, so 0 gives 0 and 9 is capped at 1.
            switch (value)
            {
                case 1:
                case 2:
                case 3:
                    {
                        value = 3;                        
                        break;
                    }
                case 4:
                case 5:
                case 6:
                    {
                        value = 6;                        
                        break;
                    }
            }
            if (animator != null)
            {
                animator.SetFloat("upgrade", Mathf.Min(1.0f, value / 6.0f));
            }
        }

        if (animator != null && attacker != null)
        {
            if (CanShowFx())
            {
                animator.SetBool("start", true);
            }
            else
            {
                animator.SetBool("start", false);
            }
        }
    }
    
    /// <summary>
    /// Flamethrower and Plasmagun follow the ShowStandByFx flag. Other types show the effect only
    /// while not reloading, with ammo left and not dead.
    /// </summary>
    private bool CanShowFx()
    {
        if (attacker.RpgData.PersonType == Assets.Scripts.CommonServerData.Entries.PersonType.Flamethrower || 
            attacker.RpgData.PersonType == Assets.Scripts.CommonServerData.Entries.PersonType.Plasmagun)
        {                                                
            return attacker.RpgData.ShowStandByFx;
        }
        
        if (!attacker.IsPlaying(BehaviourType.Reload))
        {
            return attacker.RpgData.CurrentCapacity > 0 && !attacker.RpgData.IsDead;
        }

        return false;
    }
}
