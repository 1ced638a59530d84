/*
 * Pulls an airborne owner down to the ground in FixedUpdate and shrinks its capsule while it
 * falls. The owner counts as grounded during a jump, or when a 0.5-radius sphere at Position +
 * Direction overlaps ground. Otherwise it is eased toward the ground hit below. On landing the
 * radius is restored, and a fall of more than 5 units calls VibrationManager.Instance.Play(7).
 */
using UnityEngine;

class GravityBehaviour : IBehaviour {
    private Rigidbody rigidbody;
    private CapsuleCollider collider;
    private float originalRadius;
    private float minimalRadius = 0.1f;
    private float accel;
    private GameObject debug;
    private bool DEBUG = false;

    private float fallHeight;

    public GravityBehaviour() {
    }

    #region IBehaviour

    override public BehaviourType Type {
        get { return BehaviourType.Gravity; }
    }

    override public void Create(Entity owner) {
        base.Create(owner);
        if (owner != null) {
            rigidbody = owner.GetComponent<Rigidbody>();
            collider = owner.collider as CapsuleCollider;
            if (collider != null) {
                originalRadius = collider.radius;
            }
        }
    }

    private bool TouchGround() {
        // A playing jump counts as ground contact, so this behaviour does not pull during a jump.
        if (!owner.IsPlaying(BehaviourType.Jump)) {
            Vector3 sphereCenter = owner.Position + owner.Direction;
            if (DEBUG) {
                if (debug == null) {
                    debug = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    debug.transform.position = sphereCenter;
                    debug.collider.enabled = false;
                } else {
                    debug.transform.position = sphereCenter;
                }
            }

            if (!Physics.CheckSphere(sphereCenter, 0.5f, LayerUtils.GroundMask())) {
                return false;
            }
        }
        return true;
    }

    override public void FixedUpdate() {
        if (!TouchGround()) {
            if (collider != null && collider.radius != minimalRadius) {
                collider.radius = minimalRadius;
                // fallHeight is taken once, on the frame the radius first shrinks.
                fallHeight = owner.transform.position.y;
            }

            RaycastHit hitInfo;
            if (Physics.Raycast(owner.Position, Vector3.down, out hitInfo, 1000.0f, LayerUtils.GroundMask())) {
                // accel is the Lerp fraction and grows 0.5 per second of falling: at a 0.02 s step
                // it rises 0.01 a step, so after about 1 s each step closes half the gap.
                owner.Position = Vector3.Lerp(owner.Position, hitInfo.point, accel);

                accel += Time.deltaTime * 0.5f;
            }
        } else {
            if (collider != null && collider.radius != originalRadius) {
                collider.radius = originalRadius;

                float height = fallHeight - owner.transform.position.y;
                if (height > 5.0f) {
                    VibrationManager.Instance.Play(7);
                }
            }
            accel = 0.0f;
        }
    }

    override public bool Update() {
        return true;
    }
    #endregion
}
