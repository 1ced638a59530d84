/*
 * Creates, tracks and disposes the game's entities, keeping one dictionary per entity type keyed
 * by the entity's Id, and builds the local hero with the behaviours it needs. Start loads the
 * persons config asynchronously into the PersonsConfig made in the constructor, and every created
 * entity is given that config. Each EntityLoader is a component on a new GameObject under the
 * scene root. RemoveEntity takes an entity out of its dictionary at once but queues its disposal,
 * and Update disposes the queue later. The hero's behaviours are pushed only after its view
 * reports ready, and SaveSettings swaps the weapon behaviour when the aim assist setting changes.
 */
using Assets.Scripts.CommonServerData.Entries;

internal class EntityManager : IEntityManager
{
    /// <summary>
    /// Persons keyed by Id. GetList maps each EntityType to one of these five dictionaries, so an
    /// Id only has to be unique within its own type.
    /// </summary>
    readonly System.Collections.Generic.Dictionary<int, EntityLoader> entities = new System.Collections.Generic.Dictionary<int, EntityLoader>();
    readonly System.Collections.Generic.Dictionary<int, EntityLoader> bullets = new System.Collections.Generic.Dictionary<int, EntityLoader>();
    readonly System.Collections.Generic.Dictionary<int, EntityLoader> birds = new System.Collections.Generic.Dictionary<int, EntityLoader>();
    readonly System.Collections.Generic.Dictionary<int, EntityLoader> boosters = new System.Collections.Generic.Dictionary<int, EntityLoader>();
    readonly System.Collections.Generic.Dictionary<int, EntityLoader> turrets = new System.Collections.Generic.Dictionary<int, EntityLoader>();
    /// <summary>
    /// Loaders already removed from their dictionaries but not yet disposed. Update drains this
    /// list, so disposal happens on the next update and not inside the RemoveEntity call.
    /// </summary>
    readonly System.Collections.Generic.List<EntityLoader> toDelete = new System.Collections.Generic.List<EntityLoader>();

    private IResourceManager resourceManager;
    private IPathBuilder pathBuilder;
    private BehavioursPool behaviours;
    
    public readonly System.Collections.Generic.List<PersonType> Persons = new System.Collections.Generic.List<PersonType>
    {
        PersonType.Machinegunner, 
        PersonType.Flamethrower, 
        PersonType.Plasmagun, 
        PersonType.Rocketeer,
        PersonType.Shotgun,
        PersonType.Sniper
    };

    private PersonsConfig config;

    private AppConfig cfg; 

    private EntityLoader hero;

    public EntityManager(IResourceManager resourceManager, BehavioursPool behaviours, IPathBuilder pathBuilder, ILogger logger, AppConfig cfg)
        : base(logger)
    {
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        this.behaviours = behaviours;
        this.cfg = cfg;

        // Starts empty. Start fills it when the entities XML arrives, and if loading fails it
        // keeps its constructed state.
        config = new PersonsConfig();
    }

    /// <summary>
    /// Requests the entities XML through the path builder and resource manager. If either one is
    /// null, nothing is requested and config stays as constructed.
    /// </summary>
    public override void Start()
    {
        base.Start();

        if (pathBuilder != null && resourceManager != null)
        {
            string path = pathBuilder.GetEntitiesXml();

            IResource res = resourceManager.GetStreamXml(path);
            res.OnReady += OnConfigReady;
            res.OnError += OnConfigError;
            res.Load();
        }
    }

    /// <summary>
    /// Detaches both handlers before reading, so a resource that signals again cannot fill config a
    /// second time.
    /// </summary>
    private void OnConfigReady(object sender, System.EventArgs e)
    {
        IResource res = sender as IResource;
        if (res != null)
        {
            res.OnReady -= OnConfigReady;
            res.OnError -= OnConfigError;
        }

        config.Read(res);
    }

    /// <summary>
    /// Only detaches the handlers. No error is logged, and config is left untouched.
    /// </summary>
    private void OnConfigError(object sender, System.EventArgs e)
    {
        IResource res = sender as IResource;
        if (res != null)
        {
            res.OnReady -= OnConfigReady;
            res.OnError -= OnConfigError;
        }
    }

