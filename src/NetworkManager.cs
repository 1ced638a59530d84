/*
 * Reads an XML description of network prefabs, grouped by loading stage (server, lobby, location).
 * When a stage is registered, it loads each described prefab or asset pack as an asset bundle. It
 * turns the loaded objects into inactive prototypes with uLink network views and registers them
 * with NetworkInstantiator. Init must run first: it wires the client, server, lobby and
 * shared-data listeners found in the scene and starts the XML load, whose handler fills the
 * prefabs and packs dictionaries. RegisterStage then starts asynchronous loads whose callbacks
 * fill registered or unregistered, and IsReady compares those counts with the description. The
 * class also pings through the client or lobby listener and averages the recent round-trip times.
 */
using Assets.Scripts.CommonServerData.Entries;
using uLink;
using System.Xml;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the prefab and registration state of one session per stage, while the static scene-object
/// caches below are shared by every instance.
/// </summary>
internal class NetworkManager : INetworkManager
{
    /// <summary>
    /// Объект для описания префабов
    /// </summary>
    private class PrefabDesc
    {
        public string name; //Имя префаба
        public EntityType type;  //Тип(используется для иницилизации, после котрой, это поле не нужно)
        public Assets.Scripts.CommonServerData.Entries.PersonType personType;    //Доп тип(вполне может быть полезен для других типов объектов)
        /// <summary>
        /// Only used to build effect paths; ParsePrefab sets it to Location when the attribute is
        /// missing.
        /// </summary>
        public string folder;
        /// <summary>
        /// Selects the bird path for bird prefabs; ParsePrefab defaults it to Bullet.
        /// </summary>
        public BirdType birdType;
        /// <summary>
        /// Name of the asset pack that contains this prefab, or an empty string for a prefab loaded
        /// from its own bundle; RegisterAssets uses the empty value to choose individual loading.
        /// </summary>
        public string pack;

        public PrefabDesc(string name, EntityType type, Assets.Scripts.CommonServerData.Entries.PersonType personType, string folder, BirdType birdType, string pack)
        {
            this.name = name;
            this.type = type;
            this.personType = personType;
            this.folder = folder;
            this.birdType = birdType;
            this.pack = pack;
        }
    }
    /// <summary>
    /// One asset bundle pack of a stage: its name and the entity type PathBuilder needs to build
    /// its path. It is stored as CustomData on the bundle resource so OnPackError can tell which
    /// prefabs failed.
    /// </summary>
    private class PackInfo
    {
        public string name;
        public EntityType eType;
    }
    /// <summary>
    /// Size of the ping history window; OnSendPing drops the oldest entries beyond it, and GetPing
    /// averages only what remains.
    /// </summary>
    private const int maxPingRequests = 5;

    #region Fields
    //Словари описаний и зарегистрированых префабов. Ключ - связанный участок в игровыми сценами(LoadingStages)
    //Из словаря описаний префабы передаются на регистрацию. При успешной регистрации, префаб добавляется в словарь зарегистрированных префабов
    private Dictionary<LoadingStage, List<PrefabDesc>> prefabs = new Dictionary<LoadingStage, List<PrefabDesc>>();
    /// <summary>
    /// Filled by InitPrototype under the stage that is current when a load finishes; a non-empty
    /// list makes RegisterAssets skip that stage.
    /// </summary>
    private Dictionary<LoadingStage, List<GameObject>> registered = new Dictionary<LoadingStage, List<GameObject>>();
    //Хранит имена префабов, с которыми возникли проблемы при регистрации. На основании этого списка движек решает, грузить дальше или нет
    private List<string> unregistered = new List<string>();

    //Менеджер сущностей имеет доступ к конфигу сущностей
    private EntityManager entityManager;
    //Доступ к ресурсам для загрузки префабов
    private ResourceManager resourceManager;
    //Билдер строки загрузки
    private PathBuilder pathBuilder;
    private AppConfig config;
    private FxManager fxManager;
    private AmmoManager bulletManager;
    public TutorialManager tutorialManager;
    YandexMetrica metrica;

    /// <summary>
    /// Pack entries per stage, each pack name at most once per stage; only RegisterAssets reads
    /// them, to start the bundle loads.
    /// </summary>
    private Dictionary<LoadingStage, List<PackInfo>> packs = new Dictionary<LoadingStage, List<PackInfo>>();
    //Прототипы, от которых будет происходить инстанцирование реальных объектов. Прототипы не затачиваются и не меняются
    private static GameObject prototypes = null;
    //Сетевой обьект, который является публичным для всех клиентов
    private ServerRpcListener server;
    //Сетевой обьект для отдельного клиента
    private ClientRpcListener client;
    //Сетево объект для общения лобби и клиента и лобби и базы
    private LobbyRpcListener lobby;
    //Сетевой объект формы
    private FormRpcListener form;

    /// <summary>
    /// Static caches of scene objects found by name. Unity's overloaded null comparison makes a
    /// destroyed object look null, so the Find helpers look it up again.
    /// </summary>
    private static GameObject networkObj;
    private static GameObject lobbyObj;
    //Сетевой менеджер всех игроков.Каждый узнает о нажатия кнопки и соответсвующие действия
    private SharedGameData sharedDataStorage;
    //Используется для инстанцирования мирских ресурсов
    private InstantiateManager instantiateManager;
    private PerformanceStatisticsManager performanceStatisticsManager;
    #endregion

    //Текущий стадия загрузки
    private LoadingStage loadStage = LoadingStage.Lobby;

    #region С# implementation


    private ServerDatabaseManager database;

    private ServerBirdManager birdManager;
    private LocalizationManager localizationManager;
    private InstanceGameManager instanceGameManager;

