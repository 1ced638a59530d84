/*
 * Runs a timed bonus challenge that pays gold into the owner's live match statistics. The
 * challenge window opens after a start delay, or as soon as a named trigger quest is complete.
 * Inside it the owner must either survive for a set time or score a set number of kills. Init
 * finds the trigger quest among the owner's quests, subscribes to kills and starts the Wait
 * coroutine on the person behaviour. Wait opens and closes the enabled window that OnKillTarget
 * checks, and both the survival path and the kill path end in GiveSurvivleReward.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.InstanceServer;
using Assets.Scripts.Utils.Common;
using UnityEngine;

internal class SurvivleKill : IQuest
{
    private int triggerQuestId;
    private int StartSec;
    private int time;
    private int gold;
    private bool noKill;
    private LobbyLogin owner;
    private ServerPersonBehaviour spb;
    private IQuest prevQuest;
    private float startTime;
    private bool enabled = false;

    public SurvivleKill(XmlNode node)
        : base(node)
    {
        // A Kill of 0, or a missing one, makes this a survival quest needing one progress step,
        // which is given when the timer runs out.
        int kill = XmlUtils.getInt(node, "Kill", 0);
        if (kill == 0)
        {
            noKill = true;
            progressMax = 1;
        }
        else
            progressMax = kill;
        StartSec = XmlUtils.getInt(node, "StartSec", 0);
        time = XmlUtils.getInt(node, "TimeSec", -1);
        gold = XmlUtils.getInt(node, "Gold", -1);

        triggerQuestId = XmlUtils.getInt(node, "TriggerQuestId", -1);
    }

    public SurvivleKill()
    {
    }


    internal override IQuest Clone()
    {
        return new SurvivleKill() { Id = Id,
            progress = progress,
            progressMax = progressMax,
            RewardIsTaken = RewardIsTaken,
            prizes = prizes,
            time = time,
            questType = questType,
            StartSec = StartSec,
            gold = gold,
            noKill = noKill,
            triggerQuestId = triggerQuestId
        };
    }

    public override void Init(ServerPersonBehaviour spb, GameType gType)
    {
        if (Complete)
            return;
        uLink.NetworkView view = spb.GetComponent<uLink.NetworkView>();
        owner = spb.GetLobbyLoginByNetworkPlayer(view.owner);
        this.spb = spb;
        // Null when the owner has no quest with triggerQuestId; then only the StartSec delay opens
        // the window.
        prevQuest = owner.quests.quests.Find(x => x.Id == triggerQuestId);
        InstanceEvents.OnKillTarget += OnKillTarget;
        spb.StartCoroutine(Wait());
    }

    private IEnumerator Wait()
    {
        // This local startTime, not the field, times both phases.
        float startTime = Time.time;
        while (true)//start timer
        {
            // Polls every 0.3 s, so the window opens up to about 0.3 s after either condition is
            // met.
            if (prevQuest != null && prevQuest.Complete)
                break;
            if (Time.time - startTime > StartSec)
                break;
            yield return new WaitForSeconds(0.3f);
        }
        // Sends the current percentage as the window opens, announcing the challenge to the owner.
        SendRPC("DailyQuestNotificationReceived", spb.View, Id, (progress * 100 / progressMax));
        enabled = true;
        if (noKill)
        {
            // Waits half a second less than the configured time: with TimeSec 120, the survival
            // step lands after 119.5 s.
            yield return new WaitForSeconds(time -0.5f);
            progress++;
            SendRPC("DailyQuestNotificationReceived", spb.View, Id, (progress * 100 / progressMax));
            GiveSurvivleReward();
        }
        else
        {
            // Checks once a second, so the window can stay open up to about a second past the time
            // limit.
            startTime = Time.time;
            while (true)
            {
                yield return new WaitForSeconds(1);
                if (Complete)
                    break;
                if (Time.time - startTime > time)
                    break;
            }
        }
        enabled = false;
    }

    private void OnKillTarget(LobbyLogin killer, LobbyLogin target, bool useBird,GameType gType)
    {
        // Kills count only while the window is open and only in kill mode.
        if (owner == killer && killer != target && enabled && !noKill)
        {
            progress++;
            SendRPC("DailyQuestNotificationReceived", spb.View, Id, (progress * 100 / progressMax));
            if (Complete)
            {
                GiveSurvivleReward();
                // Closing the window here stops further kills from adding progress after the
                // reward.
                enabled = false;
            }
        }
    }

    private void GiveSurvivleReward()
    {
        PersonStatistics bonus = null;
        // Gold is added only when the owner has a statistics entry, and the statistic is resent
        // only when the current manager is a SurvivalManager.
        if (GameStatistics.Instance.Statistics.TryGetValue(owner.loginId, out bonus))
        {
            bonus.realtimeGoldBonus += gold;
            SurvivalManager su = GameTypeManager.intance as SurvivalManager;
            if (su != null)
            {
                su.SendStatistic(owner, false);
            }
        }
    }

    public override void Remove()
    {
        InstanceEvents.OnKillTarget -= OnKillTarget;
    }

    internal override Dictionary<string, string> GetParameters()
    {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("Kill", progressMax.ToString());
        // Time is reported in minutes: a TimeSec of 90 gives 1.5.
        dic.Add("Time", (time / 60f).ToString());
        dic.Add("Reward", gold.ToString());
        return dic;
    }
}
