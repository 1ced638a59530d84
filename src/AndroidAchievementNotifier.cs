/*
 * Achievements go to a native Android helper object reached through AndroidJavaObject. Start must
 * run first so that the native debug and error callbacks get subscribed and reach the logger. Send
 * logs the request, then checks Google Play services through the push manager before any native
 * call is made.
 */
using UnityEngine;

/// <summary>
/// Hands each achievement to the native Android side, which shows it; native debug and error
/// messages come back through AndroidNativeListener. Nothing is sent while Google Play services
/// are missing.
/// </summary>
class AndroidAchievementNotifier : IAchievementNotifier
{
    private AndroidPushNotificationManager pushManager;
    private AndroidJavaObject javaObject;

    /// <summary>
    /// The helper is looked up with a static getInstance call on first use and then cached. If that
    /// call gives null, the lookup runs again on the next use.
    /// </summary>
    private AndroidJavaObject Achieve
    {
        get
        {
            if (javaObject == null)
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.sollerex.getthegun.AchieveHelper");
                javaObject = jc.CallStatic<AndroidJavaObject>("getInstance");
            }
            return javaObject;
        }
    }

    public AndroidAchievementNotifier(ILogger logger, AndroidPushNotificationManager pushManager, AppConfig cfg)
        : base(logger)
    {
        this.pushManager = pushManager;
    }

    public override void Start()
    {
        base.Start();
        // Each call to Start adds these handlers again, and nothing here removes them.
        AndroidNativeListener.Instance.AchieveOnNativeDebug += OnNativeDebug;
        AndroidNativeListener.Instance.AchieveOnNativeError += OnNativeError;
    }

    public override void Send(int achieveId, string achieveTitle, string achieveText, bool achievePublic, bool achieveAgain)
    {
        ILogger.Instance.Send("Achieve ~ Send: id = " + achieveId + ", title = " + achieveTitle + ", public = " + achievePublic + ", again = " + achieveAgain);
        // A missing push manager is treated the same as missing Google Play services. The false
        // argument is passed on to CheckGooglePlayServices as is.
        if (pushManager == null || !pushManager.CheckGooglePlayServices(false))
        {
            ILogger.Instance.Send("Achieve ~ Google Play services not available", ErrorLevel.warning);
            return;
        }
        // The values go to the Java method send in this order, so that method's parameter count
        // and types must match them.
        Achieve.Call("send", achieveId, achieveTitle, achieveText, achievePublic, achieveAgain);
    }

    private void OnNativeDebug(string message)
    {
        ILogger.Instance.Send("Achieve ~ OnNativeDebug: " + message, ErrorLevel.debug);
    }

    private void OnNativeError(string message)
    {
        ILogger.Instance.Send("Achieve ~ OnNativeError: " + message, ErrorLevel.error);
    }
}
