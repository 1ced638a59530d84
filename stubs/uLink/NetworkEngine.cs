// Stand-in for the uLink network middleware (uLink): the parts of Network that work on scene objects (Instantiate, Destroy, messages, RPC sending).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace uLink
{
	public static partial class Network
	{
		/// <summary>An object made by Network.Instantiate, kept so that peers connecting later can make it too.</summary>
		internal sealed class InstantiateRecord
		{
			public NetworkPlayer owner;
			public NetworkViewID viewID;
			public string prefabName;
			public Vector3 position;
			public Quaternion rotation;
			public int group;
			public byte[] initialData;
		}

		private static readonly List<InstantiateRecord> _instantiates = new List<InstantiateRecord>();
		private static readonly Dictionary<NetworkPeer, Action<byte[]>> _peerSenders = new Dictionary<NetworkPeer, Action<byte[]>>();

		/// <summary>
		/// Makes a copy of a prefab that has a NetworkView, owned by this process, with a new view
		/// id and the given values as its initialData; its scripts get uLink_OnNetworkInstantiate.
		/// Needs a running connection; null otherwise.
		/// </summary>
		public static GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation, int group, params object[] initialData)
		{
			if (prefab == null)
			{
				throw new ArgumentNullException("prefab");
			}
			if (_status != NetworkStatus.Connected)
			{
				NetworkLog.Error(NetworkLogFlags.None, "Network.Instantiate of ", prefab.name, " without a connection");
				return null;
			}
			if (prefab.GetComponent<NetworkView>() == null)
			{
				throw new ArgumentException("Network.Instantiate: prefab " + prefab.name + " has no NetworkView");
			}
			BitStream data = new BitStream(true);
			foreach (object value in initialData ?? new object[0])
			{
				data.WriteObject(value == null ? typeof(object) : value.GetType(), value);
			}
			NetworkViewID viewID = AllocateViewID();
			InstantiateRecord record = new InstantiateRecord
			{
				owner = _player,
				viewID = viewID,
				prefabName = prefab.name,
				position = position,
				rotation = rotation,
				group = group,
				initialData = data.GetDataByteArray()
			};
			_instantiates.Add(record);
			return Create(prefab, record);
		}

		private static GameObject Create(GameObject prefab, InstantiateRecord record)
		{
			GameObject go = UnityEngine.Object.Instantiate(prefab, record.position, record.rotation);
			NetworkView view = go.GetComponent<NetworkView>();
			view.SetViewID(record.viewID, record.owner);
			view.group = record.group;
			view.prefabName = record.prefabName;
			view.initialData = new BitStream(record.initialData, false);
			go.SendMessage("uLink_OnNetworkInstantiate", new NetworkMessageInfo(record.owner, view), SendMessageOptions.DontRequireReceiver);
			return go;
		}

		/// <summary>Destroys an object made by Network.Instantiate and forgets its instantiation.</summary>
		public static void Destroy(GameObject target)
		{
			if (target == null)
			{
				return;
			}
			NetworkView view = target.GetComponent<NetworkView>();
			if (view != null)
			{
				Destroy(view.viewID);
			}
			UnityEngine.Object.Destroy(target);
		}

		public static void Destroy(NetworkViewID viewID)
		{
			_instantiates.RemoveAll(r => r.viewID == viewID);
			RemoveRPCs(viewID);
			NetworkView view = NetworkView.Find(viewID);
			if (view != null)
			{
				UnityEngine.Object.Destroy(view.gameObject);
			}
		}

		/// <summary>Destroys here every object whose view the player owns.</summary>
		public static void DestroyPlayerObjects(NetworkPlayer owner)
		{
			foreach (NetworkView view in NetworkView.All())
			{
				if (view != null && view.owner == owner)
				{
					UnityEngine.Object.Destroy(view.gameObject);
				}
			}
		}

		/// <summary>Forgets the player's instantiations, so peers connecting later won't make them.</summary>
		public static void RemoveInstantiates(NetworkPlayer owner)
		{
			_instantiates.RemoveAll(r => r.owner == owner);
		}

		static partial void SendToAllImpl(string message, object argument)
		{
			foreach (GameObject go in GameObject.AllLive())
			{
				if (go == null)
				{
					continue;
				}
				if (argument == null)
				{
					go.SendMessage(message, SendMessageOptions.DontRequireReceiver);
				}
				else
				{
					go.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		/// <summary>Serializes an RPC for each remote target that has a live connection and hands it to that connection's sender.</summary>
		internal static void SendRPC(IEnumerable<NetworkPlayer> targets, NetworkView view, string rpcName, object[] args)
		{
			byte[] message = null;
			foreach (NetworkPlayer target in targets)
			{
				Connection c = GetConnection(target);
				if (c == null || target == _player || c.send == null)
				{
					continue;
				}
				if (message == null)
				{
					BitStream stream = new BitStream(true);
					stream.WriteNetworkViewID(view.viewID);
					stream.WriteString(rpcName);
					foreach (object arg in args ?? new object[0])
					{
						stream.WriteObject(arg == null ? typeof(object) : arg.GetType(), arg);
					}
					message = stream.GetDataByteArray();
				}
				c.send(message);
				c.statistics.messagesSent++;
				c.statistics.bytesSent += message.Length;
			}
		}

		internal static void SendToPeer(NetworkPeer peer, byte[] message)
		{
			Action<byte[]> send;
			if (_peerSenders.TryGetValue(peer, out send))
			{
				send(message);
			}
		}
	}
}
