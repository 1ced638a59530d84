/// <summary>
/// The social networks that SocialNetworkManager keeps, one per platform kind.
/// </summary>
internal enum SocialPlatform
{
    WebNative,
    Facebook,
    Guest,
    UrlBased
}
