using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.InstanceServer;
using UnityEngine;
using Xunit;

// A match through the programs: two bots search a Deathmatch, the lobby starts an
// instance through the uZone stand-in, both enter it, and at the end the lobby hands out the
// rewards; and the rules the match rests on, through the project's own classes.
public class MatchTests
{
    [Fact]
    public void TwoBotsAreMatchedEnterTheInstanceAndGetTheirRewardsWhenTheTimeIsUp()
    {
        using (Programs programs = new Programs())
        {
            // The test's copy of the remote config the auth stand-in pushes: a Deathmatch of two
            // players and 20 s, so the group starts when the second bot joins and ends soon.
            string data = programs.CopyData();
            string remote = Path.Combine(data, "remoteconfig.xml");
            string xml = Regex.Replace(File.ReadAllText(remote), "<Type GameType=\"deathmatch\"[^>]*/>",
                "<Type GameType=\"deathmatch\" TimeSec=\"20\" EndPointTimeSec=\"10\" Members=\"2\"/>");
            File.WriteAllText(remote, Regex.Replace(xml, "EndPointNoobTimeSec=\"\\d+\"", "EndPointNoobTimeSec=\"10\""));

            Programs.Run lobby = programs.StartAuthAndLobby(out Programs.Run auth, data);

            Programs.Run[] bots = new Programs.Run[2];
            string[] logins = new string[2];
            for (int i = 0; i < 2; i++)
            {
                bots[i] = programs.StartPlayerAs("bot" + (i + 1), "bot", "-resultfile", Path.Combine(programs.Root, "bot" + (i + 1) + ".xml"));
                logins[i] = Regex.Match(bots[i].WaitFor("Auth ~ Login id = \\d+"), "Login id = (\\d+)").Groups[1].Value;
            }
            Assert.NotEqual(logins[0], logins[1]);

            // Both get the same instance, and the instance (its output is the lobby's) approves
            // and registers both.
            string port0 = Regex.Match(bots[0].WaitFor("EnterGameResult: 0, "), "EnterGameResult: 0, [^,]+, (\\d+)").Groups[1].Value;
            string port1 = Regex.Match(bots[1].WaitFor("EnterGameResult: 0, "), "EnterGameResult: 0, [^,]+, (\\d+)").Groups[1].Value;
            Assert.Equal(port0, port1);
            foreach (string login in logins)
            {
                lobby.WaitFor("RegisterPlayer loginId = " + login + " name = Bot#" + login);
            }

            // The end: the last statistic sends the bots home; the winner's diamond goes through
            // the auth stand-in's "AC" (game reward, reason 3); the instance tells the lobby and stops.
            bots[0].WaitFor("End of the fight");
            bots[1].WaitFor("End of the fight");
            auth.WaitFor("Account (" + logins[0] + "|" + logins[1] + "): reason 3, summ 1, diamonds \\d+");
            lobby.WaitFor("Notify lobby about stop");
            lobby.WaitFor("OnInstanceStoppedInstance");
            Assert.DoesNotContain("Exception", lobby.Text);
            // The battle code the bots run reaches the client's managers
            // (VibrationManager at an explosion nearby and at a death).
            foreach (Programs.Run bot in bots)
            {
                Assert.DoesNotMatch("RPC \\w+ failed|DeathBehaviour is null", bot.Text);
            }
            // Each bot saves its results file and quits. The instance connect is timed from its
            // start, so it is shorter than the bot's clock at the connect, which is past
            // the sign-in, the lobby connect and the lobby info before it.
            for (int i = 0; i < 2; i++)
            {
                Assert.True(bots[i].Process.WaitForExit(30000), "the bot did not quit:\n" + bots[i].Text);
                XElement frame = XDocument.Load(Path.Combine(programs.Root, "bot" + (i + 1) + ".xml")).Root.Element("frame");
                Assert.InRange((int)frame.Attribute("instConnectTime"), 1,
                    (int)frame.Attribute("authRespTime") + (int)frame.Attribute("lobbyConnectTime") + (int)frame.Attribute("liRespTime") - 1);
            }
        }
    }

    private static ServerDataCollections LoadData()
    {
        AppConfig cfg = new AppConfig();
        ServerDataCollections data = new ServerDataCollections(cfg, new GameEventManager());
        data.Load(new ResourceManager(null, null, cfg, null), new PathBuilder(cfg).GetShooterXml(), null, null);
        return data;
    }

