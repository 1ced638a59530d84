/*
 * Controls an automatic turret entity: on creation it finds its rotating top, tells the server it
 * has spawned and attaches itself to the platform block under it or to the scene root. Combat only
 * runs while the animator's base layer is in the "fire" state. In that state it creates a ground
 * area effect once, then repeats a cycle: spawn a plasma bird projectile, find the nearest valid
 * target, turn toward it and hand it to the bird. The target, the waiting bird and the last attack
 * time are fields shared across frames, so the cycle spans several Update calls. After
 * BeginDestroy, Update switches to a fade-out branch and asks the entity manager to remove the
 * turret.
 */
using UnityEngine;
using System.Collections.Generic;
using uLink;
using Assets.Scripts.CommonServerData.Entries;

class TurretBehaviour : IBehaviour
{
    /// <summary>
    /// Seconds, compared against Time.time minus attackTime in Fire; this is separate from the 0.5
    /// s wait before a new bird is spawned in Update.
    /// </summary>
    const float ATTACK_COOLDOWN = 3; // задержка атаки
    /// <summary>
    /// Multiplies Time.deltaTime as the Slerp factor in Rotate: at 60 fps 25 * 0.0167 ≈ 0.42 of the
    /// remaining angle per frame, and Slerp clamps the factor at 1 on slow frames.
    /// </summary>
    const float ROTATE_SPEED = 25; // скорость поворота турели
    /// <summary>
    /// Seconds of accumulated deltaTime after the area effect is created before "eff_plasma_target"
    /// is destroyed.
    /// </summary>
    const float AREA_FX_TIME = 2;
    /// <summary>
    /// Buffer reused by SearchForTarget, which clears it on each call.
    /// </summary>
    List<TargetDesc> targetList = new List<TargetDesc>();
    struct TargetDesc
    {
        public PersonDataReceiver data;
        public float distance;
    }
    /// <summary>
    /// Time.time of the last successful shot; it starts at 0, so the first shot needs Time.time
    /// above ATTACK_COOLDOWN.
    /// </summary>
    float attackTime;

    EntityManager entityManager;
    FxManager fxManager;

    public TurretBehaviour(EntityManager entityManager, FxManager fxManager)
    {
        this.entityManager = entityManager;
        this.fxManager = fxManager;
    }

    public override void Create(Entity owner)
    {
        base.Create(owner);

        // CheckTarget and Rotate measure from this pivot, so it must be found before any Update
        // runs.
        axisY = Utils3D.FindTransformByName(owner.Transform, "Dummy_top");

        ClientRpcListener client = INetworkManager.Instance.Client;
        client.SendSpawnTurret(owner.RpgData.Id, owner.RpgData.AttackerViewID);

        owner.transform.parent = GetParent();
    }

    /// <summary>
    /// Определяет кубик, на котором стоит турель
    /// </summary>
    /// <returns>трансформ кубика или корневого объекта игры</returns>
    Transform GetParent()
    {
        // The ray starts 0.5 above the turret and runs 1 unit down, so it finds a Platform
        // collider within 0.5 above or below the turret's position.
        const float RAY_DELTA = 0.5f;
        const float LEN = 1; 

        RaycastHit hit;
        Ray ray;

        ray = new Ray(owner.Position + RAY_DELTA * Vector3.up, Vector3.down);
        if (Physics.Raycast(ray, out hit, LEN, 1 << LayerMask.NameToLayer("Platform")))
            return hit.collider.gameObject.transform.parent;

        GameObject root = Utils3D.FindRoot();
        return root.transform;
    }

    public override BehaviourType Type
    {
        get { return BehaviourType.Turret; }
    }

