/// <summary>
/// Lobby events that can complete a friend bonus (EntryHelper.GetGameEventType).
/// </summary>
public enum GameEventType
{
    None = 0,
    EnterGame,
    LearnSkill,
}
