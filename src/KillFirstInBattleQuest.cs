/*
 * Rewards the owner for making the first kill seen in a battle of the configured game type. Init,
 * for a matching type and an incomplete quest, stores the owner, clears existKill and subscribes
 * to kill events. The handler acts only on the first kill event it receives. If the owner is the
 * killer it calls IncrementProgress, and in every case it then unsubscribes, so later kills in the
 * same battle are ignored.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.Utils.Common;
using uLink;
using Assets.Scripts.CommonServerData.Entries;

/// <summary>
/// Убить первым в бою 
/// </summary>
internal class KillFirstInBattleQuest : IQuest
{
    LobbyLogin owner;
    ServerPersonBehaviour spb;
    GameType gameType = GameType.Deathmatch;

    public KillFirstInBattleQuest(XmlNode node)
        : base(node)
    {
        // Count defaults to -1 when the node lacks it.
        progressMax = XmlUtils.getInt(node, "Count", -1);
        gameType = EntryHelper.GetGameType(XmlUtils.getString(node, "GameType", String.Empty).ToLower());
    }
    public KillFirstInBattleQuest()
    {
    }
    /// <summary>
    /// Per instance: the first kill this quest's handler sees marks the battle as having
    /// had its first kill.
    /// </summary>
    bool existKill = false;
    internal override IQuest Clone()
    {
        return new KillFirstInBattleQuest()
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
        // Other game types leave the quest idle for this battle.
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
        // Cleared on every Init so that a new battle gets its own first kill.
        existKill = false;
        InstanceEvents.OnKillTarget += OnKillTarget;
    }

    void OnKillTarget(LobbyLogin killer, LobbyLogin target, bool useBird, GameType gType)
    {
        if (this.owner == killer)
        {
            if (!existKill)
            {
                this.IncrementProgress(killer, spb);
            }
        }
        // Set before the check below, so the condition is always true and the handler unsubscribes
        // after its first call.
        existKill = true;
        if (Complete || existKill)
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
        // Reports progressMax under the FirstKill key.
        d.Add("FirstKill", progressMax.ToString());
        return d;
    }
}
