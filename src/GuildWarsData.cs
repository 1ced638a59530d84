/*
 * Turns guild-war and lobby-group state into uLink BitStream messages and rebuilds it on the
 * receiving side. Each class has a server constructor that fills fields from live objects such as
 * GuildWarsManager groups, GuildCollection and LoginCollections. A static Serialize writes those
 * fields in a fixed order, and DeSerialize reads them back through a stream constructor in the
 * same order. List-holding classes write an int count and then each element through the element's
 * own Serialize. The write order and the read order must match exactly, or every later value in
 * the stream is misread.
 */
using Assets.Scripts.CommonServerData.Entries;
using System.Collections.Generic;

using uLink;

/// <summary>
/// Describes one side of a guild war: the group's ids, a snapshot of its guild, the war settings
/// and one GuildWarTeamMember per login in the group.
/// </summary>
internal class GuildWarTeamInfo
{
    // Конструктор для использования на сервере
    public GuildWarTeamInfo(GuildWarsManager.GuildWarGroup group)
    {
        GroupId = group.GroupId;
        GuildId = group.GuildId;
        LeaderId = group.LeaderLoginId;
        // The guild is looked up by id, so the name, rank, member count and gold are copied at
        // construction time and do not follow later changes to the guild.
        Guild guild = GuildCollection.Instance.GetGuildById(GuildId);
        guildName = guild.Name;
        guildRankId = guild.RankId;
        // This is the size of the whole guild's login list, not of the war group, which is held
        // separately in members.
        guildMembersCount = guild.loginGuilds.Count;
        guildGold = guild.goldInChest;
        // The war settings battletime, killsLimit, commandStake and winnerReward are not set here;
        // they keep their field initializer values from RemoteXmlConfig.
        for (int i = 0; i < group.loginIds.Count; i++)
        {
            LobbyLogin login = LoginCollections.GetLoginById(group.loginIds[i]);
            members.Add(new GuildWarTeamMember(login));
        }
    }

    // Конструктор для использования при десериализации потока байтов
    public GuildWarTeamInfo(uLink.BitStream stream, params object[] codecOptions)
    {
        // Field initializers run first, and then every value read here overwrites them, so the
        // sender's settings win over the local RemoteXmlConfig.
        GroupId = stream.Read<int>();
        GuildId = stream.Read<int>();
        LeaderId = stream.Read<int>();

        guildName = stream.Read<string>();
        guildRankId = stream.Read<int>();
        guildMembersCount = stream.Read<int>();
        guildGold = stream.Read<int>();

        battletime = stream.Read<int>();
        killsLimit = stream.Read<int>();
        commandStake = stream.Read<int>();
        winnerReward = stream.Read<int>();

        // The member count comes before the members themselves; it tells the loop how many
        // GuildWarTeamMember records follow in the stream.
        int membersCount = stream.Read<int>();


        for (int i = 0; i < membersCount; i++)
        {
            GuildWarTeamMember info = GuildWarTeamMember.DeSerialize(stream, codecOptions) as GuildWarTeamMember;
            members.Add(info);
        }
    }

    internal int GroupId = -1;
    internal int GuildId = -1;
    internal int LeaderId = -1;


    internal string guildName = string.Empty;

    internal int guildRankId = -1;

    internal int guildMembersCount = 0;
    internal int guildGold = 0;
    internal List<GuildWarTeamMember> members = new List<GuildWarTeamMember>();

    internal int battletime = RemoteXmlConfig.GuildModeTimeSec;
    internal int killsLimit = RemoteXmlConfig.MaxGuildWarDeath;

    internal int commandStake = RemoteXmlConfig.GuildWarRate;

    /// <summary>
    /// The reward is twice the stake. For example, a GuildWarRate of 100 gives commandStake 100 and
    /// winnerReward 200.
    /// </summary>
    internal int winnerReward = 2 * RemoteXmlConfig.GuildWarRate;

