/*
 * Starts the Java PushHelper once Google Play services are available. If the first check fails,
 * Update repeats the check every GOOGLE_PING_TIME seconds without a dialog until it succeeds. Push
 * tokens arriving through AndroidNativeListener are stored in AppConfig.
 */
using UnityEngine;

class AndroidPushNotificationManager : IGameManager
{
    /// <summary>
    /// Seconds between retries while isConnected is false.
    /// </summary>
    private float GOOGLE_PING_TIME = 5;
    private AndroidJavaObject javaObject;
    private AppConfig cfg;
    private float connectionTime;
    private bool isConnected;
    /// <summary>
    /// Fetches the Java singleton on first use and reuses it afterwards.
    /// </summary>
    private AndroidJavaObject Push
    {
        get
        {
            if (javaObject == null)
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.sollerex.getthegun.PushHelper");
                javaObject = jc.CallStatic<AndroidJavaObject>("getInstance");
            }
            return javaObject;
        }
    }

    public AndroidPushNotificationManager(ILogger logger, AppConfig cfg)
        : base(logger)
    {
        this.cfg = cfg;
    }
    public override void Start()
    {
        base.Start();
        AndroidNativeListener.Instance.PushOnNativeDebug += OnNativeDebug;
        AndroidNativeListener.Instance.PushOnNativeError += OnNativeError;
        AndroidNativeListener.Instance.PushOnExternId += OnPushExternId;
        // Only this first attempt may show the Play services dialog; later retries pass false.
        Initialize(true);
    }
    private void OnPushExternId(string token)
    {
        ILogger.Instance.Send("Push ~ OnNativeDebug: Gcm extern id = " + token, ErrorLevel.debug);
        // The stored token becomes AppConfig.LoginExternId.
        cfg.LoginExternId = token;
    }
    private void OnNativeDebug(string message)
    {
        ILogger.Instance.Send("Push ~ OnNativeDebug: " + message, ErrorLevel.debug);
    }
    private void OnNativeError(string message)
    {
        ILogger.Instance.Send("Push ~ OnNativeError: " + message, ErrorLevel.error);
    }
    public bool CheckGooglePlayServices(bool showDialog)
    {
        return Push.Call<bool>("checkPlayServices", showDialog);
    }

    public override void Update()
    {
        if (!isConnected)
        {
            // connectionTime starts at 0, so the first retry happens once Time.time passes 5, and
            // later retries follow every 5 seconds after that.
            if (Time.time - connectionTime > GOOGLE_PING_TIME)
            {
                Initialize(false);
                connectionTime = Time.time;
            }
        }
    }

    private void Initialize(bool showDialog)
    {
        if (CheckGooglePlayServices(showDialog))
        {
            Push.Call("initialize", true);
            // This is set only after a successful check, and it is never reset, so retries stop
            // for good once initialization has run.
            isConnected = true;
        }
    }
}
