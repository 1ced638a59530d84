/*
 * Runs weapon firing on the hand animator layer (layer 1). While attack input is held and the fire
 * interval has elapsed, Update asks IAmmoManager for a bullet and keeps the animator trigger bool
 * set. A null bullet switches to reloading, which waits until CurrentCapacity rises again.
 * CreateFx spawns the muzzle fire and shell effects named by the ammo config, and audio sources
 * inside the fire effect supply the main and tail sounds. When shooting stops, PlaySoundTail plays
 * the tail for TAIL_SOUND_DURATION with the fire effect hidden, then either finishes the reload
 * cycle or ends the behaviour by returning false.
 */
using UnityEngine;
using Assets.Scripts.CommonServerData.Entries;

class AttackBehaviour : IBehaviour
{
    public enum AnimType
    {
        Shoot,
        ShootAngry,
        ShootSlow,
        Shoot2
    }

    /// <summary>
    /// Seconds the tail sound runs after shooting stops, before PlaySoundTail finishes the reload
    /// or ends the behaviour.
    /// </summary>
    const float TAIL_SOUND_DURATION = 0.85f;

    protected UserInputManager inputManager;
    protected float lastShoot;
    protected AnimType animType;
    protected FxManager fxManager;

    BaseFxBehaviour fire;
    BaseFxBehaviour shell;
    protected int ammoId;

    protected bool isReloading;
    protected AppConfig config;

    AudioSource soundTail;
    AudioSource soundMain;

    bool playSoundTail;
    bool finishShooting;
    /// <summary>
    /// Time the current burst started. PlaySoundTail waits threshold seconds past it before
    /// starting the tail.
    /// </summary>
    float startShoot;

    protected bool vibrate = false;

    public AttackBehaviour(UserInputManager inputManager, AnimType animType, FxManager fxManager, AppConfig cfg)
    {
        this.inputManager = inputManager;
        this.animType = animType;
        this.fxManager = fxManager;
        this.config = cfg;
    }

    protected string GetState()
    {
        // Produces a full layer path such as "Hand Layer.Shoot", which is the form
        // AnimatorStateInfo.IsName matches against.
        return string.Format("Hand Layer.{0}", GetTrigger());
    }

    protected virtual string GetTrigger()
    {
        switch (animType)
        {
            case AnimType.Shoot:
                return "Shoot";
            case AnimType.ShootAngry:
                return "ShootAngry";
            // ShootSlow and Shoot2 yield an empty trigger here unless a subclass overrides
            // GetTrigger.
            default:
                return string.Empty;
        }
    }

    public override BehaviourType Type
    {
        get
        {
            return BehaviourType.Attack;
        }
    }

    public override void Create(Entity owner)
    {
        base.Create(owner);
        var ent = GetOwner();
        // Effects are built only when the magazine holds ammo. A behaviour created with an empty
        // magazine starts without fire or shell effects.
        if (ent != null && fxManager != null && ent.RpgData != null && ent.RpgData.CurrentCapacity > 0)
        {
            CreateFx(ent);
        }
    }

    protected virtual void CreateFx(Entity ent)
    {
        var weaponBeh = ent.FindBehaviour(BehaviourType.Weapon) as WeaponBehaviour;
        if (weaponBeh != null)
        {
            // Both stay -1 when the config, person or ammo description is missing, and ammoId then
            // keeps its previous value.
            int fxFire = -1;
            int fxShell = -1;
            PersonsConfig conf = ent.Config;
            if (conf != null)
            {
                var persDesc = conf.GetPersonDesc(ent.RpgData.PersonType);
                if (persDesc != null)
                {
                    var ammoDesc = conf.GetAmmoDesc(ent.RpgData.AmmoId);
                    if (ammoDesc != null)
                    {
                        fxFire = ammoDesc.fireFx;
                        fxShell = ammoDesc.shellFx;
                        this.ammoId = ammoDesc.id;
                    }
                }
            }

            if (fxManager != null && fxManager.Config != null)
            {
                var fxDescFire = fxManager.Config.Get(fxFire);
                if (fxDescFire != null)
                {
                    var ownerTransform = Utils3D.FindTransformByName(weaponBeh.Attacker, fxDescFire.Parent);
                    if (ownerTransform != null)
                    {
                        Vector3 pos = Vector3.zero;
                        Quaternion rot = Quaternion.identity;

                        // World-placed fire is spawned at the mount's current pose with no owner,
                        // so it does not follow the weapon. Otherwise it is parented to the mount
                        // and given zero position and identity rotation.
                        if (fxDescFire.Placement == PlacementType.World)
                        {
                            pos = ownerTransform.position;
                            rot = ownerTransform.rotation;
                        }

                        fire = fxManager.Create(new FxDescInstance()
                        {
                            Owner = fxDescFire.Placement == PlacementType.World ? null : ownerTransform,
                            Name = fxDescFire.Name,
                            Time = fxDescFire.Time,
                            CastorID = ent.RpgData.ViewID,
    
                            FxId = fxDescFire.Id,

                            Position = pos,
                            Rotation = rot
                        });
                    }
                }

                var fxDescShell = fxManager.Config.Get(fxShell);
                if (fxDescShell != null)
                {
                    var shellTransform = Utils3D.FindTransformByName(weaponBeh.Attacker, fxDescShell.Parent);
                    shell = fxManager.Create(new FxDescInstance()
                    {
                        Owner = shellTransform,
                        Name = fxDescShell.Name,
                        Time = fxDescShell.Time,
                        CastorID = ent.RpgData.ViewID,

                        FxId = fxDescShell.Id
                    });
                }
            }
        }

        // Runs even when no weapon behaviour is found, so every call re-arms vibration and
        // restarts the burst timer.
        Vibrate();
        startShoot = Time.time;
    }

