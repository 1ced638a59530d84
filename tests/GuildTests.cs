using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;
using Xunit;

// Running a guild, its treasury, guild wars and ratings, through the programs
// and through the rules they rest on.
public class GuildTests
{
    // Job 6: a guild through its master and a player without a guild. The player asks to join
    // through the masters list (GuildMastersRequest, GuildMasterInviteRequest), the master accepts
    // the request (GuildMasterInviteAccept), removes the member again and dissolves the guild after
    // the confirm box; the lobby tells the auth stand-in ("DG").
    [Fact]
    public void MasterTakesARequestRemovesTheMemberAndDissolvesTheGuild()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run lobby = StartCheatLobby(programs, out Programs.Run auth);
            Programs.Run alpha = Player(programs, "alpha", "Alpha", true);
            Programs.Run bravo = Player(programs, "bravo", "Bravo", false);
            CreateGuild(alpha, "Wolves", "WLV");

            bravo.Send("click GuildButton/Body");
            bravo.WaitFor("\\[->\\] FriendGuildInfoResponse");
            bravo.Send("click GuildOptionsButton");
            bravo.Send("click GuildRanksButton");
            bravo.Screen("DorrenixNameText: .*\\[WLV\\].* Alpha");
            bravo.Send("click InviteButton");
            alpha.WaitFor("\\[->\\] OnGuildInviteRequestRecieve");

            // The request shows on the master's list at its next refresh.
            alpha.Screen("DorrenixNameText: Bravo");
            alpha.Send("click RecieveButton/Body");
            bravo.WaitFor("\\[->\\] GuildUpdateInfoRecieved");
            alpha.Screen("MembersValue: 2");
            bravo.Screen("NameValue: Wolves");

            // The member's row on the master's list has the delete button.
            alpha.Screen("DorrenixNameText: .*\\[WLV\\].* Bravo");
            alpha.Send("click DeleteButton");
            bravo.WaitFor("\\[->\\] LeaveGuildRecieved");
            alpha.Screen("MembersValue: 1");

