/*
 * Holds the display data for one daily quest and turns a server-given number of seconds left into
 * a countdown string measured against Unity's Time.time.
 */
using System;
using UnityEngine;

internal class DailyQuestInfo
{
    private float updateTime;
    private int questId = -1;
    private int itemsTotal;
    private int itemsToComplete;
    private int secondsToFinish = -1;
    private int awardId = -1;
    private int awardCount;

    public DailyQuestInfo()
    {
    }

    public void SetData(
      int questId,
      int secondsToFinish,
      int itemsTotal,
      int itemsToComplete,
      int awardId,
      int awardCount)
    {
        this.questId = questId;
        // A non-positive value leaves the previous countdown and its start time untouched.
        if (secondsToFinish > 0)
        {
            this.secondsToFinish = secondsToFinish;
            this.updateTime = Time.time;
        }
        this.itemsTotal = itemsTotal;
        this.itemsToComplete = itemsToComplete;
        this.awardId = awardId;
        this.awardCount = awardCount;
    }

    public void GetData(
      out int QuestId,
      out string TimeLeftString,
      out int ItemsTotal,
      out int ItemsToComplete,
      out int AwardId,
      out int AwardCount)
    {
        QuestId = this.questId;
        // No countdown set (still -1) gives an empty string.
        if (this.secondsToFinish <= 0L)
        {
            TimeLeftString = string.Empty;
        }
        else
        {
            // Example: secondsToFinish 90000 set 10 s ago leaves 89990 s, shown as "1d : 00 : 59 :
            // 50"; under a day, the days part is left out. An expired countdown or an
            // itemsToComplete of 0 or less also gives an empty string.
            float a = (float)this.secondsToFinish - (Time.time - this.updateTime);
            if ((double)a > 0.0 && this.itemsToComplete > 0)
            {
                TimeSpan timeSpan = TimeSpan.FromSeconds((double)a);
                TimeLeftString = timeSpan.Days <= 0 ? string.Format("{0:00} : {1:00} : {2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds) : string.Format("{0}d : {1:00} : {2:00} : {3:00}", timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
            }
            else
                TimeLeftString = string.Empty;
        }
        ItemsTotal = this.itemsTotal;
        ItemsToComplete = this.itemsToComplete;
        AwardId = this.awardId;
        AwardCount = this.awardCount;
    }
}
