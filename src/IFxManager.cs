/// <summary>
/// Abstract effect manager with one static instance, set through SetInstance and read through
/// Instance, which stays null until set. It declares effect creation, the Destroy overloads, pool
/// teardown and config access.
/// </summary>
abstract class IFxManager : IBehaviourComponent
{
    private static IFxManager instance = null;

    public IFxManager(ILogger logger)
        : base(logger) { }

    public static IFxManager Instance
    {
        get { return instance; }
    }

    public static void SetInstance(IFxManager theInstance)
    {
        instance = theInstance;
    }

    public abstract BaseFxBehaviour Create(FxDescInstance fxDesc);
    public abstract void Destroy(int id, bool byServer);
    public abstract void Destroy(BaseFxBehaviour fx);
    public abstract void Destroy(string name);
    public abstract void DestroyFxPool();

    public abstract FxConfig Config { get; }
};
