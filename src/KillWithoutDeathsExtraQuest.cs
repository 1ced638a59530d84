/*
 * Tracks an unbroken kill streak that must start with a set number of bird kills, followed by a
 * set number of non-bird kills. Init, outside duel mode and when the quest is not complete, stores
 * the owner, resets progress and subscribes to kill events. The owner's death, or a kill of the
 * wrong kind for the current phase, resets progress to 0. EnterLobby also resets unfinished
 * progress.
 */
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.Utils.Common;
using uLink;
using Assets.Scripts.CommonServerData.Entries;

internal class KillWithoutDeathsExtraQuest : IQuest
{
    int useBirdKillMax = 0;
    int notUseBirdKillMax = 0;
    LobbyLogin owner;
    ServerPersonBehaviour spb;


    public KillWithoutDeathsExtraQuest(XmlNode node)
        : base(node)
    {
        useBirdKillMax = XmlUtils.getInt(node, "UseBirdKill", -1);
        notUseBirdKillMax = XmlUtils.getInt(node, "NotUseBirdKill", -1);
        // The goal is the sum of both phases; for example, UseBirdKill 2 and NotUseBirdKill 3 give
        // 5. With both nodes missing, each is -1 and the sum is -2.
        progressMax = useBirdKillMax + notUseBirdKillMax;
    }
    public KillWithoutDeathsExtraQuest()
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
        this.progress = 0;
    }

    void OnKillTarget(LobbyLogin killer, LobbyLogin target, bool useBird, GameType gType)
    {
        if (target == this.owner)
        {
            // Dying breaks the streak before any killer check, even when the owner is also the
            // killer.
            progress = 0;
            return;
        }
        if (killer != owner)
            return;




        // Progress selects the phase: with UseBirdKill 2, progress 0 and 1 need bird kills, and
        // from 2 on only non-bird kills advance it.
        if (progress < useBirdKillMax)
        {
            if (useBird)
                this.IncrementProgress(killer, spb);
            else
                progress = 0;
        }
        else
        {
            if (!useBird)
                this.IncrementProgress(killer, spb);
            else
                progress = 0;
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
        // AltKill carries the bird-kill count and Kill the non-bird count.
        d.Add("AltKill", useBirdKillMax.ToString());
        d.Add("Kill", notUseBirdKillMax.ToString());
        return d;
    }

    internal override IQuest Clone()
    {
        return new KillWithoutDeathsExtraQuest()
        {
            Id = this.Id,
            progress = this.progress,
            progressMax = this.progressMax,
            RewardIsTaken = this.RewardIsTaken,
            prizes = this.prizes,
            questType = this.questType,
            useBirdKillMax = this.useBirdKillMax,
            notUseBirdKillMax = this.notUseBirdKillMax
        };
    }

    public override void EnterLobby()
    {
        if (!this.Complete)
            progress = 0;
    }
}
