/// <summary>
/// Network a login came from; Guest is the default, so a login that names none counts as guest.
/// </summary>
internal enum SocialNetworkType
{
    Guest,
    Facebook
}
