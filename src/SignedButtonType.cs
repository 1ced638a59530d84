/// <summary>
/// Lobby buttons that can carry a sign; sent as an int in ButtonSignsInfo.
/// </summary>
public enum SignedButtonType
{
    Achievement = 0,
    Bonus,
    Rank,
    Friends,
    Guild,
    Shop,
    Premium,
    PlusGold,
    PlusEmerald,
    DailyQuest,
}