    /// <summary>
    /// Raised after the prefab XML has been walked completely into the dictionaries.
    /// </summary>
    public event EventHandler OnReady;
    /// <summary>
    /// Raised when the XML cannot be loaded or lacks the expected resource type or root element.
    /// </summary>
    public event EventHandler OnError;

    /// <summary>
    /// Only stores dependencies and builds the InstantiateManager; nothing is looked up in the
    /// scene or loaded until Init. Null entity or effect managers are accepted and give the
    /// InstantiateManager null configs.
    /// </summary>
    public NetworkManager(ILogger logger,
                            EntityManager entityManager,
                            ResourceManager resourceManager,
                            PathBuilder pathBuilder,
                            AppConfig config,
                            FxManager fxManager,
                            ServerDatabaseManager database,
                            AmmoManager bulletManager,
                            ServerBirdManager birdManager,
                            InstanceGameManager instanceGameManager,
                            PlayerPersistentData playerData,
                            PerformanceStatisticsManager performanceStatisticsManager,
                            IAchievementNotifier achievementNotifier,
                            LocalizationManager localizationManager,
                            YandexMetrica metrica)
        : base(logger)
    {
        this.entityManager = entityManager;
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        this.config = config;
        this.fxManager = fxManager;
        this.metrica = metrica;
        PersonsConfig personsConfig = null;
        // The config reads tolerate missing managers; InitSharedData repeats the same
        // null-tolerant reads.
        if (entityManager != null)
            personsConfig = entityManager.Config;
        FxConfig fxConfig = null;
        if (fxManager != null)
            fxConfig = fxManager.Config;

        instantiateManager = new InstantiateManager(this, personsConfig, fxConfig, fxManager, config, logger);
        this.database = database;
        this.bulletManager = bulletManager;
        this.birdManager = birdManager;
        this.instanceGameManager = instanceGameManager;
        this.playerData = playerData;
        this.performanceStatisticsManager = performanceStatisticsManager;
        this.achievementNotifier = achievementNotifier;
        this.localizationManager = localizationManager;

    }

    #endregion
    #region Helpers
    //Возвращает игровой объект, содержащий в себе все прототипы префабов
    private static GameObject FindPrototypes()
    {
        // Cached in a static field, so all NetworkManager instances share one prototype root.
        // GameObject.Find returns only active objects, so an inactive root is not found and stays
        // null.
        if (prototypes == null)
        {
            prototypes = GameObject.Find("NetworkPrototype");
        }
        return prototypes;
    }
    //Возвращает игровой объект, хранящий рупц компонент с введенным IP адресом сервера
    private static GameObject FindNetwork()
    {
        if (networkObj == null)
        {
            // The same Network object serves both InitClient and InitServer, which look for
            // different listener components on it.
            networkObj = GameObject.Find("Network");
        }
        return networkObj;
    }
    private static GameObject FindLobby()
    {
        if (lobbyObj == null)
        {
            lobbyObj = GameObject.Find("LobbyClient");
        }
        return lobbyObj;
    }
    #endregion
    #region NetworkManager implementation
    /// <summary>
    ///Иницилизация сетевого менеджера
    ///</summary>
    ///<param name="prefabsCfg">Указатель на XML, описывающий префабы</param>
    public void Init(string prefabsCfg)
    {
        // The listeners are set up before shared data because InitSharedData reads the client and
        // server fields to pick its network view.
        InitClient();
        InitServer();
        InitLobby();
        InitSharedData();

        // Without a resource manager no config is loaded, and neither OnReady nor OnError fires.
        if (resourceManager != null)
        {
            IResource resource = resourceManager.GetXML(prefabsCfg);
            resource.OnReady += OnConfigReady;
            resource.OnError += OnConfigError;
            resource.Load();
        }
    }

