/*
 * Tracks a quest completed by finishing a match of one configured game type in a listed place,
 * optionally after dying a minimum number of times. Init attaches kill and game-stop handlers;
 * kills count the owner's deaths, and game stop checks the death minimum, then the owner's place
 * in the statistics list, and detaches both handlers either way.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Xml;
using uLink;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.InstanceServer;
using System.Linq;
using Assets.Scripts.Utils.Common;
using UnityEngine;
using XmlUtils = Assets.Scripts.Utils.Common.XmlUtils;


internal class FinalPlaceQuest : IQuest
{
    private List<int> places;

    private int dieCountMin;

    private LobbyLogin owner;

    private ServerPersonBehaviour spb;

    private int dieCount = 0;

    private GameType gameType = GameType.Deathmatch;

    public FinalPlaceQuest(XmlNode node) : base(node)
    {
        // One qualifying finish completes the quest.
        this.progressMax = 1;
        this.gameType = EntryHelper.GetGameType(XmlUtils.getString(node, "GameType", string.Empty).ToLower());
        this.places = XmlUtils.getList(node, "Places");
        // -1 means no death minimum is enforced, and GetParameters reports it unchanged.
        this.dieCountMin = XmlUtils.getInt(node, "DieCountMin", -1);
    }

    public FinalPlaceQuest()
    {
    }

    internal override IQuest Clone()
    {
        // The clone shares the same places list object, while owner, spb and dieCount start unset.
        return new FinalPlaceQuest()
        {
            Id = this.Id,
            progress = this.progress,
            progressMax = this.progressMax,
            RewardIsTaken = this.RewardIsTaken,
            prizes = this.prizes,
            gameType = this.gameType,
            questType = this.questType,
            places = this.places,
            dieCountMin = this.dieCountMin,
        };
    }

    public override void Init(ServerPersonBehaviour spb, GameType gType)
    {
        // Handlers attach only for a matching game type on an unfinished quest, so other matches
        // never count.
        if (this.gameType != gType)
        {
            return;
        }

        if (this.Complete)
        {
            return;
        }

        this.owner = spb.GetLobbyLoginByNetworkPlayer(spb.GetComponent<uLink.NetworkView>().owner);
        this.spb = spb;
        // Deaths are counted per match, starting from zero at each Init.
        this.dieCount = 0;

        InstanceEvents.OnGameStop += this.OnGameStop;
        InstanceEvents.OnKillTarget += this.OnKillTarget;
    }

    private void OnKillTarget(LobbyLogin killer, LobbyLogin target, bool useBird, GameType gType)
    {
        if (this.owner == target)
        {
            this.dieCount += 1;
        }
    }

    private void OnGameStop(List<PersonStatistics> list, int winTeamId, GameType gType)
    {
        // With too few deaths, the handlers are detached for this match and no progress is given.
        if (this.dieCountMin != -1 && this.dieCount < this.dieCountMin)
        {
            this.Remove();
            return;
        }

        for (int i = 0; i < list.Count; ++i)
        {
            PersonStatistics ps = list[i];
            // Places are 1-based list positions: with Places {1,2}, an owner at index 1 is in
            // place 2 and progresses, unless marked offline.
            if (ps.bOnline && ps.loginId == this.owner.loginId && this.places.Contains(i + 1))
            {
                this.IncrementProgress(owner, spb);
                break;
            }
        }

        this.Remove();
    }

    public override void Remove()
    {
        InstanceEvents.OnGameStop -= this.OnGameStop;
        InstanceEvents.OnKillTarget -= this.OnKillTarget;
    }

    internal override Dictionary<string, string> GetParameters()
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        result.Add("Death", this.dieCountMin.ToString());
        return result;
    }
}