    /// <summary>
    /// The vibrate flag makes this play at most once until Update or a reload clears it. Only
    /// machinegunners get a vibration pattern, but the flag is set for every person type.
    /// </summary>
    protected virtual void Vibrate()
    {
        if (!vibrate)
        {
            var type = owner.RpgData.PersonType;
            switch (type)
            {
                case PersonType.Machinegunner:
                    VibrationManager.Instance.Play(83);
                    break;
            }
            vibrate = true;
        }
    }

    protected override bool CanInterrupt(BehaviourType reason)
    {
        return true;
    }

    public override bool Update()
    {
        Entity ent = GetOwner();
        if (ent == null || ent.RpgData == null)
            return false;
        var animator = ent.Animator;
        if (animator == null)
            return false;

        if (inputManager == null || isInterruped)
            return false;

        ent.RpgData.IsHandLayerActive = true;
        if (!isReloading)
        {
            if (!inputManager.CanAttack)
            {
                // Attack released: if the shoot animation is still playing it is stopped now.
                // Otherwise the burst is marked finished so the tail can start.
                var state = animator.GetCurrentAnimatorStateInfo(Layer);
                if (state.IsName(GetState()))
                {
                    VibrationManager.Instance.Stop();
                    animator.SetBool(GetTrigger(), false);
                    vibrate = false;
                }
                else
                {
                    finishShooting = true;
                }
            }
            else
            {
                // RateOfFire is in milliseconds. For example, a value of 100 allows one bullet
                // every 0.1 seconds.
                if (Time.time - lastShoot > ent.RpgData.RateOfFire / 1000f)
                {
                    // A new shot while the tail is playing restarts the main sound and cancels the
                    // tail, so a quick re-press continues the burst.
                    if (playSoundTail)
                    {
                        if (soundMain != null)
                        {
                            soundMain.volume = config.Settings.SoundValue;
                            soundMain.Play();
                        }
                        startShoot = Time.time;
                        PlayTailSound(false);
                        finishShooting = false;
                        isPlayed = false;
                    }

                    var bullet = IAmmoManager.Instance.CreateAmmo(ent, ammoId, false, ent.RpgData.PersonType);
                    // A null bullet stops vibration, starts reloading and finishes the burst.
                    if (bullet == null)
                    {
                        VibrationManager.Instance.Stop();
                        isReloading = true;
                        finishShooting = true;
                    }
                    else
                        Vibrate();

                    lastShoot = Time.time;
                }
                // Keeps the shoot animation running only while not reloading.
                animator.SetBool(GetTrigger(), !isReloading);
            }

            if (CheckCompleted(GetState()))
            {
                finishShooting = true;
            }
        }
        else
        {
            // Reloading ends once capacity is back above zero. Effects are rebuilt only if attack
            // is still held; otherwise the behaviour ends here.
            if (ent.RpgData.CurrentCapacity > 0)
            {
                isReloading = false;
                if (inputManager.CanAttack)
                {
                    vibrate = false;
                    CreateFx(ent);
                    isPlayed = false;
                }
                else
                    return false;
            }
        }

        return PlaySoundTail();
    }

    /// <summary>
    /// Minimum seconds between startShoot and the start of the tail sound.
    /// </summary>
    const float threshold = 0.05f;

