/// <summary>
/// Base of the entity managers; Instance is the one set at start by SetInstance.
/// </summary>
internal abstract class IEntityManager : IGameManager
{
    private static IEntityManager instance = null;

    public IEntityManager(ILogger logger)
        : base(logger)
    {
    }

    public static IEntityManager Instance
    {
        get { return instance; }
    }

    public static void SetInstance(IEntityManager theInstance)
    {
        instance = theInstance;
    }

    /// <summary>
    /// The local player's entity, or null while there is none.
    /// </summary>
    public abstract Entity Hero { get; }
}
