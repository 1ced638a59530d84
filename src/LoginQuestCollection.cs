/*
 * Holds a login's set of quests together with their creation time and a new flag. It builds fresh
 * sets from the quest builder and converts a set to and from a binary network stream and JSON. The
 * binary form carries the creation time and the quests, while the JSON form carries the formatted
 * time, the quests and IsNew. Init, Remove and the completion queries loop over the quests and
 * forward to each one. A caller therefore attaches every quest to a battle with Init and detaches
 * them all with Remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.CommonServerData;
using uLink;
using Jboy;

internal class LoginQuestCollection
{
    /// <summary>
    /// Initial capacity 3, one per tier drawn in GetNewQuests; both factories replace this list
    /// with their own.
    /// </summary>
    public List<IQuest> quests = new List<IQuest>(3);
    /// <summary>
    /// Day comes before month; the writer and the reader use this same pattern, so a value
    /// round-trips through JSON.
    /// </summary>
    const string QuestDateTimeFormatInfo = "yyyy-dd-MM HH:mm:ss";
    /// <summary>
    /// Set by both factories; it is not part of the binary stream, so DeSerialize leaves it false.
    /// </summary>
    public bool IsNew;
    /// <summary>
    /// MinValue marks an unset time, and JsonSerialize omits the property in that case.
    /// </summary>
    public DateTime CreateTime = DateTime.MinValue;

    #region ChangeLogic
    static Dictionary<string, int> rz;

    public static LoginQuestCollection GetNewQuests(ServerDataCollections database, DateTime CreateTime)
    {
        List<IQuest> quests = new List<IQuest>();

        // One random quest per tier; a tier that yields null is skipped, so the set holds 0 to 3
        // quests.
        var q = database.questBuilder.GetRandomNewQuest(QuestType.Easy);
        if (q != null)
            quests.Add(q);

        q = database.questBuilder.GetRandomNewQuest(QuestType.Hard);
        if (q != null)
            quests.Add(q);

        q = database.questBuilder.GetRandomNewQuest(QuestType.Impossible);
        if (q != null)
            quests.Add(q);

        return new LoginQuestCollection() { quests = quests, CreateTime = CreateTime, IsNew = true };
    }

    public static LoginQuestCollection GetSurvivleQuests(ServerDataCollections database, DateTime CreateTime)
    {
        // Every quest of the Survivle type, used as the builder returns the list.
        List<IQuest> quests = database.questBuilder.GetAllQuests(QuestType.Survivle);
        return new LoginQuestCollection() { quests = quests, CreateTime = CreateTime, IsNew = true };
    }
    #endregion
    internal List<DailyQuest> GetDailyQuestList(LobbyLogin login, ServerDataCollections database)
    {
        List<DailyQuest> dailyQuests = new List<DailyQuest>();

        foreach (var q in quests)
        {
            // Null entries are skipped, so the client list can be shorter than quests.
            if (q == null) continue;

            dailyQuests.Add(q.GetClientDailyQuest(login, database));
        }
        return dailyQuests;
    }

    internal IQuest GetQuestById(int questId)
    {
        foreach (IQuest q in quests)
        {
            // Returns the first quest with that Id, or null if none has it.
            if (q.Id == questId)
                return q;
        }
        return null;
    }

    internal static void Serialize(BitStream stream, LoginQuestCollection loginQuestCollection)
    {
        // Field order here must match DeSerialize: the time as a binary long, then the count, then
        // each quest.
        stream.Write(loginQuestCollection.CreateTime.ToBinary());
        stream.Write(loginQuestCollection.quests.Count);
        foreach (var q in loginQuestCollection.quests)
        {
            QuestBuilder.Serialize(stream, q);
        }
    }

    internal static LoginQuestCollection DeSerialize(BitStream stream)
    {
        LoginQuestCollection loginQuestCollection = new LoginQuestCollection();

        long CreateTimeNew = stream.Read<long>();

        loginQuestCollection.CreateTime = DateTime.FromBinary(CreateTimeNew);

        int count = stream.Read<int>();
        for (int i = 0; i < count; i++)
        {
            var q = QuestBuilder.DeSerialize(stream);
            // Quests that deserialize to null are dropped, so the result may hold fewer than
            // count.
            if (q != null)
                loginQuestCollection.quests.Add(q);
        }
        return loginQuestCollection;
    }

    internal static void JsonSerialize(JsonWriter writer, LoginQuestCollection loginQuestCollection)
    {
        writer.WriteObjectStart();

        if (loginQuestCollection.CreateTime != DateTime.MinValue)
        {
            writer.WritePropertyName("CreateTimeNew"); writer.WriteString(loginQuestCollection.CreateTime.ToString(QuestDateTimeFormatInfo));
        }
        writer.WritePropertyName("Quests"); writer.WriteArrayStart();
        foreach (var q in loginQuestCollection.quests)
        {
            QuestBuilder.JsonSerialize(writer, q);
        }
        writer.WriteArrayEnd();

        writer.WritePropertyName("IsNew"); writer.WriteBoolean(loginQuestCollection.IsNew);

        writer.WriteObjectEnd();
    }

    internal static LoginQuestCollection JsonDeSerialize(JsonReader reader)
    {
        LoginQuestCollection loginQuestCollection = new LoginQuestCollection();

        reader.ReadObjectStart();
        string propertyName;
        while (reader.TryReadPropertyName(out propertyName))
        {
            switch (propertyName)
            {
                case "Quests":
                    reader.TryReadArrayStart();
                    while (!reader.TryReadArrayEnd())
                    {
                        IQuest q = QuestBuilder.JsonDeSerialize(reader);
                        if (q != null) loginQuestCollection.quests.Add(q);
                    }
                    break;
                case "CreateTime":
                    // The CreateTime property is read only to move the reader past it; its value
                    // is discarded.
                    string createTimeString = reader.ReadString();
                    break;
                case "CreateTimeNew":
                    string createTimeString2 = reader.ReadString();
                    // A time that does not parse with the day-month pattern falls back to
                    // MinValue.
                    if (!DateTime.TryParseExact(createTimeString2, QuestDateTimeFormatInfo, null, System.Globalization.DateTimeStyles.None, out loginQuestCollection.CreateTime))
                        loginQuestCollection.CreateTime = DateTime.MinValue;
                    break;
                case "IsNew":
                    loginQuestCollection.IsNew = reader.ReadBoolean();
                    break;
                default:
                    // Unknown properties are skipped so the reader stays on the next property
                    // name.
                    JsonHelper.IdleReadProperty(propertyName, reader);
                    break;

            }
        }
        reader.ReadObjectEnd();



        return loginQuestCollection;
    }

    internal void Init(ServerPersonBehaviour spb, GameType gType)
    {
        foreach (IQuest q in this.quests)
        {
            q.Init(spb, gType);
        }
    }

    internal bool ExistCompleteQuest()
    {
        foreach (IQuest q in this.quests)
        {
            // Returns true as soon as any quest reports Complete; an empty set gives false.
            if (q.Complete)
                return true;
        }
        return false;
    }

    internal int GetCompleteCount()
    {
        int r = 0;
        foreach (IQuest q in this.quests)
        {
            if (q.Complete)
                r++;
        }
        return r;
    }

    internal void Remove()
    {
        foreach (IQuest q in this.quests)
        {
            // Detaches each quest from the instance events it subscribed to in Init.
            q.Remove();
        }
    }
}
