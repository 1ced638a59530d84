// Stand-in for the uLink network middleware (uLink): the peer-to-peer layer (NetworkP2P, uLinkNetworkP2P, uLinkP2PConnector).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace uLink
{
	/// <summary>
	/// A P2P endpoint. On Start it binds its listen port on loopback and sends
	/// uLink_OnPeerInitialized to its object. RPCs go to connected peers, found by name among
	/// the [RPC] methods of this object's components on the receiving side; no peer connects
	/// until the message transport exists, so the peer list stays empty.
	/// </summary>
	public class NetworkP2P : UnityEngine.MonoBehaviour
	{
		public string peerType = string.Empty;
		public string peerName = string.Empty;
		public string comment = string.Empty;
		public string incomingPassword = string.Empty;
		public int listenPort;
		public int maxConnections;
		public RPCReceiver rpcReceiver = RPCReceiver.ThisGameObject;

		private readonly List<NetworkPeer> _peers = new List<NetworkPeer>();
		private TcpListener _listener;

		public bool isListening
		{
			get { return _listener != null; }
		}

		public NetworkPeer[] connections
		{
			get { return _peers.ToArray(); }
		}

		protected virtual void Start()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, listenPort);
			try
			{
				listener.Start();
			}
			catch (SocketException ex)
			{
				NetworkLog.Error(NetworkLogFlags.None, "NetworkP2P could not listen on port ", listenPort, ": ", ex.Message);
				return;
			}
			_listener = listener;
			listenPort = ((IPEndPoint)listener.LocalEndpoint).Port;
			gameObject.SendMessage("uLink_OnPeerInitialized", SendMessageOptions.DontRequireReceiver);
		}

		protected virtual void OnDestroy()
		{
			if (_listener != null)
			{
				_listener.Stop();
				_listener = null;
			}
			_peers.Clear();
		}

		public void RPC(string rpcName, NetworkPeer target, params object[] args)
		{
			if (target.isUnassigned || !_peers.Contains(target))
			{
				return;
			}
			SendToPeer(target, rpcName, args);
		}

		/// <summary>PeerMode.Chain: to every connected peer.</summary>
		public void RPC(string rpcName, PeerMode mode, params object[] args)
		{
			foreach (NetworkPeer peer in _peers.ToArray())
			{
				SendToPeer(peer, rpcName, args);
			}
		}

		private void SendToPeer(NetworkPeer peer, string rpcName, object[] args)
		{
			BitStream stream = new BitStream(true);
			stream.WriteString(rpcName);
			foreach (object arg in args ?? new object[0])
			{
				stream.WriteObject(arg == null ? typeof(object) : arg.GetType(), arg);
			}
			Network.SendToPeer(peer, stream.GetDataByteArray());
		}

		/// <summary>Delivers an RPC that arrived from a peer to this object's components.</summary>
		internal void Receive(NetworkPeer sender, string rpcName, object[] args)
		{
			if (rpcReceiver == RPCReceiver.Off)
			{
				return;
			}
			RPCDispatcher.Invoke(gameObject, rpcName, args, new NetworkP2PMessageInfo(sender, this));
		}
	}

	public class uLinkNetworkP2P : NetworkP2P
	{
	}

	/// <summary>
	/// Keeps a P2P link to the peer at host:port, trying again every <see cref="interval"/>
	/// seconds. Settings only until the message transport exists.
	/// </summary>
	public class uLinkP2PConnector : UnityEngine.MonoBehaviour
	{
		public string host = string.Empty;
		public int port;
		public string incomingPassword = string.Empty;
		public float interval = 5f;
		public float connectingTimeout = 5f;
	}

	public class NetworkP2PMessageInfo
	{
		public readonly NetworkPeer sender;
		public readonly NetworkP2P networkP2P;
		public readonly ulong timestampInMillis;

		public NetworkP2PMessageInfo(NetworkPeer sender, NetworkP2P networkP2P)
		{
			this.sender = sender;
			this.networkP2P = networkP2P;
			timestampInMillis = Network.timeInMillis;
		}
	}
}
