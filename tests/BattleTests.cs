using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// Entering the battle through the programs: a client and two bots are matched
// into one Deathmatch, the client loads zone01 and its battle GUI, connects to the instance and
// its LocationForm shows the time, the hero's name and the two bots as contenders; at the end of
// the match the results show and the client returns to the lobby with its reward.
public class BattleTests
{
    [Fact]
    public void ClientAndTwoBotsPlayADeathmatchAndTheClientSeesTheBattleTheResultsAndItsReward()
    {
        using (Programs programs = new Programs())
        {
            // The test's remote config: a Deathmatch of three and 20 s, so the group starts when
            // both bots have joined the client and the match ends soon.
            string data = programs.CopyData("TimeSec=\"20\" EndPointTimeSec=\"10\" Members=\"3\"");

            programs.MakeUpdate();
            Programs.Run lobby = programs.StartAuthAndLobby(out Programs.Run auth, data);

            // A new guest names its person and goes straight to the Deathmatch search; the waiting
            // form shows the group.
            Programs.Run client = programs.StartGuest();
            client.WaitFor("\\[->\\] LobbyInfo: , \\d+");
            client.Send("type InputField Warrior");
            client.Send("click HugeButton");
            client.WaitFor("\\[->\\] GroupInfo: GameId = \\d+, GameType = Deathmatch");
            client.Screen("form StartGameForm\n  NameText: Warrior\n(.|\n)*Text: Deathmatch title");

            Programs.Run[] bots = new Programs.Run[2];
            for (int i = 0; i < 2; i++)
            {
                bots[i] = programs.StartPlayerAs("bot" + (i + 1), "bot");
            }
            string port = Regex.Match(client.WaitFor("EnterGameResult: 0, "), "EnterGameResult: 0, [^,]+, (\\d+)").Groups[1].Value;
            foreach (Programs.Run bot in bots)
            {
                Assert.Equal(port, Regex.Match(bot.WaitFor("EnterGameResult: 0, "), "EnterGameResult: 0, [^,]+, (\\d+)").Groups[1].Value);
            }

            // The level and its battle GUI load, the hero is made on the instance and its data
            // arrives; the daily quests come first, then the battle screen.
            client.WaitFor("Scene loaded successfully: zone01");
            client.WaitFor("GuiLocation loaded successfully");
            client.WaitFor("\\[->\\] UpdatePersonData");
            client.Screen("form DailyQuestForm");
            client.Send("click ContinueButton");
            // Both bots are the client's contenders: named on its instance connection, and on
            // screen in the score header (and as titles over the ones in sight).
            foreach (Programs.Run bot in bots)
            {
                string name = "Bot#" + Regex.Match(bot.WaitFor("Auth ~ Login id = \\d+"), "Login id = (\\d+)").Groups[1].Value;
                client.WaitFor("\\[->\\] PersonName: ViewID \\d+, " + name + ", ");
            }
            string screen = client.Screen("form LocationForm\n");
            Assert.Matches("FirstScore: 1\\. (Bot#\\d+|Warrior):", screen);
            Assert.Matches("YourScore: \\d\\. Warrior:", screen);
            Assert.Matches("Text: 0[01]:\\d\\d", screen);
            string before = Regex.Matches(client.Text, "OnMoneyChange: (\\d+), ").Last().Groups[1].Value;

            // The time is up: the final statistic shows the results, then the first game's rating
            // hints; OK goes back to the lobby, whose money counter shows the match reward.
            client.WaitFor("\\[->\\] SendStatistic: 0, ");
            string results = client.Screen("form LocationRatingForm\n");
            Assert.Contains("Panel: Warrior", results);
            client.Screen("form LocationRatingTutorialForm\n");
            client.Send("click OkButton");
            client.WaitFor("\\[<-\\] GetLobbyInfo: False");
            client.Screen("form TopForm\n  Text: \\d+\n  Text: \\d+\n");
            string after = Regex.Matches(client.Text, "OnMoneyChange: (\\d+), ").Last().Groups[1].Value;
            Assert.True(int.Parse(after) > int.Parse(before), before + " -> " + after);
            Assert.Contains("Text: " + after, client.Screen("form TopForm\n  Text: " + after + "\n"));
            lobby.WaitFor("Notify lobby about stop");

            Match exception = Regex.Match(client.Text, "Exception: .*\\n.*\\n.*");
            Assert.False(exception.Success, exception.Value);
        }
    }

