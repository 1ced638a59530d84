/// <summary>
/// Rating column; sent as fieldId to rating.php ("action=GetRating" / "GetGuildRating").
/// </summary>
public enum RatingMeasureType
{
    Score = 0,
    Efficiency = 1,
    Kills = 2,
    Deaths = 3,
    GuildWars = 4,
    Week = 5,
}