    /// <summary>
    /// Full hero factory that the shorter overloads call into. Outside the lobby, the requested Y
    /// is replaced by the ground height at that X/Z, so the hero is placed on the terrain. The hero
    /// is networked and built with the Complex model. The result is stored in hero even when it is
    /// null. OnViewChanged is subscribed so that behaviours are added only once the model is ready.
    /// </summary>
    public EntityLoader CreateHero(
        int id, 
        string name, 
        PersonType personType, 
        UnityEngine.Vector3 position, 
        UnityEngine.Vector3 direction, 
        NetworkManager networkManager,
        bool isLobby, 
        int weaponUpgrade, 
        int accessoryId)
    {
        if(!isLobby)
            position = new UnityEngine.Vector3(position.x, Utils3D.GetHeight(position, 1f), position.z);

        hero = CreateEntity(
            new EntityRpgData
            {
                Id = id,
                Type = EntityType.Person,
                Name = name,
                Position = position,
                Direction = direction,
                Network = true,
                PersonType = personType,
                IsLobby = isLobby,
                Aim = UnityEngine.Quaternion.identity,
                WeaponUpgrade = weaponUpgrade,
                AccessoryId = accessoryId
            }, config, ModelType.Complex);
        if (hero != null)
        {
            hero.OnViewChanged += OnViewChanged;
        }
        return hero;
    }

    /// <summary>
    /// Can be raised several times while the hero loads. It does nothing until the loader has an
    /// Entity and IsReady is true, and then it unsubscribes, so the behaviour set is pushed exactly
    /// once. The weapon behaviour comes first, chosen by the AimAssist setting. Non-lobby heroes
    /// then get the stand, reaction, hand-layer, UI observer, gravity and platform-following
    /// behaviours, while lobby heroes get only LobbyBehaviour. Accessories load last.
    /// </summary>
    private void OnViewChanged(object sender, INetworkManager networkManager)
    {
        EntityLoader entityLoader = sender as EntityLoader;
        if (entityLoader == null)
        {
            return;
        }
        Entity entity = entityLoader.Entity;
        if(entity != null && entityLoader.IsReady())
        {
            entityLoader.OnViewChanged -= OnViewChanged;

            if(entityLoader.RpgData != null)
            {
                int id = entityLoader.RpgData.Id;
                if (cfg != null && cfg.Settings.AimAssist)
                {
                    entity.PushBehaviour(new SmartCrosshairBehaviour(resourceManager, this, behaviours, pathBuilder, Logger, id, cfg));
                }
                else
                {
                    entity.PushBehaviour(new WeaponBehaviour(resourceManager, this, behaviours, pathBuilder, Logger, id, cfg));
                }

                if (!entity.RpgData.IsLobby)
                {
                    entity.PushBehaviour(new StandBehaviour());
                    entity.PushBehaviour(new ReactionBehaviour(Logger));
                    entity.PushBehaviour(new HandLayerBehaviour());
                    entity.PushBehaviour(new UiObserverBehaviour());
                    entity.PushBehaviour(new GravityBehaviour());
                    entity.PushBehaviour(new FollowPlatformBehaviour(Logger));
                }
                else
                {
                    entity.PushBehaviour(new LobbyBehaviour());
                }

                entityLoader.LoadAccessories();
            }
        }
    }

    /// <summary>
    /// Reloads the hero's accessories. It dereferences hero directly, so call it only after a hero
    /// has been created.
    /// </summary>
    public void UpdateParts()
    {
        hero.LoadAccessories();
    }

    public override Entity Hero
    {
        get { return hero == null ? null : hero.Entity; }
    }

    public PersonsConfig Config
    {
        get { return config; }
    }

    /// <summary>
    /// Returns null for any EntityType that is not listed here. Callers treat null as "not
    /// managed": creation returns null, lookups return null and removal does nothing.
    /// </summary>
    public System.Collections.Generic.Dictionary<int, EntityLoader> GetList(EntityType type)
    {
        switch (type)
        {
            case EntityType.Person: return entities;
            case EntityType.Ammo: return bullets;
            case EntityType.Bird: return birds;
            case EntityType.Booster: return boosters;
            case EntityType.Turret: return turrets;
        }
        return null;
    }

