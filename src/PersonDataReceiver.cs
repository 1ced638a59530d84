/*
 * Synchronises one networked character between the server and clients over uLink. On each network
 * tick the owner snapshots its transform, per-layer animator state and death or booster shader
 * values (SetupParameters), and WriteParameters sends them. Remote copies ReadParameters into the
 * same fields, and Update drives UpdateContender to blend toward them and replay the animation. On
 * the server, OnInstantiate builds the player's PersonInfo loadout and checks the declared person
 * type, and hit RPCs must pass checkParams before damage is applied. The remaining RPCs relay
 * deaths, resurrections, ammo counts, boosters and stuns between the server and the character's
 * Entity.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using uLink;
using Assets.Scripts.CommonServerData.Entries;
using NetworkView = uLink.NetworkView;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using BitStream = uLink.BitStream;
using Network = uLink.Network;
using NetworkPlayer = uLink.NetworkPlayer;
using NetworkViewID = uLink.NetworkViewID;
using RPCMode = uLink.RPCMode;
using NetworkStateSynchronization = uLink.NetworkStateSynchronization;

/// <summary>
/// One component per character object. The same class runs on the owning client, on remote clients
/// (where the character is a "contender") and on the server, and branches on view.isMine and
/// Network.isServer.
/// </summary>
internal class PersonDataReceiver : INetworkDataReceiver
{
    /// <summary>
    /// Per-second blend rate for position, rotation and ground snapping. It is multiplied by
    /// Time.deltaTime, so at 60 fps each frame closes about 10 × 0.0167 ≈ 17% of the remaining gap.
    /// A frame longer than 0.1 s gives a factor of 1 or more, which Lerp clamps, so the value jumps
    /// straight to the target.
    /// </summary>
    private const float lerpSpeed = 10f;

    /// <summary>
    /// Animator layer indices. They are used both to read state on the owner and to Play the
    /// received state hashes on remote copies, so they must follow the layer order of the animator
    /// controller.
    /// </summary>
    private const int BaseLayer = 0;
    private const int HandLayer = 1;
    private const int AimLayer = 2;
    private const int VoiceLayer = 3;

    /// <summary>
    /// Seconds of local frame time without a new sender timestamp, after which a remote copy drops
    /// back to idle animations and settles onto the ground.
    /// </summary>
    private const float LagCompensationTime = 0.5f;

    private Animator animator;
    private Renderer[] renderers;
    private Material[] materials;

    private Entity entity;

    // Mecanim
    private float mecanimX;
    private float mecanimY;
    private int nameHashLayerBase;
    private int nameHashLayerHand;
    private int nameHashLayerAim;
    private int nameHashLayerVoice;
    private float handLayerWeight;
    private float aimDirection;

    /// <summary>
    /// Shader cut-off values sent only while the character is dead. 1 and -1 are the "alive"
    /// defaults that both SetupParameters and ReadParameters restore when bit 1 of protocolMask is
    /// clear.
    /// </summary>
    private float deadCutOff = 1f;
    private float burnCutOff;
    
    /// <summary>
    /// Booster highlight strength. It multiplies the outline colour, so 0 (no booster) zeroes the
    /// outline colour entirely.
    /// </summary>
    private float glowAlpha;

    /// <summary>
    /// Bit flags for the optional tail of a state packet. Bit 1 (value 1) means the two cut-off
    /// floats follow, and bit 2 (value 2) means the booster id and glow alpha follow. Writer and
    /// reader must test the same bits in the same order.
    /// </summary>
    private int protocolMask = 0;
    /// <summary>
    /// contenderTime is the sender's Time.time stamped in the last packet. prevContenderTime
    /// detects when a new stamp arrives, and contenderDeltaTime counts local time since then,
    /// starting from that stamp.
    /// </summary>
    private float contenderTime;
    private float prevContenderTime;
    private float contenderDeltaTime;
    /// <summary>
    /// Target transform. The owner captures it and remote copies receive it, and UpdateContender
    /// blends the real transform toward it.
    /// </summary>
    private Vector3 position;
    private Quaternion rotation;
    private bool isDead = false;

    private Transform head;
    private Transform title;
    private Transform indicator;

    private float lastDamageTime;    // time of the player was attacked
    private float health;
    private int teamId;
    private int boosterId = -1;

    private Transform hip;
    private Transform foot; // bottom point (left foot)
    private bool isHealed = false;

    private string nickname = "UNNAMED";
    private FxManager fxManager;

    /// <summary>
    /// Last receive and send times, used only by Update's 60-second warnings. cheatTime throttles
    /// the zero-cut-off warning in ReadParameters to one per minute.
    /// </summary>
    private float receivePacketTime;
    private float sendPacketTime;
    private float cheatTime;

    public Dictionary<int, bool> IndicatorList = new Dictionary<int, bool>();

    public PersonDataReceiver() {}

    /// <summary>
    /// Lazily finds the named head bone under this object. Until it is found, every access searches
    /// again and returns the root Transform instead, so callers never get null from a missing bone.
    /// </summary>
    public Transform Head
    {
        get
        {
            if (head == null)
                head = Utils3D.FindTransformByName(transform, "Bip001 Head_exp");

            if (head != null)
                return head;
            else
                return Transform; 
        }
    }

    /// <summary>
    /// Same lazy lookup as Head, for the hip bone, with the same fallback to the root Transform.
    /// </summary>
    public Transform Hip
    {
        get
        {
            if (hip == null)
                hip = Utils3D.FindTransformByName(transform, "Bip001_pos_exp");

            if (hip != null)
                return hip;
            else
                return Transform;
        }
    }

    private Transform body;
    /// <summary>
    /// Same lazy lookup for the body bone. Start also fills it eagerly.
    /// </summary>
    public Transform Body
    {
        get
        {
            if (body == null)
                body = Utils3D.FindTransformByName(transform, "Bip001_exp");

            if (body != null)
                return body;
            else
                return Transform;
        }
    }

    /// <summary>
    /// Same lazy lookup for the left foot bone, which is used as the lowest point of the character.
    /// </summary>
    public Transform Foot
    {
        get
        {
            if (foot == null)
                foot = Utils3D.FindTransformByName(transform, "Bip001 L Foot_exp");

            if (foot != null)
                return foot;
            else
                return Transform;
        }
    }

    /// <summary>
    /// Picks where an attacker aims at this character: Rocketeer attackers get the foot, and every
    /// other type gets the head. Both fall back to the root Transform when the bone is missing.
    /// </summary>
    public Transform GetHitPoint(Entity attacker)
    {
        if (attacker.RpgData.PersonType == PersonType.Rocketeer)
            return Foot;
        else
            return Head;
    }

    public Transform Title
    {
        get
        {
            return title;
        }
        set
        {
            title = value;
        }
    }

    public Transform Indicator
    {
        get
        {
            return indicator;
        }
        set
        {
            indicator = value;
        }
    }

    private DamageReason damageReason;
    public DamageReason DamageReason
    {
        get { return damageReason; }
        set { damageReason = value; }
    }

    public string NickName { get { return nickname; } set { nickname = value; } }

    public int TeamID   { get {return teamId;} set {teamId = value;} }

    private int attackerId = -1;

    private int loginId = -1;
    public int LoginId { get { return loginId; } set { loginId = value; } }

    protected PersonType personType = PersonType.Machinegunner;
    public PersonType PersonType { get { return personType; } }

    /// <summary>
    /// Creates the material cache on first access, so callers can use this property without having
    /// to call CreateMaterials first.
    /// </summary>
    public Material[] Materials
    {
        get
        {
            if (materials == null)
                CreateMaterials();
            return materials;
        }
    }

    public bool IsDead { get { return isDead; } }

    /// <summary>
    /// Registers the uLink codecs for the RPC payload types declared below. It must run before any
    /// RPC that carries PersonInfo or a Test*Info object is sent or received, or uLink cannot
    /// encode those arguments.
    /// </summary>
    public static void RegisterBitStreamCodecs()
    {
        BitStreamCodec.Add<PersonInfo>(PersonInfo.DeSerialize, PersonInfo.Serialize);
        BitStreamCodec.Add<TestHitInfo>(TestHitInfo.DeSerialize, TestHitInfo.Serialize);
        BitStreamCodec.Add<TestCharacterInfo>(TestCharacterInfo.DeSerialize, TestCharacterInfo.Serialize);
        BitStreamCodec.Add<TestUserInfo>(TestUserInfo.DeSerialize, TestUserInfo.Serialize);
    }

    /// <summary>
    /// Caches the components used every frame. Both packet timers start at the current time, so
    /// Update's one-minute warnings cannot fire before the first real packet.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        animator = GetComponent<Animator>();
        head = Utils3D.FindTransformByName(transform, "Bip001 Head_exp");
        body = Utils3D.FindTransformByName(transform, "Bip001_exp");
        view     = GetComponent<NetworkView>();
        entity  = GetComponent<Entity>();

        receivePacketTime = sendPacketTime = Time.time; 
    }

    /// <summary>
    /// Builds a material array that runs parallel to the child renderers. Reading Renderer.material
    /// gives each renderer its own instance, so the colour and cut-off changes below affect only
    /// this character. A null renderer leaves a null slot, so the indices stay aligned. The early
    /// return keeps the first cache until OnDisable clears it.
    /// </summary>
    public void CreateMaterials()
    {
        if (materials != null)
            return;

        renderers = GetComponentsInChildren<Renderer>();
        materials = new Material[renderers.Length];
        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer rend = renderers[i];
            if (rend == null)
                continue;
            materials[i] = rend.material;
        }
    }

    public void Init(FxManager fxManager)
    {
        this.fxManager = fxManager;
    }

    /// <summary>
    /// Runs every frame on remote copies only. It blends the transform toward the last received
    /// position and rotation, replays the received animator state, and applies the booster glow and
    /// burn cut-off to the materials.
    /// </summary>
    private void UpdateContender()
    {
        // A changed timestamp means a fresh packet arrived, so the local clock restarts from that
        // stamp. Two packets carrying the same stamp do not reset it.
        if (prevContenderTime != contenderTime)
        {
            prevContenderTime = contenderTime;
            contenderDeltaTime = contenderTime;
        }

        if (cachedTransform != null)
        {
            cachedTransform.position = Vector3.Lerp(cachedTransform.position, position, lerpSpeed * Time.deltaTime);
            cachedTransform.rotation = Quaternion.Slerp(cachedTransform.rotation, rotation, lerpSpeed * Time.deltaTime);
        }

        contenderDeltaTime += Time.deltaTime;

        // Staleness check. For example, a packet stamped 12.0 resets the counter to 12.0; after 31
        // frames at 1/60 s it reaches about 12.516, and 0.516 > 0.5 triggers the fallback. Dead
        // characters are skipped so their death pose is not replaced by idle.
        if ((contenderDeltaTime - contenderTime) > LagCompensationTime && !isDead)
        {
            nameHashLayerBase = Animator.StringToHash("Base Layer.Idle");
            nameHashLayerHand = Animator.StringToHash("Hand Layer.Idle");
            nameHashLayerAim = Animator.StringToHash("UpDown.VerticalView");
            nameHashLayerVoice = Animator.StringToHash("Voice Layer.Idle");
            aimDirection = 0;

            // The capsule runs from 0.3 above the target point to 1.3 above it, with radius 0.3.
            // The downward ray is cast only when nothing on the ground mask overlaps that space,
            // so a character standing inside geometry is not pulled down through it.
            Vector3 headPos = position + Vector3.up * 0.3f;
            if (!Physics.CheckCapsule(headPos, headPos + Vector3.up, 0.3f, LayerUtils.GroundMask()))
            {
                RaycastHit hit;
                if (Physics.Raycast(new Ray(position, Vector3.down), out hit, 1000f, LayerUtils.GroundMask()))
                {
                    position = Vector3.Lerp(position, hit.point, lerpSpeed * Time.deltaTime);
                }
            }
        }

        // The received state hashes are Played on every frame, which forces each layer to the
        // sender's current state. The Run and Electroshock flags are derived by comparing the
        // base-layer hash with the hashes of those two state names.
        if (animator != null)
        {
            animator.SetLayerWeight(HandLayer, handLayerWeight);
            animator.Play(nameHashLayerBase, BaseLayer);
            animator.Play(nameHashLayerHand, HandLayer);
            animator.Play(nameHashLayerAim, AimLayer);
            animator.Play(nameHashLayerVoice, VoiceLayer);
            animator.SetBool("Run", Animator.StringToHash("Base Layer.Run") == nameHashLayerBase);
            animator.SetBool("Electroshock", Animator.StringToHash("Base Layer.Electroshock") == nameHashLayerBase);
            animator.SetFloat("X", mecanimX);
            animator.SetFloat("Y", mecanimY);
            animator.SetFloat("Aim", aimDirection);
        }

        Material[] mats = Materials;
        if (mats != null)
        {
            // White is the default glow colour. A booster with a description in PersonConfig
            // replaces it with its own colour, and glowAlpha then scales it.
            Color glowColor = Color.white;

            if (boosterId >= 0 && this.PersonConfig != null)
            {
                PersonsConfig.BoosterDesc boosterDesc = this.PersonConfig.GetBoosterDesc(boosterId);
                if (boosterDesc != null)
                {
                    glowColor = boosterDesc.color;
                }
            }

            for (int i = 0; i < mats.Length; i++)
            {
                Material mat = mats[i];
                if (mat == null)
                    continue;

                if (mat.HasProperty("_OutlineColor"))
                    mat.SetColor("_OutlineColor", glowColor * glowAlpha);

                if (mat.HasProperty("_BurnCutOff"))
                    mat.SetFloat("_BurnCutOff", burnCutOff);

            }
        }
    }

    /// <summary>
    /// Paints every material that has a squad colour property. Team 1 is painted blue and any other
    /// team red. Nothing changes while SharedData() returns null. Update calls this every frame
    /// while teamId is above zero.
    /// </summary>
    private void SetSquadColor()
    {
        for (int i = 0; i < Materials.Length; ++i)
        {
            Material mat = Materials[i];
            if (mat == null)
                continue;

            if (mat.HasProperty("_SquadColor"))
            {
                SharedGameData data = INetworkDataReceiver.SharedData();
                if (data != null)
                {
                    if (this.teamId == 1)
                        mat.SetColor("_SquadColor", Color.blue);
                    else
                        mat.SetColor("_SquadColor", Color.red);
                }
            }
        }
    }

    /// <summary>
    /// Squad colours captured once, in material order, so SetLeaderColor can restore them after
    /// showing the leader colour.
    /// </summary>
    private List<Color> origColor = new List<Color>();
    private bool needUpdateOrigColor = true;

    /// <summary>
    /// Shows yellow on every squad-coloured material for a leader, or puts back the captured colour
    /// at the same index otherwise. UpdateOrigColor runs first, so the original colours are saved
    /// before yellow is ever applied. An index past the end of origColor is left unchanged.
    /// </summary>
    public void SetLeaderColor(bool isLeader)
    {
        UpdateOrigColor();
        for (int i = 0; i < Materials.Length; ++i)
        {
            Material mat = Materials[i];
            if (mat == null)
                continue;

            if (mat.HasProperty("_SquadColor"))
            {
                SharedGameData data = INetworkDataReceiver.SharedData();
                if (data != null)
                {
                    if (isLeader)
                        mat.SetColor("_SquadColor", Color.yellow);
                    else 
                        if (i < origColor.Count)
                            mat.SetColor("_SquadColor", origColor[i]);
                }
            }
        }
    }

    /// <summary>
    /// Captures the squad colours only on the first call. A material without the property gets a
    /// Color.clear placeholder so later indices still line up with Materials.
    /// </summary>
    void UpdateOrigColor()
    {
        if (needUpdateOrigColor)
        {
            needUpdateOrigColor = false;
            for (int i = 0; i < Materials.Length; ++i)
            {
                Material mat = Materials[i];
                if (mat == null)
                    continue;

                if (mat.HasProperty("_SquadColor"))
                {
                    SharedGameData data = INetworkDataReceiver.SharedData();
                    if (data != null)
                    {
                        origColor.Add(mat.GetColor("_SquadColor"));
                    }
                }
                else
                    origColor.Add(Color.clear);
            }
        }
    }

    /// <summary>
    /// Remote copies check how long it has been since the last received packet and then run
    /// UpdateContender. The owner checks how long it has been since the last sent packet. Each
    /// warning resets its timer, so it is logged at most once a minute.
    /// </summary>
    private void Update()
    {
        if (view != null)
        {
            if (!view.isMine)
            {
                if (Time.time - receivePacketTime > 60f)
                {
                    if (Logger != null) Logger.Send("Logic Error", "Last packet from " + NickName + " was received more than 1 min ago", ErrorLevel.debug);
                    receivePacketTime = Time.time;
                }
                UpdateContender();
            }
            else
            {
                if (Time.time - sendPacketTime > 60f)
                {
                    if (Logger != null) Logger.Send("Logic Error", "Last packet from " + NickName + " was sent more than 1 min ago", ErrorLevel.debug);
                    sendPacketTime = Time.time;
                }
            }
            if (teamId > 0)
                SetSquadColor();
        }
    }

    /// <summary>
    /// Called when uLink instantiates the character. The first Int32 of the initial data is the
    /// person type declared by the instantiating client. The server then builds the loadout and
    /// validates that type, while clients set the object up as a remote contender.
    /// </summary>
    protected override void OnInstantiate(NetworkMessageInfo info)
    {
        base.OnInstantiate(info);

        if (info != null && info.networkView != null && info.networkView.initialData != null)
            personType = (PersonType)info.networkView.initialData.ReadInt32();

        if (Logger != null) Logger.Send("OnInstantiate sender = " + info.sender);
        

        if (Network.isServer)
        {
            // Every step of the loadout needs the sender's login and a weapon for the login's
            // person type. If any lookup returns null, no PersonInfo is sent and the type check
            // below is skipped.
            ServerPersonBehaviour behaviour = CreateBehaviour();
            uLink.NetworkView view = View;
            if (view != null)
            {
                SharedGameData shared = INetworkDataReceiver.SharedData();
                if (shared != null)
                {
                    InstanceGameManager instanceGameManager = shared.InstanceGameManager;
                    if (instanceGameManager != null)
                    {
                        LobbyLogin login = instanceGameManager.getLogin(info.sender);
                        if (login != null)
                        {
                            ServerDatabaseManager db = shared.Database;
                            if (db != null && db.dataCollections != null)
                            {
                                Assets.Scripts.CommonServerData.Entries.ItemWeapon weapon
                                        = db.dataCollections.GetWeaponByPersonType(login.personType);
                                if (weapon != null)
                                {
                                    Assets.Scripts.InstanceServer.GameStatistics.Instance.OnPing(login.loginId);
                                    behaviour.RatingRequest(login, instanceGameManager.GameType);

                                    PersonInfo personInfo = new PersonInfo();
                                    LobbyPerson person = login.persons[login.personType];
                                    int rank;
                                    int amount;
                                    // The magazine size is the weapon's base capacity plus the
                                    // player's bonus. It goes into GetAmmoForBattle, which returns
                                    // the ammo rank, amount, type count, total and item used
                                    // below.
                                    int magazineCapacity = weapon.MagazineCapacity + behaviour.GetBonus(Stats.MagazineCapacity);
                                    int totalAmmo = 0;
                                    int totalAmmoTypeCount = 0;
                                    person.GetAmmoForBattle(db.dataCollections, behaviour, magazineCapacity, out rank, out amount, out totalAmmoTypeCount, out totalAmmo, out Assets.Scripts.CommonServerData.Entries.ItemAmmo ammoItem);

                                    int birdRank;
                                    int birdCount;
                                    person.GetBirdForBattle(out birdRank, out birdCount);
                                    Assets.Scripts.CommonServerData.Entries.ItemBird birdInfo = birdRank >= 0 ? shared.Database.dataCollections.GetBirdInfo(login.personType, birdRank) : null;

                                    if (Logger != null) Logger.Send("person.GetAmmoForBattle.. rank = " + rank + " count = " + amount);
                                    personInfo.HeadId = person.HeadId;
                                    personInfo.AmmoId = ammoItem.ItemId;
                                    personInfo.BirdId = birdInfo != null ? birdInfo.ItemId : -1;
                                    personInfo.TeamId = behaviour.TeamId;
                                    personInfo.WeaponUpgrade = person.WeaponUpgrade;
                                    personInfo.BirdRank = birdRank;
                                    personInfo.BirdCount = birdCount;
                                    personInfo.AmmoRank = rank;
                                    // Cooldown bonuses are added in milliseconds and converted to
                                    // seconds, for example (800 + 200) / 1000 = 1.0.
                                    personInfo.WeaponCooldown = (float)(weapon.Cooldown + behaviour.GetBonus(Stats.WeaponCooldown)) / 1000;
                                    if (Logger != null) Logger.Send("person.WeaponCooldown..  = " + personInfo.WeaponCooldown);
                                    // The packet's MagazineCapacity carries totalAmmoTypeCount
                                    // from GetAmmoForBattle, and TotalAmmoCount carries the
                                    // returned total.
                                    personInfo.MagazineCapacity = totalAmmoTypeCount;
                                    personInfo.TotalAmmoCount = totalAmmo;
                                    // Integer percentage reduction. For example, 600 × (100 − 15)
                                    // / 100 = 510. ReloadMult uses a float percentage instead, so
                                    // a bonus of −20 gives 0.8.
                                    personInfo.RateOfFire = weapon.RateOfFire * (100 - behaviour.GetBonus(Stats.RateOfFire, ammoItem)) / 100;
                                    personInfo.ReloadMult = (100 + behaviour.GetBonus(Stats.ReloadTime, ammoItem)) / 100f;
                                    personInfo.DamageArea = behaviour.GetBonus(Stats.DamageArea);
                                    if (birdInfo != null && birdInfo.requireClass == PersonType.Plasmagun)
                                    {
                                        // Only Plasmagun birds carry turret data. The radius is
                                        // sent scaled by 100, and UpdatePersonData divides it
                                        // back.
                                        personInfo.TurretDamageArea = birdInfo.Radius * 100;
                                        personInfo.TurretAngle = birdInfo.Angle;
                                    }
                                    personInfo.DamageRange = behaviour.GetBonus(Stats.DamageRange);
                                    personInfo.JumpRank = db.dataCollections.GetJumpUpgradeLevel(person.SkillId);

                                    int hpElixirItemId = login.selectedHPElixir;
                                    int hpCount = login.elixirCount(hpElixirItemId); 
                                    personInfo.HpElixirCount = hpCount;
                                    personInfo.BirdDamageArea = birdInfo != null ? birdInfo.Radius : 0;
                                    personInfo.BirdCooldown = birdInfo != null ? birdInfo.Cooldown : 0;
                                    int enhCount = login.elixirCount(login.selectedEnergyElixir);
                                    personInfo.EnergyElixirCount = enhCount;
                                    personInfo.HpElixirItemId = login.selectedHPElixir;
                                    personInfo.EnergyElixirItemId = login.selectedEnergyElixir;
                                    if (login.loginTournamentInfo != null)
                                        personInfo.TournamentLifesLeft = login.loginTournamentInfo.GetLifes(person.Type);
                                    if (Logger != null) Logger.Send("hp count = " + personInfo.HpElixirCount + " energy count = " + personInfo.EnergyElixirCount + " jump rank = " + personInfo.JumpRank);

                                    // The loadout is sent only to the owner of this view. It is
                                    // sent before the type check below, so a mismatched client
                                    // still receives it just before being disconnected.
                                    view.RPC("UpdatePersonData", view.owner, personInfo);


                                    // The type declared in the instantiate data must match the
                                    // type stored on the login. On a mismatch the login is blocked
                                    // for RemoteXmlConfig.AutoBanHours × 60, and the connection is
                                    // closed. The player's buffered RPCs, objects and instantiates
                                    // are then removed, so nothing of theirs is replayed to
                                    // others.
                                    if (personType != login.personType)
                                    {
                                        ServerPersonBehaviour.OnBlockLogin.Invoke(login.loginId, LoginBlockReason.PersonTypeHack, RemoteXmlConfig.AutoBanHours * 60);
                                        NetworkPlayer player = view.owner;
                                        Network.CloseConnection(player, true);
                                        Network.RemoveRPCs(player);
                                        Network.DestroyPlayerObjects(player);
                                        Network.RemoveInstantiates(player);

                                        if (Logger != null) Logger.Send("OnBlockLogin: personDataReceiver.personType != login.personType ", " loginId = "+login.loginId, ErrorLevel.warning);
                                    }
                                    

                                }
                            }
                        }
                    }
                }
            }

        }
        else
        {
            // Client side. The character goes onto the "Contender" layer and is registered with
            // the shared data. Its rigidbody is made kinematic so only UpdateContender moves it,
            // not physics.
            gameObject.AddComponent<FormEventListener>();
            
            Utils3D.SetLayerRecursively(gameObject, LayerMask.NameToLayer("Contender"));
            if (Logger != null) Logger.Send("PersonDataReceiver.OnInstantiate uLink.Network.isServer == false ");

            SharedGameData shared = INetworkDataReceiver.SharedData();
            if (shared != null)
            {
                shared.AddContender(gameObject);
            }

            Rigidbody rigidbody = GetComponent<Rigidbody>();
            rigidbody.isKinematic = true;
        }
    }

    /// <summary>
    /// Undoes the registrations made in OnInstantiate, then drops the renderer and material
    /// references. The next access to Materials therefore rebuilds the cache.
    /// </summary>
    private void OnDisable()
    {
        SharedGameData shared = INetworkDataReceiver.SharedData();
        if (shared != null)
        {
            shared.RemoveContender(gameObject);
        }

        if (shared != null && shared.InstanceGameManager != null)
        {
            shared.InstanceGameManager.RemovePerson(this);
        }

        if (materials != null)
        {
            for (int i = 0; i < materials.Length; i++)
                materials[i] = null;
        }

        if (renderers != null)
        {
            for (int i = 0; i < renderers.Length; ++i)
            {
                renderers[i] = null;
            }
        }

        materials = null;
        renderers = null;
    }

    /// <summary>
    /// Adds the server-side behaviour and hands it the logger, database, listener and game manager.
    /// The manager may still be null if SharedData() returns null.
    /// </summary>
    private ServerPersonBehaviour CreateBehaviour()
    {
        ServerPersonBehaviour behaviour = gameObject.AddComponent<ServerPersonBehaviour>();
        if (behaviour != null)
        {
            InstanceGameManager instanceGameManager = null;

            SharedGameData shared = INetworkDataReceiver.SharedData();
            if (shared != null)
            {
                instanceGameManager = shared.InstanceGameManager;
            }


            behaviour.Init(Logger, Database, Listener, instanceGameManager);
        }
        return behaviour;
    }

    /// <summary>
    /// Returns the first material, in renderer order, that exposes the given shader property, or
    /// null if none does. SetupParameters reads cut-off values from it.
    /// </summary>
    private Material FindMaterialWithProperty(String property)
    {
        Material[] mats = Materials;
        if (mats != null)
        {
            for (int i = 0; i < mats.Length; i++)
            {
                Material mat = mats[i];
                if (mat == null)
                    continue;

                if (mat.HasProperty(property))
                {
                    return mat;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Owner side. Snapshots everything WriteParameters sends, including the current state hash and
    /// weight of each animator layer. It also sets or clears the protocolMask bits according to the
    /// Entity's dead and booster state.
    /// </summary>
    private void SetupParameters()
    {
        contenderTime = Time.time;
        if (cachedTransform != null)
        {
            position = cachedTransform.position;
            rotation = cachedTransform.rotation;
        }

        if (animator != null)
        {
            mecanimX = animator.GetFloat("X");
            mecanimY = animator.GetFloat("Y");
            AnimatorStateInfo animState1 = animator.GetCurrentAnimatorStateInfo(BaseLayer);
            AnimatorStateInfo animState2 = animator.GetCurrentAnimatorStateInfo(HandLayer);
            AnimatorStateInfo animState3 = animator.GetCurrentAnimatorStateInfo(AimLayer);
            AnimatorStateInfo animState4 = animator.GetCurrentAnimatorStateInfo(VoiceLayer);
            nameHashLayerBase = animState1.nameHash;
            nameHashLayerHand = animState2.nameHash;
            nameHashLayerAim = animState3.nameHash;
            nameHashLayerVoice = animState4.nameHash;
            handLayerWeight = animator.GetLayerWeight(HandLayer);
            aimDirection = animator.GetFloat("Aim");
        }
        if (entity != null && entity.RpgData != null)
        {
            if (entity.RpgData.IsDead)
            {
                // While dead, the current cut-off values come from whichever material first has
                // each property. If no material has a property, the last value is kept.
                Material mat = FindMaterialWithProperty("_CutOff");
                if (mat != null)
                {
                    deadCutOff = mat.GetFloat("_CutOff");
                }

                mat = FindMaterialWithProperty("_BurnCutOff");
                if (mat != null)
                {
                    burnCutOff = mat.GetFloat("_BurnCutOff");
                }

                protocolMask |= 1;
            }
            else
            {
                deadCutOff = 1.0f;
                burnCutOff = -1.0f;

                protocolMask &= ~1;
            }

            if (entity.RpgData.CurrentBoosterID >= 0)
            {
                boosterId = entity.RpgData.CurrentBoosterID;
                glowAlpha = entity.RpgData.BoosterElapsed;

                protocolMask |= 2;
            }
            else
            {
                boosterId = -1;
                glowAlpha = 0.0f;

                protocolMask &= ~2;
            }
        }
    }

    /// <summary>
    /// The field order here is the wire format. ReadParameters must read the same fields in the
    /// same order, and the optional blocks only when the same mask bits are set. Only the yaw of
    /// the rotation is sent.
    /// </summary>
    private void WriteParameters(BitStream stream)
    {
        stream.WriteInt32(protocolMask);
        stream.WriteVector3(position);
        stream.WriteSingle(rotation.eulerAngles.y);
        stream.WriteSingle(contenderTime);
        stream.WriteInt32(nameHashLayerBase);
        stream.WriteInt32(nameHashLayerHand);
        stream.WriteInt32(nameHashLayerAim);
        stream.WriteInt32(nameHashLayerVoice);
        stream.WriteSingle(mecanimX);
        stream.WriteSingle(mecanimY);
        stream.WriteSingle(handLayerWeight);
        stream.WriteSingle(aimDirection);

        if ((protocolMask & 1) == 1)
        {
            stream.WriteSingle(deadCutOff);
            stream.WriteSingle(burnCutOff);
        }

        if ((protocolMask & 2) == 2)
        {
            stream.WriteInt32(boosterId);
            stream.WriteSingle(glowAlpha);
        }

        // Marks a successful send for the owner's one-minute warning in Update.
        sendPacketTime = Time.time;
    }

    /// <summary>
    /// Remote side. Fills the fields that UpdateContender consumes. When a mask bit is clear, the
    /// matching values fall back to the alive or no-booster defaults, so stale death or glow data
    /// is never shown.
    /// </summary>
    private void ReadParameters(BitStream stream)
    {
        protocolMask = stream.ReadInt32();
        position = stream.ReadVector3();
        // The rotation is rebuilt from yaw only, so the copy stays upright whatever pitch or roll
        // the sender had.
        rotation = Quaternion.Euler(0, stream.ReadSingle(), 0);
        contenderTime = stream.ReadSingle();
        nameHashLayerBase = stream.ReadInt32();
        nameHashLayerHand = stream.ReadInt32();
        nameHashLayerAim = stream.ReadInt32();
        nameHashLayerVoice = stream.ReadInt32();
        mecanimX = stream.ReadSingle();
        mecanimY = stream.ReadSingle();
        handLayerWeight = stream.ReadSingle();
        aimDirection = stream.ReadSingle();

        if ((protocolMask & 1) == 1)
        {
            deadCutOff = stream.ReadSingle();
            burnCutOff = stream.ReadSingle();

            // A dead sender should not report a cut-off of exactly zero. Such a packet is only
            // logged, at most once per minute through cheatTime, and its values are still applied.
            if (deadCutOff == 0.0f && Time.time - cheatTime > 60f)
            {
                if (Logger != null) Logger.Send(NickName + " is cheater because deadCutOff can't be zero", ErrorLevel.warning);
                cheatTime = Time.time;
            }
        }
        else
        {
            deadCutOff = 1.0f;
            burnCutOff = -1.0f;
        }
        if ((protocolMask & 2) == 2)
        {
            boosterId = stream.ReadInt32();
            glowAlpha = stream.ReadSingle();
        }
        else
        {
            boosterId = -1;
            glowAlpha = 0.0f;
        }
        receivePacketTime = Time.time;
    }

    [ObfuscationAttribute(Exclude = true)]
    private void uLink_OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
    {
        if (stream.isWriting)
        {
            SetupParameters();

            if (UserInputManager.LagsOn == false)
                WriteParameters(stream);
        }
        else
        {
            ReadParameters(stream);
        }
    }

    /// <summary>
    /// Death notice for this character. With an Entity, the reaction behaviour plays the death
    /// animation, the UI is told who killed it, and tournament lives are updated. Without an
    /// Entity, it only stops casting shadows, disables the collider and sets isDead. isDead keeps
    /// UpdateContender from forcing the idle fallback.
    /// </summary>
    [RPC]
    void NotifyPersonAboutDeath(DeathBehaviour.AnimType deathType, float deathDuration, String killerName, int killerType, int ammoId, int tournamentLifesLeft, NetworkMessageInfo info)
    {
        LogCommand("NotifyPersonAboutDeath", info, new object[] { deathType, deathDuration, killerName, killerType, ammoId, tournamentLifesLeft } );
        // Caches the materials here if nothing has accessed Materials yet.
        CreateMaterials();

        
        Entity entity = GetComponent<Entity>();
        if (entity != null)
        {
            ReactionBehaviour reaction = entity.FindBehaviour(BehaviourType.Reaction) as ReactionBehaviour;
            reaction.Die(deathType, deathDuration);

            FormEventListener listener = gameObject.GetComponent<FormEventListener>();
            if (listener != null)
                listener.OnDeath(killerName, killerType, ammoId);

            if (entity.RpgData != null)
                entity.RpgData.TournamentLifesLeft = tournamentLifesLeft;
        }
        else
        {
            if (renderers != null)
            {
                for (Int32 i = 0; i < renderers.Length; ++i)
                {
                    Renderer rend = renderers[i];
                    if (rend != null)
                        rend.castShadows = false;
                }
            }

            if (collider != null)
                collider.enabled = false;

            isDead = true;
        }
    }

    /// <summary>
    /// Resurrection notice. The DeathBehaviour normally handles the respawn. When it is missing,
    /// the entity is moved directly, marked alive, and other peers are told through
    /// ConfirmResurrection. Without an Entity, only shadows and the collider are restored; isDead
    /// is cleared later by ConfirmResurrection.
    /// </summary>
    [RPC]
    void NotifyPersonAboutResurrect(Vector3 position, Quaternion rotation, NetworkMessageInfo info)
    {
        LogCommand("NotifyPersonAboutResurrect", info, new object[] { position, rotation } );
        Entity entity = GetComponent<Entity>();

        if (entity != null)
        {
            DeathBehaviour deathBehaviour = entity.FindBehaviour(BehaviourType.Death) as DeathBehaviour;
            if (deathBehaviour != null)
            {
                deathBehaviour.Resurrect(position, rotation);
            }
            else
            {
                if (Logger != null) Logger.Send("DeathBehaviour is null", "Player name = " + NickName , ErrorLevel.error);
                entity.Rotation = rotation;
                entity.Position = position;
                entity.RpgData.IsDead = false;

                view.RPC("ConfirmResurrection", RPCMode.Others, position);
            }

            FormEventListener listener = gameObject.GetComponent<FormEventListener>();
            if (listener != null)
                listener.OnRessurect();
        }
        else
        {
            if (renderers != null)
            {
                for (Int32 i = 0; i < renderers.Length; ++i)
                {
                    Renderer rend = renderers[i];
                    if (rend != null)
                        rend.castShadows = true;
                }
            }

            if (collider != null)
                collider.enabled = true;
        }
    }

    [RPC]
    void NotifyPersonAboutFall(KnockDownBehaviour.AnimType fallType, Quaternion rotation, NetworkMessageInfo info)
    {
        LogCommand("NotifyPersonAboutFall", info, new object[] { fallType, rotation }); 
        Entity entity = GetComponent<Entity>();
        if (entity == null)
            return;

        // The facing direction is read before the new rotation is applied, so the knock-down uses
        // the direction the character had when it was hit.
        Vector3 direction = entity.Direction;
        entity.Rotation = rotation;

        ReactionBehaviour reaction = entity.FindBehaviour(BehaviourType.Reaction) as ReactionBehaviour;
        if (reaction != null)
            reaction.KnockDown(fallType, direction);
    }

    [RPC]
    void NotifyPersonAboutHit(HitBehaviour.AnimType hitType, NetworkMessageInfo info)
    {
        LogCommand("NotifyPersonAboutHit", info, new object[] { hitType } );
        Entity entity = GetComponent<Entity>();
        if (entity == null)
            return;

        ReactionBehaviour reaction = entity.FindBehaviour(BehaviourType.Reaction) as ReactionBehaviour;
        if (reaction != null)
            reaction.Hit(hitType);
    }

    /// <summary>
    /// Sums how far the client-reported killer and victim positions are from the server's copies,
    /// and accepts the hit only under 15 units. For example, 4 + 6 = 10 passes and 8 + 8 = 16
    /// fails. The victim's server position is the last position received in ReadParameters.
    /// </summary>
    bool checkDistance(Vector3 killerClientPos, Vector3 victimClientPos, Vector3 victimServerPos, Vector3 killerServerPos)
    {
        float distance = Vector3.Magnitude(killerClientPos - killerServerPos) +
                         Vector3.Magnitude(victimServerPos - victimClientPos);

        return distance < 15;
    }

    /// <summary>
    /// Range check for short-range weapons. The bonuses are in hundredths of a unit, with a base
    /// allowance of 400. For example, area 50 + range 150 + 400 = 600, so a distance of 5.5 (550)
    /// passes and 6.5 (650) fails.
    /// </summary>
    bool checkDistanceToTarget(ServerPersonBehaviour attacker, Vector3 killerPos, Vector3 victimPos)
    {
        float distance = Vector3.Magnitude(killerPos - victimPos);

        bool isCorrect = attacker.GetBonus(Stats.DamageArea) +
                         attacker.GetBonus(Stats.DamageRange) + 400 > distance * 100;

        if (!isCorrect)
        {
            Logger.Send("checkDistanceToTarget: Coordinates are wrong. attacker = " + attacker.LoginId +
                                                                        ", type =" + attacker.PersonType +
                                                                        ", distance = " + distance +
                                                                        ", clientKillerPos = " + killerPos +
                                                                        ", clientVictimPos = " + victimPos);
        }

        return isCorrect;
    }

    /// <summary>
    /// Server-side gate for hit RPCs. It returns false unless this object has a
    /// ServerPersonBehaviour, the attacker's view exists, the victim is alive and attackable, and
    /// the reported positions pass checkDistance. Flamethrower, Plasmagun and Shotgun attackers
    /// must also pass checkDistanceToTarget. Any exception is logged and treated as a rejection.
    /// </summary>
    bool checkParams(Vector3 killerPos, Vector3 victimPos, int cmdid, string sign, NetworkViewID viewId, string source, int victimsNum, float elapsed, float distance)
    {
        try
        {
            ServerPersonBehaviour behaviourOfVictim = GetComponent<ServerPersonBehaviour>();
            if (behaviourOfVictim == null)
                return false;
            
            uLink.NetworkView viewAttacker = uLink.NetworkView.Find(viewId);
            if (viewAttacker != null && behaviourOfVictim.bDead == false && behaviourOfVictim.CanAttack(viewAttacker))
            {
                ServerPersonBehaviour behaviourOfAttacker = viewAttacker.GetComponent<ServerPersonBehaviour>();

                // A failed check is logged twice, once with a warning level and once at the
                // default level, before the hit is rejected.
                if (checkDistance(killerPos, victimPos, this.position, viewAttacker.transform.position) == false)
                {
                    if (Logger != null)
                    {
                        Logger.Send    (source + ": Coordinates are wrong",
                                                    " (name = " +        (behaviourOfAttacker == null ? "" : behaviourOfAttacker.PersonName) +
                                                    ", loginid = " +        (behaviourOfAttacker == null ? -1 : behaviourOfAttacker.LoginId) +
                                                    ") viewId = " +         viewId +
                                                    ", distance = " +       distance +
                                                    ", elapsed = " +        elapsed +
                                                    ", victimsNum = " +     victimsNum +
                                                    ", clientKillerPos = " + killerPos +
                                                    ", clientVictimPos = " + victimPos +
                                                    ", serverKillerPos = " + viewAttacker.transform.position +
                                                    ", serverVictimPos = " + this.position + 
                                                    ", cmdid = " +          cmdid,
                                                    ErrorLevel.warning);
                        Logger.Send(source + ": Coordinates are wrong. (name = " + (behaviourOfAttacker == null ? "" : behaviourOfAttacker.PersonName) +
                                                    ", loginid = " + (behaviourOfAttacker == null ? -1 : behaviourOfAttacker.LoginId) +
                                                    ") viewId = " + viewId +
                                                    ", distance = " + distance +
                                                    ", elapsed = " + elapsed +
                                                    ", victimsNum = " + victimsNum +
                                                    ", clientKillerPos = " + killerPos +
                                                    ", clientVictimPos = " + victimPos +
                                                    ", serverKillerPos = " + viewAttacker.transform.position +
                                                    ", serverVictimPos = " + this.position +
                                                    ", cmdid = " + cmdid);

                    }
                    return false;
                }

                if (behaviourOfAttacker != null)
                {
                    if (behaviourOfAttacker.PersonType == PersonType.Flamethrower ||
                        behaviourOfAttacker.PersonType == PersonType.Plasmagun ||
                        behaviourOfAttacker.PersonType == PersonType.Shotgun)
                    {
                        if (checkDistanceToTarget(behaviourOfAttacker, killerPos, victimPos) == false)
                            return false;
                    }
                }
                return true;
            }
            else
                return false;
        }
        catch (Exception ex)
        {
            if (Logger != null) Logger.Send(ex.ToString(), ErrorLevel.error);
        }
        return false;
    }

    /// <summary>
    /// Direct hit reported by a client. The hit is applied only when checkParams accepts it.
    /// </summary>
    [RPC]
    void OnHitTarget(Vector3 direction, AmmoType type, NetworkViewID viewId, float distance, float elapsed, int victimsNum, Vector3 killerPos, Vector3 victimPos, int cmdid, string sign)
    {
        if (checkParams(killerPos, victimPos, cmdid, sign, viewId, "OnHitTarget", victimsNum, elapsed, distance))
        {
            OnHitTargetInternal(direction, type, false, Vector3.zero, viewId, distance, elapsed, victimsNum);
        }

    }

    /// <summary>
    /// Explosion hit. It uses the same validation, with fixed values of 0 elapsed and 1 victim, and
    /// passes the blast centre on so the damage can account for it.
    /// </summary>
    [RPC]
    void OnHitByExplosion(Vector3 direction, AmmoType type, Vector3 center, NetworkViewID viewId, float distance, Vector3 killerPos, Vector3 victimPos, int cmdid, string sign)
    {
        if (checkParams(killerPos, victimPos, cmdid, sign, viewId, "OnHitByExplosion", 0, 1, distance))
        {
            OnHitTargetInternal(direction, type, true, center, viewId, distance, 0, 1);
        }
    }

    /// <summary>
    /// Applies a validated hit. It repeats the alive and CanAttack checks because the attacker's
    /// view is looked up again. Distance goes to OnAmmoHit in hundredths and elapsed time in
    /// milliseconds; for example, 3.25 becomes 325 and 0.12 s becomes 120.
    /// </summary>
    void OnHitTargetInternal(Vector3 direction, AmmoType type, bool explosion, Vector3 center, NetworkViewID viewId, float distance, float elapsed, int victimsNum)
    {
        if (Logger != null) Logger.Send("distance = " + distance);

        ServerPersonBehaviour behaviour = GetComponent<ServerPersonBehaviour>();
        if (behaviour != null)
        {
            LobbyPerson person = behaviour.GetPerson();

            uLink.NetworkView view = uLink.NetworkView.Find(viewId);
            if (view != null && behaviour.bDead == false && behaviour.CanAttack(view))
            {
                ServerPersonBehaviour attackerBehaviour = view.GetComponent<ServerPersonBehaviour>();
                // Any hit from a flagged ammo cheater is dropped. The attacker is additionally
                // blocked and disconnected only once their real magazine count has gone below −10.
                if (CheatVerifier.IsAmmoCheater(attackerBehaviour))
                {
                    if (attackerBehaviour.GetPerson().realAmmoInMagazine < -10)
                    {
                        ServerPersonBehaviour.OnBlockLogin.Invoke(attackerBehaviour.LoginId, LoginBlockReason.UnlimitedAmmoHack, RemoteXmlConfig.AutoBanHours * 60);
                        NetworkPlayer attackerPlayer = attackerBehaviour.View.owner;
                        Network.CloseConnection(attackerPlayer, true);
                        Network.RemoveRPCs(attackerPlayer);
                        Network.DestroyPlayerObjects(attackerPlayer);
                        Network.RemoveInstantiates(attackerPlayer);

                        if (Logger != null) Logger.Send("OnBlockLogin: IsAmmoCheater == true ", " loginId = "+attackerBehaviour.LoginId + " personType = " + attackerBehaviour.PersonType, ErrorLevel.warning);
                    }
                    return;
                }

                behaviour.OnAmmoHit(direction, type, explosion, center, view, distance * 100, (int)(elapsed * 1000), victimsNum);
            }

            if (Logger != null) Logger.Send("OnHitTarget.. id1 = " + behaviour.networkView.viewID.id + " id2 = " + viewId.id);
        }
    }

    [RPC]
    void OnHealthBottle(PotionType type)
    {
        if (!Network.isServer)
        {
            FormEventListener listener = gameObject.GetComponent<FormEventListener>();
            if (listener != null)
                listener.OnHealthBottle();
        }
        else
        {
            ServerPersonBehaviour behaviour = GetComponent<ServerPersonBehaviour>();
            if (behaviour != null)
                behaviour.OnPersonHealthBottle(type);
        }
    }


    [RPC]
    void ConfirmResurrection(Vector3 newPosition)
    {
        Transform transform = Transform;
        if (transform != null)
            transform.position = newPosition;
        position = newPosition;
        if (Network.isServer)
        {
            ServerPersonBehaviour behaviour = GetComponent<ServerPersonBehaviour>();
            if (behaviour != null)
                behaviour.OnResurrectConfirm();
        }


        isDead = false;
    }


    [RPC]
    void UpdatePersonData(PersonInfo data, NetworkMessageInfo info)
    {
        LogCommand("UpdatePersonData", info, new object[] { data.ToString() } );
        Entity entity = GetComponent<Entity>();
        if (entity != null)
        {
            entity.RpgData.MagazineCapacity = data.MagazineCapacity;
            entity.RpgData.TotalAmmo = data.TotalAmmoCount;
            // A negative total keeps its value and fills the magazine to capacity. Otherwise the
            // magazine is filled from the reserve; for example, a total of 25 with capacity 10
            // gives 10 loaded and 15 left.
            if (entity.RpgData.TotalAmmo < 0)
                entity.RpgData.CurrentCapacity = entity.RpgData.MagazineCapacity;
            else
            {
                int cur = Math.Min(entity.RpgData.TotalAmmo, entity.RpgData.MagazineCapacity);
                entity.RpgData.CurrentCapacity = cur;
                entity.RpgData.TotalAmmo -= cur;
            }


		    entity.RpgData.RateOfFire = data.RateOfFire;
            entity.RpgData.ReloadMult = data.ReloadMult;
    		entity.RpgData.WeaponUpgrade = data.WeaponUpgrade;
            entity.RpgData.UpdateDataFromServer = true;
            // Damage range, damage area and turret area arrive in hundredths and are converted
            // back to units here.
            entity.RpgData.DamageRange = data.DamageRange / 100.0f;
            entity.RpgData.DamageArea = data.DamageArea / 100.0f;
            entity.RpgData.BirdRank = data.BirdRank;
            entity.RpgData.BirdCount = data.BirdCount;
            entity.RpgData.WeaponCooldown = data.WeaponCooldown;
            entity.RpgData.BirdId = data.BirdId;
            entity.RpgData.AmmoId = data.AmmoId;
            entity.RpgData.ElixirHealthId = data.HpElixirItemId;
            entity.RpgData.ElixirEnergyId = data.EnergyElixirItemId;
            entity.RpgData.IsPersonDataReceived = true;
            entity.RpgData.BirdDamageArea = data.BirdDamageArea;
            entity.RpgData.TurretDamageArea = data.TurretDamageArea / 100.0f;
            entity.RpgData.TurretAngle = data.TurretAngle;
            entity.RpgData.BirdCooldown = data.BirdCooldown;
            entity.RpgData.TeamID = teamId = data.TeamId;
            // Health starts full, as a fraction, whenever a loadout arrives.
            entity.RpgData.Health = 1.0f;
            entity.RpgData.JumpRank = data.JumpRank;
            entity.RpgData.AmmoRank = data.AmmoRank;
            entity.RpgData.TournamentLifesLeft = data.TournamentLifesLeft;
            entity.RpgData.AccessoryId = data.HeadId;

            FormEventListener listener = gameObject.GetComponent<FormEventListener>();
            if (listener != null)
                listener.OnBottleInitCount(data.HpElixirCount, data.EnergyElixirCount);

            WeaponBehaviour weapon = entity.GetWeapon();
            if (weapon != null)
            {
                weapon.Refresh();
            }

            entity.Loader.LoadAccessories();

			EventListener eventListener = gameObject.GetComponent<EventListener>();
            if (eventListener != null) 
				eventListener.UpdateBirds();

            SharedGameData data2 = SharedData();
            if (data2 != null)
                data2.PlayerTeamId = teamId;

        }
    }    

    /// <summary>
    /// Loadout packet sent from the server to the owning client once the character is instantiated.
    /// </summary>
    public class PersonInfo
    {
        private int   magazineCapacity;
        private int   totalAmmoCount;
        private float weaponCooldown;
        private int   rateOfFire;
        private float reloadMult;
        private int   weaponUpgrade;
        private int   ammoRank;
        private int   ammoId;
        private int   birdId;
        private int   jumpRank;

        public int    MagazineCapacity { get { return magazineCapacity; } set { magazineCapacity = value; } }
        public int    TotalAmmoCount { get { return totalAmmoCount; } set { totalAmmoCount = value; } }
        public float  WeaponCooldown { get { return weaponCooldown; } set { weaponCooldown = value; } }
        /// <summary>
        /// The getter replaces an unset or non-positive rate with 10. It also writes the
        /// replacement back, so later reads return the same value.
        /// </summary>
        public int    RateOfFire
        {
            get
            {
                if (rateOfFire <= 0)
                    rateOfFire = 10;
                return rateOfFire;
            }
            set { rateOfFire = value; }
        }
        /// <summary>
        /// The getter treats a non-positive multiplier as 1, storing the replacement just as
        /// RateOfFire does.
        /// </summary>
        public float  ReloadMult
        {
            get
            {
                if (reloadMult <= 0f)
                    reloadMult = 1f;
                return reloadMult;
            }
            set { reloadMult = value; }
        }
        /// <summary>
        /// The getter clamps the upgrade level to the range 0..MAX_WEAPON_UPGRADE and stores the
        /// clamped value.
        /// </summary>
        public int    WeaponUpgrade
        {
            get
            {
                if (weaponUpgrade < 0)
                    weaponUpgrade = 0;
                if (weaponUpgrade > Assets.Scripts.CommonServerData.ServerDataCollections.MAX_WEAPON_UPGRADE)
                    weaponUpgrade = Assets.Scripts.CommonServerData.ServerDataCollections.MAX_WEAPON_UPGRADE;
                return weaponUpgrade;
            }
            set { weaponUpgrade = value; }
        }
        public int   DamageArea { get; set; }
        public int   DamageRange { get; set; }
        public int   BirdRank { get; set; }
        public int   BirdCount { get; set; }
        public int   HpElixirCount { get; set; }
        public int   EnergyElixirCount { get; set; }
        public float BirdDamageArea { get; set; }
        public float TurretDamageArea { get; set; }
        public int   TurretAngle { get; set; }
        public int   BirdCooldown { get; set; }

        public int   AmmoRank { get { return ammoRank; } set { ammoRank = value; } }
        public int   AmmoId { get { return ammoId; } set { ammoId = value; } }
        public int   BirdId { get { return birdId; } set { birdId = value; } }

        public int TournamentLifesLeft { get; set; }

        public int   HeadId { get; set; }
        public int TeamId;
        public int HpElixirItemId;
        public int EnergyElixirItemId;

        public int JumpRank { get { return jumpRank; } set { jumpRank = value; } }
        public int AmmoUpgradeId { get; set; }                                 // not transfer over the net

        /// <summary>
        /// Writes 25 values in a fixed order that DeSerialize mirrors exactly. ReloadMult and
        /// WeaponUpgrade are written through their getters, so they go out already corrected. The
        /// rate of fire is written from the raw field, and the receiver corrects it when it reads
        /// RateOfFire.
        /// </summary>
        public static void Serialize(BitStream stream, System.Object value, params System.Object[] codecOptions)
        {
            PersonInfo info = (PersonInfo)value;
            stream.Write<int>(info.magazineCapacity);            
            stream.Write<int>(info.totalAmmoCount);            
            stream.Write<float>(info.weaponCooldown);            
            stream.Write<int>(info.rateOfFire);            
            stream.Write<float>(info.ReloadMult);        
            stream.Write<int>(info.WeaponUpgrade);        
            stream.Write<int>(info.DamageArea);            
            stream.Write<int>(info.DamageRange);
            stream.Write<int>(info.BirdRank);
            stream.Write<int>(info.BirdCount);
            stream.Write<int>(info.HpElixirCount);
            stream.Write<int>(info.EnergyElixirCount);
            stream.Write<int>(info.AmmoId);
            stream.Write<int>(info.BirdId);
            stream.Write<int>(info.TeamId);
            stream.Write<int>(info.HpElixirItemId);
            stream.Write<int>(info.EnergyElixirItemId);
            stream.Write<float>(info.BirdDamageArea); 
            stream.Write<float>(info.TurretDamageArea);
            stream.Write<int>(info.TurretAngle);
            stream.Write<int>(info.BirdCooldown);
            stream.Write<int>(info.JumpRank);        
        
            stream.Write<int>(info.AmmoRank);
            stream.Write<int>(info.TournamentLifesLeft);
            stream.Write<int>(info.HeadId);
        }

        /// <summary>
        /// Reads the fields back in Serialize's order. AmmoUpgradeId is not part of the stream, so
        /// it keeps its default value.
        /// </summary>
        public static System.Object DeSerialize(BitStream stream, params System.Object[] codecOptions)
        {
            int     magazineCapacity  = stream.Read<int>();
            int     totalAmmoCount    = stream.Read<int>();
            float   weaponCooldown    = stream.Read<float>();
            int     rateOfFire        = stream.Read<int>();
            float   reloadMult        = stream.Read<float>();
            int     weaponUpgrade     = stream.Read<int>();
            int    DamageArea   = stream.Read<int>();
            int    DamageRange  = stream.Read<int>();
            int    birdRank     = stream.Read<int>();
            int    birdCount    = stream.Read<int>();
            int    hpCount      = stream.Read<int>();
            int    enhCount     = stream.Read<int>();
            int    ammoId       = stream.Read<int>();
            int    birdId       = stream.Read<int>();
            int    teamId       = stream.Read<int>();
            int    hpId         = stream.Read<int>(); 
            int    enhId        = stream.Read<int>(); 
            float birdArea      = stream.Read<float>();
            float turretArea    = stream.Read<float>();
            int    turretAngle  = stream.Read<int>();
            int    birdCooldown = stream.Read<int>();
            int    jumpRank     = stream.Read<int>();
            int    heavyRank     = stream.Read<int>();
            int    life         = stream.Read<int>();
            int    headId       = stream.Read<int>();

            return new PersonInfo { magazineCapacity = magazineCapacity,
                                    totalAmmoCount = totalAmmoCount,
                                    weaponCooldown = weaponCooldown,
                                    rateOfFire = rateOfFire,
                                    reloadMult = reloadMult,
                                    weaponUpgrade = weaponUpgrade,
                                    DamageArea = DamageArea,
                                    DamageRange = DamageRange,
									BirdRank = birdRank,
         					        BirdCount = birdCount,
                                    HpElixirCount = hpCount,
                                    EnergyElixirCount = enhCount,
                                    AmmoId = ammoId,
                                    BirdId = birdId,
                                    TeamId = teamId,
                                    HpElixirItemId = hpId,
                                    EnergyElixirItemId = enhId,
                                    BirdDamageArea = birdArea,
                                    TurretDamageArea = turretArea,
                                    TurretAngle = turretAngle,
                                    BirdCooldown = birdCooldown,
                                    JumpRank = jumpRank,
                                    AmmoRank = heavyRank,
                                    TournamentLifesLeft = life,
                                    HeadId = headId};
        }

        /// <summary>
        /// Formats a subset of the fields for the RPC log. The pooled StringBuilder is returned to
        /// ObjectPoolSB only after its text has been copied out.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder builder = ObjectPoolSB.GetObject();
            builder.Append(String.Format("\n -> MagazineCapacity: {0}\n", magazineCapacity));
            builder.Append(String.Format(" -> WeaponCooldown: {0}\n", weaponCooldown));
            builder.Append(String.Format(" -> RateOfFire: {0}\n", rateOfFire));
            builder.Append(String.Format(" -> ReloadMult: {0}\n", reloadMult));
            builder.Append(String.Format(" -> WeaponUpgrade: {0}\n", weaponUpgrade));
            builder.Append(String.Format(" -> HpElixirItemId: {0}\n", HpElixirItemId));
            builder.Append(String.Format(" -> EnergyElixirItemId: {0}\n", EnergyElixirItemId));
            builder.Append(String.Format(" -> BirdId: {0}\n", BirdId));
            builder.Append(String.Format(" -> AmmoId: {0}\n", AmmoId));
            string result = builder.ToString();
            ObjectPoolSB.Back(builder);
            return result;
        }
    }

    /// <summary>
    /// Owner asks the server to recompute the magazine after a reload. The RPC carries the rounds
    /// currently loaded.
    /// </summary>
    public void RequestMagazineCapacityOnReloadAmmo(int currentCapacity)
    {
        SendRpc("RequestMagazineCapacity", RPCMode.Server, false, currentCapacity);
    }

    /// <summary>
    /// 2:server->client Return bird info to client
    /// </summary>
    [RPC]
    void ResponseBirdInfo(int birdRank, int birdCount, int radius)
    {
        if (Logger != null) Logger.Send("ResponseBirdInfo: birdRank = " + birdRank + ", birdCount = " + birdCount + ", radius = " + radius);
        Entity entity = GetComponent<Entity>();
        if (entity != null)
        {
            {
                if (entity.RpgData != null)
                {
                    entity.RpgData.BirdRank = birdRank;
                    entity.RpgData.BirdCount = birdCount;
                    entity.RpgData.BirdDamageArea = radius;
                }
            }
        }
    }

    /// <summary>
    /// 2:server->client Return Character's magazineCapacity to client
    /// </summary>
    /// <param name="magazineCapacity">magazineCapacity to return</param>
    [RPC]
    void ResponseMagazineCapacity(int currentCapacity, int ammoRank, int ammoId, int RateOfFire, float ReloadMult, int magazineCapacity, int totalAmmo, bool buyAmmo)
    {
        Entity entity = GetComponent<Entity>();
        if (entity != null)
        {
            if (entity.RpgData != null)
            {
                entity.RpgData.MagazineCapacity = magazineCapacity;
                entity.RpgData.AmmoRank = ammoRank;
                entity.RpgData.AmmoId = ammoId;

                if (entity.RpgData.IsDead || buyAmmo)
                {
                   entity.RpgData.TotalAmmo = totalAmmo;
                   if (totalAmmo < 0)
                       entity.RpgData.CurrentCapacity = magazineCapacity;
                   else
                   {
                       int cur = Math.Min(totalAmmo, magazineCapacity);
                       entity.RpgData.TotalAmmo = totalAmmo - cur;
                       entity.RpgData.CurrentCapacity = cur;
                   }
                }
                else
                {
                    // For example, a total of 30 with 8 loaded leaves 22. A total of 5 gives −3,
                    // which becomes 0. A total of −1 gives −9, which is restored to −1, so a
                    // negative total survives this path.
                    entity.RpgData.TotalAmmo = totalAmmo - entity.RpgData.CurrentCapacity;
                    if (entity.RpgData.TotalAmmo < 0)
                        entity.RpgData.TotalAmmo = totalAmmo == -1 ? -1 : 0;
                }

            }
        }
    }

    /// <summary> MagazineCapacity of Weapon
    /// Executed on Server
    /// </summary>
    /// <param name="currentCapacity">What is the Capacity of Magazine now</param>
    [RPC]
    void RequestMagazineCapacity(int currentCapacity, NetworkMessageInfo info)
    {
        if (view != null)
        {
            if (Logger != null) Logger.Send("RequestMagazineCapacity " + currentCapacity);
            ServerPersonBehaviour behaviour = GetComponent<ServerPersonBehaviour>();
            if (behaviour != null)
            {
                LobbyPerson person = behaviour.GetPerson();
                if (person != null)
                    behaviour.ReloadAmmoInfo(person, currentCapacity);
            }
        }
    }

    /// <summary>
    /// Reports the loaded count to the server only when the magazine holds rounds or the reserve is
    /// exactly zero. An empty magazine with reserve left, or with a negative reserve, is not
    /// reported.
    /// </summary>
    public void SendMagazineCapacity()
    {
        Entity entity = GetComponent<Entity>();
        if (entity != null && entity.RpgData != null)
        {
            if (entity.RpgData.CurrentCapacity > 0 || entity.RpgData.TotalAmmo == 0)
            {
                SendRpc("UpdateMagazineCapacity", RPCMode.Server, false, entity.RpgData.CurrentCapacity);
            }
        }
    }

    /// MagazineCapacity of Weapon
    [RPC]
    void UpdateMagazineCapacity(int currentCapacity, NetworkMessageInfo info)
    {
        if (Logger != null) Logger.Send("UpdateMagazineCapacity: magazineCapacity = " + currentCapacity);

        if (view != null)
        {
            SharedGameData data = SharedData();
            if (data != null)
            {
                InstanceGameManager manager = data.InstanceGameManager;
                if (manager != null)
                {
                    LobbyLogin currentLogin = manager.getLogin(info.sender);
                    if (currentLogin != null)
                    {
                        ServerDatabaseManager db = data.Database;
                        if (db != null && db.dataCollections != null)
                        {
                            Assets.Scripts.CommonServerData.Entries.ItemWeapon weapon
                                    = db.dataCollections.GetWeaponByPersonType(currentLogin.personType);

                            ServerPersonBehaviour behaviour = GetComponent<ServerPersonBehaviour>();
                            LobbyPerson person = currentLogin.persons[currentLogin.personType];

                            int magazineCapacity = weapon.MagazineCapacity + behaviour.GetBonus(Stats.MagazineCapacity);
                            // Counts above the weapon's capacity plus bonus are ignored, and so
                            // are free ammo types. For ranked ammo the spent amount is reported;
                            // for example, going from 20 to 14 reports 6. Unranked paid ammo
                            // reports 0.
                            if (currentCapacity <= magazineCapacity)
                            {
                                if (person.currentAmmo != null && !person.currentAmmo.IsFree(currentLogin))
                                {
                                    int prevCount = person.ammoInMagazine;
                                    person.ammoInMagazine = currentCapacity;

                                    if (person.currentAmmo.Rank > 0)
                                    {
                                        behaviour.OnAmmoCountChange(prevCount - currentCapacity);
                                    }
                                    else if (!person.currentAmmo.IsFree(currentLogin))
                                    {
                                        behaviour.OnAmmoCountChange(0);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    [RPC]
    void OnTakeBooster(int boosterId, NetworkMessageInfo info)
    {
        if (Logger != null) Logger.Send("OnTakeBooster: boosterId = " + boosterId);

        Entity entity = GetComponent<Entity>();
        if (entity != null)
        {
            HightlightBehaviour highlightBehaviour = entity.FindBehaviour(BehaviourType.Highlight) as HightlightBehaviour;
            if (highlightBehaviour != null)
            {
                highlightBehaviour.Switch(boosterId);
            }
            else
            {
                entity.PushBehaviour(new HightlightBehaviour(boosterId));
            }
        }
    }

    [RPC]
    void OnRemoveBooster(int boosterId, NetworkMessageInfo info)
    {
        if (Logger != null) Logger.Send("OnRemoveBooster: boosterId = " + boosterId);
        Entity entity = GetComponent<Entity>();
        if (entity != null)
        {
            HightlightBehaviour highlightBehaviour = entity.FindBehaviour(BehaviourType.Highlight) as HightlightBehaviour;
            if (highlightBehaviour != null)
            {
                if (highlightBehaviour.BoosterID == boosterId)
                {
                    highlightBehaviour.BeginDestroy();                    
                }
            }
        }
    }

    [RPC]
    void StartElectroStun(bool bLightning, NetworkMessageInfo info)
    {
        LogCommand("StartElectroStun", info, new object[] { bLightning});
        Entity entity = GetComponent<Entity>();
        if (entity != null)
        {
            List<IBehaviour> behaviours = entity.GetBehaviours();
            for (int i = 0; i < behaviours.Count; i++)
            {
                behaviours[i].Interrupt(BehaviourType.Stun);
            }
            entity.PushBehaviour(new StunBehaviour(fxManager, bLightning,Logger));
        }
    }

    [RPC]
    void StopElectroStun(NetworkMessageInfo info)
    {
        LogCommand("StopElectroStun", info);
        Entity entity = GetComponent<Entity>();
        if (entity != null)
        {
            IBehaviour behaviour = entity.FindBehaviour(BehaviourType.Stun);
            entity.RemoveBehaviour(behaviour);
        }
    }

    /// <summary>
    /// Only forwards the current magazine count to the server, under SendMagazineCapacity's
    /// conditions.
    /// </summary>
    public void SavePlayerServerData()
    {
        SendMagazineCapacity();
    }

    [RPC]
    void TestHit(TestHitInfo data)
    {
        if (Logger != null) Logger.Send("Test Hit (for Dana) : " +
               "Damage = " + data.damage + " (type = " + data.damageType + "), " +
               "Crit = " + data.crit + " (chance = " + data.critChance + ", critDamage = " + data.critDamage + "), " +
               "Health before damage was taken = " + data.healthBefore + ", " +
               "Health after damage was taken = " + data.healthAfter);
    }

    [RPC]
    void TestCharacter(TestCharacterInfo data)
    {
        if (Logger != null)
        {
            Logger.Send("Test Character (for Dana) : " +
               "Running speed = " + data.runningSpeed + ", " +
               "Weapon type = " + data.weaponType + ", " +
               "Ammo type = " + data.ammoType + ", " +
               "Ammo amount = " + data.ammoAmount);
            for (int i = 0; i < data.equips.Length; i++)
                Logger.Send("Equipment: type = " + data.equips[i].type + ", amount = " + data.equips[i].amount);
            for (int i = 0; i < data.potions.Length; i++)
                Logger.Send("Potion: type = " + data.potions[i].type + ", amount = " + data.potions[i].amount);
        }
    }

    [RPC]
    void TestUser(TestUserInfo data)
    {
        if (Logger != null) Logger.Send("Test User (for Dana) : " +
               "Match experience = " + data.matchExp + ", " +
               "Game experience = " + data.gameExp + ", " +
               "Gold amount = " + data.goldAmount + ", " +
               "Diamonds amount = " + data.diamondAmount + ", " +
               "Rank = " + data.rank);
    }
    
    public float LastDamageTime
    {
        get { return lastDamageTime; }
    }

    /// <summary>
    /// Records a new health value. The damage time is stamped when health drops, or when the
    /// previous value is 0, which includes the first call; otherwise it is reset to 0. For example,
    /// going from 80 to 60 stamps the time, and going from 60 to 80 clears it.
    /// </summary>
    public void SetHealth(float hp, bool bHeal, int attackerId, DamageReason reason)
    {
        if (hp < health | health == 0)
            lastDamageTime = Time.time;
        else
            lastDamageTime = 0;

        health = hp;
        isHealed = bHeal;
        damageReason = reason;
        this.attackerId = attackerId;
    }

    public float Health
    {
        get { return health; }
    }

    public bool IsHealed
    {
        get { return isHealed; }
        set { isHealed = value; }
    }


    public int AttackerId
    {
        get { return attackerId; }
        set { attackerId = value; }
    }

    /// <summary>
    /// State packets use unreliable delivery. A lost tick just leaves contenderTime stale, and
    /// UpdateContender's half-second check reacts to that.
    /// </summary>
    public override NetworkStateSynchronization GetStateSyncMode()
    {
        return NetworkStateSynchronization.Unreliable;
    }

    public class TestHitInfo
    {
        public int                           damage;
        public bool                          crit;
        public int                           critChance;
        public int                           critDamage;
        public DamageType                    damageType;
        public float                         healthBefore;
        public float                         healthAfter;

        /// <summary>
        /// The write order has healthBefore and healthAfter before damageType. DeSerialize's object
        /// initializer reads them in that same textual order, which C# evaluates top to bottom.
        /// </summary>
        public static void Serialize(BitStream stream, System.Object value, params System.Object[] codecOptions)
        {
            TestHitInfo info = (TestHitInfo)value;
            stream.Write<int>(info.damage);
            stream.Write<bool>(info.crit);
            stream.Write<int>(info.critChance);
            stream.Write<int>(info.critDamage);
            stream.Write<float>(info.healthBefore);
            stream.Write<float>(info.healthAfter);
            stream.Write<int>((int)info.damageType);
        }

        public static System.Object DeSerialize(BitStream stream, params System.Object[] codecOptions)
        {
            return new TestHitInfo() { damage = stream.Read<int>(),
                                       crit = stream.Read<bool>(),
                                       critChance = stream.Read<int>(),
                                       critDamage = stream.Read<int>(),
                                       healthBefore = stream.Read<float>(),
                                       healthAfter = stream.Read<float>(),
                                       damageType = (DamageType)stream.Read<int>() };
        }
    }

    public class TestCharacterInfo
    {
        public float runningSpeed;
        public int                           weaponType;
        public int                           ammoType;
        public int                           ammoAmount;
        public int                           equipsCount;
        public Pair[]                        equips;
        public int                           potionsCount;
        public Pair[]                        potions;

        /// <summary>
        /// Each list is written as a count followed by type/amount pairs. The reader trusts the
        /// count, so equipsCount and potionsCount must equal the array lengths, or every later read
        /// in the stream shifts.
        /// </summary>
        public static void Serialize(BitStream stream, System.Object value, params System.Object[] codecOptions)
        {
            TestCharacterInfo info = (TestCharacterInfo)value;
            stream.Write<float>(info.runningSpeed);
            stream.Write<int>(info.weaponType);
            stream.Write<int>(info.ammoType);
            stream.Write<int>(info.ammoAmount);
            stream.Write<int>(info.equipsCount);
            for (int i = 0; i < info.equips.Length; i++)
            {
                stream.Write<int>(info.equips[i].type);
                stream.Write<int>(info.equips[i].amount);
            }
            stream.Write<int>(info.potionsCount);
            for (int i = 0; i < info.potions.Length; i++)
            {
                stream.Write<int>(info.potions[i].type);
                stream.Write<int>(info.potions[i].amount);
            }
        }

        public static System.Object DeSerialize(BitStream stream, params System.Object[] codecOptions)
        {
            TestCharacterInfo info = new TestCharacterInfo();
            info.runningSpeed = stream.Read<float>();
            info.weaponType = stream.Read<int>();
            info.ammoType = stream.Read<int>();
            info.ammoAmount = stream.Read<int>();
            info.equipsCount = stream.Read<int>();
            // A zero or negative count gives an empty array, and the read loop then does nothing.
            if (info.equipsCount > 0)
                info.equips = new Pair[info.equipsCount];
            else
                info.equips = new Pair[0];
            for (int i = 0; i < info.equipsCount; i++)
            {
                info.equips[i] = new Pair() { type = stream.Read<int>(), amount = stream.Read<int>() };
            }
            info.potionsCount = stream.Read<int>();
            if (info.potionsCount > 0)
                info.potions = new Pair[info.potionsCount];
            else
                info.potions = new Pair[0];
            for (int i = 0; i < info.potionsCount; i++)
            {
                info.potions[i] = new Pair() { type = stream.Read<int>(), amount = stream.Read<int>() };
            }
            return info;
        }

        /// <summary>
        /// One entry of the equipment or potion list, sent as two ints.
        /// </summary>
        public struct Pair
        {
            public int type;
            public int amount;
        }
    }

    public class TestUserInfo
    {
        public int matchExp;
        public int gameExp;
        public int goldAmount;
        public int diamondAmount;
        public int rank;

        public static void Serialize(BitStream stream, System.Object value, params System.Object[] codecOptions)
        {
            TestUserInfo info = (TestUserInfo)value;
            stream.Write<int>(info.matchExp);
            stream.Write<int>(info.gameExp);
            stream.Write<int>(info.goldAmount);
            stream.Write<int>(info.diamondAmount);
            stream.Write<int>(info.rank);
        }

        public static System.Object DeSerialize(BitStream stream, params System.Object[] codecOptions)
        {
            return new TestUserInfo() { matchExp = stream.Read<int>(),
                                        gameExp = stream.Read<int>(),
                                        goldAmount = stream.Read<int>(),
                                        diamondAmount = stream.Read<int>(),
                                        rank = stream.Read<int>() };
        }
    }

    /// <summary>
    /// Owner tells the server that the death animation has finished. The server handles it in
    /// OnPersonDead through DeathAnimEnd.
    /// </summary>
    public void SendOnPersonDead()
    {
        this.SendRpc("OnPersonDead", RPCMode.Server, true);
    }

    [RPC]
    void OnPersonDead(NetworkMessageInfo info)
    {
        ServerPersonBehaviour behaviour = GetComponent<ServerPersonBehaviour>();
        if (behaviour != null)
        {
                behaviour.DeathAnimEnd();
        }
    }

    /// <summary>
    /// Sent to the killer. It fires the animator's "Kill" trigger and notifies the UI.
    /// </summary>
    [RPC]
    public void OnKillEnemy(NetworkMessageInfo info)
    {
        LogCommand("OnKillEnemy", info);
        if (animator != null)
        {
            animator.SetTrigger("Kill");
        }

        FormEventListener listener = gameObject.GetComponent<FormEventListener>();
        if (listener != null)
            listener.OnKill();
    }

    /// <summary>
    /// Owner asks the server to reload, passing the rounds still loaded. The server side hands them
    /// to ReloadAmmo.
    /// </summary>
    public void SendReloadWeapon(int currentCapacity)
    {
        SendRpc("ReloadWeapon", RPCMode.Server, false, currentCapacity);
    }

    [RPC]
    void ReloadWeapon(int currentCapacity, NetworkMessageInfo info)
    {
        if (view != null)
        {
            if (Logger != null) Logger.Send("RequestMagazineCapacity " + currentCapacity);
            ServerPersonBehaviour behaviour = GetComponent<ServerPersonBehaviour>();
            if (behaviour != null)
            {
                LobbyPerson person = behaviour.GetPerson();
                if (person != null)
                    behaviour.ReloadAmmo(person, currentCapacity, false);
            }
        }
    }

    /// <summary>
    /// Speeds arrive as percentages and are capped at 1.0. For example, 150 becomes 1.0 and 75
    /// becomes 0.75. Only Reload and Run are handled, and any other action type is ignored.
    /// </summary>
    [RPC]
    void ChangeActionSpeed(ActionType actionType, int speed, NetworkMessageInfo info)
    {
        LogCommand("ChangeActionSpeed", info, new object[] { actionType, speed });
        Entity entity = GetComponent<Entity>();
        if (entity != null)
        {
            float realSpeed = Mathf.Min(1.0f, speed / 100f);
            switch (actionType)
            {
                case ActionType.Reload:
                    entity.RpgData.ReloadSpeed = realSpeed;
                    break;
                case ActionType.Run:
                    entity.RpgData.RunSpeed = realSpeed;
                    break;
            }
        }
    }

    /// <summary>
    /// Plays the explosion vibration pattern on this device.
    /// </summary>
    [RPC]
    void ExplosionNearby(NetworkMessageInfo info)
    {
        LogCommand("ExplosionNearby", info);
        VibrationManager.Instance.PlayExplosion(77);
    }
}
