/*
 * Counts matches of one configured game type that the owner finishes online without dying. Init
 * subscribes to the game-stop event only for that game type and only while the quest is
 * incomplete. When the game stops, the owner's statistics row is checked, progress may rise by
 * one, and the handler unsubscribes itself, so each Init covers a single match.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.InstanceServer;
using Assets.Scripts.Utils.Common;

internal class NeverDieQuest : IQuest
{
    private LobbyLogin owner;
    private ServerPersonBehaviour spb;
    private GameType gameType = GameType.Deathmatch;

    public NeverDieQuest(XmlNode node)
        : base(node)
    {
        // Count is the number of deathless matches required.
        progressMax = XmlUtils.getInt(node, "Count",-1);

        this.gameType = EntryHelper.GetGameType(XmlUtils.getString(node, "GameType", string.Empty).ToLower());
    }

    public NeverDieQuest()
    { }


    /// <summary>
    /// The clone shares the prototype's prizes list rather than copying it.
    /// </summary>
    internal override IQuest Clone()
    {
        return new NeverDieQuest() { Id = Id,
            progress = progress,
            progressMax = progressMax,
            RewardIsTaken = RewardIsTaken,
            prizes = prizes,
            gameType =gameType,
            questType = questType
        };
    }

    public override void Init(ServerPersonBehaviour spb,GameType gType)
    {
        if (this.gameType != gType)
            return;
        if (Complete)
            return;
        uLink.NetworkView view = spb.GetComponent<uLink.NetworkView>();
        owner = spb.GetLobbyLoginByNetworkPlayer(view.owner);
        this.spb = spb;
        InstanceEvents.OnGameStop += OnGameStop;
    }

    private void OnGameStop(List<PersonStatistics> list, int winTeamId,GameType gType)
    {
        // Finds the owner's row by login id; an owner missing from the list gets no progress.
        PersonStatistics pStat = list.Find(x => x.loginId == owner.loginId);
        if (pStat != null && pStat.bOnline && pStat.DeathCounter <= 0)
        {
            IncrementProgress(owner, spb);
        }
        // Unsubscribes whether or not progress was made.
        Remove();
    }

    public override void Remove()
    {
        InstanceEvents.OnGameStop -= OnGameStop;
    }

    internal override Dictionary<string, string> GetParameters()
    {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("NoDeath", progressMax.ToString());
        return dic;
    }
}