    // Метод сериализации
    public static void Serialize(uLink.BitStream stream, object value, params object[] codecOptions)
    {
        GuildWarTeamInfo info = (GuildWarTeamInfo)value;

        stream.Write(info.GroupId);
        stream.Write(info.GuildId);
        stream.Write(info.LeaderId);

        stream.Write(info.guildName);
        stream.Write(info.guildRankId);
        stream.Write(info.guildMembersCount);
        stream.Write(info.guildGold);

        stream.Write(info.battletime);
        stream.Write(info.killsLimit);
        stream.Write(info.commandStake);
        stream.Write(info.winnerReward);

        // Writing Count first lets the reading constructor know how many member records to read.
        stream.Write(info.members.Count);

        for (int i = 0; i < info.members.Count; i++)
        {
            GuildWarTeamMember.Serialize(stream, info.members[i], codecOptions);
        }
    }

    // Метод десериализации
    public static object DeSerialize(uLink.BitStream stream, params object[] codecOptions)
    {
        // codecOptions is not passed on here, so the stream constructor and the member
        // deserialization receive an empty params array.
        return new GuildWarTeamInfo(stream);
    }
}

/// <summary>
/// Describes one other group as the requesting group sees it: its id, its guild name and the
/// challenge status between the two groups.
/// </summary>
internal class GuildWarGroupinfo
{
    public int GroupId;
    public string GuildName; // название второй группы (в описании, соответственно, приглашается название первой)
    public GuildChallengeStatus status;

    // Конструктор для использования на сервере
    public GuildWarGroupinfo(GuildWarsManager.GuildWarGroup group, GuildChallengeStatus challengeStatus)
    {
        GroupId = group.GroupId;
        GuildName = group.guildName;
        status = challengeStatus;
    }

    // Конструктор для использования при десериализации потока байтов
    public GuildWarGroupinfo(uLink.BitStream stream)
    {
        GroupId = stream.Read<int>();
        GuildName = stream.Read<string>();
        // The enum travels as an int, so both sides must give GuildChallengeStatus the same
        // numeric values.
        status = (GuildChallengeStatus)stream.Read<int>();

    }

    // Метод сериализации
    public static void Serialize(uLink.BitStream stream, object value, params object[] codecOptions)
    {
        GuildWarGroupinfo info = (GuildWarGroupinfo)value;

        stream.Write(info.GroupId);
        stream.Write(info.GuildName);
        stream.Write((int)info.status);
    }

    // Метод десериализации
    public static object DeSerialize(uLink.BitStream stream, params object[] codecOptions)
    {
        return new GuildWarGroupinfo(stream);
    }
}

/// <summary>
/// Lists the groups that the requesting group can see in the guild-war lobby, each with its
/// challenge status.
/// </summary>
internal class GuildWarGroupsInfos
{
    public List<GuildWarGroupinfo> items = new List<GuildWarGroupinfo>();

    // Конструктор для использования на сервере
    public GuildWarGroupsInfos(GuildWarsManager guildWarsManager, GuildWarsManager.GuildWarGroup group) // group - кто запрашивает
    {
        List<GuildWarsManager.GuildWarGroup> groups = guildWarsManager.GuildWarGroups;
        for (int i = 0; i < groups.Count; i++)
        {
            // Groups from the requester's own guild are skipped, including the requester's own
            // group. With groups from guilds A, A and B and a requester in guild A, only the guild
            // B group is added.
            if (groups[i].GuildId != group.GuildId)  // groups[i] - кто приглашается
            {
                // The status is looked up with the requester's id first and the other group's id
                // second, so it describes the requester's relation to that group.
                items.Add(new GuildWarGroupinfo(groups[i], guildWarsManager.GetStatus(group.GroupId, groups[i].GroupId)));
            }
        }
    }

    // Конструктор для использования при десериализации потока байтов
    public GuildWarGroupsInfos(uLink.BitStream stream, params object[] codecOptions)
    {
        // A count of 0 leaves items empty.
        int count = stream.Read<int>();
        for (int i = 0; i < count; i++)
        {
            GuildWarGroupinfo info = GuildWarGroupinfo.DeSerialize(stream, codecOptions) as GuildWarGroupinfo;
            items.Add(info);
        }
    }

    // Метод сериализации
    public static void Serialize(uLink.BitStream stream, object value, params object[] codecOptions)
    {
        GuildWarGroupsInfos infos = (GuildWarGroupsInfos)value;
        stream.Write(infos.items.Count);
        for (int i = 0; i < infos.items.Count; i++)
        {
            GuildWarGroupinfo.Serialize(stream, infos.items[i], codecOptions);
        }
    }

