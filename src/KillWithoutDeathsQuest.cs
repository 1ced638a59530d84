/*
 * Counts the owner's kills of other players in a row without dying, optionally restricted to kills
 * with or without a bird. Init, outside duel mode and when the quest is not complete, stores the
 * owner, resets progress and subscribes to kill events. The owner's death resets progress; a
 * matching kill calls IncrementProgress, and the handler unsubscribes once Complete is true.
 * EnterLobby also resets unfinished progress.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.Utils.Common;
using uLink;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.CommonServerData;


internal class KillWithoutDeathsQuest : IQuest
{
    LobbyLogin owner;
    ServerPersonBehaviour spb;

    /// <summary>
    /// Bird filter applied in OnKillTarget, read from the UseBird node.
    /// </summary>
    BoolOrNull UseBird = BoolOrNull.Null;

    public KillWithoutDeathsQuest(XmlNode node)
        : base(node)
    {
        // Count defaults to -1 when the node lacks it.
        progressMax = XmlUtils.getInt(node, "Count", -1);
        UseBird = EntryHelper.GeBoolOrNull(XmlUtils.getString(node, "UseBird", String.Empty).ToLower());
    }
    public KillWithoutDeathsQuest()
    {
    }

    public override void Init(ServerPersonBehaviour spb, GameType gType)
    {
        if (gType == GameType.DuelMode)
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
        InstanceEvents.OnKillTarget += OnKillTarget;
        // Each Init starts the streak from zero.
        this.progress = 0;
    }

    void OnKillTarget(LobbyLogin killer, LobbyLogin target, bool useBird, GameType gType)
    {
        if (target == this.owner)
        {
            // The death reset runs before the bird filter, so it applies whatever bird setting the
            // quest has.
            progress = 0;
            return;
        }

        // True means only bird kills count, False means only non-bird kills count; any other value
        // counts both.
        if ( (UseBird == BoolOrNull.True && !useBird) || (UseBird == BoolOrNull.False && useBird) )
            return;
            
        if ((this.owner == killer) && (killer != target))
        {
            this.IncrementProgress(killer, spb);
        }
        if (Complete)
        {
            Remove();
        }
    }

    public override void Remove()
    {
        InstanceEvents.OnKillTarget -= OnKillTarget;
    }

    internal override Dictionary<string, string> GetParameters()
    {
        Dictionary<string, string> d = new Dictionary<string, string>();
        d.Add("Kill", progressMax.ToString());
        return d;
    }

    internal override IQuest Clone()
    {
        return new KillWithoutDeathsQuest()
        {
            Id = this.Id,
            progress = this.progress,
            progressMax = this.progressMax,
            RewardIsTaken = this.RewardIsTaken,
            prizes = this.prizes,
            questType = this.questType,
            UseBird = this.UseBird
        };
    }

    public override void EnterLobby()
    {
        if (!this.Complete)
            progress = 0;
    }
}
