/*
 * Carries one daily quest (type, id, rewards, progress, taken flag and string parameters) and
 * converts it to and from a uLink BitStream. Serialize writes type, id, reward count and rewards,
 * progress, taken, then parameter count and key/value pairs. DeSerialize reads them back in that
 * same order, so any change must be made to both.
 */
using System;
using System.Collections.Generic;
using uLink;
using UnityEngine;

internal class DailyQuest
{
    public QuestType Type;
    public int QuestId;
    public List<Reward> RewardList = new List<Reward>();
    public int Progress;
    public bool Taken;
    public Dictionary<string, string> parameters = new Dictionary<string, string>();

    /// <summary>
    /// Used only by DeSerialize, which relies on the field initializers for empty reward and
    /// parameter lists.
    /// </summary>
    private DailyQuest()
    {
    }

    /// <summary>
    /// The given list is kept as is; Serialize needs it to be non-null to read its Count.
    /// </summary>
    public DailyQuest(QuestType type, int questId, List<Reward> rewardList, int progress, bool taken)
    {
        this.Type = type;
        this.QuestId = questId;
        this.RewardList = rewardList;
        this.Progress = progress;
        this.Taken = taken;
    }

    /// <summary>
    /// The value is cast to DailyQuest, so passing any other type throws InvalidCastException.
    /// </summary>
    public static void Serialize(BitStream stream, object value, params object[] codecOptions)
    {
        DailyQuest dailyQuest = (DailyQuest)value;
        stream.Write<int>((int)dailyQuest.Type);
        stream.Write<int>(dailyQuest.QuestId);
        stream.Write<int>(dailyQuest.RewardList.Count);
        using (List<Reward>.Enumerator enumerator = dailyQuest.RewardList.GetEnumerator())
        {
            while (enumerator.MoveNext())
                enumerator.Current.Serialize(stream);
        }
        stream.Write<int>(dailyQuest.Progress);
        stream.Write<bool>(dailyQuest.Taken);
        stream.Write<int>(dailyQuest.parameters.Count);
        using (Dictionary<string, string>.Enumerator enumerator = dailyQuest.parameters.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, string> current = enumerator.Current;
                stream.Write<string>(current.Key);
                stream.Write<string>(current.Value);
            }
        }
    }

    public static object DeSerialize(BitStream stream, params object[] codecOptions)
    {
        DailyQuest dailyQuest = new DailyQuest();
        dailyQuest.Type = (QuestType)stream.Read<int>();
        dailyQuest.QuestId = stream.Read<int>();
        int rewardCount = stream.Read<int>();
        for (int index = 0; index < rewardCount; ++index)
            dailyQuest.RewardList.Add(new Reward(stream));
        dailyQuest.Progress = stream.Read<int>();
        dailyQuest.Taken = stream.Read<bool>();
        int parameterCount = stream.Read<int>();
        for (int index = 0; index < parameterCount; ++index)
        {
            string key = stream.Read<string>();
            string value = stream.Read<string>();
            // Dictionary.Add throws on a repeated key; a stream produced by Serialize from a
            // dictionary contains none.
            dailyQuest.parameters.Add(key, value);
        }
        return dailyQuest;
    }
}