    // Job 1, 3 and 6 in the other modes of SelectGameModeForm: two new guests pick the mode, are
    // matched into one instance, see the mode's battle screen and at the end the results, and come
    // back to the lobby with their rewards, the winner's diamond through the auth stand-in.
    [Theory]
    [InlineData("teammode", "TeammodeButton", "TeamMode", "TeamPanel: 0\n  TeamPanel: 0\n")]
    [InlineData("duelmode", "DuelButton", "DuelMode", "FirstScore: 1\\. (Alpha|Bravo):\n  YourScore: 2\\. (Alpha|Bravo):")]
    [InlineData("tournament", "TournamentButton", "Tournament", "RatingText: Tournament title\n|Text: 3\n  RatingText: \n")]
    public void TwoClientsPlayAMatchOfTheModeToItsEndAndGetTheirRewards(string mode, string button, string type, string battle)
    {
        using (Programs programs = new Programs())
        {
            Programs.Run[] clients = Players(programs, mode, 15, 2, out Programs.Run lobby, out Programs.Run auth);
            foreach (Programs.Run client in clients)
            {
                Join(client, button, type);
            }
            string port = Regex.Match(clients[0].WaitFor("EnterGameResult: 0, "), "EnterGameResult: 0, [^,]+, (\\d+)").Groups[1].Value;
            Assert.Contains("EnterGameResult: 0, 127.0.0.1, " + port + ", ", clients[1].WaitFor("EnterGameResult: 0, "));

            string[] before = new string[2];
            for (int i = 0; i < 2; i++)
            {
                clients[i].WaitFor("\\[->\\] UpdatePersonData");
                clients[i].Screen("form DailyQuestForm");
                clients[i].Send("click ContinueButton");
                clients[i].WaitFor("\\[->\\] PersonName: ViewID \\d+, " + (i == 0 ? "Bravo" : "Alpha") + ", ");
                clients[i].Screen("form LocationForm\n(.|\n)*(" + battle + ")");
                before[i] = Regex.Matches(clients[i].Text, "OnMoneyChange: (\\d+), ").Last().Groups[1].Value;
            }

            // Job 5: the statistic's time runs the header's timer down, and the rating position
            // (UpdateRating) is the rating bar's value.
            clients[0].WaitFor("\\[->\\] UpdateRating: 1, ");
            string first = Regex.Match(clients[0].Screen("RatingValue: 1\n"), "Text: 00:(\\d\\d)\n").Groups[1].Value;
            clients[0].Screen("Text: 00:(?!" + first + ")\\d\\d\n");

            // The end: the results name both players; back in the lobby the gold has grown.
            for (int i = 0; i < 2; i++)
            {
                clients[i].WaitFor("\\[->\\] SendStatistic: 0, ");
                Assert.Matches("Panel: Alpha(.|\n)*Panel: Bravo|Panel: Bravo(.|\n)*Panel: Alpha", clients[i].Screen("form LocationRatingForm\n"));
            }
            auth.WaitFor("Account [12]: reason 3, summ 1, diamonds \\d+");
            for (int i = 0; i < 2; i++)
            {
                clients[i].Screen("form LocationRatingTutorialForm\n");
                int changes = CountIn(clients[i].Text, "OnMoneyChange: ");
                clients[i].Send("click OkButton");
                clients[i].WaitFor("\\[<-\\] GetLobbyInfo: False");
                Stopwatch watch = Stopwatch.StartNew();
                while (CountIn(clients[i].Text, "OnMoneyChange: ") == changes && watch.Elapsed < Programs.Timeout)
                {
                    Thread.Sleep(200);
                }
                string after = Regex.Matches(clients[i].Text, "OnMoneyChange: (\\d+), ").Last().Groups[1].Value;
                Assert.True(int.Parse(after) > int.Parse(before[i]), before[i] + " -> " + after);
            }
            lobby.WaitFor("Notify lobby about stop");
        }
    }

