/// <summary>
/// Default offer integration and holder of the shared instance. Instance lazily creates this base
/// class with a null logger, whose display and Initialize methods only log that nothing is
/// initialized. This lasts until SetInstance installs a subclass, such as FyberMobileIntegration,
/// that overrides them.
/// </summary>
class IFyberIntegration : IGameManager
{
  public IFyberIntegration(ILogger logger)
    : base(logger)
  {
  }

  private static IFyberIntegration instance = null;
  public static IFyberIntegration Instance
  {
    get
    {
      if (instance == null)
        instance = new IFyberIntegration(null);
      return instance;
    }
  }
  public static void SetInstance(IFyberIntegration theInstance)
  {
    instance = theInstance;
  }

  protected string loginId = null;
  public virtual void DisplayVideoOffer()
  {
    NotInitialized();
  }

  public virtual void DisplayOffer()
  {
    NotInitialized();
  }

  public virtual void Initialize(string loginId)
  {
    NotInitialized();
  }

  private void NotInitialized()
  {
    ILogger.Instance.Send("IFyberIntegration not initialized!!!!!!!!!!!!!!");
  }

  public virtual void DisplayInterstitial()
  {
    NotInitialized();
  }
}
