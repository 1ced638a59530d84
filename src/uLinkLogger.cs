/*
 * Sends log messages to uLink's NetworkLog, with one custom flag for each ErrorLevel. Init, when
 * the config enables SOS, routes every Unity log message into this logger and sets each of the
 * four flags to Debug level. The two-argument Send puts a local timestamp before the message. The
 * three-argument Send joins title and message with a newline and adds no timestamp. AddExtra and
 * AddTag do nothing.
 */
using System;
using UnityEngine;
using uLink;

internal class uLinkLogger : ILogger
{
    /// <summary>
    /// Each level uses its own flag, which Init passes to NetworkLog.SetLevel and Send passes to
    /// each log call.
    /// </summary>
    public const NetworkLogFlags LOG_INFO = (NetworkLogFlags)1073741824;
    public const NetworkLogFlags LOG_DEBUG = (NetworkLogFlags)536870912;
    public const NetworkLogFlags LOG_ERROR = (NetworkLogFlags)268435456;
    public const NetworkLogFlags LOG_EXCEPTION = (NetworkLogFlags)134217728;

    /// <summary>
    /// May be null, in which case Init does nothing.
    /// </summary>
    private AppConfig config;

    public uLinkLogger(AppConfig config)
    {
        this.config = config;
    }

    public override void Init()
    {
        if (config != null && config.SosEnabled)
        {
            // LogCallback ignores the log type, so every Unity message, including ordinary logs,
            // is sent at exception level with an "EXCEPTION:" prefix.
            Application.RegisterLogCallback(this.LogCallback);

            NetworkLog.SetLevel(LOG_INFO, NetworkLogLevel.Debug);
            NetworkLog.SetLevel(LOG_DEBUG, NetworkLogLevel.Debug);
            NetworkLog.SetLevel(LOG_ERROR, NetworkLogLevel.Debug);
            NetworkLog.SetLevel(LOG_EXCEPTION, NetworkLogLevel.Debug);
        }
    }

    private void LogCallback(string condition, string stackTrace, LogType logType)
    {
        Send(String.Format("EXCEPTION: {0}", condition), stackTrace, ErrorLevel.exception);
    }

    public override void Send(string message)
    {
        // Messages without a level go out as debug.
        Send(message, ErrorLevel.debug);
    }

    public override void Send(string message, ErrorLevel level)
    {
        // DateTime.Now.ToString() uses the current culture's date format.
        string messageExt = DateTime.Now.ToString() + ":" + message;

        // An ErrorLevel outside these four cases produces no output.
        switch (level)
        {
            case ErrorLevel.info:
                NetworkLog.Info(LOG_INFO, messageExt);
                break;
            case ErrorLevel.debug:
                NetworkLog.Debug(LOG_DEBUG, messageExt);
                break;
            case ErrorLevel.error:
                NetworkLog.Error(LOG_ERROR, messageExt);
                break;
            case ErrorLevel.exception:
                NetworkLog.Error(LOG_EXCEPTION, messageExt);
                break;
        }
    }

    public override void Send(string title, string message, ErrorLevel level)
    {
        switch (level)
        {
            case ErrorLevel.info:
                uLink.NetworkLog.Info(LOG_INFO, title + Environment.NewLine + message);
                break;
            case ErrorLevel.debug:
                uLink.NetworkLog.Debug(LOG_DEBUG, title + Environment.NewLine + message);
                break;
            case ErrorLevel.error:
                uLink.NetworkLog.Error(LOG_ERROR, title + Environment.NewLine + message);
                break;
            case ErrorLevel.exception:
                uLink.NetworkLog.Error(LOG_EXCEPTION, title + Environment.NewLine + message);
                break;
        }
    }

    public override void AddExtra(string title, string value)
    {
    }

    public override void AddTag(string title, string value)
    {
    }
}
