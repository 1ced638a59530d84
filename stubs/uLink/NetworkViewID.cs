// Stand-in for the uLink network middleware (uLink): the id that names a NetworkView on every peer.
using System;

namespace uLink
{
	public struct NetworkViewID : IEquatable<NetworkViewID>
	{
		public static readonly NetworkViewID unassigned = new NetworkViewID(0);

		private readonly int _id;

		public NetworkViewID(int id)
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

		public bool Equals(NetworkViewID other)
		{
			return _id == other._id;
		}

		public override bool Equals(object obj)
		{
			return obj is NetworkViewID && Equals((NetworkViewID)obj);
		}

		public override int GetHashCode()
		{
			return _id;
		}

		public static bool operator ==(NetworkViewID a, NetworkViewID b)
		{
			return a._id == b._id;
		}

		public static bool operator !=(NetworkViewID a, NetworkViewID b)
		{
			return a._id != b._id;
		}

		public override string ToString()
		{
			return isUnassigned ? "ViewID unassigned" : "ViewID " + _id;
		}
	}
}
