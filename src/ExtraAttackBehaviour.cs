/*
 * Plays a character's extra attack on the base animator layer and adds a side effect chosen by
 * RpgData.PersonType. A Plasmagun owner that already has a turret skips the animation, and Update
 * fires that turret and ends. A Rocketeer places the area FX in front of itself when the attack
 * starts. A Flamethrower records its weapon's target, and each Update moves the area FX, found by
 * name, onto the ground at that target. CreateFireTarget places the same FX at the weapon target,
 * and Interrupt destroys it.
 */
using UnityEngine;

using Jboy;
using uLink;
using PersonType = Assets.Scripts.CommonServerData.Entries.PersonType;

class ExtraAttackBehaviour : IBehaviour {
    private const string AREA_FX_NAME = "eff_firetarget";

    private FxManager fxManager;
    private EntityManager entityManager;

    private BaseFxBehaviour fx;
    private Transform target;
    /// <summary>
    /// Ground point used when the weapon has no main target; it stays at the origin unless a
    /// ground-targeted Flamethrower weapon set it in CreateInternal.
    /// </summary>
    private Vector3 altTargetPos = Vector3.zero;

    public ExtraAttackBehaviour(FxManager fxManager, EntityManager entityManager) {
        this.fxManager = fxManager;
        this.entityManager = entityManager;
    }

    #region IBehaviour

    override public BehaviourType Type {
        get { return BehaviourType.ExtraAttack; }
    }

    private string GetState() {
        return string.Format("Base Layer.{0}", GetTrigger());
    }

    private string GetTrigger() {
        return "ExtraAttack";
    }

    /// <summary>
    /// A Plasmagun owner with at least one turret neither starts the animation nor bumps
    /// ExtraAttackID here, and Update hands the action to the turret. A null owner starts nothing.
    /// </summary>
    override public void Create(Entity owner) {
        base.Create(owner);
        if (owner != null) {
            if (owner.RpgData.PersonType == PersonType.Plasmagun) {
                var turrets = entityManager.GetList(EntityType.Turret);
                if (turrets.Count < 1) {
                    CreateInternal();
                }
            } else {
                CreateInternal();
            }
        }
    }

    private void CreateInternal() {
        var animator = owner.Animator;
        if (animator != null) {
            animator.SetTrigger(GetTrigger());
        }

        // Only a Flamethrower records an aim point: the weapon's main target transform, or its
        // ground point when there is no target and the weapon is ground-targeted.
        if (owner.RpgData != null && owner.RpgData.PersonType == PersonType.Flamethrower) {
            IAmmoManager.Instance.DestroyBirds(false);

            WeaponBehaviour weapon = owner.GetWeapon();
            if (weapon != null) {
                target = weapon.MainTarget;
                if (target == null && weapon.IsGroundTargeted) {
                    altTargetPos = weapon.GroundTarget;
                }
            }
        }

        // Incremented once for each started extra attack; a Plasmagun run that defers to a turret
        // never gets here.
        owner.RpgData.ExtraAttackID++;

        switch (owner.RpgData.PersonType) {
            case PersonType.Rocketeer:
                CreateAreaFx();
                break;
        }
    }

    private void CreateAreaFx() {
        if (fxManager != null && fxManager.Config != null) {
            FxDesc fxDesc = fxManager.Config.Get(AREA_FX_NAME);
            if (fxDesc != null) {
                // Placed 2.5 units along owner.Direction: from (10,0,4) facing (0,0,1) that is
                // (10,0,6.5), then lifted 0.05.
                Vector3 position = owner.Position + 2.5f * owner.Direction;

                RaycastHit hitInfo;
                // The ray starts 0.05 above the owner, not above the FX point, so the normal is
                // taken from the ground under the owner; with no ground hit no FX is created.
                if (Physics.Raycast(new Ray(owner.Position + 0.05f * Vector3.up, Vector3.down), out hitInfo, Mathf.Infinity, LayerUtils.GroundMask())) {
                    fxManager.Create(new FxDescInstance {
                        Name = fxDesc.Name,
                        Time = -1.0f,
                        Position = position + 0.05f * Vector3.up,
                        Normal = hitInfo.normal,
                        Behaviour = fxDesc.Behaviour,
                        BirdDamageArea = owner.RpgData.BirdDamageArea,
                        FxId = fxDesc.Id
                    });
                }
            }
        }
    }

