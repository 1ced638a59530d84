/*
 * Spawns server-side birds for persons, keeps their GameObjects in one list, and passes death and
 * end-attack events on to them. CreateBird finds the attacker's ServerPersonBehaviour and maps its
 * PersonType to an AmmoType. CreateSimpleBird then builds a sphere and attaches the behaviour that
 * AmmoType selects, initialising each one the same way from the listener's NetworkView and
 * entityManager.Config. Created objects join birds, and each bird's OnDestroy event removes its
 * object again through OnDestroyBird. FindBird searches that list by InstanceId, and
 * OnDeathAnimEnd searches it by matching the dying person's NetworkView against each shot bird's
 * attacker.
 */
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using System;
using System.Collections.Generic;
using UnityEngine;
using uLink;
using NetworkView = uLink.NetworkView;
using NetworkViewID = uLink.NetworkViewID;

class ServerBirdManager : IGameManager
{
    /// <summary>
    /// Supplies Config to every behaviour Init; when it is null, the Create...Behaviour methods
    /// still add the component but skip Init entirely.
    /// </summary>
    EntityManager entityManager;
    InstanceGameManager instanceGameManager;

    public ServerBirdManager(ILogger logger, EntityManager entityManager, InstanceGameManager instanceGameManager)
        : base(logger)
    {
        this.entityManager = entityManager;
        this.instanceGameManager = instanceGameManager;

        // The event is static, so the death of any ServerPersonBehaviour reaches this manager for
        // as long as the handler stays subscribed.
        ServerPersonBehaviour.OnDeathAnimEnd += OnDeathAnimEnd;
    }

    private void OnDeathAnimEnd(ServerPersonBehaviour spb)
    {
        if (spb == null || spb.PersonType != PersonType.Shotgun)
            return; // ALLERT: does only with shotgun bird
        if (birds == null || birds.Count == 0)
            return;
        // This is the dying person's own NetworkView; the shot birds whose attacker field holds
        // this same view are the ones that get AttackOnDeath.
        NetworkView attacker = spb.GetComponent<NetworkView>();
        // The loop walks a copy because OnDestroyBird removes entries from birds, so a bird
        // destroyed during the loop cannot shift the indexes being walked.
        var lst = new List<GameObject>(birds);
        for(int i = 0, count = lst.Count; i < count; ++i)
        {
            // The as-cast leaves sb null for every bird that is not a ServerShotBirdBehaviour, and
            // those birds are skipped.
            var sb = lst[i].GetComponent<ServerBirdBehaviour>() as ServerShotBirdBehaviour;
            if (sb != null && sb.attacker == attacker)
                sb.AttackOnDeath();
        }
    }

    /// <summary>
    /// Each Create...Behaviour method adds its component to the object passed in, not to the
    /// person. When entityManager is set, it also calls Init with the RPC sender taken from the
    /// listener's NetworkView.
    /// </summary>
    ServerBirdBehaviour CreateEnemyMineBehaviour(int birdId, NetworkView personview, ItemBird item_bird, NetworkViewID attackerViewId, ServerRpcListener listener, GameObject attacker, AmmoType ammoType)
    {
        ServerMineBehaviour bird = attacker.AddComponent<ServerMineBehaviour>();
        if (bird != null && entityManager != null)
        {
            NetworkView sender = listener.GetComponent<NetworkView>();
            bird.Init(birdId, attackerViewId, sender, entityManager.Config, Logger, ammoType, item_bird);
        }
        return bird;
    }

    ServerBirdBehaviour CreateEnemyElectroMineBehaviour(int birdId, NetworkView personview, ItemBird item_bird, NetworkViewID attackerViewId, ServerRpcListener listener, GameObject attacker, AmmoType ammoType)
    {
        ServerElectroMineBehaviour bird = attacker.AddComponent<ServerElectroMineBehaviour>();
        if (bird != null && entityManager != null)
        {
            NetworkView sender = listener.GetComponent<NetworkView>();
            bird.Init(birdId, attackerViewId, sender, entityManager.Config, Logger, ammoType, item_bird);
        }
        return bird;
    }

    ServerBirdBehaviour CreateEnemyTurretBehaviour(int birdId, NetworkView personview, ItemBird item_bird, NetworkViewID attackerViewId, ServerRpcListener listener, GameObject birdObj, AmmoType ammoType)
    {
        ServerTurretBehaviour bird = birdObj.AddComponent<ServerTurretBehaviour>();
        if (bird != null && entityManager != null)
        {
            NetworkView sender = listener.GetComponent<NetworkView>();
            bird.Init(birdId, attackerViewId, sender, entityManager.Config, Logger, ammoType, item_bird);
        }
        return bird;
    }