    private void OnConfigReady(object sender, EventArgs e)
    {
        // Each parse starts from empty collections, so loading the config again replaces the
        // previous description and drops the registration state as well.
        prefabs.Clear();
        registered.Clear();
        unregistered.Clear();
        packs.Clear();

        IResource resource = sender as IResource;

        if (resource == null)
        {
            FireOnError();
            return;
        }

        // Detaching here means a later event from this resource is not handled a second time.
        resource.OnReady -= OnConfigReady;
        resource.OnError -= OnConfigError;
        XmlResource xmlRes = resource as XmlResource;
        if (xmlRes == null)
        {
            FireOnError();
            return;
        }
        XmlDocument xml = xmlRes.Xml;
        if (xml == null)
        {
            FireOnError();
            return;
        }
        // The root element must be named prefabs; its child elements name the stages, and each
        // stage holds prefab elements and pack elements with prefab children.
        XmlNode node = xml["prefabs"];
        if (node == null)
        {
            FireOnError();
            return;
        }
        foreach (XmlNode step in node)
        {
            List<PrefabDesc> l = new List<PrefabDesc>();
            List<PackInfo> lPack = new List<PackInfo>();
            //Что это за работа со словарем и где список описания?
            //В списке prefabList для каждого объекта записывается его описание. 
            //Таким же образом записываются описания для других объектов другого типа, но которые будут регистрироваться на другой стадии
            switch (step.Name)
            {
                // Dictionary.Add throws ArgumentException if the same stage element appears twice.
                // An element with any other name still has its children parsed into l and lPack,
                // but those lists are never stored, so its prefabs are dropped.
                case "server":
                    prefabs.Add(LoadingStage.Server, l);
                    packs.Add(LoadingStage.Server, lPack);
                    break;
                case "lobby":
                    prefabs.Add(LoadingStage.Lobby, l);
                    packs.Add(LoadingStage.Lobby, lPack);
                    break;
                case "location":
                    prefabs.Add(LoadingStage.Location, l);
                    packs.Add(LoadingStage.Location, lPack);
                    break;
            }
            foreach (XmlNode child in step)
            {
                // Only prefab and pack elements count; comments, text nodes and other elements are
                // skipped.
                if (child.Name != "prefab" && child.Name != "pack")
                    continue;
                if (child.Name == "prefab")
                {
                    // A prefab outside any pack gets an empty pack name, which later means it is
                    // loaded from its own bundle.
                    ParsePrefab(child, l, string.Empty);
                }
                else if (child.Attributes["name"] != null)
                {
                    // Pack elements without a name attribute are ignored together with all their
                    // nested prefabs.
                    string pack = child.Attributes["name"].Value;
                    EntityType eType = GetEntityType(child.Attributes["type"].Value);
                    // A pack name repeated within one stage is recorded once, so its bundle loads
                    // once, but every occurrence still adds its nested prefabs.
                    if (lPack.Find(p => p.name == pack) == null)
                    {
                        lPack.Add(new PackInfo() { name = pack, eType = eType });
                    }
                    foreach (XmlNode item in child)
                    {
                        if (item.Name != "prefab")
                            continue;
                        ParsePrefab(item, l, pack);
                    }
                }
            }
        }

        // Reached only after the whole tree was walked; every structural problem found earlier
        // raised OnError and returned instead.
        if (OnReady != null)
        {
            OnReady(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Maps the XML type attribute to an EntityType. Any unknown or misspelled value falls back to
    /// Person; for example, type bullet gives Ammo, but type bulet gives Person.
    /// </summary>
    private EntityType GetEntityType(string sType)
    {
        EntityType eType = EntityType.Person;
        switch (sType)
        {
            case "person":
                eType = EntityType.Person;
                break;
            case "weapon":
                eType = EntityType.Weapon;
                break;
            case "bullet":
                eType = EntityType.Ammo;
                break;
            case "weapon_part":
                eType = EntityType.WeaponPart;
                break;
            case "effect":
                eType = EntityType.Effect;
                break;
            case "bird":
                eType = EntityType.Bird;
                break;
            case "booster":
                eType = EntityType.Booster;
                break;
            case "turret":
                eType = EntityType.Turret;
                break;
            case "accessory":
                eType = EntityType.Accessory;
                break;
        }
        return eType;
    }

    /// <summary>
    /// Reads one prefab element and skips elements that lack either the name or the type attribute.
    /// Optional attributes get defaults: person Machinegunner, folder Location, bird Bullet. For
    /// example, name Hero with type person and no other attributes gives Person, Machinegunner,
    /// Location, Bullet and the given pack name.
    /// </summary>
    private void ParsePrefab(XmlNode node, List<PrefabDesc> prefabList, string pack)
    {
        if (node.Attributes["name"] != null && node.Attributes["type"] != null)
        {
            EntityType eType = GetEntityType(node.Attributes["type"].Value);

            PersonType personType = PersonType.Machinegunner;
            if (node.Attributes["person"] != null)
            {
                // Unknown person values keep Machinegunner; the XML spellings shotguner and
                // plasmaguner map to Shotgun and Plasmagun.
                switch (node.Attributes["person"].Value)
                {
                    case "machinegunner":
                        personType = PersonType.Machinegunner;
                        break;
                    case "rocketeer":
                        personType = PersonType.Rocketeer;
                        break;
                    case "flamethrower":
                        personType = PersonType.Flamethrower;
                        break;
                    case "shotguner":
                        personType = PersonType.Shotgun;
                        break;
                    case "plasmaguner":
                        personType = PersonType.Plasmagun;
                        break;
                    case "sniper":
                        personType = PersonType.Sniper;
                        break;
                }
            }

            string folder = (node.Attributes["folder"] != null) ? node.Attributes["folder"].Value : "Location";
            BirdType eBird = BirdType.Bullet;
            if (node.Attributes["bird"] != null)
            {
                switch (node.Attributes["bird"].Value)
                {
                    case "bullet": eBird = BirdType.Bullet; break;
                    case "lobby": eBird = BirdType.Lobby; break;
                }
            }

            PrefabDesc prefab = new PrefabDesc(node.Attributes["name"].Value, eType, personType, folder, eBird, pack);
            prefabList.Add(prefab);
        }
    }

    /// <summary>
    /// Запускает регистрацию префабов для выбранной стадии
    /// </summary> 
    /// <param name="stage">Стадия, для которой нужно зарегистрировать префабы</param> 
    public void RegisterStage(LoadingStage stage, List<string> assetsToUnload)
    {
        loadStage = stage;
        RegisterAssets(assetsToUnload);
    }

    private void RegisterAssets(List<string> assetsToUnload)
    {
        List<GameObject> registeredAssetsList = null;
        bool isRegistered = registered.TryGetValue(loadStage, out registeredAssetsList);
        // Если уже зарегистрировано, и не добавилось новых префабов, то пропускаем
        if (isRegistered && registeredAssetsList.Count != 0)
        {
            return;
        }

        // Failure names are kept for one registration at a time: clearing here forgets the
        // failures of the previous stage, which IsReady relies on when it adds unregistered to the
        // registered count.
        unregistered.Clear();
        List<PrefabDesc> list = null;
        if (prefabs.TryGetValue(loadStage, out list))
        {
            for (int i = 0; i < list.Count; i++)
            {
                // Pack members are skipped here; they are registered when their pack's bundle
                // arrives in OnPackReady.
                if (!string.IsNullOrEmpty(list[i].pack))
                    continue;
                RegisterPrefab(list[i]);
            }
        }

        List<PackInfo> pList = null;
        if (packs.TryGetValue(loadStage, out pList))
        {
            for (int i = 0; i < pList.Count; i++)
            {
                // Each pack of the stage is loaded as one bundle, and its PackInfo rides along as
                // CustomData so OnPackError can mark all member prefabs as failed.
                string assetName = pathBuilder.GetAssetPackPath(pList[i].name, pList[i].eType);
                if (assetsToUnload != null)
                {
                    assetsToUnload.Add(assetName);
                }
                IResource resource = resourceManager.GetAssetBundle(assetName);
                resource.OnReady += OnPackReady;
                resource.OnError += OnPackError;
                resource.CustomData = pList[i];
                resource.Load();
            }
        }
    }

    /// <summary>
    /// Removes the stage's prototypes from NetworkInstantiator by name and empties the list, which
    /// lets a later RegisterStage for the same stage load it again. The prototype objects
    /// themselves are not destroyed here.
    /// </summary>
    public void UnregisterStage(LoadingStage stage)
    {
        List<GameObject> list = null;
        if (registered.TryGetValue(stage, out list))
        {
            for (int i = 0; i < list.Count; i++)
            {
                NetworkInstantiator.Remove(list[i].name);
            }
            list.Clear();
        }
    }

    /// <summary>
    /// Instantiates every GameObject in the bundle as a prototype. The description is looked up by
    /// asset name across all stages, and an asset without a matching description is not registered.
    /// </summary>
    private void OnPackReady(object sender, EventArgs e)
    {
        AssetBundleResource pack = sender as AssetBundleResource;
        if (pack == null)
        {
            return;
        }

        pack.OnReady -= OnPackReady;
        pack.OnError -= OnPackError;
        AssetBundle assetBundle = pack.Bundle;
        if (assetBundle == null)
        {
            return;
        }

        UnityEngine.Object[] assets = assetBundle.LoadAll(typeof(GameObject));
        if (assets != null)
        {
            for (int i = 0; i < assets.Length; i++)
            {
                GameObject prefab = assets[i] as GameObject;
                if (prefab == null)
                    continue;
                GameObject prototype = UnityEngine.Object.Instantiate(prefab) as GameObject;
                if (prototype != null)
                {
                    // Instantiate appends (Clone) to names, so the name is reset to the asset name
                    // that FindPrefab and NetworkInstantiator match on.
                    prototype.name = prefab.name;
                    prototype.transform.position = Vector3.down * 1000f;
                    PrefabDesc prefabDesc = FindPrefabDesc(prefab.name);
                    if (prefabDesc == null)
                        continue;
                    InitPrototype(prototype, prefabDesc);
                }
            }
        }
    }

    /// <summary>
    /// Returns the first description with the given name in any stage, or null. If two stages use
    /// the same name, which one wins depends on dictionary enumeration order.
    /// </summary>
    private PrefabDesc FindPrefabDesc(string name)
    {
        foreach (List<PrefabDesc> list in prefabs.Values)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].name == name)
                {
                    return list[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Logs the failed pack and marks every prefab of the current stage that belongs to it as
    /// unregistered, each name once, so IsReady can still reach its total. Example: in a stage
    /// describing 5 prefabs, 3 of them in a failed pack, the stage becomes ready once the other 2
    /// register.
    /// </summary>
    private void OnPackError(object sender, EventArgs e)
    {
        AssetBundleResource pack = sender as AssetBundleResource;
        if (pack == null)
        {
            return;
        }

        pack.OnReady -= OnPackReady;
        pack.OnError -= OnPackError;
        if (Logger != null)
        {
            Logger.Send("Pack " + pack.Url + " cannot be loaded", ErrorLevel.error);
        }
        PackInfo info = pack.CustomData as PackInfo;
        List<PrefabDesc> list = null;
        if (info != null && prefabs.TryGetValue(loadStage, out list))
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].pack == info.name && !unregistered.Contains(list[i].name))
                    unregistered.Add(list[i].name);
            }
        }
    }
    /// <summary>
    /// Detaches both handlers when the sender is a resource, then reports the failure through
    /// OnError.
    /// </summary>
    private void OnConfigError(object sender, EventArgs e)
    {
        IResource resource = sender as IResource;
        if (resource != null)
        {
            resource.OnReady -= OnConfigReady;
            resource.OnError -= OnConfigError;
        }
        FireOnError();
    }

