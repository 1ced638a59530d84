/*
 * Completes when the owner stays alive for more than a configured number of seconds in a non-duel
 * battle. Init records the owner, subscribes to kill events, sets lastKilltime to the current
 * Unity time and starts a coroutine on the owner's behaviour. The kill handler moves lastKilltime
 * forward whenever the owner dies. The coroutine compares the elapsed time against the limit once
 * per second.
 */
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.Utils.Common;
using uLink;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.CommonServerData;
using UnityEngine;

/// <summary>
/// Быть не убитым X минут
/// </summary>
internal class NeverDieInTimeQuest : IQuest
{
    int time;
    LobbyLogin owner;
    ServerPersonBehaviour spb;
    /// <summary>
    /// Unity Time.time of the owner's last death, or of Init if the owner has not died since.
    /// </summary>
    float lastKilltime;
    public NeverDieInTimeQuest(XmlNode node)
        : base(node)
    {
        progressMax = 1;
        // Seconds; -1 when TimeSec is missing.
        time = XmlUtils.getInt(node, "TimeSec", -1);
    }
    public NeverDieInTimeQuest()
    {
    }

    internal override IQuest Clone()
    {
        return new NeverDieInTimeQuest()
        {
            Id = this.Id,
            progress = this.progress,
            progressMax = this.progressMax,
            RewardIsTaken = this.RewardIsTaken,
            prizes = this.prizes,
            time = this.time,
            questType = this.questType
        };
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
        uLink.NetworkView netView = spb.GetComponent<uLink.NetworkView>();
        this.owner = spb.GetLobbyLoginByNetworkPlayer(netView.owner);
        this.spb = spb;
        InstanceEvents.OnKillTarget += OnKillTarget;
        lastKilltime = Time.time;
        spb.StartCoroutine(Wait());
    }

    System.Collections.IEnumerator Wait()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);
            // Example: time 120 and last death at 30; the check at about 151 sees 121 > 120 and
            // calls IncrementProgress.
            if ((Time.time - lastKilltime) > time)
            {
                this.IncrementProgress(owner, spb);
                // The loop ends after one increment, matching progressMax 1.
                break;
            }
        }
    }

    void OnKillTarget(LobbyLogin killer, LobbyLogin target, bool useBird, GameType gType)
    {
        if (this.owner == target)
        {
            lastKilltime = Time.time;
        }

    }

    public override void Remove()
    {
        InstanceEvents.OnKillTarget -= OnKillTarget;
    }

    internal override Dictionary<string, string> GetParameters()
    {
        Dictionary<string, string> d = new Dictionary<string, string>();
        // Shown in minutes: 300 gives 5, and 90 gives 1.5 in a culture using a dot as the decimal
        // separator.
        d.Add("NoDeath", ((float)time / 60).ToString());
        return d;
    }
}
