/*
 * Opens the rate-app form when the lobby raises OnRateApp. When Vote is called, it forwards the
 * vote to the Java RateAppHelper. Debug and error messages from the native side are only logged.
 */
using UnityEngine;

class AndroidRateAppManager : IRateAppManager
{
    private AndroidJavaObject javaObject;
    /// <summary>
    /// Creates the Java RateAppHelper singleton on first access and caches it.
    /// </summary>
    private AndroidJavaObject RateApp
    {
        get
        {
            if (javaObject == null)
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.sollerex.getthegun.RateAppHelper");
                javaObject = jc.CallStatic<AndroidJavaObject>("getInstance");
            }
            return javaObject;
        }
    }
    public AndroidRateAppManager(ILogger logger)
        : base(logger)
    {
 
    }
    public override void Start()
    {
        base.Start();
        AndroidNativeListener.Instance.RateAppOnNativeDebug += OnNativeDebug;
        AndroidNativeListener.Instance.RateAppOnNativeError += OnNativeError;
        INetworkManager.Instance.Lobby.OnRateApp += OnRateApp;
    }

    /// <summary>
    /// Only opens the form here; the native vote call waits until Vote is invoked.
    /// </summary>
    void OnRateApp()
    {
        FormManager.Instance.OnFormOpen(FormType.RateApp);
    }

    private void OnNativeDebug(string message)
    {
        ILogger.Instance.Send("RateApp ~ OnNativeDebug: " + message, ErrorLevel.debug);
    }
    private void OnNativeError(string message)
    {
        ILogger.Instance.Send("RateApp ~ OnNativeError: " + message, ErrorLevel.error);
    }
    public override void Vote()
    {
        ILogger.Instance.Send("RateApp ~ Vote");
        // The first Vote call also creates the cached Java object.
        RateApp.Call("vote");
    }
}
