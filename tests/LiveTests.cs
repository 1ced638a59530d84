using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Assets.Scripts.CommonServerData;
using Jalvivio.Utils.Sockets;
using Shooter.Transport;
using Shooter.Transport.Protocol;
using Xunit;

public class LiveTests
{
    private class TestLogger : ILogger
    {
        public override void Init() { }
        public override void Send(string message) { }
        public override void Send(string message, ErrorLevel level) { }
        public override void Send(string title, string message, ErrorLevel level) { }
        public override void AddExtra(string title, string value) { }
        public override void AddTag(string title, string value) { }
    }

    // A command as the auth stand-in puts it on the wire and the lobby's connection reads it back.
    private static ISocketCommand Received(string code, params object[] parameters)
    {
        ISocketCommand command = ServerCommandPool.Instance.GetTcpCommand("AS", code, null);
        foreach (object p in parameters)
        {
            if (p is int) command.AddParameter((int)p); else command.AddParameter((string)p);
        }
        string message = command.ToNetStringMessage();
        ISocketCommand line = ServerCommandPool.Instance.GetTcpCommandRaw(message.Substring(message.IndexOf("\r\n\r\n") + 4).TrimEnd('\x0001'), null);
        line.SaveParameters = false;
        line.Reset();
        return line;
    }

    [Fact]
    public void PushedRemoteConfigIsDecodedAndApplied()
    {
        // The stand-in's encoding: zlib, then Base64 (the lobby's XOR key is empty).
        byte[] xml = Encoding.UTF8.GetBytes("<RemoteXmlConfig EnabledGuilds=\"true\" GameRanks=\"3,7,9\"/>");
        MemoryStream packed = new MemoryStream();
        using (ZLibStream zlib = new ZLibStream(packed, CompressionLevel.Optimal))
            zlib.Write(xml, 0, xml.Length);
        string encoded = Convert.ToBase64String(packed.ToArray());

        AppConfig cfg = new AppConfig();
        TransportManager transport = new LobbyTransportManager(new TestLogger(), cfg);
        ServerDataCollections data = new ServerDataCollections(cfg, new GameEventManager());
        data.SetLogger(new TestLogger());
        data.SetTransportManager(transport);
        transport.TcpManager.GetSystem<SystemAuthServer>().Dispatch(Received("XC", encoded, "remoteconfig.xml"), null);

        Assert.Equal(encoded, data.sRemoteXMLConfig);
        Assert.True(RemoteXmlConfig.EnabledGuilds);
        Assert.Equal(new[] { 3, 7, 9 }, RemoteXmlConfig.RankingList);
    }

    // A price changed in the auth server's shop.xml while the lobby runs is pushed again ("XC"),
    // and the next look at the shop's tab shows it on the client.
    [Fact]
    public void AChangedShopPriceShowsInTheClientsShop()
    {
        using (Programs programs = new Programs())
        {
            string data = programs.CopyData();
            programs.MakeUpdate();
            Programs.Run lobby = programs.StartAuthAndLobby(out Programs.Run auth, data);
            Programs.Run client = programs.StartGuest();
            client.WaitFor("\\[->\\] LobbyInfo: , \\d+");
            client.Rename("Trader");
            client.Send("click ShopButton/Body");
            client.WaitFor("\\[->\\] ShopFilterAnswer: ");
            client.Send("click FilterButtonFrame(Clone)#3/Body");
            client.WaitFor("\\[->\\] ShopItemsAnswer: PersonId = \\d, FilterId = 3, ");
            client.Send("screen");
            client.WaitFor("  PriceRegularText: 50$");

            string shop = Path.Combine(data, "shop.xml");
            File.WriteAllText(shop, File.ReadAllText(shop).Replace("<Item Id=\"131\" GoldPrice=\"50\"", "<Item Id=\"131\" GoldPrice=\"70\""));
            File.SetLastWriteTimeUtc(shop, DateTime.UtcNow.AddMinutes(1));
            WaitForCount(() => auth.Text, "Sent remote XML shop.xml", 2, "auth");
            // The lobby applies it on its next frame: the tab is asked again until the price shows.
            DateTime end = DateTime.Now + Programs.Timeout;
            while (!Regex.IsMatch(client.Text, "  PriceRegularText: 70\n") && DateTime.Now < end)
            {
                client.Send("click FilterButtonFrame(Clone)#2/Body");
                client.Send("click FilterButtonFrame(Clone)#3/Body");
                Thread.Sleep(500);
                client.Send("screen");
                Thread.Sleep(500);
            }
            client.WaitFor("  PriceRegularText: 70$");
        }
    }

    [Fact]
    public void AuthKickReachesTheLobbyAsLoginKick()
    {
        SystemAuthServer system = new SystemAuthServer();
        int kicked = -1;
        system.LoginKick += loginId => kicked = loginId;
        system.Dispatch(Received("LK", 42), null);
        Assert.Equal(42, kicked);
    }

