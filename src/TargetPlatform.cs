/// <summary>
/// Platform the client runs on (AppConfig.GetCurrentPlatform). The code spells Apple's platform
/// three ways (iOS, IOS, iPhone); they are one value.
/// </summary>
public enum TargetPlatform
{
    Editor,
    Standalone,
    Web,
    WebGL,
    Android,
    iOS,
    IOS = iOS,
    iPhone = iOS,
}
