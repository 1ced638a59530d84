/*
 * Weapon behaviour with a lock-on target. With no main target, Update searches for one. With a
 * main target, Update may turn the hero toward the look target and, unless the target is released,
 * tries to switch to a contender near the screen centre. A switch needs the same contender to stay
 * within 15 degrees of camera forward for longer than SWITCH_TARGET_TIME. While a look target
 * exists, the crosshair and both ComputeDirection overloads are derived from it instead of the
 * base logic. SetTarget and ReleaseTarget copy the lock state into the hero's FollowTarget flag.
 */
using UnityEngine;

internal class SmartCrosshairBehaviour : WeaponBehaviour {

    private const float SMOOTH_CROSSHAIR_TIME = 1.0f;
    private const float ROTATE_SPEED = 5f;

    public SmartCrosshairBehaviour(IResourceManager resourceManager,
                              EntityManager entityManager,
                              BehavioursPool behaviours,
                              IPathBuilder pathBuilder,
                              ILogger logger,
                              int attackerId,
                              AppConfig config)
        : base(resourceManager, entityManager, behaviours, pathBuilder, logger, attackerId, config) {
    }

    /// <summary>
    /// Returns the look target's screen offset from the centre, divided by ScreenCoef and eased
    /// from lastPosition. Without a look target it eases toward GetOffset instead, and without a
    /// camera it falls back to the base.
    /// </summary>
    public override Vector2 ComputeCrosshairPosition(Vector2 lastPosition) {
        var cameraObj = Utils3D.FindCamera();
        if (cameraObj != null && cameraObj.camera != null) {

            if (lookTarget != null) {
                // Example: on a 1920x1080 screen, a target projected at (1060, 600) gives an
                // offset of (100, 60) before ScreenCoef; the Vector2 cast drops z.
                var cameraCenter = new Vector3(Screen.width / 2f, Screen.height / 2f, cameraObj.camera.nearClipPlane);
                var screenPosition = cameraObj.camera.WorldToScreenPoint(lookTarget.position);
                Vector2 offset = (Vector2)(screenPosition - cameraCenter) / config.ScreenCoef;
                // The lerp factor is deltaTime*20, so at 60 fps the crosshair covers about a third
                // of the gap each frame; Unity clamps the factor at 1, so it snaps once a frame
                // takes 0.05 s or longer.
                return Vector2.Lerp(lastPosition, offset, Time.deltaTime * 20f);
            } else {
                Vector2 offset = GetOffset();
                return Vector2.Lerp(lastPosition, new Vector2(offset.x / config.ScreenCoef, offset.y / config.ScreenCoef), Time.deltaTime * 20f);
            }
        }
        return base.ComputeCrosshairPosition(lastPosition);
    }

    private bool CanFollowTarget() {
        // Following needs FOLLOW_TARGET and is off in keyboard mode.
        return FOLLOW_TARGET && !config.UseKeyboard;
    }

    public override bool Update() {

        UpdateDamageArea();

        if (mainTarget != null) {
            // The hero is turned only while alive and not already playing a Rotate behaviour.
            if (CanFollowTarget() && entityManager != null && entityManager.Hero != null && entityManager.Hero.RpgData != null && !entityManager.Hero.RpgData.IsDead &&
                !entityManager.Hero.IsPlaying(BehaviourType.Rotate)) {
                RotateHero();
            }
            // If the target is released this frame, no switch is tried.
            if (!TryReleaseTarget()) {
                TrySwitchTarget();
            }
        } else {
            if (CanFollowTarget()) {
                Entity hero = entityManager.Hero;
                // With no target, the stored direction tracks the hero's real facing unless free
                // camera is on; RotateHero later compares against it.
                if (hero != null && hero.RpgData != null && !hero.RpgData.FreeCamera) {
                    hero.RpgData.Direction = hero.Direction;
                }
            }
            SearchForTarget();
        }
        return true;
    }

