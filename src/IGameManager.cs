// Super class for all  Managers.
abstract class IGameManager
{
    ILogger logger;
    public IGameManager(ILogger logger)
    {
        this.logger = logger;
    }

    public virtual void Start() { }
    public virtual void Update() { }
    public virtual void LateUpdate() { }
    public virtual void Dispose() { }

    public virtual void OnPause() { }
    public virtual void OnResume() { }
    public virtual void OnFocus(bool focus) { }

    protected ILogger Logger { get { return logger; } }
}

// Manger invoked on timer.
abstract class ActivatedByTimer : IGameManager
{
    /// <summary>
    /// Starts at zero, so the first Update after game time passes zero fires OnTimer at once.
    /// </summary>
    float nextUpdateTime;
    float periodSec;

    public ActivatedByTimer(ILogger logger, float period)
        : base(logger)
    {
        periodSec = period;
    }

    public abstract void OnTimer();

    /// <summary>
    /// Fires OnTimer when Time.time passes nextUpdateTime. The next deadline is counted from the
    /// frame that fired, not from the missed deadline, so slow frames push later calls back instead
    /// of bunching them up.
    /// </summary>
    public override void Update()
    {
        if (UnityEngine.Time.time > nextUpdateTime)
        {
            OnTimer();
            nextUpdateTime = UnityEngine.Time.time + periodSec;
        }
    }
}