    private static LobbyLogin MakeLogin(int loginId)
    {
        LobbyLogin login = new LobbyLogin(false);
        login.loginId = loginId;
        login.personType = PersonType.Sniper;
        return login;
    }

    [Fact]
    public void SearchFillsOneGroupAndLeavingTheQueueDropsThePlayerThenTheEmptyGroup()
    {
        AppConfig cfg = new AppConfig();
        ServerDataCollections data = LoadData();
        SubscribeManager.GroupInfo.serverDataCollection = data;
        ServerLobbyManager lobby = new GameObject("ServerLobbyManager").AddComponent<ServerLobbyManager>();
        SubscribeManager subscribe = new SubscribeManager(null, new NodeManager(cfg, data, null), lobby, cfg);

        LobbyLogin a = MakeLogin(101), b = MakeLogin(102), c = MakeLogin(103);
        int replace;
        SubscribeManager.GroupInfo first = subscribe.SearchGameAndAddPerson(a, GameType.Deathmatch, string.Empty, false, out replace);
        SubscribeManager.GroupInfo second = subscribe.SearchGameAndAddPerson(b, GameType.Deathmatch, string.Empty, false, out replace);
        Assert.Same(first, second);
        Assert.Equal(2, first.PersonCount);
        Assert.Equal(first.gameId, b.GameId);
        Assert.False(first.bReady);
        // Another mode gets its own group.
        SubscribeManager.GroupInfo duel = subscribe.SearchGameAndAddPerson(c, GameType.DuelMode, string.Empty, false, out replace);
        Assert.NotSame(first, duel);

        // OnUnsubscribeGroup's call: the player leaves the group that has not started.
        subscribe.UnSubscribe(b, false);
        Assert.Equal(-1, b.GameId);
        Assert.Equal(1, first.PersonCount);
        subscribe.UnSubscribe(a, false);
        Assert.Equal(0, first.PersonCount);
        // The empty group is gone: the next search opens a new one.
        SubscribeManager.GroupInfo next = subscribe.SearchGameAndAddPerson(a, GameType.Deathmatch, string.Empty, false, out replace);
        Assert.NotEqual(first.gameId, next.gameId);

        // Once the group is being started, leaving the queue keeps the player in it.
        next.bStartInProgress = true;
        subscribe.UnSubscribe(a, false);
        Assert.Equal(next.gameId, a.GameId);
        Assert.Equal(1, next.PersonCount);
    }

    [Fact]
    public void TeamModeFillsBothTeamsInTurn()
    {
        AppConfig cfg = new AppConfig();
        ServerDataCollections data = LoadData();
        SubscribeManager.GroupInfo.serverDataCollection = data;
        ServerLobbyManager lobby = new GameObject("ServerLobbyManager").AddComponent<ServerLobbyManager>();
        SubscribeManager subscribe = new SubscribeManager(null, new NodeManager(cfg, data, null), lobby, cfg);

        int replace;
        SubscribeManager.GroupInfo team = null;
        for (int id = 201; id <= 204; id++)
        {
            team = subscribe.SearchGameAndAddPerson(MakeLogin(id), GameType.TeamMode, string.Empty, false, out replace);
        }
        Assert.Equal(new[] { 1, 2, 1, 2 }, new[] { 201, 202, 203, 204 }.Select(id => team.GetTeam(id)));
        // Modes without teams give no team.
        Assert.Equal(-1, subscribe.SearchGameAndAddPerson(MakeLogin(205), GameType.DuelMode, string.Empty, false, out replace).GetTeam(205));
    }

    // An instance left without its group (the only player left the queue) serves the next group
    // of its own mode only: its rules (Survival's timer and gold, GuildMode's) are chosen by the
    // game type it was started with.
    [Fact]
    public void AnIdleInstanceIsReusedOnlyForAGroupOfTheModeItWasStartedFor()
    {
        NodeManager.InstanceCollection instances = new NodeManager.InstanceCollection();
        SubscribeManager.GroupInfo first = new SubscribeManager.GroupInfo(GameType.Deathmatch, 1, "zone01", false, 0);
        instances.AddInstanceInfo("t1", first);
        instances.OnRPCAuth("t1", new uLink.NetworkPeer("127.0.0.1", 1));
        instances.OnRemoveGroup(first);

        Assert.False(instances.GetInstanceForGroup(new SubscribeManager.GroupInfo(GameType.Survival, 1, "zone01", false, 0), out _, out _));
        Assert.True(instances.GetInstanceForGroup(new SubscribeManager.GroupInfo(GameType.Deathmatch, 1, "zone01", false, 0), out _, out string ticket));
        Assert.Equal("t1", ticket);
    }

