/// <summary>
/// Shop a purchase came from; sent as an int with the account change to the auth server and
/// echoed back with its answer.
/// </summary>
public enum BuyItemSource
{
    None = 0,
    LobbyShop,
    InGameShop,
    OnLevelShop,
    TutorialShop,
}
