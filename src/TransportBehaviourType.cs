/// <summary>
/// Kind of a transport behaviour, so the manager can stop one kind.
/// </summary>
enum TransportBehaviourType
{
    Ping,
    ConnectDispatcher
}
