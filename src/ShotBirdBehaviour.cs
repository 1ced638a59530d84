/*
 * Controls a summoned bird. Create gives it a client effect id from a static counter, spawns a
 * ground-snapped area effect, sends a spawn message and shows its renderers. After BeginAttack
 * supplies a target, Update fires the attack trigger once. While the animator is in attack_loop,
 * Update moves and turns the bird toward the target. On arrival it spawns an explosion, sends an
 * attack-end message with the target's view id and hides the bird. Separately, the area effect is
 * kept on the ground under the bird and destroyed after AREA_FX_TIME seconds; Dispose destroys it
 * by the same id. Update always returns true.
 */
using UnityEngine;

internal class ShotBirdBehaviour : IBehaviour {

    /// <summary>
    /// Seconds the area effect lives, summed from Time.deltaTime in Update.
    /// </summary>
    private const float AREA_FX_TIME = 2f;

    private Entity attacker;
    private FxManager fxManager;
    private bool isAttackEnded;
    private float fxAreaTime;
    private Transform target;
    private Animator animator;
    private bool beginAttack;
    private float attackTime;
    private Renderer[] renderers;
    private int fxId;

    private float APPROACH_SPEED = 20f;
	private float ROTATE_SPEED = 15f;

    public ShotBirdBehaviour(Entity attacker, FxManager fxManager) {
        this.attacker = attacker;
        this.fxManager = fxManager;
    }

    /// <summary>
    /// Shared by every bird, so each one gets its own id; that id is the area effect's ClientId and
    /// the key passed to fxManager.Destroy.
    /// </summary>
    static int staticFxId = 0;
    private BaseFxBehaviour fx;
    private bool fxAreaDestroyed;

    public override BehaviourType Type
    {
        get { return BehaviourType.ShotBird; }
    }

    public override void Create(Entity owner) {
        base.Create(owner);
        if (owner != null) {
            animator = owner.Animator;
            // Post-increment, so the first bird gets id 0.
            fxId = staticFxId++;
            CreateAreaFx(owner.Transform.position, fxId);
            var sender = INetworkManager.Instance.Client;
            sender.SendSpawnBird(owner.RpgData.Id,
                                 owner.RpgData.AttackerViewID,
                                 owner.Transform.position,
                                 owner.RpgData.BirdRank);
            SetVisible(true);
        }
    }

