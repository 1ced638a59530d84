/*
 * Carries guild rating tables as row and list types. Each row type can be built from a Hashtable,
 * a socket command or a uLink BitStream. Each list registers a BitStreamCodec whose Serialize and
 * DeSerialize must write and read fields in the same order. GuildRatingList holds any number of
 * guild rows prefixed by a count, while PlayerGuildRatingList carries rows with a position field
 * and is read back as exactly six rows.
 */
using System.Collections;
using System.Collections.Generic;
using Jalvivio.Utils.Sockets;
using uLink;
using System;
using Assets.Scripts.CommonServerData.Entries;

/// <summary>
/// One guild's row: name, rank, kill and death counts, efficiency, score, then wins, looses, draw
/// and gwEfficiency.
/// </summary>
class GuildRatingInfo
{
    public string name;
    public int rank;
    public int kill;
    public int death;
    public int efficiency;
    public int score;
    public int wins;
    public int looses;
    public int draw;
    public int gwEfficiency;

    public GuildRatingInfo(string name, int rank, int kill, int death, int efficiency, int score, int wins, int looses, int draw, int gwEfficiency)
    {
            this.name = name;
            this.rank = rank;
            this.kill = kill;
            this.death = death;
            this.efficiency = efficiency;
            this.score = score;

            this.wins = wins;
            this.looses = looses;
            this.draw = draw;
            this.gwEfficiency = gwEfficiency;
    }
    /// <summary>
    /// Fills only keys present in the table, so a missing key leaves null or 0. Each value goes
    /// through ToString and Convert.ToInt32, so both 12 and "12" parse, while a non-numeric string
    /// throws FormatException. gwEfficiency comes from the gw_efficiency key.
    /// </summary>
    public GuildRatingInfo(Hashtable source)
    {
        if (source["name"] != null)
        {
            this.name = source["name"].ToString();
        }
        if (source["rank"] != null)
        {
            this.rank = System.Convert.ToInt32(source["rank"].ToString());
        }
        if (source["kill"] != null)
        {
            this.kill = System.Convert.ToInt32(source["kill"].ToString());
        }
        if (source["death"] != null)
        {
            this.death = System.Convert.ToInt32(source["death"].ToString());
        }
        if (source["efficiency"] != null)
        {
            this.efficiency = System.Convert.ToInt32(source["efficiency"].ToString());
        }
        if (source["score"] != null)
        {
            this.score = System.Convert.ToInt32(source["score"].ToString());
        }

        if (source["wins"] != null)
        {
            this.wins = System.Convert.ToInt32(source["wins"].ToString());
        }
        if (source["looses"] != null)
        {
            this.looses = System.Convert.ToInt32(source["looses"].ToString());
        }
        if (source["draw"] != null)
        {
            this.draw = System.Convert.ToInt32(source["draw"].ToString());
        }
        if (source["gw_efficiency"] != null)
        {
            this.gwEfficiency = System.Convert.ToInt32(source["gw_efficiency"].ToString());
        }
    }

        /// <summary>
        /// Writes the name, then nine ints in declaration order. DeSerialize reads them back in the
        /// same order, so adding a field means changing both methods.
        /// </summary>
        public static void Serialize(BitStream stream, object value, params object[] codecOptions)
        {
            GuildRatingInfo info = (GuildRatingInfo)value;
            stream.Write<string>(info.name);
            stream.Write<int>(info.rank);
            stream.Write<int>(info.kill);
            stream.Write<int>(info.death);
            stream.Write<int>(info.efficiency);
            stream.Write<int>(info.score);

            stream.Write<int>(info.wins);
            stream.Write<int>(info.looses);
            stream.Write<int>(info.draw);
            stream.Write<int>(info.gwEfficiency);
        }

        public static object DeSerialize(BitStream stream, params object[] codecOptions)
        {
            string name = stream.Read<string>();
            int rank = stream.Read<int>();
            int kill = stream.Read<int>();
            int death = stream.Read<int>();
            int efficiency = stream.Read<int>();
            int score = stream.Read<int>();

            int wins = stream.Read<int>();
            int looses = stream.Read<int>();
            int draw = stream.Read<int>();
            int gwEfficiency = stream.Read<int>();

            // Constructor argument order matches the read order; swapping two arguments here would
            // move values between fields with no error.
            return new GuildRatingInfo(name, rank, kill, death, efficiency, score, wins, looses, draw, gwEfficiency);
        }
}


/// <summary>
/// Holds guild rows plus loginId, which stays -1 unless the socket constructor sets it.
/// </summary>
class GuildRatingList
{
    public List<GuildRatingInfo> GuildRating = new List<GuildRatingInfo>();
    public int loginId = -1;

