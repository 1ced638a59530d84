// Stand-in for the uLink network middleware (uLink): a player (connection) as the server sees it.
using System;
using System.Net;

namespace uLink
{
	/// <summary>
	/// A connection handle. Id 0 (the default value) is unassigned, 1 is the server, 2 and up are
	/// clients. Per-connection data (localData, address, statistics) lives in Network's table.
	/// </summary>
	public struct NetworkPlayer : IEquatable<NetworkPlayer>
	{
		public static readonly NetworkPlayer unassigned = new NetworkPlayer(0);
		public static readonly NetworkPlayer server = new NetworkPlayer(1);

		private readonly int _id;

		public NetworkPlayer(int id)
		{
			_id = id;
		}

		public int id
		{
			get { return _id; }
		}

		public bool isUnassigned
		{
			get { return _id == 0; }
		}

		public bool isServer
		{
			get { return _id == 1; }
		}

		public bool isConnected
		{
			get { return Network.GetConnection(this) != null; }
		}

		public object localData
		{
			get
			{
				Network.Connection c = Network.GetConnection(this);
				return c != null ? c.localData : null;
			}
			set
			{
				Network.Connection c = Network.GetConnection(this);
				if (c != null)
				{
					c.localData = value;
				}
			}
		}

		public IPEndPoint endpoint
		{
			get
			{
				Network.Connection c = Network.GetConnection(this);
				return c != null ? c.endpoint : null;
			}
		}

		public string ipAddress
		{
			get
			{
				IPEndPoint ep = endpoint;
				return ep != null ? ep.Address.ToString() : string.Empty;
			}
		}

		public int port
		{
			get
			{
				IPEndPoint ep = endpoint;
				return ep != null ? ep.Port : 0;
			}
		}

		public NetworkStatistics statistics
		{
			get
			{
				Network.Connection c = Network.GetConnection(this);
				return c != null ? c.statistics : null;
			}
		}

		public int averagePing
		{
			get
			{
				Network.Connection c = Network.GetConnection(this);
				return c != null ? c.statistics.averagePing : 0;
			}
		}

		public bool Equals(NetworkPlayer other)
		{
			return _id == other._id;
		}

		public override bool Equals(object obj)
		{
			return obj is NetworkPlayer && Equals((NetworkPlayer)obj);
		}

		public override int GetHashCode()
		{
			return _id;
		}

		public static bool operator ==(NetworkPlayer a, NetworkPlayer b)
		{
			return a._id == b._id;
		}

		public static bool operator !=(NetworkPlayer a, NetworkPlayer b)
		{
			return a._id != b._id;
		}

		public override string ToString()
		{
			return _id.ToString();
		}
	}
}