            alpha.Send("click GuildOptionsButton");
            alpha.Send("click DissolveButton");
            alpha.Screen("OkButton: Guild dissolve ok text");
            alpha.Send("click OkButton");
            alpha.WaitFor("\\[->\\] LeaveGuildRecieved");
            auth.WaitFor("RT\\|DG\\|\\d+");
            Assert.DoesNotContain("Exception", lobby.Text);
        }
    }

    // The lobby's buckets outlast it. A master makes its guild; once
    // GuildCollection's timer (the lobby's clock 40 times faster) has run twice more, which saves
    // the changed guilds and asks the guild ratings, the master pays 100 gold into the chest and the
    // lobby is stopped at once (Ctrl-C: its own save of every login) and started
    // again: it loads the guild back, and the master signs in with its name, gold and guild.
    [Fact]
    public void AGuildAndItsMasterAreBackAfterALobbyRestart()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run lobby = StartCheatLobby(programs, out Programs.Run auth, null, new Dictionary<string, string> { ["UNITY_TIME_SCALE"] = "40" });
            Programs.Run master = Player(programs, "client", "Keeper", true);
            CreateGuild(master, "Keepers", "KPR");
            DailyTests.WaitCount(auth, "RT\\|GR", Regex.Matches(auth.Text, "RT\\|GR").Count + 2);
            master.Send("click GuildOptionsButton");
            master.Send("click GuldTreasureButton");
            master.Send("click BuyButton");
            master.WaitFor("\\[->\\] OnMoneyChange: 95900");

            Process.Start("kill", "-INT " + lobby.Process.Id).WaitForExit();
            Assert.True(lobby.Process.WaitForExit(30000), "the lobby did not stop at Ctrl-C:\n" + lobby.Text);
            master.Quit();
            lobby = programs.StartLobby();
            lobby.WaitFor("LoadGuilds: Count = 1");
            master = programs.StartGuest();
            master.WaitFor("\\[->\\] OnMoneyChange: 95900");
            master.WaitFor("\\[->\\] LobbyInfo: Keeper");
            master.WaitFor("\\[->\\] GetSignsResponse");
            master.Send("click GuildButton/Body");
            master.WaitFor("\\[->\\] GuildInfoResponse: \\d+, Keepers, KPR");
        }
    }

    // Job 6, the friend invite: Alpha (gold from the GM name "gold") and Bravo become friends in a
    // Deathmatch of two (SocialTests.BefriendInBattle); back in the lobby Alpha
    // makes a guild and invites Bravo from the guild form's friend row (FriendGuildInvite), Bravo
    // accepts on its guild form (FriendGuildInviteRecieve): both forms show the two members.
    [Fact]
    public void MasterInvitesAFriendMadeInBattleWhoAccepts()
    {
        using (Programs programs = new Programs())
        {
            string data = programs.CopyData("TimeSec=\"120\" Members=\"2\"");
            Programs.Run lobby = StartCheatLobby(programs, out Programs.Run auth, data);
            string[] names = { "Alpha", "Bravo" };
            Programs.Run alpha = Player(programs, "alpha", "Alpha", true);
            alpha.Send("click PlayButton");
            alpha.Screen("form SelectGameModeForm");
            alpha.Send("click DeathmatchButton");
            alpha.Screen("form LobbyGroupSearchForm");
            alpha.Send("click PlayButton");
            alpha.Screen("form LobbyStartGameShopForm");
            alpha.Send("click PlayButton");
            alpha.WaitFor("\\[->\\] GroupInfo: GameId = \\d+, GameType = Deathmatch");
            Programs.Run bravo = programs.StartGuests("bravo")[0];
            bravo.Rename("Bravo");
            Programs.Run[] clients = { alpha, bravo };

            SocialTests.BefriendInBattle(clients, names);
            foreach (Programs.Run client in clients)
            {
                client.WaitFor("\\[->\\] DorrenixFriendsListRecieved");
            }

            // Back in the lobby (past the reminder, if it shows) to the menu's guild button.
            foreach (Programs.Run client in clients)
            {
                client.Screen("form (DontForgetForm|SelectGameModeForm)");
                if (client.Text.LastIndexOf("form DontForgetForm") > client.Text.LastIndexOf("form SelectGameModeForm"))
                {
                    client.Send("click NextButton");
                    client.Screen("form SelectGameModeForm");
                }
                client.Send("click BackButton");
                client.Screen("form LobbyMenuForm");
            }
            CreateGuild(alpha, "Wolves", "WLV");
            alpha.Screen("DorrenixNameText: Bravo\n");
            alpha.Send("click InviteButton");
            bravo.WaitFor("\\[->\\] OnGuildInviteRecieve");
            alpha.WaitFor("\\[->\\] GuildUpdateInfoRecieved");

            bravo.Send("click GuildButton/Body");
            bravo.Screen("DorrenixNameText: .*\\[WLV\\].* Alpha");
            bravo.Send("click RecieveButton/Body");
            bravo.WaitFor("\\[->\\] GuildInviteAccepted");
            foreach (Programs.Run client in clients)
            {
                client.Screen("MembersValue: 2");
                client.Screen("  NameText: .*\\[WLV\\].* Bravo");
                client.Screen("NameValue: Wolves");
            }
            Assert.DoesNotContain("Exception", lobby.Text);
        }
    }

    // Job 7: the master opens the treasury and buys item 321 for gold; the chest grows.
    [Fact]
    public void MasterPaysGoldIntoTheGuildChest()
    {
        using (Programs programs = new Programs())
        {
            StartCheatLobby(programs, out Programs.Run auth);
            Programs.Run alpha = Player(programs, "alpha", "Alpha", true);
            CreateGuild(alpha, "Wolves", "WLV");

            alpha.Send("click GuildOptionsButton");
            alpha.Send("click GuldTreasureButton");
            alpha.Screen("CurrencyValue: 1000");
            alpha.Send("click BuyButton");
            alpha.WaitFor("\\[->\\] BuyItemAnswer: 0, 321");
            alpha.WaitFor("\\[->\\] OnMoneyChange: 95900");
            alpha.Screen("CurrencyValue: 1100");
        }
    }

    // In GuildMode, two guilds of three (the members ask to join
    // through the masters list); while the guild wars run (the shipped remote config's
    // schedule), each master's guild wars button is checked by the lobby (CheckGuildModeButton:
    // the chest can pay the stake) and opens the guild party, which lists the members online. With
    // its two members ready (a war group needs three of each guild, AllPersonsReady), Wolves
    // challenge Ravens on the guild war form and Ravens accept: the lobby makes the GuildMode
    // group, the instance lets all six in (EnterGameResult) and, after the test's short match,
    // the lobby reports the war to the auth stand-in ("ASWR").
    [Fact]
    public void TwoGuildPartiesStartAGuildModeMatchByAChallenge()
    {
        using (Programs programs = new Programs())
        {
            string data = programs.CopyData();
            string remote = Path.Combine(data, "remoteconfig.xml");
            // A short match; the six new players, each searched into a Deathmatch at its naming,
            // do not fill one.
            File.WriteAllText(remote, Regex.Replace(File.ReadAllText(remote), "(<Type GameType=\"guildmode\") TimeSec=\"\\d+\"", "$1 TimeSec=\"20\"")
                .Replace("<Type GameType=\"deathmatch\" TimeSec=\"300\" Members=\"6\"", "<Type GameType=\"deathmatch\" TimeSec=\"300\" Members=\"10\""));
            StartCheatLobby(programs, out Programs.Run auth, data);
            string[] nicks = { "Alpha", "Bravo", "Alpha2", "Alpha3", "Bravo2", "Bravo3" };
            Programs.Run[] c = new Programs.Run[nicks.Length];
            // The masters (with gold) one after the other: the GroupInfo of a Deathmatch that
            // another player joins reopens the waiting form of a master who has just left it.
            c[0] = Player(programs, "alpha", "Alpha", true);
            c[1] = Player(programs, "bravo", "Bravo", true);
            Parallel.For(2, nicks.Length, i => c[i] = Player(programs, nicks[i].ToLower(), nicks[i], false));
            Parallel.Invoke(() => CreateGuild(c[0], "Wolves", "WLV"), () => CreateGuild(c[1], "Ravens", "RVN"));

            Parallel.Invoke(() => Party(c[0], "WLV", c[2], c[3]), () => Party(c[1], "RVN", c[4], c[5]));
            c[0].Screen("form LobbyGuildWarForm\n(.|\n)*  NameText: Ravens\n");
            Until(() => c[1].Text.Contains("GameType = GuildMode"), () =>
            {
                c[0].Send("click InviteButton");
                c[1].Send("click RecieveButton/Body");
            });
            foreach (Programs.Run client in c)
            {
                client.WaitFor("\\[->\\] GroupInfo: GameId = \\d+, GameType = GuildMode");
                client.WaitFor("\\[->\\] EnterGameResult: 0, ");
            }
            auth.WaitFor("lobby -> ASWR ");
        }
    }

    // The members ask the master to join (GuildMasterInviteRequest on the masters list), one after
    // the other, and the master accepts each; then the master opens the guild party, invites both
    // (FriendGroupInvite, accepted on the member's invite panel) and all three are ready.
    private static void Party(Programs.Run master, string abbreviation, params Programs.Run[] members)
    {
        foreach (Programs.Run member in members)
        {
            member.Send("click GuildButton/Body");
            member.WaitFor("\\[->\\] FriendGuildInfoResponse");
            member.Send("click GuildOptionsButton");
            member.Send("click GuildRanksButton");
            string rows = member.Screen("DorrenixNameText: .*\\[WLV\\](.|\n)*DorrenixNameText: .*\\[RVN\\]|DorrenixNameText: .*\\[RVN\\](.|\n)*DorrenixNameText: .*\\[WLV\\]");
            int index = Regex.Match(rows, "DorrenixNameText: .*\\[(WLV|RVN)\\]").Value.Contains(abbreviation) ? 0 : 1;
            member.Send("click InviteButton#" + index);
            master.Screen("(?i)DorrenixNameText: " + member.Name + "\n");
            master.Send("click RecieveButton/Body");
            member.WaitFor("\\[->\\] GuildUpdateInfoRecieved");
        }
        master.Send("click GuildOptionsButton");
        master.Send("click GuildWarsButton");
        master.WaitFor("\\[->\\] CheckGuildModeButtonAnswer");
        master.Screen("Text: Guildmembers online(.|\n)*NameText: .*\\[" + abbreviation + "\\].* (?i)" + master.Name + "\n");
        for (int i = 0; i < members.Length; i++)
        {
            Until(() => members.Any(m => m.Text.Contains("FriendGroupInviteRecieve") && !m.Text.Contains("FriendGroupInviteAcceptSuccess")), () => master.Send("click InviteButton"));
            Programs.Run invited = members.First(m => m.Text.Contains("FriendGroupInviteRecieve") && !m.Text.Contains("FriendGroupInviteAcceptSuccess"));
            invited.Send("click InvitePanel/RecieveButton");
            invited.WaitFor("\\[->\\] FriendGroupInviteAcceptSuccess");
        }
        Until(() => master.Text.Contains("[->] GuildWarTeamInfo"), () =>
        {
            foreach (Programs.Run client in members.Append(master))
            {
                client.Send("click PlayButton");
            }
        });
    }

    // The clicks again every 2 s until done.
    private static void Until(Func<bool> done, Action clicks)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(watch.Elapsed < Programs.Timeout, "timed out");
            clicks();
            for (int i = 0; i < 20 && !done(); i++)
            {
                Thread.Sleep(100);
            }
        }
    }

    // Job 9: two bots play a short Deathmatch, the lobby reports their results ("UR"); a player
    // opens the ratings, whose lists the auth stand-in answers on rating.php by period and
    // measure, the best first, and goes on to the guild ratings.
    [Fact]
    public void RatingsListTheReportedPlayersByPeriodAndMeasure()
    {
        using (Programs programs = new Programs())
        {
            string data = programs.CopyData();
            string remote = Path.Combine(data, "remoteconfig.xml");
            string xml = Regex.Replace(File.ReadAllText(remote), "<Type GameType=\"deathmatch\"[^>]*/>",
                "<Type GameType=\"deathmatch\" TimeSec=\"15\" EndPointTimeSec=\"10\" Members=\"2\"/>");
            File.WriteAllText(remote, Regex.Replace(xml, "EndPointNoobTimeSec=\"\\d+\"", "EndPointNoobTimeSec=\"10\""));
            programs.MakeUpdate();
            programs.StartAuthAndLobby(out Programs.Run auth, data, "--verbose");

            // The bots fill the Deathmatch before the player names its person and searches one.
            Programs.Run[] bots = new Programs.Run[2];
            for (int i = 0; i < 2; i++)
            {
                bots[i] = programs.StartPlayerAs("bot" + i, "bot", "-resultfile", Path.Combine(programs.Root, "bot" + i + ".xml"));
            }
            Programs.Run client = programs.StartPlayerAs("charlie", "client");
            bots[0].WaitFor("EnterGameResult: 0, ");
            bots[1].WaitFor("EnterGameResult: 0, ");
            client = Player(programs, client, "Charlie", false);
            auth.WaitFor("lobby -> ASUR \\d+\\|\\d+\\|Bot#");

            client.Send("click RatingButton/Body");
            auth.WaitFor("rating.php action=GetRating&loginId=\\d+&ratingId=0&fieldId=1&name=Charlie");
            client.Screen("Name: Bot#\\d+");
            client.Screen("Place: 2");
            client.Send("click WeekButton");
            client.Send("click KillsButton");
            auth.WaitFor("rating.php action=GetRating&loginId=\\d+&ratingId=1&fieldId=2");
            client.Screen("LobbyRatingForm/KillsButton: on");

            client.Send("click LobbyRatingForm/RatingButton");
            auth.WaitFor("rating.php action=GetGuildRating&");
            client.Screen("form LobbyGuildRatingForm");
        }
    }

    // The daily tax: GuildCollection's timer charges it when the UTC date has changed since its
    // last tick, and only to a guild whose chest can pay a war stake.
    [Fact]
    public void TheTimerChargesTheDailyTaxToGuildsThatCanGoToWar()
    {
        Guild.LobbyLoginRegisterJSONCodec();
        ServerLobbyManager.Instance = new GameObject("ServerLobbyManager").AddComponent<ServerLobbyManager>();
        GuildCollection guilds = new GuildCollection(null, new AppConfig(), null);
        GuildCollection.Instance = guilds;
        Guild rich = guilds.CreateGuild(Login(201), "Wolves", "WLV");
        Guild poor = guilds.CreateGuild(Login(202), "Ravens", "RVN");
        poor.goldInChest = RemoteXmlConfig.GuildWarRate - 1;

        guilds.OnTimer();
        Assert.Equal(1000, rich.goldInChest);

        typeof(GuildCollection).GetField("lastOnTimer", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(guilds, DateTime.UtcNow.AddDays(-1));
        guilds.OnTimer();
        Assert.Equal(1000 - rich.getTax(), rich.goldInChest);
        Assert.Equal(RemoteXmlConfig.GuildWarRate - 1, poor.goldInChest);
    }

    // Challenge acceptance: a challenge is accepted only from a group that sent one, and only
    // while the chest can pay the stake; the stake comes back doubled to the winner.
    [Fact]
    public void AChallengeNeedsAnInviteAndAStakeAndTheWinnerTakesBoth()
    {
        GuildWarsManager.InviteCollections invites = new GuildWarsManager.InviteCollections();
        GuildWarsManager.GuildWarGroup wolves = new GuildWarsManager.GuildWarGroup(new GroupManager.FriendGroup(301, GameType.GuildMode), new Guild(Login(301), "Wolves", "WLV"));
        GuildWarsManager.GuildWarGroup ravens = new GuildWarsManager.GuildWarGroup(new GroupManager.FriendGroup(302, GameType.GuildMode), new Guild(Login(302), "Ravens", "RVN"));
        invites.AddInvite(wolves, ravens);
        Assert.True(invites.HaveInvite(wolves.GroupId, ravens.GroupId));
        Assert.False(invites.HaveInvite(ravens.GroupId, wolves.GroupId));
        invites.RemoveInvites(ravens.GroupId);
        Assert.False(invites.HaveInvite(wolves.GroupId, ravens.GroupId));

        Guild guild = new Guild(Login(303), "Owls", "OWL");
        Assert.True(guild.CanDoRate());
        guild.DoRate();
        Assert.Equal(1000 - RemoteXmlConfig.GuildWarRate, guild.goldInChest);
        guild.StopWar(true);
        Assert.Equal(1000 + RemoteXmlConfig.GuildWarRate, guild.goldInChest);
        guild.goldInChest = RemoteXmlConfig.GuildWarRate - 1;
        Assert.False(guild.CanDoRate());
    }

    private static LobbyLogin Login(int loginId)
    {
        LobbyLogin login = new LobbyLogin(false);
        login.loginId = loginId;
        login.personType = PersonType.Sniper;
        return login;
    }

    // Auth stand-in (verbose, so the relayed commands show) and a lobby with allowCheat on in the
    // test's own copy: a player gets gold through the GM name "gold". lobbyEnv: more environment
    // for the lobby, e.g. UNITY_TIME_SCALE.
    internal static Programs.Run StartCheatLobby(Programs programs, out Programs.Run auth, string data = null, Dictionary<string, string> lobbyEnv = null)
    {
        string lobbyXml = Path.Combine(programs.ServerAssets, "cfg", "lobby.xml");
        File.WriteAllText(lobbyXml, File.ReadAllText(lobbyXml).Replace("<allowCheat>false</allowCheat>", "<allowCheat>true</allowCheat>"));
        programs.MakeUpdate();
        auth = programs.StartAuth(data, "--verbose");
        auth.WaitFor("Listening for auth");
        return programs.StartLobby(lobbyEnv);
    }

    // A new guest names its person (and types the GM name "gold"), then starts again and is
    // signed in to the lobby's menu.
    internal static Programs.Run Player(Programs programs, string name, string nick, bool gold)
    {
        return Player(programs, programs.StartPlayerAs(name, "client"), nick, gold);
    }

    private static Programs.Run Player(Programs programs, Programs.Run client, string nick, bool gold)
    {
        client.WaitFor("Login ~ ShowLoginForm");
        client.Send("click GuestButton");
        client.WaitFor("\\[->\\] GetSignsResponse");
        Thread.Sleep(500);
        client.Rename(nick);
        if (gold)
        {
            client.WaitFor("\\[->\\] GroupInfo: GameId = \\d+, GameType = Deathmatch");
            client.Send("click BackButton");
            client.WaitFor("\\[<-\\] OnUnsubscribeGroup");
            client.Screen("HugeButton: Create person create");
            client.Send("type InputField gold");
            client.Send("click HugeButton");
            client.WaitFor("\\[->\\] OnMoneyChange: 101000");
        }
        client.Send("quit");
        Assert.True(client.Process.WaitForExit(30000), "the client did not quit:\n" + client.Text);

        client = programs.StartPlayerAs(client.Name, "client");
        client.WaitFor("Login ~ ShowLoginForm");
        client.Send("click GuestButton");
        client.WaitFor("\\[->\\] LobbyInfo: " + nick);
        client.WaitFor("\\[->\\] GetSignsResponse");
        Thread.Sleep(500);
        return client;
    }

    private static void CreateGuild(Programs.Run client, string name, string abbreviation)
    {
        OpenNewGuild(client);
        NameNewGuild(client, name, abbreviation);
    }

    // The guild button and, on the guild form, the new guild's form with its price.
    internal static void OpenNewGuild(Programs.Run client)
    {
        client.Send("click GuildButton/Body");
        client.WaitFor("\\[->\\] FriendGuildInfoResponse");
        client.Send("click NewGuildButton");
        client.WaitFor("\\[->\\] CreateGuildInfoAnswer");
    }

    internal static void NameNewGuild(Programs.Run client, string name, string abbreviation)
    {
        client.Send("type GuildNamePanel/InputField " + name);
        client.Send("type GuildAbbreviationPanel/InputField " + abbreviation);
        client.Screen("HugeButton: Create guild 5000");
        client.Send("click HugeButton");
        client.WaitFor("\\[->\\] GuildInfoResponse: \\d+, " + name + ", " + abbreviation);
    }
}
