using System.Collections.Generic;
using System.Net;

/// <summary>
/// What the client needs to enter the lobby and an instance: its login id, the lobby ticket and
/// lobby addresses from the auth server, and the instance ticket and address from the lobby.
/// </summary>
internal class PlayerLoginData
{
    public PlayerLoginData()
    {
        LoginId = -1;
        LobbyTicket = string.Empty;
        InstanceTicket = string.Empty;
        IpPointsLobby = new List<IPEndPoint>();
    }

    /// <summary>
    /// Login data given outright instead of by the auth server (web build: the game token is the
    /// lobby ticket).
    /// </summary>
    public PlayerLoginData(string lobbyTicket, string instanceTicket)
        : this()
    {
        LobbyTicket = lobbyTicket ?? string.Empty;
        InstanceTicket = instanceTicket ?? string.Empty;
    }

    public int LoginId { get; set; }

    public string LobbyTicket { get; set; }

    public List<IPEndPoint> IpPointsLobby { get; set; }

    public string InstanceTicket { get; set; }

    public IPEndPoint IpPointInstance { get; set; }

    public bool HasInstanceData()
    {
        return !string.IsNullOrEmpty(InstanceTicket) && IpPointInstance != null;
    }

    public void ClearInstanceData()
    {
        InstanceTicket = string.Empty;
        IpPointInstance = null;
    }
}
