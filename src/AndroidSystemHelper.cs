/*
 * Wraps the Java SystemHelper to provide the device language, keep the app in the foreground,
 * manage shortcuts, show an update dialog and read an email. At Start, the device language is
 * mapped to a culture's KeyboardLayoutId and passed to LocalizationManager.ReInit. Lookups fall
 * back from the full tag to its two-letter prefix, then to the parent culture, and finally to
 * en-US.
 */
using System;
using System.Globalization;
using UnityEngine;

class AndroidSystemHelper : ISystemHelper
{
    private AndroidJavaObject javaObject;
    private AppConfig cfg;
    private AndroidJavaObject Helper
    {
        get
        {
            if (javaObject == null)
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.sollerex.getthegun.SystemHelper");
                javaObject = jc.CallStatic<AndroidJavaObject>("getInstance");
            }
            return javaObject;
        }
    }
    public AndroidSystemHelper(ILogger logger, AppConfig cfg)
        : base(logger)
    {
        this.cfg = cfg;
    }
    public override void Start()
    {
        base.Start();
        AndroidNativeListener.Instance.SystemOnNativeDebug += OnNativeDebug;
        AndroidNativeListener.Instance.SystemOnNativeError += OnNativeError;
        LocalizationManager.Instance.ReInit(GetLanguageCode());
    }
    /// <summary>
    /// Stores the two-letter prefix in cfg.LngCode, for example "pt-BR" gives "pt". It then tries
    /// the full culture. If the full tag is rejected, it recurses on the prefix and resolves the
    /// returned layout id. It returns the culture's layout id if LocalizationManager has it,
    /// otherwise the parent culture's id, otherwise en-US.
    /// </summary>
    public int GetLanguageCode(string langStr)
    {
        if (langStr.Contains("-"))
        {
            cfg.LngCode = langStr.Substring(0, 2);
        }
        else
        {
            cfg.LngCode = langStr;
        }
        ILogger.Instance.Send("Lng code = " + cfg.LngCode);
        ILogger.Instance.Send("SystemHelper ~ Language code = " + langStr);
        CultureInfo ci = null;
        try
        {
            ci = CultureInfo.GetCultureInfo(langStr);
        }
        catch (ArgumentException e)
        {
            ILogger.Instance.Send("SystemHelper ~ " + e.Message);
            // The inequality stops the recursion: when the prefix itself fails, langStr equals
            // cfg.LngCode, ci stays null, and the en-US id is returned.
            if (langStr != cfg.LngCode)
            {
                ci = CultureInfo.GetCultureInfo(GetLanguageCode(cfg.LngCode));
            }
        }
        if (ci != null)
        {
            if (LocalizationManager.Instance.HasCode(ci.KeyboardLayoutId))
            {
                return ci.KeyboardLayoutId;
            }
            else if (LocalizationManager.Instance.HasCode(ci.Parent.KeyboardLayoutId))
            {
                return ci.Parent.KeyboardLayoutId;
            }
        }
        // Reached when the culture is unknown or when neither the culture nor its parent has a
        // localization.
        return CultureInfo.GetCultureInfo("en-US").KeyboardLayoutId;
    }
    public override int GetLanguageCode()
    {
        return GetLanguageCode(Helper.Call<string>("getLanguageCode"));
    }
    public override void KeepForeground(bool keep)
    {
        Helper.Call("keepForeground", keep);
    }
    public override void AddShortcut()
    {
        Helper.Call("removeShortcut");
        Helper.Call("addShortcut");
    }
    private void OnNativeDebug(string message)
    {
        ILogger.Instance.Send("SystemHelper ~ OnNativeDebug: " + message, ErrorLevel.debug);
    }
    private void OnNativeError(string message)
    {
        ILogger.Instance.Send("SystemHelper ~ OnNativeError: " + message, ErrorLevel.error);
    }

    public override void ShowUpdateMessageBox(string title, string text, string yes, string no)
    {
        Helper.Call("showUpdateMessageBox", title, text, yes, no);
    }
    public override string GetEmail()
    {
        return Helper.Call<string>("getEmail");
    }
}
