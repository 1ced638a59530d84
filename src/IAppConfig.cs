/// <summary>
/// Base of the game configurations (AppConfig, WebAppConfig): what the transport layer reads.
/// </summary>
abstract class IAppConfig
{
    /// <summary>
    /// Fills the settings from a loaded config resource.
    /// </summary>
    public abstract void Read(IResource resource);

    public abstract int ConnectionTimeout { get; set; }

    public abstract bool IsLobbyServer { get; set; }
}
