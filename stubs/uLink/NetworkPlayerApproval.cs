// Stand-in for the uLink network middleware (uLink): the server's answer to a connecting player (approval) and buffered RPCs.
using System;

namespace uLink
{
	public enum NetworkApprovalStatus
	{
		Pending = 0,
		Approved = 1,
		Denied = 2
	}

	/// <summary>
	/// Given to uLink_OnPlayerApproval: loginData holds the values the client passed to
	/// Network.Connect after the password; the handler approves (with localData for the player)
	/// or denies with a reason that the client gets in uLink_OnFailedToConnect.
	/// </summary>
	public class NetworkPlayerApproval
	{
		public readonly NetworkPlayer player;
		public readonly BitStream loginData;
		public object localData;
		private NetworkApprovalStatus _status = NetworkApprovalStatus.Pending;
		private NetworkConnectionError _error = NetworkConnectionError.NoError;

		public NetworkPlayerApproval(NetworkPlayer player, BitStream loginData)
		{
			this.player = player;
			this.loginData = loginData ?? new BitStream(false);
		}

		public NetworkApprovalStatus status
		{
			get { return _status; }
		}

		public NetworkConnectionError error
		{
			get { return _error; }
		}

		public void Approve()
		{
			if (_status == NetworkApprovalStatus.Pending)
			{
				_status = NetworkApprovalStatus.Approved;
			}
		}

		public void Deny(NetworkConnectionError reason)
		{
			if (_status == NetworkApprovalStatus.Pending)
			{
				_status = NetworkApprovalStatus.Denied;
				_error = reason;
			}
		}
	}

	/// <summary>A buffered RPC shown to uLink_OnPreBufferedRPCs before it runs on a newly connected peer.</summary>
	public class NetworkBufferedRPC
	{
		public readonly string rpcName;
		public readonly NetworkPlayer sender;
		public readonly NetworkViewID viewID;
		private bool _executeOnConnected = true;

		public NetworkBufferedRPC(string rpcName, NetworkPlayer sender, NetworkViewID viewID)
		{
			this.rpcName = rpcName;
			this.sender = sender;
			this.viewID = viewID;
		}

		public bool willExecuteOnConnected
		{
			get { return _executeOnConnected; }
		}

		public void DontExecuteOnConnected()
		{
			_executeOnConnected = false;
		}
	}
}