    private void SetVisible(bool isVisible)
    {
        // Renderers are cached on the first call and reused after that.
        if (renderers == null)
            renderers = owner.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; ++i)
        {
            var renderer = renderers[i];
            if (renderer == null)
                continue;
            renderer.enabled = isVisible;
        }
    }

    public override void Restart(Entity owner) {
        base.Restart(owner);
        if (owner != null) {
            animator = owner.Animator;
        }
    }

    private void UpdateCircleFx() {
        if (fx != null && owner != null && fx.Transform != null) {
            // The probe starts 0.5 above the lower of the ground height and the attacker's y, then
            // casts 1 unit down; if it finds no ground, the effect keeps its last position.
            // Example: ground 2, attacker y 5, so the ray starts at 2.5 and reaches 1.5.
            float h = Mathf.Min(Utils3D.GetHeight(owner.Position, 1.0f), attacker.Position.y);
            Vector3 pos = new Vector3(owner.Position.x, h + 0.5f, owner.Position.z);

            RaycastHit hit;
            if (Physics.Raycast(new Ray(pos, Vector3.down),
                        out hit,
                        1.0f,
                        LayerUtils.GroundMask())) {
                fx.Transform.position = hit.point;
            }
        }
    }

    public override bool Update() {

        UpdateCircleFx();

        // Nothing below runs until BeginAttack has set a target; the animator comes from Create or
        // Restart.
        if(target != null && animator != null)
        {
            if (!beginAttack)
            {
                // beginAttack makes sure the trigger is set only once per bird.
                animator.SetTrigger("Attack");
                beginAttack = true;
                attackTime = Time.time;
            }

            AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            // Movement waits until the animation has reached its looping attack state.
            if (stateInfo.IsName("Base Layer.attack_loop"))
            {
                Vector3 dir = target.position - owner.Position;
                // The arrival radius is sqrt(0.05), about 0.22 units.
                if(Vector3.SqrMagnitude(dir) > 0.05f)
                {
                    Vector3 direction = target.position - owner.Position;
					direction.Normalize();
                    float elapsed = Time.time - attackTime;

                    // At APPROACH_SPEED 20 and 60 fps each step is about 0.33 units, larger than
                    // the arrival radius, so the last step stops on the target instead of passing it.
                    owner.Position = Vector3.MoveTowards(owner.Position, target.position, APPROACH_SPEED * Time.deltaTime);
					owner.Rotation = Quaternion.Slerp (owner.Rotation, Quaternion.LookRotation (direction), Time.deltaTime * ROTATE_SPEED);
                } 
                else if (!isAttackEnded)
                {

                    // The explosion and the network message happen once; isAttackEnded is set even
                    // when the target has no NetworkView, in which case no message is sent.
                    if (target != null)
                    {
                        CreateExplosion();
                        var otherView = target.GetComponent<uLink.NetworkView>();
                        if (otherView != null) {
                            var sender = INetworkManager.Instance.Client;
                            sender.SendBirdAttackEnd(owner.RpgData.Id,
                                                     otherView.viewID,
                                                     owner.RpgData.AttackerViewID);
                        }
                    }
                    
                    
                    isAttackEnded = true;
                    SetVisible(false);
                }
            }
        }

        // Time is summed with deltaTime whether or not an attack is running.
        if (!fxAreaDestroyed) {
            fxAreaTime += Time.deltaTime;
            if (fxAreaTime > AREA_FX_TIME && fxManager != null) {
                fxManager.Destroy(fxId, false);
                fxAreaDestroyed = true;
            }
        }

        return true;
    }

    private void CreateExplosion()
    {
        if (fxManager != null && fxManager.Config != null) {
            FxDesc fxData = fxManager.Config.Get("eff_shotguner_toxic_jumpexpl");
            if (fxData != null) {
                var parent = Utils3D.FindTransformByName(owner.Transform, fxData.Parent);
                if (parent != null) {
                    fxManager.Create(new FxDescInstance() {
                        Position = parent.position,
                        Name = "eff_shotguner_toxic_jumpexpl",
                        Time = fxData.Time,
                        FxId = fxData.Id
                    });
                }
            }
        }
    }

    private void CreateAreaFx(Vector3 position, int fxId) {
		// The effect is placed 0.05 above the clamped height, not at the hit point, and only the
		// surface normal comes from the raycast. Time -1 keeps it alive until it is destroyed by
		// id; if the ray misses, fx stays null and UpdateCircleFx does nothing.
		FxDesc fxData = fxManager.Config.Get ("eff_toxic_target");
		if (fxData != null) {
			float h = Mathf.Min(Utils3D.GetHeight(position), attacker.Position.y);
			position = new Vector3 (position.x, h + 0.05f, position.z);

			RaycastHit hit;
			if (Physics.Raycast (new Ray (position, Vector3.down), out hit, 1.0f, LayerUtils.GroundMask ())) {
				fx = fxManager.Create (new FxDescInstance () {
					Name = fxData.Name,
					Time = -1,
					Position = position,
					Normal = hit.normal,
					Behaviour = fxData.Behaviour,
                    BirdDamageArea = attacker.RpgData.BirdDamageArea,
                    FxId = fxData.Id,
                    ClientId = fxId
				});
			}
		}
	}

    public override void Dispose()
    {
        if(fxManager != null)
        {
            // Runs even if Update already destroyed this id.
            fxManager.Destroy(fxId, false);
        }
        base.Dispose();
    }

    /// <summary>
    /// Only stores the target; the next Update starts the attack.
    /// </summary>
    public void BeginAttack(Transform target)
    {
        this.target = target;
    }
}
