/*
 * Runs a held flamethrower attack. While attack input is held and the cooldown has passed, it
 * keeps the shoot animation on and drains capacity over time. On release or an empty tank it stops
 * the flame and sets a cooldown that grows with the length of the burst. One flame ammo is spawned
 * on the weapon's fire point, and between bursts it is begun-destroyed and restored rather than
 * recreated. Update also sets IsHandLayerActive, which HandLayerBehaviour turns into a layer
 * weight.
 */
using UnityEngine;
using uLink;

using Jboy;

class FlameAttackBehaviour : AttackBehaviour {
    private EntityLoader flame;
    /// <summary>
    /// Fractional copy of RpgData.CurrentCapacity; ReduceAmmo subtracts from it and writes the
    /// truncated whole part back.
    /// </summary>
    private float capacity;
    private FlameBehaviour flameBehaviour;
    /// <summary>
    /// Absolute Time.time after which firing may resume; 0 means none is pending, so Update sets it
    /// only while it is 0.
    /// </summary>
    private float cooldown;
    private float startTime;

 private ILogger logger;

    public FlameAttackBehaviour(UserInputManager inputManager, FxManager fxManager, ILogger logger, AppConfig cfg)
        : base(inputManager, AttackBehaviour.AnimType.Shoot, fxManager, cfg) {
        this.logger = logger;
    }

    override public void Create(Entity owner) {
        base.Create(owner);
        if (owner != null) {
            capacity = owner.RpgData.CurrentCapacity;
            startTime = Time.time;
        }
    }

