// Stand-in for the uLink network middleware (uLink): the registry of prefabs that Network.Instantiate may create on every peer.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace uLink
{
	public static class NetworkInstantiator
	{
		private static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

		/// <summary>Registers a prefab under its name (a later prefab of the same name replaces it).</summary>
		public static void AddPrefab(GameObject prefab)
		{
			if (prefab == null)
			{
				throw new ArgumentNullException("prefab");
			}
			_prefabs[prefab.name] = prefab;
		}

		public static bool Remove(string prefabName)
		{
			return prefabName != null && _prefabs.Remove(prefabName);
		}

		public static void RemoveAll()
		{
			_prefabs.Clear();
		}

		public static bool Contains(string prefabName)
		{
			return prefabName != null && _prefabs.ContainsKey(prefabName);
		}

		public static GameObject Find(string prefabName)
		{
			GameObject prefab;
			return prefabName != null && _prefabs.TryGetValue(prefabName, out prefab) ? prefab : null;
		}
	}
}