    /// <summary>
    /// Builds an entity with the Basic model, which is the default for every entity except the
    /// hero.
    /// </summary>
    public EntityLoader CreateEntity(EntityRpgData rpg, PersonsConfig config)
    {
        return CreateEntity(rpg, config, ModelType.Basic);
    }

    /// <summary>
    /// On a duplicate Id within the same type, it logs the attempt and returns the existing loader
    /// without creating anything. If no scene root is found, it returns null. Otherwise a
    /// GameObject named after rpg.Name is parented to the root at the origin with identity
    /// rotation, the EntityLoader component is initialised with rpg, and only then is it registered
    /// under rpg.Id.
    /// </summary>
    public EntityLoader CreateEntity(EntityRpgData rpg, PersonsConfig config, ModelType modelType)
    {
        if(rpg == null)
        {
            return null;
        }
        System.Collections.Generic.Dictionary<int, EntityLoader> list = GetList(rpg.Type);
        if(list == null)
        {
            return null;
        }
        if (list.ContainsKey(rpg.Id))
        {
            if (Logger != null)
            {
                Logger.Send("Try to create entity with existing id = " + rpg.Id + ", type = " + rpg.Type);
            }
            return list[rpg.Id];
        }
        UnityEngine.GameObject root = Utils3D.FindRoot();
        if (root == null) return null;
        UnityEngine.GameObject go = new UnityEngine.GameObject(rpg.Name);
        go.transform.parent = root.transform;
        go.transform.position = UnityEngine.Vector3.zero;
        go.transform.rotation = UnityEngine.Quaternion.identity;
        EntityLoader entity = go.AddComponent<EntityLoader>();
        if (entity != null)
        {
            entity.Init(resourceManager, behaviours, pathBuilder, rpg, modelType, config);
            list.Add(rpg.Id, entity);
        }
        return entity;
    }

    /// <summary>
    /// Derives the display name from the person type and returns null when none is found. Heroes
    /// made here are never in the lobby and start at weapon upgrade 0.
    /// </summary>
    public EntityLoader CreateHero(int id, UnityEngine.Vector3 position, UnityEngine.Vector3 forward, PersonType personType, NetworkManager networkManager)
    {
        string name = Utils3D.GetPersonNameByType(personType);
        if (!string.IsNullOrEmpty(name))
        {
            return CreateHero
                (
                    id,
                    name,
                    personType,
                    position,
                    forward,
                    networkManager,
                    false,
                    0
                    );
        }
        return null;
    }

    /// <summary>
    /// Forwards to the full overload with accessoryId -1.
    /// </summary>
    public EntityLoader CreateHero(int id, string name, PersonType personType, UnityEngine.Vector3 position, UnityEngine.Vector3 direction, NetworkManager networkManager,
        bool isLobby, int weaponUpgrade)
    {
        return CreateHero( id, 
                           name, 
                           personType, 
                           position, 
                           direction, 
                           networkManager, 
                           isLobby, 
                           weaponUpgrade, -1);
    }

    /// <summary>
    /// Disposes every loader of every type and then empties the dictionaries. It also disposes the
    /// shared behaviours pool and forgets the hero.
    /// </summary>
    public override void Dispose()
    {
        foreach (EntityLoader e in entities.Values)
        {
            if (e == null) continue;
            e.Dispose();
        }

        // Bullets are enumerated from a copied list, so a change to the bullets dictionary during
        // a Dispose call cannot break the enumeration.
        System.Collections.Generic.List<EntityLoader> bullet_list = new System.Collections.Generic.List<EntityLoader>(bullets.Values);
        foreach (EntityLoader e in bullet_list)
        {
            if (e == null) continue;
            e.Dispose();
        }

        foreach (EntityLoader e in birds.Values)
        {
            if (e == null) continue;
            e.Dispose();
        }

        foreach (EntityLoader e in boosters.Values)
        {
            if (e == null) continue;
            e.Dispose();
        }

        foreach (EntityLoader e in turrets.Values)
        {
            if (e == null) continue;
            e.Dispose();
        }

        entities.Clear();
        bullets.Clear();
        birds.Clear();
        boosters.Clear();
        turrets.Clear();

        if(behaviours != null)
        {
            behaviours.Dispose();
        }

        hero = null;
    }