    bool PlaySoundTail()
    {
        if (finishShooting && Time.time - startShoot > threshold)
        {
            // On the first call after finishing, the shell effect is destroyed, the tail starts
            // and its timer is zeroed. Later calls add frame time to the timer.
            if (!playSoundTail)
            {
                if (fxManager != null && shell != null)
                    fxManager.Destroy(shell);

                PlayTailSound(true);
                finishTime = 0f;
            }
            else
            {
                finishTime += Time.deltaTime;
                // After 0.85 s of tail, a reload in progress gets its end-of-shooting cleanup. A
                // plain release instead returns false, which ends the behaviour.
                if (finishTime > TAIL_SOUND_DURATION)
                {
                    if (isReloading)
                    {
                        OnFinishShooting();
                    }
                    else
                        return false;
                }
            }
        }
        return true;
    }

    void GetAudioSources()
    {
        if (fire != null && fire.Transform != null)
        {
            if (soundMain == null)
            {
                // GetComponentsInChildren returns sources in hierarchy order, so the first becomes
                // the main sound and the second, if present, the tail. With only one source the
                // tail stays null.
                var sources = fire.Transform.GetComponentsInChildren<AudioSource>();
                if (sources.Length > 0)
                {
                    soundMain = sources[0];
                }
            }
            if (soundTail == null)
            {
                var sources = fire.Transform.GetComponentsInChildren<AudioSource>();
                if (sources.Length > 1)
                {
                    soundTail = sources[1];
                }
            }
        }
    }

    void PlayTailSound(bool enable)
    {
        GetAudioSources();

        // The fire effect is hidden while the tail plays and shown again when the tail is switched
        // off.
        playSoundTail = enable;
        if (enable)
        {
            if (soundMain != null)
                soundMain.Stop();
            if (soundTail != null)
            {
                soundTail.volume = config.Settings.SoundValue;
                soundTail.Play();
            }
        }
        if (fire != null)
            fire.SetActive(!enable);
    }

    float finishTime = -1f;

    /// <summary>
    /// Reports magazine capacity through PersonDataReceiver, stops the tail and destroys both
    /// effects. Dispose also runs this cleanup.
    /// </summary>
    void OnFinishShooting()
    {
        var owner = GetOwner();
        if (owner != null)
        {
            var receiver = owner.GetComponent<PersonDataReceiver>();
            if (receiver != null)
            {
                receiver.SendMagazineCapacity();
            }
        }

        PlayTailSound(false);
        finishShooting = false;

        DestroyFx();
    }

    protected virtual void DestroyFx()
    {
        if (fxManager != null)
        {
            fxManager.Destroy(fire);
            fxManager.Destroy(shell);
        }
    }

    /// <summary>
    /// Clears the hand-layer flag and the trigger before cleanup, then tells the input manager that
    /// the attack stopped.
    /// </summary>
    public override void Dispose()
    {
        var owner = GetOwner();
        if (owner != null)
        {
            var animator = owner.Animator;
            if (animator != null)
            {
                owner.RpgData.IsHandLayerActive = false;

                animator.SetBool(GetTrigger(), false);
            }

            OnFinishShooting();
        }

        if (inputManager != null)
            inputManager.OnStopAttack();
        base.Dispose();
    }

    public override int Layer
    {
        get
        {
            return 1;
        }
    }

    /// <summary>
    /// While this behaviour is active, only ExtraAttack is refused.
    /// </summary>
    public override bool CanPlay(BehaviourType state)
    {
        switch (state)
        {
            case BehaviourType.ExtraAttack:
                return false;
        }
        return true;
    }

    public override void OnShowForm(FormType formType)
    {
        switch (formType)
        {
            case FormType.RatingLocation:
            case FormType.RankLocation:
            case FormType.Respawn:
            case FormType.SettingsKeyConfigLocation:
            case FormType.MessageBox:
            case FormType.NotEnough:
            case FormType.LocationCurrencyForm:
            case FormType.RatingTutorial:
            case FormType.LocationDailyQuestForm:
            case FormType.SettingsControlsLocation:
            case FormType.SettingsSoundLocation:
            case FormType.Pause:
            case FormType.PaymentConfirm:
                // Sets the interruption flag that makes Update return false.
                isInterruped = true;
                break;
        }
    }

    public override void OnChatShow()
    {
        isInterruped = true;
    }

    public override void OnTutorialShow()
    {
        isInterruped = true;
    }
}