    /// <summary>
    /// Drops the area FX on the weapon's current target and stores that target's view ID in
    /// RpgData.TargetViewID, or NetworkViewID.unassigned when there is no main target. A main
    /// target without a PersonDataReceiver or view leaves TargetViewID unchanged but still supplies
    /// its position.
    /// </summary>
    public void CreateFireTarget() {
        Entity owner = GetOwner();
        WeaponBehaviour weapon = owner.GetWeapon();
        if (weapon != null) {

            Vector3 targetPos = altTargetPos;
            if (weapon.MainTarget != null) {
                PersonDataReceiver person = weapon.MainTarget.GetComponent<PersonDataReceiver>();
                if (person != null && person.View != null) {
                    owner.RpgData.TargetViewID = person.View.viewID;
                }
                targetPos = weapon.MainTarget.position;
            } else {
                owner.RpgData.TargetViewID = NetworkViewID.unassigned;
            }

            if (fxManager != null && fxManager.Config != null) {
                FxDesc fxDesc = fxManager.Config.Get(AREA_FX_NAME);
                if (fxDesc != null) {
                    // The point is raised to the Utils3D terrain height plus 0.05, and a downward
                    // ray from there gives the surface normal; a miss creates no FX.
                    float height = Utils3D.GetHeight(targetPos) + 0.05f;
                    Vector3 position = new Vector3(targetPos.x, height, targetPos.z);

                    RaycastHit hitInfo;
                    if (Physics.Raycast(new Ray(position, Vector3.down), out hitInfo, Mathf.Infinity, LayerUtils.GroundMask())) {
                        fxManager.Create(new FxDescInstance {
                            Name = fxDesc.Name,
                            Time = -1.0f,
                            Position = position,
                            Normal = hitInfo.normal,
                            Behaviour = fxDesc.Behaviour,
                            BirdDamageArea = owner.RpgData.BirdDamageArea,
                            FxId = fxDesc.Id
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returning false ends the behaviour. A Plasmagun ends once UpdatePlasmagun finds a turret;
    /// otherwise CheckCompleted ends it after the state has been entered and left, or on interrupt.
    /// </summary>
    override public bool Update() {
        if (owner == null || isInterruped) {
            return false;
        }

        var animator = owner.Animator;
        if (animator == null) {
            return false;
        }

        if (owner.RpgData.PersonType == PersonType.Plasmagun) {
            if (!UpdatePlasmagun()) {
                return false;
            }
        } else if (owner.RpgData.PersonType == PersonType.Flamethrower) {
            UpdateFlamethrower();
        }

        if (CheckCompleted(GetState())) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true only when there are no turrets. Otherwise the loop inspects just the first
    /// entry and returns false on that pass, calling Fire if it has a TurretBehaviour.
    /// </summary>
    private bool UpdatePlasmagun() {
        var turrets = entityManager.GetList(EntityType.Turret);
        if (turrets.Count > 0) {
            foreach (var item in turrets.Values) {
                Entity turretEntity = item.Entity;
                if (turretEntity != null) {
                    TurretBehaviour turretBehaviour = turretEntity.FindBehaviour(BehaviourType.Turret) as TurretBehaviour;
                    if (turretBehaviour != null) {
                        turretBehaviour.Fire();
                        return false;
                    }
                }
                return false;
            }
        }
        return true;
    }

    private void UpdateFlamethrower() {
        if (fx == null && fxManager != null) {
            fx = fxManager.Find(AREA_FX_NAME);
        }

        if (fx != null && fx.Transform != null) {
            if (target != null) {
                // The ray starts 0.5 above the sampled height and reaches 1.0 down, so for height
                // 3 it checks 3.5 down to 2.5; a miss leaves the FX where it was.
                float height = Utils3D.GetHeight(target.position, 1);
                Vector3 position = new Vector3(target.position.x, height + 0.5f, target.position.z);
                RaycastHit hitInfo;
                if (Physics.Raycast(position, Vector3.down, out hitInfo, 1.0f, LayerUtils.GroundMask())) {
                    // need to adjust a position to avoid display artifacts, namely a blinking effect for the top view camera angle
                    fx.Transform.position = hitInfo.point + 0.05f * Vector3.up;
                }
            } else {
                float height = Utils3D.GetHeight(altTargetPos, 1);
                Vector3 position = new Vector3(altTargetPos.x, height + 0.5f, altTargetPos.z);
                RaycastHit hitInfo;
                if (Physics.Raycast(position, Vector3.down, out hitInfo, 1.0f, LayerUtils.GroundMask())) {
                    fx.Transform.position = hitInfo.point + 0.05f * Vector3.up;
                }
            }
        }
    }

    override public void Dispose() {
        Entity owner = GetOwner();
        if (owner != null) {
            var animator = owner.Animator;
            if (animator != null) {
                animator.ResetTrigger(GetTrigger());
            }
        }

        base.Dispose();
    }

    /// <summary>
    /// Every reason except Jump may interrupt; a Jump request leaves isInterruped false.
    /// </summary>
    override protected bool CanInterrupt(BehaviourType reason) {
        switch (reason) {
            case BehaviourType.Jump:
                return false;
        }
        return true;
    }

    /// <summary>
    /// The cleanup runs for every reason, Jump included, before base.Interrupt checks CanInterrupt.
    /// </summary>
    override public void Interrupt(BehaviourType reason) {
        if (owner.RpgData != null) {
            if (owner.RpgData.PersonType == PersonType.Flamethrower) {
                IAmmoManager.Instance.DestroyBirds(false);
            }

            if (owner.RpgData.PersonType == PersonType.Flamethrower || owner.RpgData.PersonType == PersonType.Rocketeer) {
                if (fxManager != null && fxManager.Config != null) {
                    fxManager.Destroy(AREA_FX_NAME);
                }
            }
        }
        base.Interrupt(reason);
    }

    /// <summary>
    /// While this runs, movement, rotation, jumping, normal attacks and reloads are refused.
    /// </summary>
    override public bool CanPlay(BehaviourType state) {
        switch (state) {
            case BehaviourType.Move:
            case BehaviourType.Rotate:
            case BehaviourType.Jump:
            case BehaviourType.Attack:
            case BehaviourType.Reload:
                return false;
        }
        return true;
    }
    #endregion
}
