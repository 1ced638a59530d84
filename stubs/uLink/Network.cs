// Stand-in for the uLink network middleware (uLink): Network, the state of this process's client/server connection over loopback TCP.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace uLink
{
	/// <summary>
	/// Keeps the connection state: status, role, own player id, the table of connected players
	/// (with their localData, address, statistics and link), buffered RPCs and view ids. A server
	/// accepts TCP connections on its port; a connecting client sends its loginData, the server
	/// asks uLink_OnPlayerApproval and answers Approved (with the player id, the objects made by
	/// Network.Instantiate and the buffered RPCs) or Denied (with the reason).
	/// </summary>
	public static partial class Network
	{
		internal sealed class Connection
		{
			public NetworkPlayer player;
			public IPEndPoint endpoint;
			public object localData;
			public NetworkStatistics statistics = new NetworkStatistics();
			public Link link;
		}

		internal sealed class BufferedRPC
		{
			public NetworkPlayer sender;
			public NetworkViewID viewID;
			public string rpcName;
			public byte[] args;
		}

		private sealed class PendingApproval
		{
			public NetworkPlayerApproval approval;
			public Link link;
		}

		/// <summary>Views that send state, times per second.</summary>
		internal static float sendRate = 15f;

		private static readonly Dictionary<int, Connection> _connections = new Dictionary<int, Connection>();
		private static readonly List<BufferedRPC> _bufferedRPCs = new List<BufferedRPC>();
		private static readonly List<PendingApproval> _pending = new List<PendingApproval>();
		private static readonly Stopwatch _clock = Stopwatch.StartNew();
		private static TcpListener _listener;
		private static Link _serverLink;
		private static IPEndPoint _serverEndpoint;
		private static int _connectAttempt;
		private static NetworkStatus _status = NetworkStatus.Disconnected;
		private static bool _isServer;
		private static NetworkPlayer _player = NetworkPlayer.unassigned;
		private static NetworkConnectionError _lastError = NetworkConnectionError.NoError;
		private static int _maxConnections;
		private static int _listenPort;
		private static int _nextPlayerID = 2;
		private static int _nextViewID = 1;

		public static NetworkStatus status
		{
			get { return _status; }
		}

		public static bool isServer
		{
			get { return _isServer && _status == NetworkStatus.Connected; }
		}

		public static bool isClient
		{
			get { return !_isServer && _status == NetworkStatus.Connected; }
		}

		public static NetworkPlayer player
		{
			get { return _player; }
		}

		public static NetworkConnectionError lastError
		{
			get { return _lastError; }
		}

		public static int maxConnections
		{
			get { return _maxConnections; }
		}

		public static int listenPort
		{
			get { return _listenPort; }
		}

		/// <summary>Milliseconds since this process started its network clock.</summary>
		public static ulong timeInMillis
		{
			get { return (ulong)_clock.ElapsedMilliseconds; }
		}

		public static double time
		{
			get { return _clock.Elapsed.TotalSeconds; }
		}

		/// <summary>The other ends this process is connected to (clients on a server, the server on a client).</summary>
		public static NetworkPlayer[] connections
		{
			get
			{
				List<NetworkPlayer> list = new List<NetworkPlayer>();
				foreach (Connection c in _connections.Values)
				{
					if (c.player != _player)
					{
						list.Add(c.player);
					}
				}
				return list.ToArray();
			}
		}

		internal static Connection GetConnection(NetworkPlayer target)
		{
			if (target.isUnassigned)
			{
				return null;
			}
			Connection c;
			return _connections.TryGetValue(target.id, out c) ? c : null;
		}

		/// <summary>
		/// Starts a server on the loopback port: the port is bound (a port in use gives
		/// ConnectionFailed), the status becomes Connected and uLink_OnServerInitialized is sent.
		/// </summary>
		public static NetworkConnectionError InitializeServer(int maxConnections, int listenPort, bool useNat)
		{
			if (_status != NetworkStatus.Disconnected || maxConnections < 0 || listenPort < 0 || listenPort > 65535)
			{
				return Fail(NetworkConnectionError.IncorrectParameters);
			}
			// This stub serves over TCP on the loopback address only and ignores useNat, unlike
			// uLink, which runs over UDP and can use NAT punchthrough when useNat is true.
			TcpListener listener = new TcpListener(IPAddress.Loopback, listenPort);
			try
			{
				listener.Start();
			}
			catch (SocketException)
			{
				return Fail(NetworkConnectionError.ConnectionFailed);
			}
			NetworkPump.Hook();
			_listener = listener;
			_listenPort = ((IPEndPoint)listener.LocalEndpoint).Port;
			_maxConnections = maxConnections;
			_isServer = true;
			_player = NetworkPlayer.server;
			_nextPlayerID = 2;
			_connections.Clear();
			_connections[_player.id] = new Connection { player = _player, endpoint = (IPEndPoint)listener.LocalEndpoint };
			_status = NetworkStatus.Connected;
			_lastError = NetworkConnectionError.NoError;
			Link.AcceptLoop(listener, OnAccepted);
			UnityEngine.Debug.Log("uLink: server listening on 127.0.0.1:" + _listenPort);
			SendToAll("uLink_OnServerInitialized", null);
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect(IPEndPoint server, string password, params object[] loginData)
		{
			if (server == null)
			{
				return Fail(NetworkConnectionError.IncorrectParameters);
			}
			return Connect(server.Address.ToString(), server.Port, password, loginData);
		}

		/// <summary>
		/// Starts connecting (status Connecting); the answer comes in a later frame as
		/// uLink_OnConnectedToServer or uLink_OnFailedToConnect. The loginData values are written
		/// to a BitStream in order, each as its own type.
		/// </summary>
		public static NetworkConnectionError Connect(string host, int remotePort, string password, params object[] loginData)
		{
			if (_status != NetworkStatus.Disconnected || string.IsNullOrEmpty(host) || remotePort <= 0 || remotePort > 65535)
			{
				return Fail(NetworkConnectionError.IncorrectParameters);
			}
			BitStream login = new BitStream(true);
			foreach (object value in loginData ?? new object[0])
			{
				login.WriteObject(value == null ? typeof(object) : value.GetType(), value);
			}
			NetworkPump.Hook();
			_status = NetworkStatus.Connecting;
			_isServer = false;
			_lastError = NetworkConnectionError.NoError;
			int attempt = ++_connectAttempt;
			Link.ConnectAsync(host, remotePort, 3f, link =>
			{
				if (attempt != _connectAttempt || _status != NetworkStatus.Connecting)
				{
					if (link != null)
					{
						link.Close();
					}
					return;
				}
				if (link == null)
				{
					FailConnect(NetworkConnectionError.ConnectionFailed);
					return;
				}
				_serverLink = link;
				_serverEndpoint = link.remote;
				link.onMessage = OnClientMessage;
				link.onClosed = l => OnServerLost(NetworkDisconnection.LostConnection);
				link.Start();
				BitStream hello = new BitStream(true);
				hello.WriteByte((byte)MessageKind.Login);
				hello.WriteString(password ?? string.Empty);
				hello.WriteBitStream(login);
				link.Send(hello);
			});
			return NetworkConnectionError.NoError;
		}

		public static void Disconnect()
		{
			if (_status == NetworkStatus.Disconnected)
			{
				return;
			}
			bool wasServer = _isServer;
			bool wasConnected = _status == NetworkStatus.Connected;
			_connectAttempt++;
			if (_listener != null)
			{
				_listener.Stop();
				_listener = null;
			}
			foreach (Connection c in _connections.Values)
			{
				if (c.link != null)
				{
					c.link.Send(new byte[] { (byte)MessageKind.Kick });
					c.link.Close();
				}
			}
			foreach (PendingApproval p in _pending)
			{
				p.link.Close();
			}
			if (_serverLink != null)
			{
				_serverLink.Close();
				_serverLink = null;
			}
			ResetState();
			if (wasServer)
			{
				SendToAll("uLink_OnServerUninitialized", null);
			}
			else if (wasConnected)
			{
				SendToAll("uLink_OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
			}
		}

		private static void ResetState()
		{
			_connections.Clear();
			_pending.Clear();
			_bufferedRPCs.Clear();
			_instantiates.Clear();
			_status = NetworkStatus.Disconnected;
			_isServer = false;
			_player = NetworkPlayer.unassigned;
			_listenPort = 0;
		}

		/// <summary>Drops a connected player (told so when asked); the server gets uLink_OnPlayerDisconnected.</summary>
		public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
		{
			Connection c = GetConnection(target);
			if (target == _player || c == null)
			{
				return;
			}
			if (c.link != null)
			{
				if (sendDisconnectionNotification)
				{
					c.link.Send(new byte[] { (byte)MessageKind.Kick });
				}
				c.link.Close();
			}
			if (_isServer)
			{
				_connections.Remove(target.id);
				SendToAll("uLink_OnPlayerDisconnected", target);
			}
			else
			{
				_serverLink = null;
				ResetState();
				SendToAll("uLink_OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
			}
		}

		/// <summary>Removes the buffered RPCs that the player sent.</summary>
		public static void RemoveRPCs(NetworkPlayer sender)
		{
			_bufferedRPCs.RemoveAll(b => b.sender == sender);
		}

		public static void RemoveRPCs(NetworkViewID viewID)
		{
			_bufferedRPCs.RemoveAll(b => b.viewID == viewID);
		}

		/// <summary>A view id unique among the peers: the allocating player's id times 100000 plus a count (ids below 100000 are left to scene views).</summary>
		public static NetworkViewID AllocateViewID()
		{
			return new NetworkViewID((_player.id + 1) * 100000 + _nextViewID++);
		}

		internal static void BufferRPC(NetworkPlayer sender, NetworkViewID viewID, string rpcName, byte[] args)
		{
			_bufferedRPCs.Add(new BufferedRPC { sender = sender, viewID = viewID, rpcName = rpcName, args = args });
		}

		private static NetworkConnectionError Fail(NetworkConnectionError error)
		{
			_lastError = error;
			return error;
		}

		// ---- server side ----

		private static void OnAccepted(Link link)
		{
			if (!_isServer || _status != NetworkStatus.Connected)
			{
				link.Close();
				return;
			}
			link.onMessage = OnServerMessage;
			link.onClosed = OnClientLost;
			link.Start();
		}

		private static void OnServerMessage(Link link, BitStream stream)
		{
			MessageKind kind = (MessageKind)stream.ReadByte();
			Connection from = link.tag as Connection;
			if (kind == MessageKind.Ping || kind == MessageKind.Pong)
			{
				OnPingMessage(link, kind, stream);
				return;
			}
			if (kind == MessageKind.Login)
			{
				if (from == null && !_pending.Exists(p => p.link == link))
				{
					OnLogin(link, stream);
				}
				return;
			}
			if (from == null)
			{
				return;
			}
			from.statistics.messagesReceived++;
			from.statistics.bytesReceived += stream.bytesRemaining + 1;
			HandleMessage(kind, from.player, stream);
		}

		private static void OnLogin(Link link, BitStream stream)
		{
			// The password is read and dropped, so every password is accepted here, unlike uLink,
			// which refuses a client whose password does not match the server's incoming password.
			stream.ReadString();
			BitStream loginData = stream.ReadBitStream();
			NetworkPlayer newPlayer = new NetworkPlayer(_nextPlayerID++);
			NetworkPlayerApproval approval = new NetworkPlayerApproval(newPlayer, loginData);
			int connected = _connections.Count - 1 + _pending.Count;
			if (connected >= _maxConnections)
			{
				approval.Deny(NetworkConnectionError.ConnectionFailed);
			}
			else if (HasReceiver("uLink_OnPlayerApproval"))
			{
				SendToAll("uLink_OnPlayerApproval", approval);
			}
			else
			{
				approval.Approve();
			}
			_pending.Add(new PendingApproval { approval = approval, link = link });
			CheckApprovals();
		}

		/// <summary>Answers the approvals that were approved or denied (possibly in a later frame).</summary>
		private static void CheckApprovals()
		{
			foreach (PendingApproval p in _pending.ToArray())
			{
				NetworkPlayerApproval approval = p.approval;
				if (approval.status == NetworkApprovalStatus.Pending)
				{
					continue;
				}
				_pending.Remove(p);
				if (p.link.isClosed)
				{
					continue;
				}
				if (approval.status == NetworkApprovalStatus.Denied)
				{
					BitStream denied = new BitStream(true);
					denied.WriteByte((byte)MessageKind.Denied);
					denied.WriteInt32((int)approval.error);
					p.link.Send(denied);
					p.link.Close();
					continue;
				}
				Connection c = new Connection { player = approval.player, endpoint = p.link.remote, localData = approval.localData, link = p.link };
				p.link.tag = c;
				_connections[c.player.id] = c;
				BitStream approved = new BitStream(true);
				approved.WriteByte((byte)MessageKind.Approved);
				approved.WriteInt32(c.player.id);
				p.link.Send(approved);
				foreach (InstantiateRecord record in _instantiates.ToArray())
				{
					p.link.Send(InstantiateMessage(record));
				}
				if (_bufferedRPCs.Count > 0)
				{
					BitStream buffered = new BitStream(true);
					buffered.WriteByte((byte)MessageKind.BufferedRPCs);
					buffered.WriteInt32(_bufferedRPCs.Count);
					foreach (BufferedRPC b in _bufferedRPCs)
					{
						buffered.WriteNetworkPlayer(b.sender);
						buffered.WriteNetworkViewID(b.viewID);
						buffered.WriteString(b.rpcName);
						buffered.WriteBitStream(new BitStream(b.args, false));
					}
					p.link.Send(buffered);
				}
				SendToAll("uLink_OnPlayerConnected", c.player);
			}
		}

		private static void OnClientLost(Link link)
		{
			_pending.RemoveAll(p => p.link == link);
			Connection c = link.tag as Connection;
			if (c == null || !_isServer || !_connections.ContainsKey(c.player.id))
			{
				return;
			}
			_connections.Remove(c.player.id);
			SendToAll("uLink_OnPlayerDisconnected", c.player);
		}

		// ---- client side ----

		private static void FailConnect(NetworkConnectionError error)
		{
			if (_serverLink != null)
			{
				_serverLink.Close();
				_serverLink = null;
			}
			ResetState();
			_lastError = error;
			SendToAll("uLink_OnFailedToConnect", error);
		}

		private static void OnServerLost(NetworkDisconnection mode)
		{
			_serverLink = null;
			if (_status == NetworkStatus.Connecting)
			{
				FailConnect(NetworkConnectionError.ConnectionFailed);
				return;
			}
			ResetState();
			SendToAll("uLink_OnDisconnectedFromServer", mode);
		}

		private static void OnClientMessage(Link link, BitStream stream)
		{
			MessageKind kind = (MessageKind)stream.ReadByte();
			switch (kind)
			{
				case MessageKind.Approved:
					_player = new NetworkPlayer(stream.ReadInt32());
					_connections.Clear();
					_connections[NetworkPlayer.server.id] = new Connection { player = NetworkPlayer.server, endpoint = _serverEndpoint, link = link };
					_status = NetworkStatus.Connected;
					SendToAll("uLink_OnConnectedToServer", _serverEndpoint);
					return;
				case MessageKind.Denied:
					FailConnect((NetworkConnectionError)stream.ReadInt32());
					return;
				case MessageKind.Kick:
					link.Close();
					OnServerLost(NetworkDisconnection.Disconnected);
					return;
				case MessageKind.BufferedRPCs:
					ReceiveBufferedRPCs(stream);
					return;
				case MessageKind.Ping:
				case MessageKind.Pong:
					OnPingMessage(link, kind, stream);
					return;
			}
			Connection server = GetConnection(NetworkPlayer.server);
			if (server == null)
			{
				return;
			}
			server.statistics.messagesReceived++;
			server.statistics.bytesReceived += stream.bytesRemaining + 1;
			HandleMessage(kind, NetworkPlayer.server, stream);
		}

		/// <summary>The buffered RPCs a newly connected client gets: shown to uLink_OnPreBufferedRPCs, then run unless it said not to.</summary>
		private static void ReceiveBufferedRPCs(BitStream stream)
		{
			int count = stream.ReadInt32();
			NetworkBufferedRPC[] rpcs = new NetworkBufferedRPC[count];
			BitStream[] args = new BitStream[count];
			for (int i = 0; i < count; i++)
			{
				NetworkPlayer sender = stream.ReadNetworkPlayer();
				NetworkViewID viewID = stream.ReadNetworkViewID();
				string rpcName = stream.ReadString();
				args[i] = stream.ReadBitStream();
				rpcs[i] = new NetworkBufferedRPC(rpcName, sender, viewID);
			}
			SendToAll("uLink_OnPreBufferedRPCs", rpcs);
			for (int i = 0; i < count; i++)
			{
				if (rpcs[i].willExecuteOnConnected)
				{
					DeliverRPC(rpcs[i].viewID, rpcs[i].sender, rpcs[i].rpcName, args[i].GetDataByteArray());
				}
			}
		}

		/// <summary>Sends a message to the other end(s): a client to the server, a server to the given clients (all when null) but one.</summary>
		internal static void SendMessage(BitStream message, NetworkPlayer except)
		{
			byte[] bytes = message.GetDataByteArray();
			foreach (Connection c in new List<Connection>(_connections.Values))
			{
				if (c.link == null || c.player == except)
				{
					continue;
				}
				c.link.Send(bytes);
				c.statistics.messagesSent++;
				c.statistics.bytesSent += bytes.Length;
			}
		}

		internal static void SendMessageTo(NetworkPlayer target, BitStream message)
		{
			Connection c = GetConnection(target);
			if (c == null || c.link == null)
			{
				return;
			}
			byte[] bytes = message.GetDataByteArray();
			c.link.Send(bytes);
			c.statistics.messagesSent++;
			c.statistics.bytesSent += bytes.Length;
		}

		/// <summary>Sends a uLink message to every MonoBehaviour of the scene (engine part in NetworkEngine.cs).</summary>
		internal static void SendToAll(string message, object argument)
		{
			SendToAllImpl(message, argument);
		}

		static partial void SendToAllImpl(string message, object argument);
	}
}
