/*
 * Holds one player's state for one achievement: progress toward MaxProgress, completion, how often
 * it was completed and an optional reset date. AddPoints advances progress and marks completion,
 * and Update resets the entry once its reset date has passed. The JSON methods save and load only
 * the per-player fields: id, progress, completion, reset date, notify flag and count.
 */
using System;
using System.Collections.Generic;
using Jboy;

internal class PersonAchievement
{
    private static string DateTimeFormatInfo = "yyyy-dd-MM HH:mm:ss.fff";
	public int AchId = -1;
	public int AchIconId = -1;
	public int Progress;
	public int MaxProgress;
	public bool bComplete;
	/// <summary>
	/// DateTime.MaxValue means no reset is scheduled.
	/// </summary>
	public DateTime resetDate = DateTime.MaxValue;
	public List<Reward> rewards;
	public bool needNotify;
	public int ExecCount;

    public PersonAchievement()
    {
    }

    public PersonAchievement(
      int achid,
      int achIconId,
      int progress,
      int maxProgress,
      int execCount,
      bool complete,
      DateTime resetTime,
      List<Reward> rewards)
    {
        this.AchId = achid;
        this.AchIconId = achIconId;
        this.Progress = progress;
        this.MaxProgress = maxProgress;
        this.bComplete = complete;
        this.resetDate = resetTime;
        this.rewards = rewards;
        this.ExecCount = execCount;
    }

    public static void JsonSerialize(JsonWriter writer, PersonAchievement ach)
    {
        writer.WriteObjectStart();
        writer.WritePropertyName("Id");
        writer.WriteNumber((double)ach.AchId);
        writer.WritePropertyName("Progress");
        writer.WriteNumber((double)ach.Progress);
        writer.WritePropertyName("Complete");
        writer.WriteNumber(ach.bComplete ? 1.0 : 0.0);
        writer.WritePropertyName("ResetDate");
        writer.WriteString(ach.resetDate.ToString(PersonAchievement.DateTimeFormatInfo));
        writer.WritePropertyName("needNotify");
        writer.WriteNumber(ach.needNotify ? 1.0 : 0.0);
        writer.WritePropertyName("ExecCount");
        writer.WriteNumber((double)ach.ExecCount);
        writer.WriteObjectEnd();
    }

    public static PersonAchievement JsonDeSerialize(JsonReader reader)
    {
        PersonAchievement personAchievement = new PersonAchievement();
        reader.ReadObjectStart();
        string propertyName;
        while (reader.TryReadPropertyName(out propertyName))
        {
            switch (propertyName)
            {
                case "Id":
                    personAchievement.AchId = (int)reader.ReadNumber();
                    break;
                case "Progress":
                    personAchievement.Progress = (int)reader.ReadNumber();
                    break;
                case "Complete":
                    // Flags are stored as numbers; only exactly 1 reads as true.
                    personAchievement.bComplete = (int)reader.ReadNumber() == 1;
                    break;
                case "ResetDate":
                    string s = reader.ReadString();
                    DateTime result;
                    if (!DateTime.TryParseExact(s, PersonAchievement.DateTimeFormatInfo, null, System.Globalization.DateTimeStyles.None, out result))
                        result = DateTime.MaxValue;
                    personAchievement.resetDate = result;
                    break;
                case "needNotify":
                    personAchievement.needNotify = (int)reader.ReadNumber() == 1;
                    break;
                case "ExecCount":
                    personAchievement.ExecCount = (int)reader.ReadNumber();
                    break;
                default:
                    // Any other property is consumed as a number.
                    reader.ReadNumber();
                    break;
            }
        }
        // For ids 47, 48 and 49, a completed entry whose reset date is more than two days ahead is
        // pulled back to now, so the next Update resets it.
        if (personAchievement.AchId == 47 || personAchievement.AchId == 48 || personAchievement.AchId == 49)
        {
            if (personAchievement.bComplete && personAchievement.resetDate > DateTime.Now.AddDays(2.0))
                personAchievement.resetDate = DateTime.Now;
        }
        reader.ReadObjectEnd();
        return personAchievement;
    }

    /// <summary>
    /// ost receives the points beyond MaxProgress. Example: Progress 8, MaxProgress 10 and count 5
    /// give ost 3 and Progress 10, raise ExecCount by one, set bComplete, and call OnComplete with
    /// this entry. ExecCount rises on each call that ends at MaxProgress. The return value is
    /// bComplete, which stays true from an earlier completion.
    /// </summary>
    internal bool AddPoints(int count, Action<PersonAchievement> OnComplete, out int ost)
    {
        ost = 0;
        if (this.Progress + count > this.MaxProgress)
            ost = this.Progress + count - this.MaxProgress;
        this.Progress = Math.Min(this.Progress + count, this.MaxProgress);
        if (this.Progress >= this.MaxProgress)
        {
            ++this.ExecCount;
            this.bComplete = true;
            if (OnComplete != null)
                OnComplete(this);
        }
        return this.bComplete;
    }

    internal void Reset()
    {
        this.Progress = 0;
        this.bComplete = false;
        this.resetDate = DateTime.MaxValue;
    }

    internal void Update()
    {
        // Does nothing while no reset is scheduled or the reset date is still ahead of
        // DateTime.Now.
        if (this.resetDate == DateTime.MaxValue || !(this.resetDate < DateTime.Now))
            return;
        this.Reset();
    }
}
