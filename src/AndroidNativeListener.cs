/*
 * Relays string messages to C# events for purchases, push notifications, achievements, rate-app
 * prompts, system helpers and referrer tracking. A single lazily created instance lives as a
 * component on the object returned by Utils3D.FindCamera. Each private method takes one string and
 * raises the matching event, so managers subscribe to events instead of handling the messages
 * directly. For example, AndroidPushNotificationManager subscribes to PushOnExternId and stores
 * the token it receives.
 */
using System.Reflection;
using UnityEngine;

[Obfuscation(Exclude = true, ApplyToMembers = true)]
class AndroidNativeListener : MonoBehaviour
{
    /// <summary>
    /// Cached singleton; it stays null until Instance is first read.
    /// </summary>
    private static AndroidNativeListener listener = null;

    public static AndroidNativeListener Instance
    {
        get
        {
            // Reuses a component already on the object before adding a new one, so repeated first
            // reads never attach a second listener to the same object.
            if (listener == null)
            {
                var go = Utils3D.FindCamera();
                listener = go.GetComponent<AndroidNativeListener>();
                if (listener == null)
                {
                    listener = go.AddComponent<AndroidNativeListener>();
                }
            }
            return listener;
        }
    }

    /// <summary>
    /// Every handler below checks for subscribers before raising its event, because raising an
    /// event with no subscribers would throw a NullReferenceException.
    /// </summary>
    private void PurchaseSucceed(string message)
    {
        if (GooglePlayOnPurchaseSucceed != null)
        {
            GooglePlayOnPurchaseSucceed(message);
        }
    }
    private void PurchaseFailed(string message)
    {
        if (GooglePlayOnPurchaseFailed != null)
        {
            GooglePlayOnPurchaseFailed(message);
        }
    }
    /// <summary>
    /// All events share this one-string signature, so any handler taking a single string can
    /// subscribe to any channel.
    /// </summary>
    public delegate void AndroidNativeHandler(string text);
    public event AndroidNativeHandler GooglePlayOnPurchaseSucceed;
    public event AndroidNativeHandler GooglePlayOnPurchaseFailed;
    public event AndroidNativeHandler GooglePlayOnNativeDebug;
    public event AndroidNativeHandler GooglePlayOnNativeError;
    public event AndroidNativeHandler PushOnNativeDebug;
    public event AndroidNativeHandler PushOnNativeError;
    public event AndroidNativeHandler PushOnExternId;
    public event AndroidNativeHandler AchieveOnNativeDebug;
    public event AndroidNativeHandler AchieveOnNativeError;
    public event AndroidNativeHandler RateAppOnNativeDebug;
    public event AndroidNativeHandler RateAppOnNativeError;
    public event AndroidNativeHandler SystemOnNativeDebug;
    public event AndroidNativeHandler SystemOnNativeError;
    public event AndroidNativeHandler TrackServiceFetchReferrer;
    private void GooglePlay_DebugMessage(string message)
    {
        if (GooglePlayOnNativeDebug != null)
        {
            GooglePlayOnNativeDebug(message);
        }
    }
    private void GooglePlay_ErrorMessage(string message)
    {
        if (GooglePlayOnNativeError != null)
        {
            GooglePlayOnNativeError(message);
        }
    }
    private void Push_DebugMessage(string message)
    {
        if (PushOnNativeDebug != null)
        {
            PushOnNativeDebug(message);
        }
    }
    private void Push_ErrorMessage(string message)
    {
        if (PushOnNativeError != null)
        {
            PushOnNativeError(message);
        }
    }
    /// <summary>
    /// The argument is a push token rather than a log text; AndroidPushNotificationManager writes
    /// it into AppConfig.LoginExternId.
    /// </summary>
    private void Push_ExternId(string token)
    {
        if (PushOnExternId != null)
        {
            PushOnExternId(token);
        }
    }
    private void Achieve_DebugMessage(string message)
    {
        if (AchieveOnNativeDebug != null)
        {
            AchieveOnNativeDebug(message);
        }
    }
    private void Achieve_ErrorMessage(string message)
    {
        if (AchieveOnNativeError != null)
        {
            AchieveOnNativeError(message);
        }
    }
    private void RateApp_DebugMessage(string message)
    {
        if (RateAppOnNativeDebug != null)
        {
            RateAppOnNativeDebug(message);
        }
    }
    private void RateApp_ErrorMessage(string message)
    {
        if (RateAppOnNativeError != null)
        {
            RateAppOnNativeError(message);
        }
    }
    private void System_DebugMessage(string message)
    {
        if (SystemOnNativeDebug != null)
        {
            SystemOnNativeDebug(message);
        }
    }
    private void System_ErrorMessage(string message)
    {
        if (SystemOnNativeError != null)
        {
            SystemOnNativeError(message);
        }
    }
    /// <summary>
    /// Raises TrackServiceFetchReferrer, whose name does not follow the On-style naming of the
    /// other events.
    /// </summary>
    private void TrackService_FetchReferrer(string message)
    {
        if (TrackServiceFetchReferrer != null)
        {
            TrackServiceFetchReferrer(message);
        }
    }
}
