/// <summary>
/// Base of the managers that drive scene behaviours (effects); ticked with the other game
/// managers.
/// </summary>
abstract class IBehaviourComponent : IGameManager
{
    public IBehaviourComponent(ILogger logger)
        : base(logger)
    {
    }
}
