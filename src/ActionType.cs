/// <summary>
/// Action whose speed the server changes through the "ChangeActionSpeed" RPC.
/// </summary>
public enum ActionType
{
    Run,
    Reload,
}
