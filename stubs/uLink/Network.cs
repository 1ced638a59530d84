// Stand-in for the uLink network middleware (uLink): Network, the state of this process's client/server connection.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace uLink
{
	/// <summary>
	/// Keeps the connection state: status, role, own player id, the table of connected players
	/// (with their localData, address and statistics), buffered RPCs and view ids. The message
	/// transport between processes is not part of this stand-in yet: a server binds its loopback
	/// port but takes in no players, and a client connection attempt fails.
	/// </summary>
	public static partial class Network
	{
		internal sealed class Connection
		{
			public NetworkPlayer player;
			public IPEndPoint endpoint;
			public object localData;
			public NetworkStatistics statistics = new NetworkStatistics();
			public Action<byte[]> send;
		}

		internal sealed class BufferedRPC
		{
			public NetworkPlayer sender;
			public NetworkViewID viewID;
			public string rpcName;
			public object[] args;
		}

		private static readonly Dictionary<int, Connection> _connections = new Dictionary<int, Connection>();
		private static readonly List<BufferedRPC> _bufferedRPCs = new List<BufferedRPC>();
		private static readonly Stopwatch _clock = Stopwatch.StartNew();
		private static TcpListener _listener;
		private static NetworkStatus _status = NetworkStatus.Disconnected;
		private static bool _isServer;
		private static NetworkPlayer _player = NetworkPlayer.unassigned;
		private static NetworkConnectionError _lastError = NetworkConnectionError.NoError;
		private static int _maxConnections;
		private static int _listenPort;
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
			TcpListener listener = new TcpListener(IPAddress.Loopback, listenPort);
			try
			{
				listener.Start();
			}
			catch (SocketException)
			{
				return Fail(NetworkConnectionError.ConnectionFailed);
			}
			_listener = listener;
			_listenPort = ((IPEndPoint)listener.LocalEndpoint).Port;
			_maxConnections = maxConnections;
			_isServer = true;
			_player = NetworkPlayer.server;
			_connections.Clear();
			_connections[_player.id] = new Connection { player = _player, endpoint = (IPEndPoint)listener.LocalEndpoint };
			_status = NetworkStatus.Connected;
			_lastError = NetworkConnectionError.NoError;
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

		public static NetworkConnectionError Connect(string host, int remotePort, string password, params object[] loginData)
		{
			if (_status != NetworkStatus.Disconnected || string.IsNullOrEmpty(host))
			{
				return Fail(NetworkConnectionError.IncorrectParameters);
			}
			// No message transport between processes exists in this stand-in, so the attempt fails.
			_lastError = NetworkConnectionError.ConnectionFailed;
			SendToAll("uLink_OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
			return NetworkConnectionError.ConnectionFailed;
		}

		public static void Disconnect()
		{
			if (_status == NetworkStatus.Disconnected)
			{
				return;
			}
			bool wasServer = _isServer;
			if (_listener != null)
			{
				_listener.Stop();
				_listener = null;
			}
			_connections.Clear();
			_bufferedRPCs.Clear();
			_status = NetworkStatus.Disconnected;
			_isServer = false;
			_player = NetworkPlayer.unassigned;
			_listenPort = 0;
			SendToAll(wasServer ? "uLink_OnServerUninitialized" : "uLink_OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
		}

		/// <summary>Drops a connected player; the server gets uLink_OnPlayerDisconnected.</summary>
		public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
		{
			if (target == _player || GetConnection(target) == null)
			{
				return;
			}
			_connections.Remove(target.id);
			if (_isServer)
			{
				SendToAll("uLink_OnPlayerDisconnected", target);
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

		public static NetworkViewID AllocateViewID()
		{
			return new NetworkViewID(_nextViewID++);
		}

		internal static void BufferRPC(NetworkPlayer sender, NetworkViewID viewID, string rpcName, object[] args)
		{
			_bufferedRPCs.Add(new BufferedRPC { sender = sender, viewID = viewID, rpcName = rpcName, args = args });
		}

		internal static int bufferedRPCCount
		{
			get { return _bufferedRPCs.Count; }
		}

		private static NetworkConnectionError Fail(NetworkConnectionError error)
		{
			_lastError = error;
			return error;
		}

		/// <summary>Sends a uLink message to every MonoBehaviour of the scene (engine part in NetworkEngine.cs).</summary>
		internal static void SendToAll(string message, object argument)
		{
			SendToAllImpl(message, argument);
		}

		static partial void SendToAllImpl(string message, object argument);
	}
}
