/*
 * Counts the owner's kills of other players in battles of the configured game type. Init attaches
 * the kill handler only when the battle type matches and the quest is not complete. The handler
 * calls IncrementProgress for each kill by the owner that is not a self-kill, and unsubscribes
 * once Complete is true.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.Utils.Common;
using uLink;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.CommonServerData;

internal class KillQuest : IQuest
{
    LobbyLogin owner;
    ServerPersonBehaviour spb;
    GameType gameType = GameType.Deathmatch;

    public KillQuest(XmlNode node)
        : base(node)
    {
        // Count defaults to -1 when missing from the node.
        progressMax = XmlUtils.getInt(node, "Count", -1);
        gameType = EntryHelper.GetGameType(XmlUtils.getString(node, "GameType", String.Empty).ToLower());
    }
    public KillQuest()
    {
    }

    internal override IQuest Clone()
    {
        return new KillQuest()
        {
            Id = this.Id,
            progress = this.progress,
            progressMax = this.progressMax,
            RewardIsTaken = this.RewardIsTaken,
            prizes = this.prizes,
            gameType = gameType,
            questType = this.questType,
        };
    }

    public override void Init(ServerPersonBehaviour spb, GameType gType)
    {
        if (gType != gameType)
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
        // Unlike KillByClass, Init leaves progress as it is, and nothing in this class resets it
        // between battles.
        InstanceEvents.OnKillTarget += OnKillTarget;
    }

    void OnKillTarget(LobbyLogin killer, LobbyLogin target, bool useBird, GameType gType)
    {
        // A kill of oneself never counts.
        if (this.owner == killer && killer != target)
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
        // Reports the target count under the Kill key.
        return d;
    }

}
