/*
 * Turns on-screen joystick and touch-pad input into behaviours pushed onto the hero entity. Update
 * polls movement, rotation, attack, jump and aim, then the subclass hooks, and last the single
 * queued action in delayedAction. The isMoving, isRotate, isAttack and isAiming latches stop a
 * behaviour from being pushed again on every frame while its input is held. delayedAction keeps
 * one pending Reload, Attack or ExtraAttack and retries it each frame until it succeeds or is
 * reset to Stand. Input stays off until SetGui supplies the joysticks, and Dispose clears the
 * latches and turns input off again.
 */
using Assets.Scripts.CommonServerData.Entries;
using System;
using System.Collections.Generic;
using UnityEngine;
using uLink;
using Object = UnityEngine.Object;

internal class UserInputManager : IGameManager {

    private EntityManager entityManager;
    protected AppConfig config;
    private BehavioursPool behaviours;
    private FxManager fxManager;
    private Animator animator;

    private IJoystick moveJoystick;
    private IJoystick rotateJoystick;
    private IJoystick shootJoystick;
    private IJoystick jumpJoystick;

    private GameObject joystickGUI;
    
    /// <summary>
    /// Supplied by SetGui. ExtraAttack needs it to be non-null and out of cooldown, and starts it
    /// with the hero's BirdCooldown after pushing the extra attack.
    /// </summary>
    private CooldownController birdCooldown;

    /// <summary>
    /// Each latch is set when its behaviour is pushed and cleared when the input is released or by
    /// the matching OnStop method, so one held touch yields one behaviour.
    /// </summary>
    private bool isMoving;
    private bool isRotate;
    private bool isAttack;
    /// <summary>
    /// Set once the aim behaviour has been pushed outside the lobby; in this class only Dispose
    /// clears it.
    /// </summary>
    private bool isAiming;

    /// <summary>
    /// Cycles 0, 1, 2 to choose the Machinegunner reload animation (Simple, Angry, Spit), then
    /// wraps to 0.
    /// </summary>
    private int reloadCount;
    /// <summary>
    /// Incremented on every pushed attack; its parity switches the Machinegunner between Shoot and
    /// Shoot2.
    /// </summary>
    private int attackCount;

    /// <summary>
    /// False until SetGui runs. It gates move, rotate, attack and jump polling, but not aim,
    /// delayed actions or potions.
    /// </summary>
    private bool enableInput;

    private bool isChatActive;
    private bool isTutorialActive;

    /// <summary>
    /// Stand means nothing is queued. UpdateDelayedAction acts only on ExtraAttack, Reload and
    /// Attack, and a later request overwrites an earlier one.
    /// </summary>
    private BehaviourType delayedAction;

    /// <summary>
    /// Not assigned by the constructor; it only changes through SetInstance.
    /// </summary>
    private static UserInputManager instance = null;

    public static bool LagsOn = false;

    /// <summary>
    /// Stores its dependencies only. Joysticks are bound later by SetGui, so input stays disabled
    /// until then.
    /// </summary>
    public UserInputManager(EntityManager entityManager, BehavioursPool behaviours, ILogger logger, AppConfig config, FxManager fxManager) : base(logger) {
        this.entityManager = entityManager;
        this.behaviours = behaviours;
        this.config = config;
        this.fxManager = fxManager;
    }

    public bool IsChatActive {
        get {
            return isChatActive;
        }
        set {
            isChatActive = value;
        }
    }

    public bool IsTutorialActive
    {
        get { return isTutorialActive; }
        set { isTutorialActive = value; }
    }

    public static UserInputManager Instance {
        get {
            return instance;
        }
    }

    public static void SetInstance(UserInputManager theInstance)
    {
        instance = theInstance;
    }

    /// <summary>
    /// Hides the JoystickGUI object, found by name, at start-up; SetJoystickEnabled shows it later.
    /// If no such object exists, nothing happens.
    /// </summary>
    public override void Start() {

        base.Start();

        joystickGUI = GameObject.Find("JoystickGUI");
        if (joystickGUI != null)
        { joystickGUI.SetActive(false); }
    }
    