    override protected void CreateFx(Entity attacker) {
        if (attacker != null && attacker.Config != null) {
            PersonsConfig.PersonDesc personDesc = attacker.Config.GetPersonDesc(attacker.RpgData.PersonType);
            if (personDesc != null) {
                PersonsConfig.AmmoDesc ammoDesc = attacker.Config.GetAmmoDesc(attacker.RpgData.AmmoId);
                if (ammoDesc != null) {
                    WeaponBehaviour weapon = attacker.GetWeapon();
                    if (weapon != null) {
                        flame = IAmmoManager.Instance.CreateAmmo(attacker, ammoDesc.id, true, attacker.RpgData.PersonType);
                        if (flame != null) {
                            // Zero local offset and rotation under the fire point make the flame
                            // follow the muzzle.
                            flame.transform.parent = weapon.FirePoint;
                            flame.transform.localPosition = Vector3.zero;
                            flame.transform.localRotation = Quaternion.identity;
                        }
                    }

                    if (logger != null) {
                        logger.Send("Flame: Begin shooting: time = " + Time.time);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Re-reads the FlameBehaviour while flame and its entity exist; otherwise the last value found
    /// is returned.
    /// </summary>
    private FlameBehaviour GetFlame() {
        if (flame != null) {
            Entity flameEntity = flame.Entity;
            if (flameEntity != null) {
                flameBehaviour = flameEntity.FindBehaviour(BehaviourType.Ammo) as FlameBehaviour;
            }
        }
        return flameBehaviour;
    }

    /// <summary>
    /// True when there is no flame to stop; otherwise BeginDestroy's result, which Update uses as
    /// playStatus.
    /// </summary>
    private bool DestroyFlame() {
        FlameBehaviour flameBehaviour = GetFlame();
        if (flameBehaviour != null) {
            return flameBehaviour.BeginDestroy();
        }
        return true;
    }

    private void StartFlame() {
        FlameBehaviour flameBehaviour = GetFlame();
        if (flameBehaviour != null) {
            flameBehaviour.Restore();
        }
    }

    private void ReduceAmmo() {
        Entity entity = GetOwner();
        if (entity == null || entity.RpgData == null) {
            return;
        }

        // RateOfFire is treated as milliseconds per unit: at 100 ms and a 0.02 s frame capacity
        // drops by 0.2, 10 units per second; 5.9 is stored as 5, never below 0.
        capacity -= Time.deltaTime / (entity.RpgData.RateOfFire / 1000.0f);
        entity.RpgData.CurrentCapacity = System.Math.Max(0, (int)capacity);
    }

    private bool IsAttackPlaying() {
        Entity entity = GetOwner();
        if (entity == null) {
            return false;
        }

        Animator animator = entity.Animator;
        if (animator == null) {
            return false;
        }

        return animator.GetCurrentAnimatorStateInfo(Layer).IsName(GetState());
    }

    override public bool Update() {
        Entity entity = GetOwner();
        if (entity == null || entity.RpgData == null) {
            return false;
        }

        Animator animator = entity.Animator;
        if (animator == null) {
            return false;
        }

        if (inputManager == null || isInterruped) {
            return false;
        }

        if (inputManager.CanAttack && IsAttackPlaying()) {
            entity.RpgData.IsHandLayerActive = true;
        } else {
            entity.RpgData.IsHandLayerActive = false;
        }

        if (!isReloading) {
            bool playStatus = true;
            if (!inputManager.CanAttack) {
                animator.SetBool(GetTrigger(), false);
                playStatus = DestroyFlame();

                if (cooldown == 0.0f) {
                    // The cooldown is WeaponCooldown times the burst length: firing 2 s with a
                    // factor of 0.5 blocks firing until 1 s after release.
                    cooldown = Time.time + (Time.time - startTime) * entity.RpgData.WeaponCooldown;
                    if (logger != null) {
                        logger.Send("Flame: Set cooldown (don't reload): time = " + Time.time + ", cooldown = " + cooldown);
                    }
                }
            } else if (Time.time > cooldown) {
                animator.SetBool(GetTrigger(), true);

                ReduceAmmo();
                // An empty tank stops animation and flame, but the cooldown and reloading start
                // only once DestroyFlame reports true.
                if (entity.RpgData.CurrentCapacity <= 0) {
                    entity.RpgData.ShowStandByFx = false;

                    animator.SetBool(GetTrigger(), false);
                    playStatus = DestroyFlame();
                    if (playStatus) {
                        if (cooldown == 0.0f) {
                            cooldown = Time.time + (Time.time - startTime) * entity.RpgData.WeaponCooldown;
                            if (logger != null) {
                                logger.Send("Flame: Set cooldown (reload): time = " + Time.time + ", cooldown = " + cooldown);
                            }
                        }
                        isReloading = true;
                    }
                }
            }

            // After the attack state has been entered and left, and past the cooldown, held input
            // starts a fresh burst by resetting startTime, cooldown and the flame, while released
            // input ends the behaviour. Inside the cooldown the flame keeps being told to stop.
            if (CheckCompleted(GetState()) && playStatus && !isReloading) {
                if (Time.time > cooldown) {
                    if (inputManager.CanAttack) {
                        if (logger != null) {
                            logger.Send("Flame: Continue shooting: time = " + Time.time);
                        }
                        isReloading = false;
                        isPlayed = false;
                        startTime = Time.time;
                        cooldown = 0.0f;
                        StartFlame();
                    } else {
                        return false;
                    }
                } else {
                    playStatus = DestroyFlame();
                }
            }
        } else {
            // While reloading, firing resumes only after the cooldown, with input held and
            // capacity above zero; capacity is re-read from RpgData.
            if (Time.time > cooldown && inputManager.CanAttack && entity.RpgData.CurrentCapacity > 0) {
                if (logger != null) {
                    logger.Send("Flame: Continue shooting: time = " + Time.time);
                }
                isReloading = false;
                isPlayed = !inputManager.CanAttack;
                capacity = entity.RpgData.CurrentCapacity;
                startTime = Time.time;
                cooldown = 0.0f;
                StartFlame();
            }
        }
        return true;
    }

    override public void Dispose() {
        if (flame != null) {
            IAmmoManager.Instance.DestroyAmmo(flame);
        }

        base.Dispose();
    }

    public bool CanAttack() {
        Entity entity = GetOwner();
        if (entity == null || entity.RpgData == null) {
            return false;
        }

        if (entity.RpgData.CurrentCapacity <= 0) {
            return false;
        }

        if (cooldown != 0.0f) {
            return Time.time > cooldown;
        }

        return true;
    }

    /// <summary>
    /// The secondary attack is allowed only while attack input is not held, or when there is no
    /// input manager.
    /// </summary>
    public bool AllowSecondaryAttack() {
        Entity entity = GetOwner();
        if (entity == null || entity.RpgData == null) {
            return false;
        }

        if (inputManager == null) {
            return true;
        }

        return !inputManager.CanAttack;
    }

    override public bool CanPlay(BehaviourType state) {
        switch (state) {
            case BehaviourType.ExtraAttack:
                return AllowSecondaryAttack();
        }
        return true;
    }
}
