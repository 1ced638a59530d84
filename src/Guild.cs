/*
 * Guild holds one guild's identity, member snapshots, outgoing invites, incoming join requests,
 * and its gold, split between the chest and war stakes in goldInRate. Any change to stored state
 * sets bChange, which GuildCollection's timer uses to decide what to write back. A JSON form
 * carries members, invites and gold for storage. A uLink BitStream form carries id, names, master,
 * capacity, members and chest gold, but not invites, stakes or rating position.
 */
using System.Collections.Generic;
using Jboy;
using uLink;
using Assets.Scripts.Utils.Common;
using Assets.Scripts.CommonServerData.Entries;

class Guild
{
    public int RankId = 2;
    public int GuildId;
    /// <summary>
    /// bDelete is set by GuildCollection.DeleteGuild; bChange marks unsaved changes and is cleared
    /// by GuildCollection.SaveGuild.
    /// </summary>
    public bool bDelete;
    public bool bChange;
    public string Name;
    public string Abbreviation;
    public int MasterLoginId;
    public Dictionary<int, LoginGuild> loginGuilds = new Dictionary<int, LoginGuild>();
    public HashSet<int> invites = new HashSet<int>();
    public Dictionary<int, LoginGuild> selfInvites = new Dictionary<int, LoginGuild>();

    /// <summary>
    /// Taken from configuration when the object is built. JSON does not store it, so loaded guilds
    /// use the current setting, while the BitStream constructor overwrites it from the stream.
    /// </summary>
    public int MaxMembers = RemoteXmlConfig.GuildMaxMembers;

    /// <summary>
    /// Backing field for goldInChest; writes should go through the property so that changes set
    /// bChange.
    /// </summary>
    private int m_goldInChest;
    /// <summary>
    /// Gold staked in running wars; GuildCollection's loader returns it to the chest.
    /// </summary>
    public int goldInRate;
    public int RatingPosition;
    public bool InBattle;

    private Guild() { }
    /// <summary>
    /// Starts a guild led by login with 1000 chest gold. GuildId stays 0 until
    /// GuildCollection.CreateGuild assigns it, which must happen before AddMember.
    /// </summary>
    public Guild(LobbyLogin login, string name, string abbreviation)
    {
        MasterLoginId = login.loginId;
        Name = name;
        Abbreviation = abbreviation;
        bChange = true;
        goldInChest = 1000;
    }

    /// <summary>
    /// Reads fields in exactly the order Serialize writes them, so any change to one must be
    /// mirrored in the other. Members arrive as a count followed by that many pairs of login id and
    /// LoginGuild.
    /// </summary>
    public Guild(BitStream stream, params object[] codecOptions)
    {
        RankId = stream.Read<int>();
        GuildId = stream.Read<int>();
        Name = stream.Read<string>();
        Abbreviation = stream.Read<string>();
        MasterLoginId = stream.Read<int>();

        MaxMembers = stream.Read<int>();

        int countLoginGuild = stream.Read<int>();
        for (int i = 0; i < countLoginGuild; i++)
        {
            int loginId = stream.Read<int>();
            LoginGuild lg = (LoginGuild)LoginGuild.DeSerialize(stream, codecOptions);
            loginGuilds[loginId] = lg;
        }

        goldInChest = stream.Read<int>();
    }

    public int goldInChest
    {
        get { return m_goldInChest; }
        // Only a real change sets bChange, so assigning the same value does not cause a save.
        set
        {
            if (m_goldInChest != value)
            {
                m_goldInChest = value;
                bChange = true;
            }
        }
    }

    public int getTax()
    {
        return 100;
    }

    /// <summary>
    /// Moves one war stake from the chest into goldInRate; the balance test lives in CanDoRate and
    /// is not repeated here. Example: stake 50, chest 300 becomes 250, goldInRate 0 becomes 50.
    /// </summary>
    public void DoRate()
    {
        goldInChest -= RemoteXmlConfig.GuildWarRate;
        goldInRate += RemoteXmlConfig.GuildWarRate;
        bChange = true;
    }

