namespace Shooter.Transport.Protocol
{
    /// <summary>
    /// Kind of service node: the target of a relayed ("TR") command, or the kind a node authorises
    /// as ("01"); sent as its number.
    /// </summary>
    internal enum NodeType
    {
        Auth = 1,
        Rating = 2,
        Lobby = 3
    }
}
