/// <summary>
/// Daily quest difficulty, read from quest.xml by name (EntryHelper.GeQuestType) and sent as an
/// int with each DailyQuest.
/// </summary>
public enum QuestType
{
    Easy = 0,
    Hard,
    Impossible,
    Survivle,
}
