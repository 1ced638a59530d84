/// <summary>
/// Why the lobby changes an account's diamonds; sent as an int to the auth server ("account
/// change" command) and echoed back with its answer.
/// </summary>
public enum AccountChangeReason
{
    AccountRequest = 0,
    ItemBuy,
    DailyBonus,
    GameReward,
    GameBonus,
    PaymentOffer,
}