    /// <summary>
    /// Returns the Entity held by the loader, not the loader itself. It gives null for an unknown
    /// type, an unknown Id or a null loader.
    /// </summary>
    public Entity GetEntity(EntityType type, int id)
    {
        System.Collections.Generic.Dictionary<int, EntityLoader> list = GetList(type);
        if (list == null)
        {
            return null;
        }
        if(list.ContainsKey(id))
        {
            EntityLoader el = list[id];
            if(el != null)
            {
                return el.Entity;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the EntityLoader itself, which gives callers access to loader-level data such as
    /// RpgData.
    /// </summary>
    public EntityLoader GetMasterEntity(EntityType type, int id)
    {
        System.Collections.Generic.Dictionary<int, EntityLoader> list = GetList(type);
        if (list == null)
        {
            return null;
        }
        if (list.ContainsKey(id))
        {
            return list[id];
        }
        return null;
    }

    /// <summary>
    /// Removes the Id from its dictionary right away, so the Id can be reused by CreateEntity
    /// before the old loader is disposed. Disposal is left to the next Update. Removing an absent
    /// Id does nothing.
    /// </summary>
    public void RemoveEntity(EntityType type, int id)
    {
        System.Collections.Generic.Dictionary<int, EntityLoader> list = GetList(type);
        if (list == null)
        {
            return;
        }
        if (list.ContainsKey(id))
        {
            EntityLoader el = list[id];
            if (el != null)
            {
                toDelete.Add(el);
            }
        }
        list.Remove(id);
    }

    /// <summary>
    /// Disposes the loaders queued by RemoveEntity and clears the queue, skipping null entries.
    /// </summary>
    public override void Update()
    {
        if(toDelete.Count > 0)
        {
            for (int i = 0; i < toDelete.Count;i++ )
            {
                EntityLoader el = toDelete[i];
                if (el == null)
                {
                    continue;
                }
                el.Dispose();
            }
            toDelete.Clear();
        }
    }

    /// <summary>
    /// Rebuilds the hero's weapon after settings change. The current weapon behaviour is removed
    /// and the ammo and FX pools are destroyed. Then the weapon behaviour matching AimAssist is
    /// pushed, and whatever GetWeapon now returns is refreshed. It does nothing unless config,
    /// settings, hero, its RpgData and its Entity are all present.
    /// </summary>
    public void SaveSettings(NetworkManager networkManager)
    {
        if(cfg != null)
        {
            if(cfg.Settings != null)
            {
                if(hero != null)
                {
                    if(hero.RpgData != null)
                    {
                        Entity entity = hero.Entity;
                        if(entity != null)
                        {
                            entity.RemoveBehaviour(entity.GetWeapon());

                            IAmmoManager.Instance.DestroyAmmoPool();
                            IFxManager.Instance.DestroyFxPool();

                            int id = hero.RpgData.Id;
                            if (cfg.Settings.AimAssist)
                            {
                                entity.PushBehaviour(new SmartCrosshairBehaviour(resourceManager, this, behaviours, pathBuilder, Logger, id, cfg));
                            }
                            else
                            {
                                entity.PushBehaviour(new WeaponBehaviour(resourceManager, this, behaviours, pathBuilder, Logger, id, cfg));
                            }
                            WeaponBehaviour weapon = entity.GetWeapon();
                            if(weapon != null)
                            {
                                weapon.Refresh();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// On pause, asks the hero's PersonDataReceiver component to save the player's server data, if
    /// both the hero and that component exist.
    /// </summary>
    public override void OnPause()
    {
        if(hero != null)
        {
            PersonDataReceiver pdr = hero.GetComponent<PersonDataReceiver>();
            if(pdr != null)
            {
                pdr.SavePlayerServerData();
            }
        }
    }

    /// <summary>
    /// Forwards the focus change to each of the hero's behaviours, skipping null entries.
    /// </summary>
    public override void OnFocus(bool focus)
    {
        if(hero != null)
        {
            if(hero.Entity != null)
            {
                System.Collections.Generic.List<IBehaviour> behs = hero.Entity.GetBehaviours();
                for (int i = 0; i < behs.Count; i++)
                {
                    IBehaviour beh = behs[i];
                    if (beh == null)
                    {
                        continue;
                    }
                    beh.OnFocus(focus);
                }
            }
        }
    }
}