    // Survival pays one gold per 10 s and five per minute survived; a tournament player without
    // lives left is not resurrected, one with lives is.
    [Fact]
    public void SurvivalPaysForTheTimeAndATournamentPlayerWithoutLivesIsNotResurrected()
    {
        Assert.Equal(22, new SurvivalManager(null, null).GetGold(System.DateTime.Now.AddSeconds(-125)));

        InstanceGameManager instance = new InstanceGameManager(null, null);
        instance.group = new SubscribeManager.GroupInfo(GameType.Tournament, 1, "zone01", false, 0);
        StandertGameTypeManager rules = new StandertGameTypeManager(null, instance);
        ServerPersonBehaviour person = new GameObject("person").AddComponent<ServerPersonBehaviour>();
        LobbyLogin login = MakeLogin(301);
        login.loginTournamentInfo = new LobbyLogin.LoginTournamentInfo(1, System.DateTime.MinValue, 1);
        Assert.True(rules.CanResurrect(login, person));
        login.loginTournamentInfo.SetLifes(person.PersonType, 0);
        Assert.False(rules.CanResurrect(login, person));
        instance.group = new SubscribeManager.GroupInfo(GameType.Deathmatch, 1, "zone01", false, 0);
        Assert.True(rules.CanResurrect(login, person));
    }

    // In Survival a kill restarts the killer's 60 s and ends the victim's run: only the killer
    // keeps a statistic.
    [Fact]
    public void ASurvivalKillKeepsTheKillerInTheRunAndEndsTheVictims()
    {
        InstanceGameManager instance = new InstanceGameManager(null, null);
        instance.group = new SubscribeManager.GroupInfo(GameType.Survival, 1, "zone01", false, 0);
        SurvivalManager survival = new SurvivalManager(null, instance);
        GameStatistics stats = GameStatistics.Instance;
        stats.RegisterPlayer(501, "killer", 1, 0, PersonType.Sniper, -1, false);
        stats.RegisterPlayer(502, "victim", 1, 0, PersonType.Sniper, -1, false);
        try
        {
            survival.OnKillTarget(MakeLogin(501), MakeLogin(502), false, GameType.Survival);
            survival.TryClearStatistic();
            Assert.True(stats.Statistics.ContainsKey(501));
            Assert.False(stats.Statistics.ContainsKey(502));
        }
        finally
        {
            stats.RemoveFromStatistics(501);
            stats.RemoveFromStatistics(502);
        }
    }

    // At the end of a team match the team with more kills wins the map (a tie goes to team 2);
    // modes without teams have no winning team.
    [Theory]
    [InlineData((int)GameType.TeamMode, 3, 2, 1)]
    [InlineData((int)GameType.TeamMode, 2, 2, 2)]
    [InlineData((int)GameType.DuelMode, 3, 2, -2)]
    public void TheTeamWithMoreKillsWinsTheMapAndModesWithoutTeamsHaveNoWinningTeam(int type, int kills1, int kills2, int winner)
    {
        InstanceGameManager instance = new InstanceGameManager(null, null);
        instance.group = new SubscribeManager.GroupInfo((GameType)type, 1, "zone01", false, 0);
        GameStatistics stats = GameStatistics.Instance;
        stats.SetInstanceGameManager(instance);
        InstanceEvents.Init();
        int won = 0;
        InstanceEvents.OnGameStop += (sorted, w, t) => won = w;
        try
        {
            stats.RegisterPlayer(601, "a", 1, 0, PersonType.Sniper, 1, false);
            stats.RegisterPlayer(602, "b", 1, 0, PersonType.Sniper, 2, false);
            stats.Statistics[601].KillCounter = kills1;
            stats.Statistics[602].KillCounter = kills2;
            stats.OnGameStop();
            Assert.Equal(winner, won);
        }
        finally
        {
            InstanceEvents.Init();
            stats.SetInstanceGameManager(null);
            stats.RemoveFromStatistics(601);
            stats.RemoveFromStatistics(602);
        }
    }

