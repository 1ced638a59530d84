/// <summary>
/// Connection events that the transport manager passes on to its listeners.
/// </summary>
enum TransportState
{
    ConnectionWithSaEstablished,
    ConnectionWithSilEstablished,
    ConnectionWithSaLost,
    ConnectionWithSilLost
}