    private void FireOnError()
    {
        if (OnError != null)
        {
            OnError(this, EventArgs.Empty);
        }
    }
    /// <summary>
    /// Looks up the SharedData scene object each time it runs. If the object or its SharedGameData
    /// component is missing, sharedDataStorage stays null and the SharedData property retries on
    /// its next read.
    /// </summary>
    private void InitSharedData()
    {
        //Ищем обьект, хранящий ссылку на класс сетевого менеджера каждого игрока
        GameObject sharedObject = GameObject.Find("SharedData");
        if (sharedObject != null)
        {
            //Если обьект был найден, то получаем ссылку на класс и инициализируем
            sharedDataStorage = sharedObject.GetComponent<SharedGameData>();
            if (sharedDataStorage != null)
            {
                PersonsConfig personsConfig = null;
                if (entityManager != null)
                    personsConfig = entityManager.Config;
                FxConfig fxConfig = null;
                if (fxManager != null)
                    fxConfig = fxManager.Config;

                uLink.NetworkView view = null;
                // A server uses the view on the ServerRpcListener, and a client uses the view on
                // the ClientRpcListener. The instance runs this before InitializeServer, so a
                // program with no ClientRpcListener takes the server's view too.
                if (uLink.Network.isServer || client == null)
                {
                    // Without a server listener the view stays null, and shared data is
                    // initialised without one.
                    if (server != null)
                        view = server.GetComponent<uLink.NetworkView>();
                }
                else
                {
                    if (client != null)
                        view = client.GetComponent<uLink.NetworkView>();
                }

                sharedDataStorage.Init(Logger, personsConfig, fxConfig, database, view,instanceGameManager, config, birdManager);
            }
        }
    }
    /// <summary>
    /// Leaves client null when the Network object or its ClientRpcListener is missing, so the
    /// Client property retries later. tutorialManager is passed as it is at this moment, so a value
    /// assigned to the public field afterwards does not reach the listener through this call.
    /// </summary>
    private void InitClient()
    {
        GameObject clientObject = FindNetwork();
        if (clientObject != null)
        {
            client = clientObject.GetComponent<ClientRpcListener>();
            if (client != null)
            {
                client.Init(Logger, this, entityManager, bulletManager, fxManager, config, tutorialManager, metrica);
            }
        }
    }
    private void InitServer()
    {
        GameObject serverObject = FindNetwork();
        if (serverObject != null)
        {
            server = serverObject.GetComponent<ServerRpcListener>();
            if (server != null)
            {
                server.Init(config, Logger, this, database, birdManager, instanceGameManager, performanceStatisticsManager);
            }
        }
    }
    private void InitLobby()
    {
        GameObject lobbyObject = FindLobby();
        if (lobbyObject != null)
        {
            lobby = lobbyObject.GetComponent<LobbyRpcListener>();
            if (lobby != null)
            {
                lobby.Init(Logger, config, achievementNotifier, localizationManager, playerData, metrica, entityManager);
            }
        }
    }