    public bool CanDoRate()
    {
        return goldInChest >= RemoteXmlConfig.GuildWarRate;
    }

    /// <summary>
    /// Null returns the stake, true returns it doubled, false returns nothing. The stake is taken
    /// out of goldInRate in every case. Example: stake 50, win gives chest +100.
    /// </summary>
    public void StopWar(bool? win)
    {
        goldInRate -= RemoteXmlConfig.GuildWarRate;
        bChange = true;
        if (!win.HasValue)
        {
            goldInChest += RemoteXmlConfig.GuildWarRate;
        }
        else if (win.Value)
        {
            goldInChest += RemoteXmlConfig.GuildWarRate * 2;
        }
    }

    /// <summary>
    /// A full guild returns at once. Otherwise the member is added only if lg's id is new, and
    /// GuildCollection.AddGuildMember drops the login's invites and join request from the
    /// collection indexes before mapping it to this guild. The one-argument overload builds lg from
    /// login, so both ids agree there.
    /// </summary>
    public void AddMember(LobbyLogin login, LoginGuild lg)
    {
        if (!CanInvitable) return;
        if (!loginGuilds.ContainsKey(lg.loginId))
        {
            GuildCollection.Instance.AddGuildMember(login.loginId, GuildId);
            loginGuilds.Add(login.loginId, lg);
            login.GuildId = GuildId;
            login.personAbbreviation = Abbreviation;
            login.bChange = true;
            bChange = true;
        }

        invites.Remove(login.loginId);
        selfInvites.Remove(login.loginId);

        // Reaching capacity drops all pending invites and requests. Example: MaxMembers 30 with 29
        // members; the new member makes 30, CanInvitable turns false and both sets are cleared.
        if (!CanInvitable)
        {
            invites.Clear();
            selfInvites.Clear();
        }

        ServerLobbyManager.Instance.UpdateLoginRating(login);
    }

    public void AddMember(LobbyLogin login)
    {
        AddMember(login, new LoginGuild(login));
    }

    public static void LobbyLoginRegisterJSONCodec()
    {
        Json.AddCodec<Guild>(JsonDeserializer, JsonSerializer);
    }

    /// <summary>
    /// GuildId is not in the JSON; the loader takes it from the storage key. bStartGold defaults to
    /// true, so a record without StartGold gets 1000 extra chest gold, e.g. GoldInChest 200 loads
    /// as 1200. JsonSerializer always writes StartGold false, so records it writes get no bonus on
    /// the next load.
    /// </summary>
    public static object JsonDeserializer(JsonReader reader)
    {
        bool bStartGold = true;
        Guild g = new Guild();
        reader.ReadObjectStart();
        string propName;
        while (reader.TryReadPropertyName(out propName))
        {
            switch (propName)
            {
                case "Name":
                    g.Name = reader.ReadString();
                    break;
                case "MasterId":
                    g.MasterLoginId = (int)reader.ReadNumber();
                    break;
                case "Abbreviation":
                    g.Abbreviation = reader.ReadString();
                    break;
                case "Members":
                    reader.ReadArrayStart();
                    while (!reader.TryReadArrayEnd())
                    {
                        LoginGuild lg = LoginGuild.JsonDeSerialize(reader);
                        // Members are keyed by the id inside each entry; a repeated id keeps the
                        // last entry.
                        g.loginGuilds[lg.loginId] = lg;
                    }
                    break;
                case "Invites":
                    g.invites = new HashSet<int>(XmlUtils.ConvertToList(reader.ReadString()));
                    break;
                case "SelfInvitMembers":
                    reader.ReadArrayStart();
                    while (!reader.TryReadArrayEnd())
                    {
                        LoginGuild lg = LoginGuild.JsonDeSerialize(reader);
                        g.selfInvites[lg.loginId] = lg;
                    }
                    break;
                case "GoldInChest":
                    g.goldInChest = (int)reader.ReadNumber();
                    break;
                case "GoldInRate":
                    g.goldInRate = (int)reader.ReadNumber();
                    break;
                case "StartGold":
                    bStartGold = reader.ReadBoolean();
                    break;
                case "RatingPosition":
                    g.RatingPosition = (int)reader.ReadNumber();
                    break;
                default:
                    JsonHelper.IdleReadProperty(propName, reader);
                    break;
            }
        }
        reader.ReadObjectEnd();
        if (bStartGold)
        {
            g.goldInChest += 1000;
        }
        return g;
    }

