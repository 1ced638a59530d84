// Stand-in for the game's auth/dispatcher server: the lobby's dispatcher link (system "AS" of SystemAuthServer) and the client's auth request ("DS01" of AuthServerConnector).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Jalvivio.Utils.Sockets;

namespace AuthServer
{
    /// <summary>
    /// One accepted lobby connection and what the lobby told about itself ("01", "02", "GO").
    /// </summary>
    internal class LobbyLink
    {
        public readonly TcpClient Client;
        public readonly NetworkStream Stream;
        public bool Authorised;
        public bool NodeKnown;
        public int MaxOnline;
        public int CurrentOnline;
        public string Ip = string.Empty;
        public int Port;
        public string Version = string.Empty;

        public LobbyLink(TcpClient client)
        {
            Client = client;
            Stream = client.GetStream();
        }

        /// <summary>
        /// Sends the commands as one packet; called under Server.Sync.
        /// </summary>
        public void Send(params ISocketCommand[] commands)
        {
            byte[] packet = Wire.Packet(commands);
            if (packet.Length > Wire.MaxPacket)
            {
                ILogger.Instance.Send("Packet of " + packet.Length + " bytes is too large for the lobby's receive buffer; not sent", ErrorLevel.error);
                return;
            }
            try
            {
                Stream.Write(packet, 0, packet.Length);
            }
            catch (Exception ex)
            {
                ILogger.Instance.Send("Send to lobby failed: " + ex.Message, ErrorLevel.warning);
            }
        }
    }

    internal class LoginAnswer
    {
        public int RespCode;
        public int LoginId;
        public string Ticket;
        public bool IsNew;
    }

    internal partial class Server
    {
        /// <summary>
        /// Every protocol step runs under this lock: the framing's pools are shared by all threads.
        /// </summary>
        public static readonly object Sync = new object();

        // Codes of the lobby's own Errors enum (Enumerators.cs) used in "01" and "R2".
        private const int ErrorSuccess = 0;
        private const int ErrorNotEnoughRights = 100;

        // Codes of AuthServerConnector.Errors, the first parameter of the "DS01" answer.
        private const int AuthSuccess = 0;
        private const int AuthServiceNotAvailable = 1;
        private const int AuthBadResponse = 2;
        private const int AuthOldVersion = 3;
        private const int AuthVersionNotAvailable = 4;
        private const int AuthMaxLobbyOnline = 5;
        private const int AuthNoGameServersAvailable = 6;

        // AccountChangeReason (src/AccountChangeReason.cs).
        private const int ReasonAccountRequest = 0;
        private const int ReasonItemBuy = 1;

        // LoginBlockReason.AdminBlock (src/Enumerators.cs).
        private const int AdminBlock = 4;

        private const int NodeTypeLobby = 3;
        private const int LoginWaitMs = 15000;

        private readonly Options options;
        private readonly Store store;
        private readonly RemoteXml remoteXml;
        private readonly Dictionary<string, TaskCompletionSource<LoginAnswer>> pendingLogins = new Dictionary<string, TaskCompletionSource<LoginAnswer>>();
        private LobbyLink lobby;
        private int pingId;
        private int trackCount;

        public Server(Options options)
        {
            this.options = options;
            store = new Store(options.StatePath);
            remoteXml = new RemoteXml(options.DataDir);
        }

        public void Run()
        {
            var listeners = new List<TcpListener>();
            listeners.Add(Listen(options.DispatcherPort, "dispatcher (lobby)", HandleLobby));
            listeners.Add(Listen(options.AuthPort, "auth (clients)", HandleClient));
            if (options.RatingPort > 0)
                StartRatingHttp(options.RatingPort);
            ILogger.Instance.Send("Accounts in " + Path.GetFullPath(options.StatePath) + ", remote XMLs from " + Path.GetFullPath(options.DataDir));
            var operatorThread = new Thread(ReadOperator);
            operatorThread.IsBackground = true;
            operatorThread.Start();

            while (true)
            {
                Thread.Sleep(2000);
                lock (Sync)
                {
                    if (lobby != null && lobby.Authorised)
                    {
                        if (lobby.NodeKnown)
                            remoteXml.PushChanged(lobby);
                        if (++pingId % 15 == 0)
                            lobby.Send(Wire.Command("AS", "PI", pingId));
                    }
                }
            }
        }

