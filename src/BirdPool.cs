/*
 * Reuses the ammo pool's keyed stacks for birds, keyed by bird description id instead of ammo id.
 * It keeps its own static instance and hides the base Instance, Set and Push, so those members are
 * reached only through the BirdPool type. PushInternal is a true override and applies either way.
 * Returning a bird sends a deactivate RPC, and reusing one sends an activate RPC with its view id.
 * New birds are created through the entity manager and finish in the caller's handler.
 */
using System.Collections.Generic;
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;
using uLink;
using NetworkView = uLink.NetworkView;
using NetworkViewID = uLink.NetworkViewID;

internal class BirdPool : AmmoPool 
{
    public BirdPool(EntityManager entityManager, ILogger logger) : base(entityManager, logger) { }

    /// <summary>
    /// Separate from AmmoPool's instance, so setting one does not change the other.
    /// </summary>
    private static BirdPool instance = null;
    public new static BirdPool Instance
    {
        get
        {
            return instance;
        }
    }

    public new static void Set(BirdPool theInstance)
    {
        instance = theInstance;
    }

    /// <summary>
    /// Hidden rather than overridden, so a BirdPool held as an AmmoPool skips the deactivate RPC.
    /// The loader must not be null, since its Entity is read before any check.
    /// </summary>
    public new void Push(EntityLoader loader)
    {
        // Send DeActivateBird RPC to all players
        NetworkViewID viewID = NetworkViewID.unassigned;
        // The view id is read before base.Push deactivates the object. No RPC goes out if the
        // entity or its view is missing.
        Entity entity = loader.Entity;
        if (entity != null)
        {
            NetworkView view = entity.View;
            if (view != null)
            {
                viewID = view.viewID;
            }
        }
        
        if (!viewID.isUnassigned)
        {
            ClientRpcListener rpc = INetworkManager.Instance.Client;
            if (rpc != null)
            {
                rpc.SendDeactivateBird(viewID);
            }
        }
        
        base.Push(loader);
    }

    protected override void PushInternal(EntityLoader loader)
    {
        // Keyed by the BirdId that UpdateBirdRpg copies from the description. This matches the
        // birdDescId the bird was popped with when the two ids agree.
        Stack<EntityLoader> localStack = GetLocalStack(loader.RpgData.BirdId);
        if (localStack != null)
        {
            localStack.Push(loader);
        }
    }

    public EntityLoader Pop(int birdId, Entity attacker, int birdDescId, NetworkViewID targetID, Vector3 position, Vector3 direction, EntityLoader.LoadEntityHandler onCompleted)
    {
        // Without an entity manager, no bird is produced and null is returned.
        if (entityManager != null)
        {
            Stack<EntityLoader> localStack = GetLocalStack(birdDescId);
            if (localStack != null)
            {
                if (localStack.Count == 0)
                {
                    EntityRpgData birdRpg = new EntityRpgData();
                    UpdateBirdRpg(birdId, birdRpg, attacker, birdDescId, targetID, position, direction);
                    
                    EntityLoader loader = entityManager.CreateEntity(birdRpg, null);
                    if (loader != null)
                    {                        
                        // A new bird's handler waits for the view to change. A reused bird's
                        // handler is called before Pop returns.
                        loader.OnViewChanged += onCompleted;
                    }

                    return loader;
                }
                else
                {
                    EntityLoader pooledLoader = localStack.Pop();
                    if (pooledLoader != null)
                    {
                        UpdateBirdData(birdId, pooledLoader, attacker, birdDescId, targetID, position, direction, onCompleted);
                    }
                    
                    return pooledLoader;
                }
            }
        }
        return null;
    }

    private void UpdateBirdData(
        int birdId, 
        EntityLoader loader, 
        Entity attacker,
        int birdDescId,
        NetworkViewID targetID, 
        Vector3 position, 
        Vector3 direction,
        EntityLoader.LoadEntityHandler onCompleted)
    {
        var rpg = loader.RpgData;
        if (rpg != null)
        {
            // Save viewID before replace RpgData
            NetworkViewID viewID = NetworkViewID.unassigned;
            Entity entity = loader.Entity;
            if (entity != null)
            {
                NetworkView view = entity.View;
                if (view != null)
                {
                    viewID = view.viewID;
                }
            }

            // Only updates structure data
            UpdateBirdRpg(birdId, rpg, attacker, birdDescId, targetID, position, direction);

            // Without an entity, the loader is not repositioned, reactivated or announced, and no
            // handler runs.
            if (entity != null)
            {
                entity.Position = rpg.Position;
                entity.Rotation = Quaternion.LookRotation(rpg.Direction);

                if (loader.gameObject != null)
                {
                    loader.gameObject.SetActive(true);
                }

                // Send RPC to local player 
                if (!viewID.isUnassigned)
                {
                    ClientRpcListener rpc = INetworkManager.Instance.Client;
                    if (rpc != null)
                    {
                        // The RPC carries the description id, the saved view id, the attacker's
                        // view id and the position just set. With no assigned view, only the
                        // handler runs.
                        rpc.SendActivateBird(birdDescId, viewID, rpg.AttackerViewID, entity.Position);
                    }
                }

                if (onCompleted != null)
                {
                    onCompleted(loader, INetworkManager.Instance);
                }
            }
        }
    }

    private void UpdateBirdRpg(
        int birdId,
        EntityRpgData birdRpg,
        Entity attacker,
        int birdDescId,
        NetworkViewID targetID,
        Vector3 position,
        Vector3 direction)
    {
        if (birdRpg != null && entityManager != null)
        {
            PersonsConfig config = entityManager.Config;
            if (config != null)
            {
                PersonsConfig.BirdDesc birdDesc = config.GetBirdDesc(birdDescId);
                if (birdDesc != null)
                {
                    // The id is the one the caller passes, such as one made by GetBirdId, not the
                    // description id.
                    birdRpg.Id = birdId;
                    birdRpg.Type = EntityType.Bird;
                    birdRpg.Name = birdDesc.name;
                    birdRpg.Position = position;
                    birdRpg.Direction = direction;
                    birdRpg.Network = true; 
                    birdRpg.BirdType = birdDesc.type;

                    // With no attacker, as for lobby birds, the attacker ids keep whatever the
                    // record already held.
                    if (attacker != null && attacker.RpgData != null)
                    {
                        birdRpg.AttackerViewID = attacker.RpgData.ViewID;
                        birdRpg.AttackerId = attacker.RpgData.Id;
                    }

                    // Lifetime restarts at zero on every pop, and the time to live comes from the
                    // description.
                    birdRpg.LifeTime = 0.0f;
                    birdRpg.TimeToLive = birdDesc.timeToLive;

                    birdRpg.BirdId = birdDesc.id;

                    birdRpg.TargetViewID = targetID;

                    // IsLobby is only ever set here, never cleared.
                    if (birdRpg.BirdType == BirdType.Lobby)
                    {
                        birdRpg.IsLobby = true;
                    }
                }
            }
        }
    }
}
