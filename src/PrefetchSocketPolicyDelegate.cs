/// <summary>
/// Checks the socket policy of one endpoint before connecting; true lets the connect go on.
/// </summary>
internal delegate bool PrefetchSocketPolicyDelegate(string ip, int port);