    // The operator blocks a login: its next sign-in is refused by the auth server, the loading
    // screen shows the error and the client does not reach the lobby again.
    [Fact]
    public void ABlockedLoginIsRefusedAtItsNextSignIn()
    {
        using (Programs programs = new Programs())
        {
            programs.MakeUpdate();
            Programs.Run lobby = programs.StartAuthAndLobby(out Programs.Run auth);
            Programs.Run client = programs.StartGuest();
            string login = Regex.Match(client.WaitFor("Auth ~ Login id = \\d+"), "Login id = (\\d+)").Groups[1].Value;
            client.WaitFor("\\[->\\] LobbyInfo: ");

            auth.Send("block " + login + " 5");
            auth.WaitFor("Login " + login + " blocked by the operator for 5 minutes");
            client.Send("quit");
            Assert.True(client.Process.WaitForExit(30000));
            int approvals = Regex.Matches(lobby.Text, "Client is approved").Count;

            client = programs.StartGuest();
            auth.WaitFor("Login " + login + " is blocked");
            client.WaitFor("Auth ~ Request failed: BadRersponce");
            client.Send("screen");
            client.WaitFor("  ErrorMessage: Auth server logic error");
            Assert.Equal(approvals, Regex.Matches(lobby.Text, "Client is approved").Count);
        }
    }

    [Fact]
    public void GraphiteCountersGoToTheStatsdPort()
    {
        using (UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            listener.Client.ReceiveTimeout = 5000;
            int port = ((IPEndPoint)listener.Client.LocalEndPoint).Port;
            ILogger logger = new TestLogger();
            GraphiteDataAgregator graphite = new GraphiteDataAgregator(logger, new OnlineStatisticManager(logger, 1f, null),
                new PerformanceStatisticsManager(logger), new NodeManager.InstanceCollection(), "shooter", "127.0.0.1", port);
            graphite.SetPerformanceStatisticInfo(new PerformanceStatisticInfo { FPS = 30 }, "ticket");
            // A second instance with some loss: the first one's loss of 0 stays the minimum.
            graphite.SetPerformanceStatisticInfo(new PerformanceStatisticInfo { FPS = 30, MinMsgLoss = 0.02f }, "ticket2");
            graphite.OnTimer();

            IPEndPoint from = null;
            string sent = Encoding.UTF8.GetString(listener.Receive(ref from));
            Assert.Contains("shooter.Instances.fps:30|c", sent);
            Assert.Contains("shooter.Lobby.instances_count:0|c", sent);
            Assert.Contains("shooter.Instances.min_msg_loss:0|c", sent);
        }
    }

    // Waits until the text has at least count matches of the pattern.
    private static void WaitForCount(Func<string> text, string pattern, int count, string what)
    {
        DateTime end = DateTime.Now + Programs.Timeout;
        while (Regex.Matches(text(), pattern).Count < count)
        {
            if (DateTime.Now > end)
            {
                throw new TimeoutException(what + ": fewer than " + count + " lines matching /" + pattern + "/");
            }
            Thread.Sleep(200);
        }
    }

    [Fact]
    public void AuthKickDisconnectsThePlayerFromItsInstance()
    {
        using (Programs programs = new Programs())
        {
            // A Deathmatch of two that lasts longer than the test: both bots are in the instance.
            string data = programs.CopyData("TimeSec=\"300\" Members=\"2\"");

            Programs.Run lobby = programs.StartAuthAndLobby(out Programs.Run auth, data);
            Programs.Run[] bots = new Programs.Run[2];
            string[] logins = new string[2];
            for (int i = 0; i < 2; i++)
            {
                bots[i] = programs.StartPlayerAs("bot" + (i + 1), "bot", "-resultfile", Path.Combine(programs.Root, "bot" + (i + 1) + ".xml"));
                logins[i] = Regex.Match(bots[i].WaitFor("Auth ~ Login id = \\d+"), "Login id = (\\d+)").Groups[1].Value;
            }
            // Both persons are made in the instance (LoginKick finds the player by its person).
            WaitForCount(() => lobby.Text, "OnInstantiate sender = ", 2, "instance");
            // Leaving the lobby for the instance was each bot's one disconnect so far.
            const string disconnected = "uLink_OnDisconnectedFromServer -> Disconnected";
            Assert.Single(Regex.Matches(bots[0].Text, disconnected));

            // The operator's kick: "LK" to the lobby, whose KickLoginFromInstance has the instance
            // (its output is the lobby's) close that player's connection; the other bot stays.
            auth.Send("kick " + logins[0]);
            auth.WaitFor("Sent kick of login " + logins[0]);
            lobby.WaitFor("Cleaning up after player");
            WaitForCount(() => bots[0].Text, disconnected, 2, "bot1");
            Assert.Single(Regex.Matches(bots[1].Text, disconnected));
        }
    }

    [Fact]
    public void TheLobbySendsItsOnlineCountEverySecond()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run lobby = programs.StartAuthAndLobby(out Programs.Run auth, null, "--verbose");
            auth.WaitFor("lobby -> ASGO 0\\|0");