    // The instance lets in only a player with its ticket and a login of its group, once the game
    // is running.
    [Fact]
    public void TheInstanceDeniesAWrongTicketAnUnknownLoginAndAConnectionBeforeItRuns()
    {
        InstanceGameManager instance = new InstanceGameManager(null, null);
        instance.group = new SubscribeManager.GroupInfo(GameType.Deathmatch, 1, "zone01", false, 0);
        instance.group.AddPerson(MakeLogin(401), -1);
        ServerRpcListener listener = new GameObject("Network").AddComponent<ServerRpcListener>();
        typeof(ServerRpcListener).GetField("instanceGameManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(listener, instance);
        typeof(ServerRpcListener).GetField("_blockedLogins", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(listener, new List<int>());
        string saved = soldalio.raldedor.PlayServer.ServerStartGameManager.ticket;
        soldalio.raldedor.PlayServer.ServerStartGameManager.ticket = "right";
        try
        {
            instance.state = InstanceGameManager.GameState.Started;
            Assert.Equal(uLink.NetworkConnectionError.NoError, Approve(listener, "right", 401));
            Assert.Equal(uLink.NetworkConnectionError.ConnectionBanned, Approve(listener, "wrong", 401));
            Assert.Equal(uLink.NetworkConnectionError.ConnectionBanned, Approve(listener, "right", 402));
            instance.state = InstanceGameManager.GameState.Stopping;
            Assert.Equal(uLink.NetworkConnectionError.UserDefined1 + 1, Approve(listener, "right", 401));
        }
        finally
        {
            soldalio.raldedor.PlayServer.ServerStartGameManager.ticket = saved;
        }
    }

    private static uLink.NetworkConnectionError Approve(ServerRpcListener listener, string ticket, int loginId)
    {
        uLink.BitStream data = new uLink.BitStream(true);
        data.Write(ticket);
        data.Write(loginId);
        uLink.NetworkPlayerApproval approval = new uLink.NetworkPlayerApproval(new uLink.NetworkPlayer(5), new uLink.BitStream(data.GetDataByteArray(), false));
        typeof(ServerRpcListener).GetMethod("uLink_OnPlayerApproval", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(listener, new object[] { approval });
        Assert.NotEqual(uLink.NetworkApprovalStatus.Pending, approval.status);
        return approval.error;
    }

    [Fact]
    public void TheWinnerHasTheMostKillsAndRewardsFollowThePositionAndTheKills()
    {
        List<PersonStatistics> stats = new List<PersonStatistics>
        {
            new PersonStatistics(1, "a", 1, 0, PersonType.Sniper, -1) { KillCounter = 2, DeathCounter = 3 },
            new PersonStatistics(2, "b", 1, 0, PersonType.Shotgun, -1) { KillCounter = 2, DeathCounter = 1 },
            new PersonStatistics(3, "c", 1, 0, PersonType.Rocketeer, -1) { KillCounter = 5, DeathCounter = 4 },
            new PersonStatistics(4, "d", 1, 0, PersonType.Sniper, -1) { KillCounter = 0, DeathCounter = 0 },
        };
        stats.Sort(new PersonStatisticComparer());
        // Kills first, then fewer deaths.
        Assert.Equal(new[] { 3, 2, 1, 4 }, stats.Select(s => s.loginId));

        // shooter.xml GameReward: 1st 100 gold and 1 diamond, 2nd 50, 3rd 25, 4th nothing; the
        // gold and diamonds cached from kills are added whole at the end.
        PersonStatistics.SetServerDataCollections(LoadData());
        try
        {
            for (int i = 0; i < stats.Count; i++)
            {
                stats[i].RewardForTotalPosition(i + 1);
            }
            stats[0].cache_goldReward = 12.7f;
            stats[0].cache_diamondReward = 1.5f;
            foreach (PersonStatistics s in stats)
            {
                s.RewardForGame();
            }
        }
        finally
        {
            PersonStatistics.SetServerDataCollections(null);
        }
        Assert.Equal(new[] { 112, 50, 25, 0 }, stats.Select(s => s.goldReward));
        Assert.Equal(new[] { 2, 0, 0, 0 }, stats.Select(s => s.diamondReward));
    }
}