    public GuildRatingList()
    {

    }

    /// <summary>
    /// Reads the login id and a row count, then for each row a name and nine ints, in the same
    /// order that GuildRatingInfo.Serialize uses.
    /// </summary>
    public GuildRatingList(ISocketCommand command)
    {
        loginId = command.NextAsInteger();
        int count = command.NextAsInteger();

        // A count of 0 or less leaves the list empty.
        for (int i = 0; i < count; ++i)
        {
            string name = command.NextAsString();
            int rank = command.NextAsInteger();
            int kill = command.NextAsInteger();
            int death = command.NextAsInteger();
            int efficiency = command.NextAsInteger();
            int score = command.NextAsInteger();

            int wins = command.NextAsInteger();
            int looses = command.NextAsInteger();
            int draw = command.NextAsInteger();
            int gwEfficiency = command.NextAsInteger();

            GuildRating.Add(new GuildRatingInfo(name, rank, kill, death, efficiency, score, wins, looses, draw, gwEfficiency));
        }
    }

    /// <summary>
    /// Registers the codec pair with uLink's BitStreamCodec so this type can be written to and read
    /// from a BitStream.
    /// </summary>
    public static void RegisterBitStreamCodecs()
    {
        BitStreamCodec.Add<GuildRatingList>(new BitStreamCodec.Deserializer(GuildRatingList.DeSerialize), new BitStreamCodec.Serializer(GuildRatingList.Serialize));
    }

    /// <summary>
    /// Writes the row count first, then each row. loginId is not written, so a list read back by
    /// DeSerialize keeps -1.
    /// </summary>
    public static void Serialize(BitStream stream, object value, params object[] codecOptions)
    {
            GuildRatingList list = (GuildRatingList)value;
            stream.Write<int>(list.GuildRating.Count);
            for (int i = 0; i < list.GuildRating.Count; ++i)
            {
                GuildRatingInfo.Serialize(stream, list.GuildRating[i], codecOptions);
            }
    }

    /// <summary>
    /// Reads the count written by Serialize, then that many rows; a count of 0 gives an empty list.
    /// </summary>
    public static object DeSerialize(BitStream stream, params object[] codecOptions)
    {
        int count = stream.Read<int>();
        GuildRatingList tmp = new GuildRatingList();
        for (int i = 0; i < count; ++i)
        {
            tmp.GuildRating.Add(GuildRatingInfo.DeSerialize(stream, codecOptions) as GuildRatingInfo);
        }

        return tmp;
    }
}

/// <summary>
/// A guild row as shown for one player, with a position field in addition to the GuildRatingInfo
/// fields.
/// </summary>
class PlayerGuildRatingInfo
{
    public string name;
    public int rank;
    public int kill;
    public int death;
    public int efficiency;
    public int score;
    public int position;

    public int wins;
    public int looses;
    public int draw;
    public int gwEfficiency;

    /// <summary>
    /// Follows the same parsing rules as GuildRatingInfo's Hashtable constructor, with position
    /// read from its own key.
    /// </summary>
    public PlayerGuildRatingInfo(Hashtable source)
    {
        if (source["name"] != null)
        {
            this.name = source["name"].ToString();
        }
        if (source["rank"] != null)
        {
            this.rank = System.Convert.ToInt32(source["rank"].ToString());
        }
        if (source["kill"] != null)
        {
            this.kill = System.Convert.ToInt32(source["kill"].ToString());
        }
        if (source["death"] != null)
        {
            this.death = System.Convert.ToInt32(source["death"].ToString());
        }
        if (source["efficiency"] != null)
        {
            this.efficiency = System.Convert.ToInt32(source["efficiency"].ToString());
        }
        if (source["score"] != null)
        {
            this.score = System.Convert.ToInt32(source["score"].ToString());
        }
        if (source["position"] != null)
        {
            this.position = System.Convert.ToInt32(source["position"].ToString());
        }

        if (source["wins"] != null)
        {
            this.wins = System.Convert.ToInt32(source["wins"].ToString());
        }
        if (source["looses"] != null)
        {
            this.looses = System.Convert.ToInt32(source["looses"].ToString());
        }
        if (source["draw"] != null)
        {
            this.draw = System.Convert.ToInt32(source["draw"].ToString());
        }
        if (source["gw_efficiency"] != null)
        {
            this.gwEfficiency = System.Convert.ToInt32(source["gw_efficiency"].ToString());
        }
    }

