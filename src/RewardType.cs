/// <summary>
/// Kind of a reward, read from XML by name (EntryHelper.GetRewardType) and sent and saved as an
/// int. AchievementRewardType uses the same numbers, since AchievementFrame casts one to the
/// other.
/// </summary>
public enum RewardType
{
    None = 0,
    Diamonds = 1,
    Gold = 2,
    Item = 3,
    Empty = 4,
}
