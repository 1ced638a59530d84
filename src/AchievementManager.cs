/*
 * Tracks per-match combat statistics on the server and awards achievement points when kill, death,
 * weapon-use, victory and rating events arrive. Init must run first: it sorts the achievement
 * definitions from ServerDataCollections by type into static fields, lists and per-class
 * dictionaries, and the event handlers read these. OnKillTarget updates shared counters keyed by
 * loginId and then tests each kind of achievement against them. Reset clears those counters
 * between matches but keeps the definitions. Points are added through
 * LobbyPerson.AchievementAddPoint. Its completion callbacks are forwarded through
 * OnAchievementComplete to the ServerPersonBehaviour on the player's NetworkView.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using uLink;
using UnityEngine;
using NetworkView = uLink.NetworkView;

internal static class AchievementManager
{
    // Achievements data
    private static ILogger logger = null;

    /// <summary>
    /// Set by the first kill after Reset, whether or not the killer could still earn first blood.
    /// Only that first kill in a match is ever considered for it.
    /// </summary>
    private static bool bHaveFirstBlood = false;
    /// <summary>
    /// Single-slot definitions like this one hold the last matching entry that Init saw. They stay
    /// null if the list has none, and that turns the matching check off.
    /// </summary>
    private static Assets.Scripts.CommonServerData.Entries.Achievement FirstBloodAchievement = null;

    private static Assets.Scripts.CommonServerData.Entries.Achievement FirstVictory = null;

    /// <summary>
    /// Keyed by the definition's requireClass. It is only looked up for kills where the killer and
    /// the victim share a person type.
    /// </summary>
    private static Dictionary<PersonType, Assets.Scripts.CommonServerData.Entries.Achievement> KillPersonWithSameType_ach =
    new Dictionary<PersonType, Assets.Scripts.CommonServerData.Entries.Achievement>();

    private static Assets.Scripts.CommonServerData.Entries.Achievement KillSamePlayerAch = null;

    /// <summary>
    /// For each killer loginId, holds the victim of the current streak and the number of
    /// consecutive kills on that victim.
    /// </summary>
    private static Dictionary<int, KeyValuePair<int, int>> killOnePlayersCount = new Dictionary<int, KeyValuePair<int, int>>();

    private static Assets.Scripts.CommonServerData.Entries.Achievement LuckyBastardAch = null;

    private static Assets.Scripts.CommonServerData.Entries.Achievement Raiting1 = null;
    private static Assets.Scripts.CommonServerData.Entries.Achievement Raiting2 = null;
    private static Assets.Scripts.CommonServerData.Entries.Achievement Raiting3 = null;
    private static Assets.Scripts.CommonServerData.Entries.Achievement Raiting4 = null;
    private static Assets.Scripts.CommonServerData.Entries.Achievement Raiting5 = null;
    private static Assets.Scripts.CommonServerData.Entries.Achievement Raiting6 = null;

    /// <summary>
    /// Every definition here is tested on each kill. Its Value is the threshold compared with
    /// killCounter.
    /// </summary>
    private static List<Assets.Scripts.CommonServerData.Entries.Achievement> KillWithoutDyingAchList =
        new List<Assets.Scripts.CommonServerData.Entries.Achievement>();

    /// <summary>
    /// Kills since the player's last death, per loginId. It is set to 0 when that login is killed.
    /// </summary>
    private static Dictionary<int, int> killCounter = new Dictionary<int, int>();

    private static List<Assets.Scripts.CommonServerData.Entries.Achievement> DieWithoutKillAchList =
        new List<Assets.Scripts.CommonServerData.Entries.Achievement>();

    /// <summary>
    /// Deaths since the player's last kill, per loginId. It is set to 0 when that login makes a
    /// kill.
    /// </summary>
    private static Dictionary<int, int> deathCounter = new Dictionary<int, int>();

    private static Assets.Scripts.CommonServerData.Entries.Achievement RevengeAch = null;

    /// <summary>
    /// Time.time of each login's most recent kill. Revenge reads it to ask whether the current
    /// victim killed recently.
    /// </summary>
    private static Dictionary<int, float> lastKillTime = new Dictionary<int, float>();

    private static Assets.Scripts.CommonServerData.Entries.Achievement KillWithBirdsAch = null;

    /// <summary>
    /// Per-login count of bird kills. A death does not clear it; only Reset does.
    /// </summary>
    private static Dictionary<int, int> birdKillcounts = new Dictionary<int, int>();

    private static List<Assets.Scripts.CommonServerData.Entries.Achievement> MultiKillAchList = 
        new List<Assets.Scripts.CommonServerData.Entries.Achievement>();

    /// <summary>
    /// Capacity of each killer's kill-time window. Init raises it to the largest MultiKill Value,
    /// so CheckMultiKills can look back far enough for every definition. It starts at 5 and is
    /// never lowered.
    /// </summary>
    private static int maxPersons = 5;

    /// <summary>
    /// The most recent kill times for each killer, oldest first, capped at maxPersons entries.
    /// </summary>
    private static Dictionary<int, List<float>> MultiKill_LastKilltimes =
        new Dictionary<int, List<float>>();

    /// <summary>
    /// Public, so that per-player BattleSenceAchievInfo trackers take their time from its Time
    /// field.
    /// </summary>
    public static Assets.Scripts.CommonServerData.Entries.Achievement BattleSenceAchievement = null;

    /// <summary>
    /// Holds non-cyclic UseWeapon definitions per required class. Cyclic ones are fetched per
    /// person through GetCurrentCyclicAchievement instead.
    /// </summary>
    private static Dictionary<PersonType, Assets.Scripts.CommonServerData.Entries.Achievement> useWeaponAchievements =
        new Dictionary<PersonType, Assets.Scripts.CommonServerData.Entries.Achievement>();

    private static Dictionary<PersonType, List<Assets.Scripts.CommonServerData.Entries.Achievement>> useWeapon_CyclicAchList =
    new Dictionary<PersonType, List<Assets.Scripts.CommonServerData.Entries.Achievement>>();

    /// <summary>
    /// Kept from Init so the rating handlers can grant rewards. Those handlers skip the rewards
    /// while it is null.
    /// </summary>
    private static ServerDataCollections serverDataCollection = null;

    /// <summary>
    /// Built at the end of Init from the three day-rating definitions. Any of them can be null if
    /// the list has no such entry.
    /// </summary>
    public static DailyBonuses DailyAchievementsBonus = null;

    private static Assets.Scripts.CommonServerData.Entries.Achievement GuildRating1 = null;
    private static Assets.Scripts.CommonServerData.Entries.Achievement GuildRating2 = null;
    private static Assets.Scripts.CommonServerData.Entries.Achievement GuildRating3 = null;
    private static Assets.Scripts.CommonServerData.Entries.Achievement GuildRating4 = null;

    /// <summary>
    /// Persistent guild-kill achievements. Each open one gains a point for every qualifying kill.
    /// </summary>
    private static List<Assets.Scripts.CommonServerData.Entries.Achievement> KillPersonFromAnotherGuildAchList =
        new List<Assets.Scripts.CommonServerData.Entries.Achievement>();
    /// <summary>
    /// Per-match count of kills on players of another guild. Reset clears it between matches.
    /// </summary>
    private static Dictionary<int, int> killCounterFromAnotherGuild = new Dictionary<int, int>();

    /// <summary>
    /// Per-match guild-kill achievement. Its Value is the number of qualifying kills needed within
    /// one match.
    /// </summary>
    private static Assets.Scripts.CommonServerData.Entries.Achievement KillPersonFromAnotherGuildInMatchAch = null;

    private static List<Assets.Scripts.CommonServerData.Entries.Achievement> VictoryGuildWarAchList =
        new List<Assets.Scripts.CommonServerData.Entries.Achievement>();


    // /Achievements data
    public static void SetLogger(ILogger _logger)
    {
        logger = _logger;
    }

    /// <summary>
    /// Returns null when Init found no KillPersonWithSameType definition for that class.
    /// </summary>
    private static Achievement GetKillPersonWithSameTypeAchId(PersonType type)
    {
        if(KillPersonWithSameType_ach.ContainsKey(type))
        {
            return KillPersonWithSameType_ach[type];
        }
        else
            return null;

    }

    private static void SetKillPersonWithSameTypeAchId(PersonType type, Assets.Scripts.CommonServerData.Entries.Achievement ach)
    {
        // Overwrites the entry, so a later definition for the same class replaces an earlier one.
        KillPersonWithSameType_ach[type] = ach;
    }

    /// <summary>
    /// Updates the killer's streak of consecutive kills on one victim and returns its new length.
    /// Only the last victim is remembered. For example, killer 7 killing victims 3, 3, 9 and 3
    /// gives counts 1, 2, 1 and 1.
    /// </summary>
    private static void AddKillPlayer(int killerId, int targetId, out int totalCount)
    {

        if(!killOnePlayersCount.ContainsKey(killerId))
        {
            killOnePlayersCount[killerId] = new KeyValuePair<int, int>(targetId, 1);
            totalCount = 1;
            return;
        }
        KeyValuePair<int,int> count = killOnePlayersCount[killerId];
        if(count.Key == targetId)
        {
            totalCount = count.Value + 1;
        }
        else
        {
            totalCount = 1;
        }
        killOnePlayersCount[killerId] = new KeyValuePair<int, int>(targetId, totalCount);
    }

    /// <summary>
    /// Returns the killer's new count of kills since death. A login not seen before starts at 1.
    /// </summary>
    private static void IncreaseKillCounter(int killerId, out int totalCount)
    {
        totalCount = 1;
        if (killCounter.ContainsKey(killerId))
        {
            totalCount = killCounter[killerId] + 1;
        }
        killCounter[killerId] = totalCount;
    }

    private static void ResetKillCounter(int killerId)
    {
        killCounter[killerId] = 0;
    }

    /// <summary>
    /// Returns the victim's new count of deaths since their last kill. A login not seen before
    /// starts at 1.
    /// </summary>
    private static void IncreaseDeathCounter(int targetId, out int totalCount)
    {
        totalCount = 1;
        if (deathCounter.ContainsKey(targetId))
        {
            totalCount = deathCounter[targetId] + 1;
        }
        deathCounter[targetId] = totalCount;
    }

    private static void ResetDeathCounter(int targetId)
    {
        deathCounter[targetId] = 0;
    }

    private static void SetLastKillTime(int targetId)
    {
        lastKillTime[targetId] = Time.time;
    }

    /// <summary>
    /// True when targetId's last recorded kill happened less than period seconds ago. For example,
    /// a kill at Time.time 100 with period 10 counts until just before 110. A login that never
    /// killed gives false.
    /// </summary>
    private static bool CheckLastKill(int targetId, int period)
    {
        if (!lastKillTime.ContainsKey(targetId))
        {
            return false;
        }
        return lastKillTime[targetId] + period > Time.time;
    }

    private static void AddBirdKillcount(int targetId, out int totalCount)
    {
        totalCount = 1;
        if (birdKillcounts.ContainsKey(targetId))
        {
            totalCount = birdKillcounts[targetId] + 1;
        }
        birdKillcounts[targetId] = totalCount;
    }

    /// <summary>
    /// Appends the current time and drops the oldest entry once the list exceeds maxPersons. The
    /// list therefore holds at most maxPersons times, in ascending order.
    /// </summary>
    private static void RegisterKillTime(int killerId)
    {
        if (!MultiKill_LastKilltimes.ContainsKey(killerId))
        {
            MultiKill_LastKilltimes[killerId] = new List<float>();
        }
        MultiKill_LastKilltimes[killerId].Add(Time.time);
        if (MultiKill_LastKilltimes[killerId].Count > maxPersons)
        {
            MultiKill_LastKilltimes[killerId].RemoveAt(0);
        }
    }

    /// <summary>
    /// Compares the newest kill time with the time count kills back. For example, times 10, 12, 14
    /// and 19 with count 3 give 19 - 12 = 7, which is true for a time of 8 or more. Fewer than
    /// count recorded kills gives false.
    /// </summary>
    private static bool CheckMultiKills(int killerId, int count, int time)
    {
        if (!MultiKill_LastKilltimes.ContainsKey(killerId))
        {
            return false;
        }
        List<float> list = MultiKill_LastKilltimes[killerId];
        int listCount = list.Count;
        if (listCount < count)
        {
            return false;
        }

        return list[listCount - 1] - list[listCount - count] < time;
    }

    /// <summary>
    /// Returns a new tracker only when a BattleSense definition exists and this person still has it
    /// open. Otherwise it returns null. The tracker starts with no damage recorded.
    /// </summary>
    public static BattleSenceAchievInfo GetBattleSenceAchievInfo(LobbyPerson person)
    {    
        if(BattleSenceAchievement == null)
        {
            return null;
        }
        if(!person.AchievementHaveAndNotDone(BattleSenceAchievement.Id))
        {
            return null;
        }
        BattleSenceAchievInfo info = new BattleSenceAchievInfo();
        info.time = BattleSenceAchievement.Time;
        info.haveDamage = false;
        info.damageTime = 0;
        return info;
    }

    private static void SetUseWeaponAch(PersonType personType, Assets.Scripts.CommonServerData.Entries.Achievement ach)
    {
        useWeaponAchievements[personType] = ach;  
    }

    /// <summary>
    /// Null when Init saw no non-cyclic UseWeapon definition for that class.
    /// </summary>
    private static Achievement GetUseWeaponAchievement(PersonType personType)
    {
        if (useWeaponAchievements.ContainsKey(personType))
        {
            return useWeaponAchievements[personType];
        }
        return null;
    }

    /// <summary>
    /// Clears per-match counters only. Definitions and maxPersons are kept.
    /// </summary>
    public static void Reset()
    {
        // Clearing this flag lets the next match award first blood again.
        bHaveFirstBlood = false;
        killOnePlayersCount.Clear();
        deathCounter.Clear();
        killCounter.Clear();
        birdKillcounts.Clear();
        lastKillTime.Clear();
        MultiKill_LastKilltimes.Clear();
        killCounterFromAnotherGuild.Clear();
    }

    /// <summary>
    /// Must run before any event handler. Until then every definition is null or empty, and the
    /// handlers award nothing. Nothing here clears the lists, so each call appends its definitions
    /// to whatever earlier calls added.
    /// </summary>
    public static void Init(ServerDataCollections db)
    {
        serverDataCollection = db;
        List<Assets.Scripts.CommonServerData.Entries.Achievement> list = serverDataCollection.AchievementsList;
        for (int i = 0; i < list.Count; i++)
        {
            Assets.Scripts.CommonServerData.Entries.Achievement ach = list[i];

            switch(ach.Type)
            {
                case AchievementType.FirstBlood:
                    FirstBloodAchievement = ach;
                    break;

                case AchievementType.KillPersonWithSameType:
                    SetKillPersonWithSameTypeAchId(ach.requireClass, ach);
                    break;

                case AchievementType.KillSamePlayer:
                    KillSamePlayerAch = ach;
                    break;

                case AchievementType.LuckyBastard:
                    LuckyBastardAch = ach;
                    break;

                case AchievementType.KillWithoutDying:
                    KillWithoutDyingAchList.Add(ach);
                    break;

                case AchievementType.DieWithoutKill:
                    DieWithoutKillAchList.Add(ach);
                    break;

                case AchievementType.KillWithBirds:
                    KillWithBirdsAch = ach;
                    break;

                case AchievementType.Revenge:
                    RevengeAch = ach;
                    break;

                case AchievementType.MultiKill:
                    MultiKillAchList.Add(ach);
                    // Tracks the largest MultiKill count, so the window kept by RegisterKillTime
                    // is long enough for every MultiKill definition.
                    if(ach.Value > maxPersons)
                    {
                        maxPersons = ach.Value;
                    }
                    break;

                case AchievementType.BattleSense:
                    BattleSenceAchievement = ach;
                    break;

                case AchievementType.UseWeapon:

                    // Cyclic UseWeapon entries are not stored. The person supplies its current
                    // cyclic achievement at the time of use.
                    if(!ach.bCyclic)
                    {
                        SetUseWeaponAch(ach.requireClass, ach);
                    }
                    break;

                // achievements in Raiting
                case AchievementType.FirstVictory:
                    FirstVictory = ach;
                    break;

                case AchievementType.Raiting1:
                    Raiting1 = ach;
                    break;
                case AchievementType.Raiting2:
                    Raiting2 = ach;
                    break;
                case AchievementType.Raiting3:
                    Raiting3 = ach;
                    break;
                case AchievementType.Raiting4:
                    Raiting4 = ach;
                    break;
                case AchievementType.Raiting5:
                    Raiting5 = ach;
                    break;
                case AchievementType.Raiting6:
                    Raiting6 = ach;
                    break;

					
				// achievements about guild
                case AchievementType.KillPersonFromAnotherGuild:
                    KillPersonFromAnotherGuildAchList.Add(ach);
                    break;

                case AchievementType.KillPersonFromAnotherGuildInMatch:
                    KillPersonFromAnotherGuildInMatchAch = ach;
                    break;

                case AchievementType.VictoryGuildWar:
                    VictoryGuildWarAchList.Add(ach);
                    break;

                case AchievementType.GuildRating1:
                    GuildRating1 = ach;
                    break;
                case AchievementType.GuildRating2:
                    GuildRating2 = ach;
                    break;
                case AchievementType.GuildRating3:
                    GuildRating3 = ach;
                    break;
                case AchievementType.GuildRating4:
                    GuildRating4 = ach;
                    break;
            }
        }
        // Only the day-rating definitions Raiting1 to Raiting3 go into the daily bonus list.
        DailyAchievementsBonus = new DailyBonuses(
            new List<Achievement>
            () {
                Raiting1,
                Raiting2,
                Raiting3
            });
    }

    /// <summary>
    /// Adds the single FirstVictory point to the winner's active person. Completion is reported on
    /// target_view.
    /// </summary>
    public static void OnMapWin(LobbyLogin login, NetworkView target_view)
    {
        LobbyPerson person = login.Person;
       
        // first victory
        if (FirstVictory != null && person.AchievementHaveAndNotDone(FirstVictory.Id))
        {
            person.AchievementAddPoint(FirstVictory.Id, 1, (x) =>
            {
                OnAchievementComplete(target_view, FirstVictory, x);
            });
        }
    }

    /// <summary>
    /// Returns at once for counts of zero or less. Otherwise it adds count to the class's
    /// non-cyclic weapon achievement and then feeds the same count through the person's chain of
    /// cyclic achievements.
    /// </summary>
    public static void OnWeaponUse(LobbyLogin target, NetworkView target_view, int count)
    {
        if(count <= 0)
        {
            return;
        }
        if (logger != null)
        {
            logger.Send("OnWeaponUse " + count.ToString());
        }
        LobbyPerson person = target.Person;
        if(person != null)
        {
            // use weapon ach
            Achievement useWeaponAch = GetUseWeaponAchievement(person.Type);
            if (useWeaponAch != null && person.AchievementHaveAndNotDone(useWeaponAch.Id))
            {
                person.AchievementAddPoint(useWeaponAch.Id, count, (x) =>
                {
                    OnAchievementComplete(target_view, useWeaponAch, x);
                });
            }

            // cycle ach
            int cycleCount = count;
            // Each pass asks the person for its current cyclic achievement and adds what remains
            // of the count. Another pass runs only when AchievementAddPoint reports a leftCount
            // above zero and below the amount just added. This stops the loop when nothing is
            // left, when no open cyclic achievement comes back, or when the remainder does not
            // shrink.
            while (cycleCount > 0)
            {
                int tmp = cycleCount;
                cycleCount = 0;
                // Any achievement the person reports through this callback is announced as reset
                // on target_view.
                Achievement cycleAch = person.GetCurrentCyclicAchievement((ach) =>
                {
                    OnAchievementReset(target_view, ach);
                });
                if (cycleAch != null && person.AchievementHaveAndNotDone(cycleAch.Id))
                {
                    int leftCount;
                    bool complete = person.AchievementAddPoint(cycleAch.Id, tmp, (x) =>
                    {
                        OnAchievementComplete(target_view, cycleAch, x);
                    }, out leftCount);
                    // Progress that did not complete the achievement is sent as an update instead
                    // of a completion.
                    if(!complete)
                    {
                        OnAchievementUpdate(target_view, cycleAch);
                    }
                    if(leftCount > 0 && leftCount < tmp)
                    {
                        cycleCount = leftCount;
                    }
                }
            }
        }
    }

    /// <summary>
    /// typeAch 1 or 2 selects GuildRating1 or GuildRating2 for day ratings, and GuildRating3 or
    /// GuildRating4 otherwise. Any other value awards nothing. Every person on the login has the
    /// achievement reset and awarded again, and the rewards go to the login once.
    /// </summary>
    public static void OnInGuildRaiting(LobbyLogin login, int typeAch, bool dayRating)
    {
        if (login == null)
        {
            return;
        }

        Achievement achv = null;

        if(dayRating)
        {
            switch(typeAch)
            {
                case 1:
                    achv = GuildRating1;
                    break;
                case 2:
                    achv = GuildRating2;
                    break;
            }
        }
        else
        {
            switch (typeAch)
            {
                case 1:
                    achv = GuildRating3;
                    break;
                case 2:
                    achv = GuildRating4;
                    break;
            }
        }

        if (achv != null)
        {
            foreach(LobbyPerson person in login.persons.Values)
            {
                PersonAchievement pAch = person.achievements.personAchievements[achv.Id];
                // Resetting before adding the point lets the same rating achievement be earned
                // again in every rating period.
                pAch.Reset();
                LobbyPerson _person = person;
         
                person.AchievementAddPoint(achv.Id, 1, (x) =>
                {

                    // Day ratings get a reset date 23 hours ahead and other ratings 167 hours
                    // ahead. needNotify, haveNewAchievements and the exclamation sign mark the
                    // achievement as new for this person.
                    if (dayRating)
                    {
                        x.resetDate = DateTime.Now.AddHours(23);
                    }
                    else
                    {
                        x.resetDate = DateTime.Now.AddHours(167);
                    }

                    x.needNotify = true;
                    _person.achievements.haveNewAchievements = true;
                    _person.AddSign(SignedButtonType.Achievement, SignType.Exclamation);
                });
            }

            // Rewards are granted once per login, outside the per-person loop. This happens
            // whether or not any completion callback ran.
            if (serverDataCollection != null)
            {
                foreach (Reward reward in achv.rewards)
                {
                    serverDataCollection.AddGameBonus(login, reward, GetCurrencySource.AchievementReward);
                }
            }
        }
    }

    /// <summary>
    /// Same pattern for a single person. personType selects the entry in login.persons. typeAch 1
    /// to 3 picks Raiting1 to Raiting3 for day ratings or Raiting4 to Raiting6 otherwise. Here the
    /// rewards come from x.rewards inside the completion callback.
    /// </summary>
    public static void OnInRaiting(LobbyLogin login, int personType, int typeAch, bool dayRating)
    {
        if(login == null)
        {
            return;
        }

        PersonType pType = (PersonType)personType;
        LobbyPerson person = login.persons[pType];
        Achievement achv = null;
        switch(typeAch)
        {
            case 1:
                if (dayRating)
                    achv = Raiting1;
                else
                    achv = Raiting4;
                break;

            case 2:
                if (dayRating)
                    achv = Raiting2;
                else
                    achv = Raiting5;
                break;
            case 3:
                if (dayRating)
                    achv = Raiting3;
                else
                    achv = Raiting6;
                break;
        }
        if (achv != null)
        {
            PersonAchievement pAch = person.achievements.personAchievements[achv.Id];
            pAch.Reset();
            person.AchievementAddPoint(achv.Id, 1, (x) =>
            {
                if (serverDataCollection != null)
                {
                    foreach (Reward reward in x.rewards)
                    {
                        serverDataCollection.AddGameBonus(login, reward, GetCurrencySource.AchievementReward);
                    }
                }

                if (dayRating)
                {
                    x.resetDate = DateTime.Now.AddHours(23);
                }
                else
                {
                    x.resetDate = DateTime.Now.AddHours(167);
                }
                
                x.needNotify = true;
                person.achievements.haveNewAchievements = true;
                person.AddSign(SignedButtonType.Achievement, SignType.Exclamation);
            });
        }
    }

    /// <summary>
    /// Returns without touching any counter if either side has no active person. All counters are
    /// updated before the checks, so every check sees this kill included. The killer's kill streak
    /// and the victim's death streak rise, and the killer's death streak and the victim's kill
    /// streak drop to 0.
    /// </summary>
    public static void OnKillTarget(LobbyLogin killer, NetworkView killer_view, LobbyLogin target, NetworkView target_view, bool useBird)
    {
        LobbyPerson person = killer.Person;
        LobbyPerson target_person = target.Person;
        if (person == null || target_person == null)
        {
            return;
        }

        // kill the same player count
        int killPlayerCount = 1;
        AddKillPlayer(killer.loginId, target.loginId, out killPlayerCount);

        int killerKillCounter = 0;
        IncreaseKillCounter(killer.loginId, out killerKillCounter);
        ResetDeathCounter(killer.loginId);
        int targetDeathCounter = 0;
        IncreaseDeathCounter(target.loginId, out targetDeathCounter);
        ResetKillCounter(target.loginId);
        // kill with birds count
        int killWithBirdsCount = 0;
        if (useBird)
        {
            AddBirdKillcount(killer.loginId, out killWithBirdsCount);
        }
        // Stored for the killer, so that a later kill of this killer can count as Revenge.
        SetLastKillTime(killer.loginId);
        RegisterKillTime(killer.loginId);

        //First Blood Ach
        if(!bHaveFirstBlood)
        {
            if(FirstBloodAchievement != null && person.AchievementHaveAndNotDone(FirstBloodAchievement.Id))
            {
                person.AchievementAddPoint(FirstBloodAchievement.Id, 1, (x) =>
                {
                    OnAchievementComplete(killer_view, FirstBloodAchievement, x);
                });
            }
            bHaveFirstBlood = true;
        }
        // Kill Person With Same Type;
        if(person.Type == target_person.Type)
        {
            Achievement ach = GetKillPersonWithSameTypeAchId(person.Type);
            if (ach != null && person.AchievementHaveAndNotDone(ach.Id))
            {
                person.AchievementAddPoint(ach.Id, 1, (x) =>
                {
                    OnAchievementComplete(killer_view, ach, x);
                });
            }
        }
        //Kill Same Player
        if(killPlayerCount > 1 &&
            KillSamePlayerAch != null && KillSamePlayerAch.Value <= killPlayerCount && 
            person.AchievementHaveAndNotDone(KillSamePlayerAch.Id))
        {
            // Needs a streak of at least two kills on the same victim that also reaches Value. One
            // point is added per qualifying kill.
            person.AchievementAddPoint(KillSamePlayerAch.Id, 1, (x) =>
            {
                OnAchievementComplete(killer_view, KillSamePlayerAch, x);
            });
        }
        //Lucky Bastard Ach
        if(LuckyBastardAch != null)
        {
            // Health is read from the killer's own behaviour. For example, Value 2 allows the
            // award when the killer's Health is 200 or less.
            ServerPersonBehaviour behaviour = killer_view.GetComponent<ServerPersonBehaviour>();
            if(behaviour != null && 100 * LuckyBastardAch.Value >= behaviour.Health &&
                person.AchievementHaveAndNotDone(LuckyBastardAch.Id))
            {
                person.AchievementAddPoint(LuckyBastardAch.Id, 1, (x) =>
                {
                    OnAchievementComplete(killer_view, LuckyBastardAch, x);
                });
            }
        }
        //Kill Without Dying Ach
        if(killerKillCounter > 1)
        {
            // Only streaks of two or more are tested. Every open definition whose Value has been
            // reached gains a point, so several can fire on one kill, and they keep firing on
            // later kills in the same streak.
            for(int i = 0; i < KillWithoutDyingAchList.Count; i++)
            {
                Achievement ach = KillWithoutDyingAchList[i];
                if(ach.Value <= killerKillCounter && person.AchievementHaveAndNotDone(ach.Id))
                {
                    person.AchievementAddPoint(ach.Id, 1, (x) =>
                    {
                        OnAchievementComplete(killer_view, ach, x);
                    });
                }
            }
        }

        //Die Without Kill Ach
        if(targetDeathCounter > 1)
        {
            // Awarded to the victim through target_view once their deaths without a kill reach a
            // definition's Value.
            for (int i = 0; i < DieWithoutKillAchList.Count; i++)
            {
                Achievement ach = DieWithoutKillAchList[i];
                if (ach.Value <= targetDeathCounter && target_person.AchievementHaveAndNotDone(ach.Id))
                {
                    target_person.AchievementAddPoint(ach.Id, 1, (x) =>
                    {
                        OnAchievementComplete(target_view, ach, x);
                    });
                }
            }
        }

        //Kill with birds ach
        if(killWithBirdsCount > 1 && 
            KillWithBirdsAch != null && KillWithBirdsAch.Value <= killWithBirdsCount &&
            person.AchievementHaveAndNotDone(KillWithBirdsAch.Id))
        {
            // Bird kills are counted only when useBird is true. Otherwise killWithBirdsCount stays
            // 0 and this branch cannot run.
            person.AchievementAddPoint(KillWithBirdsAch.Id, 1, (x) =>
            {
                OnAchievementComplete(killer_view, KillWithBirdsAch, x);
            });
        }

        //Revenge ach
        if(RevengeAch != null && CheckLastKill(target.loginId, RevengeAch.Time) &&
            person.AchievementHaveAndNotDone(RevengeAch.Id))
        {
            // The victim made a kill less than RevengeAch.Time seconds ago.
            person.AchievementAddPoint(RevengeAch.Id, 1, (x) =>
            {
                OnAchievementComplete(killer_view, RevengeAch, x);
            });
        }

        //Multi kill ach
        for(int i = 0; i < MultiKillAchList.Count; i++)
        {
            Achievement ach = MultiKillAchList[i];
            // Value is the number of kills and Time is the window in seconds that CheckMultiKills
            // tests against.
            if(person.AchievementHaveAndNotDone(ach.Id) && CheckMultiKills(killer.loginId, ach.Value, ach.Time))
            {
                person.AchievementAddPoint(ach.Id, 1, (x) =>
                {
                    OnAchievementComplete(killer_view, ach, x);
                });
            }
        }

        Sos.Debug("target.GuildId = " + target.GuildId + " killer.GuildId = " + killer.GuildId);
        // A guild kill counts only in Deathmatch, only when both logins belong to a guild (GuildId
        // is not -1), and only when the guilds differ.
        foreach (Achievement KillPersonFromAnotherGuildAch in KillPersonFromAnotherGuildAchList)
        {
            // Kill Person From Another Guild Ach
            if (KillPersonFromAnotherGuildAch != null && person.AchievementHaveAndNotDone(KillPersonFromAnotherGuildAch.Id) && GameTypeManager.CurrentGameType == GameType.Deathmatch && target.GuildId != -1 && killer.GuildId != -1 && target.GuildId != killer.GuildId)
            {
                bool closed = person.AchievementAddPoint(KillPersonFromAnotherGuildAch.Id, 1, (x) =>
                {
                    OnAchievementComplete(killer_view, KillPersonFromAnotherGuildAch, x);
                });
                if (!closed)
                {
                    OnAchievementUpdate(killer_view, KillPersonFromAnotherGuildAch);
                }
            }
        }
        // The per-match count grows only for qualifying guild kills. Each further kill at or above
        // Value adds another point while the achievement is open.
        int count = 0;
        killCounterFromAnotherGuild.TryGetValue(killer.loginId, out count);
        if (KillPersonFromAnotherGuildInMatchAch != null && person.AchievementHaveAndNotDone(KillPersonFromAnotherGuildInMatchAch.Id) && GameTypeManager.CurrentGameType == GameType.Deathmatch && target.GuildId != -1 && killer.GuildId != -1 && target.GuildId != killer.GuildId)
        {
            ++count;
            killCounterFromAnotherGuild[killer.loginId] = count;
            if (KillPersonFromAnotherGuildInMatchAch.Value <= count)
            {
                person.AchievementAddPoint(KillPersonFromAnotherGuildInMatchAch.Id, 1, (x) =>
                {
                    OnAchievementComplete(killer_view, KillPersonFromAnotherGuildInMatchAch, x);
                });
            }
        }
    }

    /// <summary>
    /// Adds a point to each open VictoryGuildWar definition. Unfinished ones send a progress update
    /// instead.
    /// </summary>
    public static void VictoryGuildWar(LobbyLogin login, NetworkView view)
    {
        LobbyPerson person = login.Person;
        foreach (Achievement VictoryGuildWarAch in VictoryGuildWarAchList)
        {
            // Victory Guild War Ach
            if (VictoryGuildWarAch != null && person.AchievementHaveAndNotDone(VictoryGuildWarAch.Id))
            {
                bool closed = person.AchievementAddPoint(VictoryGuildWarAch.Id, 1, (x) =>
                {
                    OnAchievementComplete(view, VictoryGuildWarAch, x);
                });
                if (!closed)
                {
                    OnAchievementUpdate(view, VictoryGuildWarAch);
                }
            }
        }
    }

    /// <summary>
    /// This helper and the two below do nothing when the view has no ServerPersonBehaviour.
    /// </summary>
    private static void OnAchievementUpdate(NetworkView view, Achievement ach)
    {
        ServerPersonBehaviour behaviour = view.GetComponent<ServerPersonBehaviour>();
        if (behaviour != null)
        {
            behaviour.AchievementUpdate(ach);
        }
    }

    private static void OnAchievementComplete(NetworkView view, Achievement ach, PersonAchievement pAch)
    {
        ServerPersonBehaviour behaviour = view.GetComponent<ServerPersonBehaviour>();
        if (behaviour != null)
        {
            behaviour.AchievementComplete(ach, pAch);
        }
    }

    private static void OnAchievementReset(NetworkView view, Achievement ach)
    {
        ServerPersonBehaviour behaviour = view.GetComponent<ServerPersonBehaviour>();
        if (behaviour != null)
        {
            behaviour.AchievementReset(ach);
        }
    }

    /// <summary>
    /// Called by BattleSenceAchievInfo.Check once its delay has passed. Inside the completion
    /// callback it reports the achievement and resets the behaviour's battle-sense tracking.
    /// </summary>
    public static void CheckAndAddBattleStateAchievement(ServerPersonBehaviour serverPersonBehaviour)
    {
        if (serverPersonBehaviour == null)
        {
            return;
        }
        LobbyPerson person = serverPersonBehaviour.GetPerson();
        if (person == null)
        {
            return;
        }

        Achievement battleSenseAch = BattleSenceAchievement;
        if (battleSenseAch != null && person.AchievementHaveAndNotDone(battleSenseAch.Id))
        {
            person.AchievementAddPoint(battleSenseAch.Id, 1, (x) =>
            {
                NetworkView view = serverPersonBehaviour.GetComponent<NetworkView>();
                if (view != null)
                {
                    OnAchievementComplete(view, battleSenseAch, x);
                }
                serverPersonBehaviour.ResetBattleStateAchievementInfo();
            });
        }
    }
}
