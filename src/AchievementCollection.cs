/*
 * Holds a player's achievement progress keyed by achievement id, built from a list of achievement
 * definitions and then filled in from saved JSON or from a uLink BitStream. The definition
 * constructor seeds one zeroed entry per matching achievement. JsonDeSerialize then overlays saved
 * state onto those entries, while DeSerialize builds entries straight from the stream. Both
 * loaders end with Update, which lets each entry reset itself if its reset date has passed.
 * haveNewAchievements is raised when a loaded entry asks for notification and is not cleared here.
 */
using System;
using System.Collections.Generic;
using Jboy;
using uLink;
using Assets.Scripts.CommonServerData.Entries;
using System.Collections;

internal class AchievementCollection
{
    private static string DateTimeFormatInfo = "yyyy-dd-MM HH:mm:ss.fff";
	/// <summary>
	/// Keyed by AchId; a later definition or stream entry with the same id replaces the earlier
	/// one.
	/// </summary>
	public Dictionary<int, PersonAchievement> personAchievements;
	/// <summary>
	/// Set by updateAchievement when a loaded entry has needNotify; nothing in this class sets it
	/// back to false.
	/// </summary>
	public bool haveNewAchievements;

    public AchievementCollection()
    {
        this.personAchievements = new Dictionary<int, PersonAchievement>();
    }
    
    /// <summary>
    /// Keeps only definitions whose requireClass is 0 or equals the given person type, so
    /// achievements of other classes never get an entry. Progress starts at 0 and MaxProgress comes
    /// from the definition's Count.
    /// </summary>
    public AchievementCollection(List<Achievement> list, PersonType type)
    {
        this.personAchievements = new Dictionary<int, PersonAchievement>();
        for (int index = 0; index < list.Count; ++index)
        {
            if ((int)list[index].requireClass == 0 || list[index].requireClass == type)
            {
                PersonAchievement personAchievement = new PersonAchievement();
                personAchievement.AchId = list[index].Id;
                personAchievement.AchIconId = list[index].IconId;
                personAchievement.Progress = 0;
                personAchievement.MaxProgress = list[index].Count;
                personAchievement.bComplete = false;
                this.personAchievements[personAchievement.AchId] = personAchievement;
            }
        }
    }

    /// <summary>
    /// Copies saved state onto the existing entry with the same id. An id with no entry, for
    /// example one filtered out by person type, is dropped, and icon and MaxProgress stay as set
    /// from the definition.
    /// </summary>
    private void updateAchievement(PersonAchievement pAch)
    {
        if (!this.personAchievements.ContainsKey(pAch.AchId))
            return;
        PersonAchievement personAchievement = this.personAchievements[pAch.AchId];
        personAchievement.Progress = pAch.Progress;
        personAchievement.bComplete = pAch.bComplete;
        personAchievement.resetDate = pAch.resetDate;
        personAchievement.ExecCount = pAch.ExecCount;
        personAchievement.needNotify = pAch.needNotify;
        if (!personAchievement.needNotify)
            return;
        this.haveNewAchievements = true;
    }

    /// <summary>
    /// Writes the property name and array into an object the caller has already opened. Entries
    /// with no progress, no completion and no executions are skipped, so untouched achievements are
    /// not stored and stay at their seeded zero state on load.
    /// </summary>
    public static void JsonSerialize(JsonWriter writer, AchievementCollection achCollection)
    {
        writer.WritePropertyName("Achievements");
        writer.WriteArrayStart();
        foreach (PersonAchievement personAchievement in achCollection.personAchievements.Values)
        {
            if (personAchievement.bComplete || personAchievement.Progress > 0 || personAchievement.ExecCount > 0)
                PersonAchievement.JsonSerialize(writer, personAchievement);
        }
        writer.WriteArrayEnd();
    }

    /// <summary>
    /// Expects the reader past the "Achievements" name and at the array start. The collection must
    /// already be seeded by the definition constructor, since ids without an entry are ignored.
    /// </summary>
    public static void JsonDeSerialize(AchievementCollection achCollection, JsonReader reader)
    {
        reader.ReadArrayStart();
        while (!reader.TryReadArrayEnd())
        {
            PersonAchievement pAch = PersonAchievement.JsonDeSerialize(reader);
            achCollection.updateAchievement(pAch);
        }
        achCollection.Update();
    }

    /// <summary>
    /// Field order here must match DeSerialize exactly. Unlike JsonSerialize, every entry is
    /// written, and needNotify is not sent.
    /// </summary>
    internal static void Serialize(BitStream stream, AchievementCollection achievementCollection)
    {
        stream.Write(achievementCollection.personAchievements.Count);
        foreach (PersonAchievement personAchievement in achievementCollection.personAchievements.Values)
        {
            stream.Write(personAchievement.AchId);
            stream.Write(personAchievement.AchIconId);
            stream.Write(personAchievement.Progress);
            stream.Write(personAchievement.MaxProgress);
            stream.Write(personAchievement.ExecCount);
            stream.Write(personAchievement.bComplete);
            stream.Write(personAchievement.resetDate.ToString(AchievementCollection.DateTimeFormatInfo));
            // A null reward list is sent as count 0, so the reader always builds a list.
            stream.Write(personAchievement.rewards != null ? personAchievement.rewards.Count : 0);
            if (personAchievement.rewards != null)
            {
                foreach (Reward reward in personAchievement.rewards)
                    reward.Serialize(stream);
            }
        }
    }

    internal static AchievementCollection DeSerialize(BitStream stream)
    {
        AchievementCollection achievementCollection = new AchievementCollection();
        int count = stream.Read<int>();
        for (int index1 = 0; index1 < count; ++index1)
        {
            int achId = stream.Read<int>();
            int achIconId = stream.Read<int>();
            int progress = stream.Read<int>();
            int maxProgress = stream.Read<int>();
            int execCount = stream.Read<int>();
            bool complete = stream.Read<bool>();
            string s = stream.Read<string>();
            DateTime result;
            // A date that fails to parse with the shared format becomes DateTime.MaxValue, which
            // PersonAchievement.Update treats as having no pending reset.
            if (!DateTime.TryParseExact(s, AchievementCollection.DateTimeFormatInfo, null, System.Globalization.DateTimeStyles.None, out result))
                result = DateTime.MaxValue;
            List<Reward> rewardList = new List<Reward>();
            int rewardCount = stream.Read<int>();
            for (int index2 = 0; index2 < rewardCount; ++index2)
                rewardList.Add(new Reward(stream));
            PersonAchievement personAchievement = new PersonAchievement(achId, achIconId, progress, maxProgress, execCount, complete, result, rewardList);
            achievementCollection.personAchievements[personAchievement.AchId] = personAchievement;
        }
        achievementCollection.Update();
        return achievementCollection;
    }

    /// <summary>
    /// Runs each entry's own Update. The entries change only their own fields, so the dictionary is
    /// not modified while it is enumerated.
    /// </summary>
    public void Update()
    {
        IDictionary<int, PersonAchievement> idictionary = this.personAchievements;
        using (IEnumerator<KeyValuePair<int, PersonAchievement>> enumerator = idictionary.GetEnumerator())
        {
            while (enumerator.MoveNext())
                enumerator.Current.Value.Update();
        }
    }
}