    private void RotateHero() {
        if (entityManager == null)
        	return;
        
        Entity user = entityManager.Hero;
        if (user == null)
        	return;

        if (lookTarget != null) {
            Vector3 direction = lookTarget.position - user.Position;
            direction.Normalize();

            // The hero turns only if the target lies less than 90 degrees from the stored
            // direction; the turn is flattened to the horizontal plane and slerped at 5*deltaTime.
            if (Vector3.Dot(user.RpgData.Direction, direction) > 0f) {
                var rotation = Quaternion.LookRotation(new Vector3(direction.x, 0f, direction.z));
                user.Rotation = Quaternion.Slerp(user.Rotation, rotation, ROTATE_SPEED * Time.deltaTime);
            }
        }
    }

    public override void Render() {
        // Debug-only drawing: two triangles fill the search rectangle in normalized screen space,
        // with alpha taken from SWITCH_TARGET_TIME, plus a line from the fire point to the look
        // target.
        if (DEBUG) {
            Material lineMaterial = Utils3D.CreateMaterial();
            if (lineMaterial != null) {
                lineMaterial.SetPass(0);
            }

            GL.PushMatrix();
            var area = Normalize(Bounds());
            GL.LoadOrtho();
            GL.Begin(GL.TRIANGLES);
            GL.Color(new Vector4(0.0f, 0.0f, 0.5f, SWITCH_TARGET_TIME));
            GL.Vertex3(area.min.x, area.min.y, 0);
            GL.Vertex3(area.min.x, area.max.y, 0);
            GL.Vertex3(area.max.x, area.min.y, 0);
            GL.Vertex3(area.max.x, area.min.y, 0);
            GL.Vertex3(area.min.x, area.max.y, 0);
            GL.Vertex3(area.max.x, area.max.y, 0);
            GL.End();
            GL.PopMatrix();

            if (lookTarget != null) {
                if (FirePoint != null) {
                    GL.PushMatrix();
                    GL.Begin(GL.LINES);
                    GL.Color(Color.blue);
                    GL.Vertex(FirePoint.position);
                    GL.Vertex(lookTarget.position);
                    GL.End();
                    GL.PopMatrix();
                }
            } else {
                base.Render();
            }
        }
    }

    /// <summary>
    /// Flame ammo keeps the fire point's forward and leaves distance untouched. Other ammo aims
    /// from the fire point at the look target and writes the distance. The visibility flag is only
    /// ever cleared: when the target is behind the fire point or closer than MIN_TARGET_DISTANCE.
    /// </summary>
    public override Vector3 ComputeDirection(ref bool isVisibleHack, ref float distance, AmmoType ammo) {
        if (lookTarget != null) {
            var cameraObj = Utils3D.FindCamera();
            if (cameraObj != null && cameraObj.camera != null) {
                Entity owner = weapon.Entity;
                if (owner != null && owner.Transform != null) {
                    Vector3 dir = FirePoint.forward;
                    if (ammo == AmmoType.Flame) {
                        return dir;
                    }
                    Vector3 dir2 = lookTarget.position - FirePoint.position;
                    distance = dir2.magnitude;
                    dir2.Normalize();
                    float dot = Vector3.Dot(dir, dir2);
                    if (dot < 0f || distance < MIN_TARGET_DISTANCE) {
                        isVisibleHack = false;
                    }
                    return dir2;
                }
            }
        }
        return base.ComputeDirection(ref isVisibleHack, ref distance, ammo);
    }

    /// <summary>
    /// This overload casts from the camera rather than the fire point.
    /// </summary>
    public override Ray ComputeDirection() {
        if (lookTarget != null) {
            var cameraObj = Utils3D.FindCamera();
            if (cameraObj != null && cameraObj.camera != null) {
                Vector3 dir = lookTarget.position - cameraObj.transform.position;
                dir.Normalize();
                return new Ray(cameraObj.transform.position, dir);
            }
        }
        return base.ComputeDirection();
    }

    /// <summary>
    /// Example: at 1920x1080, width 480 gives left 480 and w 960, while height 540 gives top 0 and
    /// h 1080, so the rectangle is the middle half of the screen at full height.
    /// </summary>
    protected override Rect Bounds() {
        float width = Screen.width / 4f;
        float height = Screen.height / 2f;
        float left = Screen.width / 2f - width;
        float top = Screen.height / 2f - height;
        float w = 2f * width;
        float h = 2f * height;
        return new Rect(left, top, w, h);
    }

