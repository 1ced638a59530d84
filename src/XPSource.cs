/// <summary>
/// Why experience was given; sent as an int from the instance to the lobby ("UpdateRatingInfo")
/// and on to the rating service.
/// </summary>
public enum XPSource
{
    KillPerson = 0,
    Achievement = 1,
}