    /// <summary>
    /// Starts the bundle load for one description, unless its type is not network aware or a
    /// prototype with the same name is already registered in any stage. The path builder is chosen
    /// by type, and the turret path ignores the prefab name. The description is attached as
    /// CustomData so the callbacks know which prefab they handle.
    /// </summary>
    private void RegisterPrefab(PrefabDesc prefab)
    {
        if (IsNetworkAware(prefab.type) && FindPrefab(prefab.name) == null)
        {
            string assetName = string.Empty;
            switch (prefab.type)
            {
                case EntityType.Person:
                    assetName = pathBuilder.GetHeroPath(prefab.name);
                    break;
                case EntityType.Weapon:
                    assetName = pathBuilder.GetWeaponPath(prefab.personType, prefab.name);
                    break;
                case EntityType.Ammo:
                    assetName = pathBuilder.GetBulletPath(prefab.personType, prefab.name);
                    break;
                case EntityType.WeaponPart:
                    assetName = pathBuilder.GetWeaponPartPath(prefab.personType, prefab.name);
                    break;
                case EntityType.Effect:
                    assetName = pathBuilder.GetFxPath(prefab.folder, prefab.name);
                    break;
                case EntityType.Bird:
                    assetName = pathBuilder.GetBirdPath(prefab.birdType, prefab.name);
                    break;
                case EntityType.Booster:
                    assetName = pathBuilder.GetBoosterPath(prefab.name);
                    break;
                case EntityType.Turret:
                    assetName = pathBuilder.GetTurretPath();
                    break;
                case EntityType.Accessory:
                    assetName = pathBuilder.GetAccessoryPartPath(prefab.name);
                    break;
            }
            IResource resource = resourceManager.GetAssetBundle(assetName);
            resource.OnReady += OnPrefabReady;
            resource.OnError += OnPrefabError;
            resource.CustomData = prefab;
            resource.Load();
        }
    }

