/*
 * Runs one visual effect, set up either from a network instantiate (Initialize) or locally
 * (Create/Activate), and replays its Animator state on remote copies. Activate reads an FxDesc
 * from the shared effect config, places the object in the world or on an attacker bone, and starts
 * a sound chosen by the effect's behaviour. When state sync is on, the owner's
 * uLink_OnSerializeNetworkView samples the Animator, transform and RPG data into fields and writes
 * them. Remote copies read the same fields, and Update applies them to the Animator, ray target,
 * position, rotation and particle visibility. The write and read orders must match field for
 * field, including the extras chosen by behaviour type.
 */
using System.Collections.Generic;
using System.Reflection;
using uLink;
using UnityEngine;

/// <summary>
/// Inherits view caching, the lazy shared-config properties and the activation and attach hooks
/// from INetworkDataReceiver.
/// </summary>
class EffectDataReceiver : INetworkDataReceiver
{
    /// <summary>
    /// Volume change per second for the loop sound; at 2.0 a fade from 0 to 1 takes half a second.
    /// </summary>
    private const float VOLUME_SPEED = 2.0f;
    /// <summary>
    /// Multiplied by deltaTime to give a lerp factor; at 60 fps this is about 0.167, so each frame
    /// closes about a sixth of the gap to the received value.
    /// </summary>
    private const float lerpSpeed = 10.0f;

    /// <summary>
    /// Active duration taken from FxDesc.Time; a negative value makes Update skip the lifetime
    /// check, so the effect stays until Deactivate.
    /// </summary>
    private float timeToLive;
    private float destroyTime;
    /// <summary>
    /// Seconds counted in Update on remote copies; reset to zero by Activate and OnFinish.
    /// </summary>
    private float elapsed;

    private Animator animator;

    /// <summary>
    /// When false, serialization returns at once and GetStateSyncMode reports Off.
    /// </summary>
    bool syncStates;
    /// <summary>
    /// Copy of the FxDesc state list; only entries named "shot", "level" or "upgrade" are sent or
    /// applied, and others are ignored.
    /// </summary>
    List<MecanimStateDesc> mecanimState = new List<MecanimStateDesc>();

    Transform transformNode;
    /// <summary>
    /// Owner's world position; it is sent only for FireTargetMovable and then copied onto the
    /// remote transform every frame.
    /// </summary>
    Vector3 position;

    /// <summary>
    /// Layer-0 state time and state hash, sampled by the owner and received by remote copies.
    /// </summary>
    float normalizedTimeBase;
    int nameHashLayerBase;

    /// <summary>
    /// Remote-side smoothed copy of normalizedTimeBase, so the playhead moves toward the received
    /// time instead of jumping.
    /// </summary>
    float smoothNormalizedTimeBase;

    /// <summary>
    /// isVisible is what this copy currently shows; visibility is the flag last read from fxRpg or
    /// the stream. Update acts only when the two differ.
    /// </summary>
    bool isVisible=true;
    bool visibility = true;

    /// <summary>
    /// Animator floats for the "shot", "level" and "upgrade" states, carried across the network.
    /// </summary>
    float mecanimShoot;
    float mecanimLevel;
    float mecanimUp;

    /// <summary>
    /// Offset from the effect's position to the PlasmaRay target node.
    /// </summary>
    Vector3 rayDirection;

    FxBehaviour type;
    EntityRpgData fxRpg;
    ParticleSystem[] particles;

    Quaternion rotation;

    /// <summary>
    /// Index turned into a child object name by Utils3D.IndexToSoundObjName; -1 means no child
    /// sound.
    /// </summary>
    int soundSourceId = -1;

    /// <summary>
    /// Set only in Initialize; remote Update and serialization both require it.
    /// </summary>
    bool isOnline = false;
    int ammoUpgrade;
    bool hasUpgrade = false;
    AudioSource audioSource;
    /// <summary>
    /// True once the start sound has played for the current burst; cleared when "shot" drops to
    /// zero, so the next burst plays it again.
    /// </summary>
    bool playStartSound;

    int boneId;
    /// <summary>
    /// Set by ActivateActor for ShotFx so the shot sound plays on the next Update, one frame late.
    /// </summary>
    bool playSoundInNextFrame;

