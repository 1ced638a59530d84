/*
 * Spawns and recycles projectiles, birds and turrets for shooters, and attaches the behaviour that
 * drives each one once its view is ready. Projectiles come from the shared AmmoPool and most birds
 * from BirdPool. The constructor installs both pool singletons, so it must run before any create
 * or destroy call. A pool either hands back a reused loader and calls the handler at once, or
 * creates a new entity and leaves the handler subscribed to OnViewChanged until the view loads.
 * Birds taken from BirdPool are tracked so they can be looked up and returned singly or in bulk.
 */
using System.Collections.Generic;
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;
using uLink;
using NetworkViewID = uLink.NetworkViewID;

/// <summary>
/// Speciﬁc logics to manage ammunitions(bullets, rockets, flames, plasma) and birds(mine, rocket, flambird, bird).
/// </summary>
internal class AmmoManager : IAmmoManager
{
    private EntityManager entityManager;
    private FxManager fxManager;
    private AppConfig appConfig;

    /// <summary>
    /// Counter appended to every generated bird and turret id. It is static, so all instances and
    /// all attackers share one sequence.
    /// </summary>
    private static int localBirdId;
    /// <summary>
    /// Flame loaders handed out by CreateAmmo. DestroyAmmo removes them from here, and Dispose only
    /// clears the list.
    /// </summary>
    private List<EntityLoader> flameList = new List<EntityLoader>();
    /// <summary>
    /// Birds popped from BirdPool, lobby birds included. Birds and turrets built directly through
    /// the entity manager are never added here.
    /// </summary>
    private List<EntityLoader> birdsList = new List<EntityLoader>();

    public AmmoManager(
        EntityManager entityManager, 
        ILogger logger, 
        FxManager fxManager, 
        AppConfig appConfig) : base(logger)
    {
        this.entityManager = entityManager;
        this.fxManager = fxManager;
        this.appConfig = appConfig; 

        // Replaces any earlier pool singletons, so later calls reach the pools of the most
        // recently constructed manager.
        AmmoPool.Set(new AmmoPool(entityManager, logger));
        BirdPool.Set(new BirdPool(entityManager, logger));
    }

    /// <summary>
    /// Running instance id given to each ammo. It is static and grows by one on every call that
    /// passes the capacity check, even when the pool returns null.
    /// </summary>
    private static int ammoInstId = 0;

    /// <summary>
    /// Creates a specified ammo, but doesn't create it if capacity is equal to zero.
    /// </summary>
    /// <param name="attacker">The person who shoots.</param>
    /// <param name="ammoId">A ammo's id.</param>
    /// <param name="flame">True if it's a flame.</param>
    /// <returns>Returns a loaded bullet or null if capacity is equal to zero.</returns>
    public override EntityLoader CreateAmmo(Entity attacker, int ammoId, bool flame, PersonType personType)
    {
        // If there is enough capacity to shoot now.
        if (attacker.RpgData.CurrentCapacity > 0)
        {
            // A new loader is still loading, and OnAmmoViewChanged adds its behaviour later. A
            // reused loader has its handler called before Pop returns.
            EntityLoader loader = AmmoPool.Instance.Pop(
                ammoInstId, attacker.RpgData, ammoId, attacker.GetWeapon(), OnAmmoViewChanged, personType);

            if (loader != null && flame)
            {
                flameList.Add(loader);
            }

            // The check reads the attacker's own type, not the personType argument. Flamethrower
            // and Plasmagun shooters never use up capacity here. For other types a capacity of 3
            // becomes 2, and at 0 the method returns null without touching the pool or the id.
            if (attacker.RpgData.PersonType != PersonType.Flamethrower && attacker.RpgData.PersonType != PersonType.Plasmagun)
            {
                attacker.RpgData.CurrentCapacity--;
            }

            ammoInstId++;

            return loader;
        }

        return null;
    }

    public override EntityLoader CreateFlameBird(Entity attacker, int ammoId)
    {
        // BirdCount only gates the shot and is left unchanged here.
        if (attacker.RpgData.BirdCount > 0)
        {
            // Drawn from AmmoPool, not BirdPool, with Rocketeer fixed as the recorded person type.
            EntityLoader loader = AmmoPool.Instance.Pop(
                ammoInstId, 
                attacker.RpgData, 
                ammoId, 
                attacker.GetWeapon(), 
                OnAmmoViewChanged, 
                PersonType.Rocketeer);

            ammoInstId++;
            return loader;
        }

        return null;
    }

