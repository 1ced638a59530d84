/*
 * Keeps inactive projectile loaders in one stack per ammo description id, so a shot can reuse an
 * existing entity instead of creating one. Pop either reinitialises a stacked loader and calls the
 * completion handler at once, or creates a new entity and subscribes the handler to OnViewChanged.
 * Push strips behaviours, deactivates the object and stacks it by the key PushInternal picks,
 * which subclasses can change. The pool only knows the loaders currently stacked. Dispose removes
 * those from the entity manager and leaves loaders still in use untouched.
 */
using System.Collections.Generic;
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;
using uLink;

internal class AmmoPool
{
    protected EntityManager entityManager;
    protected ILogger logger;

    /// <summary>
    /// One stack per key, created on first use. AmmoPool keys by AmmoId, and BirdPool keys by
    /// BirdId.
    /// </summary>
    protected Dictionary<int, Stack<EntityLoader>> stack = new Dictionary<int, Stack<EntityLoader>>();

    public AmmoPool(EntityManager entityManager, ILogger logger)
    {
        this.entityManager = entityManager;
        this.logger = logger;
    }

    /// <summary>
    /// Null until Set is called. AmmoManager's constructor sets it, and each call replaces the
    /// previous value.
    /// </summary>
    private static AmmoPool instance = null;
    public static AmmoPool Instance
    {
        get
        {
            return instance;
        }
    }

    public static void Set(AmmoPool theInstance)
    {
        instance = theInstance;
    }

    /// <summary>
    /// Never returns null: an unknown key gets a new empty stack registered under it.
    /// </summary>
    protected Stack<EntityLoader> GetLocalStack(int ammoId)
    {
        Stack<EntityLoader> res = null;
        if (!stack.ContainsKey(ammoId))
        {
            res = new Stack<EntityLoader>();
            stack.Add(ammoId, res);
        }
        else
        {
            res = stack[ammoId];
        }

        return res;
    }

    public void Push(EntityLoader loader)
    {
        // Loaders with no RpgData are ignored, since the stack key is read from it.
        if (loader != null && loader.RpgData != null)
        {
            Entity entity = loader.Entity;
            if (entity != null)
            {
                // Removing behaviours here means a reused loader starts without those from its
                // previous shot.
                entity.RemoveAllBehaviours();
            }

            if (loader.gameObject != null)
            {
                loader.gameObject.SetActive(false);
            }

            PushInternal(loader);
        }
    }

    protected virtual void PushInternal(EntityLoader loader)
    {
        // The key is the AmmoId that UpdateAmmoRpg copies from the ammo description. A loader
        // returns to the stack it was popped from when the description's id equals the requested
        // one.
        Stack<EntityLoader> localStack = GetLocalStack(loader.RpgData.AmmoId);
        if (localStack != null)
        {
            localStack.Push(loader);
        }
    }

    public EntityLoader Pop(
        int ammoInstId, 
        EntityRpgData attackerRpg, 
        int ammoId, 
        WeaponBehaviour weapon, 
        EntityLoader.LoadEntityHandler onCompleted,
        PersonType personType)
    {
        Stack<EntityLoader> localStack = GetLocalStack(ammoId);
        if (localStack == null)
        {
            return null;
        }

        // An empty stack means a new entity is created. Its handler runs later, when the loader's
        // view changes.
        if (localStack.Count == 0)
        {
            EntityRpgData ammoRpg = new EntityRpgData();
            // If the weapon, attacker data, config or description is missing, the record keeps its
            // defaults and is still used to create the entity.
            UpdateAmmoRpg(ammoRpg, ammoInstId, attackerRpg, ammoId, weapon, personType);
            
            EntityLoader loader = entityManager.CreateEntity(ammoRpg, null);
            if (loader != null)
            {
                loader.OnViewChanged += onCompleted;
            }
            
            return loader;
        }
        
        EntityLoader pooledLoader = localStack.Pop();
        if (pooledLoader != null)
        {
            // A reused loader is reinitialised, and its handler is called before Pop returns.
            UpdateAmmoData(pooledLoader, ammoInstId, attackerRpg, ammoId, weapon, onCompleted, personType);
        }

        return pooledLoader; 
    }