        /// <summary>
        /// Operator lines on standard input: "kick LOGIN" sends the lobby "LK"; "block LOGIN MINUTES"
        /// refuses the login's auth requests until then and kicks it; "close day|week" closes
        /// today's or this week's rating ("RA").
        /// </summary>
        private void ReadOperator()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 2 && words[0] == "close" && (words[1] == "day" || words[1] == "week"))
                {
                    lock (Sync)
                    {
                        CloseRating(words[1] == "day");
                    }
                    continue;
                }
                int loginId, minutes = 0;
                if (words.Length < 2 || (words[0] != "kick" && words[0] != "block") || !int.TryParse(words[1], out loginId)
                    || (words[0] == "block" && (words.Length < 3 || !int.TryParse(words[2], out minutes))))
                {
                    ILogger.Instance.Send("Operator commands: kick <loginId> | block <loginId> <minutes> | close day|week", ErrorLevel.warning);
                    continue;
                }
                lock (Sync)
                {
                    if (words[0] == "block")
                    {
                        WithAccount(loginId, a =>
                        {
                            a.BlockReason = AdminBlock;
                            a.BlockedUntil = DateTimeOffset.UtcNow.AddMinutes(minutes).ToUnixTimeSeconds();
                            ILogger.Instance.Send("Login " + a.LoginId + " blocked by the operator for " + minutes + " minutes");
                        });
                    }
                    if (lobby == null || !lobby.Authorised)
                    {
                        ILogger.Instance.Send("No lobby to kick login " + loginId + " from", ErrorLevel.warning);
                        continue;
                    }
                    lobby.Send(Wire.Command("AS", "LK", loginId));
                    ILogger.Instance.Send("Sent kick of login " + loginId);
                }
            }
        }

        /// <summary>
        /// "RA": the day's (true) or week's rating closes as it stands: its best persons by score (a
        /// login id and a person type each) and its best guilds, in the order of their places.
        /// </summary>
        private void CloseRating(bool day)
        {
            if (lobby == null || !lobby.Authorised)
            {
                ILogger.Instance.Send("No lobby to close the rating for", ErrorLevel.warning);
                return;
            }
            string period = day ? Store.DayPeriod(DateTime.Now) : Store.WeekPeriod(DateTime.Now);
            List<PersonEntry> persons = store.PersonRanking(period, 0, p => p.Score).Take(100).ToList();
            List<GuildEntry> guilds = store.GuildRanking(period, g => g.Score).Take(10).ToList();
            var parameters = new List<object> { day, persons.Count * 2 };
            foreach (PersonEntry person in persons)
            {
                parameters.Add(person.LoginId);
                parameters.Add(person.PersonType);
            }
            parameters.Add(guilds.Count);
            parameters.AddRange(guilds.Select(g => (object)g.GuildId));
            lobby.Send(Wire.Command("AS", "RA", parameters.ToArray()));
            ILogger.Instance.Send("Closed rating " + period + ": " + persons.Count + " persons, " + guilds.Count + " guilds");
        }

        private TcpListener Listen(int port, string what, Action<TcpClient> handler)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            ILogger.Instance.Send("Listening for " + what + " on 127.0.0.1:" + port);
            var thread = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    client.NoDelay = true;
                    var worker = new Thread(() =>
                    {
                        try
                        {
                            handler(client);
                        }
                        catch (IOException ex)
                        {
                            ILogger.Instance.Send(what + " connection closed: " + ex.Message, ErrorLevel.debug);
                        }
                        catch (Exception ex)
                        {
                            ILogger.Instance.Send(what + " connection: " + ex.Message, ErrorLevel.warning);
                        }
                        finally
                        {
                            client.Close();
                        }
                    });
                    worker.IsBackground = true;
                    worker.Start();
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        #region lobby

        private void HandleLobby(TcpClient client)
        {
            var link = new LobbyLink(client);
            ILogger.Instance.Send("Lobby connected from " + client.Client.RemoteEndPoint);
            var reader = new FrameReader(link.Stream);
            try
            {
                List<string> lines;
                while ((lines = reader.ReadCommands()) != null)
                {
                    foreach (string line in lines)
                    {
                        lock (Sync)
                        {
                            ISocketCommand command = Wire.Parse(line);
                            try
                            {
                                OnLobbyCommand(link, command);
                            }
                            catch (Exception ex)
                            {
                                ILogger.Instance.Send("Command " + line.Substring(0, 4) + " failed: " + ex, ErrorLevel.error);
                            }
                            finally
                            {
                                command.Release();
                            }
                        }
                    }
                }
            }
            finally
            {
                lock (Sync)
                {
                    if (lobby == link)
                    {
                        lobby = null;
                        foreach (Account account in store.Data.Accounts)
                            account.Online = false;
                    }
                }
                ILogger.Instance.Send("Lobby disconnected");
            }
        }

        private void OnLobbyCommand(LobbyLink link, ISocketCommand c)
        {
            string code = c.System + c.Command;
            ILogger.Instance.Send("lobby -> " + code + " " + string.Join("|", Enumerable.Range(0, Wire.Count(c)).Select(i => Short(c.AsString(i)))), ErrorLevel.debug);
            c.Reset();
            if (code == "AS01")
            {
                string key = c.NextAsString();
                int nodeType = c.NextAsInteger();
                link.Authorised = nodeType == NodeTypeLobby && (string.IsNullOrEmpty(options.DispatcherKey) || key == options.DispatcherKey);
                link.Send(Wire.Command("AS", "01", link.Authorised ? ErrorSuccess : ErrorNotEnoughRights));
                if (link.Authorised)
                {
                    lobby = link;
                    remoteXml.Forget();
                }
                ILogger.Instance.Send(link.Authorised ? "Lobby authorised" : "Lobby refused: wrong key or node type " + nodeType);
                return;
            }
            if (!link.Authorised)
            {
                ILogger.Instance.Send("Command " + code + " before authorisation ignored", ErrorLevel.warning);
                return;
            }
            switch (code)
            {
                case "AS00":
                    link.Send(Wire.Command("AS", "00", Guid.NewGuid().ToString("N")));
                    break;
                case "AS02":
                    link.MaxOnline = c.NextAsInteger();
                    link.CurrentOnline = c.NextAsInteger();
                    c.NextAsInteger();
                    link.Ip = c.NextAsString();
                    link.Port = c.NextAsInteger();
                    link.Version = c.NextAsString();
                    link.NodeKnown = true;
                    ILogger.Instance.Send("Lobby node: " + LobbyAddress(link) + ", version " + link.Version + ", online " + link.CurrentOnline + "/" + link.MaxOnline);
                    remoteXml.PushChanged(link);
                    break;
                case "ASPI":
                    ILogger.Instance.Send("Lobby answered ping " + c.NextAsInteger(), ErrorLevel.debug);
                    break;
                case "ASR2":
                    OnLoginAnswer(c);
                    break;
                case "ASAC":
                    OnAccountChange(link, c);
                    break;
                case "ASUR":
                    OnUpdateRating(link, c);
                    break;
                case "ASGO":
                    link.CurrentOnline = c.NextAsInteger();
                    break;
                case "ASTC":
                    OnTrack(c);
                    break;
                case "ASIN":
                    WithAccount(c.NextAsInteger(), a => a.IsNew = c.NextAsBoolean());
                    break;
                case "ASLP":
                    WithAccount(c.NextAsInteger(), a =>
                    {
                        a.GameType = c.NextAsInteger();
                        a.Online = true;
                        a.LastSeen = DateTime.Now;
                    }, false);
                    break;
                case "ASLU":
                    WithAccount(c.NextAsInteger(), a => a.Online = false, false);
                    break;
                case "ASBL":
                    WithAccount(c.NextAsInteger(), a =>
                    {
                        a.BlockReason = c.NextAsInteger();
                        a.BlockedUntil = DateTimeOffset.UtcNow.AddMinutes(c.NextAsInteger()).ToUnixTimeSeconds();
                        ILogger.Instance.Send("Login " + a.LoginId + " blocked until " + DateTimeOffset.FromUnixTimeSeconds(a.BlockedUntil).ToLocalTime() + ", reason " + a.BlockReason);
                    });
                    break;
                case "ASFR":
                    OnFriendReferers(link, c.NextAsInteger());
                    break;
                case "ASLS":
                    {
                        int loginId = c.NextAsInteger();
                        int refType = c.NextAsInteger();
                        string externMod = c.NextAsString();
                        // The referral parameter in the install-referrer form the client reads
                        // (TrackReferrerService: i=affilateId.subAffilateId.affilateParam).
                        link.Send(Wire.Command("AS", "LS", loginId, "i=" + refType + "." + loginId + "." + externMod, externMod));
                        break;
                    }
                case "ASLI":
                    OnLoginsInfo(link, c);
                    break;
                case "ASFN":
                    OnNotificationFriends(c);
                    break;
                case "ASTS":
                    store.Data.TournamentState = c.NextAsInteger();
                    store.Save();
                    ILogger.Instance.Send("Tournament state " + store.Data.TournamentState);
                    break;
                case "ASWR":
                    OnWarResult(c.NextAsInteger(), c.NextAsInteger(), c.NextAsInteger());
                    break;
                case "ASCP":
                    {
                        string transId = c.NextAsString();
                        store.Data.ConfirmedPayments[transId] = DateTime.Now.ToString("o");
                        store.Save();
                        break;
                    }
                case "TRTR":
                    OnTranslated(link, c);
                    break;
                default:
                    ILogger.Instance.Send("Command " + code + " is not handled", ErrorLevel.warning);
                    break;
            }
        }

        private static string Short(string text)
        {
            return text.Length > 60 ? text.Substring(0, 60) + "..." : text;
        }

        private void WithAccount(int loginId, Action<Account> action, bool save = true)
        {
            Account account = store.GetAccount(loginId);
            if (account == null)
            {
                ILogger.Instance.Send("Unknown login " + loginId, ErrorLevel.warning);
                return;
            }
            action(account);
            if (save)
                store.Save();
        }

        /// <summary>
        /// "TR": a command relayed to another service node (rating "RT" or auth "DS"); the answers
        /// go back on the lobby's "AS" system under the same command code.
        /// </summary>
        private void OnTranslated(LobbyLink link, ISocketCommand c)
        {
            c.NextAsInteger();
            string target = c.NextAsString() + c.NextAsString();
            switch (target)
            {
                case "RTGR":
                    {
                        List<GuildEntry> ranking = store.GuildRanking(Store.AllTime, g => g.Score);
                        var parameters = new List<object> { ranking.Count };
                        for (int i = 0; i < ranking.Count; i++)
                        {
                            parameters.Add(ranking[i].GuildId);
                            parameters.Add(i + 1);
                        }
                        link.Send(Wire.Command("AS", "GR", parameters.ToArray()));
                        break;
                    }
                case "RTDG":
                    {
                        int guildId = c.NextAsInteger();
                        store.Data.Guilds.RemoveAll(g => g.GuildId == guildId);
                        foreach (Account account in store.Data.Accounts.Where(a => a.GuildId == guildId))
                            account.GuildId = -1;
                        store.Save();
                        break;
                    }
                case "RTTR":
                    {
                        int count = c.NextAsInteger();
                        List<int> places = store.Data.TournamentId == -1 ? new List<int>() :
                            store.PersonRanking(Store.TournamentPeriod(store.Data.TournamentId), 0, p => p.Score)
                                .GroupBy(p => p.LoginId).Select(g => new { LoginId = g.Key, Score = g.Sum(p => p.Score) })
                                .OrderByDescending(x => x.Score).ThenBy(x => x.LoginId).Take(count).Select(x => x.LoginId).ToList();
                        var parameters = new List<object> { places.Count };
                        parameters.AddRange(places.Cast<object>());
                        link.Send(Wire.Command("AS", "TR", parameters.ToArray()));
                        break;
                    }
                case "RTLR":
                    {
                        int loginId = c.NextAsInteger();
                        var parameters = new List<object> { loginId };
                        for (int personType = 1; personType <= 6; personType++)
                            parameters.Add(store.PersonPosition(loginId, personType));
                        link.Send(Wire.Command("AS", "LR", parameters.ToArray()));
                        break;
                    }
                case "DSLL":
                    {
                        int loginId = c.NextAsInteger();
                        int level = c.NextAsInteger();
                        WithAccount(loginId, a =>
                        {
                            a.Level = level;
                            foreach (int watcher in a.Watchers)
                                link.Send(Wire.Command("AS", "FU", watcher, loginId, level));
                        });
                        break;
                    }
                case "DSLN":
                    {
                        int loginId = c.NextAsInteger();
                        string language = c.NextAsString();
                        WithAccount(loginId, a => a.Language = language);
                        break;
                    }
                default:
                    ILogger.Instance.Send("Relayed command " + target + " is not handled", ErrorLevel.warning);
                    break;
            }
        }

        /// <summary>
        /// "AC": a purchase takes summ diamonds when the account has them; any other reason adds
        /// summ (0 for a balance request). The answer reports the outcome and the new balance.
        /// </summary>
        private void OnAccountChange(LobbyLink link, ISocketCommand c)
        {
            int loginId = c.NextAsInteger();
            int summ = c.NextAsInteger();
            int itemId = c.NextAsInteger();
            bool autoTake = c.NextAsBoolean();
            int reason = c.NextAsInteger();
            bool fromInst = c.NextAsBoolean();
            int source = c.NextAsInteger();
            c.NextAsString();
            c.NextAsInteger();
            string buyParams = c.NextAsString();

            Account account = store.GetAccount(loginId);
            bool success = account != null;
            if (account != null)
            {
                if (reason == ReasonItemBuy)
                {
                    success = summ >= 0 && account.Diamonds >= summ;
                    if (success)
                        account.Diamonds -= summ;
                }
                else if (reason != ReasonAccountRequest)
                {
                    account.Diamonds += summ;
                }
                store.Save();
            }
            int after = account != null ? account.Diamonds : 0;
            ILogger.Instance.Send("Account " + loginId + ": reason " + reason + ", summ " + summ + (success ? "" : " refused") + ", diamonds " + after);
            link.Send(Wire.Command("AS", "AC", loginId, success, summ, itemId, autoTake, reason, fromInst, source, after, buyParams));
        }

        /// <summary>
        /// "UR": one result of a person; it counts in every current period, and for the person's
        /// guild unless the kill was inside the guild.
        /// </summary>
        private void OnUpdateRating(LobbyLink link, ISocketCommand c)
        {
            int loginId = c.NextAsInteger();
            int personType = c.NextAsInteger();
            string personName = c.NextAsString();
            bool killer = c.NextAsBoolean();
            int xp = c.NextAsInteger();
            bool dead = c.NextAsBoolean();
            bool needAnswer = c.NextAsBoolean();
            c.NextAsInteger();
            c.NextAsInteger();
            int tournamentId = c.NextAsInteger();
            int rank = c.NextAsInteger();
            int guildId = c.NextAsInteger();
            int guildRank = c.NextAsInteger();
            string guildName = c.NextAsString();
            bool sameGuild = c.NextAsBoolean();

            if (tournamentId != -1)
                store.Data.TournamentId = tournamentId;
            foreach (string period in Store.PeriodsNow(tournamentId))
            {
                PersonEntry person = store.GetPerson(period, loginId, personType, true);
                person.Name = personName;
                person.Rank = rank;
                person.Score += xp;
                person.Kills += killer ? 1 : 0;
                person.Deaths += dead ? 1 : 0;
                if (guildId > 0 && !period.StartsWith("t:", StringComparison.Ordinal))
                {
                    GuildEntry guild = store.GetGuild(period, guildId, true);
                    guild.Name = guildName;
                    guild.Rank = guildRank;
                    if (!sameGuild)
                    {
                        guild.Score += xp;
                        guild.Kills += killer ? 1 : 0;
                        guild.Deaths += dead ? 1 : 0;
                    }
                }
            }
            Account account = store.GetAccount(loginId);
            if (account != null)
            {
                account.Name = personName;
                account.GuildId = guildId;
            }
            store.Save();
            if (needAnswer)
            {
                int position = store.PersonPosition(loginId, personType);
                link.Send(Wire.Command("AS", "RP", loginId, personType, position > 0 ? position : -1, guildId > 0 ? store.GuildPosition(guildId) : -1));
            }
        }

        private void OnWarResult(int guild1, int guild2, int result)
        {
            foreach (string period in Store.PeriodsNow(-1))
            {
                GuildEntry first = store.GetGuild(period, guild1, true);
                GuildEntry second = store.GetGuild(period, guild2, true);
                if (result == 1)
                {
                    first.Wins++;
                    second.Looses++;
                }
                else if (result == -1)
                {
                    first.Looses++;
                    second.Wins++;
                }
                else
                {
                    first.Draw++;
                    second.Draw++;
                }
            }
            store.Save();
        }

        private void OnTrack(ISocketCommand c)
        {
            string eventType = c.NextAsString();
            string sessionId = c.NextAsString();
            string parameters = c.NextAsString();
            trackCount++;
            string file = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(options.StatePath)), "tracks.log");
            File.AppendAllText(file, DateTime.Now.ToString("o") + "\t" + eventType + "\t" + sessionId + "\t" + parameters + Environment.NewLine);
            ILogger.Instance.Send("Track #" + trackCount + ": " + eventType, ErrorLevel.debug);
        }

        /// <summary>
        /// "FR": the logins that came through this login's referral parameter (subAffilateId) and
        /// the sum of their levels.
        /// </summary>
        private void OnFriendReferers(LobbyLink link, int loginId)
        {
            List<Account> referred = store.Data.Accounts.Where(a => a.SubAffilateId == loginId && a.LoginId != loginId).ToList();
            link.Send(Wire.Command("AS", "FR", loginId, referred.Count, referred.Sum(a => a.Level)));
        }

        /// <summary>
        /// "LI": the logins known under the given social (external) ids.
        /// </summary>
        private void OnLoginsInfo(LobbyLink link, ISocketCommand c)
        {
            int loginId = c.NextAsInteger();
            string prefix = c.NextAsString();
            int count = c.NextAsInteger();
            var found = new List<Account>();
            for (int i = 0; i < count; i++)
            {
                string name = c.NextAsString();
                Account account = store.Data.Accounts.FirstOrDefault(a => !string.IsNullOrEmpty(a.ExternId) && a.ExternId == name);
                if (account != null && !found.Contains(account))
                    found.Add(account);
            }
            var parameters = new List<object> { loginId, prefix, found.Count };
            foreach (Account account in found)
            {
                parameters.Add(account.LoginId);
                parameters.Add(account.Name);
                parameters.Add(account.Level);
                parameters.Add(account.Online);
            }
            link.Send(Wire.Command("AS", "LI", parameters.ToArray()));
        }

        /// <summary>
        /// "FN": the login wants to hear ("FU") when any of these friends levels up.
        /// </summary>
        private void OnNotificationFriends(ISocketCommand c)
        {
            int loginId = c.NextAsInteger();
            int count = c.NextAsInteger();
            for (int i = 0; i < count; i++)
            {
                string name = c.NextAsString();
                foreach (Account friend in store.Data.Accounts.Where(a => !string.IsNullOrEmpty(a.ExternId) && a.ExternId == name))
                {
                    if (!friend.Watchers.Contains(loginId))
                        friend.Watchers.Add(loginId);
                }
            }
            store.Save();
        }

        private void OnLoginAnswer(ISocketCommand c)
        {
            var answer = new LoginAnswer
            {
                RespCode = c.NextAsInteger(),
                LoginId = c.NextAsInteger(),
                Ticket = c.NextAsString(),
                IsNew = c.NextAsBoolean()
            };
            string token = c.NextAsString();
            TaskCompletionSource<LoginAnswer> waiting;
            if (pendingLogins.TryGetValue(token, out waiting))
            {
                pendingLogins.Remove(token);
                waiting.TrySetResult(answer);
            }
            else
            {
                ILogger.Instance.Send("Login answer for unknown request " + token, ErrorLevel.warning);
            }
        }

        private string LobbyAddress(LobbyLink link)
        {
            string ip = !string.IsNullOrEmpty(link.Ip) ? link.Ip : options.LobbyIp;
            int port = link.Port > 0 ? link.Port : options.LobbyPort;
            return ip + ":" + port;
        }

        #endregion

        #region client

        /// <summary>
        /// A client's AuthServerConnector: one "DS01" request, one "DS01" answer, then the
        /// connection closes.
        /// </summary>
        private void HandleClient(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            List<string> lines = new FrameReader(stream).ReadCommands();
            if (lines == null)
                return;
            string line = lines.FirstOrDefault(l => l.StartsWith("DS01", StringComparison.Ordinal));
            if (line == null)
            {
                ILogger.Instance.Send("Client sent no DS01 request", ErrorLevel.warning);
                return;
            }
            string deviceId, version, externId, affilateParam, language;
            int affilateId, subAffilateId;
            bool checkVersionOnly;
            lock (Sync)
            {
                ISocketCommand c = Wire.Parse(line);
                try
                {
                    deviceId = c.NextAsString();
                    version = c.NextAsString();
                    externId = c.NextAsString();
                    affilateId = c.NextAsInteger();
                    subAffilateId = c.NextAsInteger();
                    affilateParam = c.NextAsString();
                    checkVersionOnly = c.NextAsBoolean();
                    language = c.NextAsString();
                }
                finally
                {
                    c.Release();
                }
            }
            ILogger.Instance.Send("Client auth: device " + deviceId + ", version " + version + (checkVersionOnly ? ", version check only" : ""));

            object[] answer = Authorise(deviceId, version, externId, affilateId, subAffilateId, affilateParam, checkVersionOnly, language);
            byte[] packet;
            lock (Sync)
            {
                packet = Wire.Packet(Wire.Command("DS", "01", answer));
            }
            stream.Write(packet, 0, packet.Length);
            stream.Flush();
            ILogger.Instance.Send("Client answer: " + string.Join(" ", answer));
        }

        private object[] Authorise(string deviceId, string version, string externId, int affilateId, int subAffilateId,
                                   string affilateParam, bool checkVersionOnly, string language)
        {
            TaskCompletionSource<LoginAnswer> waiting;
            string token;
            Account account;
            string lobbyAddress;
            lock (Sync)
            {
                LobbyLink link = lobby;
                if (link == null || !link.Authorised || !link.NodeKnown)
                    return new object[] { AuthNoGameServersAvailable };
                int compare = CompareVersions(version, link.Version);
                if (compare < 0)
                    return new object[] { AuthOldVersion };
                if (compare > 0)
                    return new object[] { AuthVersionNotAvailable };
                if (checkVersionOnly)
                    return new object[] { AuthSuccess };
                if (link.MaxOnline > 0 && link.CurrentOnline >= link.MaxOnline)
                    return new object[] { AuthMaxLobbyOnline };

                account = store.GetOrCreateAccount(deviceId, externId, options.StartDiamonds);
                if (account.BlockedUntil > DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                {
                    // A refusal, not an outage: ServiceNotAvailable would make the client retry at once.
                    ILogger.Instance.Send("Login " + account.LoginId + " is blocked", ErrorLevel.warning);
                    return new object[] { AuthBadResponse };
                }
                if (!string.IsNullOrEmpty(externId))
                    account.ExternId = externId;
                if (account.IsNew)
                {
                    account.AffilateId = affilateId;
                    account.SubAffilateId = subAffilateId;
                    account.AffilateParam = affilateParam ?? string.Empty;
                }
                account.Language = language ?? string.Empty;
                account.Version = version ?? string.Empty;
                account.Ticket = Guid.NewGuid().ToString("N");
                account.SessionId = Guid.NewGuid().ToString("N");
                store.Save();

                token = Guid.NewGuid().ToString("N");
                waiting = new TaskCompletionSource<LoginAnswer>(TaskCreationOptions.RunContinuationsAsynchronously);
                pendingLogins[token] = waiting;
                lobbyAddress = LobbyAddress(link);
                // "R2" RequestLogin: ticket, loginId, bonusId (none), sessionId, tokenRequestId.
                link.Send(Wire.Command("AS", "R2", account.Ticket, account.LoginId, 0, account.SessionId, token));
            }

            if (!waiting.Task.Wait(LoginWaitMs))
            {
                lock (Sync)
                {
                    pendingLogins.Remove(token);
                }
                ILogger.Instance.Send("Lobby did not answer the login of " + account.LoginId, ErrorLevel.warning);
                return new object[] { AuthServiceNotAvailable };
            }
            LoginAnswer answer = waiting.Task.Result;
            if (answer.RespCode != ErrorSuccess || answer.LoginId != account.LoginId || answer.Ticket != account.Ticket)
            {
                ILogger.Instance.Send("Lobby refused the login of " + account.LoginId + ", code " + answer.RespCode, ErrorLevel.warning);
                return new object[] { AuthServiceNotAvailable };
            }
            lock (Sync)
            {
                account.IsNew = answer.IsNew && account.IsNew;
                store.Save();
                // The lobby learns the account's diamonds from an "AC" balance report.
                if (lobby != null)
                    lobby.Send(Wire.Command("AS", "AC", account.LoginId, true, 0, -1, false, ReasonAccountRequest, false, 0, account.Diamonds, string.Empty));
            }
            string[] address = lobbyAddress.Split(':');
            return new object[] { AuthSuccess, account.LoginId, account.Ticket, 1, address[0], int.Parse(address[1]) };
        }

        /// <summary>
        /// Compares major and minor numbers, as the lobby does (BuildVersionReader.easyVersionCompare);
        /// an empty or unreadable version matches anything.
        /// </summary>
        private static int CompareVersions(string client, string server)
        {
            if (string.IsNullOrEmpty(client) || string.IsNullOrEmpty(server))
                return 0;
            string[] a = client.Split('.');
            string[] b = server.Split('.');
            for (int i = 0; i < 2; i++)
            {
                int x, y;
                if (i >= a.Length || i >= b.Length || !int.TryParse(a[i], out x) || !int.TryParse(b[i], out y))
                    return 0;
                if (x != y)
                    return x < y ? -1 : 1;
            }
            return 0;
        }

        #endregion
    }
}