    /// <summary>
    /// Binds each joystick that is given and leaves the others null, which makes the matching Need*
    /// checks return false. The touch pad gets a LookTouchPad component added to its GameObject,
    /// linked to the jump joystick, and becomes the rotate joystick.
    /// </summary>
    private void CreateJoysticks(IJoystick ljoystick, IJoystick rjoystick, IJoystick jjoystick, GuiControl touchPad, GuiControl moveTouchPad) {
        if (ljoystick != null) {
            ljoystick.CreateJoystick(Logger, config, false, false);
            moveJoystick = ljoystick;
        }

        if (rjoystick != null) {
            rjoystick.CreateJoystick(Logger, config, false);
            shootJoystick = rjoystick;
        }

        if (jjoystick != null) {
            jjoystick.CreateJoystick(Logger, config, false, true);
            jumpJoystick = jjoystick;
        }

        if (touchPad != null) {            
            var tp = touchPad.gameObject.AddComponent<LookTouchPad>();
            tp.CreateJoystick(Logger, config, true);
            tp.AddJoystick(jjoystick);
            rotateJoystick = tp;
        }
    }    

    /// <summary>
    /// Sets the cooldown and enables input, then binds the joysticks in the same call, so polling
    /// in Update sees both together.
    /// </summary>
    public void SetGui(IJoystick ljoystick, IJoystick rjoystick, IJoystick jjoystick, GuiControl touchPad, GuiControl moveTouchPad, CooldownController birdCooldown) {
        this.birdCooldown = birdCooldown;
        enableInput = true;
        CreateJoysticks(ljoystick, rjoystick, jjoystick, touchPad, moveTouchPad);
    }    
    public IJoystick LJoystick {
        get { return moveJoystick; }
    }

    public IJoystick RJoystick {
        get { return shootJoystick; }
    }

    public IJoystick RotationJoystick {
      get { return rotateJoystick; }
    }

    /// <summary>
    /// True only while the joystick is held and no tutorial is active.
    /// </summary>
    protected virtual bool NeedMove(IJoystick joystick) {
        if (IsTutorialActive)
        {
            return false;
        }

        if (joystick == null) {
            return false;
        }
        return joystick.Touched;
    }

    /// <summary>
    /// Pushes the move behaviour on the first frame that the hero accepts Move. If CanPlay refuses,
    /// isMoving stays false and the push is retried next frame. Releasing the joystick goes through
    /// OnStopMove.
    /// </summary>
    private void UpdateMove() {
        if (enableInput) {
            if (!isMoving) {
                if (NeedMove(moveJoystick)) {
                    if (behaviours != null && entityManager != null) {
                        Entity entity = entityManager.Hero;
                        if (entity != null) {
                            if (entity.CanPlay(BehaviourType.Move)) {
                                entity.PushBehaviour(behaviours.GetMoveBehaviour(this));
                                isMoving = true;
                            }
                        }
                    }
                }
            } else {
                if (!NeedMove(moveJoystick)) {
                    OnStopMove();
                }
            }
        }
    }

    protected virtual bool NeedRotate(IJoystick joystick) {

        if (IsTutorialActive)
        {
            return false;
        }

        if (joystick != null) {
            return joystick.Touched;
        }
        return false;
    }

    /// <summary>
    /// Works like UpdateMove, but it also puts the rotate joystick into aim mode and clears the
    /// latch directly on release.
    /// </summary>
    private void UpdateRotate() {
        if (enableInput) {
            if (!isRotate) {
                if (NeedRotate(rotateJoystick)) {
                    if (entityManager != null) {
                        Entity entity = entityManager.Hero;
                        if (entity != null) {
                            if (entity.CanPlay(BehaviourType.Rotate)) {
                                entity.PushBehaviour(behaviours.GetRotateBehaviour(this, config));
                                if (rotateJoystick != null) {
                                    rotateJoystick.Aim();
                                }
                                isRotate = true;
                            }
                        }
                    }
                }
            } else {
                if (!NeedRotate(rotateJoystick)) {
                    isRotate = false;
                }
            }
        }
    }