    private void UpdateAmmoData(
        EntityLoader loader, 
        int ammoInstId, 
        EntityRpgData attackerRpg, 
        int ammoId, 
        WeaponBehaviour weapon, 
        EntityLoader.LoadEntityHandler onCompleted,
        PersonType personType)
    {
        var rpg = loader.RpgData;
        if (rpg != null)
        {
            UpdateAmmoRpg(rpg, ammoInstId, attackerRpg, ammoId, weapon, personType);
            var ammo = loader.Entity;
            if (ammo != null)
            {
                ammo.Position = rpg.Position;
                // The ammo sits at the weapon's fire point and faces the computed direction.
                ammo.Rotation = Quaternion.LookRotation(rpg.Direction);

                if (loader.gameObject != null)
                {
                    loader.gameObject.SetActive(true);
                }

                // The object is reactivated and announced with a spawn RPC before onCompleted
                // runs, so the handler sees an active entity.
                INetworkDataReceiver networkDataReceiver = ammo.GetComponent<INetworkDataReceiver>();
                if (networkDataReceiver != null)
                {
                    networkDataReceiver.ActivateActor();
                }
                
                // Send RPC to local player
                ClientRpcListener rpc = INetworkManager.Instance.Client;
                if (rpc != null)
                {
                    rpc.SendSpawnBullet(rpg.AmmoId, rpg.AttackerViewID, ammo.View, true, rpg.Position, rpg.Direction, rpg.AmmoRank);
                }

                if (onCompleted != null)
                {
                    onCompleted(loader, INetworkManager.Instance);
                }
            }
        }
    }

    private void UpdateAmmoRpg(EntityRpgData ammoRpg, int ammoInstId, EntityRpgData attackerRpg, int ammoId, WeaponBehaviour weapon, PersonType personType)
    {
        if (ammoRpg != null && weapon != null && attackerRpg != null)
        {
            PersonsConfig config = entityManager.Config;
            if (config != null)
            {
                PersonsConfig.AmmoDesc ammoDesc = config.GetAmmoDesc(ammoId);
                if (ammoDesc != null)
                {
                    bool visible = true;
                    float correction = 0.0f;
                    // Without a fire point, the ammo starts at the world origin.
                    Vector3 firePoint = weapon.FirePoint != null ? weapon.FirePoint.position : Vector3.zero;
                    // visible is passed by reference, and its result ends up in IsVisible.
                    Vector3 direction = weapon.ComputeDirection(ref visible, ref correction, ammoDesc.type);

                    // The Id is the caller's running instance id, not the description id.
                    ammoRpg.Id = ammoInstId;
                    ammoRpg.Type = EntityType.Ammo;
                    ammoRpg.Name = ammoDesc.name;
                    ammoRpg.Position = firePoint;
                    ammoRpg.Direction = direction;
                    ammoRpg.AttackerId = attackerRpg.Id;
                    ammoRpg.AttackerViewID = attackerRpg.ViewID;
                    ammoRpg.PersonType = personType;
                    ammoRpg.AmmoId = ammoDesc.id;
                    ammoRpg.AmmoType = ammoDesc.type;
                    ammoRpg.IsVisible = visible;

                    // Attributes for reloader
                    ammoRpg.DamageRange = attackerRpg.DamageRange;
                    ammoRpg.AmmoRank = attackerRpg.AmmoRank;
                    ammoRpg.TargetViewID = attackerRpg.TargetViewID;
                }
            }
        }
    }

    public void Dispose()
    {
        // Only stacked loaders are removed from the entity manager, by their recorded type and id.
        // The dictionary is emptied afterwards, while Instance still points at this pool.
        foreach (var pooledLoaders in stack.Values)
        {
            while (pooledLoaders.Count > 0)
            {
                var loader = pooledLoaders.Pop();
                if (loader != null)
                {
                    var rpg = loader.RpgData;
                    if (rpg != null && entityManager != null)
                    {
                        entityManager.RemoveEntity(rpg.Type, rpg.Id);
                    }
                }
            }
        }
        stack.Clear();
    }
}