    /// <summary>
    /// Lists the entity types that get a network prototype. Every type GetEntityType can return is
    /// included, so only other EntityType values return false.
    /// </summary>
    public override bool IsNetworkAware(EntityType entityType)
    {
        switch (entityType)
        {
            case EntityType.Person:
            case EntityType.Ammo:
            case EntityType.Weapon:
            case EntityType.WeaponPart:
            case EntityType.Effect:
            case EntityType.Bird:
            case EntityType.Booster:
            case EntityType.Turret:
            case EntityType.Accessory:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Instantiates the loaded object, renames it to the described name and hands it to
    /// InitPrototype. A null Data or a failed instantiate is only logged.
    /// </summary>
    private void OnPrefabReady(object sender, EventArgs e)
    {
        AssetBundleResource prefab = sender as AssetBundleResource;
        if (prefab == null)
        {
            return;
        }

        prefab.OnReady -= OnPrefabReady;
        prefab.OnError -= OnPrefabError;
        GameObject res = prefab.Data as GameObject;
        if (res != null)
        {
            GameObject prototype = UnityEngine.Object.Instantiate(res) as GameObject;
            if (prototype != null)
            {
                PrefabDesc desc = prefab.CustomData as PrefabDesc;
                if (desc != null)
                {
                    prototype.name = desc.name;
                }
                InitPrototype(prototype, desc);
            }
            else if (Logger != null)
            {
                Logger.Send("Prefab " + prefab.Url + " cannot be instantiated", ErrorLevel.error);
            }
        }
        else if (Logger != null)
        {
            Logger.Send("Prefab " + prefab.Url + " is null", ErrorLevel.error);
        }
    }

    /// <summary>
    /// Turns a fresh instance into a network prototype. It adds the disabled receiver for its type,
    /// attaches configured effect or booster scripts, and adds a NetworkView that observes the
    /// receiver and is registered with NetworkInstantiator. It then freezes physics and animation,
    /// parents the object under the prototype root, adds type-specific components and deactivates
    /// it.
    /// </summary>
    private void InitPrototype(GameObject prototype, PrefabDesc desc)
    {
        //Указатель на объект, содержащий стадию для регистрации префаба
        prototype.transform.position = Vector3.down * 1000.0f;
        INetworkDataReceiver data = null;
        //Добавление на префаб описателя сетевого предметаи, возможно, скриптов
        if (desc != null)
        {
            switch (desc.type)
            {
                case EntityType.Person:
                    data = prototype.AddComponent<PersonDataReceiver>();
                    break;
                case EntityType.Weapon:
                    data = prototype.AddComponent<WeaponDataReceiver>();
                    break;
                case EntityType.Ammo:
                    data = prototype.AddComponent<BulletDataReceiver>();
                    break;
                case EntityType.WeaponPart:
                    data = prototype.AddComponent<WeaponPartDataReceiver>();
                    break;
                case EntityType.Effect:
                    data = prototype.AddComponent<EffectDataReceiver>();
                    break;
                case EntityType.Bird:
                    data = prototype.AddComponent<BirdDataReceiver>();
                    break;
                case EntityType.Booster:
                    data = prototype.AddComponent<BoosterDataReceiver>();
                    break;
                case EntityType.Turret:
                    data = prototype.AddComponent<TurretDataReceiver>();
                    break;
                case EntityType.Accessory:
                    data = prototype.AddComponent<AccessoryPartDataReceiver>();
                    break;
            }
        }
        // Receivers are disabled on the prototype so the template itself runs no receiver logic.
        if (data != null)
        {
            data.enabled = false;
        }

        if (desc.type == EntityType.Effect)
        {
            if (fxManager != null && fxManager.Config != null)
            {
                FxDesc fxDesc = fxManager.Config.Get(desc.name);
                if (fxDesc != null)
                {
                    AttachFxScripts(fxDesc, prototype);
                }
            }
        }
        else if (desc.type == EntityType.Booster)
        {
            if (entityManager != null && entityManager.Config != null)
            {
                PersonsConfig.BoosterDesc cfg = entityManager.Config.GetBoosterDesc(desc.name);
                if (cfg != null)
                {
                    AttachBoosterScripts(cfg, prototype);
                }
            }
        }

        //Добавление на префаб компонента сетевого вида
        uLink.NetworkView view = prototype.AddComponent<uLink.NetworkView>();
        if (view != null)
        {
            // State synchronization is off, and the view observes the data receiver added above.
            view.stateSynchronization = uLink.NetworkStateSynchronization.Off; // StateSync off
            view.securable = uLink.NetworkSecurable.None;
            view.observed = data; // observered is data
            //Добавление префаба в список Ulink для управления сетевым движком
            NetworkInstantiator.AddPrefab(prototype);
        }

        // A kinematic body and a disabled animator without root motion keep the parked prototype
        // from falling or moving.
        Rigidbody body = prototype.GetComponent<Rigidbody>();
        if (body != null)
        {
            body.isKinematic = true;
        }
        Animator animator = prototype.GetComponent<Animator>();
        if (animator != null)
        {
            animator.enabled = false;
            animator.applyRootMotion = false;
        }

        // When no prototype root is found, the prototype stays at the scene root.
        GameObject prototypes = FindPrototypes();
        if (prototypes != null)
        {
            prototype.transform.parent = prototypes.transform;
        }
        // Persons and birds get an EventListener; persons and turrets get a disabled
        // PlaySoundController configured from the app config.
        switch (desc.type)
        {
            case EntityType.Person:
                prototype.AddComponent<EventListener>();
                PlaySoundController persSoundCtrl = prototype.AddComponent<PlaySoundController>();
                if (persSoundCtrl != null)
                {
                    persSoundCtrl.enabled = false;
                    persSoundCtrl.InitConfig(config);
                }
                break;
            case EntityType.Bird:
                prototype.AddComponent<EventListener>();
                break;
            case EntityType.Turret:
                PlaySoundController turrSoundCtrl = prototype.AddComponent<PlaySoundController>();
                if (turrSoundCtrl != null)
                {
                    turrSoundCtrl.enabled = false;
                    turrSoundCtrl.InitConfig(config);
                }
                break;
        }
        // Deactivate runs last so every component added above is already present. Only effects are
        // made inactive; other types stay active with a disabled view.
        Deactivate(prototype, desc.type);

        //Добавление префаба в словарь зарегистрированных префабов
        List<GameObject> list = null;
        // The list is created with the first prototype of a stage, so until then IsReady finds no
        // registered list for that stage and returns false.
        if (!registered.TryGetValue(loadStage, out list))
        {
            list = new List<GameObject>();
            registered.Add(loadStage, list);
        }
        list.Add(prototype);
        if (Logger != null)
        {
            Logger.Send("Prefab " + prototype.name + " is registered for uLink. Count = " + list.Count);
        }
    }

    /// <summary>
    /// Only the script name CameraFacingBillboard is recognised, and it is added to the child named
    /// by scriptParent. Any other name, or a missing child, adds nothing.
    /// </summary>
    private void AttachBoosterScripts(PersonsConfig.BoosterDesc cfg, GameObject realObject)
    {
        if (!string.IsNullOrEmpty(cfg.script))
        {
            Transform t = Utils3D.FindTransformByName(realObject.transform, cfg.scriptParent);
            if (t != null)
            {
                switch (cfg.script)
                {
                    case "CameraFacingBillboard": t.gameObject.AddComponent<CameraFacingBillboard>(); break;
                }
            }
        }
    }

    /// <summary>
    /// Adds each configured effect script to the child named by its target, skipping null entries
    /// and missing targets. An AutoScaleUVtoTargetAnimate gets its target, start and end points by
    /// transform name, each null when not found, and is skipped when the root already has one. An
    /// AnimatedTextureUV gets its tile counts and frame rate, unless the target already has one.
    /// </summary>
    private void AttachFxScripts(FxDesc cfg, GameObject realObject)
    {
        if (cfg.scripts != null)
        {
            for (int i = 0; i < cfg.scripts.Count; i++)
            {
                ScriptDesc desc = cfg.scripts[i];
                if (desc == null) continue;
                Transform t = Utils3D.FindTransformByName(realObject.transform, desc.target);
                if (t != null)
                {
                    switch (desc.name)
                    {
                        case "AutoScaleUVtoTargetAnimate":
                            {
                                AutoScaleUVtoTargetAnimate script = realObject.GetComponent<AutoScaleUVtoTargetAnimate>();
                                if (script == null)
                                {
                                    Transform t1 = Utils3D.FindTransformByName(realObject.transform, desc.target_transform);
                                    Transform t2 = Utils3D.FindTransformByName(realObject.transform, desc.start_point);
                                    Transform t3 = Utils3D.FindTransformByName(realObject.transform, desc.fx_end_point);

                                    script = t.gameObject.AddComponent<AutoScaleUVtoTargetAnimate>();
                                    script.Target = t1 != null ? t1.gameObject : null;
                                    script.offset = desc.offset;
                                    script.StartPoint = t2 != null ? t2.gameObject : null;
                                    script.fxEndPoint = t3 != null ? t3.gameObject : null;
                                }
                            }
                            break;
                        case "AnimatedTextureUV":
                            {
                                AnimatedTextureUV script = t.GetComponent<AnimatedTextureUV>();
                                if (script == null)
                                {
                                    script = t.gameObject.AddComponent<AnimatedTextureUV>();
                                    script.uvAnimationTileX = desc.uvTileX;
                                    script.uvAnimationTileY = desc.uvTileY;
                                    script.framesPerSecond = desc.fps;
                                }
                            }
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Disables the network view and, for effects only, deactivates the whole object; Activate
    /// reverses only the view part.
    /// </summary>
    public void Deactivate(GameObject prefab, EntityType type)
    {
        uLink.NetworkView view = prefab.GetComponent<uLink.NetworkView>();
        if (view != null)
        {
            view.enabled = false;
        }
        if (type == EntityType.Effect)
        {
            prefab.SetActive(false);
        }
    }

    /// <summary>
    /// Re-enables only the network view, so an effect deactivated by Deactivate stays inactive.
    /// </summary>
    public override void Activate(GameObject prefab, EntityType type)
    {
        uLink.NetworkView view = prefab.GetComponent<uLink.NetworkView>();
        if (view != null)
        {
            view.enabled = true;
        }
    }

    /// <summary>
    /// Records the failed prefab name once in unregistered so IsReady can still reach its total.
    /// </summary>
    private void OnPrefabError(object sender, EventArgs e)
    {
        IResource prefab = sender as IResource;
        if (prefab != null)
        {
            prefab.OnReady -= OnPrefabReady;
            prefab.OnError -= OnPrefabError;
        }


        PrefabDesc desc = prefab.CustomData as PrefabDesc;

        //Если при загрузке префаба произошли проблемы, и префаб не был отмечен как не найденый, то регистрируем префаб как не найденый
        if (desc != null && !unregistered.Contains(desc.name))
        {
            unregistered.Add(desc.name);
        }
    }

    /// <summary>
    /// Проверяет завершение регистрации на стадии, включая проблемные префабы
    /// </summary> 
    /// <param name="stage">Стадия, для которой нужно проверить префабы</param> 
    public bool IsReady(LoadingStage stage)
    {
        List<PrefabDesc> it = null;
        if (prefabs.TryGetValue(stage, out it))
        {
            if (it.Count == 0)
            {
                return true;
            }
            List<GameObject> prefabList = null;
            if (registered.TryGetValue(stage, out prefabList))
            {
                return prefabList.Count + unregistered.Count == it.Count;
            }
        }
        return false;
    }

    /// <summary>
    /// Exposes the live list, not a copy; it is cleared on each stage registration and on each
    /// config reload.
    /// </summary>
    public List<string> Unregistered
    {
        get { return unregistered; }
    }
    /// <summary>
    /// Возвращает клонированый объект по его имени, если таковой имеется в словаре зарегистрированных префабов
    /// </summary> 
    /// <param name="name">name префаба</param> 
    public override GameObject FindPrefab(string name)
    {
        foreach (List<GameObject> list in registered.Values)
        {
            for (int i = 0; i < list.Count; i++)
            {
                GameObject go = list[i];
                if (go == null)
                    continue;
                if (go.name == name)
                {
                    return go;
                }
            }
        }
        return null;
    }

   /// <summary>
   /// Searches all stages and returns the pack of the first description with this name that has
   /// one. A name with no pack, or an unknown name, gives an empty string.
   /// </summary>
   public override string GetPack(string name)
    {
        foreach (List<PrefabDesc> it in prefabs.Values)
        {
            for (int i = 0; i < it.Count; i++)
            {
                if (it[i].name != name)
                    continue;
                if (!string.IsNullOrEmpty(it[i].pack))
                {
                    return it[i].pack;
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Аксессор правого объекта: привязывает сетевой объект при инициализации
    /// </summary> 
    public ServerRpcListener Server
    {
        get
        {
            // The lazy getters repeat the scene lookup on each read while the listener is still
            // missing.
            if (server == null)
                InitServer();
            return server;
        }
    }
    /// <summary>
    /// Аксессор клиентского объекта: привязывает сетевой объект при инициализации
    /// </summary> 
    public override ClientRpcListener Client
    {
        get
        {
            if (client == null)
                InitClient();
            return client;
        }
    }
    /// <summary>
    /// Аксессор клиентского объекта: привязывает сетевой объект при инициализации
    /// </summary> 
    public override LobbyRpcListener Lobby
    {
        get
        {
            if (lobby == null)
                InitLobby();
            return lobby;
        }
    }
    /// <summary>
    /// Аксессор объекта формы
    /// </summary> 
    public override FormRpcListener Form
    {
        get
        {
            // Form is not taken from the scene; one instance is created on first read and reused.
            if (form == null)
                form = new FormRpcListener();
            return form;
        }
    }
    /// <summary>
    /// Аксессор для получения ссылки на объект, описывающий инстанцирование мирских префабов
    /// </summary> 
    public InstantiateManager Instantiator
    {
        get
        {
            return instantiateManager;
        }
    }
    /// <summary>
    /// Аксессор для класса сетевого менеджера
    /// </summary> 
    public override SharedGameData SharedData
    {
        get
        {
            if (sharedDataStorage == null)
                InitSharedData();
            return sharedDataStorage;
        }
    }

    /// <summary>
    /// Отправлять настройки на сервер при закрытия меню
    /// </summary> 
    public bool SaveSettings()
    {
        if (entityManager != null && entityManager.Hero != null)
        {
            Sos.Debug("fTest SaveSetting  IS_LOBBY == " + entityManager.Hero.RpgData.IsLobby);
            if (entityManager.Hero.RpgData.IsLobby)
            {
                if (Lobby != null && config != null)
                {
                    string settings = config.Settings.GetSettings();
                    if (settings != string.Empty)
                    {
                        Lobby.SettingsSave(settings);
                        return true;
                    }

                }
            }
            else
            {
                if (Client != null && config != null)
                {
                    string settings = config.Settings.GetSettings();
                    if (settings != string.Empty)
                    {
                        Client.SettingsSave(settings);
                        return true;
                    }
                }
            }
        }
        return false;
    }
    #endregion

    #region Update

    /// <summary>
    /// Records a sent ping and trims the history to the newest five; for example, with six entries
    /// RemoveRange(0, 1) drops the oldest.
    /// </summary>
    private void OnSendPing(int pingId, float time)
    {
        lastPingRequests.Add(new PingData(pingId, time));
        if(lastPingRequests.Count > maxPingRequests)
        {
            lastPingRequests.RemoveRange(0, lastPingRequests.Count - maxPingRequests);
        }
    }

    /// <summary>
    /// Matches a pong to its ping by id and replaces the send time with the round trip, Time.time
    /// minus the stored time; for example, sent at 10.0 and answered at 10.25 gives 0.25. PingData
    /// is a struct, so the changed copy must be written back into the list. Pongs for ids already
    /// dropped or already answered are ignored.
    /// </summary>
    public void OnReceivePong(int pingId, float time)
    {
        int index = lastPingRequests.FindIndex(obj => obj.pingId == pingId);
        if(index >= 0)
        {
            PingData data = lastPingRequests[index];
            if(!data.processed)
            {
                data.processed = true;
                data.time = Time.time - data.time;
                lastPingRequests[index] = data;
            }
        }
    }

    /// <summary>
    /// Time of the last ping sent. Update waits 3 seconds after it, and since it starts at 0 the
    /// first ping waits for 3 seconds of game time.
    /// </summary>
    private float lastPingTime;
    PlayerPersistentData playerData;
    /// <summary>
    /// time holds the send time until the pong arrives and the round-trip time afterwards;
    /// processed tells which of the two it is.
    /// </summary>
    private struct PingData
    {
        public int pingId;
        public float time;
        public bool processed;

        public PingData(int id, float time)
        {
            processed = false;
            pingId = id;
            this.time = time;
        }
    }
    private List<PingData> lastPingRequests = new List<PingData>();

    private IAchievementNotifier achievementNotifier;
    /// <summary>
    /// Sends at most one ping every 3 seconds, once a login id other than -1 exists. With a hero
    /// outside the lobby the ping goes through the client listener; otherwise, and also when there
    /// is no hero, it goes through the lobby listener. The id is incremented before sending, so the
    /// first ping id is 1.
    /// </summary>
    public override void Update()
    {
        if (playerData == null)
            return;
        //Waiting for login id for 3 sec
        if (Time.time < lastPingTime + 3 || playerData.LoginId == -1)
            return;

        if (entityManager != null && entityManager.Hero != null)
        {
            if (!entityManager.Hero.RpgData.IsLobby)
            {
                if (Client != null)
                {
                    lastPingTime = Time.time;
                    PingId++;
                    Client.InstancePing(playerData.LoginId, PingId, lastPingTime);
                    OnSendPing(PingId, lastPingTime);
                }
            }
            else if (Lobby != null)
            {
                lastPingTime = Time.time;
                PingId++;
                Lobby.InstancePing(playerData.LoginId, PingId, lastPingTime);
                OnSendPing(PingId, lastPingTime);
            }
        }
        else if ((entityManager == null || entityManager.Hero == null) && Lobby != null)
        {
            lastPingTime = Time.time;
            PingId++;
            Lobby.InstancePing(playerData.LoginId, PingId, lastPingTime);
            OnSendPing(PingId, lastPingTime);
        }
    }
    /// <summary>
    /// Removes all prefabs from NetworkInstantiator, destroys every registered prototype of every
    /// stage and clears the lists before the base disposal.
    /// </summary>
    public override void Dispose()
    {
        NetworkInstantiator.RemoveAll();
        foreach (List<GameObject> list in registered.Values)
        {
            for (int i = 0; i < list.Count; i++)
            {
                GameObject go = list[i];
                if (go == null)
                    continue;
                UnityEngine.Object.Destroy(go);
            }
        }
        registered.Clear();
        base.Dispose();
    }

    private int PingId = 0;
    /// <summary>
    /// Averages the round-trip times of the answered pings still in the five-entry history; for
    /// example, answers of 0.1 and 0.3 with one pending ping give 0.2. Returns 0 when none has been
    /// answered.
    /// </summary>
    public float GetPing()
    {
        float res = 0.0f;
        int n = 0;
        for(int i = 0; i < lastPingRequests.Count; ++i)
        {
            PingData data = lastPingRequests[i];
            if (data.processed)
            {
                ++n;
                res += data.time;
            }
        }

        if(n > 0)
        {
            return res / n;
        }

        return 0.0f;
    }
    #endregion
}
