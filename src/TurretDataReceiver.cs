/*
 * Synchronizes a turret between its owner and remote copies over a periodic uLink state stream. On
 * the owner, each serialization samples the body position, its yaw, the rotation of the Dummy_top
 * child and the base-layer animator state, then writes them. On other peers the same values are
 * read into fields. Update on those peers applies them: position and yaw are set at once, while
 * the top rotation and the animation time are eased toward the received values.
 */
using UnityEngine;

class TurretDataReceiver : INetworkDataReceiver
{
    /// <summary>
    /// Multiplied by Time.deltaTime to give the blend factor. At 60 fps that is about 0.5, closing
    /// half the gap each frame. At 30 fps or slower it reaches 1 and snaps, because Slerp and Lerp
    /// clamp the factor.
    /// </summary>
    const float lerpSpeed = 30f;

    Transform axisY;
    Quaternion rotationY;

    Quaternion rotation;

    Animator animator;
    float normalizedTimeBase;
    int nameHashLayerBase;

    /// <summary>
    /// Locally eased copy of normalizedTimeBase that Update passes to the animator.
    /// </summary>
    float smoothNormalizedTimeBase;

    Vector3 position;

    //-----------------------------------------------------
    protected override void Start()
    {
        base.Start();

        axisY = Utils3D.FindTransformByName(transform, "Dummy_top");
        animator = GetComponent<Animator>();
    }

    //------------------------------------------------------
    void Update()
    {
        if (view != null && !view.isMine && uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            if (cachedTransform != null)
            {
                cachedTransform.position = position;
                cachedTransform.rotation = rotation;
            }

            if (axisY != null)
            {
                axisY.rotation = Quaternion.Slerp(axisY.rotation, rotationY, lerpSpeed * Time.deltaTime);
            }

            if (animator != null)
            {
                smoothNormalizedTimeBase = Mathf.Lerp(smoothNormalizedTimeBase, normalizedTimeBase, lerpSpeed * Time.deltaTime);

                // Replays the received state on layer 0 at the smoothed time every frame, so the
                // remote animation follows the owner's instead of running on its own.
                animator.Play(nameHashLayerBase, 0, smoothNormalizedTimeBase);
            }
        }
    }

    //------------------------------------------------------
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    void uLink_OnSerializeNetworkView(uLink.BitStream stream, uLink.NetworkMessageInfo info)
    {
        if (stream.isWriting)
        {
            if (cachedTransform != null)
            {
                position = cachedTransform.position;
                rotation = cachedTransform.rotation;
            }

            if (axisY != null)
            {
                rotationY = axisY.rotation;
            }

            if (animator != null)
            {
                AnimatorStateInfo animatorInfo = animator.GetCurrentAnimatorStateInfo(0);
                nameHashLayerBase = animatorInfo.nameHash;
                normalizedTimeBase = animatorInfo.normalizedTime;
            }

            stream.WriteVector3(position);
            // Only the yaw is sent, and the reader rebuilds the rotation from it with zero pitch
            // and roll. The reads below must follow this exact write order.
            stream.WriteSingle(rotation.eulerAngles.y);
            stream.WriteQuaternion(rotationY);
            stream.WriteInt32(nameHashLayerBase);
            stream.WriteSingle(normalizedTimeBase);
        }
        else
        {
            position = stream.ReadVector3();
            rotation = Quaternion.Euler(0, stream.ReadSingle(), 0);
            rotationY = stream.ReadQuaternion();
            nameHashLayerBase = stream.ReadInt32();
            normalizedTimeBase = stream.ReadSingle();
        }
    }

    //------------------------------------------------
    public override uLink.NetworkStateSynchronization GetStateSyncMode()
    {
        return uLink.NetworkStateSynchronization.Periodic;
    }
}
