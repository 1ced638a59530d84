/*
 * Holds the current tournament's schedule, entry rules and prize table in static state that Fill
 * loads from XML, and derives the tournament's state by comparing begin and end with the local
 * clock. Entry checks, client prize lists and reward payouts all read the same placements list,
 * which Reset sets to null. Prize lists travel to clients through a BitStream codec whose write
 * and read order must match. TournamentManager polls the derived state on a timer and reports each
 * change to the authentication server.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.Utils.Common;
using Shooter.Transport.Protocol;
using uLink;


internal static class TournamentInfo
{
    private const string DateTimeFormatInfo = "yyyy-dd-MM HH:mm:ss";

    /// <summary>
    /// -1 means no tournament id has been loaded.
    /// </summary>
    public static int TournamentId = -1;
    public static List<TournamentPlace> placements = new List<TournamentPlace>();
    /// <summary>
    /// MaxValue acts as the "no tournament" marker that GetState checks first.
    /// </summary>
    private static DateTime begin     = DateTime.MaxValue;
    private static DateTime end       = DateTime.MinValue;

    /// <summary>
    /// Нужен ли премиум для участия
    /// </summary>
    public static bool Premium = false;

    /// <summary>
    /// Количество людей до начала
    /// </summary>
    public static int LiveCount = 100;

    /// <summary>
    /// Какие условия для входа в турнир по рейтингу человека
    /// </summary>
    public static int PersonRank = 2;

    /// <summary>
    /// Максимальное место, за которое есть приз
    /// </summary>
    public static int maxPlace = 0;

    /// <summary>
    /// Получить статус турнира
    /// </summary>
    public static TournamentState GetState()
    {
        // A Begin value that failed to parse becomes MinValue in Fill, not MaxValue, so it yields
        // PreStart, Run or Finished rather than NotExist.
        if (begin == DateTime.MaxValue) return TournamentState.NotExist;
        DateTime now = DateTime.Now;
        if (begin > now)
            return TournamentState.PreStart;
        if (end < now)
            return TournamentState.Finished;
        return TournamentState.Run;
    }
    public static bool IsTimeError()
    {
        // Run plus fewer than 330 seconds left by GetButtonTime's count, meaning 329 or fewer
        // after its +1, counts as an error.
        if (GetState() == TournamentState.Run && GetButtonTime() < 330)
            return true;
        return false;
    }

    /// <summary>
    /// Вернуть время начала или окончания
    /// </summary>
    public static int GetButtonTime()
    {
        TournamentState state = GetState();
        switch (state)
        {
            case TournamentState.NotExist:
                return -1;
            case TournamentState.PreStart:
                // Truncating to whole seconds and adding 1 rounds up: 9.4 s left gives 9 + 1 = 10.
                // An exact 9.0 s also gives 10.
                return (int)(begin - DateTime.Now).TotalSeconds + 1;
            case TournamentState.Run:
                return (int)(end - DateTime.Now).TotalSeconds + 1;
            case TournamentState.Finished:
                return -1;
            default:
                return -1;
        }
    }
    /// <summary>
    /// Вернуть время турнира
    /// </summary>
    public static int GetTotalTime()
    {
        // An end earlier than begin returns -1. Otherwise the span is truncated to whole seconds,
        // so two hours gives 7200.
        if (end < begin) return -1;
        return (int)(end - begin).TotalSeconds;
    }

    /// <summary>
    /// Проверка логина на участие в турнире
    /// </summary>
    public static bool Check(LobbyLogin login, out Errors err)
    {
        // The premium expiry is checked before rank, so a login failing both gets
        // NotEnoughPremium.
        if (Premium)
        {
            if (login.PremiumEndTime < DateTime.Now)
            {
                err = Errors.NotEnoughPremium;
                return false;
            }
        }
        LobbyPerson lp = login.Person;
        // Rank passes when the person's SkillId is at least PersonRank. Fill defaults PersonRank
        // to -1 when the attribute is absent, which admits any SkillId of -1 or more.
        if (PersonRank <= lp.SkillId)
        {
            err = Errors.Success;
            return true;
        }
        err = Errors.NotEnoughRank;
        return false;
    }

    public static void Reset()
    {
        placements     = null;
        TournamentId  = -1;
        begin          = DateTime.MaxValue;
    }
    public static void Fill(ServerDataCollections sdc, XmlNode node)
    {
        // XmlNode's string indexer returns the first child element with that name, or null. If it
        // is null, the method returns and all previous values stay unchanged.
        node = node["Turnament"];

        if (node == null)
            return;

        TournamentId = XmlUtils.getInt(node, "TournamentId", -1);

        string str = XmlUtils.getString(node, "Begin", string.Empty);
        // Dates must match the pattern exactly, with the day before the month. A missing or
        // unparsable Begin becomes MinValue and End becomes MaxValue, which makes the tournament
        // open-ended on that side.
        if (!DateTime.TryParseExact(str, DateTimeFormatInfo, null,
            System.Globalization.DateTimeStyles.None, out begin))
        {
            begin = DateTime.MinValue;
        }
        str = XmlUtils.getString(node, "End", string.Empty);
        if (!DateTime.TryParseExact(str, DateTimeFormatInfo, null,
            System.Globalization.DateTimeStyles.None, out end))
        {
            end = DateTime.MaxValue;
        }

        Premium     = XmlUtils.GetBoolean(node, "Premium", false);

        LiveCount   = XmlUtils.getInt(node, "LiveCount", 100);
        PersonRank = XmlUtils.getInt(node, "PersonRank", -1);

        // Ticket prices are written only when the ticket singleton already exists. Otherwise they
        // are skipped without error.
        var tick = ItemTournamentTicket.instance;
        if (tick != null)
        {
            tick.GoldPrice = XmlUtils.getInt(node, "GoldPrice", -1);
            tick.DiamondPrice = XmlUtils.getInt(node, "DiamondPrice", -1);
        }
        // A new list replaces the old one, so places from an earlier load do not accumulate.
        placements = new List<TournamentPlace>();

        foreach (XmlNode child in node.ChildNodes)
        {
            if (child.Name != "Place") continue;
            TournamentPlace place = new TournamentPlace(child);
            placements.Add(place);
            // maxPlace is compared with its current value and never lowered here, so it holds the
            // largest upper bound seen across all loads.
            if (place.maxPlace > maxPlace) maxPlace = place.maxPlace;
        }
    }

    public static List<ClientTournamentPrize> GetClientPrizes(LobbyLogin login, ServerDataCollections sdc)
    {
        List<ClientTournamentPrize> prizes = new List<ClientTournamentPrize>();
        // placements is null after Reset, and the result is then an empty list rather than null.
        if (placements != null)
            foreach (var x in placements)
                prizes.Add(new ClientTournamentPrize(x, login, login.Person, sdc));
        return prizes;
    }

    internal static void AddReward(ServerDataCollections sdc, LobbyLogin login, PersonType personType, int position)
    {
        if (login == null) return;
        // Places are scanned in XML order and the first range containing the position wins. The
        // break stops overlapping later ranges from paying again.
        if (placements != null)
            foreach (var x in placements)
                if (x.CheckPlace(position))
                {
                    // Rewards are computed for the person of the given type held by the login, and
                    // each is added to the login in list order.
                    var rewards = GamePrize.GetRewards(x.prizes, sdc, login , login.persons[personType]);
                    for (int i = 0; i < rewards.Count; i++)
                        login.AddTournamentReward(rewards[i]);
                    break;
                }
    }
}

/// <summary>
/// One row of the prize table: an inclusive range of finishing positions and the prizes for it.
/// </summary>
internal class TournamentPlace
{
    public int minPlace;
    public int maxPlace;
    public List<GamePrize> prizes = new List<GamePrize>();

    public TournamentPlace(XmlNode node)
    {
        // Missing bounds default to -1, so a place with neither attribute matches only position
        // -1.
        minPlace = XmlUtils.getInt(node, "min", -1);
        maxPlace = XmlUtils.getInt(node, "max", -1);

        foreach (XmlNode child in node.ChildNodes)
        {
            // Children for which the generator returns null are skipped, so unrecognised child
            // elements do not break loading.
            GamePrize prize = GamePrize.GetGamePrizeGenerator(child);
            if(prize != null) prizes.Add(prize);
        }
    }

    public bool CheckPlace(int position)
    {
        // Both bounds are inclusive: for min 4 and max 10, positions 4 and 10 match but 11 does
        // not.
        return minPlace <= position && maxPlace >= position;
    }
}


internal class ClientTournamentPrize
{
    public List<ShopItem> list;

    public ClientTournamentPrize(TournamentPlace place, LobbyLogin login, LobbyPerson person, Assets.Scripts.CommonServerData.ServerDataCollections sdc)
    {
        list = GamePrize.GetShopItems(place.prizes, login, person, sdc);
    }

    /// <summary>
    /// Reads the layout written by Serialize: an int count, then that many items. The `as` cast
    /// turns any deserialized object that is not a ShopItem into a null entry.
    /// </summary>
    public ClientTournamentPrize(BitStream stream)
    {
        list = new List<ShopItem>();
        int cnt = stream.Read<int>();
        for (int i = 0; i < cnt; i++)
            list.Add(ShopItem.DeSerialize(stream) as ShopItem);
    }

    internal void Serialize(BitStream stream)
    {
        stream.Write(list.Count);
        foreach (var item in list)
            ShopItem.Serialize(stream, item);
    }

    /// <summary>
    /// Registers the static Serialize and DeSerialize pair so that BitStream can write and read
    /// this type.
    /// </summary>
    public static void RegisterBitStreamCodecs()
    {
        BitStreamCodec.Add<ClientTournamentPrize>(DeSerialize, Serialize);
    }

    public static void Serialize(BitStream stream, object value, params object[] codecOptions)
    {
        var prize = (ClientTournamentPrize)value;
        prize.Serialize(stream);
    }

    public static object DeSerialize(BitStream stream, params object[] codecOptions)
    {
        return new ClientTournamentPrize(stream);
    }
}

/// <summary>
/// Polls the tournament state on a timer and notifies the authentication server when the state
/// changes.
/// </summary>
internal class TournamentManager : ActivatedByTimer
{
    ServerDataCollections serverDataCollections;
    /// <summary>
    /// Starts at NotExist, so the first tick with a loaded tournament reports its state.
    /// </summary>
    private TournamentState state = TournamentState.NotExist;

    public TournamentManager(ServerDataCollections serverDataCollections, ILogger logger)
        : base(logger, 1f)
    {
        this.serverDataCollections = serverDataCollections;
    }

    public override void OnTimer()
    {
        TournamentState newState = TournamentInfo.GetState();
        if (newState != state)
        {
            SystemAuthServer authentificationServer = serverDataCollections.GetSysAuthServer();
            // state is updated only after the server is reached. Without a server the change stays
            // pending and is sent on a later tick.
            if (authentificationServer != null)
            {
                // The results request is sent only on a direct Run to Finished change between two
                // ticks. Going from PreStart straight to Finished, or from NotExist to Finished,
                // sends no results.
                if (state == TournamentState.Run && newState == TournamentState.Finished)
                {
                    authentificationServer.SendResultTournamentRequest(TournamentInfo.maxPlace);
                }
                
                authentificationServer.SendTournamentStateCommand(newState);
                state = newState;
            }
        }
    }
}
