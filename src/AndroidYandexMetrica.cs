using System.Reflection;
using UnityEngine;

/// <summary>
/// Forwards reported event text to AppMetrica.Instance; the logger and config only go to the base
/// constructor.
/// </summary>
[Obfuscation(Exclude = true, ApplyToMembers = true)]
class AndroidYandexMetrica : YandexMetrica
{
    public AndroidYandexMetrica(ILogger logger, AppConfig config)
        : base(logger, config)
    {

    }
    public override void ReportEvent(string text)
    {
        AppMetrica.Instance.ReportEvent(text);
    }
}