    // Job 1 and 7 in Survival: a player waits in the survival queue until the group starts (the
    // lobby's group creation time, 5 s in the test's copy), enters, has the 60 s survival timer,
    // and is paid gold for each 10 s survived, shown on the battle screen.
    [Fact]
    public void ASurvivalPlayerEntersFromTheQueueAndIsPaidGoldForTheTimeSurvived()
    {
        using (Programs programs = new Programs())
        {
            string lobbyXml = Path.Combine(programs.ServerAssets, "cfg", "lobby.xml");
            File.WriteAllText(lobbyXml, Regex.Replace(File.ReadAllText(lobbyXml), "<groupCreationTime>\\d+<", "<groupCreationTime>5000<"));
            Programs.Run client = Players(programs, "survival", 600, 1, out _, out _)[0];
            Join(client, "SurvivalButton", "Survival");
            client.Screen("form StartGameForm\n(.|\n)*Text: Survival\n  personQueueCounter: 1\n");
            client.WaitFor("EnterGameResult: 0, ");
            client.WaitFor("\\[->\\] SurvivalGameTimer");
            client.WaitFor("\\[->\\] UpdatePersonData");
            client.Screen("form LocationForm\n(.|\n)*Text: 00:[45]\\d\n(.|\n)*GoldValue: 0\n");
            client.WaitFor("\\[->\\] SendStatistic: -1, 10, ");
            client.Screen("form LocationForm\n(.|\n)*GoldValue: 1\n");
        }
    }

