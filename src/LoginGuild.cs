/*
 * LoginGuild is a member snapshot kept inside a Guild: login id, person type, rank, stars, display
 * name, rating and an online flag for clients. The BitStream form refreshes the snapshot from the
 * live login while writing. The JSON form stores only id, type, rank, stars and name, so Rating
 * and OnlineForClient are 0 and false after a load.
 */
using Assets.Scripts.CommonServerData.Entries;
using Jboy;
using uLink;

internal class LoginGuild
{
    public int loginId;
    public PersonType PersonType;
    public int RankId;
    public int StarCount;
    public string Name;
    public int Rating;
    public bool OnlineForClient;

    private LoginGuild()
    {
    }

    public LoginGuild(LobbyLogin login)
    {
        loginId = login.loginId;
        PersonType = login.personType;
        RankId = login.Person.Rank;
        StarCount = login.Person.StarsCount;
        Name = login.FullPersonName;
        Rating = login.Person.CurrentRating;
    }

    /// <summary>
    /// Reads fields in the order Serialize writes them; the two must change together.
    /// </summary>
    public LoginGuild(BitStream stream, params object[] codecOptions)
    {
        loginId = stream.Read<int>();
        PersonType = (PersonType)stream.Read<int>();
        RankId = stream.Read<int>();
        StarCount = stream.Read<int>();
        Name = stream.Read<string>();
        OnlineForClient = stream.Read<bool>();
        Rating = stream.Read<int>();
    }

    /// <summary>
    /// When LoginCollections finds the login, the stored values are overwritten with current ones,
    /// so the passed object changes as a side effect. The online flag is computed at write time and
    /// never taken from OnlineForClient.
    /// </summary>
    public static void Serialize(BitStream stream, object value, params object[] codecOptions)
    {
        LoginGuild login = (LoginGuild)value;
        stream.Write<int>(login.loginId);
        var log = LoginCollections.GetLoginById(login.loginId);
        if (log != null)
        {
            login.PersonType = log.personType;
            login.RankId = log.Person.Rank;
            login.StarCount = log.Person.StarsCount;
            login.Name = log.FullPersonName;
            login.Rating = log.Person.CurrentRating;
        }
        stream.Write<int>((int)login.PersonType);
        stream.Write<int>(login.RankId);
        stream.Write<int>(login.StarCount);
        stream.Write<string>(login.Name);
        stream.Write<bool>(LoginCollections.CheckOline(login.loginId));
        stream.Write<int>(login.Rating);
    }

    public static object DeSerialize(BitStream stream, params object[] codecOptions)
    {
        return new LoginGuild(stream, codecOptions);
    }

    public static void JsonSerialize(JsonWriter writer, LoginGuild lg)
    {
        writer.WriteObjectStart();
        writer.WritePropertyName("LoginId");
        writer.WriteNumber(lg.loginId);

        writer.WritePropertyName("PersonType");
        writer.WriteNumber((int)lg.PersonType);

        writer.WritePropertyName("RankId");
        writer.WriteNumber(lg.RankId);

        writer.WritePropertyName("StarCount");
        writer.WriteNumber(lg.StarCount);

        writer.WritePropertyName("Name");
        writer.WriteString(lg.Name);

        writer.WriteObjectEnd();
    }

    public static LoginGuild JsonDeSerialize(JsonReader reader)
    {
        // Starts from the private constructor, so properties absent from the record stay 0 or
        // null.
        LoginGuild result = new LoginGuild();
        reader.ReadObjectStart();
        string propName;
        while (reader.TryReadPropertyName(out propName))
        {
            switch (propName)
            {
                case "LoginId":
                    result.loginId = (int)reader.ReadNumber();
                    break;
                case "PersonType":
                    result.PersonType = (PersonType)(int)reader.ReadNumber();
                    break;
                case "SkillId":
                    // Read into a local and dropped so the reader moves past the value.
                    int SkillId = (int)reader.ReadNumber();
                    break;
                case "RankId":
                    result.RankId = (int)reader.ReadNumber();
                    break;
                case "StarCount":
                    result.StarCount = (int)reader.ReadNumber();
                    break;
                case "Name":
                    result.Name = reader.ReadString();
                    break;
            }
        }
        reader.ReadObjectEnd();
        return result;
    }
}
