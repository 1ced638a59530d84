/*
 * Tracks per-day friend gift state for one player: a gift status per friend login id, bonus ids
 * waiting to be received, and how many bonuses were received today. CheckDate clears the daily
 * count and all statuses when the calendar date moves past bonusDate. HavePresents calls CheckDate
 * first; the other members do not. The state is saved to and loaded from JSON, with the list and
 * dictionary packed into strings by XmlUtils.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Utils.Common;
using Jboy;

internal class GiftCollections
{
    private static string DateTimeFormatInfo = "yyyy-dd-MM HH:mm:ss";
	/// <summary>
	/// Most bonuses counted per day by CheckBonusCountAndAdd.
	/// </summary>
	internal static int FriendGiftLimit = 5;
	internal int receiveBonusCount;
	private List<int> bonusForReceive = new List<int>();
	/// <summary>
	/// Maps a login id to a GiftStatus stored as int; a friend with no entry has no status for the
	/// current day.
	/// </summary>
	private Dictionary<int, int> loginGiftStatus = new Dictionary<int, int>();
	private DateTime bonusDate = DateTime.Now;

    public GiftCollections()
    {
    }

    /// <summary>
    /// Returns each other id from the input once, leaving out the player's own id and any id that
    /// already has a status. Example: self 1 and input {1, 2, 2, 3}, with 3 already in the
    /// dictionary, gives {2}.
    /// </summary>
    internal List<int> GetLoginIdsForGifts(int selfLoginId, int[] loginIds)
    {
        List<int> intList = new List<int>();
        for (int index = 0; index < loginIds.Length; ++index)
        {
            if (loginIds[index] != selfLoginId)
            {
                if (this.loginGiftStatus.ContainsKey(loginIds[index]))
                    continue;
                if (!intList.Contains(loginIds[index]))
                    intList.Add(loginIds[index]);
            }
        }
        return intList;
    }

    /// <summary>
    /// Adds one entry per input id in input order, duplicates included; an id with no stored status
    /// is reported as GiftStatus.Send.
    /// </summary>
    internal FriendGiftStatuses GetFriendGiftStatuses(List<int> loginIds)
    {
        FriendGiftStatuses friendGiftStatuses = new FriendGiftStatuses();
        for (int index = 0; index < loginIds.Count; ++index)
        {
            int loginId = loginIds[index];
            if (this.loginGiftStatus.ContainsKey(loginId))
                friendGiftStatuses.Items.Add(new FriendGiftStatus(loginId, (GiftStatus)this.loginGiftStatus[loginId]));
            else
                friendGiftStatuses.Items.Add(new FriendGiftStatus(loginId, GiftStatus.Send));
        }
        return friendGiftStatuses;
    }

    /// <summary>
    /// Same result as the list overload, for an array.
    /// </summary>
    internal FriendGiftStatuses GetFriendGiftStatuses(int[] loginIds)
    {
        FriendGiftStatuses friendGiftStatuses = new FriendGiftStatuses();
        for (int index = 0; index < loginIds.Length; ++index)
        {
            int loginId = loginIds[index];
            if (this.loginGiftStatus.ContainsKey(loginId))
                friendGiftStatuses.Items.Add(new FriendGiftStatus(loginId, (GiftStatus)this.loginGiftStatus[loginId]));
            else
                friendGiftStatuses.Items.Add(new FriendGiftStatus(loginId, GiftStatus.Send));
        }
        return friendGiftStatuses;
    }

    internal void SetStatus(int loginId, GiftStatus status)
    {
        this.loginGiftStatus[loginId] = (int)status;
    }

    private void ClearStatuses()
    {
        this.loginGiftStatus.Clear();
    }

    private string GetReceiveBonusString()
    {
        return XmlUtils.ConvertToString(this.bonusForReceive);
    }

    private string GetLoginGiftStatusString()
    {
        return XmlUtils.ConvertToString(this.loginGiftStatus);
    }

    public static void JsonSerialize(JsonWriter writer, GiftCollections gc)
    {
        writer.WriteObjectStart();
        if (gc.bonusForReceive.Count > 0)
        {
            writer.WritePropertyName("BonusForReceive");
            writer.WriteString(gc.GetReceiveBonusString());
        }
        if (gc.loginGiftStatus.Count > 0)
        {
            writer.WritePropertyName("GiftStatuses");
            writer.WriteString(gc.GetLoginGiftStatusString());
        }
        if (gc.receiveBonusCount > 0)
        {
            writer.WritePropertyName("BonusCount");
            writer.WriteNumber((double)gc.receiveBonusCount);
        }
        // BonusDate is always written. The other three values are left out when empty or zero and
        // keep their defaults on load.
        writer.WritePropertyName("BonusDate");
        writer.WriteString(gc.bonusDate.ToString(GiftCollections.DateTimeFormatInfo));
        writer.WriteObjectEnd();
    }

    public static GiftCollections JsonDeSerialize(JsonReader reader)
    {
        GiftCollections giftCollections = new GiftCollections();
        reader.ReadObjectStart();
        string propertyName;
        while (reader.TryReadPropertyName(out propertyName))
        {
            switch (propertyName)
            {
                case "BonusForReceive":
                    giftCollections.bonusForReceive = XmlUtils.ConvertToList(reader.ReadString());
                    continue;
                case "BonusCount":
                    giftCollections.receiveBonusCount = (int)reader.ReadNumber();
                    continue;
                case "BonusDate":
                    string s1 = reader.ReadString();
                    // A date that fails to parse becomes DateTime.MinValue, whose date differs
                    // from any current date, so the next CheckDate resets the daily state. Without
                    // a BonusDate property, the construction-time DateTime.Now stays.
                    if (!DateTime.TryParseExact(s1, GiftCollections.DateTimeFormatInfo, null, System.Globalization.DateTimeStyles.None, out giftCollections.bonusDate))
                        giftCollections.bonusDate = DateTime.MinValue;
                    continue;
                case "GiftStatuses":
                    string s2 = reader.ReadString();
                    giftCollections.loginGiftStatus = XmlUtils.ConvertToDictionary(s2);
                    continue;
                default:
                    continue;
            }
        }
        reader.ReadObjectEnd();
        return giftCollections;
    }

    /// <summary>
    /// True only when a status is stored for the target and equals the given one.
    /// </summary>
    internal bool CanReceive(int targetId, GiftStatus status)
    {
        if (this.loginGiftStatus.ContainsKey(targetId))
            return this.loginGiftStatus[targetId] == (int)status;
        return false;
    }

    internal bool CanSend(int targetId)
    {
        return !this.loginGiftStatus.ContainsKey(targetId);
    }

    internal bool CheckBonusCountAndAdd()
    {
        // Example: at 4 the count becomes 5 and true is returned; at 5 nothing changes and false
        // is returned.
        if (this.receiveBonusCount >= GiftCollections.FriendGiftLimit)
            return false;
        ++this.receiveBonusCount;
        return true;
    }

    /// <summary>
    /// The id is kept only if the daily limit still allows it, and the count rises in the same
    /// step.
    /// </summary>
    internal void AddBonus(int bonusId)
    {
        if (!this.CheckBonusCountAndAdd())
            return;
        this.bonusForReceive.Add(bonusId);
    }

    internal List<int> GetBonuses()
    {
        // Returns the stored list itself, so changes made by the caller alter this collection.
        return this.bonusForReceive;
    }

    internal void ResetBonuses()
    {
        this.bonusForReceive.Clear();
    }

    internal void CheckDate(DateTime now)
    {
        // Only the date part is compared, so times within one day never reset. bonusForReceive is
        // kept across the reset.
        if (!(this.bonusDate.Date != now.Date))
            return;
        this.bonusDate = now;
        this.receiveBonusCount = 0;
        this.ClearStatuses();
    }

    internal bool HavePresents()
    {
        this.CheckDate(DateTime.Now);
        if (this.loginGiftStatus.Count == 0)
            return false;
        foreach (KeyValuePair<int, int> keyValuePair in this.loginGiftStatus)
        {
            // A stored value of 3 counts as a present waiting.
            if (keyValuePair.Value == 3)
                return true;
        }
        return false;
    }
}
