/*
 * Holds one character's persistent lobby state (experience and skill, kill and death totals, owned
 * weapon levels, ammo and bird stocks, free-item timers, button signs and achievements) and moves
 * it to and from JSON and a uLink BitStream. A static ServerDataCollections, set through
 * SetServerDataCollection, is shared by every instance and supplies item, skill, shop and
 * achievement data. Several methods use it without a null check, so it must be set before they
 * run. Ammo is split between the Ammos store and ammoInMagazine: GetAmmoForBattle moves rounds
 * into the magazine, and changing selectedAmmoId moves them back. JsonDeSerialize fills a default
 * instance field by field, then derives weapon levels, base ammo and head validity.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using Jboy;
using uLink;
using Assets.Scripts.Utils.Common;

class LobbyPerson
{
	/// <summary>
	/// Shared by all instances. ResetAdditionalButtonSigns, CheckHead, CheckFirstItems,
	/// GetCurrentCyclicAchievement and the Achievements branch of JsonDeSerialize dereference it
	/// without checking, so it must be set before any of them is called.
	/// </summary>
	private static ServerDataCollections serverDataCollection = null;
	private static ILogger logger = null;
	/// <summary>
	/// Kind is Unspecified, and GetEpochDay subtracts it from local DateTime.Now, so day numbers
	/// follow local midnight.
	/// </summary>
	private static DateTime epochDate = new DateTime(1970, 1, 1, 0, 0, 0);
	/// <summary>
	/// Membership here makes AddAmmo cancel the free-ammo timer once that id holds a positive
	/// count.
	/// </summary>
	private static List<int> firstAmmoIds = new List<int> { 7, 12, 17, 22, 27, 32 };

	internal static void SetServerDataCollection(ServerDataCollections db)
	{
		serverDataCollection = db;
	}

	internal static void SetLogger(ILogger log)
	{
		logger = log;
	}

    public AchievementCollection achievements;

    /// <summary>
    /// Builds a fresh collection for the current Type and attaches rewards, replacing any earlier
    /// progress. It does nothing while the static data collection is unset, leaving achievements as
    /// it was, possibly null.
    /// </summary>
    public void InitAchievements()
    {
        if (serverDataCollection != null)
        {
            achievements = new AchievementCollection(serverDataCollection.AchievementsList, Type);
            serverDataCollection.SetAchievementReward(achievements);
        }
    }

	public Dictionary<SignedButtonType, SignType> signedButtonTypes = new Dictionary<SignedButtonType, SignType>();
	public PersonType Type;

	/// <summary>
	/// The previous selection is -1 and the magazine is empty, so assigning selectedAmmoId here
	/// never moves rounds back into Ammos. Weapon level 0 is granted only when the data collection
	/// exists.
	/// </summary>
	public LobbyPerson(PersonType type)
	{
		this.Type = type;
        InitAchievements();
        if (serverDataCollection != null)
        {
            var a = serverDataCollection.GetBaseAmmoForPerson(type);
            if (a != null)
            {
                selectedAmmoId = a.ItemId;
            }
            AvailableWeapons.Add(0);
        }
	}

	/// <summary>
	/// Used by JsonDeSerialize; achievements stay null until a "Type" property is read.
	/// </summary>
	public LobbyPerson()
	{
		this.Type = PersonType.Any;
	}

	/// <summary>
	/// SignType.None is ignored rather than stored, so a None result leaves any existing sign
	/// untouched. Any other sign replaces the one already on that button.
	/// </summary>
	public void AddSign(SignedButtonType button, SignType sign)
	{
        if (sign != SignType.None)
        {
		    signedButtonTypes[button] = sign;
        }
	}

	public void RemoveSign(SignedButtonType button)
	{
        signedButtonTypes.Remove(button);
	}

	/// <summary>
	/// Shop and PlusGold are removed first because AddSign ignores None, so a None result must
	/// leave them cleared rather than stale. With a null login both stay removed. The filter list
	/// is fetched before the login check, so the data collection is needed even then.
	/// </summary>
	public void ResetAdditionalButtonSigns(LobbyLogin login)
	{
		RemoveSign(SignedButtonType.Shop);
		RemoveSign(SignedButtonType.PlusGold);
		resetedFilterIds.Clear();

		var infos = serverDataCollection.GetShopFilters();

		if (login != null)
		{
			var s = infos.getSignType(serverDataCollection, login, this);
			AddSign(SignedButtonType.Shop, s);

			// The gold and diamond signs come from single named filters, while the Shop sign is
			// computed from the whole filter set.
			var info = infos.Items.Find(x => x.Name == "GoldPack");
			if (info != null)
			{
				var sign = serverDataCollection.GetShopFilterSign(info, login, this);
				AddSign(SignedButtonType.PlusGold, sign);

			}

			var info2 = infos.Items.Find(x => x.Name == "DiamondPack");
			if (info2 != null)
			{
				var sign = serverDataCollection.GetShopFilterSign(info2, login, this);
				AddSign(SignedButtonType.PlusEmerald, sign);
			}
		}
	}

	/// <summary>
	/// Filter ids marked through ResetFilterSign, with no duplicates; cleared whenever
	/// ResetAdditionalButtonSigns recomputes the signs.
	/// </summary>
	private List<int> resetedFilterIds = new List<int>();

	/// <summary>
	/// Copies every sign into bsi.Signs, overwriting matching buttons and leaving other entries in
	/// bsi as they were.
	/// </summary>
	internal void FillBonusSignsInfo(ButtonSignsInfo bsi)
	{
		var l = bsi.Signs;

		foreach (var p in signedButtonTypes)
		{
			l[p.Key] = p.Value;
		}
	}

	public int CurrentRating = -1;

	/// <summary>
	/// Weapon upgrade levels this person owns. AddWeapon keeps it free of duplicates, and JSON
	/// stores it as one string.
	/// </summary>
	private List<int> AvailableWeapons = new List<int>();
	public int SkillId = 1;
	public int Rank = 1;
	public int HeadId = -1;


	public int TotalKillCount;
	public int TotalDeathCount;

    public void ResetFilterSign(int filterId)
    {
        if(!resetedFilterIds.Contains(filterId))
        {
            resetedFilterIds.Add(filterId);
        }
    }

    public bool ResetedSign(int filterId)
    {
        return resetedFilterIds.Contains(filterId);
    }

	/// <summary>
	/// A head that resolves to an accessory the person cannot take is reset to -1. An id that does
	/// not resolve to an ItemAccessory is kept unchanged.
	/// </summary>
	public void CheckHead()
	{
		var item = serverDataCollection.GetItemById(HeadId) as ItemAccessory;
		if (item != null)
		{
			if (item.TryTakeItem(this) != Errors.Success)
			{
				HeadId = -1;
			}
		}
	}

    public int WeaponUpgrade;
    public int StarsCount;
    public int SurvivalBestTime;
    public int SurvivalBestGoldReward;
    public int SurvivalBestDay;

	/// <summary>
	/// Item id to stored count, excluding rounds currently in ammoInMagazine.
	/// </summary>
	private Dictionary<int, int> Ammos = new Dictionary<int, int>();
	/// <summary>
	/// Bird rank to count. CheckAndRemoveBird deletes a rank once it reaches zero.
	/// </summary>
	private Dictionary<int, int> Birds = new Dictionary<int, int>();

    int m_selectedAmmoId = -1;
    public ItemAmmo currentAmmo;
    public bool birdCheater;
    public int realAmmoInMagazine;
	public int ammoInMagazine;

	public int MiniGameTryCount;
	public int MiniGameMaxTryCount;

    public int selectedBirdsRank = -1;
	/// <summary>
	/// -1 means no timer is running. Otherwise it holds the absolute time, from
	/// XmlUtils.GetEpochTimeSec, at which the free grant becomes due.
	/// </summary>
	public long freeAmmoTime = -1;
	public long freeBirdTime = -1;

	public Dictionary<string, string> ScenarioData = new Dictionary<string, string>();

	/// <summary>
	/// The cast truncates toward zero, so 1.9 elapsed days gives day 1.
	/// </summary>
	int GetEpochDay()
	{
		return (int)DateTime.Now.Subtract(epochDate).TotalDays;
	}

	/// <summary>
	/// Clears the daily survival bests when the stored day differs from today. A stored 0 is
	/// treated as unset and only records today without clearing anything.
	/// </summary>
	public void CheckSurvivalResult()
	{
		int day = GetEpochDay();
        if (SurvivalBestDay == 0)
        {
            SurvivalBestDay = day;
        }
        else
        {
		    if (SurvivalBestDay != day)
		    {
			    SurvivalBestGoldReward = 0;
			    SurvivalBestTime = 0;
			    SurvivalBestDay = day;
		    }
        }
	}

    /// <summary>
    /// Returns a new dictionary, so callers can change it without touching this person's stock.
    /// </summary>
    public Dictionary<int, int> getAmmosCopy()
    {
        return new Dictionary<int, int>(Ammos);
    }


	public int selectedAmmoId
	{
		get { return m_selectedAmmoId; }
		// Switching to a different id while the magazine holds rounds returns them to the old id's
		// stock. For example, Ammos[7]=10 with 5 rounds loaded, switched to 12, gives Ammos[7]=15
		// and an empty magazine. If the old id has no Ammos entry, ammoInMagazine is left
		// untouched.
		set 
		{
			if (m_selectedAmmoId != value && ammoInMagazine > 0 && Ammos.ContainsKey(m_selectedAmmoId))
			{
				Ammos[m_selectedAmmoId] += ammoInMagazine;
                ammoInMagazine = 0;
			}
			m_selectedAmmoId = value; 
		}
	}

	/// <summary>
	/// Loaded rounds count only for the selected id. With Ammos[7]=10, 5 rounds loaded and 7
	/// selected, the result is 15. An id absent from Ammos gives 0 even if it is selected.
	/// </summary>
	public int GetAmmoCount(int id)
	{
		if (Ammos == null || !Ammos.ContainsKey(id))
			return 0;
        return Ammos[id] + (id == selectedAmmoId ? ammoInMagazine : 0);
	}

	public int GetBirdCount(int rank)
	{
		if (Birds == null || !Birds.ContainsKey(rank))
			return 0;
		return Birds[rank];
	}


	/// <summary>
	/// Deaths are floored at 10 so that few games cannot give a high score. With 5 kills and 2
	/// deaths: 100*5/(10+5) = 33 after integer division.
	/// </summary>
	public int GetEfficiency()
	{
		return 100 * TotalKillCount / Math.Max(1, (TotalDeathCount < 10 ? 10 : TotalDeathCount) + TotalKillCount);
	}

	/// <summary>
	/// Only fills an empty list, with levels 0 through WeaponUpgrade, so a WeaponUpgrade of 2 gives
	/// {0,1,2}. A list already loaded from JSON is kept as it is.
	/// </summary>
	public void InitAvailableWeapons()
	{
		if (AvailableWeapons.Count == 0)
		{
			for (int i = 0; i <= WeaponUpgrade; i++)
				AvailableWeapons.Add(i);
		}
	}

	public void AddWeapon(int upLevel)
	{
		if (!AvailableWeapons.Contains(upLevel))
			AvailableWeapons.Add(upLevel);
	}

	public bool HaveWeapon(int upLevel)
	{
		return AvailableWeapons.Contains(upLevel);
	}

	/// <summary>
	/// Returns -1 when no timer runs. Otherwise it returns the time left, negative once overdue:
	/// freeBirdTime 1000 at current time 940 gives 60.
	/// </summary>
	public int getFreeBirdTime()
	{
		if (freeBirdTime == -1)
		{
			return -1;
		}
		else
		{
			long currentTime = XmlUtils.GetEpochTimeSec(DateTime.UtcNow);
			return (int)(freeBirdTime - currentTime);
		}
	}

	public int getFreeAmmoTime()
	{
		if (freeAmmoTime == -1)
		{
			return -1;
		}
		else
		{
			long currentTime = XmlUtils.GetEpochTimeSec(DateTime.UtcNow);
			return (int)(freeAmmoTime - currentTime);
		}
	}

	
	/// <summary>
	/// Negative counts are clamped to 0, and the entry stays in the dictionary even at 0.
	/// </summary>
	public void SetAmmoCount(int id, int count)
	{
		Ammos[id] = Math.Max(0, count);
	}

	public void SetBirdCount(int id, int count)
	{
		Birds[id] = Math.Max(0, count);
	}

	public int Xp
	{
		get { return m_xp; }
	}
	private int m_xp;

	/// <summary>
	/// Runs two independent free-grant timers, for base ammo and for rank-0 birds. An empty stock
	/// with no timer starts one at now plus FreeAmmoTimer, which the bird timer also uses. An empty
	/// stock whose timer has strictly passed is granted one pack, and the timer is cleared. A
	/// non-empty stock cancels the timer. For example, a timer of 3600 set at time 1000 expires at
	/// 4600, and a call at 4601 grants the pack.
	/// </summary>
	public void CheckFirstItems(bool havePremium)
	{
        int baseAmmoId =  -1;
		var ammoBase = serverDataCollection.GetBaseAmmoForPerson(Type);
        if (ammoBase != null)
        {
            baseAmmoId = ammoBase.ItemId;
        }

		long currentTime = XmlUtils.GetEpochTimeSec(DateTime.UtcNow);

		// Includes loaded rounds when the base ammo is the one selected, so a full magazine alone
		// counts as having ammo.
		int ammo = GetAmmoCount(baseAmmoId);
		
		// When premium players get no free first ammo under this config, or the player lacks
		// premium, the timer logic runs. Otherwise the ammo timer is simply cleared.
		if( RemoteXmlConfig.PremiumFreeFirstAmmo == false || !havePremium )
        {
			if (ammo == 0)
            {
                if (freeAmmoTime == -1)
                {
			        freeAmmoTime = currentTime + RemoteXmlConfig.FreeAmmoTimer;
                }
                else if (freeAmmoTime < currentTime)
                {
				    if( ammoBase != null )
					    AddAmmo(baseAmmoId, ammoBase.Count);

                    freeAmmoTime = -1;
                }
                
            }
            else
            {
                freeAmmoTime = -1;
            }
        }
        else
        {
            freeAmmoTime = -1;
        }

		int birdZero = GetBirdCount(0);
		if (birdZero == 0 )
        {
            if (freeBirdTime == -1)
            {
                freeBirdTime = currentTime + RemoteXmlConfig.FreeAmmoTimer;
            }
            else if (freeBirdTime < currentTime)
            {
				var bird = serverDataCollection.GetBirdInfo(Type, 0);
				if (bird != null)
					AddBirds(0, bird.Count);

                freeBirdTime = -1;
            }
        }
        else
        {
            freeBirdTime = -1;
        }
	}

	/// <summary>
	/// A rank that is missing or already at zero marks birdCheater and consumes nothing. A
	/// successful use decrements the count and removes the rank at zero, so GetBirdForBattle never
	/// sees empty ranks left here.
	/// </summary>
	internal bool CheckAndRemoveBird(int birdRank)
	{
		if (Birds == null)
			return false;
		if (Birds.ContainsKey(birdRank) == false)
		{
			birdCheater = true;
			return false;
		}
		if (Birds[birdRank] > 0)
		{
			Birds[birdRank]--;
			if (Birds[birdRank] <= 0)
				Birds.Remove(birdRank);

			return true;
		}

		birdCheater = true;
		return false;
	}

	/// <summary>
	/// Yields the first entry the dictionary enumerates, ignoring selectedBirdsRank. It returns -1
	/// and 0 when no birds are held.
	/// </summary>
	internal void GetBirdForBattle(out int birdRank, out int birdCount)
	{
		birdRank = -1;
		birdCount = 0;
		foreach (var c in Birds)
		{
			birdRank = c.Key;
			birdCount = c.Value;
			return;
		}
	}

	/// <summary>
	/// Starts from the person's base ammo. If that is free, a full needCapacity load is given and
	/// totalAmmo is -1. A paid selected ammo replaces it with min(needCapacity, held count). For
	/// example, with free base ammo, id 40 paid and selected, 30 held and needCapacity 10, the
	/// result is count 10 and totalAmmo 30, and Ammos[40] goes from 30 to 20 with 10 loaded.
	/// </summary>
	public void GetAmmoForBattle(ServerDataCollections db, ServerPersonBehaviour pers, int needCapacity, out int rank, out int count, out int magazineCapacity, out int totalAmmo, out ItemAmmo a)
    {
        var lobbyLogin = pers.GetLobbyLogin();
		var weapon = pers.Weapon;
		magazineCapacity = weapon.MagazineCapacity + pers.GetBonus(Stats.MagazineCapacity);

        // The selection is captured before anything changes so that the deduction below hits the
        // selected id's stock.
        var currentAmmoId = selectedAmmoId;
	    rank = 0;
        currentAmmo = db.GetBaseAmmoForPerson(Type);
	    bool isFree = currentAmmo.IsFree(lobbyLogin);
		count = isFree ? needCapacity : 0;

        totalAmmo = isFree ? -1 : 0;
        int ammoCount = GetAmmoCount(selectedAmmoId);
		// && binds tighter than ||, so a paid base always looks up the selection, while a free
		// base looks it up only when a different id with stock is selected.
		if (!isFree || selectedAmmoId != currentAmmo.ItemId && ammoCount > 0)
        {
	        var normalAmmo = db.GetItemById(selectedAmmoId) as ItemAmmo;
	        if (normalAmmo != null && !normalAmmo.IsFree(lobbyLogin))
	        {
		        rank = normalAmmo.Rank;
                count = Math.Min( needCapacity, ammoCount);
                totalAmmo = ammoCount;
                currentAmmo = normalAmmo;
	        }
        }
        // Free ammo never leaves the stock. A paid load is deducted from Ammos and recorded in the
        // magazine so that a later selection change can return it.
        if (!currentAmmo.IsFree(lobbyLogin) && count > 0)
		{
            Ammos[currentAmmoId] -= count;
			ammoInMagazine = count;
		}
		pers.OnAmmoCountChange(0);
        a = currentAmmo;
    }

	/// <summary>
	/// Adds to or creates the rank entry. A positive count of the first rank cancels the free-bird
	/// timer unless that field is exactly 0.
	/// </summary>
	internal void AddBirds(int rank, int count)
	{
		if (Birds.ContainsKey(rank))
		{
			Birds[rank] += count;
		}
		else
		{
			Birds[rank] = count;
		}

		if (freeBirdTime != 0 && IsFirstBird(rank) && Birds[rank] > 0)
        {
            freeBirdTime = -1;
        }
	}

	internal bool IsFirstBird(int rank)
	{
		return rank == 0;
	}

	internal bool IsFirstAmmo(int id)
	{
		return firstAmmoIds.Contains(id);
	}

	/// <summary>
	/// Same rule as AddBirds: ids in firstAmmoIds with a positive count cancel the free-ammo timer.
	/// Counts add to the existing entry rather than replacing it.
	/// </summary>
	internal void AddAmmo(int id, int count)
	{
		if (Ammos.ContainsKey(id))
		{
			Ammos[id] += count;
		}
		else
		{
			Ammos[id] = count;
		}

		if (freeAmmoTime != 0 && IsFirstAmmo(id) && Ammos[id] > 0)
        {
            freeAmmoTime = -1;
        }
	}

	/// <summary>
	/// True if any id has a positive count. JsonSerialize uses it to omit an all-zero Ammos list.
	/// </summary>
	bool haveAmmo
	{
		get
		{
			foreach (var key in Ammos.Keys)
			{
				if (Ammos[key] > 0)
				{
					return true;
				}
			}

			return false;
		}
	}

	bool haveBirds
	{
		get
		{
			foreach (var key in Birds.Keys)
			{
				if (Birds[key] > 0)
				{
					return true;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Replaces XP without raising the rank sign, which fits loading and resets.
	/// </summary>
	internal void SetXp(int points)
	{
		m_xp = points;
		OnXpChange(false);
	}

	/// <summary>
	/// Adds XP and raises the rank sign if the derived skill changes.
	/// </summary>
	internal void AddXp(int points)
	{
		m_xp += points;
		OnXpChange(true);
	}

	/// <summary>
	/// Recomputes SkillId, StarsCount and Rank from total XP. Without a data collection these stay
	/// at their old values.
	/// </summary>
	internal void OnXpChange(bool bAdd)
	{
        if (serverDataCollection != null)
        {
            int nextLevelExp;
            int lastSkillId = SkillId;
            Skill currentSkill = serverDataCollection.GetPersonSkill(m_xp, out nextLevelExp);
		
		    SkillId = currentSkill.Id;
		    StarsCount = currentSkill.StarsCount;
		    Rank = currentSkill.Rank;

            if (lastSkillId != SkillId && bAdd)
            {
                AddSign(SignedButtonType.Rank, SignType.Exclamation);
            }
        }
	}

    /// <summary>
    /// Called by GetCurrentCyclicAchievement for each achievement it resets.
    /// </summary>
    public delegate void OnAchievementResetHandler(Achievement ach);

	/*
	ACHIEVEMENT system functions
	*/
	public bool AchievementHaveAndNotDone(int id)
	{
		if (achievements == null)
			return false;

		if (achievements.personAchievements == null)
			return false;

		if (!achievements.personAchievements.ContainsKey(id))
			return false;

		return !achievements.personAchievements[id].bComplete;
	}

	public bool AchievementHaveAndDone(int id)
	{
        if (achievements == null)
            return false;

        if (achievements.personAchievements == null)
            return false;

        if (!achievements.personAchievements.ContainsKey(id))
            return false;

        return achievements.personAchievements[id].bComplete;
	}

    public bool AchievementAddPoint(int id, int count, Action<PersonAchievement> OnComplete)
    {
        int ost;
        return AchievementAddPoint(id, count, OnComplete, out ost);
    }

	/// <summary>
	/// ost comes straight from PersonAchievement.AddPoints and is 0 when the id is not tracked.
	/// </summary>
	public bool AchievementAddPoint(int id, int count, Action<PersonAchievement> OnComplete, out int ost)
	{
        ost = 0;

		if (achievements == null)
			return false;

		if (achievements.personAchievements == null)
			return false;

		if (!achievements.personAchievements.ContainsKey(id))
			return false;

	    var ach = achievements.personAchievements[id];
        return ach.AddPoints(count, OnComplete, out ost);
	}

	internal bool GetAchievementParams(int id, out bool bComplete, out int progress)
	{
		bComplete = false;
		progress = 0;
        if (achievements == null)
            return false;

        if (achievements.personAchievements == null)
            return false;

        if (!achievements.personAchievements.ContainsKey(id))
            return false;

		var ach = achievements.personAchievements[id];
		bComplete = ach.bComplete;
		progress = ach.Progress;

		return true;
	}

	/// <summary>
	/// Overwrites stored progress and clears needNotify. Rewards, ExecCount and the achievement
	/// sign apply only on a change from incomplete to complete, so repeating a completed update
	/// grants nothing.
	/// </summary>
	internal void UpdateAchievement(LobbyLogin login, int id, bool bComplete, int progress)
	{
        if (achievements == null)
            return;

        if (achievements.personAchievements == null)
            return;

        if (!achievements.personAchievements.ContainsKey(id))
            return;

		var ach = achievements.personAchievements[id];

        bool wasComplete = ach.bComplete;
		ach.bComplete = bComplete;
		ach.Progress = progress;
		ach.needNotify = false;

		if (wasComplete == false && bComplete == true)
        {
            // add reward
			if (serverDataCollection != null)
			{
				foreach (var rew in ach.rewards)
				{
					serverDataCollection.AddGameBonus(login, rew, GetCurrencySource.AchievementReward);
				}
			}

			ach.ExecCount++;

            // AddSign
            AddSign(SignedButtonType.Achievement, SignType.Exclamation);
        }
	}

	/// <summary>
	/// Returns the first incomplete cyclic achievement with progress. Failing that, it returns the
	/// lowest-cycle untouched one. If no tracked one is incomplete, it resets all tracked ones and
	/// returns the one matching currentCycle. With cycles 1 to 3 and maxCycle 3: cycle 1 done and 2
	/// and 3 untouched returns cycle 2. All done leaves minCycle at 4 and triggers the reset.
	/// </summary>
	internal Achievement GetCurrentCyclicAchievement(OnAchievementResetHandler handler)
	{
		if (achievements == null)
			return null;

		if (achievements.personAchievements == null)
			return null;


		int currentCycle;
		int maxCycle;

		List<Achievement> achievs = serverDataCollection.GetCyclicAchievements(Type, out currentCycle, out maxCycle);
		
		// maxCycle + 1 serves as a "none found" marker, which assumes no CycleId exceeds maxCycle.
		int minCycle = maxCycle + 1;
		
		for (int i = 0; i < achievs.Count; i++)
		{
			if (!achievements.personAchievements.ContainsKey(achievs[i].Id))
			{
				continue;
			}

			var a = achievements.personAchievements[achievs[i].Id];

			if (!a.bComplete)
			{
                if (a.Progress > 0)
                {
				    return achievs[i];
                }
                else
                {
				    if (achievs[i].CycleId < minCycle)
                        minCycle = achievs[i].CycleId;
                }
			}
		}

		if (minCycle == maxCycle + 1)
		{
			Achievement current = null;

			for (int i = 0; i < achievs.Count; i++)
			{
				// current is picked even for achievements this person does not track, and a later
				// match overrides an earlier one.
				if (achievs[i].CycleId == currentCycle)
				{
					current = achievs[i];
				}
				

				if (!achievements.personAchievements.ContainsKey(achievs[i].Id))
				{
					continue;
				}

				var a = achievements.personAchievements[achievs[i].Id];


				a.Reset();
                if (handler != null)
                {
				    handler(achievs[i]);
                }
				
				
			}

			return current;
		}
		else
		{
			for (int i = 0; i < achievs.Count; i++)
			{
				if (achievs[i].CycleId == minCycle)
				{
					return achievs[i];
				}
			}
		}

		return null;
	}

	/// <summary>
	/// selectedAmmoId is set to -1 before Ammos is cleared so that loaded rounds are first moved
	/// back into the stock and ammoInMagazine is zeroed. Clearing first would leave rounds in the
	/// magazine.
	/// </summary>
	internal void Reset()
	{
        SetXp(0);
		TotalKillCount = 0;
		TotalDeathCount = 0;
		WeaponUpgrade = 0;
        InitAchievements();

        selectedAmmoId = -1;
        selectedBirdsRank = -1;
        Ammos.Clear();
        Birds.Clear();
	}

    /// <summary>
    /// Uses the passed collection, not the static one. It writes the selected id, then a count,
    /// then one id and count pair per ammo type of this person's Type. Each count includes loaded
    /// rounds.
    /// </summary>
    internal static void SerializeAmmo(ServerDataCollections serverDataCollection, LobbyPerson person, BitStream stream)
    {
        stream.Write<int>(person.selectedAmmoId);

        List<ItemAmmo> items = serverDataCollection.GetAmmoListByPersonType(person.Type);
        stream.Write<int>(items.Count);
        for (int i = 0; i < items.Count; i++)
        {
            int ammoId = items[i].ItemId;
            stream.Write<int>(ammoId);
            stream.Write<int>(person.GetAmmoCount(ammoId));
        }
    }

    /// <summary>
    /// Reads in the order SerializeAmmo writes. Counts go through AddAmmo, so they add to existing
    /// stock rather than replacing it. Assigning selectedAmmoId first may return loaded rounds
    /// under the old rule.
    /// </summary>
    internal static void DeserializeAmmo(LobbyPerson lobbyPerson, BitStream stream)
    {
        lobbyPerson.selectedAmmoId = stream.Read<int>();
        int count = stream.Read<int>();
        for (int i = 0; i < count; i++)
        {
            var id = stream.Read<int>();
            var a_count = stream.Read<int>();

            lobbyPerson.AddAmmo(id, a_count);

        }
    }

    /// <summary>
    /// Type is written first, which JsonDeSerialize needs before "Achievements". HeadId, AmmoId,
    /// BirdRank, the new-sign flags and empty Ammos or Birds lists are omitted when unset, and the
    /// reader's field defaults restore them.
    /// </summary>
    public static void JsonSerialize(JsonWriter writer, LobbyPerson person)
    {
        writer.WriteObjectStart();

        writer.WritePropertyName("Type");
        writer.WriteNumber((int)person.Type);

        writer.WritePropertyName("WeaponUpgrade");
        writer.WriteNumber(person.WeaponUpgrade);

        writer.WritePropertyName("XP");
        writer.WriteNumber(person.Xp);

        if (person.HeadId > 0)
        {
            writer.WritePropertyName("HeadId");
            writer.WriteNumber(person.HeadId);
        }

        writer.WritePropertyName("TotalKillCount");
        writer.WriteNumber(person.TotalKillCount);

        writer.WritePropertyName("TotalDeathCount");
        writer.WriteNumber(person.TotalDeathCount);

        writer.WritePropertyName("AvailableWeapons");
        writer.WriteString(XmlUtils.ConvertToString(person.AvailableWeapons));

        writer.WritePropertyName("SurvivalBestTime");
        writer.WriteNumber(person.SurvivalBestTime);

        writer.WritePropertyName("SurvivalBestGold");
        writer.WriteNumber(person.SurvivalBestGoldReward);

        writer.WritePropertyName("SurvivalBestDay");
        writer.WriteNumber(person.SurvivalBestDay);

        writer.WritePropertyName("freeAmmoTime");
        writer.WriteNumber(person.freeAmmoTime);

        writer.WritePropertyName("freeBirdTime");
        writer.WriteNumber(person.freeBirdTime);

        if (person.selectedAmmoId != -1)
        {
            writer.WritePropertyName("AmmoId");
            writer.WriteNumber(person.selectedAmmoId);
        }

        if (person.selectedBirdsRank != -1)
        {
            writer.WritePropertyName("BirdRank");
            writer.WriteNumber(person.selectedBirdsRank);
        }

        if (person.signedButtonTypes.ContainsKey(SignedButtonType.Achievement))
        {
            writer.WritePropertyName("HaveNewAchievement");
            writer.WriteBoolean(true);
        }

        if (person.signedButtonTypes.ContainsKey(SignedButtonType.Rank))
        {
            writer.WritePropertyName("HaveNewRank");
            writer.WriteBoolean(true);
        }

        AchievementCollection.JsonSerialize(writer, person.achievements);

        if (person.haveAmmo)
        {
            LobbyLogin.SerializeDictionary(writer, "Ammos", person.Ammos, "Id", "Count");
        }

        if (person.haveBirds)
        {
            LobbyLogin.SerializeDictionary(writer, "Birds", person.Birds, "Rank", "Count");
        }

        writer.WriteObjectEnd();
    }

	public static LobbyPerson JsonDeSerialize(JsonReader reader)
    {
        LobbyPerson p = new LobbyPerson();

        reader.ReadObjectStart();
        string propertyName;
        while (reader.TryReadPropertyName(out propertyName))
        {
            switch (propertyName)
            {
                case "Type":
                    // Recreates achievements for the new Type, discarding any collection read
                    // earlier.
                    p.Type = (PersonType)(int)reader.ReadNumber();
                    p.InitAchievements();
                    break;
                case "WeaponUpgrade":
                    p.WeaponUpgrade = (int)reader.ReadNumber();
                    break;
                case "AvailableWeapons":
                    // Replaces the whole list. If the property is absent, InitAvailableWeapons
                    // rebuilds it from WeaponUpgrade afterwards.
                    p.AvailableWeapons = XmlUtils.ConvertToList(reader.ReadString());
                    break;
                case "SurvivalBestTime":
                    p.SurvivalBestTime = (int)reader.ReadNumber();
                    break;
                case "SurvivalBestGold":
                    p.SurvivalBestGoldReward = (int)reader.ReadNumber();
                    break;
                case "SurvivalBestDay":
                    p.SurvivalBestDay = (int)reader.ReadNumber();
                    break;
                case "XP":
                    // Goes through SetXp so that SkillId, StarsCount and Rank are recomputed
                    // without raising a rank sign.
                    p.SetXp((int)reader.ReadNumber());
                    break;
                case "TotalKillCount":
                    p.TotalKillCount = (int)reader.ReadNumber();
                    break;
                case "TotalDeathCount":
                    p.TotalDeathCount = (int)reader.ReadNumber();
                    break;
                // nessesery cos of backwards compatibility
                case "KillCount":
                    int kc = (int)reader.ReadNumber();
                    break;
                case "KillStreak":
                    int ks = (int)reader.ReadNumber();
                    break;
                case "AmmoId":
                    p.selectedAmmoId = (int)reader.ReadNumber();
                    break;
                case "BirdRank":
                    p.selectedBirdsRank = (int)reader.ReadNumber();
                    break;
                case "HeadId":
                    p.HeadId = (int)reader.ReadNumber();
                    break;
                case "freeAmmoTime":
                    p.freeAmmoTime = (long)reader.ReadNumber();
                    break;
                case "freeBirdTime":
                    p.freeBirdTime = (long)reader.ReadNumber();
                    break;
                case "Ammos":
                    LobbyLogin.JsonDeserializeDictionary(reader, p.Ammos, "Id", "Count");
                    break;
                case "Birds":
                    LobbyLogin.JsonDeserializeDictionary(reader, p.Birds, "Rank", "Count");
                    break;
                case "Achievements":
                    // Fills the collection created by the "Type" branch, so it relies on Type
                    // having been read earlier, as JsonSerialize guarantees.
                    AchievementCollection.JsonDeSerialize(p.achievements, reader);
                    serverDataCollection.SetAchievementReward(p.achievements);
                    break;
                case "HaveNewAchievement":
                    bool ehna = reader.ReadBoolean();
                    if(ehna)
                        p.AddSign(SignedButtonType.Achievement, SignType.Exclamation);
                    break;
                case "HaveNewRank":
                    bool ehnr = reader.ReadBoolean();
                    if (ehnr)
                        p.AddSign(SignedButtonType.Rank, SignType.Exclamation);
                    break;
            }
        }
        reader.ReadObjectEnd();
        // Post-load fix-ups: fill weapon levels if none were stored, select base ammo if none was
        // stored, and drop a head the person cannot take.
        p.InitAvailableWeapons();
        p.SetBaseAmmo();
		p.CheckHead();
        
        return p;
    }

    /// <summary>
    /// Only fills an empty selection, so an AmmoId loaded from JSON is kept.
    /// </summary>
    private void SetBaseAmmo()
    {
		if( selectedAmmoId == -1 && serverDataCollection != null )
		{
			var a = serverDataCollection.GetBaseAmmoForPerson(Type);
			if( a != null )
			{
				selectedAmmoId = a.ItemId;
			}
		}
    }
}
