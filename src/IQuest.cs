/*
 * Holds the shared state and behaviour of a daily quest: a type, an id, a progress counter against
 * a maximum, a reward-taken flag and a list of prizes read from XML. Subclasses hook into game
 * events in Init, raise progress as their condition is met (often through IncrementProgress) and
 * unhook in Remove. IncrementProgress raises the quest update event and sends the owner a
 * percentage notification. TryGiveReward grants the prizes and a medal once progress reaches the
 * maximum, and GetClientDailyQuest packs the same data for the client.
 */
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.Utils.Common;
using UnityEngine;

internal abstract class IQuest
{
    public QuestType questType;
    public int Id;
    public int progress;
    public int progressMax;
    public bool RewardIsTaken;
    /// <summary>
    /// Network view used for RPCs, cached here and filled lazily by the Listener property.
    /// </summary>
    private uLink.NetworkView listener;

    public abstract void Init(ServerPersonBehaviour spb, GameType gType);
    public abstract void Remove();
    internal abstract IQuest Clone();

    public List<GamePrize> prizes = new List<GamePrize>();

    public IQuest()
    {
    }

    /// <summary>
    /// Reads Id and quest type from attributes; each child node that GamePrize turns into a
    /// generator is kept as a prize, and children that yield null are skipped. Subclasses set
    /// progressMax themselves.
    /// </summary>
    public IQuest(XmlNode node)
    {
        Id = XmlUtils.getInt(node, "Id", -1);
        questType = EntryHelper.GeQuestType(XmlUtils.getString(node, "QuestType", string.Empty).ToLower());
        foreach (XmlNode child in node.ChildNodes)
        {
            GamePrize prize = GamePrize.GetGamePrizeGenerator(child);
            if (prize != null)
                prizes.Add(prize);
        }
    }

    /// <summary>
    /// Returned by the base GetParameters, so every quest without parameters shares this one
    /// dictionary instance.
    /// </summary>
    private static Dictionary<string, string> emptyParams = new Dictionary<string, string>();

    /// <summary>
    /// Uses &gt;= so that increments past the maximum still count as complete.
    /// </summary>
    public bool Complete
    {
        get { return progress >= progressMax; }
    }

    public virtual void EnterLobby()
    {
    }

    public void IncrementProgress(LobbyLogin ll, ServerPersonBehaviour spb)
    {
        progress++;
        InstanceEvents.OnQuestUpdate.Invoke(ll, this);
        // The percentage uses integer division: progress 1 of a maximum of 3 sends 33.
        SendRPC("DailyQuestNotificationReceived", spb.View, Id, (progress * 100 / progressMax));
    }

    internal void TryGiveReward(ServerDataCollections db, LobbyLogin login)
    {
        // The RewardIsTaken check keeps a second call from granting the rewards again.
        if (Complete && !RewardIsTaken)
        {
            List<Reward> rewards = GamePrize.GetRewards(prizes, db, login, login.Person);
            foreach (Reward reward in rewards)
            {
                db.AddGameBonus(login, reward, GetCurrencySource.DailyQuestReward);
            }
            // Easy gives bronze, Hard gives silver, and any other quest type gives gold.
            if (questType == QuestType.Easy)
                login.bronzeMedal++;
            else if (questType == QuestType.Hard)
                login.silverMedal++;
            else
                login.goldMedal++;
            // Flags the login as modified after the rewards and medal counter have changed it.
            login.bChange = true;
            RewardIsTaken = true;
        }
    }

    internal DailyQuest GetClientDailyQuest(LobbyLogin login, ServerDataCollections database)
    {
        List<Reward> rewards = GamePrize.GetRewards(prizes, database, login, login.Person);
        return new DailyQuest(questType, Id, rewards, progress * 100 / progressMax, RewardIsTaken) { parameters = GetParameters() };
    }

    internal virtual Dictionary<string, string> GetParameters()
    {
        return emptyParams;
    }

    public void SendRPC(string sRpcEnum, uLink.NetworkView view, params object[] args)
    {
        // With no listener found the RPC is dropped; a null view broadcasts to Others, otherwise
        // the RPC goes only to that view's owner.
        if (Listener != null)
        {
            if (view == null)
                Listener.RPC(sRpcEnum, uLink.RPCMode.Others, args);
            else
                Listener.RPC(sRpcEnum, view.owner, args);
        }
    }

    private uLink.NetworkView Listener
    {
        get
        {
            // The SharedData search runs only while nothing is cached; if the object or component
            // is missing, each call repeats the search and returns null.
            if (listener == null)
            {
                GameObject sharedData = GameObject.Find("SharedData");
                if (sharedData != null)
                {
                    SharedGameData data = sharedData.GetComponent<SharedGameData>();
                    if (data != null)
                        listener = data.Listener;
                }
            }
            return listener;
        }
    }
}
