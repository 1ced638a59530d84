/*
 * Keeps per-team respawn points plus the data used for boosters, and picks random entries from
 * them. Respawn selection first avoids the point used last time. If a living person stands near
 * that pick, it walks the team's points from a random start for a clear one, falling back to the
 * first pick. Booster types come from the assigned ServerDataCollections, and booster positions
 * come from a public list that ServerBoosterManager reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using UnityEngine;

using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;

class ServerDatabaseManager
{
    ILogger logger;

	Dictionary<int, List<RespawnInfo>> respawnPoints = new Dictionary<int, List<RespawnInfo>>();
	
    public struct RespawnInfo
	{
		public Vector3 pos;
		public float angle;
		public int pointId;
	}

    /// <summary>
    /// The static counter starts at 1, so ids are unique across teams, and the zero id of a default
    /// RespawnInfo never matches a real point.
    /// </summary>
    static int MaxRespawnPointId = 1;
	
	public void AddRespawnPoint(Vector3 point, float angle, int teamId)
	{
		if (!respawnPoints.ContainsKey(teamId))
		{
			respawnPoints[teamId] = new List<RespawnInfo>();
		}
		
		respawnPoints[teamId].Add(new RespawnInfo()
		{
			pos = point,
			angle = angle,
			pointId = MaxRespawnPointId++
		});
	}
	
	public RespawnInfo GetRndRespawnPoint(int teamId, int prevPointId, InstanceGameManager instanceGameManager)
	{
		// The indexer throws KeyNotFoundException for a team that never had a point added.
		List<RespawnInfo> lst = respawnPoints[teamId];
		
		if (lst.Count == 0)
		{
            // this should't happen...
			return new RespawnInfo();
		}
		
		RespawnInfo ri = getRandomPointFromList(lst, prevPointId);
      
        // some hack to fix server crash:
        // check if any person is standing near the respawn position.. if so, choose new position
        if (HavePersonNear(ri, 5, instanceGameManager))
        {
            ri = GetRandomPoint(lst, 5, ri, instanceGameManager);
        }

		return ri;
	}

    RespawnInfo GetRandomPoint(List<RespawnInfo> lst, float minDist, RespawnInfo defaultPoint, InstanceGameManager instanceGameManager)
    {
        int count = lst.Count;
        int rnd = UnityEngine.Random.Range(0, count);
        for (int i = 0; i < count; i++)
        {
            // Walks the list in a circle from a random start, skipping the point already rejected:
            // with count 4 and rnd 2 it visits 2, 3, 0, 1.
            int idx = (rnd + i) % count;
            RespawnInfo ri = lst[idx];
            if (ri.pointId == defaultPoint.pointId)
            {
                continue;
            }
            if (!HavePersonNear(ri, minDist, instanceGameManager))
            {
                return ri;
            }
        }
        return defaultPoint;
    }

    bool HavePersonNear(RespawnInfo ri, float minDist, InstanceGameManager instanceGameManager)
    {
        List<ServerPersonBehaviour> persons = instanceGameManager.GetAllPersons();
        for (int i = 0; i < persons.Count; i++)
        {
            if (persons[i].bDead) continue;
            // The squared distance is compared with minDist itself, so with minDist 5 a living
            // person within about 2.24 units counts as near.
            if (Vector3.SqrMagnitude(persons[i].transform.position - ri.pos) < minDist)
                return true;
        }

        return false;
    }
	
	RespawnInfo getRandomPointFromList(List<RespawnInfo> lst, int prevPointId)
	{
		int idx = UnityEngine.Random.Range(0, lst.Count);
		RespawnInfo ri = lst[idx];
		if (ri.pointId == prevPointId)
		{
			// When the pick equals the previous point, it steps forward once: with 3 points and
			// idx 2 matching, idx becomes 0. With a single point, the same point comes back.
			idx = (idx + 1)%lst.Count;
			ri = lst [idx];
		}
		return ri;
	}

    public int BasePlayerHealth
	{
		get
		{
			return 10000;
		}
	}

    public ServerDatabaseManager(ILogger logger)
    {
        this.logger = logger;
    }

    internal void SetDataCollection(ServerDataCollections serverDataCollection)
    {
        dataCollections = serverDataCollection;
    }

    public ServerDataCollections dataCollections;

    /// <summary>
    /// Returns a uniformly random entry, or null with a logged error when the collection or its
    /// booster list is missing or empty.
    /// </summary>
    public Booster GetRndBooster()
    {
        if (dataCollections == null)
        {
            if (logger != null) logger.Send("Try to get booster but dataCollections is null... Epic fail", ErrorLevel.error);
            return null;
        }
        List<Booster> boosters = dataCollections.Boosters;
        if (boosters == null || boosters.Count == 0)
        {
            if (logger != null) logger.Send("No boosters were found... Try to fill collection", ErrorLevel.error);
            return null;
        }
        int rnd = UnityEngine.Random.Range(0, boosters.Count);
        return boosters[rnd];
    }

    public List<Vector3> boosterPoints = new List<Vector3>();

    public Vector3 GetRndBoosterPoint()
    {
        if (boosterPoints.Count == 0)
        {
            if (logger != null) logger.Send("Cannot find place where booster must be spawned", ErrorLevel.error);
            // With no points, an error is logged and the world origin is returned.
            return Vector3.zero;
        }
        int rnd = UnityEngine.Random.Range(0, boosterPoints.Count);
        return boosterPoints[rnd];
    }
}
