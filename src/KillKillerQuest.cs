/*
 * Completes once the owner kills the player who last killed them, within timeSec seconds of that
 * death. Init stores the owner and subscribes to kill events unless the quest is complete. The
 * handler remembers the most recent killer of the owner and the Unity time of that death, then
 * checks later kills against both.
 */
using System.Xml;
using Assets.Scripts.Utils.Common;
using uLink;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.CommonServerData;
using UnityEngine;

/// <summary>
/// Убить того кто убил тебя
/// </summary>
internal class KillKillerQuest : IQuest
{
    LobbyLogin owner;
    ServerPersonBehaviour spb;
    /// <summary>
    /// Revenge window in seconds; 60 unless TimeSec gives another value.
    /// </summary>
    int timeSec = 60;
    public KillKillerQuest(XmlNode node)
        : base(node)
    {
        // Fixed at one revenge kill; no Count node is read.
        progressMax = 1;
        timeSec = XmlUtils.getInt(node, "TimeSec", 60);

    }
    public KillKillerQuest()
    {
    }

    internal override IQuest Clone()
    {
        return new KillKillerQuest()
        {
            Id = this.Id,
            progress = this.progress,
            progressMax = this.progressMax,
            RewardIsTaken = this.RewardIsTaken,
            prizes = this.prizes,
            questType = this.questType,
            timeSec = this.timeSec,
        };
    }

    public override void Init(ServerPersonBehaviour spb, GameType gType)
    {
        if (Complete)
        {
            return;
        }
        uLink.NetworkView netView = spb.GetComponent<uLink.NetworkView>();
        this.owner = spb.GetLobbyLoginByNetworkPlayer(netView.owner);
        this.spb = spb;
        InstanceEvents.OnKillTarget += OnKillTarget;
    }
    LobbyLogin myKiller;
    float killTime;
    void OnKillTarget(LobbyLogin killer, LobbyLogin target, bool useBird, GameType gType)
    {
        if (target == this.owner)
        {
            // A newer death replaces the earlier killer and restarts the window.
            myKiller = killer;
            killTime = Time.time;
            return;
        }
        if (myKiller == null)
            return;

        // Example: death at Time.time 100 with timeSec 60; killing that killer at 150 counts (50 <
        // 60), at 165 it does not.
        if ((this.owner == killer) && (target == myKiller) && (Time.time - killTime < timeSec))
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
}
