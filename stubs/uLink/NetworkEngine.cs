// Stand-in for the uLink network middleware (uLink): the parts of Network that work on scene objects (Instantiate, Destroy, RPC routing, state sync, messages).
using System;
using System.Collections.Generic;
using System.Reflection;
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

		/// <summary>RPC route byte for an RPC addressed to one player (the other values are RPCMode).</summary>
		private const byte RouteToPlayer = 255;

		private static readonly List<InstantiateRecord> _instantiates = new List<InstantiateRecord>();
		private static double _nextStateSend;
		private static double _nextPing;

		/// <summary>
		/// Makes a copy of a prefab that has a NetworkView, owned by this process, with a new view
		/// id and the given values as its initialData; its scripts get uLink_OnNetworkInstantiate.
		/// Every peer makes its copy from the prefab registered under the same name with
		/// NetworkInstantiator (the server relays a client's instantiation and replays it to
		/// players connecting later). Needs a running connection; null otherwise.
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
			InstantiateRecord record = new InstantiateRecord
			{
				owner = _player,
				viewID = AllocateViewID(),
				prefabName = prefab.name,
				position = position,
				rotation = rotation,
				group = group,
				initialData = data.GetDataByteArray()
			};
			if (_isServer)
			{
				_instantiates.Add(record);
			}
			GameObject go = Create(prefab, record);
			SendMessage(InstantiateMessage(record), NetworkPlayer.unassigned);
			return go;
		}

		private static GameObject Create(GameObject prefab, InstantiateRecord record)
		{
			GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab, record.position, record.rotation);
			NetworkView view = go.GetComponent<NetworkView>();
			view.SetViewID(record.viewID, record.owner);
			view.group = record.group;
			view.prefabName = record.prefabName;
			view.initialData = new BitStream(record.initialData, false);
			go.SendMessage("uLink_OnNetworkInstantiate", new NetworkMessageInfo(record.owner, view), SendMessageOptions.DontRequireReceiver);
			return go;
		}

		private static BitStream InstantiateMessage(InstantiateRecord record)
		{
			BitStream stream = new BitStream(true);
			stream.WriteByte((byte)MessageKind.Instantiate);
			stream.WriteNetworkPlayer(record.owner);
			stream.WriteNetworkViewID(record.viewID);
			stream.WriteString(record.prefabName);
			stream.WriteVector3(record.position);
			stream.WriteQuaternion(record.rotation);
			stream.WriteInt32(record.group);
			stream.WriteBitStream(new BitStream(record.initialData, false));
			return stream;
		}

		private static void ReceiveInstantiate(NetworkPlayer from, BitStream stream)
		{
			InstantiateRecord record = new InstantiateRecord
			{
				owner = stream.ReadNetworkPlayer(),
				viewID = stream.ReadNetworkViewID(),
				prefabName = stream.ReadString(),
				position = stream.ReadVector3(),
				rotation = stream.ReadQuaternion(),
				group = stream.ReadInt32(),
				initialData = stream.ReadBitStream().GetDataByteArray()
			};
			if (_isServer)
			{
				record.owner = from;
				_instantiates.Add(record);
				SendMessage(InstantiateMessage(record), from);
			}
			if (NetworkView.Find(record.viewID) != null)
			{
				return;
			}
			GameObject prefab = NetworkInstantiator.Find(record.prefabName);
			if (prefab == null)
			{
				NetworkLog.Error(NetworkLogFlags.None, "Network.Instantiate: no prefab named ", record.prefabName, " is registered with NetworkInstantiator");
				return;
			}
			Create(prefab, record);
		}

		/// <summary>Destroys an object made by Network.Instantiate, here and on the other peers.</summary>
		public static void Destroy(GameObject target)
		{
			if (target == null)
			{
				return;
			}
			NetworkView view = target.GetComponent<NetworkView>();
			if (view != null && !view.viewID.isUnassigned)
			{
				Destroy(view.viewID);
			}
			UnityEngine.Object.Destroy(target);
		}

		public static void Destroy(NetworkViewID viewID)
		{
			DestroyHere(viewID);
			SendDestroy(viewID, NetworkPlayer.unassigned);
		}

		private static void DestroyHere(NetworkViewID viewID)
		{
			_instantiates.RemoveAll(r => r.viewID == viewID);
			RemoveRPCs(viewID);
			NetworkView view = NetworkView.Find(viewID);
			if (view != null)
			{
				UnityEngine.Object.Destroy(view.gameObject);
			}
		}

		private static void SendDestroy(NetworkViewID viewID, NetworkPlayer except)
		{
			if (_status != NetworkStatus.Connected)
			{
				return;
			}
			BitStream stream = new BitStream(true);
			stream.WriteByte((byte)MessageKind.Destroy);
			stream.WriteNetworkViewID(viewID);
			SendMessage(stream, except);
		}

		/// <summary>Destroys every object whose view the player owns, here and (on the server) on the clients.</summary>
		public static void DestroyPlayerObjects(NetworkPlayer owner)
		{
			foreach (NetworkView view in NetworkView.All())
			{
				if (view != null && view.owner == owner)
				{
					NetworkViewID viewID = view.viewID;
					UnityEngine.Object.Destroy(view.gameObject);
					if (_isServer)
					{
						SendDestroy(viewID, owner);
					}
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

		/// <summary>True when a script in the scene has a one-argument method of this name.</summary>
		private static bool HasReceiver(string message)
		{
			foreach (GameObject go in GameObject.AllLive())
			{
				foreach (UnityEngine.MonoBehaviour b in go.GetComponents<UnityEngine.MonoBehaviour>())
				{
					if (b != null && Messages.Find(b.GetType(), message, 1) != null)
					{
						return true;
					}
				}
			}
			return false;
		}

		// ---- RPCs ----

		/// <summary>
		/// Sends an RPC by mode. A server runs it itself for Server and All modes and sends it to
		/// the clients for Others and All; a client runs All itself and sends every mode to the
		/// server, which runs it and relays Others and All to the other clients. Buffered modes
		/// are kept by the server for players connecting later.
		/// </summary>
		internal static void SendRPC(NetworkView view, string rpcName, RPCMode mode, object[] args)
		{
			byte[] argBytes = ArgBytes(args);
			bool toSelf = mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && _isServer);
			if (_isServer)
			{
				if (mode != RPCMode.Server)
				{
					SendMessage(RPCMessage(view.viewID, _player, (byte)mode, NetworkPlayer.unassigned, rpcName, argBytes), _player);
				}
				if (mode == RPCMode.AllBuffered || mode == RPCMode.OthersBuffered)
				{
					BufferRPC(_player, view.viewID, rpcName, argBytes);
				}
			}
			else
			{
				SendMessage(RPCMessage(view.viewID, _player, (byte)mode, NetworkPlayer.unassigned, rpcName, argBytes), _player);
			}
			if (toSelf)
			{
				RPCDispatcher.Invoke(view.gameObject, rpcName, args, new NetworkMessageInfo(_player, view));
			}
		}

		/// <summary>Sends an RPC to one player (a client's RPC to another client goes through the server).</summary>
		internal static void SendRPC(NetworkView view, string rpcName, NetworkPlayer target, object[] args)
		{
			if (target == _player)
			{
				RPCDispatcher.Invoke(view.gameObject, rpcName, args, new NetworkMessageInfo(_player, view));
				return;
			}
			BitStream message = RPCMessage(view.viewID, _player, RouteToPlayer, target, rpcName, ArgBytes(args));
			if (_isServer)
			{
				SendMessageTo(target, message);
			}
			else
			{
				SendMessageTo(NetworkPlayer.server, message);
			}
		}

		private static byte[] ArgBytes(object[] args)
		{
			BitStream stream = new BitStream(true);
			RPCArgs.Write(stream, args);
			return stream.GetDataByteArray();
		}

		private static BitStream RPCMessage(NetworkViewID viewID, NetworkPlayer sender, byte route, NetworkPlayer target, string rpcName, byte[] args)
		{
			BitStream stream = new BitStream(true);
			stream.WriteByte((byte)MessageKind.RPC);
			stream.WriteNetworkViewID(viewID);
			stream.WriteNetworkPlayer(sender);
			stream.WriteByte(route);
			stream.WriteNetworkPlayer(target);
			stream.WriteString(rpcName);
			stream.WriteBitStream(new BitStream(args, false));
			return stream;
		}

		private static void ReceiveRPC(NetworkPlayer from, BitStream stream)
		{
			NetworkViewID viewID = stream.ReadNetworkViewID();
			NetworkPlayer sender = stream.ReadNetworkPlayer();
			byte route = stream.ReadByte();
			NetworkPlayer target = stream.ReadNetworkPlayer();
			string rpcName = stream.ReadString();
			byte[] args = stream.ReadBitStream().GetDataByteArray();
			if (!_isServer)
			{
				DeliverRPC(viewID, sender, rpcName, args);
				return;
			}
			sender = from;
			if (route == RouteToPlayer)
			{
				if (target == _player)
				{
					DeliverRPC(viewID, sender, rpcName, args);
				}
				else
				{
					SendMessageTo(target, RPCMessage(viewID, sender, RouteToPlayer, target, rpcName, args));
				}
				return;
			}
			RPCMode mode = (RPCMode)route;
			if (mode != RPCMode.Server)
			{
				SendMessage(RPCMessage(viewID, sender, route, NetworkPlayer.unassigned, rpcName, args), from);
			}
			if (mode == RPCMode.AllBuffered || mode == RPCMode.OthersBuffered)
			{
				BufferRPC(sender, viewID, rpcName, args);
			}
			DeliverRPC(viewID, sender, rpcName, args);
		}

		private static void DeliverRPC(NetworkViewID viewID, NetworkPlayer sender, string rpcName, byte[] args)
		{
			NetworkView view = NetworkView.Find(viewID);
			if (view == null)
			{
				NetworkLog.Error(NetworkLogFlags.None, "RPC ", rpcName, " for ", viewID, ", which has no NetworkView here");
				return;
			}
			object[] values = RPCArgs.Read(new BitStream(args, false));
			RPCDispatcher.Invoke(view.gameObject, rpcName, values, new NetworkMessageInfo(sender, view));
		}

		// ---- messages from the other end ----

		private static void HandleMessage(MessageKind kind, NetworkPlayer from, BitStream stream)
		{
			switch (kind)
			{
				case MessageKind.RPC:
					ReceiveRPC(from, stream);
					break;
				case MessageKind.Instantiate:
					ReceiveInstantiate(from, stream);
					break;
				case MessageKind.Destroy:
					NetworkViewID viewID = stream.ReadNetworkViewID();
					DestroyHere(viewID);
					if (_isServer)
					{
						SendDestroy(viewID, from);
					}
					break;
				case MessageKind.State:
					ReceiveState(from, stream);
					break;
			}
		}

		// ---- ping ----

		/// <summary>Once a second every connection gets a Ping with this end's clock; the other end echoes it as a Pong.</summary>
		private static void SendPings()
		{
			BitStream ping = new BitStream(true);
			ping.WriteByte((byte)MessageKind.Ping);
			ping.WriteInt32((int)_clock.ElapsedMilliseconds);
			foreach (Connection c in new List<Connection>(_connections.Values))
			{
				if (c.link != null)
				{
					c.link.Send(ping);
				}
			}
		}

		/// <summary>Answers a Ping; a Pong's round trip in milliseconds goes into the connection's running average ping.</summary>
		private static void OnPingMessage(Link link, MessageKind kind, BitStream stream)
		{
			int stamp = stream.ReadInt32();
			if (kind == MessageKind.Ping)
			{
				BitStream pong = new BitStream(true);
				pong.WriteByte((byte)MessageKind.Pong);
				pong.WriteInt32(stamp);
				link.Send(pong);
				return;
			}
			Connection c = _isServer ? link.tag as Connection : GetConnection(NetworkPlayer.server);
			if (c != null)
			{
				int rtt = (int)_clock.ElapsedMilliseconds - stamp;
				c.statistics.averagePing = c.statistics.averagePing == 0 ? rtt : (c.statistics.averagePing * 3 + rtt) / 4;
			}
		}

		// ---- state synchronization ----

		/// <summary>
		/// Run every frame: answers approvals decided since, and sendRate times a second writes
		/// the state of every view owned here that has an observed component and synchronization
		/// on (uLink_OnSerializeNetworkView with a writing stream) and sends it.
		/// </summary>
		internal static void SynchronizeStates()
		{
			if (_isServer && _pending.Count > 0)
			{
				CheckApprovals();
			}
			if (_status == NetworkStatus.Connected && time >= _nextPing)
			{
				_nextPing = time + 1.0;
				SendPings();
			}
			if (_status != NetworkStatus.Connected || time < _nextStateSend)
			{
				return;
			}
			_nextStateSend = time + 1.0 / Math.Max(1f, sendRate);
			foreach (NetworkView view in NetworkView.All())
			{
				if (view == null || !view.isMine || view.stateSynchronization == NetworkStateSynchronization.Off
					|| view.observed == null || !view.isActiveAndEnabled || view.viewID.isUnassigned)
				{
					continue;
				}
				BitStream state = new BitStream(true);
				if (!Serialize(view, state, new NetworkMessageInfo(_player, view)) || state.bytesWritten == 0)
				{
					continue;
				}
				BitStream message = new BitStream(true);
				message.WriteByte((byte)MessageKind.State);
				message.WriteNetworkViewID(view.viewID);
				message.WriteNetworkPlayer(_player);
				message.WriteBitStream(state);
				SendMessage(message, _player);
			}
		}

		private static void ReceiveState(NetworkPlayer from, BitStream stream)
		{
			NetworkViewID viewID = stream.ReadNetworkViewID();
			NetworkPlayer sender = stream.ReadNetworkPlayer();
			BitStream state = stream.ReadBitStream();
			if (_isServer)
			{
				sender = from;
				BitStream relay = new BitStream(true);
				relay.WriteByte((byte)MessageKind.State);
				relay.WriteNetworkViewID(viewID);
				relay.WriteNetworkPlayer(sender);
				relay.WriteBitStream(state);
				SendMessage(relay, from);
			}
			NetworkView view = NetworkView.Find(viewID);
			if (view != null && view.observed != null)
			{
				Serialize(view, state, new NetworkMessageInfo(sender, view));
			}
		}

		/// <summary>Calls uLink_OnSerializeNetworkView(stream, info) on the view's observed component.</summary>
		private static bool Serialize(NetworkView view, BitStream stream, NetworkMessageInfo info)
		{
			MethodInfo method = Messages.Find(view.observed.GetType(), "uLink_OnSerializeNetworkView", 2);
			if (method == null)
			{
				return false;
			}
			try
			{
				method.Invoke(view.observed, new object[] { stream, info });
			}
			catch (TargetInvocationException ex)
			{
				NetworkLog.Error(NetworkLogFlags.None, "uLink_OnSerializeNetworkView of ", view.observed.GetType().Name, " failed: ", ex.InnerException);
				return false;
			}
			return true;
		}
	}
}