    private void TrySwitchTarget() {
        if (entityManager != null && entityManager.Hero != null) {
            Entity hero = entityManager.Hero;

            var cameraObj = Utils3D.FindCamera();
            if (cameraObj != null && cameraObj.camera != null && FirePoint != null) {
                // No switch is tried while the current look target is still within 15 degrees of
                // camera forward.
                if (lookTarget != null) {
                    Vector3 dir = lookTarget.position - cameraObj.transform.position;
                    dir.Normalize();
                    float dot = Vector3.Angle(dir, cameraObj.transform.forward);
                    if (dot < 15.0f) {
                        return;
                    }
                }
                
                // Scanning runs when there is no candidate yet, or when the candidate's wait has
                // run out.
                if (nextTarget == null || (nextTarget != null && Time.time - switchTargetTime > SWITCH_TARGET_TIME)) {
                    var contenders = INetworkManager.Instance.SharedData.GetContenders();
                    for (int i = 0; i < contenders.Count; ++i) {
                        GameObject contender = contenders[i];
                        if (contender == null || contender.collider == null) {
                            continue;
                        }

                        // A contender qualifies if it is not the main target, its collider bounds
                        // touch the camera frustum, it is alive, and it is on another team; a hero
                        // team id of 0 or less lets every team qualify.
                        if (contender.transform != mainTarget && GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(cameraObj.camera), contender.collider.bounds)) {
                            var contenderResceiver = contender.GetComponent<PersonDataReceiver>();
                            if (contenderResceiver != null && !contenderResceiver.IsDead && (contenderResceiver.TeamID != hero.RpgData.TeamID || hero.RpgData.TeamID <= 0)) {
                                if (contenderResceiver.GetHitPoint(owner) != null) {

                                    Vector3 dir = contenderResceiver.GetHitPoint(owner).position - cameraObj.transform.position;
                                    dir.Normalize();
                                    float dot = Vector3.Angle(dir, cameraObj.transform.forward);
                                    if (dot < 15.0f) {
                                        if (DEBUG && logger != null) {
                                            logger.Send("Switch target. Angle = " + dot);
                                        }

                                        // The first contender in range becomes the candidate and
                                        // starts the timer. It is promoted only on a later scan,
                                        // after SWITCH_TARGET_TIME, and only if it is still within
                                        // 15 degrees. Example: with a 0.5 s wait, a candidate
                                        // chosen at t=3.0 can be set at the first scan after
                                        // t=3.5.
                                        if (nextTarget == null) {
                                            nextTarget = contender.transform;
                                            switchTargetTime = Time.time;
                                        } else if (contender.transform == nextTarget && Time.time - switchTargetTime > SWITCH_TARGET_TIME) {
                                            SetTarget(nextTarget);
                                            nextTarget = null;
                                        }
                                    }
                                }
                            } else if (contender.transform == nextTarget) {
                                // A candidate that died, lost its receiver or joined the hero's
                                // team is dropped.
                                nextTarget = null;
                            }


                        }
                    }
                }
            }
        }
    }

    protected override void SetTarget(Transform contender) {
        base.SetTarget(contender);

        // FollowTarget is raised only when the hero has an Animator.
        if (mainTarget != null && entityManager != null) {
            Entity hero = entityManager.Hero;
            if (hero != null && hero.RpgData != null && hero.Animator != null) {
                hero.RpgData.FollowTarget = true;
            }
        }
    }

    protected override void ReleaseTarget() {
        base.ReleaseTarget();

        // FollowTarget is cleared only if the base release actually left mainTarget null.
        if (mainTarget == null && entityManager != null) {
            Entity hero = entityManager.Hero;
            if (hero != null && hero.RpgData != null) {
                hero.RpgData.FollowTarget = false;
            }
        }
    }

    protected override bool IsAutomatic {
        get { return true; }
    }
}