    // Job 7 in a Tournament: leaving a running tournament match costs a life; with the last life
    // gone (one life in the test's tournament) the lobby lets the player in no more.
    [Fact]
    public void LeavingATournamentMatchCostsALifeAndWithoutLivesTheLobbyRefusesTheTournament()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run client = Players(programs, "tournament", 300, 1, out Programs.Run lobby, out _, "LiveCount=\"3\"", "LiveCount=\"1\"")[0];
            Join(client, "TournamentButton", "Tournament");
            client.WaitFor("\\[->\\] UpdatePersonData");
            client.Screen("form DailyQuestForm");
            client.Send("click ContinueButton");
            client.Screen("form LocationForm\n");
            Leave(client, "Alpha");
            client.Send("click TournamentButton");
            client.Screen("form MessageBoxForm\n  Text: Tournament title\n  Text: Tournament error life\n");
        }
    }

    // Job 3 and 5 after a battle is left: Alpha and Bravo leave their Duel and are matched into a
    // new one; the heroes of the left battle went with its map, so each lists the other once.
    [Fact]
    public void PlayersWhoLeftADuelSeeOnlyThePlayersOfTheirNextMatch()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run[] clients = Players(programs, "duelmode", 300, 2, out _, out _);
            string[] names = { "Alpha", "Bravo" };
            for (int match = 1; match <= 2; match++)
            {
                for (int i = 0; i < 2; i++)
                {
                    Join(clients[i], "DuelButton", "DuelMode");
                }
                for (int i = 0; i < 2; i++)
                {
                    // The other's hero of this match is named on the instance connection.
                    DailyTests.WaitCount(clients[i], "\\[->\\] PersonName: ViewID \\d+, " + names[1 - i] + ", ", match);
                    clients[i].Screen("form DailyQuestForm");
                    clients[i].Send("click ContinueButton");
                    string screen = clients[i].Screen("form LocationForm\n(.|\n)*contender " + names[1 - i] + ": ");
                    Assert.Equal(1, CountIn(screen, "contender " + names[1 - i] + ": "));
                }
                for (int i = 0; match == 1 && i < 2; i++)
                {
                    Leave(clients[i], names[i]);
                }
            }
        }
    }

    // Pause, Menu and the message box's Cancel leave the battle for the lobby, up to the mode menu.
    private static void Leave(Programs.Run client, string name)
    {
        client.Send("click Pause");
        client.Screen("form PauseForm\n");
        client.Send("click MenuButton");
        client.Screen("form MessageBoxForm\n");
        client.Send("click CancelButton");
        client.WaitFor("uLink_OnDisconnectedFromServer");
        client.WaitFor("\\[->\\] LobbyInfo: " + name + ", ");
        client.Screen("form DontForgetForm\n");
        client.Send("click NextButton");
        client.Screen("form SelectGameModeForm\n");
    }

    // New guests (Alpha, and Bravo for two) on the mode menu; the test's remote config makes the
    // mode a match of that many players and the given seconds, and the tournament's data may be
    // changed (text, replacement). A new person is searched into a Deathmatch at once; leaving
    // that queue and naming it again goes back to the menu.
    internal static Programs.Run[] Players(Programs programs, string mode, int seconds, int count, out Programs.Run lobby, out Programs.Run auth, params string[] tournament)
    {
        string data = programs.CopyData();
        string remote = Path.Combine(data, "remoteconfig.xml");
        File.WriteAllText(remote, Regex.Replace(File.ReadAllText(remote), "(<Type GameType=\"" + mode + "\") TimeSec=\"\\d+\" Members=\"\\d+\"",
            "$1 TimeSec=\"" + seconds + "\" EndPointTimeSec=\"5\" Members=\"" + count + "\""));
        if (tournament.Length > 0)
        {
            string file = Path.Combine(data, "tournament.xml");
            File.WriteAllText(file, File.ReadAllText(file).Replace(tournament[0], tournament[1]));
        }
        programs.MakeUpdate();
        lobby = programs.StartAuthAndLobby(out auth, data);
        string[] names = { "Alpha", "Bravo" };
        Programs.Run[] clients = names.Take(count).Select(n => programs.StartPlayerAs(n.ToLower(), "client")).ToArray();
        for (int i = 0; i < count; i++)
        {
            clients[i].WaitFor("Login ~ ShowLoginForm");
            clients[i].Send("click GuestButton");
            clients[i].WaitFor("\\[->\\] GetSignsResponse");
        }
        for (int i = 0; i < count; i++)
        {
            clients[i].Rename(names[i]);
            clients[i].WaitFor("\\[->\\] GroupInfo: GameId = \\d+, GameType = Deathmatch");
            clients[i].Send("click BackButton");
            clients[i].WaitFor("\\[<-\\] OnUnsubscribeGroup");
            clients[i].Screen("form CreatePersonForm\n");
            clients[i].Send("type InputField " + names[i]);
            clients[i].Send("click HugeButton");
            clients[i].Screen("form SelectGameModeForm\n");
        }
        return clients;
    }

    // The mode's button on the menu, then the group search's and the shop's Play (the tournament
    // asks to buy its ticket instead), up to the lobby's group.
    internal static void Join(Programs.Run client, string button, string type)
    {
        client.Send("click " + button);
        if (type == "Tournament")
        {
            client.Screen("form MessageBoxForm\n");
            client.Send("click OkButton");
        }
        else if (type != "Survival")
        {
            client.Screen("form LobbyGroupSearchForm\n");
            client.Send("click PlayButton");
            client.Screen("form LobbyStartGameShopForm\n");
            client.Send("click PlayButton");
        }
        else
        {
            client.Screen("form LobbySurvivalForm\n");
            client.Send("click PlayButton");
        }
        client.WaitFor("\\[->\\] GroupInfo: GameId = \\d+, GameType = " + type);
    }

    private static int CountIn(string text, string pattern)
    {
        return Regex.Matches(text, pattern).Count;
    }
}
