// Stand-in for the uLink network middleware (uLink): the enums the project's code names.
using System;

namespace uLink
{
	public enum NetworkStatus
	{
		Disconnected = 0,
		Connecting = 1,
		Connected = 2,
		Disconnecting = 3
	}

	public enum RPCMode
	{
		Server = 0,
		Others = 1,
		OthersBuffered = 2,
		All = 3,
		AllBuffered = 4
	}

	public enum PeerMode
	{
		Chain = 0
	}

	public enum RPCReceiver
	{
		Off = 0,
		ThisGameObject = 1
	}

	public enum NetworkStateSynchronization
	{
		Off = 0,
		Unreliable = 1,
		Periodic = 2
	}

	public enum NetworkSecurable
	{
		None = 0
	}

	public enum NetworkDisconnection
	{
		Disconnected = 0,
		LostConnection = 1
	}

	/// <summary>
	/// Reasons a connection fails or is denied. The lobby denies with the raw numbers -3, 22 and
	/// 129 (ServerLobbyManager.cs:31-33) and the instance with UserDefined1 + 1/+2, so
	/// UserDefined1 is 128 (lobby "login not found" = 129 = instance "instance not ready"), and
	/// LoginSessionExpired is 22, the lobby's "ticket differs from the login's ticket".
	/// </summary>
	public enum NetworkConnectionError
	{
		NoError = 0,
		ConnectionFailed = 15,
		IncorrectParameters = 16,
		TooManyPendingSentMessages = 17,
		ConnectionBanned = 18,
		LoginSessionExpired = 22,
		UserDefined1 = 128
	}

	[Flags]
	public enum NetworkLogFlags
	{
		None = 0
	}

	public enum NetworkLogLevel
	{
		Off = 0,
		Error = 1,
		Warning = 2,
		Info = 3,
		Debug = 4
	}
}