    /// <summary>
    /// Обновляет область действия турели
    /// </summary>
    void UpdateCircleFx()
    {
        // Runs only after CreateAreaFx has produced an effect.
        if (fx != null && fx.Transform != null)
        {
            // Casts down 1 unit from 0.5 above the lower of terrain height and turret height; if
            // the ground mask is missed, the effect keeps its last position.
            float h = Mathf.Min(Utils3D.GetHeight(owner.Position, 1), owner.Position.y);
            Vector3 pos = new Vector3(owner.Position.x, h + 0.5f, owner.Position.z);

            RaycastHit hit;
            if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1, LayerUtils.GroundMask()))
            {
                fx.Transform.position = hit.point;
            }
        }
    }

    /// <summary>
    /// Обновить состояние
    /// </summary>
    /// <returns>False, если надо быстро удалить Клиента</returns>
    public override bool Update()
    {
        if (!destroyed)
        {
            // The area effect is repositioned only when the turret sits on a platform block rather
            // than directly under the scene root.
            if (owner.transform.parent.gameObject != Utils3D.FindRoot())
            {
                UpdateCircleFx();
            }

            Animator animator = owner.Animator;
            if (animator != null)
            {
                AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
                if (state.IsName("Base Layer.fire"))
                {
                    // The flag is set even if CreateAreaFx produced nothing (missing config or a
                    // missed raycast), so creation is never retried.
                    if (!isAreaFxCreated)
                    {
                        CreateAreaFx();
                        isAreaFxCreated = true;
                    }

                    if (bird == null)
                    {
                        // Fire clears bird after a shot, so a new bird appears about 0.5 s after
                        // that shot, while the next shot still waits for the 3 s cooldown.
                        if (Time.time - attackTime > 0.5f)
                        {
                            CreateBird();
                        }
                    }
                    else
                    if (target != null && target.GetHitPoint(owner) != null)
                    {
                        // Look and Fire !!
                        float d = 0;
                        // The target is rechecked every frame; once it fails (dead, out of cone or
                        // range, behind ground) it is cleared and the next frame searches again.
                        if (CheckTarget(target, ref d))
                        {
                            Rotate();
                            Fire();
                        }
                        else
                        {
                            target = null;
                        }
                    }
                    else
                    {
                        // Search For Target
                        SearchForTarget();
                    }
                }
            }

            // The timer runs outside the fire-state check, so the effect is removed on schedule
            // even if the animation leaves "fire".
            if (!fxDestroyed && isAreaFxCreated)
            {
                fxAreaTime += Time.deltaTime;
                if (fxAreaTime > AREA_FX_TIME && fxManager != null)
                {
                    fxManager.Destroy("eff_plasma_target");
                    fxDestroyed = true;
                }
            }
        }
        else
        {
            // Удаление с уничтожением
            if (owner == null)
                return false;

            Animator animator = owner.Animator;
            if (animator != null)
                animator.SetBool("fade", true);
            // Fade is requested every frame; once more than 2 s have passed since BeginDestroy,
            // RemoveEntity is called with the turret's id.
            if (Time.time - destroyTime > 2)
            {
                entityManager.RemoveEntity(EntityType.Turret, owner.RpgData.Id);
            }
        }
        // False is returned only when owner is null in the destroyed branch.
        return true;
    }

    /// <summary>
    /// Проверяет, является ли объект целью для стрельбы
    /// </summary>
    /// <param name="target"></param>
    /// <param name="distance"></param>
    /// <returns></returns>
    bool CheckTarget(PersonDataReceiver target, ref float distance)
    {
        // Checks run in this order: alive, not on the hero's team (a negative TeamID skips the
        // team check), inside the view cone, inside damage range, and no ground between pivot and
        // hit point.
        if (target != null && !target.IsDead)
        {
            if (target.TeamID >= 0)
            {
                if (target.TeamID == entityManager.Hero.RpgData.TeamID)
                    return false;
            }

            // проверяем расстояние
            Vector3 v = target.GetHitPoint(owner).position - axisY.position;
            // проверяем угол обзора

            float angle = Vector3.Angle(owner.Direction, v);

            // Vector3.Angle gives 0–180 degrees, so TurretAngle is a half-cone around
            // owner.Direction; for example, 30 against 45 passes.
            if (angle < owner.RpgData.TurretAngle)
            {
                distance = v.magnitude;
                v.Normalize();
                // distance has already been written here, so a caller also gets it when the target
                // is rejected for being out of range, e.g. 12 against an area of 10.
                if (distance < owner.RpgData.TurretDamageArea)
                {
                    // проверяем наличие стен
                    Ray ray = new Ray(axisY.position, v);
                    RaycastHit hit;
                    // The ray length equals the distance, so only obstacles before the target's
                    // hit point block the shot.
                    if (!Physics.Raycast(ray, out hit, distance, LayerUtils.GroundMask()))
                    {
                        // ok !!
                        return true;
                    }
                }
            }
        }

        return false;
    }


    /// <summary>
    /// Выбор ближайшей цели
    /// </summary>
    void SearchForTarget()
    {
        
        targetList.Clear ();

        // The sphere is centred on the turret position, while CheckTarget measures from the pivot,
        // so contenders near the edge can still be rejected.
        foreach (Collider col in Physics.OverlapSphere(owner.Position, owner.RpgData.TurretDamageArea, 1 << LayerMask.NameToLayer("Contender")))
        {
            if (col == null)
                continue;

            PersonDataReceiver data = col.GetComponent<PersonDataReceiver>();
            if (data != null)
            {
                float d = 0;
                if (CheckTarget(data, ref d))
                {
                    targetList.Add(new TargetDesc() { data = data, distance = d });
                }
            }
        }

        if (targetList.Count > 0)
        {
            // Ascending by distance: candidates at 5, 2 and 8 give the one at 2 as the target;
            // equal distances compare as 0.
            targetList.Sort(new System.Comparison<TargetDesc>(
                    delegate(TargetDesc p0, TargetDesc p1)
                    {
                        if (p0.distance < p1.distance)
                            return -1;
                        if (p0.distance > p1.distance)
                            return 1;
                        return 0;
                    }
                )
            );
            
            // With no candidates the target is left unchanged, which is null when Update calls
            // this method.
            target = targetList[0].data;
        }
    }

    /// <summary>
    /// Поворачивает турель
    /// </summary>
    void Rotate()
    {
        if (axisY != null)
        {
            // Aims at the target's Hip, while CheckTarget uses its hit point.
            Vector3 normal = target.Hip.transform.position - axisY.transform.position;

            Quaternion quat = Quaternion.LookRotation(normal);
            float x = quat.eulerAngles.x;
            float y = quat.eulerAngles.y;
            float z = quat.eulerAngles.z;

            // HACK для разброса попадания в случае атаки по горизонтали
            float dy = target.transform.position.y - owner.Transform.position.y;
            // When the height difference is under 0.5 (e.g. dy = 0.3), pitch is zeroed so the
            // turret aims level.
            if (Mathf.Abs(dy) < 0.5f)
            {
                x = 0;
            }

            Quaternion newQuart = Quaternion.Euler(x, y, z);
            axisY.transform.rotation = Quaternion.Slerp(axisY.transform.rotation, newQuart, Time.deltaTime * ROTATE_SPEED);       
        }
    }

    /// <summary>
    /// Выстрел в цель
    /// </summary>
    bool Fire(Transform target)
    {
        // A shot succeeds only if a bird exists, its entity carries a PlasmaBirdBehaviour and the
        // target has a uLink NetworkView whose viewID is passed to the bird.
        if (bird != null)
        {
            // Пуля уже выпущена
            Entity be = bird.Entity;
            if (be != null)
            {
                PlasmaBirdBehaviour behaviour = be.FindBehaviour(BehaviourType.PlasmaBird) as PlasmaBirdBehaviour;
                if (behaviour != null)
                {
                    uLink.NetworkView nv = target.GetComponent<uLink.NetworkView>();
                    if (nv != null)
                    {
                        behaviour.Attack(target, nv.viewID);
            
                        // Автоматизм бьющей пули
                        CreateFireFx();
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public void Fire()
    {
        // On success the cooldown restarts and the bird reference is dropped, so Update spawns a
        // fresh one.
        if (target != null &&
            Time.time - attackTime > ATTACK_COOLDOWN)
        {
            if (Fire(target.transform))
            {
                attackTime = Time.time;
                bird = null;
            }
        }
    }

    void CreateFireFx()
    {
        if (fxManager != null && fxManager.Config != null)
        {
            FxDesc fxDesc = fxManager.Config.Get("eff_plasmer_instal_lightning");
            if (fxDesc != null)
            {
                // The lightning effect is attached to the child transform named by the effect
                // config's Parent.
                Transform parent = Utils3D.FindTransformByName(owner.Transform, fxDesc.Parent);

                BaseFxBehaviour fx = fxManager.Create(new FxDescInstance()
                {
                    Owner = parent,
                    Name = "eff_plasmer_instal_lightning",
                    Time = fxDesc.Time,
                    FxId = fxDesc.Id,
                    CastorID = owner.RpgData.ViewID // для фильтрации повторной отрисовки
                });
            }
        }
    }

    void CreateBird()
    {
        if (entityManager != null
            && entityManager.Config != null)
        {
            // The Plasmagun person config is only checked for existence; the projectile type comes
            // from the turret's BirdId.
            PersonsConfig.PersonDesc personDesc = entityManager.Config.GetPersonDesc(PersonType.Plasmagun);
            if (personDesc != null)
            {
                PersonsConfig.BirdDesc birdDesc = entityManager.Config.GetBirdDesc(owner.RpgData.BirdId);
                if (birdDesc != null)
                {
                    Transform point = FirePoint;
                    if (point != null)
                    {
                        // Created with an unassigned view id at the fire point, facing its forward
                        // direction.
                        bird = IAmmoManager.Instance.CreatePlasmaBird(owner,
                            uLink.NetworkViewID.unassigned,
                            birdDesc.id,
                            point.position, point.forward);

                    }
                }
            }
        }
    }

    public PersonDataReceiver Target
    {
        get { return target; }
    }
    PersonDataReceiver target;

    Transform axisY;

    void CreateAreaFx()
    {
        if (fxManager != null && fxManager.Config != null)
        {
            FxDesc fxdesc = fxManager.Config.Get("eff_plasma_target");
            if (fxdesc != null)
            {
                // Uses the same placement as UpdateCircleFx; Time -1 is passed, and removal is
                // done by name in Update after AREA_FX_TIME.
                float h = Mathf.Min(Utils3D.GetHeight(owner.Position), owner.Position.y);
                Vector3 pos = new Vector3(owner.Position.x, h + 0.5f, owner.Position.z);

                RaycastHit hit;
                if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1, LayerUtils.GroundMask()))
                {
                    fx = fxManager.Create(new FxDescInstance()
                        {
                            Name = fxdesc.Name,
                            Time = -1,
                            Position = pos,
                            Normal = hit.normal,
                            Behaviour = fxdesc.Behaviour,
                            BirdDamageArea = owner.RpgData.TurretDamageArea,
                            FxId = fxdesc.Id
                        });
                }
            }
        }
    }

    /// <summary>
    /// Projectile waiting at the turret; null means Update must spawn one.
    /// </summary>
    EntityLoader bird;
    float fxAreaTime;
    bool fxDestroyed;
    bool isAreaFxCreated;

    Transform firePoint;
    public Transform FirePoint
    {
        get
        {
            // Cached on first lookup; if "fx_bullet_point" is missing, the lookup repeats on every
            // access and CreateBird spawns nothing.
            if (firePoint == null)
            {
                firePoint = Utils3D.FindTransformByName(owner.Transform, "fx_bullet_point");
            }
            return firePoint;
        }
    }

    BaseFxBehaviour fx;
    public override bool BeginDestroy()
    {
        // A bird that was never fired is destroyed through the ammo manager before the turret
        // enters the destroyed state that Update checks.
        if (bird != null)
            IAmmoManager.Instance.DestroyBird(bird.RpgData.Id);
        destroyed = true;
        destroyTime = Time.time;

        return false;
    }
    bool destroyed;
    float destroyTime;
}
