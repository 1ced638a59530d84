// Stand-in for the uLink network middleware (uLink): NetworkView, the component that names an object on every peer and sends its RPCs.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace uLink
{
	/// <summary>
	/// The id part of a NetworkView: its view id (views are registered by id for Find), its
	/// owner and the initial data it was instantiated with.
	/// </summary>
	public class NetworkViewBase : UnityEngine.MonoBehaviour
	{
		private static readonly Dictionary<int, NetworkView> _views = new Dictionary<int, NetworkView>();

		private NetworkViewID _viewID = NetworkViewID.unassigned;
		private NetworkPlayer _owner = NetworkPlayer.unassigned;
		private BitStream _initialData = new BitStream(false);

		public NetworkStateSynchronization stateSynchronization = NetworkStateSynchronization.Off;
		public NetworkSecurable securable = NetworkSecurable.None;
		public Component observed;
		public int group;
		public string prefabName;

		public NetworkViewID viewID
		{
			get { return _viewID; }
			set { SetViewID(value, _owner); }
		}

		public NetworkPlayer owner
		{
			get { return _owner; }
		}

		public bool isMine
		{
			get { return _owner == Network.player; }
		}

		public bool isOwner
		{
			get { return isMine; }
		}

		/// <summary>The values passed to Network.Instantiate after the group, for reading.</summary>
		public BitStream initialData
		{
			get { return _initialData; }
			internal set { _initialData = value ?? new BitStream(false); }
		}

		public void SetViewID(NetworkViewID viewID, NetworkPlayer owner)
		{
			Unregister();
			_viewID = viewID;
			_owner = owner;
			NetworkView view = this as NetworkView;
			if (!viewID.isUnassigned && view != null)
			{
				_views[viewID.id] = view;
			}
		}

		public static NetworkView Find(NetworkViewID viewID)
		{
			NetworkView view;
			if (!viewID.isUnassigned && _views.TryGetValue(viewID.id, out view) && view != null)
			{
				return view;
			}
			return null;
		}

		public static bool TryFind(NetworkViewID viewID, out NetworkView view)
		{
			view = Find(viewID);
			return view != null;
		}

		internal static List<NetworkView> All()
		{
			return new List<NetworkView>(_views.Values);
		}

		private void Unregister()
		{
			NetworkView registered;
			if (!_viewID.isUnassigned && _views.TryGetValue(_viewID.id, out registered) && ReferenceEquals(registered, this))
			{
				_views.Remove(_viewID.id);
			}
		}

		protected virtual void OnDestroy()
		{
			Unregister();
		}
	}

	/// <summary>
	/// An RPC goes to the peers that its target names (see Network.SendRPC for the routing) and
	/// is dispatched there, and here when this process is among the targets, by name to the
	/// [RPC] methods of the components of the object whose NetworkView has the same view id.
	/// </summary>
	public class NetworkView : NetworkViewBase
	{
		public void RPC(string rpcName, RPCMode mode, params object[] args)
		{
			if (Network.status != NetworkStatus.Connected)
			{
				return;
			}
			Network.SendRPC(this, rpcName, mode, args);
		}

		public void RPC(string rpcName, NetworkPlayer target, params object[] args)
		{
			if (Network.status != NetworkStatus.Connected || target.isUnassigned)
			{
				return;
			}
			Network.SendRPC(this, rpcName, target, args);
		}

		public void RPC<T>(string rpcName, NetworkPlayer target, T arg)
		{
			RPC(rpcName, target, new object[] { arg });
		}

		public void RPC<T>(string rpcName, RPCMode mode, T arg)
		{
			RPC(rpcName, mode, new object[] { arg });
		}

		public void RPC(string rpcName, IEnumerable<NetworkPlayer> targets, params object[] args)
		{
			if (targets == null)
			{
				return;
			}
			foreach (NetworkPlayer target in targets)
			{
				RPC(rpcName, target, args);
			}
		}
	}

	public class NetworkMessageInfo
	{
		public readonly NetworkPlayer sender;
		public readonly NetworkView networkView;
		public readonly ulong timestampInMillis;

		public NetworkMessageInfo(NetworkPlayer sender, NetworkView networkView)
			: this(sender, networkView, Network.timeInMillis)
		{
		}

		public NetworkMessageInfo(NetworkPlayer sender, NetworkView networkView, ulong timestampInMillis)
		{
			this.sender = sender;
			this.networkView = networkView;
			this.timestampInMillis = timestampInMillis;
		}

		public double timestamp
		{
			get { return timestampInMillis / 1000.0; }
		}
	}

	/// <summary>The base class of scripts that use uLink: gives the object's NetworkView and NetworkP2P.</summary>
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public NetworkView networkView
		{
			get { return GetComponent<NetworkView>(); }
		}

		public NetworkP2P networkP2P
		{
			get { return GetComponent<NetworkP2P>(); }
		}
	}
}
