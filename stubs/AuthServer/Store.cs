// Stand-in for the game's auth/dispatcher server: the accounts, ratings and guild results it keeps, saved to a small JSON file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace AuthServer
{
    internal class Account
    {
        public int LoginId;
        public string DeviceId = string.Empty;
        public string ExternId = string.Empty;
        public int AffilateId;
        public int SubAffilateId;
        public string AffilateParam = string.Empty;
        public string Language = string.Empty;
        public string Version = string.Empty;
        public string Name = string.Empty;
        public int Diamonds;
        public int Level;
        public int GuildId = -1;
        public bool IsNew = true;
        public long BlockedUntil;
        public int BlockReason;
        public string Ticket = string.Empty;
        public string SessionId = string.Empty;
        /// <summary>
        /// Logins that asked ("FN") to hear when this one levels up.
        /// </summary>
        public List<int> Watchers = new List<int>();
        [System.Text.Json.Serialization.JsonIgnore] public DateTime LastSeen;
        [System.Text.Json.Serialization.JsonIgnore] public bool Online;
        [System.Text.Json.Serialization.JsonIgnore] public int GameType;
    }

    /// <summary>
    /// One person (login and person type) in one rating period.
    /// </summary>
    internal class PersonEntry
    {
        public string Period;
        public int LoginId;
        public int PersonType;
        public string Name = string.Empty;
        public int Rank;
        public int Score;
        public int Kills;
        public int Deaths;

        [System.Text.Json.Serialization.JsonIgnore] public int Efficiency { get { return Kills * 100 / Math.Max(1, Deaths); } }
    }

    internal class GuildEntry
    {
        public string Period;
        public int GuildId;
        public string Name = string.Empty;
        public int Rank;
        public int Score;
        public int Kills;
        public int Deaths;
        public int Wins;
        public int Looses;
        public int Draw;

        [System.Text.Json.Serialization.JsonIgnore] public int Efficiency { get { return Kills * 100 / Math.Max(1, Deaths); } }
        [System.Text.Json.Serialization.JsonIgnore] public int GwEfficiency { get { return Wins * 100 / Math.Max(1, Wins + Looses + Draw); } }
    }

    internal class StoreData
    {
        public List<Account> Accounts = new List<Account>();
        public List<PersonEntry> Persons = new List<PersonEntry>();
        public List<GuildEntry> Guilds = new List<GuildEntry>();
        public int TournamentId = -1;
        public int TournamentState;
        public Dictionary<string, string> ConfirmedPayments = new Dictionary<string, string>();
    }

    /// <summary>
    /// Everything is reached under Server.Sync; Save writes the whole file after each change.
    /// </summary>
    internal class Store
    {
        public const string AllTime = "all";
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
        private readonly string path;
        public StoreData Data = new StoreData();

        public Store(string path)
        {
            this.path = path;
            if (File.Exists(path))
            {
                Data = JsonSerializer.Deserialize<StoreData>(File.ReadAllText(path), Options) ?? new StoreData();
            }
        }

        public void Save()
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            string tmp = path + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(Data, Options));
            File.Move(tmp, path, true);
        }

        public Account GetAccount(int loginId)
        {
            return Data.Accounts.FirstOrDefault(a => a.LoginId == loginId);
        }

        /// <summary>
        /// The same device id always gives the same login; a request with no device id falls back
        /// to the external id, and with neither gets a new login.
        /// </summary>
        public Account GetOrCreateAccount(string deviceId, string externId, int startDiamonds)
        {
            Account account = null;
            if (!string.IsNullOrEmpty(deviceId))
                account = Data.Accounts.FirstOrDefault(a => a.DeviceId == deviceId);
            else if (!string.IsNullOrEmpty(externId))
                account = Data.Accounts.FirstOrDefault(a => a.ExternId == externId);
            if (account == null)
            {
                account = new Account
                {
                    LoginId = Data.Accounts.Count == 0 ? 1 : Data.Accounts.Max(a => a.LoginId) + 1,
                    DeviceId = deviceId ?? string.Empty,
                    Diamonds = startDiamonds
                };
                Data.Accounts.Add(account);
            }
            return account;
        }

        /// <summary>
        /// The periods a result counts in: all time, today, this week and, for a tournament game,
        /// that tournament.
        /// </summary>
        public static List<string> PeriodsNow(int tournamentId)
        {
            DateTime now = DateTime.Now;
            var periods = new List<string> { AllTime, DayPeriod(now), WeekPeriod(now) };
            if (tournamentId != -1)
                periods.Add(TournamentPeriod(tournamentId));
            return periods;
        }

        public static string DayPeriod(DateTime time)
        {
            return "d:" + time.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public static string WeekPeriod(DateTime time)
        {
            return "w:" + ISOWeek.GetYear(time) + "-" + ISOWeek.GetWeekOfYear(time);
        }

        public static string TournamentPeriod(int tournamentId)
        {
            return "t:" + tournamentId;
        }

        public PersonEntry GetPerson(string period, int loginId, int personType, bool create)
        {
            PersonEntry entry = Data.Persons.FirstOrDefault(p => p.Period == period && p.LoginId == loginId && p.PersonType == personType);
            if (entry == null && create)
            {
                entry = new PersonEntry { Period = period, LoginId = loginId, PersonType = personType };
                Data.Persons.Add(entry);
            }
            return entry;
        }

        public GuildEntry GetGuild(string period, int guildId, bool create)
        {
            GuildEntry entry = Data.Guilds.FirstOrDefault(g => g.Period == period && g.GuildId == guildId);
            if (entry == null && create)
            {
                entry = new GuildEntry { Period = period, GuildId = guildId };
                Data.Guilds.Add(entry);
            }
            return entry;
        }

        /// <summary>
        /// Persons of one period (and one person type, when given), best first by the measure.
        /// </summary>
        public List<PersonEntry> PersonRanking(string period, int personType, Func<PersonEntry, int> measure)
        {
            return Data.Persons
                .Where(p => p.Period == period && (personType <= 0 || p.PersonType == personType))
                .OrderByDescending(measure).ThenBy(p => p.LoginId).ThenBy(p => p.PersonType)
                .ToList();
        }

        public List<GuildEntry> GuildRanking(string period, Func<GuildEntry, int> measure)
        {
            return Data.Guilds.Where(g => g.Period == period).OrderByDescending(measure).ThenBy(g => g.GuildId).ToList();
        }

        /// <summary>
        /// 1-based all-time place of the person among its person type by score, 0 when it has none.
        /// </summary>
        public int PersonPosition(int loginId, int personType)
        {
            List<PersonEntry> ranking = PersonRanking(AllTime, personType, p => p.Score);
            return ranking.FindIndex(p => p.LoginId == loginId) + 1;
        }

        /// <summary>
        /// 1-based all-time place of the guild by score, 0 when it has none.
        /// </summary>
        public int GuildPosition(int guildId)
        {
            return GuildRanking(AllTime, g => g.Score).FindIndex(g => g.GuildId == guildId) + 1;
        }
    }
}
