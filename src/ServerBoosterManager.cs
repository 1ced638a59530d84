/*
 * Spawns boosters at fixed map points on a timer while the game is started, with at most one live
 * booster per point. Each BoosterPointInfo links a point to its live ServerBoosterBehaviour, and a
 * point counts as free while that link is null. The behaviour clears the link through
 * OnRemoveBooster, and RemoveAllBoosters runs when the game stops. New boosters are announced to
 * all other connections, while NotifySpawnBoosters replays the live ones to one view's owner. The
 * point list is built lazily from the database, so it must exist before OnRemoveBooster or
 * RemoveAllBoosters touch it.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


class ServerBoosterManager : IGameManager
{
    class BoosterPointInfo
    {
        public Vector3 point;
        public ServerBoosterBehaviour boosterBehaviour;
        public Booster booster;
        public int InstanceId;
    }
	
    ServerDatabaseManager database;
    InstanceGameManager instanceGameManager;
    private float lastSpawnTime;
    private AppConfig cfg;

    private uLink.NetworkView listener;
    /// <summary>
    /// While no listener has been found, every access searches for the SharedData object again;
    /// after that, the cached view is returned.
    /// </summary>
    private uLink.NetworkView Listener
    {
        get
        {
            if (listener == null)
            {
                GameObject obj = GameObject.Find("SharedData");
                if (obj != null)
                {
                    SharedGameData sgd = obj.GetComponent<SharedGameData>();
                    if (sgd != null)
                    {
                        listener = sgd.Listener;
                    }
                }
            }
            return listener;
        }
    }
    /// <summary>
    /// Stays null until InitBoosterPoints runs, and Update uses that null state to tell that the
    /// points are not built yet.
    /// </summary>
    List<BoosterPointInfo> boosterPoints;
    /// <summary>
    /// Scratch list that GetRndBoosterPoint clears and refills on each call instead of allocating a
    /// new one.
    /// </summary>
    List<BoosterPointInfo> bpiList = new List<BoosterPointInfo>();

	public ServerBoosterManager(ILogger logger, ServerDatabaseManager database, AppConfig cfg, InstanceGameManager instanceGameManager)
        : base(logger)
    {
		this.database = database;
        this.cfg = cfg;
        this.instanceGameManager = instanceGameManager;
        // Hooking game stop clears every live booster and resets the spawn timer.
        instanceGameManager.OnStopGame += RemoveAllBoosters;
        instanceGameManager.serverBoosterManager = this;		
	}
    /// <summary>
    /// The counter is static, so ids keep rising across every manager instance and are not reset by
    /// RemoveAllBoosters.
    /// </summary>
    static int instanceId = 0;
        
    void InitBoosterPoints()
    {
        // The list is built only once; if database is null, it stays null.
        if (boosterPoints == null && database != null)
        {
            boosterPoints = new List<BoosterPointInfo>();
            for (int i = 0; i < database.boosterPoints.Count; i++)
            {
                BoosterPointInfo bpi = new BoosterPointInfo();
                bpi.point = database.boosterPoints[i];
                bpi.boosterBehaviour = null;
                boosterPoints.Add(bpi);
            }
        }
    }

    public void OnRemoveBooster(ServerBoosterBehaviour sbi)
    {
        for (int i = 0; i < boosterPoints.Count; i++)
        {
            // The match is by reference, and only the first point holding this behaviour is freed.
            if (boosterPoints[i].boosterBehaviour == sbi)
            {
                boosterPoints[i].boosterBehaviour = null;
                return;
            }
        }
    }

    public void RemoveAllBoosters()
    {
        if (Logger != null)
        {
            Logger.Send("RemoveAllBoosters");
        }

        // Resetting to 0 makes the first spawn of the next started game happen as soon as
        // Time.time exceeds BoosterSpawnTime.
        lastSpawnTime = 0;

        for (int i = 0; i < boosterPoints.Count; i++)
        {
            if (boosterPoints[i].boosterBehaviour != null)
            {
                // RemoveBooster calls back into OnRemoveBooster, which clears this entry; the list
                // is not resized, so the index loop stays valid.
                boosterPoints[i].boosterBehaviour.RemoveBooster(false);
            }
        }        
    }

    BoosterPointInfo GetRndBoosterPoint()
    {
        bpiList.Clear();
        for (int i = 0; i < boosterPoints.Count; i++)
        {
            if (boosterPoints[i].boosterBehaviour == null)
            {
                bpiList.Add(boosterPoints[i]);
            }
        }
        if (bpiList.Count == 0)
            return null;
        // The pick is uniform over free points only: with points 0 to 3 and point 1 occupied, each
        // of 0, 2 and 3 has a one-in-three chance.
        int idx = Random.Range(0, bpiList.Count);
        return bpiList[idx];
    }
    
    public override void Update()
    {
        if (instanceGameManager.state != InstanceGameManager.GameState.Started)
            return;

        // The first started Update only builds the point list, unless a hero's NotifySpawnBoosters
        // built it before; spawning starts on the first Update that finds it built.
        if (boosterPoints == null)
        {
            InitBoosterPoints();
        }
        else if (!RemoteXmlConfig.EnabledBooster)
        {
            return;
        }
        else if (Time.time - lastSpawnTime > RemoteXmlConfig.BoosterSpawnTime && database != null)
        {
            Booster booster = database.GetRndBooster();        
            if (booster != null)
            {
                BoosterPointInfo bpi = GetRndBoosterPoint();
                if (bpi != null)
                {
                    CreateBooster(booster, bpi);
                }
                if (Logger != null)
                {
                    if (bpi != null)
                        Logger.Send("Booster " + booster.BoosterId + " is spawned in " + bpi.point + ", instance id = " + instanceId);
                    else
                        Logger.Send("Point not found for booster...");
                }
                // This is set even when no free point was found, so a full map waits a whole
                // BoosterSpawnTime before trying again. With 30 seconds and a try at 100, the next
                // try comes after 130.
                lastSpawnTime = Time.time;
                
            }
        }
    }

    private void CreateBooster(Booster booster, BoosterPointInfo bpi)
    {
        GameObject obj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        obj.transform.position = bpi.point;

        uLink.NetworkView listener = Listener;


        ServerBoosterBehaviour sbi = obj.AddComponent<ServerBoosterBehaviour>();

        sbi.Init(Logger, listener, instanceId, booster, this);

        bpi.boosterBehaviour = sbi;
        bpi.InstanceId = instanceId;
        bpi.booster = booster;

        // The id is stored on the point before the counter moves on, so the RPC below carries this
        // booster's id.
        instanceId++;
        SendSpawnBooster(bpi, null);
    }

    void SendSpawnBooster(BoosterPointInfo bpi, uLink.NetworkView view)
    {
        if (Listener != null)
        {
            // A null view broadcasts to all other connections; otherwise only the view's owner is
            // told.
            if (view == null)
            {
                Listener.RPC("SpawnBooster", uLink.RPCMode.Others, bpi.InstanceId, bpi.booster.BoosterId, bpi.point);
            }
            else
            {
                Listener.RPC("SpawnBooster", view.owner, bpi.InstanceId, bpi.booster.BoosterId, bpi.point);
            }
        }
        else if (Logger != null)
        {
            Logger.Send("Cannot notify clients about new booster", ErrorLevel.error);
        }
    }

    public void NotifySpawnBoosters(uLink.NetworkView view)
    {
        // Builds the list if it is still null, so the loop below always has a list to walk.
        InitBoosterPoints();
        foreach (BoosterPointInfo bpi in boosterPoints)
        {
            if (bpi.boosterBehaviour != null)
            {
                SendSpawnBooster(bpi, view);
            }
        }
    }
}
