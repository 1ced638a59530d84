/*
 * Holds one player's session data: login and guild identity, the lobby login info with its
 * persons, weapon upgrade tables, daily quest state and per-class ratings. The selected person
 * type stored in LoginInfo drives GetPerson and the one-argument GetWeaponInfo, and OnSelectPerson
 * changes it along with PersonId.
 */
using System.Collections.Generic;

using Assets.Scripts.CommonServerData.Entries;
using Shooter.Transport.Protocol;

class PlayerPersistentData
{
    public int DailyQuestGoldMedal = 0;
    public int DailyQuestSilverMedal = 0;
    public int DailyQuestBronzeMedal = 0;

    /// <summary>
    /// LoginId and GuildId start at -1 and DailyInfo is created; LoginInfo and WeaponInfo stay null
    /// until assigned, and the getters check for that.
    /// </summary>
    public PlayerPersistentData()
    {
        LoginId = -1;
        GuildId = -1;
        DailyInfo = new DailyQuestInfo();
    }

    public int PersonId
    {
        get;
        set;
    }

    public int LoginId
    {
        get;
        set;
    }

    public int GuildId
    {
        get;
        set;
    }

    public string GuildName
    {
        get;
        set;
    }

    public int GuildRank
    {
        get;
        set;
    }

    public int GuildRating
    {
        get;
        set;
    }

    public int GuildMasterId
    {
        get;
        set;
    }

    public LobbyLoginInfo LoginInfo
    {
        get;
        set;
    }

    public WeaponInfoCollection WeaponInfo
    {
        get;
        set;
    }

    public DailyQuestInfo DailyInfo
    {
        get;
        set;
    }

    public int MedalReward { get; set; }
    public string AuthError;

    public LobbyPersonInfo GetPerson()
    {
        // Returns null when there is no login info, no persons map, or no entry for the selected
        // type.
        if (LoginInfo == null || LoginInfo.persons == null)
            return null;
        if (!LoginInfo.persons.ContainsKey((PersonType)LoginInfo.SelectedPersonType))
            return null;
        return LoginInfo.persons[(PersonType)LoginInfo.SelectedPersonType];
    }

    public void OnSelectPerson(PersonType personType, int personId)
    {
        // Without login info, neither PersonId nor the selection changes.
        if (LoginInfo == null)
            return;
        PersonId = personId;
        LoginInfo.SelectedPersonType = (int)personType;
    }

    public WeaponInfo GetWeaponInfo(PersonType personType, int upgrade)
    {
        if (WeaponInfo == null || WeaponInfo.data == null)
            return null;
        if (!WeaponInfo.data.ContainsKey(personType))
            return null;
        List<WeaponInfo> info = WeaponInfo.data[personType];
        if (info == null)
            return null;
        // Upgrade is a zero-based index: with three entries, 0 to 2 return an entry, while 3 or -1
        // return null.
        if (upgrade >= info.Count || upgrade < 0)
            return null;
        return info[upgrade];
    }

    /// <summary>
    /// Same lookup as the overload above, with the person type taken from the current selection.
    /// </summary>
    public WeaponInfo GetWeaponInfo(int upgrade)
    {
        if (WeaponInfo == null || WeaponInfo.data == null || LoginInfo == null)
            return null;
        PersonType personType = (PersonType)LoginInfo.SelectedPersonType;
        if (!WeaponInfo.data.ContainsKey(personType))
            return null;
        List<WeaponInfo> info = WeaponInfo.data[personType];
        if (info == null)
            return null;
        if (upgrade >= info.Count || upgrade < 0)
            return null;
        return info[upgrade];
    }

    private class RatingItem
    {
        public PersonType PersonType;
        public int Value;
    }

    List<RatingItem> ratingList = new List<RatingItem>();

    /// <summary>
    /// Linear search that returns 0 for a type SetRating did not fill, including before SetRating
    /// is first called.
    /// </summary>
    public int GetRating(PersonType personType)
    {
        if (ratingList == null)
            return 0;
        for (int i = 0; i < ratingList.Count; i++)
        {
            if (ratingList[i].PersonType == personType)
                return ratingList[i].Value;
        }
        return 0;
    }

    /// <summary>
    /// Replaces all ratings and reads the array by position, with indexes 0 to 5 mapped to the six
    /// person types in this order; the array needs at least six elements or indexing throws.
    /// </summary>
    public void SetRating(int[] ratingArr)
    {
        ratingList.Clear();
        ratingList.Add(new RatingItem() { PersonType = PersonType.Machinegunner, Value = ratingArr[0] });
        ratingList.Add(new RatingItem() { PersonType = PersonType.Rocketeer, Value = ratingArr[1] });
        ratingList.Add(new RatingItem() { PersonType = PersonType.Flamethrower, Value = ratingArr[2] });
        ratingList.Add(new RatingItem() { PersonType = PersonType.Plasmagun, Value = ratingArr[3] });
        ratingList.Add(new RatingItem() { PersonType = PersonType.Shotgun, Value = ratingArr[4] });
        ratingList.Add(new RatingItem() { PersonType = PersonType.Sniper, Value = ratingArr[5] });
    }
}