    ServerBirdBehaviour CreateEnemyShotBirdBehaviour(int birdId, NetworkView personview, ItemBird item_bird, NetworkViewID attackerViewId, ServerRpcListener listener, GameObject birdObj, AmmoType ammoType)
    {
        ServerShotBirdBehaviour bird = birdObj.AddComponent<ServerShotBirdBehaviour>();
        if (bird != null && entityManager != null)
        {
            NetworkView sender = listener.GetComponent<NetworkView>();
            bird.Init(birdId, attackerViewId, sender, entityManager.Config, Logger, ammoType, item_bird);
        }
        return bird;
    }

    /// <summary>
    /// This plain behaviour serves the Rocketeer and Flamethrower ammo types, and it uses the same
    /// Init call as the specialised variants.
    /// </summary>
    ServerBirdBehaviour CreateSimpleBirdBehaviour(int birdId, NetworkViewID attackerViewId, GameObject attacker, ServerRpcListener listener, ItemBird item_bird, AmmoType ammoType)
    {
        ServerBirdBehaviour bird = attacker.AddComponent<ServerBirdBehaviour>();
        if (bird != null && entityManager != null)
        {
            NetworkView sender = listener.GetComponent<NetworkView>();
            bird.Init(birdId, attackerViewId, sender, entityManager.Config, Logger, ammoType, item_bird);
        }
        return bird;
    }

    /// <summary>
    /// Linear search over birds that returns the first behaviour whose InstanceId equals birdId, or
    /// null; objects without a ServerBirdBehaviour are skipped.
    /// </summary>
    ServerBirdBehaviour FindBird(int birdId)
    {
        for (int i = 0; i < birds.Count; i++)
        {
            ServerBirdBehaviour bird = birds[i].GetComponent<ServerBirdBehaviour>();
            if (bird != null && bird.InstanceId == birdId)
                return bird;
        }

        return null;
    }

    /// <summary>
    /// Only shot birds have an end-attack step; a found bird of any other type is ignored silently,
    /// and only an unknown id is logged.
    /// </summary>
    public void EndAttackBird(int birdId, NetworkViewID targetId, NetworkViewID attackerId)
    {
        ServerBirdBehaviour bird = FindBird(birdId);

        if (bird != null)
        {
            ServerShotBirdBehaviour sbird = bird as ServerShotBirdBehaviour;

            if (sbird != null)
            {
                NetworkView target = NetworkView.Find(targetId);
                sbird.EndAttackBird(target);
            }
        }
        else if (Logger != null) Logger.Send("EndAttackBird: bird is null");
    }