    /// <summary>
    /// base.Start runs first so view, cachedTransform and the shared data object are ready.
    /// Particles, including inactive children, are gathered only for ShotFx and PlasmaRay, the only
    /// types that stop or clear them.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        animator = GetComponent<Animator>();

        if (type == FxBehaviour.ShotFx || type == FxBehaviour.PlasmaRay)
            particles = GetComponentsInChildren<ParticleSystem>(true);
    }

    /// <summary>
    /// Entry point for a network-created copy. It stores the upgrade and bone values, then looks up
    /// the FxDesc by id. World placement parents the object under the NetworkInstances object
    /// through the base Attach(info); any other placement uses the attacker bone. It then calls the
    /// four-argument Initialize with online set to true. If FxConfig or the FxDesc is missing, only
    /// the three stored fields change.
    /// </summary>
    public void Initialize(GameObject attacker, int id, int boneId, int ammoUpgrade, bool hasUpgrade, uLink.NetworkMessageInfo info)
    {
        this.ammoUpgrade = ammoUpgrade;
        this.hasUpgrade = hasUpgrade;
        this.boneId = boneId;

        if (FxConfig != null)
        {
            FxDesc fx = FxConfig.Get(id);
            if (fx != null)
            {
                if(fx.Placement == PlacementType.World)
                {
                    Attach(info);
                }
                else
                {
                    Attach(attacker, fx);
                }

                Initialize(fx, null, fx.SyncAnimation, true);
            }
        }
    }

    /// <summary>
    /// boneId is used only when it lies in 0..bones.Count-1. With two bones, boneId 1 picks
    /// bones[1], while 2 or -1 fall back to fx.Parent.
    /// </summary>
    void Attach(GameObject attacker, FxDesc fx)
    {
        if (attacker != null && fx != null)
        {
            Transform parent = null;
            if (fx.bones.Count > boneId && boneId>-1)
            {
                parent = Utils3D.FindTransformByName(attacker.transform, fx.bones[boneId]);
            }
            else
            {
                parent = Utils3D.FindTransformByName(attacker.transform, fx.Parent);
            }
            // A found parent snaps the effect to its origin with no local rotation; if no parent
            // is found, the transform is left as it was.
            if (parent != null)
            {
                transform.parent = parent.transform;
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
            }
        }
    }

    public void Initialize(FxDesc fx, EntityRpgData fxRpg, bool syncStates, bool isOnline)
    {
        this.fxRpg = fxRpg;
        if (fx != null)
        {
            // Clearing first avoids duplicate states when the same object is initialized again.
            mecanimState.Clear();
            for (int i = 0; i < fx.states.Count; i++)
            {
                mecanimState.Add(fx.states[i]);
            }
            this.syncStates = syncStates;
        }

        // type and syncStates must be set before ActivateActor, because the base applies
        // GetStateSyncMode and the override branches on type.
        type = fx.Behaviour;
        if (type == FxBehaviour.PlasmaRay)
        {
            // The PlasmaRay target child must be named "main_target"; if it is absent,
            // transformNode stays null and ray targeting is skipped.
            transformNode = Utils3D.FindTransformByName(transform, "main_target");
        }

        //Message needed in OnSerializeNetworkView
        this.isOnline = isOnline;

        ActivateActor();
    }

    public override void ActivateActor()
    {
        // The base enables this component, the sound controller, the Animator and the
        // AudioSources, and applies the sync mode.
        base.ActivateActor();

        //Скриптом, обнуляем положения дочернего target, для дальнейшей интерполации
        if (type == FxBehaviour.PlasmaRay && transformNode != null)
        {
            transformNode.localPosition = Vector3.zero;

            // Particles left from an earlier activation are wiped so the ray does not show an old
            // trail.
            if (particles != null)
            {
                for (int k = 0; k < particles.Length; k++)
                {
                    particles[k].Clear();
                }
            }
        }

        // задержка на одну итерацию, чтобы синхронизировался destroyTime
        if(type == FxBehaviour.ShotFx)
        {
            playSoundInNextFrame = true;
        }
    }

    /// <summary>
    /// Does the same as Activate.
    /// </summary>
    public virtual void Create(GameObject attacker, int fxId, Vector3 position, Quaternion rotation, int ammoUpgrade, int soundSourceId)
    {
        Activate(attacker, fxId, position, rotation, ammoUpgrade, soundSourceId);
    }

    /// <summary>
    /// Resets the lifetime from the FxDesc, places or attaches the object, activates it and starts
    /// a sound. Flame and PlasmaRay use the start and loop sounds, ShotFx plays a random source on
    /// itself, and other types play on the child named from soundSourceId when it is 0 or more.
    /// </summary>
    public virtual void Activate(GameObject attacker, int fxId, Vector3 position, Quaternion rotation, int ammoUpgrade, int soundSourceId)
    {
        if (FxConfig != null)
        {
            FxDesc fx = FxConfig.Get(fxId);
            if (fx != null)
            {
                timeToLive = fx.Time;
                elapsed = 0.0f;
                destroyTime = fx.DestroyTime;
                this.ammoUpgrade = ammoUpgrade;

                this.soundSourceId = soundSourceId;

                if (fx.Placement == PlacementType.World)
                {
                    transform.position = position;
                    transform.rotation = rotation;
                }
                else
                {
                    Attach(attacker, fx);
                }

                // Local scale is set to one, so an effect attached to a bone takes on the bone's
                // scale.
                transform.localScale = Vector3.one;
                gameObject.SetActive(true);

                if (fx.Behaviour == FxBehaviour.Flame || fx.Behaviour == FxBehaviour.PlasmaRay)
                {
                    PlayStartSound();
                }
                else if (fx.Behaviour == FxBehaviour.ShotFx)
                {
                    PlayRandomSound(transform);
                }
                else if (soundSourceId >= 0)
                {
                    Transform soundObj = Utils3D.FindTransformByName(transform, Utils3D.IndexToSoundObjName(soundSourceId));
                    if (soundObj != null)
                    {
                        PlayRandomSound(soundObj);
                    }
                }                
            }
        }
    }

    /// <summary>
    /// Chooses one AudioSource on soundObj at random; the int form of Random.Range excludes its
    /// upper bound, so three sources give index 0, 1 or 2. If the chosen source has no clip,
    /// nothing plays and no other source is tried.
    /// </summary>
    private void PlayRandomSound(Transform soundObj)
    {
        if (soundObj != null && MainConfig != null)
        {
            AudioSource[] sources = soundObj.GetComponents<AudioSource>();
            if (sources.Length > 0)
            {
                int index = Random.Range(0, sources.Length);
                AudioSource audio = sources[index];
                if (audio.clip != null)
                {
                    audio.volume = MainConfig.Settings.SoundValue;
                    audio.enabled = true;
                    audio.Play();
                }
            }
        }
    }

    /// <summary>
    /// The AudioSource returned by GetComponent is the loop: it is enabled and set to volume 0 so
    /// IncreaseSound can fade it in. A random other source plays once at the settings volume.
    /// playStartSound stops Update from starting this again every frame.
    /// </summary>
    private void PlayStartSound()
    {
        if(audioSource==null)
        {
            audioSource = GetComponent<AudioSource>();
        }
        
        if (audioSource != null)
        {
            audioSource.enabled = true;

            AudioSource audio = GetRandomStartSound();
            if (audio != null)
            {
                if (MainConfig != null)
                {
                    audio.volume = MainConfig.Settings.SoundValue;
                }

                audio.Play();                
            }

            audioSource.volume = 0f;

            playStartSound = true;
        }
    }
    
    /// <summary>
    /// The random index starts at 1, skipping index 0. With three sources it returns index 1 or 2;
    /// with one source or none it returns null.
    /// </summary>
    private AudioSource GetRandomStartSound()
    {        
        AudioSource[] audios = GetComponents<AudioSource>();        
        if (audios.Length > 1)
        {
            int index = Random.Range(1, audios.Length);

            if (MainConfig != null)
            {
                audios[index].volume = MainConfig.Settings.SoundValue;
            }

            return audios[index];
        }
        
        return null;
    }

    public virtual void Deactivate()
    {
        OnFinish();
    }

    /// <summary>
    /// Deactivating the game object stops Update; elapsed is reset so the next Activate starts
    /// counting from zero.
    /// </summary>
    private void OnFinish()
    {
        gameObject.SetActive(false);
        elapsed = 0.0f;
    }

    /// <summary>
    /// Raises the loop volume by VOLUME_SPEED per second, capped at the settings volume. At 60 fps
    /// with a setting of 0.5, each frame adds about 0.033, reaching the cap in about 15 frames.
    /// </summary>
    protected void IncreaseSound()
    {
        if (audioSource != null && MainConfig != null)
        {
            audioSource.volume += VOLUME_SPEED * Time.deltaTime;
            audioSource.volume = Mathf.Min(audioSource.volume, MainConfig.Settings.SoundValue);
        }
    }

    /// <summary>
    /// Lowers the volume at the same rate, with a floor of 0.
    /// </summary>
    protected void DecreaseSound()
    {
        if (audioSource != null)
        {
            audioSource.volume -= VOLUME_SPEED * Time.deltaTime;
            audioSource.volume = Mathf.Max(audioSource.volume, 0f);
        }
    }

    void Update()
    {
        // Replication is applied only on a copy this peer does not own, while connected and set
        // online through Initialize.
        if (view != null && !view.isMine && uLink.Network.status == uLink.NetworkStatus.Connected && isOnline)
        {
          if(hasUpgrade && animator != null)
            {
                float ammoUpgradeValue = Mathf.Min(1, ammoUpgrade / 4);
                animator.SetFloat("upgrade", ammoUpgradeValue);
            }
            if (animator != null && syncStates)
            {
                // Example: smoothed 0.2, received 0.8, factor 0.167; the new value is 0.2 + 0.6 ×
                // 0.167 = 0.3.
                smoothNormalizedTimeBase = Mathf.Lerp(smoothNormalizedTimeBase, normalizedTimeBase, lerpSpeed * Time.deltaTime);

                // Forces the received state on layer 0 at the smoothed time every frame, so the
                // remote Animator follows the owner rather than its own transitions.
                animator.Play(nameHashLayerBase, 0, smoothNormalizedTimeBase);

                if (mecanimState.Count > 0)
                {
                    for (int i = 0; i < mecanimState.Count; i++)
                    {
                        MecanimStateDesc state = mecanimState[i];
                        if (state == null)
                            continue;

                        switch (state.Name)
                        {
                            case "shot":
                                animator.SetFloat(state.Name, mecanimShoot);
                                break;
                            case "level":
                                animator.SetFloat(state.Name, mecanimLevel);
                                break;
                            case "upgrade":
                                animator.SetFloat(state.Name, mecanimUp);
                                break;
                        }
                    }
                }

                // The Transform property fills cachedTransform if Start has not run yet.
                Transform self = Transform;

                //Перемещения target-а, для огнемета,
                if (type == FxBehaviour.PlasmaRay || type == FxBehaviour.Flame)
                {
                    if (type == FxBehaviour.PlasmaRay && transformNode != null && self!=null)
                    {
                        transformNode.position = self.position + rayDirection;
                    }

                    // The loop sound follows the "shot" float. A positive value plays the start
                    // sound once and fades the loop in; zero or below fades it out and re-arms the
                    // start sound.
                    if(mecanimShoot>0)
                    {
                        if(!playStartSound)
                            PlayStartSound();
                        IncreaseSound();
                    }
                    else
                    {
                        DecreaseSound();
                        playStartSound = false;
                    }
                }

                // FireTargetMovable snaps to the received position with no smoothing.
                if (type == FxBehaviour.FireTargetMovable && self != null)
                {
                    self.position = position;
                }

                if (type == FxBehaviour.ShotFx)
                {
                    // ShotFx rotation is smoothed toward the received rotation with the same
                    // factor as the Animator time.
                    self.rotation = Quaternion.Slerp(self.rotation, rotation, lerpSpeed * Time.deltaTime);

                    // If the owner reports the effect hidden while it is shown, the particles are
                    // stopped and cleared. If the owner reports it visible again, ShowFxHack only
                    // resets the flag.
                    if (isVisible)
                    {
                        if (!visibility)
                        {
                            HideFxHack();
                        }
                    }
                    else
                    {
                        if (visibility)
                        {
                            ShowFxHack();
                        }
                    }
                }
            }

            // Returning here also skips the delayed shot sound below for this frame.
            if (timeToLive < 0)
            {
                return;
            }

            elapsed += Time.deltaTime;
            // Example: Time 1.5 and DestroyTime 0.5 finish the effect on the first frame where
            // elapsed passes 2.0.
            if (elapsed > timeToLive + destroyTime)
            {
                OnFinish();
            }
        }

        // This runs for owned and remote copies alike, one frame after ActivateActor set the flag.
        if (playSoundInNextFrame)
        {
            PlayRandomSound(transform);
            playSoundInNextFrame = false;
        }
    }

    /// <summary>
    /// uLink calls this by name on every state-sync tick; the owner writes and other peers read.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    void uLink_OnSerializeNetworkView(uLink.BitStream stream, uLink.NetworkMessageInfo info)
    {
        // Both ends must agree on these flags and on type, or the reader would take values from
        // the wrong positions in the stream.
        if(!syncStates || !isOnline)
        {
            return;
        }

        if (stream.isWriting)
        {
            if (animator != null)
            {
                // Layer 0 is sampled here, matching the layer that Update replays on remote
                // copies.
                AnimatorStateInfo asi = animator.GetCurrentAnimatorStateInfo(0);

                nameHashLayerBase = asi.nameHash;
                normalizedTimeBase = asi.normalizedTime;

                if(mecanimState.Count > 0)
                {
                    for (int i = 0; i < mecanimState.Count; i++)
                    {
                        MecanimStateDesc state = mecanimState[i];
                        if (state == null)
                            continue;

                        switch (state.Name)
                        {
                            case "shot":
                                mecanimShoot = animator.GetFloat(state.Name);
                                break;
                            case "level":
                                mecanimLevel = animator.GetFloat(state.Name);
                                break;
                            case "upgrade":
                                mecanimUp = animator.GetFloat(state.Name);
                                break;
                        }
                    }
                }
            }

            // cachedTransform is null until Start runs; if so, the last position and rotation are
            // sent again.
            if (cachedTransform != null)
            {
                position = cachedTransform.position;
                rotation = cachedTransform.rotation;
            }

            // fxRpg is null on the network Initialize path, so visibility and rayDirection keep
            // their previous values there.
            if (fxRpg != null)
            {
                visibility = fxRpg.IsVisible;
                rayDirection = fxRpg.RayDirection;
            }

            // Order: state hash, normalized time, the three floats, then a Vector3 for PlasmaRay,
            // a Vector3 for FireTargetMovable, or a bool and Quaternion for ShotFx.
            stream.WriteInt32(nameHashLayerBase);
            stream.WriteSingle(normalizedTimeBase);

            stream.WriteSingle(mecanimShoot);
            stream.WriteSingle(mecanimLevel);
            stream.WriteSingle(mecanimUp);

            //Дополнительный сигнал от плазмы
            if (type == FxBehaviour.PlasmaRay)
            {
                stream.WriteVector3(rayDirection);
            }

            if (type == FxBehaviour.FireTargetMovable)
            {
                stream.WriteVector3(position);
            }

            if (type == FxBehaviour.ShotFx)
            {
                stream.WriteBoolean(visibility);
                stream.WriteQuaternion(rotation);
            }
        }
        else
        {
            // Reads in exactly the write order; only fields are set here, and Update applies them.
            nameHashLayerBase = stream.ReadInt32();
            normalizedTimeBase = stream.ReadSingle();

            mecanimShoot = stream.ReadSingle();
            mecanimLevel = stream.ReadSingle();
            mecanimUp = stream.ReadSingle();

            //Данные об источнике
            if (type == FxBehaviour.PlasmaRay)
            {
                rayDirection = stream.ReadVector3();
            }

            if (type == FxBehaviour.FireTargetMovable)
            {
                position = stream.ReadVector3();
            }

            if (type == FxBehaviour.ShotFx)
            {
                visibility = stream.ReadBoolean();
                rotation = stream.ReadQuaternion();
            }
        }
    }

    /// <summary>
    /// Stop followed by Clear removes the particles at once instead of letting them fade out.
    /// </summary>
    void HideFxHack()
    {
        for (int k = 0; k < particles.Length; k++)
        {
            ParticleSystem pfx = particles[k];
            if (pfx == null)
                continue;

            pfx.Stop();
            pfx.Clear();
        }

        isVisible = false;
    }

    void ShowFxHack()
    {
        isVisible = true;
    }

    /// <summary>
    /// Unreliable sync fits because every packet carries a full snapshot, so a dropped one is
    /// replaced by the next. ActivateActor applies this mode to the NetworkView.
    /// </summary>
    public override uLink.NetworkStateSynchronization GetStateSyncMode()
    {
        if (syncStates)
        {
            return uLink.NetworkStateSynchronization.Unreliable;
        }
        else
        {
            return uLink.NetworkStateSynchronization.Off;
        }
    }
}