    public override EntityLoader CreatePlasmaBird(
        Entity attacker, NetworkViewID targetID, int birdId, Vector3 position, Vector3 direction)
    {
        // The id block comes from the attacker's AttackerViewID. The bird's AttackerId comes from
        // the attacker's Id, which OnTurretBirdViewChanged looks up as a Turret entity.
        EntityLoader loader = BirdPool.Instance.Pop(GetBirdId(attacker.RpgData.AttackerViewID),
            attacker, birdId, targetID, position, direction, OnTurretBirdViewChanged);
        if (loader != null)
        {
            // Set after Pop returns. For a reused loader, the handler has already run inside Pop
            // by this point.
            loader.RpgData.AmmoRank = attacker.RpgData.AmmoRank;
            birdsList.Add(loader);
        }

        return loader;
    }

    /// <summary>
    /// Destroys a specified ammo.
    /// </summary>
    /// <param name="obj">An ammo to destroy.</param>
    public override void DestroyAmmo(EntityLoader obj)
    {
        if (obj == null)
        {
            return;
        }

        // Removing a loader that is not a flame leaves the list unchanged. Push then strips its
        // behaviours, hides it and stacks it under its AmmoId.
        flameList.Remove(obj);
        AmmoPool.Instance.Push(obj);
    }
  
    private void OnAmmoViewChanged(object sender, INetworkManager networkManager)
    {
        EntityLoader loader = sender as EntityLoader;
        if (loader == null)
        {
            return;
        }

        // A view change before the loader is ready leaves the handler subscribed, so it runs again
        // on the next change.
        if (loader.IsReady())
        {
            Entity ammo = loader.Entity;
            if (ammo != null && ammo.RpgData != null && entityManager != null)
            {
                // The shooter is resolved by AttackerId and passed to the behaviour even if no
                // match is found.
                Entity person = entityManager.GetEntity(EntityType.Person, ammo.RpgData.AttackerId);
                // Ammo types without a case here get no behaviour, but the handler is still
                // removed.
                switch (ammo.RpgData.AmmoType)
                {
                    case AmmoType.Bullet:
                        ammo.PushBehaviour(new BulletBehaviour(entityManager, person, fxManager, appConfig));
                        break;

                    case AmmoType.Rocket:
                        ammo.PushBehaviour(new RocketBehaviour(entityManager, person, fxManager, appConfig));
                        break;

                    case AmmoType.Flame:
                        ammo.PushBehaviour(new FlameBehaviour(entityManager, person, fxManager, appConfig));
                        break;

                    case AmmoType.Shot:
                        ammo.PushBehaviour(new ShotBehaviour(entityManager, person, fxManager, appConfig));
                        break;

                    case AmmoType.Bird_Flamethrower:
                        ammo.PushBehaviour(new FlameBirdBehaviour(entityManager, person, fxManager, appConfig));
                        break;

                    case AmmoType.Plasma:
                        ammo.PushBehaviour(new PlasmaBehaviour(entityManager, person, fxManager, appConfig));
                        break;
                }
            }

            // Unsubscribing once ready keeps later view changes from pushing another behaviour
            // onto the same ammo.
            loader.OnViewChanged -= OnAmmoViewChanged;
        }
    }

    /// <summary>
    /// Gets rid of flames, birds and both pools
    /// </summary>
    public override void Dispose()
    {
        flameList.Clear();

        // Birds go back to BirdPool before the pools are disposed, so DestroyBirdPool removes
        // their entities too. Passing true includes lobby birds.
        DestroyBirds(true);
        DestroyAmmoPool();
        DestroyBirdPool();

        base.Dispose();
    }

    /// <summary>
    /// Creates a new bird for attacker.
    /// </summary>
    /// <param name="attackerId">Id of parent view id.</param>
    public override void CreateBird(NetworkViewID attackerId, int birdRank, Vector3 position)
    {
        // Works only for entityManager.Hero. A person description for the hero's type and a
        // description for its BirdId must both exist, otherwise nothing is created.
        PersonsConfig config = entityManager.Config;

        Entity attacker = entityManager.Hero;
        PersonsConfig.PersonDesc personDesc = config.GetPersonDesc(attacker.RpgData.PersonType);
        if (personDesc != null)
        {
            PersonsConfig.BirdDesc birdDesc = config.GetBirdDesc(attacker.RpgData.BirdId);
            if (birdDesc != null)
            {
                // Id and AttackerViewID come from attackerId, while AttackerId, BirdRank and the
                // description come from the hero. BirdType is always Bullet here.
                EntityRpgData birdRpg = new EntityRpgData
                {
                    Id = GetBirdId(attackerId),
                    Type = EntityType.Bird,
                    Name = birdDesc.name,
                    Position = position,
                    Network = true,
                    BirdType = BirdType.Bullet,
                    BirdRank = attacker.RpgData.BirdRank,
                    AttackerViewID = attackerId,
                    BirdId = birdDesc.id,
                    AttackerId = attacker.RpgData.Id
                };

                // Built directly rather than pooled, and not added to birdsList, so GetBird,
                // DestroyBird and DestroyBirds never see it.
                EntityLoader loader = entityManager.CreateEntity(birdRpg, null);
                if (loader != null)
                {
                    loader.OnViewChanged += OnBirdViewChanged;
                }
            }
        }
    }

