/*
 * Holds one row of the guild rating table as values ready for display. The first constructor fills
 * score, efficiency, kills and deaths, and formats efficiency given in hundredths with two
 * decimals, so 1234 becomes "12.34". The second constructor fills the same four fields, in order,
 * with wins, losses, draws and the formatted efficiency.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

internal class GuildRatingData
{
    public string Name;
    public bool IsMyPerson;
    public int Place = -1;
    public int Rank = -1;
    public int Score = -1;
    public string Efficiency = string.Empty;
    public int Kills = -1;
    public string Deaths = string.Empty;

    public GuildRatingData(int place, int rank, string name, int score, int efficiency, int kills, int deaths, bool isMyPerson)
    {
        Place = place;
        Rank = rank;
        Name = name;
        Score = score;
        Efficiency = (efficiency / 100f).ToString("0.00");
        Kills = kills;
        Deaths = deaths.ToString();
        IsMyPerson = isMyPerson;
    }

    public GuildRatingData(int place, int rank, string name, int wins, int looses, int draw, int efficiency, bool isMyPerson, bool isGuildWar)
    {
        Place = place;
        Rank = rank;
        Name = name;
        Score = wins;
        Efficiency = looses.ToString();
        Kills = draw;
        Deaths = ((float)efficiency / 100f).ToString("0.00");
        IsMyPerson = isMyPerson;
    }
}
