/// <summary>
/// Base of the analytics event reporters (AppMetrica on Android).
/// </summary>
abstract class YandexMetrica : IGameManager
{
    protected AppConfig config;

    public YandexMetrica(ILogger logger, AppConfig config)
        : base(logger)
    {
        this.config = config;
    }

    public abstract void ReportEvent(string text);
}
