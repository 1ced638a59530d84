/*
 * Holds one event per form notification; each Received/Recieved method raises its event only when
 * it has subscribers and does nothing otherwise. Callers such as FormEventListener invoke the
 * methods, and subscribers receive the arguments unchanged. Some method and event names differ:
 * OnRespawnShopItemAnswer raises OnRespawnShopItemsAnswer, OnLocationBuyItemAnswer raises
 * OnBuyItemAnswer, OnChatMessageRecieved raises OnChatMessageAnswer, and
 * OnLocationShopItemReceived raises OnLocationShopItemAnswer. The class keeps no state beyond the
 * subscriber lists.
 */
using System.Collections.Generic;

class FormRpcListener
{
    public event OnChangeHealthHandler OnChangeHealth;
    /// <summary>
    /// bHit is true for damage; FormEventListener passes the inverse of its heal flag, and
    /// OnHealthBottle passes false.
    /// </summary>
    public delegate void OnChangeHealthHandler(float health, bool bHit, int attackerId);

    public event OnChangeStatisticHandler OnChangeStatistic;
    public delegate void OnChangeStatisticHandler(Assets.Scripts.InstanceServer.GameStatistics gs, int timer, int ressurect_price, int timeTillMidnight);

    public event OnChangeBottleCountHandler OnChangeBottleCount;
    public delegate void OnChangeBottleCountHandler(PotionType type, int count, int cooldown);

    public event OnDeathHandler OnDeath;
    public delegate void OnDeathHandler(string killer, int killerClass, int ammoType);

    public event OnRessurectHandler OnRessurect;
    public delegate void OnRessurectHandler();

    public event OnAchievementCompleteHandler OnAchievementComplete;
    public delegate void OnAchievementCompleteHandler(int id, bool achievePublic, bool achieveAgain);

    public event RespawnShopItemAnswerHandler OnRespawnShopItemsAnswer;
    public delegate void RespawnShopItemAnswerHandler(List<ShopItem> items);

    public event BuyItemAnswerHandler OnBuyItemAnswer;
    public delegate void BuyItemAnswerHandler(int errorCode, int itemId);

    public event ChangeRating OnChangeRating;
    public delegate void ChangeRating(int rating, int guild_rating, bool InRating);

    public event ChangeMedal OnChangeMedal;
    public delegate void ChangeMedal();

    public event KillEnemy OnKillEnemy;
    public delegate void KillEnemy();

    public event ChatMessageAnswerHandler OnChatMessageAnswer;
    public delegate void ChatMessageAnswerHandler(int viewId, string message);

    public event DailyQuestNotificationHandler OnDailyQuestNotification;
    public delegate void DailyQuestNotificationHandler(int questId, int progress);

    public event LocationShopItemAnswerHandler OnLocationShopItemAnswer;
    public delegate void LocationShopItemAnswerHandler(List<ShopItem> shopItemList);

    /// <summary>
    /// The null check matters because raising an event with no subscribers would throw
    /// NullReferenceException.
    /// </summary>
    public void OnChangeHealthRecieved(float health, bool bHit, int attackerId)
    {
        if (OnChangeHealth != null)
            OnChangeHealth(health, bHit, attackerId);
    }

    /// <summary>
    /// Passes the statistics object, the timer, the resurrection price and the time-till-midnight
    /// value straight through.
    /// </summary>
    public void OnChangeStatisticRecieved(Assets.Scripts.InstanceServer.GameStatistics gs, int timer, int ressurect_price, int timeTillMidnight)
    {
        if (OnChangeStatistic != null)
            OnChangeStatistic(gs, timer, ressurect_price, timeTillMidnight);
    }

    public void OnChangeRatingReceived(int rating, int guild_rating, bool inRating)
    {
        if (OnChangeRating != null)
            OnChangeRating(rating, guild_rating, inRating);
    }

    /// <summary>
    /// Used both for live RPC updates and for the initial counts, which carry cooldown 0.
    /// </summary>
    public void OnChangeBottleCountRecieved(PotionType type, int count, int cooldown)
    {
        if (OnChangeBottleCount != null)
            OnChangeBottleCount(type, count, cooldown);
    }

    public void OnDeathRecieved(string killer, int killerClass, int ammoType)
    {
        if (OnDeath != null)
            OnDeath(killer, killerClass, ammoType);
    }

    /// <summary>
    /// Raised by FormEventListener.OnKill.
    /// </summary>
    public void OnKillEnemyReceived()
    {
        if (OnKillEnemy != null)
            OnKillEnemy();
    }

    /// <summary>
    /// Raised by FormEventListener.OnRessurect.
    /// </summary>
    public void OnRessurectRecieved()
    {
        if (OnRessurect != null)
            OnRessurect();
    }

    public void OnAchievementCompleteRecieved(int id, bool achievePublic, bool achieveAgain)
    {
        if (OnAchievementComplete != null)
            OnAchievementComplete(id, achievePublic, achieveAgain);
    }

    /// <summary>
    /// The list is passed by reference, so subscribers share the same list instance.
    /// </summary>
    public void OnRespawnShopItemAnswer(List<ShopItem> items)
    {
        if (OnRespawnShopItemsAnswer != null)
            OnRespawnShopItemsAnswer(items);
    }

    /// <summary>
    /// Raises OnBuyItemAnswer with the error code and the item id unchanged.
    /// </summary>
    public void OnLocationBuyItemAnswer(int code, int itemId)
    {
        if (OnBuyItemAnswer != null)
            OnBuyItemAnswer(code, itemId);
    }

    public void OnChangeMedalReceived()
    {
        if (OnChangeMedal != null)
            OnChangeMedal();
    }

    /// <summary>
    /// Raises OnChatMessageAnswer with the sender view id and the text.
    /// </summary>
    public void OnChatMessageRecieved(int viewId, string message)
    {
        if (OnChatMessageAnswer != null)
            OnChatMessageAnswer(viewId, message);
    }

    public void OnDailyQuestNotificationReceived(int questId, int progress)
    {
        if (OnDailyQuestNotification != null)
            OnDailyQuestNotification(questId, progress);
    }

    /// <summary>
    /// Raises OnLocationShopItemAnswer; like the respawn list, the list itself is handed on.
    /// </summary>
    public void OnLocationShopItemReceived(List<ShopItem> shopItemList)
    {
        if (OnLocationShopItemAnswer != null)
            OnLocationShopItemAnswer(shopItemList);
    }
}