    public override int GetBirdId(NetworkViewID attackerId)
    {
        // Each attacker view gets a block of 1000 ids. For example, view id 7 with the counter at
        // 3 gives 7003 and moves the counter to 4. The block holds only while the shared counter
        // is under 1000: at 1000, view 7 yields 8000, which is also the first id of view 8.
        return 1000 * attackerId.id + localBirdId++;
    }

    public override int CreateBird(Entity attacker, int birdId)
    {
        // Here the block comes from the attacker's own ViewID. The bird starts at the attacker's
        // position, facing Vector3.forward, with no target.
        int id = GetBirdId(attacker.RpgData.ViewID);
        EntityLoader loader = BirdPool.Instance.Pop(
            id, attacker, birdId, NetworkViewID.unassigned, attacker.Position, Vector3.forward, OnBirdViewChanged);

        if (loader != null)
        {
            birdsList.Add(loader);
        }

        // The id is returned even when the pool yields no loader.
        return id;
    }

    public override EntityLoader CreateLobbyBird(int instanceId, int birdId, EntityLoader.LoadEntityHandler onCompleted)
    {
        // With no attacker, the attacker ids on the record stay as they were. IsLobby is set only
        // if the description's type is Lobby, and instanceId is used as the id unchanged.
        EntityLoader loader = BirdPool.Instance.Pop(
                instanceId, null, birdId, NetworkViewID.unassigned, Vector3.zero, Vector3.forward, onCompleted);

        if (loader != null)
        {
            birdsList.Add(loader);
        }

        return loader;
    }

    public override void DestroyBirds(bool destroyGUIBirds)
    {
        // Lobby birds survive by being copied into a fresh list, unless destroyGUIBirds is true.
        // Every other loader goes back to BirdPool.
        List<EntityLoader> newList = new List<EntityLoader>(); 
        for (int i = 0; i < birdsList.Count; i++)
        {
            EntityLoader loader = birdsList[i];
            // A loader without RpgData is pushed too, but the base pool ignores it, so it is
            // simply dropped from the list.
            if (loader.RpgData != null && loader.RpgData.IsLobby && !destroyGUIBirds)
            {
                // Keep only lobby birds
                newList.Add(loader);
                continue;
            }
            
            BirdPool.Instance.Push(loader);
        }

        birdsList.Clear();
        birdsList = newList;
    }

    public override void DestroyBird(int birdId)
    {
        for (int i = 0; i < birdsList.Count; i++)
        {
            var bird = birdsList[i];
            // Only the first bird with a matching Id is returned. The loop stops at once, so
            // removing during the index walk skips nothing.
            if (bird != null && bird.RpgData != null && bird.RpgData.Id == birdId)
            {
                BirdPool.Instance.Push(bird);
                birdsList.Remove(bird);
                break;
            }
        }
    }

