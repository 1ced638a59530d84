// Stand-in for the uLink network middleware (uLink): the peer-to-peer layer (NetworkP2P, uLinkNetworkP2P, uLinkP2PConnector) over loopback TCP.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace uLink
{
	/// <summary>
	/// A P2P endpoint. On Start it listens on its port on loopback and sends
	/// uLink_OnPeerInitialized to its object. A peer that connects says hello with the password
	/// and its own listen port; with the right password (or none asked) both ends send
	/// uLink_OnPeerConnected(peer) to their objects, a peer being named by its address and listen
	/// port. RPCs go to connected peers and are dispatched there by name to the [RPC] methods
	/// of this object's components, with a trailing NetworkP2PMessageInfo when taken.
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

		private readonly Dictionary<NetworkPeer, Link> _peers = new Dictionary<NetworkPeer, Link>();
		private TcpListener _listener;

		public bool isListening
		{
			get { return _listener != null; }
		}

		public NetworkPeer[] connections
		{
			get { return new List<NetworkPeer>(_peers.Keys).ToArray(); }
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
			NetworkPump.Hook();
			_listener = listener;
			listenPort = ((IPEndPoint)listener.LocalEndpoint).Port;
			Link.AcceptLoop(listener, OnAccepted);
			gameObject.SendMessage("uLink_OnPeerInitialized", SendMessageOptions.DontRequireReceiver);
		}

		protected virtual void OnDestroy()
		{
			if (_listener != null)
			{
				_listener.Stop();
				_listener = null;
			}
			foreach (Link link in _peers.Values)
			{
				link.Close();
			}
			_peers.Clear();
		}

		public void RPC(string rpcName, NetworkPeer target, params object[] args)
		{
			Link link;
			if (target.isUnassigned || !_peers.TryGetValue(target, out link))
			{
				NetworkLog.Warning(NetworkLogFlags.None, "P2P RPC ", rpcName, " to ", target, ", which is not connected");
				return;
			}
			link.Send(RPCMessage(rpcName, args));
		}

		/// <summary>PeerMode.Chain: to every connected peer.</summary>
		public void RPC(string rpcName, PeerMode mode, params object[] args)
		{
			BitStream message = RPCMessage(rpcName, args);
			foreach (Link link in new List<Link>(_peers.Values))
			{
				link.Send(message);
			}
		}

		private static BitStream RPCMessage(string rpcName, object[] args)
		{
			BitStream stream = new BitStream(true);
			stream.WriteByte((byte)MessageKind.PeerRPC);
			stream.WriteString(rpcName);
			RPCArgs.Write(stream, args);
			return stream;
		}

		/// <summary>Connects to the peer listening at host:port (used by uLinkP2PConnector); the link, or null, is passed to <paramref name="done"/>.</summary>
		internal void ConnectTo(string host, int port, string password, float timeout, Action<Link> done)
		{
			NetworkPump.Hook();
			Link.ConnectAsync(host, port, timeout, link =>
			{
				if (link == null || this == null || _listener == null)
				{
					if (link != null)
					{
						link.Close();
					}
					done(null);
					return;
				}
				link.onMessage = OnMessage;
				link.onClosed = OnClosed;
				link.Start();
				BitStream hello = new BitStream(true);
				hello.WriteByte((byte)MessageKind.PeerHello);
				hello.WriteString(password ?? string.Empty);
				hello.WriteInt32(listenPort);
				link.Send(hello);
				done(link);
			});
		}

		private void OnAccepted(Link link)
		{
			if (this == null || _listener == null)
			{
				link.Close();
				return;
			}
			link.onMessage = OnMessage;
			link.onClosed = OnClosed;
			link.Start();
		}

		private void OnMessage(Link link, BitStream stream)
		{
			MessageKind kind = (MessageKind)stream.ReadByte();
			switch (kind)
			{
				case MessageKind.PeerHello:
					string password = stream.ReadString();
					int helloPort = stream.ReadInt32();
					if ((!string.IsNullOrEmpty(incomingPassword) && password != incomingPassword)
						|| (maxConnections > 0 && _peers.Count >= maxConnections))
					{
						NetworkLog.Warning(NetworkLogFlags.None, "P2P connection from ", link.remote, " refused");
						link.Send(new byte[] { (byte)MessageKind.PeerDenied });
						link.Close();
						return;
					}
					BitStream welcome = new BitStream(true);
					welcome.WriteByte((byte)MessageKind.PeerWelcome);
					welcome.WriteInt32(listenPort);
					link.Send(welcome);
					AddPeer(link, new NetworkPeer(link.remote.Address.ToString(), helloPort > 0 ? helloPort : link.remote.Port));
					break;
				case MessageKind.PeerWelcome:
					AddPeer(link, new NetworkPeer(link.remote.Address.ToString(), stream.ReadInt32()));
					break;
				case MessageKind.PeerDenied:
					NetworkLog.Warning(NetworkLogFlags.None, "P2P connection to ", link.remote, " refused by the peer");
					link.Close();
					break;
				case MessageKind.PeerRPC:
					NetworkPeer sender = link.tag is NetworkPeer ? (NetworkPeer)link.tag : NetworkPeer.unassigned;
					if (sender.isUnassigned)
					{
						return;
					}
					string rpcName = stream.ReadString();
					object[] args = RPCArgs.Read(stream);
					Receive(sender, rpcName, args);
					break;
			}
		}

		private void AddPeer(Link link, NetworkPeer peer)
		{
			Link old;
			if (_peers.TryGetValue(peer, out old) && old != link)
			{
				old.Close();
			}
			link.tag = peer;
			_peers[peer] = link;
			gameObject.SendMessage("uLink_OnPeerConnected", peer, SendMessageOptions.DontRequireReceiver);
		}

		private void OnClosed(Link link)
		{
			if (!(link.tag is NetworkPeer))
			{
				return;
			}
			NetworkPeer peer = (NetworkPeer)link.tag;
			Link current;
			if (_peers.TryGetValue(peer, out current) && current == link)
			{
				_peers.Remove(peer);
				if (this != null)
				{
					gameObject.SendMessage("uLink_OnPeerDisconnected", peer, SendMessageOptions.DontRequireReceiver);
				}
			}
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
	/// Keeps a P2P link from this object's NetworkP2P to the peer at host:port: while not
	/// connected it tries again every <see cref="interval"/> seconds, each try giving up after
	/// <see cref="connectingTimeout"/> seconds.
	/// </summary>
	public class uLinkP2PConnector : UnityEngine.MonoBehaviour
	{
		public string host = string.Empty;
		public int port;
		public string incomingPassword = string.Empty;
		public float interval = 5f;
		public float connectingTimeout = 5f;

		private Link _link;
		private bool _connecting;
		private float _nextTry;

		private void Update()
		{
			if (_connecting || (_link != null && !_link.isClosed) || Time.time < _nextTry)
			{
				return;
			}
			NetworkP2P p2p = GetComponent<NetworkP2P>();
			if (p2p == null || !p2p.isListening || string.IsNullOrEmpty(host) || port <= 0)
			{
				return;
			}
			_connecting = true;
			_nextTry = Time.time + Mathf.Max(0.1f, interval);
			p2p.ConnectTo(host, port, incomingPassword, connectingTimeout, link =>
			{
				_connecting = false;
				_link = link;
			});
		}

		private void OnDestroy()
		{
			if (_link != null)
			{
				_link.Close();
				_link = null;
			}
		}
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
