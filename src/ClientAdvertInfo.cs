/// <summary>
/// The advert of one affiliate sent to the client with the login info (LobbyLoginInfo); the
/// client shows it as the tournament promotion.
/// </summary>
class ClientAdvertInfo
{
    public string AdvertImage = string.Empty;
    public string AdvertURL = string.Empty;
    public string AdvertText = string.Empty;
    public string AdvertTitle = string.Empty;
    public string AdvertDate = string.Empty;
}
