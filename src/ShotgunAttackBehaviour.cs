/*
 * Uses DelayedAttackBehaviour's attack, except that each created bullet is parented to the
 * weapon's FirePoint with zero local position and rotation, so it moves with the weapon. When
 * there is no bullet or no weapon, the base result is returned unchanged.
 */
using UnityEngine;

class ShotgunAttackBehaviour : DelayedAttackBehaviour
{
    public ShotgunAttackBehaviour(UserInputManager inputManager, FxManager fxManager, AppConfig cfg) : base(inputManager, fxManager, cfg)
    {
    }

    protected override EntityLoader CreateBullet(Entity ent)
    {
        EntityLoader bullet = base.CreateBullet(ent);
        if (bullet != null)
        {
            WeaponBehaviour weapon = owner.GetWeapon();
            if (weapon != null)
            {
                bullet.transform.parent = weapon.FirePoint;
                bullet.transform.localPosition = Vector3.zero;
                bullet.transform.localRotation = Quaternion.identity;
            }
        }
        return bullet;
    }
}
