/*
 * Tracks a quest that counts a finished match toward its goal when the owner ends in one of the
 * configured places and has made no kill without a bird during that match. Init subscribes to two
 * instance events only when the match type equals the configured one and the quest is not yet
 * complete. It also stores the owner's login and behaviour for later calls. A kill by the owner
 * with useBird false unsubscribes both handlers, so the game-stop check never runs for that match.
 * At game stop the owner's place is checked, IncrementProgress is called on a match, and both
 * handlers are then unsubscribed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Assets.Scripts.Utils.Common;
using uLink;
using Assets.Scripts.InstanceServer;
using Assets.Scripts.CommonServerData.Entries;

/// <summary>
/// попасть на X место используя cистему Баффов».
/// </summary>
internal class FinalPlaceUseBirdQuest : IQuest
{
    /// <summary>
    /// Accepted finishing places, counted from 1, read from the Places node.
    /// </summary>
    List<int> places;
    LobbyLogin owner;
    ServerPersonBehaviour spb;
    GameType gameType = GameType.Deathmatch;
    public FinalPlaceUseBirdQuest(XmlNode node)
        : base(node)
    {
        // Count defaults to 1 when the node lacks it.
        progressMax = XmlUtils.getInt(node, "Count", 1);
        gameType = EntryHelper.GetGameType(XmlUtils.getString(node, "GameType", String.Empty).ToLower());
        places = XmlUtils.getList(node, "Places");
    }
    public FinalPlaceUseBirdQuest()
    {
    }

    internal override IQuest Clone()
    {
        // The clone is handed the same places list object as this instance, not a copy.
        return new FinalPlaceUseBirdQuest()
        {
            Id = this.Id,
            progress = this.progress,
            progressMax = this.progressMax,
            RewardIsTaken = this.RewardIsTaken,
            prizes = this.prizes,
            gameType = gameType,
            questType = this.questType,
            places = this.places
        };
    }

    public override void Init(ServerPersonBehaviour spb, GameType gType)
    {
        // Only a match of the configured type is tracked; otherwise no handlers are attached and
        // owner stays unset.
        if (gameType != gType)
        {
            return;
        }


        if (Complete)
        {
            return;
        }
        NetworkView netView = spb.GetComponent<NetworkView>();
        this.owner = spb.GetLobbyLoginByNetworkPlayer(netView.owner);
        this.spb = spb;

        InstanceEvents.OnGameStop += OnGameStop;
        InstanceEvents.OnKillTarget += OnKillTarget;
    }

    /// <summary>
    /// check Kill with Birds
    /// </summary>
    void OnKillTarget(LobbyLogin killer, LobbyLogin target, bool useBird, GameType gType)
    {
        // Unsubscribing here also drops the game-stop handler, so one non-bird kill rules out
        // progress for the rest of this match.
        if (owner == killer && useBird == false)
        {
            Remove();
            return;
        }
    }

    void OnGameStop(List<PersonStatistics> list, int winTeamId, GameType gType)
    {
        // The place is the list index plus one; offline entries are skipped but still take up an
        // index. For example, with Places {1,2}, an online owner at index 1 is place 2 and counts.
        for (int i = 0; i < list.Count; i++)
        {
            PersonStatistics ps = list[i];
            if (!ps.bOnline)
                continue;
            if (ps.loginId == owner.loginId)
            {
                if (places.Contains(i + 1))
                {
                    this.IncrementProgress(owner, spb);
                    break;
                }
            }
        }
        // Runs whether or not progress was made, so each Init covers a single match.
        Remove();
    }

    public override void Remove()
    {
        InstanceEvents.OnGameStop -= OnGameStop;
        InstanceEvents.OnKillTarget -= OnKillTarget;
    }

    internal override Dictionary<string, string> GetParameters()
    {
        Dictionary<string, string> d = new Dictionary<string, string>();
        d.Add("MatchToWin", this.progressMax.ToString());
        return d;
    }



}
