/// <summary>
/// Rating period; sent as ratingId to rating.php ("action=GetRating" / "GetGuildRating").
/// </summary>
public enum RatingPeriodType
{
    Today = 0,
    Week = 1,
    Tournament = 2,
}