    private void OnBirdViewChanged(object sender, INetworkManager networkManager)
    {
        EntityLoader loader = sender as EntityLoader;
        if (loader.IsReady())
        {
            Entity bird = loader.Entity;
            // The owner is resolved from the bird's AttackerId. If it is missing, no behaviour,
            // listener or parenting is applied, but the handler is still removed.
            Entity person = entityManager.GetEntity(EntityType.Person, bird.RpgData.AttackerId);

            if (person != null)
            {
                PersonsConfig config = entityManager.Config;
                PersonsConfig.PersonDesc personDesc = config.GetPersonDesc(person.RpgData.PersonType);
                var birdDesc = config.GetBirdDesc(bird.RpgData.BirdId);

                // Machinegunner and Sniper get a mine bird, Shotgun a shot bird and Rocketeer a
                // rocket bird. Other person types get no behaviour.
                switch (person.RpgData.PersonType)
                {
                    case PersonType.Machinegunner:
                    case PersonType.Sniper:
                        bird.PushBehaviour(new MineBirdBehaviour(person, fxManager));
                        break;

                    case PersonType.Shotgun:
                        bird.PushBehaviour(new ShotBirdBehaviour(person, fxManager));
                        break;

                    case PersonType.Rocketeer:
                        bird.PushBehaviour(new RocketBirdBehaviour(birdDesc, loader));
                        break;
                }

                EventListener evtListener = bird.GetComponent<EventListener>();
                if (evtListener != null)
                {
                    evtListener.Init(bird, config);
                }

                // The loader is attached to the owner's bone named by the description's parent
                // field, with a zero local pose. The bird inside it is tipped 90 degrees about X.
                Transform bonePosition = Utils3D.FindTransformByName(person.Transform, birdDesc.parent);
                loader.transform.parent = bonePosition;
                loader.transform.localPosition = Vector3.zero;
                loader.transform.localRotation = Quaternion.identity;

                bird.transform.localPosition = Vector3.zero;
                bird.transform.localRotation = Quaternion.Euler(90, 0, 0);
            }

            loader.OnViewChanged -= OnBirdViewChanged;
        }
    }

    public override EntityLoader GetBird(int birdId)
    {
        for (int i= 0; i < birdsList.Count; i++)
        {
            // Linear search that returns the first match. Birds outside birdsList are not found.
            if (birdsList[i].RpgData.Id == birdId)
            {
                return birdsList[i];
            }
        }
        return null;
    }

    public override void CreateTurret(Entity attacker)
    {
        // The turret reuses the bird id scheme and counter, with the owner as attacker and
        // Plasmagun as its type. The owner's turret area, angle, ammo rank and BirdId are copied
        // over.
        EntityRpgData birdRpg = new EntityRpgData
        {
            Id = GetBirdId(attacker.RpgData.ViewID),
            Type = EntityType.Turret,
            Name = "turret",
            Position = attacker.Position,
            Network = true,
            AttackerViewID = attacker.RpgData.ViewID,
            AttackerId = attacker.RpgData.Id,
            PersonType = PersonType.Plasmagun,
            TurretDamageArea = attacker.RpgData.TurretDamageArea,
            TurretAngle = attacker.RpgData.TurretAngle,
            AmmoRank = attacker.RpgData.AmmoRank,
            BirdId = attacker.RpgData.BirdId
        };

        // Created directly, so it is neither pooled nor tracked in birdsList.
        EntityLoader loader = entityManager.CreateEntity(birdRpg, null);
        if (loader != null)
        {
            loader.OnViewChanged += OnTurretViewChanged;
        }
    }

    private void OnTurretViewChanged(object sender, INetworkManager networkManager)
    {
        EntityLoader loader = sender as EntityLoader;
        if (loader.IsReady())
        {
            Entity entity = loader.Entity;

            Entity attacker = entityManager.GetEntity(EntityType.Person, entity.RpgData.AttackerId);
            if (attacker != null)
            {
                // Placed on the owner when the owner is found. The turret behaviour is attached
                // either way.
                entity.transform.position = attacker.Position;
                entity.transform.rotation = attacker.Rotation;
            }
            
            entity.PushBehaviour(new TurretBehaviour(entityManager, fxManager));

            loader.OnViewChanged -= OnTurretViewChanged;
        }
    }

    private void OnTurretBirdViewChanged(object sender, INetworkManager networkManager)
    {
        EntityLoader loader = sender as EntityLoader;
        if (loader.IsReady())
        {
            Entity bird = loader.Entity;

            // The bird's AttackerId is looked up as a Turret. With no match, the bird gets no
            // behaviour.
            Entity turret = entityManager.GetEntity(EntityType.Turret, bird.RpgData.AttackerId);
            if (turret != null)
            {
                bird.PushBehaviour(new PlasmaBirdBehaviour(turret, fxManager, this.Logger, entityManager));
            }

            loader.OnViewChanged -= OnTurretBirdViewChanged;
        }
    }

    /// <summary>
    /// Destroys all ammos in a ammo pool.
    /// </summary>
    public override void DestroyAmmoPool()
    {
        AmmoPool.Instance.Dispose();
    }

    /// <summary>
    /// Destroys all ammos in a bird pool.
    /// </summary>
    public override void DestroyBirdPool()
    {
        BirdPool.Instance.Dispose();
    }
}