    /// <summary>
    /// Returns null during a tutorial, and every caller then skips the push. Machinegunner example:
    /// attackCount 0 gives Shoot, 1 gives Shoot2 and 2 gives Shoot again. forceOneShot is only
    /// passed on to the Rocketeer behaviour. Flamethrower and Plasmagun share the flame behaviour.
    /// </summary>
    private AttackBehaviour GetAttackBehaviour(PersonType personType, bool forceOneShot) {
        if (IsTutorialActive)
            return null;

        switch (personType) {
            case PersonType.Machinegunner:
                var animType = (attackCount % 2 == 0) ? AttackBehaviour.AnimType.Shoot : AttackBehaviour.AnimType.Shoot2;
                return new AttackBehaviour(this, animType, fxManager, config);
            case PersonType.Rocketeer:
                return new RocketeerAttackBehaviour(this, fxManager, config, forceOneShot, entityManager.Config);
            case PersonType.Sniper:
                return new DelayedAttackBehaviour(this, fxManager, config);
            case PersonType.Flamethrower:
            case PersonType.Plasmagun:
                return new FlameAttackBehaviour(this, fxManager, Logger, config);
            case PersonType.Shotgun:
                return new ShotgunAttackBehaviour(this, fxManager, config);
            default:
                return new AttackBehaviour(this, AttackBehaviour.AnimType.Shoot, fxManager, config);
        }
    }

    /// <summary>
    /// Needs a held joystick and a usable primary attack. An empty magazine therefore reads as "not
    /// wanted", which ends an ongoing attack in UpdateAttack.
    /// </summary>
    protected virtual bool NeedAttack(IJoystick joystick) {

        if (IsTutorialActive)
        {
            return false;
        }

        if (joystick != null) {
            bool touched = joystick.Touched;
            if (touched) {

                return CheckIfPrimaryAttackAvailable();
            }
        }
        return false;
    }

    /// <summary>
    /// Runs from the queue, so it ignores enableInput and the joystick, and it asks for a one-shot
    /// attack. If the hero cannot attack yet, delayedAction stays Attack and the attempt repeats
    /// next frame. Because it sets isAttack while the joystick may be untouched, the next
    /// UpdateAttack releases the latch again.
    /// </summary>
    private void UpdateDelayedAttack() {

        var entity = entityManager.Hero;
        if (entity != null) {
            if (entity.CanPlay(BehaviourType.Attack)) {
                var behaviour = GetAttackBehaviour(entity.RpgData.PersonType, true);
                if (behaviour != null) {
                    isAttack = true;
                    entity.PushBehaviour(behaviour);
                    if (shootJoystick != null) {
                        shootJoystick.Attack();
                    }
                    ++attackCount;
                    delayedAction = BehaviourType.Stand;
                }
            }
        }
    }

    /// <summary>
    /// Pushes an attack on the first frame the input asks for it, and releases the latch when the
    /// input stops.
    /// </summary>
    private void UpdateAttack() {
        if (enableInput) {
            if (!isAttack) {
                if (NeedAttack(shootJoystick)) {
                    if (entityManager != null) {
                        Entity entity = entityManager.Hero;
                        if (entity != null) {
                            if (entity.CanPlay(BehaviourType.Attack)) {

                                var behaviour = GetAttackBehaviour(entity.RpgData.PersonType, false);

                                if (behaviour != null) {
                                    isAttack = true;
                                    entity.PushBehaviour(behaviour);
                                    if (shootJoystick != null) {
                                        shootJoystick.Attack();
                                    }
                                    ++attackCount;
                                    delayedAction = BehaviourType.Stand;
                                }
                            }
                        }
                    }
                } else {

                    // Reached whenever no attack is wanted. An empty magazine with ammo in reserve
                    // therefore calls Reload every frame until Reload succeeds and resets
                    // delayedAction.
                    if (entityManager != null) {
                        var entity = entityManager.Hero;
                        if (entity != null) {
                            if (entity.RpgData.CurrentCapacity <= 0) {
                                if (entity.RpgData.HasAmmo)
                                {  
                                    Reload(); 
                                }
                            }
                        }
                    }
                }

            } else {
                // A released joystick or an emptied magazine ends the attack latch.
                if (!NeedAttack(shootJoystick)) {
                    OnStopAttack();
                }
            }
        }
    }

    /// <summary>
    /// Uses Tap rather than Touched, so a jump is requested once per press instead of for the whole
    /// hold.
    /// </summary>
    protected virtual bool NeedJump(IJoystick joystick) {

        if (IsTutorialActive)
            return false;

        if (joystick != null) {
            return joystick.Tap;
        }
        return false;
    }

