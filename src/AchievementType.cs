/// <summary>
/// Achievement conditions, read from XML by name (EntryHelper.GetAchType).
/// </summary>
public enum AchievementType
{
    /// <summary>
    /// None is 0, the default value of an AchievementType field. The members after it count up from
    /// 1 in the order written, so inserting or reordering a member shifts the number of every
    /// member below it.
    /// </summary>
    None = 0,
    FirstBlood,
    BattleSense,
    MultiKill,
    KillWithoutDying,
    KillSamePlayer,
    DieWithoutKill,
    Revenge,
    KillWithLastShot,
    LuckyBastard,
    KillWithBirds,
    UseWeapon,
    KillPersonWithSameType,
    FirstVictory,
    Raiting1,
    Raiting2,
    Raiting3,
    Raiting4,
    Raiting5,
    Raiting6,
    KillPersonFromAnotherGuild,
    KillPersonFromAnotherGuildInMatch,
    VictoryGuildWar,
    GuildRating1,
    GuildRating2,
    GuildRating3,
    GuildRating4,
}
