/*
 * Drives one shotgun shot from spawn to end. Create records the start time, the start position and
 * the child particle systems. Update ends the shot after DAMAGE_TIME seconds. Once a hit has been
 * recorded, Update waits the travel time worked out by HideFx and then stops the particles. Target
 * hits and wall raycast hits both feed HideFx with the impact point, so the visible burst lasts
 * about as long as the pellets would need to reach it at SHOT_SPEED. Only the first hit passes
 * AllowOnHit, floor hits are ignored, and the wall-hole effect is created at most once.
 */
using UnityEngine;

internal class ShotBehaviour : FlameBehaviour {

    private const float SHOT_SPEED = 30;

    /// <summary>
    /// Lifetime in seconds, counted from the Time.time stored in Create; once it is exceeded,
    /// Update finishes the shot.
    /// </summary>
    private float DAMAGE_TIME = 1.0f;
    private float time;
    private bool holeCreated;
    private ParticleSystem [] particles;
    /// <summary>
    /// Delay between the hit and hiding the particles, set by HideFx.
    /// </summary>
    private float hideShotTime;
    /// <summary>
    /// Zero means no hit has happened yet; Update treats it as that sentinel.
    /// </summary>
    private float hitTime;
    private bool isShotHidden;

    public ShotBehaviour(EntityManager entityManager, Entity attacker, FxManager fxManager, AppConfig appConfig)
          : base(entityManager, attacker, fxManager, appConfig) {
    }

    public override void Create(Entity owner) {
        base.Create(owner);
        // Gathered once here; Update later skips entries that have become null.
        particles = owner.GetComponentsInChildren<ParticleSystem>();
        time = Time.time;
        startPosition = owner.Position;
		owner.RpgData.IsVisible = true;
    }

    protected override bool IsFlux {
        get { return false; }
    }

    public override bool Update() {

        if (animator == null && owner != null) {
            animator = owner.GetComponent<Animator>();
        }

        ApplyUpgrade();

        // This is the only path on which Update returns false.
        if (Time.time - time > DAMAGE_TIME) {
            FinishAndPush();
            return false;
        }

        // isShotHidden makes Stop and Clear run only once, while the hitTime check waits for a
        // hit.
        if (!isShotHidden && hitTime != 0)
        {
            if (Time.time - hitTime > hideShotTime)
            {
                for (int i = 0; i < particles.Length; ++i)
                {
                    var particle = particles[i];
                    if (particle == null)
                        continue;
                    particle.Stop();
                    particle.Clear();
                }
                isShotHidden = true;
            }
            // The entity is marked invisible on every frame after a hit, even while the particles
            // are still playing out.
            owner.RpgData.IsVisible = false;
        }

        return true;
    }

    protected override AmmoType AmmoType {
        get { return global::AmmoType.Shot; }
    }

    /// <summary>
    /// Reports a hit whatever the elapsed time; the hitTarget flag then makes AllowOnHit reject
    /// every later victim.
    /// </summary>
    protected override bool HitTarget(float elapsed) {
        hitTarget = true;
        return true;
    }

    protected override bool AllowOnHit(VictimInfo victim, bool forceSend) {
        return !hitTarget;
    }

    protected override void OnHit(GameObject obj, bool forceSend, HitType hitType) {
        if(hitType != HitType.FLOOR)
            base.OnHit(obj, forceSend, hitType);
    }

    protected override void OnCreateHole(GameObject obj) {
        if (holeCreated)
            return;

        // A hole is only made when the shot hit no one: the ray is recast from the attacker's
        // current fire point along the weapon's aim, up to 1000 units, against ground layers only.
        if (victims.Count == 0) {
            if (attacker != null && flameBoundObj != null) {
                WeaponBehaviour behaviour = attacker.GetWeapon();
                if (behaviour != null) {
                    bool isVisible = true;
                    float distance = 0f;
                    Vector3 dir = behaviour.ComputeDirection(ref isVisible, ref distance, global::AmmoType.Shot);

                    RaycastHit hit;
                    if (Physics.Raycast(new Ray(behaviour.FirePoint.position, dir), out hit, 1000f, LayerUtils.GroundMask())) {
                        Debug.DrawLine(behaviour.FirePoint.position, behaviour.FirePoint.position + dir * hit.distance, Color.red, 3.0f);
                        if (fxManager != null && fxManager.Config != null) {
                            string soundObj = Utils3D.GetSoundObjName(hit.transform);
                            FxDesc fx = fxManager.Config.Get("eff_shotgun_wall_hole");
                            if (fx != null) {
                                fxManager.Create(new FxDescInstance {
                                    Name = "eff_shotgun_wall_hole",
                                    Time = fx.Time,
                                    Position = hit.point,
                                    Normal = hit.normal,
                                    FxId = fx.Id,
                                    SoundObj = soundObj
                                });
                                // The flag is set only when the effect really spawned, so a
                                // missing config entry lets later calls raycast again; HideFx
                                // still runs on every ground hit.
                                holeCreated = true;
                            }
                        }
                        HideFx(hit.point);
                    }
                }
            }
        }
    }

    protected override void OnHitTarget(uLink.NetworkView view, Vector3 center, float distance) {
        HideFx(view.transform.position);
        base.OnHitTarget(view, center, distance);
    }

    /// <summary>
    /// Example: an impact 15 units from the start gives 15 / 30 = 0.5 s, so Update hides the
    /// particles half a second after the hit.
    /// </summary>
    private void HideFx(Vector3 position) {
        var dis = position - startPosition;
        hideShotTime = dis.magnitude / SHOT_SPEED;
        hitTime = Time.time;
    }

    protected override void CreateBloodFx(uLink.NetworkView view) {
        if (fxManager != null && fxManager.Config != null) {
            FxDesc fx = fxManager.Config.Get("eff_phisic_shotdamage");
            if (fx != null) {
                // The integer Random.Range excludes its upper bound, so the index stays within the
                // effect's bone list; the chosen index is also sent as BoneId.
                int boneIdx = Random.Range(0, fx.bones.Count);
                Transform bone = Utils3D.FindTransformByName(view.transform, fx.bones[boneIdx]);
                if (bone != null) {
                    fxManager.Create(new FxDescInstance() {
                        Name = fx.Name,
                        Time = fx.Time,
                        Owner = bone,
                        CastorID = view.viewID,
                        BoneId = boneIdx,
                        FxId = fx.Id
                    });
                }
            }
        }
    }
}