    /// <summary>
    /// No latch is needed because Tap is a one-press signal. The jump also needs a grounded hero
    /// with no roof overhead.
    /// </summary>
    private void UpdateJump() {
        if (enableInput) {
            if (entityManager != null) {
                if (entityManager.Hero != null) {
                    if (NeedJump(jumpJoystick)) {
                        Entity entity = entityManager.Hero;
                        if (entity.CanPlay(BehaviourType.Jump)) {
                            if (entity.IsGrounded() && !entity.IsUnderRoof()) {
                                // At JumpRank 0, every current behaviour is told to interrupt for
                                // the jump before it is pushed. Higher ranks jump without
                                // interrupting.
                                if (entity.RpgData.JumpRank == 0) {
                                    List<IBehaviour> behaviours = entity.GetBehaviours();
                                    for (int i = 0; i < behaviours.Count; ++i) {
                                        behaviours[i].Interrupt(BehaviourType.Jump);
                                    }
                                }
                                entity.PushBehaviour(new JumpBehaviour(this, config));

                                if (jumpJoystick != null) {
                                    jumpJoystick.Jump();
                                }

                            }
                        }

                    }
                }
            }
        }
    }

    /// <summary>
    /// Empty hook for subclasses, called every frame by Update.
    /// </summary>
    protected virtual void UpdateExtraAttack() { }

    protected virtual void UpdateReload() { }

