/*
 * Holds one player's lobby profile: the selected class and a LobbyPerson record per class, gold,
 * premium end time, two offer slots, daily-bonus progress, elixir and equipment counts, friends,
 * gifts, quests and tournament state. The full profile is saved and loaded as JSON through
 * JsonSerializer and JsonDeserializer. Serialize and DeSerialize send a much smaller binary form
 * over uLink that carries only the current class and the selected consumables. The static
 * serverDataCollection, gameAnalyticsHelper and logger are set once through their setters and
 * shared by every instance, so they must be assigned before bonuses, ammo serialization or Reset
 * are used. Nested types bring their own codecs, which the outer codecs call in a fixed order.
 */
using System;
using System.Collections.Generic;
using uLink;
using Assets.Scripts.Utils.Common;
using System.Text;
using Assets.Scripts.CommonServerData;
using Jboy;
using Assets.Scripts.CommonServerData.Entries;

/// <summary>
/// сервер присылает этот объект при логине в лобби
/// </summary>
class LobbyLogin
{
    /// <summary>
    /// Signature used by OnGiveOffer: it receives the offer slot that was checked and the login
    /// that owns it.
    /// </summary>
    public delegate void OnGiveOfferHandler(LobbyLogin.LoginOffer offers, LobbyLogin login);

    /// <summary>
    /// Static, so one subscriber sees offer checks from every login. CheckOffer raises it for any
    /// non-null slot, active or not.
    /// </summary>
    public static event OnGiveOfferHandler OnGiveOffer;

    public static OnGiveOfferHandler OnGiveItemOffer;

    /// <summary>
    /// When this is null, AddGold skips the analytics payment track and still changes the gold.
    /// </summary>
    static GameAnalyticsHelper gameAnalyticsHelper;
    public static void SetGameAnalytics(GameAnalyticsHelper gaHelper) { gameAnalyticsHelper = gaHelper; }

    /// <summary>
    /// Defaults to -1, and is saved and restored under "ActionId".
    /// </summary>
    public int actionId = -1;
    /// <summary>
    /// выбранный класс
    /// </summary>
    public PersonType personType = PersonType.Machinegunner;

    /// <summary>
    /// имя игрока
    /// </summary>
    public string personName = String.Empty;

    /// <summary>
    /// When non-empty, FullPersonName puts it before the name. It is also sent in the binary
    /// stream.
    /// </summary>
    public string personAbbreviation = String.Empty;

    /// <summary>
    /// Opaque string that is kept across saves under "Settings" and not read anywhere else here.
    /// </summary>
    public string settings = String.Empty;

    /// <summary>
    /// класс и его показатели
    /// </summary>
    public Dictionary<PersonType, LobbyPerson> persons = new Dictionary<PersonType, LobbyPerson>();

    public int GameId = -1;

    /// <summary>
    /// Shared by every login. DeSerialize hook calls, ammo serialization, daily and game bonuses,
    /// gifts, quests and Reset all read it, so SetServerDataCollection must run first.
    /// </summary>
    internal static ServerDataCollections serverDataCollection;

    internal static void SetServerDataCollection(ServerDataCollections db) {
        serverDataCollection = db;
    }

    internal static ILogger logger;

    internal static void SetLogger(ILogger log) {
        logger = log;
    }

    /// <summary>
    /// Wraps the abbreviation in a Unity rich-text color tag. For example, abbreviation "AB" and
    /// name "Player1" give "&lt;color=#CAF0FFFF&gt;[AB]&lt;/color&gt; Player1", and an empty
    /// abbreviation gives just "Player1".
    /// </summary>
    public string FullPersonName {
        get {
            return (string.IsNullOrEmpty(personAbbreviation) ? string.Empty : "<color=#CAF0FFFF>[" + personAbbreviation + "]</color> ") + personName;
        }
    }

    public float notifyTimeAboutEnterGame = 0f;
    /// <summary>
    /// загружен ли ответ с лобби на экземпляре
    /// </summary>
    public bool loadedOnInstance = false;

    /// <summary>
    /// уникальный идентификатор игрока на сервере
    /// </summary>
    public int loginId;

    /// <summary>
    /// тикет для входа на сервер
    /// </summary>
    public string ticket;

    /// <summary>
    /// гдо устанавливался тикет
    /// </summary>
    public float ticketSetupTime;
    /// <summary>
    /// ид сессии, чтобы прикрутить логаут
    /// </summary>
    public string sessionId;

    /// <summary>
    /// Created on first use and saved as "Transactions" only when it holds entries. Each id is
    /// stored once.
    /// </summary>
    private List<string> Transactions;

    /// <summary>
    /// A repeated id is ignored, so HasTransaction answers whether the id has been seen before.
    /// </summary>
    public void AddTransaction(string transactionId)
    {
        if (Transactions == null)
        {
            Transactions = new List<string>();
        }
        if (!Transactions.Contains(transactionId))
        {
            Transactions.Add(transactionId);
        }
    }

    /// <summary>
    /// Returns false until an id is added or a saved list is loaded.
    /// </summary>
    public bool HasTransaction(string transactionId)
    {
        return Transactions != null ? Transactions.Contains(transactionId) : false;
    }

    /// <summary>
    /// игровое золото
    /// </summary>
    public int Gold { get { return this.gold; } }

    public int Diamonds { get { return this.diamomds; } set { this.diamomds = value; } } 

    /// <summary>
    /// While a session id exists and the player pinged within the last 10 seconds (bOnline), it
    /// returns that id and records nothing. Otherwise it adds count to TrackEmeralds under the
    /// integer value of source, marks the profile dirty and returns an empty string. For example,
    /// two offline calls with counts 5 and 3 for the same source leave 8 under that key.
    /// </summary>
    internal string getSessionIdForTrack(int count, GetCurrencySource source)
    {
        if (!string.IsNullOrEmpty(sessionId) && bOnline) {
            return sessionId;
        }
        if (TrackEmeralds == null) {
            TrackEmeralds = new Dictionary<int, int>();
        }
        if (TrackEmeralds.ContainsKey((int)source))
        {
            TrackEmeralds[(int)source] = TrackEmeralds[(int)source] + count;
        }
        else 
        {
            TrackEmeralds[(int)source] = count;
        }
        // Setting the dirty flag means the pending TrackEmeralds reach the next save, where
        // JsonSerializer writes them.
        bChange = true;
        return string.Empty;
    }

    /// <summary>
    /// Called only from JsonDeserializer for the "diamondsforTrack" property. It folds that number
    /// into TrackEmeralds under the fixed key 6.
    /// </summary>
    private void AddDiamondForTrack(int count)
    {
        const int cDiamond = 6;
        if (TrackEmeralds == null)
        {
            TrackEmeralds = new Dictionary<int, int>();
        }
        if (TrackEmeralds.ContainsKey(cDiamond))
        {
            TrackEmeralds[cDiamond] += count;
        }
        else
        {
            TrackEmeralds[cDiamond] = count;
        }
    }

