/*
 * init stores the settings and starts the first attempt at once. Each attempt adds a new
 * AuthServerConnector component to the same GameObject, and DisposeConnector unsubscribes and
 * destroys it as soon as it answers. Only a ServiceNotAvailable failure sets retryTime, which
 * Update polls to start the next attempt; any other error ends the check. OnFailure is raised
 * after every failure, including the ones that will be retried, so a listener has to read
 * LastError to tell them apart.
 */
using System;
using UnityEngine;

/// <summary>
/// Asks the auth server whether this client version may play, before the mobile data update.
/// Raises OnSuccess, or OnFailure with the reason in LastError. A server that can't be reached
/// is asked again every RetryDelay seconds until it answers.
/// </summary>
internal class CheckClientVersion : MonoBehaviour
{
    private const float RetryDelay = 3f;

    public event EventHandler OnSuccess;
    public event EventHandler OnFailure;

    private ILogger logger;
    private AppConfig cfg;
    private string deviceUniqId;
    private AuthServerConnector connector;
    /// <summary>
    /// A value of -1 means no retry is pending. StartCheck resets it so that Update does not start
    /// a second connector for the same retry.
    /// </summary>
    private float retryTime = -1f;

    public AuthServerConnector.Errors LastError { get; private set; }

    public void init(ILogger logger, AppConfig cfg, string deviceUniqId)
    {
        this.logger = logger;
        this.cfg = cfg;
        this.deviceUniqId = deviceUniqId;
        LastError = AuthServerConnector.Errors.Success;
        StartCheck();
    }

    private void StartCheck()
    {
        retryTime = -1f;
        connector = gameObject.AddComponent<AuthServerConnector>();
        connector.OnAuthRequesSuccess += OnConnectorSuccess;
        connector.OnAuthRequestFailed += OnConnectorFailed;
        // Always uses the first configured auth end point, so the config must hold at least one.
        // The true argument is passed to Connect as is.
        connector.Connect(logger, deviceUniqId, cfg.AuthServerEndPoints[0], cfg.Version, cfg.LoginExternId,
                          cfg.AffilateId, cfg.SubAffilateId, cfg.AffilateParam, true, cfg.LngCode);
    }

    private void Update()
    {
        if (retryTime >= 0f && Time.time >= retryTime)
        {
            StartCheck();
        }
    }

    private void OnConnectorSuccess(AuthServerConnector sender, PlayerLoginData playerLoginData)
    {
        // The connector is released before the events are raised, so a handler that calls init
        // again starts with no connector left over.
        DisposeConnector();
        LastError = AuthServerConnector.Errors.Success;
        if (logger != null)
            logger.Send("Client version " + cfg.Version + " accepted");
        if (OnSuccess != null)
            OnSuccess(this, EventArgs.Empty);
    }

    private void OnConnectorFailed(AuthServerConnector sender, AuthServerConnector.Errors error)
    {
        DisposeConnector();
        LastError = error;
        if (logger != null)
            logger.Send("Client version check failed: " + error, ErrorLevel.warning);
        if (error == AuthServerConnector.Errors.ServiceNotAvailable)
        {
            // For example, a failure at Time.time 10 gives a retry from time 13 on, in the first
            // Update that comes after that.
            retryTime = Time.time + RetryDelay;
        }
        if (OnFailure != null)
            OnFailure(this, EventArgs.Empty);
    }

    private void DisposeConnector()
    {
        if (connector != null)
        {
            connector.OnAuthRequesSuccess -= OnConnectorSuccess;
            connector.OnAuthRequestFailed -= OnConnectorFailed;
            Destroy(connector);
            connector = null;
        }
    }
}