    // Метод десериализации
    public static object DeSerialize(uLink.BitStream stream, params object[] codecOptions)
    {
        return new GuildWarGroupsInfos(stream);
    }
}

/// <summary>
/// Describes one player in a group for display: name, rank, stars, person type, ready flag, login
/// id and current rating.
/// </summary>
internal class PersonInGroupInfo
{
    public string name;
    public int rank;
    public int starscount;
    public PersonType personType;
    public bool bReady;
    public int loginId;
    public int rating;

    // Конструктор для использования на сервере
    public PersonInGroupInfo(LobbyLogin login, bool ready)
    {
        // All values except the ready flag come from the login's LobbyPerson at construction time.
        LobbyPerson person = login.Person;
        name = login.FullPersonName;
        rank = person.Rank;
        starscount = person.StarsCount;
        personType = person.Type;
        bReady = ready;
        loginId = login.loginId;
        rating = person.CurrentRating;
    }

    // Конструктор для использования при десериализации потока байтов
    public PersonInGroupInfo(uLink.BitStream stream, params object[] codecOptions)
    {
        name = stream.Read<string>();
        rank = stream.Read<int>();
        starscount = stream.Read<int>();
        // PersonType is sent as an int and cast back, so its numeric values must match on both
        // sides.
        personType = (PersonType)stream.Read<int>();
        bReady = stream.Read<bool>();
        loginId = stream.Read<int>();
        rating = stream.Read<int>();
    }

    // Метод сериализации
    public static void Serialize(uLink.BitStream stream, object value, params object[] codecOptions)
    {
        PersonInGroupInfo info = (PersonInGroupInfo)value;

        stream.Write(info.name);
        stream.Write(info.rank);
        stream.Write(info.starscount);
        stream.Write((int)info.personType);
        stream.Write(info.bReady);
        stream.Write(info.loginId);
        stream.Write(info.rating);
    }

    // Метод десериализации
    public static object DeSerialize(uLink.BitStream stream, params object[] codecOptions)
    {
        return new PersonInGroupInfo(stream, codecOptions);
    }
}

/// <summary>
/// Builds the member list of a group, marking each login as ready or not.
/// </summary>
internal class PersonsGroupInfo
{
    public List<PersonInGroupInfo> personList = new List<PersonInGroupInfo>();

    // Конструктор для использования на сервере
    public PersonsGroupInfo(List<int> loginIds, List<int> readyLoginsIds)
    {
        // Entries keep the order of loginIds, and a login that appears twice in loginIds produces
        // two entries.
        for (int i = 0; i < loginIds.Count; i++)
        {
            LobbyLogin login = LoginCollections.GetLoginById(loginIds[i]);
            // A login counts as ready only if its id is also in readyLoginsIds. Ids that appear
            // only in readyLoginsIds are ignored.
            personList.Add(new PersonInGroupInfo(login, readyLoginsIds.Contains(loginIds[i])));
        }
    }

    // Конструктор для использования при десериализации потока байтов
    public PersonsGroupInfo(uLink.BitStream stream, params object[] codecOptions)
    {
        int count = stream.Read<int>();
        for (int i = 0; i < count; i++)
        {
            personList.Add(PersonInGroupInfo.DeSerialize(stream, codecOptions) as PersonInGroupInfo);
        }
    }

    // Метод сериализации
    public static void Serialize(uLink.BitStream stream, object value, params object[] codecOptions)
    {
        PersonsGroupInfo info = (PersonsGroupInfo)value;
        // The count is written before the entries so the stream constructor knows how many
        // PersonInGroupInfo records to read.
        stream.Write(info.personList.Count);
        for (int i = 0; i < info.personList.Count; i++)
        {
            PersonInGroupInfo.Serialize(stream, info.personList[i], codecOptions);
        }
    }

    // Метод десериализации
    public static object DeSerialize(uLink.BitStream stream, params object[] codecOptions)
    {
        return new PersonsGroupInfo(stream, codecOptions);
    }
}
