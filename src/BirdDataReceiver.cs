/*
 * Keeps a bird object in step across the network. The owning side writes its transform and current
 * animator state on each serialization pass; other sides read them, and Update moves the transform
 * toward the received pose and replays the animation at a smoothed time. Spawn-time Attach reads
 * the attacker's view and a bird id, records the attacker type and either parents the bird to a
 * bone or falls back to the base attach. UpdatePosition snaps the bird in place and restarts the
 * smoothing.
 */
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;


internal class BirdDataReceiver : INetworkDataReceiver
{
    //FOR SMOOTHING
    private const float lerpSpeed = 10.0f;

    private Vector3 position;
    private Quaternion rotation;

    /// <summary>
    /// isDataReceived makes Update ease toward the received pose; isDataUpdated, once set, makes
    /// Update snap straight to it while isDataReceived is clear. Only OnDisable clears both.
    /// </summary>
    private bool isDataReceived;
    private bool isDataUpdated;

    //FOR SYNCHRO ANIMATIONS
    private float normalizedTimeBase;
    private int nameHashLayerBase;

    /// <summary>
    /// Animation time actually played on non-owners; it trails normalizedTimeBase.
    /// </summary>
    private float smoothNormalizedTimeBase;

    /// <summary>
    /// Read in Update, where Rocketeer attackers skip the transform sync.
    /// </summary>
    private PersonType attackerType;

    //COMPONENTS
    private Animator animator;

    public BirdDataReceiver()
    {
    }

    protected override void Start()
    {
        base.Start();

        animator = GetComponent<Animator>();
    }

    public void UpdatePosition(Vector3 position)
    {
        Transform tTransform = Transform;
        if (tTransform != null)
        {
            tTransform.position = position;
        }

        this.position = position;
        // Restarts animation time from 0 and clears isDataReceived, so Update snaps instead of
        // easing until new data arrives.
        smoothNormalizedTimeBase = 0;
        isDataReceived = false;
    }

    void Update()
    {
        if (view != null && !view.isMine)
        {
            Transform t = Transform;
            // For a Rocketeer attacker only the animation is synced; the transform is left
            // untouched.
            if (t != null && attackerType != PersonType.Rocketeer)
            {
                if (isDataReceived)
                {
                    // With lerpSpeed 10 and a 60 fps frame of about 0.0167 s, each frame closes
                    // about 17% of the remaining gap, so the bird eases rather than jumps.
                    t.position = Vector3.Lerp(t.position, position, lerpSpeed * Time.deltaTime);
                    t.rotation = Quaternion.Slerp(t.rotation, rotation, lerpSpeed * Time.deltaTime);
                }
                else if (isDataUpdated)
                {
                    t.position = position;
                    t.rotation = rotation;
                }
            }

            if (animator != null)
            {
                smoothNormalizedTimeBase = Mathf.Lerp(smoothNormalizedTimeBase, normalizedTimeBase, lerpSpeed*Time.deltaTime);
                // Replays the received state on layer 0 at the smoothed time every frame.
                animator.Play(nameHashLayerBase, 0, smoothNormalizedTimeBase);
            }
        }
    }

    /// <summary>
    /// Writing and reading must keep the same field order: position, rotation, state hash,
    /// normalized time.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    void uLink_OnSerializeNetworkView(uLink.BitStream stream, uLink.NetworkMessageInfo info)
    {
        if (stream.isWriting)
        {
            Transform cache = Transform;
            if (cache != null)
            {
                position = cache.position;
                rotation = cache.rotation;
            }

            if (animator != null)
            {
                AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);

                nameHashLayerBase = state.nameHash;
                normalizedTimeBase = state.normalizedTime;
            }

            stream.WriteVector3(position);
            stream.WriteQuaternion(rotation);

            stream.WriteInt32(nameHashLayerBase);
            stream.WriteSingle(normalizedTimeBase);
        }
        else
        {
            position = stream.ReadVector3();
            rotation = stream.ReadQuaternion();

            nameHashLayerBase = stream.ReadInt32();
            normalizedTimeBase = stream.ReadSingle();
            
            isDataReceived = true;
            isDataUpdated = true;
        }
    }


    //NETWORK' STUFF
    protected override void Attach(uLink.NetworkMessageInfo info)
    {
        if (info != null && info.networkView != null && info.networkView.initialData != null)
        {
            uLink.NetworkViewID viewId = info.networkView.initialData.ReadNetworkViewID();
            uLink.NetworkView networkView = uLink.NetworkView.Find(viewId);

            // The bird id is read whether or not the view is found, so the read order always
            // matches the writer.
            int birdId = info.networkView.initialData.ReadInt32();

            if (networkView != null)
            {
                PersonDataReceiver pAttackerDataReceiver = networkView.GetComponent<PersonDataReceiver>();
                if (pAttackerDataReceiver != null)
                {
                    attackerType = pAttackerDataReceiver.PersonType;
                }
                else
                {
                    // Turret attackers count as Plasmagun; with neither component the type keeps
                    // its current value.
                    TurretDataReceiver tAttackerDataReceiver = networkView.GetComponent<TurretDataReceiver>();
                    if (tAttackerDataReceiver != null)
                    {
                        attackerType = PersonType.Plasmagun;
                    }
                }

                var config = PersonConfig;
                if (config != null)
                {
                    var desc = config.GetBirdDesc(birdId);
                    if (desc != null)
                    {
                        var parent = desc.parent;
                        var placement = desc.placement;

                        var parentTransform = Utils3D.FindTransformByName(networkView.transform, parent);
                        // Only Local birds parent to a bone; any other placement, or a missing
                        // bone, falls back to the base attach.
                        if (parentTransform != null && placement == PlacementType.Local)
                        {
                            transform.parent = parentTransform.transform;

                            transform.localPosition = Vector3.zero;
                            // Local birds are tipped 90 degrees about X relative to the bone.
                            transform.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));
                        }
                        else
                        {
                            base.Attach(info);
                        }
                    }
                }
            }
        }
    }
    //END NETWORK' STUFF

    public override uLink.NetworkStateSynchronization GetStateSyncMode()
    {
        // A lost update is simply superseded by the next one.
        return uLink.NetworkStateSynchronization.Unreliable;
    }

    private void OnDisable()
    {
        // Clears both flags so a reused bird neither eases toward nor snaps to a stale pose when
        // re-enabled.
        isDataReceived = false;
        isDataUpdated = false;
    }
}
