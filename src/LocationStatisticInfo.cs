/*
 * Holds one player's score, kills, deaths, team and gold figures, and defines two orderings over
 * such entries. Both orderings put null entries last and fall back to comparing names.
 */
using System.Collections.Generic;

internal class LocationStatisticInfo
{
    public int Id;
    public string Name;
    public int Score;
    public int Rank;
    public int KillCount;
    public int DeathCount;
    public int TeamId;
    public int PersonType;
    public bool IsMyTeam;
    public int GoldReward;
    public int TimeGoldBonus;
    public int SurvivalModeGold;
}

internal class LocationStatisticInfoComparer : IComparer<LocationStatisticInfo>
{
    public LocationStatisticInfoComparer()
    {
    }

    /// <summary>
    /// Orders own-team entries first, then more kills, fewer deaths, higher score, then name.
    /// Example: same team and 5 kills each, with 2 deaths for x and 1 for y, returns 1, so y comes
    /// first.
    /// </summary>
    public int Compare(LocationStatisticInfo x, LocationStatisticInfo y)
    {
        if (x == null)
        {
            return 1;
        }
        if (y == null)
        {
            return -1;
        }
        if (x.IsMyTeam != y.IsMyTeam)
        {
            if (x.IsMyTeam)
            {
                return -1;
            }
            return 1;
        }
        if (x.KillCount != y.KillCount)
        {
            return (y.KillCount - x.KillCount);
        }
        if (x.DeathCount != y.DeathCount)
        {
            return (x.DeathCount - y.DeathCount);
        }
        if (x.Score != y.Score)
        {
            return (y.Score - x.Score);
        }
        return System.String.Compare(x.Name, y.Name);
    }
}

internal class LocationSurvivalInfoComparer : IComparer<LocationStatisticInfo>
{
    public LocationSurvivalInfoComparer()
    {
    }

    /// <summary>
    /// Orders by more SurvivalModeGold, then higher score, then more kills, then name; team and
    /// deaths are not used. Example: gold 30 for x and 50 for y returns 20, so y comes first.
    /// </summary>
    public int Compare(LocationStatisticInfo x, LocationStatisticInfo y)
    {
        if (x == null)
        {
            return 1;
        }
        if (y == null)
        {
            return -1;
        }
        if (x.SurvivalModeGold != y.SurvivalModeGold)
        {
            return (y.SurvivalModeGold - x.SurvivalModeGold);
        }
        if (x.Score != y.Score)
        {
            return (y.Score - x.Score);
        }
        if (x.KillCount != y.KillCount)
        {
            return (y.KillCount - x.KillCount);
        }
        return System.String.Compare(x.Name, y.Name);
    }
}
