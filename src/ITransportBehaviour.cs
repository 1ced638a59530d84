/// <summary>
/// One step of the transport manager's work (connect, ping ...); Update returns false when the
/// step is over, and the manager then disposes it.
/// </summary>
interface ITransportBehaviour
{
    TransportBehaviourType Type { get; }

    void Create(TransportManager manager);

    void Start();

    bool Update();

    void Dispose();
}
