/*
 * Counts the owner's kills of other players whose person type equals the configured enemy class.
 * Init, when the quest is not complete, records the owner, resets progress to 0 and subscribes to
 * kill events. The handler calls IncrementProgress for each matching kill and unsubscribes once
 * Complete is true. EnterLobby also resets unfinished progress, so the count has to be reached
 * between resets.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.Utils.Common;
using uLink;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.CommonServerData;

internal class KillByClass : IQuest
{
    public PersonType EnemyType;

    LobbyLogin owner;
    ServerPersonBehaviour spb;


    public KillByClass(XmlNode node)
        : base(node)
    {
        // Count defaults to -1 when the node lacks it.
        progressMax = XmlUtils.getInt(node, "Count", -1);
        EnemyType = EntryHelper.GetPersonType(XmlUtils.getString(node, "EnemyClass", String.Empty).ToLower());
    }
    public KillByClass()
    {
    }

    public override void Init(ServerPersonBehaviour spb, GameType gType)
    {
        if (Complete)
        {
            return;
        }

        NetworkView netView = spb.GetComponent<NetworkView>();
        this.owner = spb.GetLobbyLoginByNetworkPlayer(netView.owner);
        this.spb = spb;
        InstanceEvents.OnKillTarget += OnKillTarget;
        // Progress starts over on every Init, so kills from earlier battles do not add up here.
        this.progress = 0;
    }

    void OnKillTarget(LobbyLogin killer, LobbyLogin target, bool useBird, GameType gType)
    {
        // Self-kills are excluded even when the owner's own type equals EnemyType.
        if (this.owner == killer && killer != target && target.Person.Type == EnemyType)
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
        return new KillByClass()
        {
            Id = this.Id,
            progress = this.progress,
            progressMax = this.progressMax,
            RewardIsTaken = this.RewardIsTaken,
            prizes = this.prizes,
            EnemyType = this.EnemyType,
            questType = this.questType,
        };
    }

    public override void EnterLobby()
    {
        // A completed quest keeps its progress; an unfinished one starts again from 0.
        if (!this.Complete)
            progress = 0;
    }
}
