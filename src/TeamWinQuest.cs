/*
 * Counts team-mode matches in which the owner is online and on the winning team. Init subscribes
 * to game stop only in team mode and only while the quest is incomplete. The handler compares each
 * statistics row with the owner and the winning team id, adds at most one progress step per match,
 * and then unsubscribes.
 */
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.InstanceServer;
using Assets.Scripts.Utils.Common;

internal class TeamWinQuest : IQuest
{
    private LobbyLogin owner;
    private ServerPersonBehaviour spb;

    public TeamWinQuest(XmlNode node)
        : base(node)
    {
        // Count is the number of wins required.
        progressMax = XmlUtils.getInt(node, "Count",-1);
    }

    public TeamWinQuest()
    { }


    internal override IQuest Clone()
    {
        return new TeamWinQuest() { Id = Id,
            progress = progress,
            progressMax = progressMax,
            RewardIsTaken = RewardIsTaken,
            prizes = prizes,
            questType = questType
        };
    }

    public override void Init(ServerPersonBehaviour spb,GameType gType)
    {
        if (gType != GameType.TeamMode)
            return;
        if (Complete)
            return;
        uLink.NetworkView view = spb.GetComponent<uLink.NetworkView>();
        owner = spb.GetLobbyLoginByNetworkPlayer(view.owner);
        this.spb = spb;
        InstanceEvents.OnGameStop += OnGameStop;
    }

    private void OnGameStop(List<PersonStatistics> list, int teamId,GameType gType)
    {
        // The loop stops at the first matching row, so a duplicated row cannot count twice.
        for(int i =0;i<list.Count;i ++)
        {
            PersonStatistics ps = list[i];
            if (ps.bOnline && ps.loginId == owner.loginId && ps.TeamId == teamId)
            {
                IncrementProgress(owner, spb);                
                break;
            }           
        }
        // Unsubscribes after every match, so a new Init is needed to follow the next one.
        Remove();
    }

    public override void Remove()
    {
        InstanceEvents.OnGameStop -= OnGameStop;
    }

    internal override Dictionary<string, string> GetParameters()
    {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("MatchToWin", progressMax.ToString());
        return dic;
    }
}
