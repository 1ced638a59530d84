/*
 * Loads quest prototypes from XML, hands out clones of them, and converts quests to and from JSON
 * and bit streams. LoadXML maps each child element name to a quest subclass and indexes the result
 * both by id and by quest type. GetRandomNewQuest, GetAllQuests and GetCloneById return clones, so
 * changing a quest's progress leaves the prototypes untouched. Serialization stores only the id,
 * the progress and, in JSON, the reward flag. Deserialization rebuilds a quest by cloning the
 * prototype with that id through the shared instance, so LoadXML must have run before anything is
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.CommonServerData.Entries;
using Jboy;
using uLink;

internal class QuestBuilder
{
    private static Dictionary<string, int> sd;
    private static Dictionary<string, int> se;
    /// <summary>
    /// Prototypes keyed by quest id; ids must be unique, since Dictionary.Add throws on a repeated
    /// key.
    /// </summary>
    private Dictionary<int, IQuest> qId_questPrototipes = new Dictionary<int, IQuest>();
    /// <summary>
    /// Prototypes grouped by the integer value of their quest type.
    /// </summary>
    private Dictionary<int, List<IQuest>> qType_questPrototipes = new Dictionary<int, List<IQuest>>();

    public QuestBuilder()
    {
    }

    public static QuestBuilder instance = new QuestBuilder();

    public IQuest GetRandomNewQuest(QuestType type)
    {
        List<IQuest> list;
        if (this.qType_questPrototipes.TryGetValue((int)type, out list))
        {
            // Unity's integer Range excludes its upper bound, so any index from 0 to Count-1 can
            // be picked; a list built by LoadXML always holds at least one entry.
            int num = UnityEngine.Random.Range(0, list.Count);
            IQuest quest = list[num];
            return quest.Clone();
        }
        // Null when no prototype of that type was loaded.
        return null;
    }

    internal List<IQuest> GetAllQuests(QuestType type)
    {
        List<IQuest> quests = new List<IQuest>();
        List<IQuest> list;
        if (this.qType_questPrototipes.TryGetValue((int)type, out list))
        {
            foreach (IQuest quest in list)
            {
                quests.Add(quest.Clone());
            }
        }
        return quests;
    }

    private IQuest GetQuest(XmlNode node)
    {
        // Matching is on the exact, case-sensitive element name; an unknown element yields null
        // and is skipped by LoadXML.
        switch (node.Name)
        {
            case "KillWithoutDeathsExtra":
                return new KillWithoutDeathsExtraQuest(node);
            case "Kill":
                return new KillQuest(node);
            case "FinalPlace":
                return new FinalPlaceQuest(node);
            case "KillByClass":
                return new KillByClass(node);
            case "KillWithoutDeaths":
                return new KillWithoutDeathsQuest(node);
            case "KillKiller":
                return new KillKillerQuest(node);
            case "SpeedKill":
                return new SpeedKillQuest(node);
            case "KillFirstInBattle":
                return new KillFirstInBattleQuest(node);
            case "NeverDie":
                return new NeverDieQuest(node);
            case "NeverDieInTime":
                return new NeverDieInTimeQuest(node);
            case "TeamWin":
                return new TeamWinQuest(node);
            case "FinalPlaceUseBird":
                return new FinalPlaceUseBirdQuest(node);
            case "SurvivleKill":
                return new SurvivleKill(node);

            default:
                return null;
        }
    }

    internal void LoadXML(XmlNode node)
    {
        // Clearing first makes a reload replace the previous set instead of adding to it.
        this.qType_questPrototipes.Clear();
        this.qId_questPrototipes.Clear();
        foreach (XmlNode node2 in node.ChildNodes)
        {
            IQuest quest = this.GetQuest(node2);
            if (quest != null)
            {
                // A repeated Id throws here, leaving the maps holding only the quests read before
                // it.
                this.qId_questPrototipes.Add(quest.Id, quest);
                List<IQuest> list;
                if (!this.qType_questPrototipes.TryGetValue((int)quest.questType, out list))
                {
                    list = new List<IQuest>();
                    this.qType_questPrototipes[(int)quest.questType] = list;
                }
                list.Add(quest);
            }
        }
    }

    public static void JsonSerialize(JsonWriter writer, IQuest quest)
    {
        // A null quest writes nothing, not even an empty object.
        if (quest == null)
        {
            return;
        }
        writer.WriteObjectStart();
        writer.WritePropertyName("QuestId");
        writer.WriteNumber((double)quest.Id);
        writer.WritePropertyName("Progress");
        writer.WriteNumber((double)quest.progress);
        writer.WritePropertyName("RewardIsTaken");
        writer.WriteBoolean(quest.RewardIsTaken);
        writer.WriteObjectEnd();
    }

    /// <summary>
    /// Writes the id and then the progress, the order DeSerialize reads them back in; the reward
    /// flag is not included, and a null quest writes nothing.
    /// </summary>
    public static void Serialize(BitStream stream, IQuest quest)
    {
        if (quest == null)
            return;
        stream.Write<int>(quest.Id);
        stream.Write<int>(quest.progress);
    }

    /// <summary>
    /// Both ints are always read, even for an unknown id, so the stream stays aligned; an unknown
    /// id returns null.
    /// </summary>
    public static IQuest DeSerialize(BitStream stream)
    {
        IQuest quest = null;
        int questId = stream.Read<int>();
        int newProgress = stream.Read<int>();
        quest = instance.GetCloneById(questId);
        if (quest == null)
            return null;
        quest.progress = newProgress;
        return quest;
    }

    public IQuest GetCloneById(int id)
    {
        IQuest quest = null;
        // Reads the static instance's map rather than this object's, so every QuestBuilder hands
        // out the shared prototypes.
        if (instance.qId_questPrototipes.TryGetValue(id, out quest))
        {
            return quest.Clone();
        }
        return null;
    }

    public static IQuest JsonDeSerialize(JsonReader reader)
    {
        IQuest quest = null;
        reader.ReadObjectStart();
        string str;
        // Properties are applied in the order they appear: Progress and RewardIsTaken take effect
        // only if a matching QuestId came before them; otherwise they are read and dropped.
        // Unknown properties are skipped through JsonHelper.
        while (reader.TryReadPropertyName(out str))
        {
            switch (str)
            {
                case "QuestId":
                    {
                        int id = (int)reader.ReadNumber();
                        quest = instance.GetCloneById(id);
                        break;
                    }
                case "Progress":
                    {
                        int prog = (int)reader.ReadNumber();
                        if (quest != null) quest.progress = prog;
                        break;
                    }
                case "RewardIsTaken":
                    {
                        bool reward = reader.ReadBoolean();
                        if (quest != null) quest.RewardIsTaken = reward;
                        break;
                    }
                default:
                    {
                        JsonHelper.IdleReadProperty(str, reader);
                        break;
                    }
            }
        }
        reader.ReadObjectEnd();
        // Null when QuestId was missing or did not match a prototype.
        return quest;
    }
}
