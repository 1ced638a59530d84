/// <summary>
/// Stage of the tournament schedule (Tournament.GetState); sent as an int to clients and to the
/// auth server ("TS").
/// </summary>
public enum TournamentState
{
    NotExist = 0,
    PreStart,
    Run,
    Finished,
}
