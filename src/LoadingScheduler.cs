/*
 * Spreads resource downloads across the GraphServers listed in AppConfig, reading that list on the
 * first CreateSlot. Each path under /StreamingAssets/ is pinned in PlayerPrefs to a server id, so
 * the same asset goes to the same server across sessions. New paths go to the server with the
 * fewest active loads. CreateSlot increments a server's load count and DestroySlot decrements it,
 * so calls must be paired. CanLoad checks the total against three per server, and callers park the
 * excess in the wait queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Used to distribute loading over available GraphServers
// Writes in a log a total request made to GraphServers
internal class LoadingScheduler {
	
	private const int MAX_DOWNLOADS_PER_SERVER = 3;
	private AppConfig cfg;
	private ILogger logger;

	// services request asset from
	private List<SlotDesc> slots = new List<SlotDesc>();

	// Stores request that can't be proceed
	// because exceeed limit of simultaineus loading
	private Queue<IBaseResource> waitQueue = new Queue<IBaseResource>();

	// Stores info per GraphServer
	private class SlotDesc {
		// Name of GraphServer
		public string graphServer;
		// Load counter (for this GraphServer)
		public int loadCount;
		// id
		public int slotId;
	}

	public LoadingScheduler (AppConfig cfg, ILogger logger)
	{
		this.cfg = cfg;
		this.logger = logger;
	}
	
	private void ReadGraphServers ()
	{
		if (cfg == null)
			return;
		for (int i = 0; i < cfg.GraphServers.Count; i++) {
			slots.Add (new SlotDesc () {graphServer = cfg.GraphServers [i], slotId = i});
		}
	}
	// Serevice
	// Creates a loading slot based on 
	//  1) how much loading is currently active and
	//  2) which slot was used last time for given url (stored in PlayerPrefs)
	public LoadingSlot CreateSlot (string url)
	{
		if (slots.Count == 0) {
			ReadGraphServers ();
		}
		if (slots.Count == 0) {
			// With no servers configured, the URL is returned unchanged and CanLoad always allows
			// loading.
			return new LoadingSlot (){url = url };
		}
		var result = new LoadingSlot ();
		// The URL must contain /StreamingAssets/. Everything from that segment on, including any
		// query, is kept and later appended to the server name.
		string streamingPath = url.Substring (url.IndexOf ("/StreamingAssets/"));
		SlotDesc slotDesc = null;
		int index = streamingPath.IndexOf ("?");
		int pos = "/StreamingAssets/".Length;
		// The key is the path between /StreamingAssets/ and the query. For example,
		// ".../StreamingAssets/a/b.unity3d?v=2" gives "a/b.unity3d".
		string keyPath = streamingPath.Substring (pos, index > 0 ? index - pos : streamingPath.Length - pos);
		if (PlayerPrefs.HasKey (keyPath)) {
			int slotIndx = PlayerPrefs.GetInt (keyPath);
			slotDesc = FindSlot (slotIndx);

			// in this case we can't find slot with necessary Id. Create new one
			if (slotDesc == null) {
				if (logger != null)
					logger.Send ("Slot not found. Key path " + keyPath + ", Pref Index = " + slotIndx);
				// A stored id that matches no slot falls back to the least-loaded server; the
				// stored preference is not rewritten.
				slotDesc = GetFreeServer ();
			}
			
			result.slotId = slotDesc.slotId;
			if (logger != null)
				logger.Send ("Get graph server " + slotDesc.graphServer + " for " + keyPath, ErrorLevel.trace);
			
		} else {
			slotDesc = GetFreeServer ();
			result.slotId = slotDesc.slotId;
			PlayerPrefs.SetInt (keyPath, result.slotId);
			if (logger != null)
				logger.Send ("Save graph server " + slotDesc.graphServer + " for " + keyPath, ErrorLevel.trace);
		}

		result.url = slotDesc.graphServer + streamingPath;

		slotDesc.loadCount++;
		if (logger != null)
			logger.Send ("Create loading slot: " +
				"slotId = " + slotDesc.slotId +
				", graph server = " + slotDesc.graphServer +
				", load count = " + slotDesc.loadCount, ErrorLevel.trace);
		return result;
	}
	
	// Service
	// Destroys loading slot was created by CreateSlot method
	public void DestroySlot (LoadingSlot? slot)
	{
		if (slot.HasValue) {
			var slotDesc = FindSlot (slot.Value.slotId);
			// Actualy this can't be null :) 
			// It has been created in CreateSlot method
			if (slotDesc != null) {
				// decrement load count
				slotDesc.loadCount = Math.Max (0, slotDesc.loadCount - 1);
				if (logger != null)
					logger.Send ("Destroy slot: " +
						"slotId = " + slotDesc.slotId +
						", load count = " + slotDesc.loadCount, ErrorLevel.trace);
			}
		}
	}

	// return SlotDesc that has lowest number of references
	// (was used the least)
	private SlotDesc GetFreeServer ()
	{
		int slotNum = 0;
		// Only a strictly smaller count replaces the current choice, so ties keep the lowest
		// index.
		int minLoadCount = Int32.MaxValue;

		for (int i = 0; i < slots.Count; i++) {
			if (slots [i].loadCount < minLoadCount) {
				minLoadCount = slots [i].loadCount;
				slotNum = i;
			}
		}
		return slots [slotNum];
	}

	// find SlotDesc by slot id
	private SlotDesc FindSlot (int id)
	{
		for (int i = 0; i < slots.Count; i++) {
			var slot = slots [i];
			if (slot.slotId == id)
				return slot;
		}
		return null;
	}

	public bool CanLoad {
		get {
			if (slots.Count == 0)
				return true;
			
			int total = 0;
			// For example, two servers give a limit of 6: loading is allowed while the active
			// total is 5 or less.
			int max = slots.Count * MAX_DOWNLOADS_PER_SERVER;

			for (int i = 0; i < slots.Count; i++) {
				total += slots [i].loadCount;
			}
			return total < max;
		}
	}

	// Adds a loading request to wait queue
	public void Enqueue (IBaseResource r)
	{
		waitQueue.Enqueue (r);
	}

	// Returns a request from wait queue
	public IBaseResource Dequeue ()
	{
		if (waitQueue.Count > 0) {
			return waitQueue.Dequeue ();
		} 
		return null;		
	}
}
