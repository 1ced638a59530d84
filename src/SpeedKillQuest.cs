/*
 * Completes when the owner kills at least count other players inside any window of timeSec
 * seconds. Init starts a fresh list of kill times and subscribes to the kill event. On each of the
 * owner's kills, the handler drops stored times older than the window, records the new time and
 * raises progress once enough times remain. With progressMax fixed at 1, the first qualifying
 * series completes the quest and the handler unsubscribes.
 */
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.Utils.Common;
using UnityEngine;

internal class SpeedKillQuest : IQuest
{
    private LobbyLogin owner;
    private ServerPersonBehaviour spb;
    private List<float> killTimes;
    private int timeSec = 60;
    private int count = 2;

    public SpeedKillQuest(XmlNode node)
        : base(node)
    {
        // A single successful series is all the quest needs.
        progressMax = 1;

        timeSec = XmlUtils.getInt(node, "TimeSec", 60);
        count = XmlUtils.getInt(node, "Count", 2);
    }

    public SpeedKillQuest()
    {
    }


    internal override IQuest Clone()
    {
        return new SpeedKillQuest() { Id = Id,
            progress = progress,
            progressMax = progressMax,
            RewardIsTaken = RewardIsTaken,
            prizes = prizes,
            questType = questType,
            timeSec = timeSec,
            count = count
        };
    }

    public override void Init(ServerPersonBehaviour spb, GameType gType)
    {
        if (Complete)
            return;
        killTimes = new List<float>();
        uLink.NetworkView view = spb.GetComponent<uLink.NetworkView>();
        owner = spb.GetLobbyLoginByNetworkPlayer(view.owner);
        this.spb = spb;
        InstanceEvents.OnKillTarget += OnKillTarget;
    }

    private void OnKillTarget(LobbyLogin killer, LobbyLogin target, bool useBird,GameType gType)
    {
        if (owner == killer && target != owner)
        {
            // Times are stored in order, so trimming from the front removes only expired kills.
            // With timeSec 60 and count 2, kills at 10 and 65 are 55 s apart, so both stay and the
            // quest completes; kills at 10 and 75 drop the first.
            while (killTimes.Count > 0 && Time.time - killTimes[0] > timeSec)
            {
                killTimes.RemoveAt(0);
            }
            killTimes.Add(Time.time);
            if (killTimes.Count >= count)
            {
                IncrementProgress(killer, spb);
            }
        }
        // Checked on every kill event, including kills by other players.
        if (Complete)
            Remove();
    }

    public override void Remove()
    {
        InstanceEvents.OnKillTarget -= OnKillTarget;
    }

    internal override Dictionary<string, string> GetParameters()
    {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        // Reports the window length in seconds, not the kill count.
        dic.Add("Series", timeSec.ToString());
        return dic;
    }
}
