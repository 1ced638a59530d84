/*
 * Snapshot of one guild war team member's public data, taken from a LobbyLogin and its current
 * person, and sent over uLink BitStreams.
 */
using System;
using uLink;
using Assets.Scripts.CommonServerData.Entries;

class GuildWarTeamMember
{
    public int LoginId;
    public int Rank;
    public int StarsCount;
    public PersonType Type;
    public string Name;
    public int Rating;

    public GuildWarTeamMember(LobbyLogin login)
    {
        LoginId = login.loginId;
        Name = login.FullPersonName;
        Type = login.Person.Type;
        Rank = login.Person.Rank;
        StarsCount = login.Person.StarsCount;
        Rating = login.Person.CurrentRating;
    }

    /// <summary>
    /// Reads fields in the order Serialize writes them: LoginId, Rank, StarsCount, Type as an int,
    /// Name, Rating; changing one side means changing the other.
    /// </summary>
    public GuildWarTeamMember(BitStream stream)
    {
        LoginId = stream.Read<int>();
        Rank = stream.Read<int>();
        StarsCount = stream.Read<int>();
        Type = (PersonType)stream.Read<int>();
        Name = stream.Read<string>();
        Rating = stream.Read<int>();
    }

    public static void Serialize(BitStream stream, object value, params object[] codecOptions)
    {
        GuildWarTeamMember member = (GuildWarTeamMember)value;
        stream.Write<int>(member.LoginId);
        stream.Write<int>(member.Rank);
        stream.Write<int>(member.StarsCount);
        stream.Write<int>((int)member.Type);
        stream.Write<string>(member.Name);
        stream.Write<int>(member.Rating);
    }

    public static object DeSerialize(BitStream stream, params object[] codecOptions)
    {
        // Delegates to the stream constructor so the read order lives in one place.
        return new GuildWarTeamMember(stream);
    }
}