    public PlayerGuildRatingInfo(string name, int rank, int kill, int death, int efficiency, int score, int position, int wins, int looses, int draw, int gwEfficiency)
    {
        this.name = name;
        this.rank = rank;
        this.kill = kill;
        this.death = death;
        this.efficiency = efficiency;
        this.score = score;
        this.position = position;

        this.wins = wins;
        this.looses = looses;
        this.draw = draw;
        this.gwEfficiency = gwEfficiency;
    }

    /// <summary>
    /// Writes twelve values per row: name and eleven ints, with position after score and a
    /// default person type after position.
    /// </summary>
    public static void Serialize(BitStream stream, object value, params object[] codecOptions)
    {
        PlayerGuildRatingInfo info = (PlayerGuildRatingInfo)value;
        stream.Write<string>(info.name);
        stream.Write<int>(info.rank);
        stream.Write<int>(info.kill);
        stream.Write<int>(info.death);
        stream.Write<int>(info.efficiency);
        stream.Write<int>(info.score);
        stream.Write<int>(info.position);
        stream.Write<int>((int)default(PersonType));
        stream.Write<int>(info.wins);
        stream.Write<int>(info.looses);
        stream.Write<int>(info.draw);
        stream.Write<int>(info.gwEfficiency);
    }

    /// <summary>
    /// Reads the twelve values in the order Serialize writes them, including the person type slot
    /// after position.
    /// </summary>
    public static object DeSerialize(BitStream stream, params object[] codecOptions)
    {
        string name = stream.Read<string>();
        int rank = stream.Read<int>();
        int kill = stream.Read<int>();
        int death = stream.Read<int>();
        int efficiency = stream.Read<int>();
        int score = stream.Read<int>();
        int position = stream.Read<int>();
        PersonType personType = (PersonType)stream.Read<int>();

        int wins = stream.Read<int>();
        int looses = stream.Read<int>();
        int draw = stream.Read<int>();
        int gwEfficiency = stream.Read<int>();

        return new PlayerGuildRatingInfo(name, rank, kill, death, efficiency, score, position, wins, looses, draw, gwEfficiency);
    }
}

/// <summary>
/// Holds player guild rating rows; unlike GuildRatingList, it carries no login id.
/// </summary>
class PlayerGuildRatingList
{
    public List<PlayerGuildRatingInfo> GuildRating = new List<PlayerGuildRatingInfo>();

    public PlayerGuildRatingList()
    {
    }

    /// <summary>
    /// Reads a row count, then for each row a name and eleven ints, with a person type between
    /// position and wins.
    /// </summary>
    public PlayerGuildRatingList(ISocketCommand command)
    {
        int count = command.NextAsInteger();

        for (int i = 0; i < count; ++i)
        {
            string name = command.NextAsString();
            int rank = command.NextAsInteger();
            int kill = command.NextAsInteger();
            int death = command.NextAsInteger();
            int efficiency = command.NextAsInteger();
            int score = command.NextAsInteger();
            int position = command.NextAsInteger();
            PersonType personType = (PersonType)command.NextAsInteger();

            int wins = command.NextAsInteger();
            int looses = command.NextAsInteger();
            int draw = command.NextAsInteger();
            int gwEfficiency = command.NextAsInteger();

            GuildRating.Add(new PlayerGuildRatingInfo(name, rank, kill, death, efficiency, score, position, wins, looses, draw, gwEfficiency));
        }
    }
    public static void RegisterBitStreamCodecs()
    {
        BitStreamCodec.Add<PlayerGuildRatingList>(new BitStreamCodec.Deserializer(PlayerGuildRatingList.DeSerialize), new BitStreamCodec.Serializer(PlayerGuildRatingList.Serialize));
    }

    /// <summary>
    /// Writes rows back to back with no count. DeSerialize reads exactly six rows, so the list must
    /// hold six for the stream to line up.
    /// </summary>
    public static void Serialize(BitStream stream, object value, params object[] codecOptions)
    {
        PlayerGuildRatingList list = (PlayerGuildRatingList)value;

        for (int i = 0; i < list.GuildRating.Count; ++i)
        {
            PlayerGuildRatingInfo.Serialize(stream, list.GuildRating[i], codecOptions);
        }
    }

    public static object DeSerialize(BitStream stream, params object[] codecOptions)
    {
        PlayerGuildRatingList tmp = new PlayerGuildRatingList();

        for (int i = 0; i < 6; ++i)
        {
            tmp.GuildRating.Add(PlayerGuildRatingInfo.DeSerialize(stream, codecOptions) as PlayerGuildRatingInfo);
        }

        return tmp;
    }

    /// <summary>
    /// Sets the name of the first six rows. The list must hold at least six, or indexing throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    internal void SetSelfName(string name)
    {
        for (int i = 0; i < 6; ++i)
        {
            GuildRating[i].name = name;
        }
    }
}
