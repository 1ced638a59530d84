/// <summary>
/// Base of the project's loggers. Instance is the process-wide logger: the one given to
/// SetInstance, or else the first logger created, so code shared by the client and the servers
/// can log through ILogger.Instance whichever program it runs in.
/// </summary>
internal abstract class ILogger
{
    private static ILogger instance;

    protected ILogger()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    public static ILogger Instance
    {
        get { return instance; }
    }

    public static void SetInstance(ILogger logger)
    {
        instance = logger;
    }

    /// <summary>
    /// Called once the configuration has been read, so the sinks it names can be set up.
    /// </summary>
    public abstract void Init();

    public abstract void Send(string message);

    public abstract void Send(string message, ErrorLevel level);

    public abstract void Send(string title, string message, ErrorLevel level);

    /// <summary>
    /// Extra name/value pair attached to every later error report.
    /// </summary>
    public abstract void AddExtra(string title, string value);

    /// <summary>
    /// Tag (for example srvType = Lobby) attached to every later error report.
    /// </summary>
    public abstract void AddTag(string title, string value);
}
