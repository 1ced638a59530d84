// Stand-in for the uLink network middleware (uLink): a peer of the peer-to-peer layer (NetworkP2P).
using System;
using System.Net;

namespace uLink
{
	/// <summary>
	/// A P2P peer, named by its address. The default value is unassigned.
	/// </summary>
	public struct NetworkPeer : IEquatable<NetworkPeer>
	{
		public static readonly NetworkPeer unassigned = new NetworkPeer();

		private readonly string _host;
		private readonly int _port;

		public NetworkPeer(string host, int port)
		{
			_host = host;
			_port = port;
		}

		public NetworkPeer(IPEndPoint endpoint)
		{
			_host = endpoint.Address.ToString();
			_port = endpoint.Port;
		}

		public string ipAddress
		{
			get { return _host ?? string.Empty; }
		}

		public int port
		{
			get { return _port; }
		}

		public bool isUnassigned
		{
			get { return _host == null; }
		}

		public IPEndPoint endpoint
		{
			get { return _host == null ? null : new IPEndPoint(IPAddress.Parse(_host), _port); }
		}

		public bool Equals(NetworkPeer other)
		{
			return _host == other._host && _port == other._port;
		}

		public override bool Equals(object obj)
		{
			return obj is NetworkPeer && Equals((NetworkPeer)obj);
		}

		public override int GetHashCode()
		{
			return (_host == null ? 0 : _host.GetHashCode()) ^ _port;
		}

		public static bool operator ==(NetworkPeer a, NetworkPeer b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(NetworkPeer a, NetworkPeer b)
		{
			return !a.Equals(b);
		}

		public override string ToString()
		{
			return _host == null ? "unassigned" : _host + ":" + _port;
		}
	}
}
