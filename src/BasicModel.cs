/*
 * Loads and instantiates the game object for the entity described by root.RpgData. Load resolves a
 * resource path: unpacked assets come from an asset bundle loaded asynchronously, while packed
 * ones use the prefab registered with INetworkManager under the entity's name. Either way,
 * InitGameObject creates the object, through uLink when connected and allowed or as a local copy
 * otherwise. It then wires the network receiver, Entity component, physics, animator and person
 * listeners before calling root.ShowModel. Dispose destroys network-aware objects through uLink
 * before the base cleanup runs.
 */
using UnityEngine;
using System;
using Assets.Scripts.CommonServerData.Entries;

class BasicModel : BaseModel
{
    protected PersonsConfig config;
    public BasicModel(EntityLoader root, IResourceManager resourceManager, BehavioursPool behaviours, IPathBuilder pathBuilder, PersonsConfig config)
        : base(root, resourceManager, behaviours, pathBuilder)
    {
        this.config = config;
    }

    public override ModelType ModelType
    {
        get
        {
            return ModelType.Basic;
        }
    }

    public override void Load()
    {
        if (root != null && root.RpgData != null)
        {
            bool isPacked = false;
            // GetPath fills isPacked, which decides between the bundle path and the registered
            // prefab.
            string resPath = GetPath(root.RpgData.Type, root.RpgData.Name, root.RpgData.PersonType, root.RpgData.BirdType, ref isPacked);
            if (!isPacked)
            {
                var resource = resourceManager.GetAssetBundle(resPath);
                // Handlers are attached before Load is called, and each handler detaches both when
                // it runs.
                resource.OnReady += OnPrefabReady;
                resource.OnError += OnPrefabError;
                resource.Load();
            }
            else
            {
                var prefab = INetworkManager.Instance.FindPrefab(root.RpgData.Name);
                // A packed prefab serves as both the online and the offline template.
                if (prefab != null)
                    InitGameObject(prefab, prefab);
            }
        }
    }

    private string GetPath(EntityType type, string name, PersonType personType, BirdType birdType, ref bool isPacked)
    {
        if (pathBuilder != null)
        {
            GameObject instantiableObject = INetworkManager.Instance.FindPrefab(name);
            // Continues for types that are not network-aware, and for network-aware types only
            // when a prefab is registered under the name. Otherwise the path is empty.
            if (!INetworkManager.Instance.IsNetworkAware(type) || (INetworkManager.Instance.IsNetworkAware(type) && instantiableObject != null))
            {
                string packName = INetworkManager.Instance.GetPack(name);
                // A non-empty pack name marks the asset as packed. Persons, birds and turrets have
                // no packed path, and Effect has no unpacked one; such combinations fall through
                // to an empty string.
                isPacked = !string.IsNullOrEmpty(packName);
                if (!isPacked)
                {
                    switch (type)
                    {
                        case EntityType.Person: return pathBuilder.GetHeroPath(name);
                        case EntityType.Ammo: return pathBuilder.GetBulletPath(personType, name);
                        case EntityType.Weapon: return pathBuilder.GetWeaponPath(personType, name);
                        case EntityType.WeaponPart: return pathBuilder.GetWeaponPartPath(personType, name);
                        case EntityType.Bird: return pathBuilder.GetBirdPath(birdType, name);
                        case EntityType.Booster: return pathBuilder.GetBoosterPath(name);
                        case EntityType.Turret: return pathBuilder.GetTurretPath();
                        case EntityType.Accessory: return pathBuilder.GetAccessoryPartPath(name);
                    }
                }
                else
                {
                    switch (type)
                    {
                        case EntityType.Ammo:
                        case EntityType.Weapon:
                        case EntityType.WeaponPart:
                        case EntityType.Effect:
                        case EntityType.Booster:
                        case EntityType.Accessory:
                            return pathBuilder.GetAssetPackPath(name, type);
                    }
                }
            }
        }
        return string.Empty;
    }

    private void OnPrefabReady(object sender, System.EventArgs e)
    {
        var res = sender as AssetBundleResource;
        if (res == null)
            return;

        res.OnReady -= OnPrefabReady;
        res.OnError -= OnPrefabError;

        var prefab = res.Data as GameObject;
        if (prefab != null && root != null && root.RpgData != null)
        {
            // Network-aware types instantiate the registered prefab online and keep the bundle
            // prefab as the offline fallback. Other types use the bundle prefab for both.
            var prototype = INetworkManager.Instance.IsNetworkAware(root.RpgData.Type) ? INetworkManager.Instance.FindPrefab(root.RpgData.Name) : prefab;
            if (prototype != null)
                InitGameObject(prototype, prefab);
            else
                ILogger.Instance.Send(string.Format("Prefab {0} isn't registered", root.RpgData.Name), ErrorLevel.error);
                
        }
    }