    /// <summary>
    /// GuildId, MaxMembers, InBattle and bDelete are not written.
    /// </summary>
    public static void JsonSerializer(JsonWriter writer, object o)
    {
        Guild g = (Guild)o;
        writer.WriteObjectStart();

        writer.WritePropertyName("Name");
        writer.WriteString(g.Name);

        writer.WritePropertyName("MasterId");
        writer.WriteNumber(g.MasterLoginId);

        writer.WritePropertyName("Abbreviation");
        writer.WriteString(g.Abbreviation);

        writer.WritePropertyName("Members");
        writer.WriteArrayStart();
        foreach (LoginGuild lg in g.loginGuilds.Values)
        {
            LoginGuild.JsonSerialize(writer, lg);
        }
        writer.WriteArrayEnd();

        writer.WritePropertyName("Invites");
        writer.WriteString(XmlUtils.ConvertToString(new List<int>(g.invites)));

        writer.WritePropertyName("SelfInvitMembers");
        writer.WriteArrayStart();
        foreach (LoginGuild lg in g.selfInvites.Values)
        {
            LoginGuild.JsonSerialize(writer, lg);
        }
        writer.WriteArrayEnd();

        writer.WritePropertyName("GoldInChest");
        writer.WriteNumber(g.goldInChest);

        writer.WritePropertyName("GoldInRate");
        writer.WriteNumber(g.goldInRate);

        writer.WritePropertyName("StartGold");
        writer.WriteBoolean(false);

        writer.WritePropertyName("RatingPosition");
        writer.WriteNumber(g.RatingPosition);

        writer.WriteObjectEnd();
    }

    /// <summary>
    /// Each member snapshot is refreshed from its live login while being written, see
    /// LoginGuild.Serialize.
    /// </summary>
    static public void Serialize(BitStream stream, object value, params object[] codecOptions)
    {
        Guild g = (Guild)value;

        stream.Write<int>(g.RankId);
        stream.Write<int>(g.GuildId);
        stream.Write<string>(g.Name);
        stream.Write<string>(g.Abbreviation);
        stream.Write<int>(g.MasterLoginId);

        stream.Write<int>(g.MaxMembers);

        stream.Write<int>(g.loginGuilds.Count);
        foreach (var loginGuild in g.loginGuilds)
        {
            stream.Write<int>(loginGuild.Key);
            LoginGuild.Serialize(stream, loginGuild.Value, codecOptions);
        }

        stream.Write<int>(g.goldInChest);
    }

    static public object DeSerialize(BitStream stream, params object[] codecOptions)
    {
        return new Guild(stream, codecOptions);
    }

    /// <summary>
    /// Records the invite here and in the collection's per-login index that ExistInvites and
    /// AddGuildMember read.
    /// </summary>
    internal void InviteMember(int loginId)
    {
        GuildCollection.Instance.AddGuildInvites(loginId, GuildId);
        invites.Add(loginId);
        bChange = true;
    }

    public bool CanInvitable
    {
        get
        {
            return loginGuilds.Count < MaxMembers;
        }
    }

    /// <summary>
    /// True when the chest can cover another stake or a battle is running; this decides who pays
    /// the daily tax in GuildCollection.OnTimer.
    /// </summary>
    public bool ActiveWar
    {
        get
        {
            return CanDoRate() || InBattle;
        }
    }
}