    /// <summary>
    /// Caches the hero's Animator, names the base-layer state (layer 0) and the hand-layer state
    /// (layer 1), and logs them. JumpStart, JumpLoop and JumpEnd all map to Jump. Example: Run plus
    /// Shoot logs "anim = Run:Shoot". Nothing is logged when the base state is not one of the
    /// listed ones.
    /// </summary>
    private void DebugMecanim() {
        if (entityManager != null) {
            Entity entity = entityManager.Hero;
            if (entity != null) {
                if (this.animator == null) {
                    this.animator = entity.GetComponent<Animator>();
                }
                if (this.animator != null) {
                    if (Logger != null) {
                        string bnm = string.Empty;
                        AnimatorStateInfo state = this.animator.GetCurrentAnimatorStateInfo(0);
                        if (Animator.StringToHash("Base Layer.Idle") == state.nameHash) {
                            bnm = "Idle";
                        } else if (Animator.StringToHash("Base Layer.Run") == state.nameHash) {
                            bnm = "Run";
                        } else if (Animator.StringToHash("Base Layer.JumpStart") == state.nameHash) {
                            bnm = "Jump";
                        } else if (Animator.StringToHash("Base Layer.JumpLoop") == state.nameHash) {
                            bnm = "Jump";
                        } else if (Animator.StringToHash("Base Layer.JumpEnd") == state.nameHash) {
                            bnm = "Jump";
                        }

                        string hnm = string.Empty;
                        AnimatorStateInfo state1 = this.animator.GetCurrentAnimatorStateInfo(1);
                        if (Animator.StringToHash("Hand Layer.Shoot") == state1.nameHash) {
                            hnm = "Shoot";
                        }
                        
                        if (!String.IsNullOrEmpty(bnm)) {
                            Logger.Send("anim = " + bnm + ":" + hnm);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Order matters. UpdateAttack runs before UpdateDelayedAction, so a queued attack is seen by
    /// the latch logic only on the next frame. The delayed action runs last, so a death check made
    /// this frame cancels it first.
    /// </summary>
    public override void Update() {
        UpdateMove();
        UpdateRotate();
        UpdateAttack();
        UpdateJump();
        UpdateAim();
        UpdateExtraAttack();
        UpdateReload();
        UpdateHealth();
        UpdateEnergy();
        UpdateDelayedAction();
    }

    /// <summary>
    /// Not gated by enableInput or the tutorial. It pushes the aim behaviour once, as soon as a
    /// hero with RpgData exists outside the lobby.
    /// </summary>
    private void UpdateAim() {
        if (!isAiming) {
            if (entityManager != null) {
                Entity entity = entityManager.Hero;
                if (entity != null && entity.RpgData != null) {
                    if (!entity.RpgData.IsLobby) {
                        {
                            entity.PushBehaviour(new AimBehaviour(this, config));
                            if (rotateJoystick != null) {
                                rotateJoystick.Aim();
                            }
                            isAiming = true;
                        }
                    }
                }
            }
        }
    }

    private void UpdateDelayedAction() {
        if (entityManager != null) {
            var hero = entityManager.Hero;
            // A dead hero drops any queued action before dispatch, so nothing fires at death.
            if (hero != null && hero.RpgData.IsDead) {
                delayedAction = BehaviourType.Stand;
            }
        }

        switch (delayedAction) {
            case BehaviourType.ExtraAttack: UpdateDelayedExtraAttack(); break;
            case BehaviourType.Reload: Reload(); break;
            case BehaviourType.Attack: UpdateDelayedAttack(); break;
        }
    }

    /// <summary>
    /// For a Flamethrower whose weapon has no LookTarget, the queue is dropped without trying;
    /// hasTarget is set true in that case only to skip the attempt. Otherwise ExtraAttack is tried,
    /// and the queue is cleared only on success.
    /// </summary>
    private void UpdateDelayedExtraAttack() {
        bool hasTarget = false;
        if (entityManager != null) {
            var hero = entityManager.Hero;
            if (hero != null && hero.RpgData != null) {
                if (hero.RpgData.PersonType == PersonType.Flamethrower) {
                    var weapon = hero.GetWeapon();
                    if (weapon != null && weapon.LookTarget == null) {
                        delayedAction = BehaviourType.Stand;
                        hasTarget = true;
                    }
                }
            }
        }

        if (!hasTarget) {
            if (ExtraAttack()) {
                delayedAction = BehaviourType.Stand;
            }
        }
    }

    /// <summary>
    /// With keyboard control configured, the joystick GUI stays hidden whatever value is passed.
    /// </summary>
    public void SetJoystickEnabled(bool value) {
        if (!config.UseKeyboard) {
            if (joystickGUI != null)
            { joystickGUI.SetActive(value); }
        }
        else
        {
            if (joystickGUI != null)
            { joystickGUI.SetActive(false); }            
        }
    }

    /// <summary>
    /// Resets the latches and disables input. delayedAction, the counters and the joystick
    /// references are left as they are.
    /// </summary>
    public override void Dispose() {        
        isAiming = false;
        isMoving = false;
        isRotate = false;
        isAttack = false;
        enableInput = false;
        base.Dispose();
    }

    /// <summary>
    /// Both potion kinds use the same "OnHealthBottle" server RPC and pass the type along. If the
    /// hero has no NetworkView, nothing is sent.
    /// </summary>
    private void SendPotionMessage(PotionType type) {
        var view = entityManager.Hero.GetComponent<uLink.NetworkView>();
        if (view != null) {
            view.RPC("OnHealthBottle", uLink.RPCMode.Server, type);
        }
    }

    protected virtual void UpdateHealth() { }
    protected virtual void UpdateEnergy() { }

    /// <summary>
    /// Queues a reload for UpdateDelayedAction, replacing any other queued action.
    /// </summary>
    public void DelayedReload() {
        delayedAction = BehaviourType.Reload;
    }

    /// <summary>
    /// Queues an attack that UpdateDelayedAttack retries every frame until the hero can attack.
    /// </summary>
    public void DelayedAttack() {
        delayedAction = BehaviourType.Attack;
    }

    /// <summary>
    /// Returns true and clears the queue whenever the hero can play Reload, even without ammo, in
    /// which case nothing is pushed. It returns false during a tutorial or when Reload cannot play.
    /// The queue is then left unchanged, so a queued reload retries next frame.
    /// </summary>
    public bool Reload() {

        if (IsTutorialActive)
        {
               return false;
        }
        
        Entity entity = entityManager.Hero;
        if (entity != null) {
            if (entity.CanPlay(BehaviourType.Reload)) {
                if (entity.RpgData.HasAmmo) {
                    if (entity.RpgData.PersonType == PersonType.Machinegunner) {                        
                        // Example: after Simple and Angry, the third reload plays Spit and resets
                        // reloadCount to 0, so the fourth plays Simple again.
                        switch (reloadCount) {
                            case 0:
                                entity.PushBehaviour(new ReloadBehaviour(ReloadBehaviour.AnimType.Simple));
                                ++reloadCount;
                                break;
                            case 1:
                                entity.PushBehaviour(new ReloadBehaviour(ReloadBehaviour.AnimType.Angry));
                                ++reloadCount;
                                break;
                            case 2:
                                entity.PushBehaviour(new ReloadBehaviour(ReloadBehaviour.AnimType.Spit));
                                reloadCount = 0;
                                break;
                        }
                    } else if (entity.RpgData.PersonType == PersonType.Rocketeer)
                    {
                        entity.PushBehaviour(new RocketeerReloadBehaviour(this));
                    } else
                    {
                        entity.PushBehaviour(new ReloadBehaviour(ReloadBehaviour.AnimType.Simple));
                    }
                }
                delayedAction = BehaviourType.Stand;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Attempted only with a weapon and a cooldown that is ready. On success it pushes the extra
    /// attack, starts the cooldown and returns true. On failure it returns false, and may queue
    /// itself to retry.
    /// </summary>
    public bool ExtraAttack() {

        if (IsTutorialActive)
        {
            return false;
        }

        if (entityManager != null)
        {
        Entity entity = entityManager.Hero;
        if (entity != null)
        {
            var weapon = entity.GetWeapon();
            
            if (weapon != null && birdCooldown != null && !birdCooldown.IsInCooldown) {
                if (CheckIfSecondaryAttackAvailable(weapon, entity))
                {
                    if (entity.CanPlay(BehaviourType.ExtraAttack))
                    {
                        Dictionary<int, EntityLoader> turrets = entityManager.GetList(EntityType.Turret);
                        // With no turrets present, every current behaviour is told to interrupt
                        // for the extra attack before it is pushed.
                        if (turrets.Count == 0) {
                            List<IBehaviour> behaviours = entity.GetBehaviours();
                            for (int i = 0; i < behaviours.Count; ++i) {
                                behaviours[i].Interrupt(BehaviourType.ExtraAttack);
                            }
                        }
                        entity.PushBehaviour(new ExtraAttackBehaviour(fxManager, entityManager));
                        birdCooldown.StartCooldown(entityManager.Hero.RpgData.BirdCooldown);
                        return true;
                    }
                }
                // A paused UI observer stops the retry from being queued.
                UiObserverBehaviour uiObserver = entity.FindBehaviour(BehaviourType.UiObserver) as UiObserverBehaviour;
                if (uiObserver != null && uiObserver.IsPaused) {
                    return false;
                }

                // For anyone but a Shotgun who is still attacking, the extra attack is queued so
                // UpdateDelayedExtraAttack tries again each frame.
                if (entity.RpgData.PersonType != PersonType.Shotgun && entity.IsPlaying(BehaviourType.Attack)) {
                    delayedAction = BehaviourType.ExtraAttack;
                }
            }
        }
      }
        return false;
    }

    /// <summary>
    /// Needs BirdCount above zero, then applies a rule per class. A Flamethrower needs either a
    /// locked target or a ground point with a parabolic path from the head and no roof within 100.
    /// A Shotgun allows at most three non-lobby birds. A Plasmagun needs no turret to exist. Other
    /// classes pass.
    /// </summary>
    public bool CheckIfSecondaryAttackAvailable(WeaponBehaviour weapon, Entity hero)
    {
        if (hero.RpgData.BirdCount > 0)
        {
            if (hero.RpgData.PersonType == PersonType.Flamethrower)
            {
                if (weapon.MainTarget != null && weapon.LookTarget != null && !Utils3D.IsUnderRoof(weapon.MainTarget, 100) && Utils3D.CheckParabolicPath(hero.Head, weapon.LookTarget))
                {
                    // When a flame attack behaviour is running, it makes the final decision.
                    var flameBehaviour = hero.FindBehaviour(BehaviourType.Attack) as FlameAttackBehaviour;
                    if (flameBehaviour != null)
                    {
                        return flameBehaviour.AllowSecondaryAttack();
                    }

                    return true;
                }
                else if (weapon.MainTarget == null && weapon.IsGroundTargeted)
                {
                    // The ground point is raised by 0.2 on Y before the roof and path checks.
                    Vector3 target = weapon.GroundTarget + new Vector3(0, 0.2f, 0);
                    if (!Utils3D.IsUnderRoof(target, 100) && Utils3D.CheckParabolicPath(hero.Head.position, target))
                    {
                        var flameBehaviour = hero.FindBehaviour(BehaviourType.Attack) as FlameAttackBehaviour;
                        if (flameBehaviour != null)
                        {
                            return flameBehaviour.AllowSecondaryAttack();
                        }

                        return true;
                    }
                }
                return false;
            }
            else if (hero.RpgData.PersonType == PersonType.Shotgun)
            {
                Dictionary<int, EntityLoader> birds = entityManager.GetList(EntityType.Bird);
                int activeCount = 0;
                foreach (var bird in birds.Values)
                {
                    if (bird.RpgData.BirdType != BirdType.Lobby)
                    {
                        activeCount++;
                    }
                }

                // Example: two active birds allow another, while three block it. Lobby birds are
                // not counted.
                if (activeCount >= 3)
                    return false;
            }
            else if (hero.RpgData.PersonType == PersonType.Plasmagun)
            {
                if (hero.RpgData.BirdCount < 1)
                    return false;

                Dictionary<int, EntityLoader> turrets = entityManager.GetList(EntityType.Turret);
                if (turrets.Count > 0)
                    return false;
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Needs a loaded magazine (capacity above zero) and permission to play Attack. For flame
    /// classes, a running FlameAttackBehaviour makes the final call through CanAttack.
    /// </summary>
    public bool CheckIfPrimaryAttackAvailable()
    {
        if (entityManager != null && entityManager.Hero != null)
        {
            var hero = entityManager.Hero;
            if (hero.RpgData.CurrentCapacity <= 0)
                return false;

            if (hero.CanPlay(BehaviourType.Attack, false))
            {
                if (hero.RpgData.PersonType == PersonType.Flamethrower || hero.RpgData.PersonType == PersonType.Plasmagun)
                {
                    var flameBehaviour = hero.FindBehaviour(BehaviourType.Attack) as FlameAttackBehaviour;
                    if (flameBehaviour != null)
                    {
                        return flameBehaviour.CanAttack();
                    }
                }

                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Public so other code can release a latch; if the input is still held, the next Update pushes
    /// the behaviour again.
    /// </summary>
    public void OnStopRotate() {
        isRotate = false;
    }

    public void OnStopMove() {
        isMoving = false;
    }

    public void OnStopAttack() {
        isAttack = false;
    }

    /// <summary>
    /// Reports the raw touch state, without the tutorial check that NeedMove applies.
    /// </summary>
    public virtual bool CanMove {
        get {
            if (moveJoystick != null) {
                return moveJoystick.Touched;
            }
            return false;
        }
    }

    /// <summary>
    /// Reads moveJoystick without a null check, so it is only valid after SetGui has supplied a
    /// move joystick. RotateXZ has the same precondition.
    /// </summary>
    public virtual Vector2 MoveXZ {
        get {
            return new Vector2(moveJoystick.Position.x, moveJoystick.Position.y);
        }
    }

    /// <summary>
    /// Always true here; the virtual input members give a subclass a way to report other values.
    /// </summary>
    public virtual bool IsMobile {
        get {
            return true;
        }
    }

    public virtual bool CanRotate {
        get {
            if (rotateJoystick != null) {
                return rotateJoystick.Touched;
            }
            return false;
        }
    }

    public virtual Vector2 RotateXZ {
        get {
            return new Vector2(rotateJoystick.Position.x, rotateJoystick.Position.y);
        }
    }
    
    public virtual bool CanAttack {
        get {
            if (shootJoystick != null) {
                return shootJoystick.Touched;
            }
            return false;
        }
    }

    /// <summary>
    /// Refused during chat or a tutorial. A health potion is sent only when Health is below 1.0. An
    /// energy potion is always sent. Any other type returns false.
    /// </summary>
    public bool UsePotion(PotionType type) {
        if (IsChatActive || IsTutorialActive)
        {
            return false;
        }

        if (entityManager != null && entityManager.Hero != null) {
            var hero = entityManager.Hero;
            switch (type) {
                case PotionType.Health:
                    if (hero.RpgData != null && hero.RpgData.Health < 1.0f) {
                        SendPotionMessage(type);
                        return true;
                    }
                    break;
                case PotionType.Energy:
                    SendPotionMessage(type);
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Opening any of these forms cancels the queued action, so it cannot fire while the form is on
    /// screen.
    /// </summary>
    public virtual void OnShowForm(FormType formType) {
        switch (formType) {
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
                delayedAction = BehaviourType.Stand;
                break;
        }
    }

    public virtual void OnHideForm(FormType formType) {}

    public virtual void OnShowLoadScreen(bool show){}

    /// <summary>
    /// Always false in this class; Pause, Rating, Back, CreatePerson and Chat are virtual.
    /// </summary>
    public virtual bool Pause {
        get { return false; }
    }

    public virtual bool Rating {
        get { return false; }
    }

    public virtual bool Back {
        get { return false; }
    }

    public virtual bool CreatePerson {
        get { return false; }
    }

    public virtual bool Chat
    {
        get { return false; }
    }
}