    /// <summary>
    /// birdRank picks the ItemBird from the person and is the same rank later passed to
    /// CheckAndRemoveBird. birdId goes to Init, and FindBird later looks birds up by InstanceId.
    /// </summary>
    public void CreateBird(Vector3 position, NetworkViewID attackerId, NetworkView sender, NetworkManager networkManager, int birdRank, int birdId)
    {
        NetworkView attacker = NetworkView.Find(attackerId);
        if (attacker != null)
        {
            ServerPersonBehaviour spb = attacker.GetComponent<ServerPersonBehaviour>();
            if (spb != null)
            {
                if (Logger != null) Logger.Send("Create bird for " + spb.PersonType);

                ItemBird item_bird = spb.GetBirdInfo(birdRank);
                GameObject bird = null;

                // A PersonType with no case here leaves bird null, so nothing is added to birds.
                switch (spb.PersonType)
                {
                    case PersonType.Machinegunner:
                        bird = CreateSimpleBird(position, attackerId, sender, networkManager, item_bird, AmmoType.Bird_Machinegunner, birdRank, birdId);
                        break;
                    case (PersonType.Rocketeer):
                        bird = CreateSimpleBird(position, attackerId, sender, networkManager, item_bird, AmmoType.Bird_Rocketeer, birdRank, birdId);
                        break;
                    case (PersonType.Flamethrower):
                        bird = CreateSimpleBird(position, attackerId, sender, networkManager, item_bird, AmmoType.Bird_Flamethrower, birdRank, birdId);
                        break;
                    case PersonType.Sniper:
                        bird = CreateSimpleBird(position, attackerId, sender, networkManager, item_bird, AmmoType.Bird_Sniper, birdRank, birdId);
                        break;
                    case PersonType.Shotgun:
                        bird = CreateSimpleBird(position, attackerId, sender, networkManager, item_bird, AmmoType.Bird_Shot, birdRank, birdId);
                        break;
                    case PersonType.Plasmagun:
                        bird = CreateSimpleBird(position, attackerId, sender, networkManager, item_bird, AmmoType.Bird_Plasmaguner, birdRank, birdId);
                        break;
                }

                // bird is null when CreateSimpleBird found no server listener or the attacker id
                // no longer resolved; in that case nothing is tracked.
                if (bird != null)
                {
                    birds.Add(bird);
                    if (Logger != null)
                    {
                        // -1 is logged when the object carries no ServerBirdBehaviour.
                        int id = -1;
                        ServerBirdBehaviour sbb = bird.GetComponent<ServerBirdBehaviour>(); 
                        if (sbb != null)
                            id = sbb.InstanceId;
                        Logger.Send("ServerBirdManager.CreateBird InstanceId = " + id);
                    }
                }

                // This runs whether or not a bird was created, so the lobby person's rank check
                // and removal, and both count updates, happen even when bird is null.
                LobbyPerson lobbyPerson = spb.GetLobbyPersonByNetworkPlayer(attacker.owner);
                if (lobbyPerson != null)
                {
                    lobbyPerson.CheckAndRemoveBird(birdRank);
                    spb.OnAmmoCountChange(0);
                    spb.OnBirdCountChange(lobbyPerson);
                }

            }
        }
    }

    /// <summary>
    /// Returns null only when there is no server listener or attackerId no longer resolves;
    /// otherwise it returns the sphere.
    /// </summary>
    GameObject CreateSimpleBird(Vector3 position, NetworkViewID attackerId, NetworkView sender, NetworkManager networkManager, ItemBird item_bird, AmmoType ammoType, int birdRank, int birdId)
    {
        ServerRpcListener listener = networkManager.Server;
        if (listener != null)
        {
            NetworkView attacker = NetworkView.Find(attackerId);
            if (attacker != null)
            {
                // The bird is a sphere primitive placed at position, and the chosen behaviour is
                // added to this sphere.
                GameObject obj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                obj.transform.position = position;

                ServerBirdBehaviour bird = null;
                // Rocketeer and Flamethrower get the plain behaviour, Machinegunner a mine, Sniper
                // an electro mine, Shot a shot bird and Plasmaguner a turret.
                switch (ammoType)
                {
                    case AmmoType.Bird_Rocketeer:
                    case AmmoType.Bird_Flamethrower:
                        bird = CreateSimpleBirdBehaviour(birdId, attackerId, obj, listener, item_bird, ammoType);
                        break;
                    case AmmoType.Bird_Machinegunner:
                        bird = CreateEnemyMineBehaviour(birdId, attacker, item_bird, attackerId, listener, obj, ammoType);
                        break;
                    case AmmoType.Bird_Sniper:
                        bird = CreateEnemyElectroMineBehaviour(birdId, attacker, item_bird, attackerId, listener, obj, ammoType);
                        break;
                    case AmmoType.Bird_Shot:
                        bird = CreateEnemyShotBirdBehaviour(birdId, attacker, item_bird, attackerId, listener, obj, ammoType);
                        break;
                    case AmmoType.Bird_Plasmaguner:
                        bird = CreateEnemyTurretBehaviour(birdId, attacker, item_bird, attackerId, listener, obj, ammoType);
                        break;
                }

                if (bird != null)
                {
                    // This subscription is what lets OnDestroyBird drop the object from birds;
                    // without it, destroyed birds would stay in the list that FindBird and
                    // OnDeathAnimEnd walk.
                    bird.OnDestroy += OnDestroyBird;
                }

                return obj;
            }
        }
        return null;
    }

    /// <summary>
    /// The object is removed only when the event's sender is a GameObject; any other sender leaves
    /// the list unchanged.
    /// </summary>
    void OnDestroyBird(object sender, EventArgs e)
    {
        GameObject obj = sender as GameObject;
        if (obj != null)
        {
            birds.Remove(obj);
        }
    }

    /// <summary>
    /// Bird objects currently tracked: CreateBird adds to this list and OnDestroyBird removes from
    /// it.
    /// </summary>
    List<GameObject> birds = new List<GameObject>();
}