    /// <summary>
    /// Returns the dictionary itself and drops the field, so the caller owns the counts and the
    /// next accumulation starts a new dictionary. It returns null, not an empty map, when nothing
    /// is pending.
    /// </summary>
    public Dictionary<int, int> GetDiamondsForTrackAndReset()
    {
        if (TrackEmeralds != null && TrackEmeralds.Count > 0)
        {
            Dictionary<int, int> res = TrackEmeralds;
            TrackEmeralds = null;
            return res;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// твердая валюта
    /// </summary>
    private int gold = 0;
    private int diamomds = 0;
    /// <summary>
    /// ReceiveGift checks isUnassigned on the sender's player to choose between granting the sender
    /// bonus at once and queuing it.
    /// </summary>
    public uLink.NetworkPlayer player;

    /// <summary>
    /// флаг первой сессии
    /// </summary>
    public bool isFirstSession;

    /// <summary>
    /// Maps an integer source key to an accumulated count. It is null when nothing is pending.
    /// </summary>
    private Dictionary<int, int> TrackEmeralds;
    /// <summary>
    /// Becomes true only through AddPremium with isUniq, or when loaded from JSON.
    /// </summary>
    private bool haveFreePremium = false;
    /// <summary>
    /// Нужно ли отображать сообщение о истечении
    /// </summary>
    private bool PremiumExpireNeedNotify = false;

    /// <summary>
    /// DateTime.MinValue means premium was never granted. All comparisons use local DateTime.Now.
    /// </summary>
    public DateTime PremiumEndTime = DateTime.MinValue;

    public bool HaveFreePremium { get { return haveFreePremium; } }

    /// <summary>
    /// Clears the expiry-notice flag that PremiumSeconds sets while premium is running.
    /// </summary>
    public void ResetPremiumNotification()
    {
        PremiumExpireNeedNotify = false;
    }

    public int EnterInstanceCount { get { return enterInstanceCount; } set { enterInstanceCount = value; } }
    public int PlayedGamesCount { get { return playedGamesCount; } set { playedGamesCount = value; } }

    /// <summary>
    /// Premium counts only while the end time is strictly in the future.
    /// </summary>
    public bool HavePremium {
        get {
            return PremiumEndTime > DateTime.Now;
        }
    }

    /// <summary>
    /// Returns whole seconds left, or 0 when premium was never granted or has expired. A running
    /// premium clears needNotify and arms PremiumExpireNeedNotify, so after expiry every call
    /// reports needNotify true until ResetPremiumNotification. For example, an end time 90.5 s
    /// ahead gives now minus end = -90.5 s, cast to -90, then negated to 90.
    /// </summary>
    public long PremiumSeconds(out bool needNotify) {
        if (PremiumEndTime == DateTime.MinValue) {
            needNotify = PremiumExpireNeedNotify;
            return 0;
        }

        DateTime now = DateTime.Now;
        if (PremiumEndTime < now) {
            needNotify = PremiumExpireNeedNotify;
            return 0;
        }
        needNotify = false;
        PremiumExpireNeedNotify = true;
        // Negates the negative span. The long cast truncates toward zero, so a partial last second
        // is dropped.
        return -(long)(now.Subtract(PremiumEndTime).TotalSeconds);
    }

    /// <summary>
    /// Goes through PremiumSeconds, so besides choosing between RemoteXmlConfig.PremiumDiscount and
    /// 0 it also arms the expiry notice while premium runs.
    /// </summary>
    public int LoginDiscount()
    {
        bool needNotify;
        return this.PremiumSeconds(out needNotify) > 0 ? RemoteXmlConfig.PremiumDiscount : 0;
    }

    /// <summary>
    /// предикат, показывающий надо ли перезаписывать профиль игрока
    /// </summary>
    public bool bChange = false;

    /// <summary>
    /// время последнего сохранения профиля
    /// </summary>
    public float lastSave;
    /// <summary>
    /// время последней работы с этим экземпляром
    /// </summary>
    public float lastAccess;
    /// <summary>
    /// время последнего пинга
    /// </summary>
    public float lastPing;

    /// <summary>
    /// число входов в игру
    /// </summary>
    private int enterInstanceCount;
    /// <summary>
    /// число игр, в которых учавствовал профиль
    /// </summary>
    private int playedGamesCount;

    /// <summary>
    /// Filled only by binary DeSerialize from the premium flag that Serialize writes.
    /// </summary>
    public bool HavePremiumOnLocation = false;

    /// <summary>
    /// Stays null on logins built with the parameterless constructor, which DeSerialize uses. In
    /// that case GetAvailableBonus returns -1.
    /// </summary>
    private BonusInfo bonusInfo;

    /// <summary>
    /// Builds a new DailyBonuses view on every call from the bonus state, the shared data
    /// collection and this login.
    /// </summary>
    public DailyBonuses GetBonusInfo()
    {
        return new DailyBonuses(bonusInfo, serverDataCollection, this);
    }

    /// <summary>
    /// Each login always has one, because both constructors create it. Serialize writes it without
    /// a null check.
    /// </summary>
    public LoginTournamentInfo loginTournamentInfo;
    /// <summary>
    /// Two independent offer slots, filled by AddOffer and AddOffer2. Each is saved as a
    /// one-element JSON array.
    /// </summary>
    public LoginOffer LoginOffers;
    public LoginOffer LoginOffers2;

    /// <summary>
    /// можно ли активировать предложение: оно не активно сейчас и ещё не использовалось
    /// </summary>
    public bool CanActivateNewOffer(LoginOffer offers, int offerId) {
        // An empty slot has no history, so any id is allowed.
        if (offers == null) {
            return true;
        }

        // The id currently in the slot is refused. An offer with a different id in the slot does
        // not block a new one here.
        if (offers.OfferId == offerId) {
            return false;
        }

        if (offers.offersIds == null) {
            return true;
        }

        // Otherwise the id is refused only if it is already in the slot's history of used or
        // expired offers.
        return !offers.offersIds.Contains(offerId);
    }

    /// <summary>
    /// Calls CheckDate first, so an expired offer moves into history and is cleared before the
    /// seconds are counted. It returns true only when some whole seconds remain.
    /// </summary>
    public bool GetActiveOfferInfo(LoginOffer offers, out int seconds) {
        seconds = 0;
        if (offers == null) {
            return false;
        }
        DateTime now = DateTime.Now;
        offers.CheckDate(now);
        seconds = offers.getSeconds(now);
        return seconds > 0;
    }

    /// <summary>
    /// The percent output is always 100. It retires an offer that has run out, reports whether one
    /// is still active, and with bReset retires the active one at once. The event is raised
    /// afterwards, so handlers see the state after the check, even when no offer is active.
    /// </summary>
    public bool CheckOffer(LoginOffer offers, out int percent, bool bReset) {
        percent = 100;
        if (offers == null) {
            return false;
        }
        if (offers.OfferId > 0) {
            offers.CheckDate(DateTime.Now);
        }

        bool res = offers.OfferId > 0;

        if (res && bReset) {
            offers.Reset();
        }
        if (OnGiveOffer != null) {
            OnGiveOffer(offers, this);
        }

        return res;
    }

    /// <summary>
    /// Overwrites the slot, and the replaced OfferId is not recorded in offersIds, because only
    /// Reset and CheckDate record ids. The end time is now plus DurationHours, so 24 means the same
    /// clock time tomorrow.
    /// </summary>
    public void AddOffer(OfferPromotion pp) {
        if (LoginOffers == null) {
            LoginOffers = new LoginOffer();
        }

        LoginOffers.OfferId = pp.OfferId;
        LoginOffers.type = pp.Type;
        LoginOffers.endDate = DateTime.Now.AddHours(pp.DurationHours);
    }

    /// <summary>
    /// Same as AddOffer, for the second slot.
    /// </summary>
    public void AddOffer2(OfferPromotion pp)
    {
        if (LoginOffers2 == null)
        {
            LoginOffers2 = new LoginOffer();
        }

        LoginOffers2.OfferId = pp.OfferId;
        LoginOffers2.type = pp.Type;
        LoginOffers2.endDate = DateTime.Now.AddHours(pp.DurationHours);
    }

    /// <summary>
    /// Returns the index of the daily bonus that can be taken now, or -1. A new profile gets
    /// nothing on its creation day, and a profile that never took one gets index 0. After that the
    /// index moves forward by the number of calendar days since the last bonus and goes back to 0
    /// once it would reach TotalDailyBonusCount. For example, with 7 bonuses and last index 2 taken
    /// two days ago it returns 4; with last index 5 taken three days ago, 8 &gt;= 7 gives 0.
    /// </summary>
    public int GetAvailableBonus(ServerDataCollections db)
    {
        if (bonusInfo == null)
        {
            return -1;
        }
        DateTime today = DateTime.Now.Date;
        // The creating constructor sets bFirst while dtLastBonusDate defaults to the creation
        // moment, so the day the profile was made yields nothing.
        if (bonusInfo.bFirst && bonusInfo.dtLastBonusDate.Date == today)
        {
            return -1;
        }
        // Clearing bFirst here is a side effect of asking. From the next day on the profile
        // follows the normal path.
        bonusInfo.bFirst = false;
        if (bonusInfo.iLastBonus == -1)
        {
            return 0;
        }
        if (bonusInfo.dtLastBonusDate.Date == today)
        {
            return -1;
        }
        // Dates are compared with the time of day removed. Taking a bonus at 23:59 and asking at
        // 00:01 counts as one day, and missing days moves the index past the skipped bonuses.
        int days = (int)(today - bonusInfo.dtLastBonusDate.Date).TotalDays;
        if (bonusInfo.iLastBonus + days >= db.TotalDailyBonusCount)
        {
            return 0;
        }
        return (bonusInfo.iLastBonus + days) % db.TotalDailyBonusCount;
    }

    /// <summary>
    /// Grants the bonus chosen by GetAvailableBonus and returns its index, or -1. Index 0 starts a
    /// new cycle, so takeIds is cleared first. The date and index move forward even when
    /// GetBonusById finds no bonus, so that day is used up anyway.
    /// </summary>
    public int AddPersonBonus(ServerDataCollections db)
    {
        int bonusId = GetAvailableBonus(db);
        if (bonusId != -1)
        {
            if (bonusId == 0)
            {
                bonusInfo.takeIds.Clear();
            }
            DailyBonus bonus = db.GetBonusById(bonusId);
            if (bonus != null)
            {
                db.AddDailyBonus(this, bonus, bonusInfo, GetCurrencySource.RetentionReward);
                bonusInfo.takeIds.Add(bonusId);
            }
            bonusInfo.dtLastBonusDate = DateTime.Now;
            bonusInfo.iLastBonus = bonusId;
        }
        return bonusId;
    }

    /// <summary>
    /// Marks the profile dirty so the granted rewards are saved.
    /// </summary>
    public void AddGameBonus(ServerDataCollections db, GameBonus bonus, GetCurrencySource source)
    {
        db.AddGameBonus(this, bonus, source);
        bChange = true;
    }

    /// <summary>
    /// Drops the cached login-level signs so FillBonusSignsInfo rebuilds the premium sign, and
    /// forgets the reset filters. It then asks each class to reset its extra signs. All six classes
    /// must be in persons, which both constructors ensure.
    /// </summary>
    public void SignsReset()
    {
        signedButtonTypes = null;
        resetedFilterIds.Clear();
        this.persons[PersonType.Flamethrower].ResetAdditionalButtonSigns(this);
        this.persons[PersonType.Machinegunner].ResetAdditionalButtonSigns(this);
        this.persons[PersonType.Plasmagun].ResetAdditionalButtonSigns(this);
        this.persons[PersonType.Rocketeer].ResetAdditionalButtonSigns(this);
        this.persons[PersonType.Shotgun].ResetAdditionalButtonSigns(this);
        this.persons[PersonType.Sniper].ResetAdditionalButtonSigns(this);
    }

    /// <summary>
    /// Gives the daily bonus through the shared data collection. bonusId is -1 when none is due.
    /// </summary>
    public void OnFirstEnter(out int bonusId)
    {
        bonusId = AddPersonBonus(serverDataCollection);
    }

    /// <summary>
    /// One offer slot. OfferId &gt; 0 means active until endDate, and -1 means empty. offersIds
    /// keeps the ids already used or expired, and type links to an OfferPromotion by its Type.
    /// </summary>
    public class LoginOffer {
        public List<int> offersIds;
        public int OfferId;
        public DateTime endDate = DateTime.MinValue;
        public int type;

        public LoginOffer()
        {

        }

        /// <summary>
        /// Matches by type, not by offer id. It returns the first current promotion of that type,
        /// or null.
        /// </summary>
        public OfferPromotion GetOfferPromotion(ServerDataCollections sdc)
        {
            foreach (OfferPromotion op in sdc.CurrentOfferPromotions)
            {
                if (op.Type == type) return op;
            }
            return null;
        }
        
        /// <summary>
        /// Unknown properties are skipped. A missing OfferId leaves 0, which counts as inactive. An
        /// endDate that does not parse becomes MinValue, which CheckDate treats as expired.
        /// </summary>
        public static LoginOffer JsonDeSerialize(JsonReader reader)
        {
            LoginOffer lo = new LoginOffer();

            reader.ReadObjectStart();
            string name;
            while (reader.TryReadPropertyName(out name)) {
                switch (name) {
                    case "OfferId": {
                        lo.OfferId = (int)reader.ReadNumber();
                        break;
                    }
                    case "endDate": {
                        string res = reader.ReadString();
                        if (!DateTime.TryParseExact(res, LobbyLogin.DateTimeFormatInfo, null, System.Globalization.DateTimeStyles.None, out lo.endDate)) {
                            lo.endDate = DateTime.MinValue;
                        }
                        break;
                    }
                    case "offersIds": {
                        lo.offersIds = XmlUtils.ConvertToList(reader.ReadString());
                        break;
                    }
                    case "Type": {
                        lo.type = (int)reader.ReadNumber();
                        break;
                    }
                    default: {
                        JsonHelper.IdleReadProperty(name, reader);
                        break;
                    }
                }
            }
            reader.ReadObjectEnd();
            return lo;
        }

        /// <summary>
        /// endDate and offersIds are left out when they hold default or empty values, and
        /// JsonDeSerialize restores those defaults. The id list is written as one string via
        /// XmlUtils and read back with ConvertToList.
        /// </summary>
        public static void JsonSerialize(JsonWriter writer, LoginOffer lo) {
            writer.WriteObjectStart();
            writer.WritePropertyName("OfferId");
            writer.WriteNumber(lo.OfferId);
            writer.WritePropertyName("Type");
            writer.WriteNumber(lo.type);
            if (lo.endDate != DateTime.MinValue) {
                writer.WritePropertyName("endDate");
                writer.WriteString(lo.endDate.ToString(LobbyLogin.DateTimeFormatInfo));
            }
            if (lo.offersIds != null && lo.offersIds.Count > 0) {
                writer.WritePropertyName("offersIds");
                writer.WriteString(XmlUtils.ConvertToString(lo.offersIds));
            }
            writer.WriteObjectEnd();
        }

        /// <summary>
        /// Records an active id in history, then empties the slot. A slot whose id is 0 or less is
        /// emptied without recording anything.
        /// </summary>
        public void Reset() {
            if (OfferId > 0) {
                if (offersIds == null) {
                    offersIds = new List<int>();
                }
                if (!offersIds.Contains(OfferId)) {
                    offersIds.Add(OfferId);
                }
            }
            OfferId = -1;
            endDate = DateTime.MinValue;
        }

        /// <summary>
        /// Retires an active offer whose end time is unset or already past, with the same
        /// bookkeeping as Reset. It leaves an inactive slot alone.
        /// </summary>
        public void CheckDate(DateTime now) {
            if (OfferId > 0) {
                if (endDate == DateTime.MinValue || endDate < now) {
                    if (offersIds == null) {
                        offersIds = new List<int>();
                    }
                    if (!offersIds.Contains(OfferId)) {
                        offersIds.Add(OfferId);
                    }
                    OfferId = -1;
                    endDate = DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Returns 0 for a negative id, an unset end or a past end. Otherwise it returns the
        /// remaining time truncated to whole seconds, so an end 59.9 s away gives 59.
        /// </summary>
        public int getSeconds(DateTime now) {
            if (OfferId < 0 || endDate == DateTime.MinValue) {
                return 0;
            }
            if (now > endDate) {
                return 0;
            }
            return (int)endDate.Subtract(now).TotalSeconds;
        }

    }

    /// <summary>
    /// Binary codec type that always carries exactly three bonus entries, one after another.
    /// </summary>
    internal class LoginBonusInfo
    {
        /// <summary>
        /// Wire layout: gold, diamond, item count, then count pairs of item id and item count,
        /// interleaved.
        /// </summary>
        internal class OneBonusInfo
        {
            internal int gold = 0;
            internal int diamond = 0;
            internal List<int> itemIds;
            internal List<int> itemCounts;

            /// <summary>
            /// Reads in the same order that Serialize writes. A count of zero or less leaves both
            /// lists empty but not null.
            /// </summary>
            public OneBonusInfo(BitStream stream, object[] codecOptions)
            {
                gold = stream.Read<int>();
                diamond = stream.Read<int>();
                int count = stream.Read<int>();
                this.itemCounts = new List<int>();
                this.itemIds = new List<int>();
                if (count > 0)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        this.itemIds.Add(stream.Read<int>());
                        this.itemCounts.Add(stream.Read<int>());
                    }
                }
            }

            /// <summary>
            /// Null itemIds is written as count 0. itemCounts is read at the same indexes as
            /// itemIds, so it must be at least as long.
            /// </summary>
            public static void Serialize(BitStream stream, object value, params object[] codecOptions)
            {
                OneBonusInfo oneBonusInfo = (OneBonusInfo)value;
                stream.Write<int>(oneBonusInfo.gold);
                stream.Write<int>(oneBonusInfo.diamond);
                if (oneBonusInfo.itemIds == null)
                {
                    stream.Write<int>(0);
                }
                else
                {
                    stream.Write<int>(oneBonusInfo.itemIds.Count);
                    for (int i = 0; i < oneBonusInfo.itemIds.Count; ++i)
                    {
                        stream.Write<int>(oneBonusInfo.itemIds[i]);
                        stream.Write<int> (oneBonusInfo.itemCounts[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Serialize writes every element, so all three slots must be filled before sending.
        /// </summary>
        public OneBonusInfo[] bonuses = new OneBonusInfo[3];

        public LoginBonusInfo(BitStream stream, object[] codecOptions)
        {
            bonuses[0] = new OneBonusInfo(stream, codecOptions);
            bonuses[1] = new OneBonusInfo(stream, codecOptions);
            bonuses[2] = new OneBonusInfo(stream, codecOptions);
        }

        /// <summary>
        /// Must run before uLink reads or writes a LoginBonusInfo.
        /// </summary>
        public static void RegisterBitStreamCodecs()
        {
            BitStreamCodec.Add<LoginBonusInfo>(DeSerialize, Serialize);
        }

        public static void Serialize (BitStream stream, object value, params object[] codecOptions)
        {
            LoginBonusInfo loginBonusInfo = (LoginBonusInfo)value;
            for (int i = 0; i < loginBonusInfo.bonuses.Length; ++i)
            {
                OneBonusInfo.Serialize(stream, loginBonusInfo.bonuses[i], codecOptions);
            }
        }
        public static object DeSerialize (BitStream stream, params object[] codecOptions)
        {
            return new LoginBonusInfo(stream, codecOptions);
        }
    }

    /// <summary>
    /// Daily-bonus progress. bFirst marks a profile created today, iLastBonus is -1 before the
    /// first bonus, and uniqs and uniqs_today hold unique bonus ids for all time and for today.
    /// takeIds lists what was taken in the current cycle.
    /// </summary>
    public class BonusInfo
    {
        public bool bFirst = false;
        /// <summary>
        /// Defaults to the construction time. Together with bFirst, this makes a new profile's
        /// first day yield no bonus.
        /// </summary>
        public DateTime dtLastBonusDate = DateTime.Now;
        public int iLastBonus = -1;
        public List<int> uniqs = new List<int>();
        public List<int> uniqs_today = new List<int>();

        public List<int> takeIds = new List<int>();

        public BonusInfo()
        {

        }

        /// <summary>
        /// uniqs_today is not written, so it is empty again after a reload. First is stored as 1 or
        /// 0, and the lists as strings via XmlUtils.
        /// </summary>
        public static void JsonSerialize(JsonWriter writer, BonusInfo bi) {
            writer.WriteObjectStart();
            writer.WritePropertyName("LastBonus");
				writer.WriteNumber((double)bi.iLastBonus);
            writer.WritePropertyName("First");
				writer.WriteNumber(bi.bFirst ? 1 : 0);
            
            writer.WritePropertyName("Uniqs");
            writer.WriteString(Assets.Scripts.Utils.Common.XmlUtils.ConvertToString(bi.uniqs));
            
            writer.WritePropertyName("LastBonusDate");
            writer.WriteString(bi.dtLastBonusDate.ToString(LobbyLogin.DateTimeFormatInfo));

            writer.WritePropertyName("TakeIds");
            writer.WriteString(XmlUtils.ConvertToString(bi.takeIds));

            writer.WriteObjectEnd();
        }

        /// <summary>
        /// A date that does not parse falls back to now. GetAvailableBonus then treats the bonus as
        /// already taken today.
        /// </summary>
        public static BonusInfo JsonDeSerialize(JsonReader reader) {
            BonusInfo bi = new BonusInfo();
            reader.ReadObjectStart();
            string name;
            while (reader.TryReadPropertyName(out name)) {
                switch (name) {
                    case "LastBonus": {
                        bi.iLastBonus = (int)reader.ReadNumber();
                        break;
                    }
                    case "First": {
                        bi.bFirst = ((int)reader.ReadNumber()) == 1;
                        break;
                    }
                    case "Uniqs": {
                        bi.uniqs = XmlUtils.ConvertToList(reader.ReadString());
                        break;
                    }
                    case "LastBonusDate": {
                        string res = reader.ReadString();
                        if (!DateTime.TryParseExact(res, LobbyLogin.DateTimeFormatInfo, null, System.Globalization.DateTimeStyles.None, out bi.dtLastBonusDate)) {
                            bi.dtLastBonusDate = DateTime.Now;
                        }
                        break;
                    }
                    case "TakeIds": {
                        bi.takeIds = XmlUtils.ConvertToList(reader.ReadString());
                        break;
                    }
                }
            }
            reader.ReadObjectEnd();
            return bi;
        }

        /// <summary>
        /// Returns false instead of throwing when the list is null.
        /// </summary>
        internal bool ContainsUniq(int uniqId) {
            if (uniqs == null) {
                return false;
            }
            return uniqs.Contains(uniqId);
        }

        internal bool ContainsUniqToday(int uniqId) {
            if (uniqs_today == null) {
                return false;
            }
            return uniqs_today.Contains(uniqId);
        }

        /// <summary>
        /// Records the id in both the all-time and today lists, each without duplicates, and
        /// creates either list if it is null.
        /// </summary>
        internal void AddUniq(int uniqId) {
            if (uniqs == null) {
                uniqs = new List<int>();
            }
            if (uniqs_today == null) {
                uniqs_today = new List<int>();
            }
            if (!uniqs.Contains(uniqId)) {
                uniqs.Add(uniqId);
            }
            if (!uniqs_today.Contains(uniqId)) {
                uniqs_today.Add(uniqId);
            }
        }

        /// <summary>
        /// Relies on uniqs_today being non-null. The field initializer provides it, and
        /// JsonDeSerialize never replaces it.
        /// </summary>
        internal void ClearUniqsToday() {
            uniqs_today.Clear();
        }
    }

    /// <summary>
    /// -1 means nothing is selected, and unknown ids count as 0, so Serialize can always send a
    /// count.
    /// </summary>
    public int EquipCount(int id)
    {
        if (id == -1)
        {
            return 0;
        }
        return equips.ContainsKey(id) ? equips[id] : 0;
    }

    /// <summary>
    /// A negative count becomes 0. A zero entry stays in the map, but haveEquips and
    /// SerializeDictionary ignore it.
    /// </summary>
    public void SetEquipCount(int id, int count)
    {
        equips[id] = Math.Max(0, count);
    }

    /// <summary>
    /// Same rules as EquipCount: -1 and unknown ids both give 0.
    /// </summary>
    public int elixirCount(int id)
    {
        if (id == -1) {
            return 0;
        }
        return elixires.ContainsKey(id) ? elixires[id] : 0;
    }

    /// <summary>
    /// Uses up one unit and stops at 0. An id that is not in the map is ignored.
    /// </summary>
    internal void removeElixir(int elixirId)
    {
        if (elixires.ContainsKey(elixirId))
        {
            int count = elixires[elixirId];
            elixires[elixirId] = Math.Max(count - 1, 0);
        }
    }

    /// <summary>
    /// Adds count without clamping, unlike SetElixirCount. A missing id is created with that count.
    /// </summary>
    public void AddElixir(int id, int count)
    {
        if (elixires.ContainsKey(id))
        {
            elixires[id] += count;
        }
        else
        {
            elixires[id] = count;
        }
    }
    /// <summary>
    /// Adds count without clamping, unlike SetEquipCount.
    /// </summary>
    public void AddEquip(int id, int count)
    {
        if (equips.ContainsKey(id))
        {
            equips[id] += count;
        }
        else
        {
            equips[id] = count;
        }
    }
    public void SetElixirCount(int id, int count)
    {
        elixires[id] = Math.Max(0, count);
    }
    /// <summary>
    /// -1 means nothing is selected. Serialize sends this id with the owned count.
    /// </summary>
    public int selectedEquipId = -1;

    /// <summary>
    /// id выбраного эликсира на жизни
    /// </summary>
    public int selectedHPElixir = -1;
    /// <summary>
    /// id выбранного эликсира на скорость
    /// </summary>
    public int selectedEnergyElixir = -1;

    /// <summary>
    /// Maps an elixir id to its owned count. Entries at 0 may remain.
    /// </summary>
    public Dictionary<int, int> elixires = new Dictionary<int, int>();

    public Dictionary<int, int> equips = new Dictionary<int, int>();

    /// <summary>
    /// JsonSerializer writes "Equips" only when at least one count is positive.
    /// </summary>
    bool haveEquips { get { 
        foreach (int id in this.equips.Keys)
        {
            if (equips[id] > 0)
            {
                return true;
            }
        }
        return false;
    } }
    /// <summary>
    /// Same check for elixirs, which decides whether "Elixires" is written.
    /// </summary>
    bool haveElixires { get
        {
            foreach (int id in this.elixires.Keys)
            {
                if (elixires[id] > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Event flags that travel as a string: saved as "events", sent in the binary stream and
    /// rebuilt with Init.
    /// </summary>
    private EventBitList bitList = new EventBitList(string.Empty);
    private List<int> heads;

    /// <summary>
    /// Creates the list on first use and keeps each head id once. The list is saved as "Heads" only
    /// when non-empty.
    /// </summary>
    public void AddHead(int id)
    {
        if (heads == null)
        {
            heads = new List<int>();
        }

        if (!this.heads.Contains(id))
        {
            this.heads.Add(id);
        }
    }

    public bool HaveHead(int id)
    {
        if (heads == null)
        {
            return false;
        }
        return this.heads.Contains(id);
    }

    /// <summary>
    /// Unique bonus ids, created on first add and saved as "UniqBonusIds".
    /// </summary>
    private List<int> uniqBonuses;

    public bool HaveUniqBonus(int uniqId)
    {
        if (this.uniqBonuses == null)
        {
            return false;
        }
        return this.uniqBonuses.Contains(uniqId);
    }

    public void AddUniqBonus(int uniqId)
    {
        if (this.uniqBonuses == null)
        {
            this.uniqBonuses = new List<int>();
        }
        if (!this.uniqBonuses.Contains(uniqId))
        {
            this.uniqBonuses.Add(uniqId);
        }
    }

    public bool HaveEvent(int eventId)
    {
        return bitList.HaveEvent(eventId);
    }
    public void AddEvent(int eventId)
    {
        bitList.Add(eventId);
    }

    /// <summary>
    /// Null until a friend is added or a saved list is loaded.
    /// </summary>
    private List<int> FriendList;
    public bool HaveFriend(int loginId)
    {
        return FriendList == null ? false : FriendList.Contains(loginId);
    }

    public void AddFriend(int loginId)
    {
        if (FriendList == null)
        {
            FriendList = new List<int>();
        }
        if (!FriendList.Contains(loginId))
        {
            FriendList.Add(loginId);
        }
    }

    /// <summary>
    /// Returns the field itself, so callers share the list, which may be null.
    /// </summary>
    public List<int> GetFriendList()
    {
        return FriendList;
    }

    /// <summary>
    /// Does nothing when there is no list or the id is not in it.
    /// </summary>
    public void RemoveFriend(int loginId)
    {
        if (FriendList != null)
        {
            FriendList.Remove(loginId);
        }
    }

    /// <summary>
    /// Borrows a pooled StringBuilder and returns it only after copying out the text. The persons
    /// lookup throws if the current class has no entry.
    /// </summary>
    public override string ToString()
    {
        StringBuilder sb = ObjectPoolSB.GetObject();
        sb.Append("Id = ").Append(loginId);
        sb.Append(" personType = ").Append(personType.ToString());
        sb.Append(" personName = ").Append(FullPersonName);

        LobbyPerson person = persons[personType];

        if (person == null) {
            sb.Append(" person = null");
        } else {
            sb.Append("[skill = ").Append(person.SkillId);
            sb.Append(", up = ").Append(person.WeaponUpgrade);
            sb.Append(", xp = ").Append(person.Xp);
            sb.Append("]");
        }

        string res = sb.ToString();
        ObjectPoolSB.Back(sb);
        return res;
    }

    /// <summary>
    /// Must run before Json can read or write a LobbyLogin through these methods.
    /// </summary>
    public static void LobbyLoginRegisterJSONCodec() {
        Json.AddCodec<LobbyLogin>(JsonDeserializer, JsonSerializer);
    }

    /// <summary>
    /// регистрация новых сериализаторов
    /// </summary>
    public static void RegisterBitStreamCodecs()
    {        
        BitStreamCodec.Add<LobbyLogin>(DeSerialize, Serialize);
    }

    /// <summary>
    /// Функция, конвертирующая LobbyLogin в bytearray
    /// </summary>
    /// <param name="stream">поток данных, в который записываем</param>
    /// <param name="value">собственно конвертируемый объект</param>
    /// <param name="codecOptions"></param>
    public static void Serialize (BitStream stream, object value, params object[] codecOptions)
    {
        // cast input to our type
        LobbyLogin login = (LobbyLogin)value;
        // и запись в поток
        stream.Write<Int32>(login.loginId);
        // The binary layout is positional, so every write here must line up one-for-one with a
        // read in DeSerialize.
        stream.Write<Int32>((Int32)login.personType);
        stream.Write<string>(login.personName);
        stream.Write<Int32>(login.gold);
        stream.Write<Int32>(0);
        stream.Write<bool>(login.isFirstSession);
        // The event flags go as the same string form used for JSON.
        stream.Write<string>(login.bitList.ToString());

        bool needNotify;
        // Only a yes/no premium flag is sent, not the end time. PremiumSeconds also arms the
        // expiry notice as a side effect.
        long premiumTimeInSeconds = login.PremiumSeconds(out needNotify);
        stream.Write<bool>(premiumTimeInSeconds > 0);
        
        // Only the current class is sent. The lookup throws if that class is missing from persons.
        LobbyPerson currentPerson = login.persons[login.personType];
        stream.Write<Int32>(currentPerson.SkillId);
        stream.Write<Int32>(currentPerson.Rank);
        stream.Write<Int32>(currentPerson.StarsCount);
        stream.Write<Int32>(currentPerson.WeaponUpgrade);
        stream.Write<int>(currentPerson.Xp);
        stream.Write<Int32>(currentPerson.HeadId);
        // Ammo serialization uses the shared serverDataCollection, so it must be set before
        // sending.
        LobbyPerson.SerializeAmmo(serverDataCollection, currentPerson, stream);
        stream.Write<int>(currentPerson.selectedBirdsRank);
        // Sends only the bird count for the selected rank.
        stream.Write<int>(currentPerson.GetBirdCount(currentPerson.selectedBirdsRank));
        // Each selected consumable is sent as its id and then its owned count. An id of -1 gives
        // count 0.
        stream.Write<int>(login.selectedHPElixir);
        stream.Write<int>(login.elixirCount(login.selectedHPElixir));
        stream.Write<int>(login.selectedEnergyElixir);
        stream.Write<int>(login.elixirCount(login.selectedEnergyElixir));
        stream.Write<int>(login.selectedEquipId);
        stream.Write<int>(login.EquipCount(login.selectedEquipId));
        stream.Write<string>(login.personAbbreviation);
        // Quests, tournament info, achievements and guild id come last, and each nested serializer
        // defines its own part of the layout.
        LoginQuestCollection.Serialize(stream, login.quests);
        LobbyLogin.LoginTournamentInfo.Serialize(stream, login.loginTournamentInfo);
        AchievementCollection.Serialize(stream, currentPerson.achievements);
        stream.Write<int>(login.GuildId);
    }

    /// <summary>
    /// Callback, который вызывается когда value (LobbyLogin) будет прочитан из потока
    /// </summary>
    /// <param name="stream">поток данных, из которого читаем</param>
    /// <param name="codecOptions"></param>
    /// <returns>возвращает запись сохранения по идентификатору</returns>
    public static object DeSerialize (BitStream stream, params object[] codecOptions)
    {        
        // Reads fields in exactly the order Serialize writes them. Changing either method means
        // changing the other.
        int id = stream.Read<Int32>();
        PersonType ptype = (PersonType)stream.Read<Int32>();
        string playerName = stream.Read<string>();
        
        int gold = stream.Read<Int32>();
        int diamonds = stream.Read<Int32>();
        bool isFirstSession = stream.Read<bool>();
        string bitStr= stream.Read<String>();
        
        bool hasPremiumOnLocation = stream.Read<bool>();
        
        int skill = stream.Read<Int32>();
        int rank = stream.Read<Int32>();
        int starCount = stream.Read<Int32>();
        int weapclass = stream.Read<Int32>();
        int xp = stream.Read<Int32>();
        int headid = stream.Read<Int32>();

        // The parameterless constructor puts all six classes in place, so persons[ptype] works for
        // any valid class. bonusInfo stays null on this copy.
        LobbyLogin res = new LobbyLogin();
        res.bitList.Init(bitStr);
        
        res.loginId = id;
        res.personName = playerName;
        res.personType = ptype;
        res.isFirstSession = isFirstSession;
        
        res.persons[ptype].SkillId = skill;
        res.persons[ptype].Rank = rank;
        res.persons[ptype].StarsCount = starCount;
        res.persons[ptype].WeaponUpgrade = weapclass;
        res.persons[ptype].SetXp( xp);
        res.persons[ptype].HeadId = headid;

        // The receiver gets no real end time, so a premium flag becomes an end time one day ahead.
        // This makes HavePremium true locally.
        res.HavePremiumOnLocation = hasPremiumOnLocation;
        if (hasPremiumOnLocation)
        {
            res.PremiumEndTime = DateTime.Now.AddDays(1);
        }

        LobbyPerson.DeserializeAmmo(res.persons[ptype], stream);

        res.persons[ptype].selectedBirdsRank = stream.Read<int>();
        res.persons[ptype].AddBirds(res.persons[ptype].selectedBirdsRank, stream.Read<int>());

        // An id is kept as the selection even when its count is 0. The count is stored only when
        // the id is set and the count is positive.
        int id1 = stream.Read<int> ();
        int count1 = stream.Read<int>();
        res.selectedHPElixir = id1;
        if (id1 != -1)
        {
            if (count1 > 0)
            {
                res.elixires[id1] = count1;
            }
        }

        int id2 = stream.Read<int>();
        int count2 = stream.Read<int>();
        res.selectedEnergyElixir = id2;
        if (id2 != -1)
        {
            if (count2 > 0)
            {
                res.elixires[id2] = count2;
            }
        }

        int equip = stream.Read<int>();
        int c = stream.Read<int>();
        res.selectedEquipId = equip;
        if (equip != -1)
        {
            if (c > 0)
            {
                res.equips[equip] = c;
            }
        }
        res.personAbbreviation = stream.Read<string>();
        res.quests = LoginQuestCollection.DeSerialize(stream);
        res.loginTournamentInfo = LobbyLogin.LoginTournamentInfo.DeSerialize(stream);
        res.persons[ptype].achievements = AchievementCollection.DeSerialize(stream);
        res.GuildId = stream.Read<int>();

        // The game-type hook runs only after the object is fully built, and only if a manager
        // instance exists.
        if (GameTypeManager.intance != null) {
            GameTypeManager.intance.OnLoginDeSerialize(res, serverDataCollection);
        }
        
        return res;
    }
    /// <summary>
    /// Writes a JSON array of objects, one per entry, under the given key and value names, and
    /// leaves out counts of 0 or less. For example, {3:2, 5:0} with "Id" and "Count" gives
    /// [{"Id":3,"Count":2}]. The property name is written even when the array ends up empty.
    /// </summary>
    public static void SerializeDictionary(JsonWriter writer, string name, Dictionary<int, int> dic, string keyStr, string valueStr)
    {
        writer.WritePropertyName(name);
        writer.WriteArrayStart();
        foreach (int id in dic.Keys)
        {
            int count = dic[id];
            if (count > 0)
            {
                writer.WriteObjectStart();
                writer.WritePropertyName(keyStr);
                writer.WriteNumber(id);
                writer.WritePropertyName(valueStr);
                writer.WriteNumber(count);
                writer.WriteObjectEnd();
            }
        }
        writer.WriteArrayEnd();
    }
    /// <summary>
    /// Writes the saved profile format. Optional blocks are left out when null, empty or unset, and
    /// JsonDeserializer keeps its defaults for any property that is missing. Nested objects are
    /// wrapped in one-element arrays, which the reader walks with a loop.
    /// </summary>
    public static void JsonSerializer(JsonWriter writer, object o)
    {
        LobbyLogin login = (LobbyLogin)o;
        writer.WriteObjectStart();
        writer.WritePropertyName("lastPersonType");
        writer.WriteNumber((int)login.personType);
        writer.WritePropertyName("PersonName");
        writer.WriteString(login.personName);
        writer.WritePropertyName("Settings");
        writer.WriteString(login.settings);
        writer.WritePropertyName("Gold");
        writer.WriteNumber(login.Gold);
        writer.WritePropertyName("HaveFreePremium");
        writer.WriteBoolean(login.haveFreePremium);
        writer.WritePropertyName("NeedNotifyPremium");
        writer.WriteBoolean(login.PremiumExpireNeedNotify);
        writer.WritePropertyName("events");
        writer.WriteString(login.bitList.ToString());
        writer.WritePropertyName("ActionId");
        writer.WriteNumber(login.actionId);
        // Each optional list goes out as a single string built by XmlUtils and is parsed back with
        // the matching ConvertTo method.
        if (login.heads != null && login.heads.Count > 0)
        {
            writer.WritePropertyName("Heads");
            writer.WriteString(Assets.Scripts.Utils.Common.XmlUtils.ConvertToString(login.heads));
        }

        if (login.Transactions != null && login.Transactions.Count > 0)
        {
            writer.WritePropertyName("Transactions");
            writer.WriteString(Assets.Scripts.Utils.Common.XmlUtils.ConvertToString(login.Transactions));
        }

        if (login.uniqBonuses != null && login.uniqBonuses.Count > 0)
        {
            writer.WritePropertyName("UniqBonusIds");
            writer.WriteString(Assets.Scripts.Utils.Common.XmlUtils.ConvertToString(login.uniqBonuses));
        }

        if (login.FriendList != null && login.FriendList.Count > 0)
        {
            writer.WritePropertyName("FriendList");
            writer.WriteString(Assets.Scripts.Utils.Common.XmlUtils.ConvertToString(login.FriendList));
        }
        if (login.TrackEmeralds != null && login.TrackEmeralds.Count > 0)
        {
            SerializeDictionary(writer, "TrackEmeralds", login.TrackEmeralds, "Source", "Count");
        }
        // Each offer slot is written only when it exists, as an array holding that one offer.
        if (login.LoginOffers != null)
        {
            writer.WritePropertyName("LoginOffers");
            writer.WriteArrayStart();
            LobbyLogin.LoginOffer.JsonSerialize(writer, login.LoginOffers);
            writer.WriteArrayEnd();
        }
        if (login.LoginOffers2 != null) {
            writer.WritePropertyName("LoginOffers2");
            writer.WriteArrayStart();
            LobbyLogin.LoginOffer.JsonSerialize(writer, login.LoginOffers2);
            writer.WriteArrayEnd();
        }
        // An unset end time is left out, so the loaded profile keeps MinValue and counts as never
        // having premium.
        if (login.PremiumEndTime != DateTime.MinValue)
        {
            writer.WritePropertyName("PremiumEndTime");
            writer.WriteString(login.PremiumEndTime.ToString(LobbyLogin.DateTimeFormatInfo));
        }
        if (login.loginTournamentInfo != null)
        {
            // This property name must match the case label in JsonDeserializer character for
            // character.
            writer.WritePropertyName("TournametInfo");
            writer.WriteArrayStart();
            LobbyLogin.LoginTournamentInfo.JsonSerialize(writer, login.loginTournamentInfo);
            writer.WriteArrayEnd();
        }
        if (login.bonusInfo != null)
        {
            writer.WritePropertyName("BonusInfo");
            writer.WriteArrayStart();
            LobbyLogin.BonusInfo.JsonSerialize(writer, login.bonusInfo);
            writer.WriteArrayEnd();
        }

        if (login.GiftCollections != null)
        {
            writer.WritePropertyName("Gifts");
            writer.WriteArrayStart();
            GiftCollections.JsonSerialize(writer, login.GiftCollections);
            writer.WriteArrayEnd();
        }
        
        if (login.selectedHPElixir != -1)
        {
            writer.WritePropertyName("HpElixirId");
            writer.WriteNumber(login.selectedHPElixir);
        }
        if (login.selectedEnergyElixir != -1)
        {
            writer.WritePropertyName("EnergyElixirId");
            writer.WriteNumber(login.selectedEnergyElixir);
        }
        if (login.selectedEquipId != -1)
        {
            writer.WritePropertyName("EquipId");
            writer.WriteNumber(login.selectedEquipId);
        }
        // Every class record is written, including classes never played.
        writer.WritePropertyName("Persons");
        writer.WriteArrayStart();
        foreach (LobbyPerson lp in login.persons.Values)
        {
            LobbyPerson.JsonSerialize(writer, lp);
        }
        writer.WriteArrayEnd();
        if (login.haveElixires)
        {
            SerializeDictionary(writer, "Elixires", login.elixires, "Id", "Count");
        }
        if (login.haveEquips)
        {
            SerializeDictionary(writer, "Equips", login.equips, "Id", "Count");
        }

        writer.WritePropertyName("EnterInstanceCount");
        writer.WriteNumber(login.EnterInstanceCount);
        writer.WritePropertyName("PlayedGamesCount");
        writer.WriteNumber(login.PlayedGamesCount);
        
        writer.WritePropertyName("GoldMedal");
        writer.WriteNumber(login.goldMedal);
        writer.WritePropertyName("SilverMedal");
        writer.WriteNumber(login.silverMedal);
        writer.WritePropertyName("BronzeMedal");
        writer.WriteNumber(login.bronzeMedal);
        writer.WritePropertyName("StartGoldForFriend");
        writer.WriteNumber(login.StartGoldForFriend);
        writer.WritePropertyName("Praised");
        writer.WriteBoolean(login.Praised);
        // Quests are written as a nested object, not in an array.
        if (login.quests != null) {
            writer.WritePropertyName("Quests");
            LoginQuestCollection.JsonSerialize(writer, login.quests);
        }
        writer.WriteObjectEnd();
    }

    /// <summary>
    /// Shared format for every date this file writes and parses: offer end, premium end, bonus date
    /// and tournament notify date. Writing and parsing must use the same pattern, or stored dates
    /// fail to parse and fall back to their defaults.
    /// </summary>
    private static string DateTimeFormatInfo = "yyyy-dd-MM HH:mm:ss";

    /// <summary>
    /// FillBonusSignsInfo and ResetButton read this without a null check. CheckQuest creates it
    /// when it is missing.
    /// </summary>
    public LoginQuestCollection quests;

    /// <summary>
    /// Adds entries into the dictionary it is given without clearing it first. An entry missing its
    /// key or value, or holding a negative one, stays at -1 and is dropped. A later entry with the
    /// same id overwrites an earlier one.
    /// </summary>
    public static void JsonDeserializeDictionary(JsonReader reader, Dictionary<int, int> dic, string keyStr, string valueStr)
    {
        reader.ReadArrayStart();
        while (!reader.TryReadArrayEnd())
        {
            int id = -1;
            int count = -1;
            reader.ReadObjectStart();
            string name;
            while (reader.TryReadPropertyName(out name))
            {
                if (name == keyStr)
                {
                    id = (int)reader.ReadNumber();
                }
                else if (name == valueStr)
                {
                    count = (int)reader.ReadNumber();
                }
            }
            reader.ReadObjectEnd();
            if (id >= 0 && count >= 0)
            {
                dic[id] = count;
            }
        }
    }
    /// <summary>
    /// Builds through LobbyLogin(false), which sets up all six classes, a fresh BonusInfo without
    /// bFirst, and lastSave and lastAccess at the current Unity time. Properties not listed below
    /// are skipped.
    /// </summary>
    public static object JsonDeserializer(JsonReader reader)
    {
        LobbyLogin res = new LobbyLogin(false);
        res.FirstNotification = false;
        reader.ReadObjectStart();
        string name;
        while (reader.TryReadPropertyName(out name))
        {
            switch (name)
            {
                case "diamondsforTrack":
                    {
                        // If "TrackEmeralds" comes later in the object, it replaces the dictionary
                        // and this folded value is lost.
                        res.AddDiamondForTrack((int)reader.ReadNumber());
                        break;
                    }
                case "TrackEmeralds":
                    {
                        res.TrackEmeralds = new Dictionary<int, int>();
                        JsonDeserializeDictionary(reader, res.TrackEmeralds, "Source", "Count");
                        break;
                    }
                case "UniqBonusIds": {
                        res.uniqBonuses = XmlUtils.ConvertToList(reader.ReadString());
                        break;
                    }
                case "FriendList": {
                        res.FriendList = XmlUtils.ConvertToList(reader.ReadString());
                        break;
                    }
                case "Heads": {
                        res.heads = XmlUtils.ConvertToList(reader.ReadString());
                        break;
                    }
                case "Transactions": {
                        res.Transactions = XmlUtils.ConvertToStringList(reader.ReadString());
                        break;
                    }
                case "events":
                    {
                        res.bitList.Init(reader.ReadString());
                        break;
                    }
                case "lastPersonType":
                    {
                        PersonType pt = (PersonType)((int)reader.ReadNumber());
                        // Any value outside the Machinegunner to Sniper range falls back to
                        // Machinegunner.
                        res.personType = (pt >= PersonType.Machinegunner && pt <= PersonType.Sniper) ? pt : PersonType.Machinegunner;// весьма странное поведение
                        break;
                    }
                case "PersonName":
                    {
                        res.personName = reader.ReadString();
                        break;
                    }
                case "Settings": {
                        res.settings = reader.ReadString();
                        break;
                    }
                case "Gold":
                    {
                        res.gold = (int)reader.ReadNumber();
                        break;
                    }
                case "HaveFreePremium":
                    {
                        res.haveFreePremium = reader.ReadBoolean();
                        break;
                    }
                case "NeedNotifyPremium":
                    {
                        res.PremiumExpireNeedNotify = reader.ReadBoolean();
                        break;
                    }
                case "PremiumEndTime":
                    {
                        string data = reader.ReadString();
                        // An end time that does not parse becomes MinValue, which means never had
                        // premium.
                        if (!DateTime.TryParseExact(data, LobbyLogin.DateTimeFormatInfo, null, System.Globalization.DateTimeStyles.None, out res.PremiumEndTime))
                        {
                            res.PremiumEndTime = DateTime.MinValue;
                        }
                        break;
                    }
                case "HpElixirId":
                    {
                        res.selectedHPElixir = (int)reader.ReadNumber();
                        break;
                    }
                case "EnergyElixirId":
                    {
                        res.selectedEnergyElixir = (int)reader.ReadNumber();
                        break;
                    }
                case "EquipId":
                    {
                        res.selectedEquipId = (int)reader.ReadNumber();
                        break;
                    }
                case "Persons":
                    {
                        reader.ReadArrayStart();
                        while (!reader.TryReadArrayEnd())
                        {
                            LobbyPerson lp = LobbyPerson.JsonDeSerialize(reader);
                            // Records with type None are dropped. Any other record replaces the
                            // default one for its class.
                            if (lp.Type != PersonType.None)
                            {
                                res.persons[lp.Type] = lp;
                            }
                        }
                        break;
                    }
                case "BonusInfo":
                    {
                        reader.ReadArrayStart();
                        while (!reader.TryReadArrayEnd())
                        {
                            // The loop keeps the last element if the array holds more than one.
                            res.bonusInfo  = BonusInfo.JsonDeSerialize(reader);
                        }
                        break;
                    }
                case "TournametInfo":
                    {
                        reader.ReadArrayStart();
                        while (!reader.TryReadArrayEnd()) {
                            res.loginTournamentInfo   = LoginTournamentInfo.JsonDeSerialize(reader);
                        }
                        // Info saved for an older tournament is replaced with a fresh record for
                        // the current one, with full lives.
                        if (TournamentInfo.TournamentId != res.loginTournamentInfo.TournamentId) {
                            res.GetNewLoginTournamentInfo();
                        }
                        break;
                    }
                case "LoginOffers":
                    {
                        reader.ReadArrayStart();
                        while (!reader.TryReadArrayEnd())
                        {
                            res.LoginOffers = LoginOffer.JsonDeSerialize(reader);
                        }
                        break;
                    }
                case "LoginOffers2": {
                        reader.ReadArrayStart();
                        while (!reader.TryReadArrayEnd()) {
                            res.LoginOffers2 = LoginOffer.JsonDeSerialize(reader);
                        }
                        break;
                    }
                case "Gifts":
                    {
                        reader.ReadArrayStart();
                        while (!reader.TryReadArrayEnd())
                        {
                            res.GiftCollections = GiftCollections.JsonDeSerialize(reader);
                        }
                        break;
                    }
                case "Elixires":
                    {
                        // Merges into the empty dictionary the constructor created.
                        JsonDeserializeDictionary(reader, res.elixires, "Id", "Count");
                        break;
                    }
                case "Equips":
                    {
                        JsonDeserializeDictionary(reader, res.equips, "Id", "Count");
                        break;
                    }
                case "ActionId":
                    {
                        res.actionId = (int)reader.ReadNumber();
                        break;
                    }
                case "EnterInstanceCount":
                    {
                        res.EnterInstanceCount = (int)reader.ReadNumber();
                        break;
                    }
                case "PlayedGamesCount":
                    {
                        res.PlayedGamesCount = (int)reader.ReadNumber();
                        break;
                    }
                case "Quests": {
                        res.quests = LoginQuestCollection.JsonDeSerialize(reader);
                        break;
                    }
                case "GoldMedal":
                    {
                        res.goldMedal = (int)reader.ReadNumber();
                        break;
                    }
                case "SilverMedal":
                    {
                        res.silverMedal = (int)reader.ReadNumber();
                        break;
                    }
                case "BronzeMedal":
                    {
                        res.bronzeMedal = (int)reader.ReadNumber();
                        break;
                    }
                case "StartGoldForFriend":
                    {
                        res.StartGoldForFriend = (int)reader.ReadNumber();
                        break;
                    }
                case "Praised": {
                        res.Praised = reader.ReadBoolean();
                        break;
                    }
                default: {
                        JsonHelper.IdleReadProperty(name, reader);
                        break;
                    }
            }
        }
        reader.ReadObjectEnd();
        if (res.loginTournamentInfo == null) {
            res.GetNewLoginTournamentInfo();
        }
        return res;
    }

    /// <summary>
    /// Sets up all six class records and fresh tournament info, but no BonusInfo and no timestamps.
    /// Binary DeSerialize uses this form.
    /// </summary>
    public LobbyLogin()
    {
        persons[PersonType.Machinegunner] = new LobbyPerson(PersonType.Machinegunner);
        persons[PersonType.Rocketeer] = new LobbyPerson(PersonType.Rocketeer);
        persons[PersonType.Flamethrower] = new LobbyPerson(PersonType.Flamethrower);
        persons[PersonType.Plasmagun] = new LobbyPerson(PersonType.Plasmagun);
        persons[PersonType.Shotgun] = new LobbyPerson(PersonType.Shotgun);
        persons[PersonType.Sniper] = new LobbyPerson(PersonType.Sniper);
        GetNewLoginTournamentInfo();
    }
    /// <summary>
    /// bCreate marks a brand-new profile. Its first day yields no daily bonus, it is a first
    /// session, and it gets a random class.
    /// </summary>
    public LobbyLogin(bool bCreate)
    {
        persons[PersonType.Machinegunner] = new LobbyPerson(PersonType.Machinegunner);
        persons[PersonType.Rocketeer] = new LobbyPerson(PersonType.Rocketeer);
        persons[PersonType.Flamethrower] = new LobbyPerson(PersonType.Flamethrower);
        persons[PersonType.Plasmagun] = new LobbyPerson(PersonType.Plasmagun);
        persons[PersonType.Shotgun] = new LobbyPerson(PersonType.Shotgun);
        persons[PersonType.Sniper] = new LobbyPerson(PersonType.Sniper);
        bonusInfo = new BonusInfo();
        if (bCreate)
        {
            this.bonusInfo.bFirst = true;
            isFirstSession = true;
            // The int overload of UnityEngine.Random.Range leaves out its upper bound, so the cast
            // gets a value from 1 to 5.
            this.personType = (PersonType)UnityEngine.Random.Range(1, 6);
        }
        lastSave = UnityEngine.Time.time;
        lastAccess = UnityEngine.Time.time;
        GetNewLoginTournamentInfo();
    }
    /// <summary>
    /// Returns null when no GuildCollection exists. Otherwise it looks the guild up by GuildId,
    /// which is -1 when there is none.
    /// </summary>
    public Guild Guild {
        get {
            return GuildCollection.Instance == null ? null : GuildCollection.Instance.GetGuildById(GuildId);
        }
    }

    /// <summary>
    /// ид гильдии, в которой состоит данный игрок
    /// </summary>
    public int GuildId = -1;
    /// <summary>
    /// Unlike the indexer used elsewhere, this returns null instead of throwing when the current
    /// class has no record.
    /// </summary>
    public LobbyPerson Person {
        get {
            LobbyPerson p = null;
            this.persons.TryGetValue(this.personType, out p);
            return p;
        }
    }
    /// <summary>
    /// The value is added as given, negative values included. Analytics gets the same signed amount
    /// when a helper is set.
    /// </summary>
    public void AddGold(int value, GetCurrencySource source)
    {
        gold += value;
        if (gameAnalyticsHelper != null)
        {
            gameAnalyticsHelper.SendPaymentTrack(this, CurrencyType.Gold, value, source);
        }
    }

    /// <summary>
    /// тратим золото
    /// </summary>
    /// <param name="value">число единиц золота</param>
    /// <returns>true, если этого золота хватает</returns>
    public bool EnoughGold (int value)
    {
        // For example, with 100 gold a value of 30 returns true and leaves 70, and a value of 150
        // returns false and leaves gold as it was. No analytics call is made here.
        bool res = gold - value >= 0;
        if (res)
        {
            gold -= value;
        }
        return res;
    }

    /// <summary>
    /// Sets every class to the same XP and clears weapon upgrades.
    /// </summary>
    internal void ClearForTest(int xp) {

        this.persons[PersonType.Machinegunner].SetXp(xp);
        this.persons[PersonType.Machinegunner].WeaponUpgrade = 0;
        this.persons[PersonType.Rocketeer].SetXp(xp);
        this.persons[PersonType.Rocketeer].WeaponUpgrade = 0;
        this.persons[PersonType.Flamethrower].SetXp(xp);
        this.persons[PersonType.Flamethrower].WeaponUpgrade = 0;
        this.persons[PersonType.Plasmagun].SetXp(xp);
        this.persons[PersonType.Plasmagun].WeaponUpgrade = 0;
        this.persons[PersonType.Shotgun].SetXp(xp);
        this.persons[PersonType.Shotgun].WeaponUpgrade = 0;
        this.persons[PersonType.Sniper].SetXp(xp);
        this.persons[PersonType.Sniper].WeaponUpgrade = 0;
    }
    /// <summary>
    /// Moves the last bonus date back one day and clears today's unique bonuses, so
    /// GetAvailableBonus sees one more day gone by. It also clears bFirst.
    /// </summary>
    internal void MoveBonusDate() {
        if (this.bonusInfo != null) {
            this.bonusInfo.bFirst = false;
            this.bonusInfo.ClearUniqsToday();
            if (this.bonusInfo.dtLastBonusDate != DateTime.MinValue) {
                this.bonusInfo.dtLastBonusDate = this.bonusInfo.dtLastBonusDate.AddDays(-1);
            }
        }
    }
    /// <summary>
    /// Resets every class, clears the consumable selections and gold, and then lets the shared data
    /// collection apply its creation defaults. Premium, elixirs and equipment are not touched.
    /// </summary>
    internal void Reset() {
        for (int i = (int)PersonType.Machinegunner; i <= (int)PersonType.Sniper; i++) {
            LobbyPerson person = this.persons[(PersonType)i];
            person.Reset();
        }
        this.selectedEquipId = -1; 
        this.selectedEnergyElixir = -1;
        this.selectedHPElixir = -1;
        this.gold = 0;
        if (serverDataCollection != null)
        {
            serverDataCollection.OnLoginCreate(this);
        }
    }
    /// <summary>
    /// Interval is in days. An expired or unset premium starts again from now, because MinValue is
    /// always before now. An active one is extended from its current end, so 2 days left plus an
    /// Interval of 7 ends 9 days from now. It also arms the expiry notice.
    /// </summary>
    internal void AddPremium(int Interval, bool isUniq) {
        if (isUniq) {
            this.haveFreePremium = true;
        }
        this.PremiumExpireNeedNotify = true;
        DateTime now = DateTime.Now;
        if (PremiumEndTime < now) {
            PremiumEndTime = now.AddDays(Interval);
        } else {
            PremiumEndTime = PremiumEndTime.AddDays(Interval);
        }
    }
    /// <summary>
    /// Defaults to true, and JsonDeserializer sets it to false on loaded profiles.
    /// </summary>
    public bool FirstNotification = true;

    /// <summary>
    /// Cache of login-level signs that FillBonusSignsInfo builds when it is null. ResetButton
    /// removes entries, and SignsReset sets it back to null.
    /// </summary>
    public Dictionary<SignedButtonType, SignType> signedButtonTypes;

    /// <summary>
    /// Not saved, so reset filters are forgotten on reload and by SignsReset.
    /// </summary>
    private List<int> resetedFilterIds = new List<int>();

    private GiftCollections GiftCollections = new GiftCollections();

    public DateTime LastDisplayVideoOffer = DateTime.MinValue;

    /// <summary>
    /// Builds the premium sign once and caches it. If premium ended earlier today the sign is
    /// Exclamation; if it is active with less than a day left it is Question. For example, an end
    /// at 10:00 read at 15:00 the same day gives Exclamation, and an end 5 hours ahead gives
    /// Question. Gift, guild and quest signs are worked out again on every call and overwrite the
    /// same keys in bsi.Signs.
    /// </summary>
    internal void FillBonusSignsInfo(ButtonSignsInfo bsi) {
        if (signedButtonTypes == null) {
            signedButtonTypes = new Dictionary<SignedButtonType, SignType>();
            if (PremiumEndTime != DateTime.MinValue) {
                DateTime now = DateTime.Now;
                if (PremiumEndTime <= now) {
                    if (PremiumEndTime.AddDays(1) > now && PremiumEndTime.Date == now.Date) {
                        signedButtonTypes[SignedButtonType.Premium] = SignType.Exclamation;
                    }
                } else {
                    if (now.AddDays(1) > PremiumEndTime) {
                        signedButtonTypes[SignedButtonType.Premium] = SignType.Question;
                    }
                }
            }
        }
        Dictionary<SignedButtonType, SignType> res = bsi.Signs;
        foreach (KeyValuePair<SignedButtonType, SignType> kvp in signedButtonTypes) {
            res[kvp.Key] = kvp.Value;
        }

        if (GiftCollections != null && GiftCollections.HavePresents()) {
            res[SignedButtonType.Friends] = SignType.Question;
        } 
        if (GuildCollection.Instance != null && GuildCollection.Instance.ExistInvites(this.loginId)) {
            res[SignedButtonType.Guild] = SignType.Exclamation;
        }
        
        // A new quest set takes priority over a completed quest, and the two signs never appear
        // together.
        if (quests.IsNew) {
            res[SignedButtonType.DailyQuest] = SignType.Question;
        } else if (quests.ExistCompleteQuest()) {
            res[SignedButtonType.DailyQuest] = SignType.Exclamation;
        }
    }

    /// <summary>
    /// Each filter id is recorded once.
    /// </summary>
    public void ResetFilterSign(int filterId) {
        if (!resetedFilterIds.Contains(filterId)) {
            resetedFilterIds.Add(filterId);
        }
    }

    public bool ResetedSign(int filterId) {
        return resetedFilterIds.Contains(filterId);
    }

    /// <summary>
    /// Premium is the only sign stored on the login rather than on a class.
    /// </summary>
    private bool isLoginButton(SignedButtonType button) {
        return button == SignedButtonType.Premium;
    }

    /// <summary>
    /// These signs are stored on the current LobbyPerson.
    /// </summary>
    private bool isPersonButton(SignedButtonType button) {
        return (button == SignedButtonType.Achievement) || (button == SignedButtonType.Rank) || (button == SignedButtonType.Shop);
    }

    /// <summary>
    /// DailyQuest clears the new-quest flag, so quests must exist. Login signs are removed from the
    /// cache, and class signs go to the current Person. Other buttons only have the DailyQuest
    /// effect.
    /// </summary>
    internal void ResetButton(SignedButtonType button) {
        if (button == SignedButtonType.DailyQuest) {
            this.quests.IsNew = false;
        }
        if (isLoginButton(button)) {
            if (signedButtonTypes != null) {
                signedButtonTypes.Remove(button);
            }
        } else if (isPersonButton(button)) {
            Person.RemoveSign(button);
        }
    }

    /// <summary>
    /// Moves an active premium end to two hours ago, so HavePremium becomes false. An expired or
    /// unset end is left as it is.
    /// </summary>
    internal void PremiumReset() {
        DateTime now = DateTime.Now;
        if (PremiumEndTime > now) {
            PremiumEndTime = now.AddHours(-2);
        }
    }
    /// <summary>
    /// Does nothing if premium was never granted. An expired premium restarts for one day from now,
    /// and an active one gains a day.
    /// </summary>
    internal void PremiumAddDay() {
        if (PremiumEndTime != DateTime.MinValue) {
            DateTime now = DateTime.Now;
            if (PremiumEndTime <= now) {
                PremiumEndTime = now.AddDays(1);
            } else {
                PremiumEndTime = PremiumEndTime.AddDays(1);
            }
        }
    }
    /// <summary>
    /// ищем самый продвинутый класс
    /// </summary>
    public void GetHighClass(out int xp, out PersonType personType)
    {
        xp = 0;
        personType = PersonType.Machinegunner;
        for (int i = (int)PersonType.Machinegunner; i <= (int)PersonType.Sniper; i++) {
            int j = this.persons[(PersonType)i].Xp;
            if (j > xp) {
                xp = j;
                personType = (PersonType)i;
            }
        }
    }

    /// <summary>
    /// Never returns less than 1, even if every class has a lower SkillId.
    /// </summary>
    public int MaxPersonSkill {
        get {
            int skill = 1;
            for (int i = (int)PersonType.Machinegunner; i <= (int)PersonType.Sniper; i++) {
                int tmpSkill = this.persons[(PersonType)i].SkillId;
                if (tmpSkill > skill) {
                    skill = tmpSkill;
                }
            }
            return skill;
        }
    }


    /// <summary>
    /// Reads the premium state once and passes it to every class.
    /// </summary>
    internal void CheckFirstItems() {
        bool havePremium = this.HavePremium;
        this.persons[PersonType.Machinegunner].CheckFirstItems(havePremium);
        this.persons[PersonType.Flamethrower].CheckFirstItems(havePremium);
        this.persons[PersonType.Plasmagun].CheckFirstItems(havePremium);
        this.persons[PersonType.Rocketeer].CheckFirstItems(havePremium);
        this.persons[PersonType.Shotgun].CheckFirstItems(havePremium);
        this.persons[PersonType.Sniper].CheckFirstItems(havePremium);
    }

    /// <summary>
    /// Nothing happens when sending to yourself. Old statuses on both sides expire first, and both
    /// sides must allow the send. The sender then marks the target Sended, and the target marks the
    /// sender Recieve.
    /// </summary>
    internal void SendGift(LobbyLogin target) {
        if (this.loginId == target.loginId) {
            return;
        }
        DateTime now = DateTime.Now;
        GiftCollections.CheckDate(now);
        target.GiftCollections.CheckDate(now);
        if (GiftCollections.CanSend(target.loginId) && target.GiftCollections.CanSend(this.loginId)) {
            GiftCollections.SetStatus(target.loginId, GiftStatus.Sended);
            target.GiftCollections.SetStatus(this.loginId, GiftStatus.Recieve);
        }
    }

    /// <summary>
    /// Applies bonuses that ReceiveGift queued while the sender was offline, and skips ids the data
    /// collection does not know. The finally block clears the queue in every case, even if applying
    /// one fails.
    /// </summary>
    internal void CheckGifts()
    {
        List<int> bonusIds = GiftCollections.GetBonuses();
        try {
            for (int i = 0; i < bonusIds.Count; i++) {
                int bonusId = bonusIds[i];
                var gb = serverDataCollection.getGameBonusById(bonusId);
                if (gb != null)
                {
                    this.AddGameBonus(serverDataCollection, gb, GetCurrencySource.FriendGift);
                }
            }
        } finally {
            GiftCollections.ResetBonuses();
        }
    }

    /// <summary>
    /// Each quest hears about the lobby entry and may pay out. The set is then replaced if it is
    /// missing or more than a day old. The new creation time moves forward by whole days, so a set
    /// made 3.5 days ago gets a creation time half a day ago and keeps its daily rollover at the
    /// same clock time.
    /// </summary>
    internal void CheckQuest() {
        if (this.quests != null) {
            foreach (IQuest quest in this.quests.quests) {
                if (quest == null) {
                    continue;
                }
                quest.EnterLobby();
                quest.TryGiveReward(LobbyLogin.serverDataCollection, this);
            }
        }
        if (this.quests == null || (DateTime.Now - this.quests.CreateTime).TotalDays > 1) {
            DateTime createTime;
            if (this.quests != null) {
                int days = (int)(DateTime.Now - this.quests.CreateTime).TotalDays;
                createTime = this.quests.CreateTime.AddDays(days);
            } else {
                createTime = DateTime.Now;
            }
            this.quests = LoginQuestCollection.GetNewQuests(LobbyLogin.serverDataCollection, createTime);
        }
    }

    /// <summary>
    /// This login is the receiver and target is the original sender. Both sides must agree on the
    /// Recieve and Sended states, and both are then marked Recieved. The receiver bonus is granted
    /// if the daily count allows it. The sender bonus is granted at once when the sender's player
    /// is assigned, and otherwise queued in the sender's gifts for CheckGifts.
    /// </summary>
    internal void ReceiveGift(LobbyLogin target) {
        if (this.loginId == target.loginId) {
            return;
        }
        DateTime now = DateTime.Now;
        GiftCollections.CheckDate(now);
        target.GiftCollections.CheckDate(now);
        if (GiftCollections.CanReceive(target.loginId, GiftStatus.Recieve) && target.GiftCollections.CanReceive(this.loginId, GiftStatus.Sended)) {
            GiftCollections.SetStatus(target.loginId, GiftStatus.Recieved);
            target.GiftCollections.SetStatus(this.loginId, GiftStatus.Recieved);
            if (serverDataCollection != null)
            {
                int senderBonus, reciverBonus;
                // The out order is receiver bonus first and sender bonus second.
                serverDataCollection.GetTodayFriendBonusInfo(out reciverBonus, out senderBonus);
                {
                    var gb = serverDataCollection.getGameBonusById(reciverBonus);
                    if (gb != null && GiftCollections.CheckBonusCountAndAdd())
                    {
                        this.AddGameBonus(serverDataCollection, gb, GetCurrencySource.FriendGift);
                    }
                }
                if (!target.player.isUnassigned)
                {
                    var gb = serverDataCollection.getGameBonusById(senderBonus);
                    if (gb != null && target.GiftCollections.CheckBonusCountAndAdd())
                    {
                        target.AddGameBonus(serverDataCollection, gb, GetCurrencySource.FriendGift);
                    }
                }
                else
                {
                    if (senderBonus != -1)
                    {
                        target.GiftCollections.AddBonus(senderBonus);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Expires old gift statuses before choosing which of the given logins can get a gift.
    /// </summary>
    internal List<int> GetLoginIdsForGifts(int[] loginIds) {
        DateTime now = DateTime.Now;
        GiftCollections.CheckDate(now);
        return GiftCollections.GetLoginIdsForGifts(this.loginId, loginIds);
    }

    /// <summary>
    /// Expires old statuses first, then reports them for the given array of login ids.
    /// </summary>
    internal FriendGiftStatuses GetFriendGiftStatuses (int[] loginIds) {
        DateTime now = DateTime.Now;
        GiftCollections.CheckDate(now);
        return GiftCollections.GetFriendGiftStatuses(loginIds);
    }

    /// <summary>
    /// Same as the array form, for a list of login ids.
    /// </summary>
    internal FriendGiftStatuses GetFriendGiftStatuses(List<int> loginIds) {
        DateTime now = DateTime.Now;
        GiftCollections.CheckDate(now);
        return GiftCollections.GetFriendGiftStatuses(loginIds);
    }

    private GameType m_gameType;
    /// <summary>
    /// Entering any mode other than None or Lobby ends the first session. Nothing in this setter
    /// turns it back on.
    /// </summary>
    internal GameType gameType {
        get {
            return this.m_gameType;
        }
        set {
            this.m_gameType = value;
            if (this.isFirstSession && this.m_gameType != GameType.None && this.m_gameType != GameType.Lobby) {
                this.isFirstSession = false;
            }
        }
    }

    /// <summary>
    /// True while the last ping is less than 10 seconds behind the current Unity time.
    /// </summary>
    internal bool bOnline {
        get {
            return this.lastPing + 10.0f > UnityEngine.Time.time;
        }
    }

    private List<Reward> tournamentRewards;
    /// <summary>
    /// The reward is applied at once only when the player is online and in the lobby. Otherwise it
    /// waits in the list for ApplyTournamentRewards.
    /// </summary>
    public void AddTournamentReward(Reward r) {
        if (tournamentRewards == null) {
            tournamentRewards = new List<Reward>();
        }
        this.tournamentRewards.Add(r);
        if ((this.bOnline) && (this.gameType == GameType.Lobby)) {
            ApplyTournamentRewards();
        }
    }

    /// <summary>
    /// Grants every queued reward through the shared data collection, then drops the list so
    /// nothing is granted twice.
    /// </summary>
    public void ApplyTournamentRewards() {
        if (tournamentRewards == null) {
            return; 
        }

        for (int i = 0; i < tournamentRewards.Count; ++i) {
            LobbyLogin.serverDataCollection.AddGameBonus(this, this.tournamentRewards[i], GetCurrencySource.TournamentReward);
        }
        tournamentRewards = null;
    }

    /// <summary>
    /// Medal counts are saved and loaded under their own JSON names.
    /// </summary>
    public int goldMedal;
    public int silverMedal;
    public int bronzeMedal;

    public int StartGoldForFriend = 0;

    /// <summary>
    /// Replaces any existing record with one for the current tournament that has never been shown
    /// and gives every class LiveCount lives.
    /// </summary>
    public LoginTournamentInfo GetNewLoginTournamentInfo() {
        this.loginTournamentInfo = new LoginTournamentInfo(TournamentInfo.TournamentId, DateTime.MinValue, TournamentInfo.LiveCount);
        return this.loginTournamentInfo;
    }

    /// <summary>
    /// This getter has side effects. It refreshes the record when the tournament changed, returns
    /// true only while the tournament runs, and stamps the notify time so it answers true at most
    /// once per calendar day.
    /// </summary>
    public bool bNeedShowTournamentInfo {
        get {
            if (loginTournamentInfo == null || loginTournamentInfo.TournamentId != TournamentInfo.TournamentId) {
                GetNewLoginTournamentInfo();
            }
            
            TournamentState tournamentState = TournamentInfo.GetState();
            if (tournamentState != TournamentState.Run) {
                return false;
            }

            DateTime now = DateTime.Now.Date;
            if (loginTournamentInfo.dtLastTournamentNotify.Date == now) {
                return false;
            }

            loginTournamentInfo.dtLastTournamentNotify = DateTime.Now;
            return true;
        }
    }

    /// <summary>
    /// Updates achievements and rechecks the head for every class.
    /// </summary>
    public void TryAchReset() {
        foreach (LobbyPerson person in this.persons.Values) {
            person.achievements.Update();
            person.CheckHead();
        }
    }

    /// <summary>
    /// Per-login tournament state: a ticket flag, lives per class and the last day the player was
    /// told about the tournament.
    /// </summary>
    internal class LoginTournamentInfo
    {
        public bool BuyTicket = false;
        public int[] lifes = new int[6];
        
        public DateTime dtLastTournamentNotify = DateTime.MinValue;
        public int TournamentId = -1;
        public LoginTournamentInfo(int tournamentId, DateTime notifyDate, int liveCount) {
            this.TournamentId = tournamentId;
            this.dtLastTournamentNotify = notifyDate;
            for (int i = 0; i < lifes.Length; i++) {
                lifes[i] = liveCount;
            }
        }
        public LoginTournamentInfo() {
        }

        /// <summary>
        /// The index is the class value minus one. The constructor makes six slots, while JSON and
        /// binary reads replace the array with whatever length the stored string has.
        /// </summary>
        public int GetLifes(PersonType ptype) {
            return this.lifes[(int)ptype - 1];
        }
        public void SetLifes(PersonType ptype, int value) {
            lifes[(int)ptype - 1] = value;
        }

        /// <summary>
        /// The notify date is always written, MinValue included, using the shared date format.
        /// </summary>
        public static void JsonSerialize(JsonWriter writer, LoginTournamentInfo ti) {
            writer.WriteObjectStart();
            writer.WritePropertyName("TournamentId");
            writer.WriteNumber(ti.TournamentId);
            writer.WritePropertyName("TournamentNotifyDate");
            writer.WriteString(ti.dtLastTournamentNotify.ToString(LobbyLogin.DateTimeFormatInfo));
            writer.WritePropertyName("Lifes");
            writer.WriteString(XmlUtils.ConvertToString(ti.lifes));
            writer.WritePropertyName("BuyTicket");
            writer.WriteBoolean(ti.BuyTicket);
            writer.WriteObjectEnd();
        }

        /// <summary>
        /// Missing fields keep the defaults of the parameterless constructor: id -1, six zero lives
        /// and no notify date. A date that does not parse becomes MinValue.
        /// </summary>
        public static LoginTournamentInfo JsonDeSerialize(JsonReader reader) {
            LoginTournamentInfo ti = new LoginTournamentInfo();
            reader.ReadObjectStart();
            string name;
            while (reader.TryReadPropertyName(out name)) {
                switch (name) {
                    case "TournamentId": {
                            ti.TournamentId = (int)reader.ReadNumber();
                            break;
                        }
                    case "TournamentNotifyDate": {
                            string res = reader.ReadString();
                            if (!DateTime.TryParseExact(res, LobbyLogin.DateTimeFormatInfo, null, System.Globalization.DateTimeStyles.None, out ti.dtLastTournamentNotify)) {
                                ti.dtLastTournamentNotify = DateTime.MinValue;
                            }
                            break;
                        }
                    case "Lifes": {
                            ti.lifes = XmlUtils.ConvertToList(reader.ReadString()).ToArray();
                            break;
                        }
                    case "BuyTicket": {
                        ti.BuyTicket = reader.ReadBoolean();
                        break;
                    } 
                }
            }
            reader.ReadObjectEnd();
            return ti;
        }

        /// <summary>
        /// Layout is the id, an empty string slot, the lives string and the ticket flag. The notify
        /// date is not sent.
        /// </summary>
        public static void Serialize(BitStream stream, object value, params object[] codecOptions) {
            LoginTournamentInfo ti = (LoginTournamentInfo)value;
            stream.Write<int>(ti.TournamentId);
            stream.Write<string>(String.Empty);
            stream.Write<string>(XmlUtils.ConvertToString(ti.lifes));
            stream.Write<bool>(ti.BuyTicket);
        }

        /// <summary>
        /// The second string is read and not used, which keeps the stream aligned with Serialize.
        /// </summary>
        internal static LoginTournamentInfo DeSerialize(BitStream stream) {
            LoginTournamentInfo ti = new LoginTournamentInfo();
            ti.TournamentId = stream.Read<int>();
            string res = stream.Read<string>();
            ti.lifes = XmlUtils.ConvertToList(stream.Read<string>()).ToArray();
            ti.BuyTicket = stream.Read<bool>();
            return ti;
        }
    }

    /// <summary>
    /// Просьба на оценку
    /// </summary>
    public bool DisplayPraised = false;
    /// <summary>
    /// Saved and loaded as "Praised". DisplayPraised above is not saved.
    /// </summary>
    public bool Praised = false;
}