            // A bot waits in the lobby for a group (the shipped Deathmatch needs more players):
            // OnlineStatisticManager counts it, every second.
            programs.StartPlayerAs("bot1", "bot", "-resultfile", Path.Combine(programs.Root, "bot1.xml"));
            auth.WaitFor("lobby -> ASGO 1\\|1");
            WaitForCount(() => auth.Text, "lobby -> ASGO 1\\|1", 3, "auth");
            MatchCollection times = Regex.Matches(auth.Text, "(\\d\\d:\\d\\d:\\d\\d\\.\\d+) \\[debug\\] lobby -> ASGO 1\\|1");
            TimeSpan step = TimeSpan.Parse(times[2].Groups[1].Value) - TimeSpan.Parse(times[1].Groups[1].Value);
            Assert.InRange(step.TotalSeconds, 0.5, 2);
        }
    }

    // A client in the lobby pings every 3 s (NetworkManager.Update → InstancePing); the lobby keeps
    // its login online at the auth server with "LP" and the lobby's game type.
    [Fact]
    public void AClientInTheLobbyIsKeptOnlineByItsPings()
    {
        using (Programs programs = new Programs())
        {
            programs.MakeUpdate();
            Programs.Run lobby = programs.StartAuthAndLobby(out Programs.Run auth, null, "--verbose");
            Programs.Run client = programs.StartGuest();
            string login = Regex.Match(client.WaitFor("Auth ~ Login id = \\d+"), "Login id = (\\d+)").Groups[1].Value;
            string ping = "(\\d\\d:\\d\\d:\\d\\d\\.\\d+) \\[debug\\] lobby -> ASLP " + login + "\\|" + (int)GameType.Lobby;
            WaitForCount(() => auth.Text, ping, 3, "auth");
            MatchCollection times = Regex.Matches(auth.Text, ping);
            TimeSpan step = TimeSpan.Parse(times[2].Groups[1].Value) - TimeSpan.Parse(times[1].Groups[1].Value);
            Assert.InRange(step.TotalSeconds, 2.5, 4);
        }
    }

    // Device services on a device without them: AndroidSystemHelper gives the device's language to
    // LocalizationManager (a German device opens the login form in German), the push helper finds
    // no Play services and registers nothing, no install referrer arrives, so the login carries
    // no extern id and no affiliate.
    [Fact]
    public void ADeviceWithoutServicesGivesItsLanguageAndNothingElse()
    {
        using (Programs programs = new Programs())
        {
            programs.MakeUpdate();
            Programs.Run lobby = programs.StartAuthAndLobby(out Programs.Run auth, null, "--verbose");
            Programs.Run client = programs.StartPlayerWith("client", "client", new System.Collections.Generic.Dictionary<string, string> { ["LANG"] = "de_DE.UTF-8" });
            client.WaitFor("SystemHelper ~ Language code = de-DE");
            client.WaitFor("Localization ReInit: code = 1031");
            client.WaitFor("Login ~ ShowLoginForm");
            client.Send("screen");
            client.WaitFor("GuestButton: Als Gast anmelden");
            client.Send("click GuestButton");
            client.WaitFor("\\[->\\] LobbyInfo: ");
            Assert.DoesNotContain("Push ~", client.Text);
            Assert.DoesNotContain("referrer = ", client.Text);
            string account = File.ReadAllText(Path.Combine(programs.Root, "auth", "auth.json"));
            Assert.Contains("\"ExternId\": \"\",\n      \"AffilateId\": 0,", account);
            Assert.Contains("\"Language\": \"de\"", account);
        }
    }

    [Fact]
    public void ALoginThatLeavesTheLobbyIsTrackedAsLogout()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run lobby = programs.StartAuthAndLobby(out Programs.Run auth, null, "--verbose");
            Programs.Run bot = programs.StartPlayerAs("bot1", "bot", "-resultfile", Path.Combine(programs.Root, "bot1.xml"));
            string login = Regex.Match(bot.WaitFor("Auth ~ Login id = \\d+"), "Login id = (\\d+)").Groups[1].Value;
            auth.WaitFor("lobby -> ASGO 1\\|1");

            // The bot goes away; the lobby's OnlineStatisticManager finds the login offline and
            // GameAnalyticsHelper sends "TC", which the stand-in records in tracks.log.
            bot.Process.Kill(entireProcessTree: true);
            string tracks = Path.Combine(programs.Root, "auth", "tracks.log");
            Func<string> text = () => File.Exists(tracks) ? File.ReadAllText(tracks) : string.Empty;
            WaitForCount(text, "\\tLogout\\t", 1, "tracks.log");
            // The session is the one the login got at sign-in (its registration bonus track).
            string session = Regex.Match(text(), "\\tBuyEmerald\\t(\\w+)\\tloginId=" + login + "&").Groups[1].Value;
            Assert.NotEqual(string.Empty, session);
            Assert.Contains("\tLogout\t" + session + "\tloginId=" + login + Environment.NewLine, text());
        }
    }
}
