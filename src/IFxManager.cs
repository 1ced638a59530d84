/// <summary>
/// Contract for effect managers; Destroy by id takes a server-assigned or a client-assigned id,
/// chosen by byServer.
/// </summary>
public abstract class IFxManager : IBehaviourComponent
{
    public IFxManager(ILogger logger)
        : base(logger) { }

    public abstract BaseFxBehaviour Create(FxDescInstance fxDesc);
    public abstract void Destroy(int id, bool byServer);
    public abstract void Destroy(BaseFxBehaviour fx);
    public abstract void Destroy(string name);
    public abstract void DestroyFxPool();

    public abstract FxConfig Config { get; }
};