    private void InitGameObject(GameObject prototype, GameObject prefab)
    {
        Vector3 position = root.RpgData.Position;
        // LookRotation needs a non-zero vector, so a zero direction falls back to identity.
        Quaternion rotation = root.RpgData.Direction != Vector3.zero ? Quaternion.LookRotation(root.RpgData.Direction) : Quaternion.identity;
        // Lobby entities are never network-instantiated.
        realObject = CreateGameObject(prototype, prefab, position, rotation, !root.RpgData.IsLobby);

        if (realObject != null)
        {
            INetworkManager.Instance.Activate(realObject, root.RpgData.Type);
            bool isFxReceiverHack = false;
            INetworkDataReceiver receiver = CreateNetworkReceiver(root.RpgData.Name, ref isFxReceiverHack);
            // Only booster receivers and plain ammo receivers are activated here. Effect-based
            // ammo receivers were already initialised by InitHackFxReceiver.
            switch (root.RpgData.Type)
            {
                case EntityType.Booster:
                case EntityType.Ammo:
                    if (receiver != null && !isFxReceiverHack)
                        receiver.ActivateActor();
                    break;
                default:
                    break;
            }

            realObject.transform.parent = root.transform;
            cachedEntity = realObject.AddComponent<Entity>();
            if (cachedEntity != null)
                cachedEntity.Init(root, behaviours);

            var view = realObject.GetComponent<uLink.NetworkView>();
            if (view != null)
            {
                // For ammo this sends the spawn message. The view ID is then kept on RpgData,
                // where effects later read it as CastorID.
                CallRpc(view, position, rotation, root.RpgData.AmmoRank);
                root.RpgData.ViewID = view.viewID;
            }

            var rigidbody = realObject.GetComponent<Rigidbody>();
            if (rigidbody != null)
            {
                switch (root.RpgData.Type)
                {
                    case EntityType.Person:
                        // Persons in the lobby stay kinematic, and every other rigidbody is
                        // simulated.
                        rigidbody.isKinematic = root.RpgData.IsLobby;
                        break;
                    default:
                        rigidbody.isKinematic = false;
                        break;
                }
            }

            var animator = realObject.GetComponent<Animator>();
            if (animator != null)
            {
                animator.enabled = true;
                // Root motion lets the animation clips move the object.
                animator.applyRootMotion = true;
            }

            switch (root.RpgData.Type)
            {
                case EntityType.Person:
                    // Sets the layer on the whole hierarchy, not only the root object.
                    Utils3D.SetLayerRecursively(realObject, LayerMask.NameToLayer("Hero"));

                    var listener = realObject.GetComponent<EventListener>();
                    if (listener != null)
                        listener.Init(cachedEntity, config);

                    var formListener = realObject.AddComponent<FormEventListener>();
                    if (formListener != null)
                        formListener.Init(true);

                    var playSoundController = realObject.GetComponent<PlaySoundController>();
                    if (playSoundController != null)
                        playSoundController.IsPlayer = true;
                    break;
            }

            root.ShowModel(this);
        }
    }

    private void InitHackFxReceiver(string name, EffectDataReceiver hackReceiver)
    {
        var fxManager = IFxManager.Instance;
        // Looks up the effect description by the entity name. Without a match, the receiver is
        // left uninitialised.
        FxDesc fx = fxManager.Config.Get(name);
        if (fx != null)
            hackReceiver.Initialize(fx, root.RpgData, fx.SyncAnimation, true);
    }

    private INetworkDataReceiver CreateNetworkReceiver(string name, ref bool fxHack)
    {
        INetworkDataReceiver receiver = null;
        switch (root.RpgData.Type)
        {
            case EntityType.Person:
                receiver = realObject.GetComponent<PersonDataReceiver>();
                break;
            case EntityType.Ammo:
                // Flame, plasma and shot ammo are driven by an effect receiver. Other ammo uses
                // BulletDataReceiver.
                if (root.RpgData.AmmoType == AmmoType.Flame ||
                    root.RpgData.AmmoType == AmmoType.Plasma ||
                    root.RpgData.AmmoType == AmmoType.Shot)
                {
                    var effect = realObject.GetComponent<EffectDataReceiver>();
                    if (effect != null)
                    {
                        InitHackFxReceiver(name, effect);
                        receiver = effect;
                        fxHack = true;
                    }
                }
                else
                    receiver = realObject.GetComponent<BulletDataReceiver>();
                break;
            case EntityType.Booster:
                receiver = realObject.GetComponent<BoosterDataReceiver>();
                break;
        }

        if (receiver != null)
        {
            // Receivers stay enabled only while uLink is connected.
            if (uLink.Network.status != uLink.NetworkStatus.Connected)
                receiver.enabled = false;
            else
                receiver.enabled = true;
        }

        return receiver;
    }

    public override void Dispose()
    {
        // realObject is cleared after the network destroy and before base.Dispose runs.
        if (IsNetworkAware())
        {
            uLink.Network.Destroy(realObject);
            realObject = null;
        }

        base.Dispose();
    }

    private bool IsNetworkAware()
    {
        if (root == null || root.RpgData == null || realObject == null)
            return false;
        var view = realObject.GetComponent<uLink.NetworkView>();
        if (view == null)
            return false;

        if (uLink.Network.status != uLink.NetworkStatus.Connected)
            return false;

        // Ammo and boosters are absent here, which matches CreateGameObject instantiating them
        // locally even when connected.
        switch (root.RpgData.Type)
        {
            case EntityType.Person:
            case EntityType.Weapon:
            case EntityType.WeaponPart:
            case EntityType.Bird:
            case EntityType.Turret:
            case EntityType.Accessory:
                return true;
        }

        return false;
    }

    private GameObject CreateGameObject(GameObject onlineObj, GameObject offlineObj, Vector3 position, Quaternion rotation, bool online)
    {
        GameObject obj = null;
        // Network instantiation needs a connection, a NetworkView on the online template and a
        // non-lobby entity. In every other case the offline prefab is copied locally.
        if (uLink.Network.status == uLink.NetworkStatus.Connected && onlineObj.GetComponent<uLink.NetworkView>() != null && online)
        {
            switch (root.RpgData.Type)
            {
                case EntityType.Person:
                    // The arguments after group 0 differ per type: person type as an int, attacker
                    // view ID, and for parts, birds and accessories their own ID as well.
                    obj = uLink.Network.Instantiate(onlineObj, position, rotation, 0, (int)root.RpgData.PersonType);
                    break;
                case EntityType.Weapon:
                    obj = uLink.Network.Instantiate(onlineObj, position, rotation, 0, root.RpgData.AttackerViewID);
                    break;
                case EntityType.Ammo:
                    obj = UnityEngine.Object.Instantiate(onlineObj, position, rotation) as GameObject;
                    break;
                case EntityType.WeaponPart:
                    obj = uLink.Network.Instantiate(onlineObj, position, rotation, 0, root.RpgData.AttackerViewID, root.RpgData.WeaponPartId);
                    break;
                case EntityType.Bird:
                    obj = uLink.Network.Instantiate(onlineObj, position, rotation, 0, root.RpgData.AttackerViewID, root.RpgData.BirdId);
                    break;
                case EntityType.Booster:
                    obj = UnityEngine.Object.Instantiate(onlineObj, position, rotation) as GameObject;
                    break;
                case EntityType.Turret:
                    obj = uLink.Network.Instantiate(onlineObj, position, rotation, 0);
                    break;
                case EntityType.Accessory:
                    obj = uLink.Network.Instantiate(onlineObj, position, rotation, 0, root.RpgData.AttackerViewID, root.RpgData.AccessoryId);
                    break;
            }
        }
        else
            obj = UnityEngine.Object.Instantiate(offlineObj, position, rotation) as GameObject;

        return obj;
    }

    private void CallRpc(uLink.NetworkView view, Vector3 position, Quaternion rotation, int ammoUpgrade)
    {
        switch (root.RpgData.Type)
        {
            case EntityType.Ammo:
                {
                    // Only ammo sends a spawn message, and only while connected; AmmoRank is
                    // passed as the upgrade level.
                    if (uLink.Network.status == uLink.NetworkStatus.Connected)
                    {
                        var client = INetworkManager.Instance.Client;
                        if (client != null)
                            client.SendSpawnBullet(root.RpgData.AmmoId, root.RpgData.AttackerViewID, view, false, position, root.RpgData.Direction, ammoUpgrade);
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// On failure the handlers are only detached, and no object is created.
    /// </summary>
    private void OnPrefabError(object sender, System.EventArgs e)
    {
        var res = sender as IResource;
        if (res == null)
            return;

        res.OnReady -= OnPrefabReady;
        res.OnError -= OnPrefabError;
    }
}
