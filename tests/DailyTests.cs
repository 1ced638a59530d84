using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Assets.Scripts.CommonServerData;
using Xunit;

// The lobby-side jobs (daily login reward, daily quests, ranks, free awards and the
// ads stand-in behind them) from the client as a player plays them, and the rules they rest on.
public class DailyTests
{
    // Auth stand-in and lobby on free ports; the lobby's copy of lobby.xml allows the GM names
    // (RenamePersonRequest "bonusdate" moves the last daily bonus back a day).
    private static Programs.Run StartServers(Programs programs, string data = null)
    {
        string lobbyXml = Path.Combine(programs.ServerAssets, "cfg", "lobby.xml");
        File.WriteAllText(lobbyXml, File.ReadAllText(lobbyXml).Replace("<allowCheat>false</allowCheat>", "<allowCheat>true</allowCheat>"));
        programs.MakeUpdate();
        return programs.StartAuthAndLobby(out _, data);
    }

    // One entry of the same device as a guest, up to the lobby's answer.
    private static Programs.Run Enter(Programs programs)
    {
        Programs.Run client = programs.StartGuest();
        client.WaitFor("OnLobbyInfoRecieved");
        Thread.Sleep(500);
        return client;
    }

    // The screen after the typed lines (asked again every 2 s): the output from here on, once a
    // line matches the pattern.
    private static string Screen(Programs.Run client, string pattern, params string[] lines)
    {
        int from = client.Text.Split('\n').Length;
        foreach (string line in lines)
        {
            client.Send(line);
            Thread.Sleep(300);
        }
        client.Send("screen");
        Stopwatch watch = Stopwatch.StartNew();
        while (true)
        {
            string text = string.Join("\n", client.Text.Split('\n').Skip(from));
            if (Regex.IsMatch(text, pattern, RegexOptions.Multiline))
            {
                return text;
            }
            if (watch.Elapsed > Programs.Timeout)
            {
                throw new TimeoutException("no /" + pattern + "/ on the screen:\n" + text);
            }
            Thread.Sleep(200);
            if (watch.ElapsedMilliseconds % 2000 < 200)
            {
                // Asked again while a form is still on its way.
                client.Send("screen");
            }
        }
    }

    private static int LastGold(Programs.Run client)
    {
        return int.Parse(Regex.Matches(client.Text, "\\[->\\] OnMoneyChange: (\\d+),").Last().Groups[1].Value);
    }

    internal static void WaitCount(Programs.Run client, string pattern, int count)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (Regex.Matches(client.Text, pattern).Count < count)
        {
            Assert.True(watch.Elapsed < Programs.Timeout, "fewer than " + count + " /" + pattern + "/:\n" + client.Text);
            Thread.Sleep(200);
        }
    }

    [Fact]
    public void TheDailyRewardIsGrantedOnTheFirstEntryOfADayOnly()
    {
        using (Programs programs = new Programs())
        {
            StartServers(programs);

            // The day the login is made gives no daily reward (the first-day flag).
            Programs.Run client = Enter(programs);
            Assert.DoesNotContain("form LobbyDailyRewardForm", Screen(client, "^form CreatePersonForm"));
            client.Rename("Daily1");
            int gold = LastGold(client);
            // Back to the name form, where the GM name makes the last bonus a day old.
            Screen(client, "^form ", "click BackButton", "type InputField bonusdate", "click HugeButton");
            WaitCount(client, "RenamePersonAnswer: 0", 2);
            client.Quit();

            // The next entry grants day 1 (100 gold) and shows the calendar.
            client = Enter(programs);
            string screen = Screen(client, "^  rewardText: 1$");
            Assert.Contains("form LobbyDailyRewardForm", screen);
            Assert.Matches("DayText: Today\\n  Title: [^\\n]*\\n  rewardText: 100\\n", screen);
            Assert.Matches("DayText: Tomorrow\\n  Title: [^\\n]*\\n  rewardText: 200\\n", screen);
            Assert.Equal(gold + 100, LastGold(client));
            // Continue closes it.
            screen = Screen(client, "^form LobbyMenuForm", "click ContinueButton");
            Assert.DoesNotContain("form LobbyDailyRewardForm", screen);
            client.Quit();

            // A second entry the same day grants nothing.
            client = Enter(programs);
            screen = Screen(client, "^form LobbyMenuForm");
            Assert.DoesNotContain("form LobbyDailyRewardForm", screen);
            Assert.Equal(gold + 100, LastGold(client));
            client.Quit();
        }
    }

    [Fact]
    public void TheNewPlayerRewardIsOfferedAfterTheFirstMatchAndCreditedOnce()
    {
        using (Programs programs = new Programs())
        {
            // The test's copy of the auth stand-in's data: a Deathmatch of three and 20 s.
            string data = programs.CopyData("TimeSec=\"20\" EndPointTimeSec=\"10\" Members=\"3\"");
            programs.MakeUpdate();
            programs.StartAuthAndLobby(out _, data);

            // A new person is queued for a Deathmatch at once; two bots fill it.
            Programs.Run client = Enter(programs);
            client.Rename("NewP");
            client.WaitFor("\\[->\\] GroupInfo: GameId = \\d+, GameType = Deathmatch");
            programs.StartPlayerAs("bot1", "bot");
            programs.StartPlayerAs("bot2", "bot");
            client.WaitFor("\\[->\\] SendStatistic: 0, ");
            Screen(client, "^form LocationRatingTutorialForm");
            client.Send("click OkButton");
            client.WaitFor("\\[<-\\] GetLobbyInfo: False");
            Screen(client, "^form LobbyRewardForm");
            int gold = LastGold(client);

            // Under the match's reward form: the first game's prize (remoteconfig Game1Rewards).
            string screen = Screen(client, "^form DontForgetForm", "click ContinueButton");
            Assert.Contains("CountText: 300", screen);
            Screen(client, "^form LobbyGroupSearchForm", "click NextButton");
            WaitCount(client, "\\[->\\] OnMoneyChange: " + (gold + 300) + ",", 1);
            Thread.Sleep(1000);
            Assert.Equal(gold + 300, LastGold(client));
            Assert.DoesNotContain("form DontForgetForm", Screen(client, "^form "));
            client.Quit();
        }
    }

    [Fact]
    public void TheDailyQuestFormListsTheLoginsQuestsFromQuestXml()
    {
        using (Programs programs = new Programs())
        {
            StartServers(programs);
            Programs.Run client = Enter(programs);
            client.Rename("Quest1");
            client.Quit();

            client = Enter(programs);
            string screen = Screen(client, "Description: Finish first", "click PlayButton", "click DailyQuestButton/Body");
            client.WaitFor("\\[->\\] DailyQuestAnswer");
            Assert.Contains("form DailyQuestForm", screen);
            // One quest of each tier of stubs/AuthServer/data/quest.xml, with its parameters.
            Assert.Matches("Title: Daily quest easy\\n  Description: Kill 5 enemies in Deathmatch\\n  progressText: Daily quest uncomplete\\n  rewardText: 100", screen);
            Assert.Matches("Title: Daily quest hard\\n  Description: Win 2 team matches\\n  progressText: Daily quest uncomplete\\n  rewardText: 300", screen);
            Assert.Matches("Title: Daily quest impossible\\n  Description: Finish first in Deathmatch", screen);
            Assert.Matches("Timer: 2[34] : ", screen);
            client.Quit();
        }
    }

    [Fact]
    public void TheRankFormShowsTheRanksWithTheirStars()
    {
        using (Programs programs = new Programs())
        {
            StartServers(programs);
            Programs.Run client = Enter(programs);
            client.WaitFor("\\[->\\] RankListResponse");
            client.Rename("Rank1");
            client.Quit();

            client = Enter(programs);
            string screen = Screen(client, "^form LobbyRankForm", "click RankButton/Body");
            Assert.Matches("Title: Rank 2\\n  RankBodyText: Rank 2, star: 1\\n", screen);
            Assert.Matches("Title: Rank 11\\n  RankBodyText: Rank 11, stars: 2\\n", screen);
            Assert.Equal(29, Regex.Matches(screen, "RankBodyText: ").Count);
            Assert.DoesNotContain("!_", screen);
            client.Quit();
        }
    }

    [Fact]
    public void FreeAwardsShowTheGamesNetworkAndTheAdButtonsFindNoAd()
    {
        using (Programs programs = new Programs())
        {
            // A network of the game mode with no reward button is sent too.
            string data = programs.CopyData();
            string prizes = Path.Combine(data, "sicialprizes.xml");
            File.WriteAllText(prizes, File.ReadAllText(prizes)
                .Replace("  <GameMod", "  <SocialNetwork Id=\"3\" Name=\"twitter\" Title=\"Twitter\" ExternMode=\"twitter\"/>\n  <GameMod")
                .Replace("getthegun,facebook", "getthegun,facebook,twitter"));
            StartServers(programs, data);
            Programs.Run client = Enter(programs);
            client.Rename("Free1");
            client.Quit();

            client = Enter(programs);
            int gold = LastGold(client);
            string screen = Screen(client, "FreeAwardForm/AdvertisementButton", "click FreeButton");
            client.WaitFor("\\[->\\] FreeAwardsAnswer");
            Assert.Contains("form FreeAwardForm", screen);
            Assert.Contains("Text: Game network", screen);
            Assert.Contains("FreeAwardForm/FreeEmeraldsButton: on", screen);

            // The offer wall and the video go to the Fyber stand-in, which has neither: the form
            // stays, nothing is credited, and the offer wall's gate opens again.
            screen = Screen(client, "^form FreeAwardForm", "click GetEmeraldsButton", "click AdvertisementButton", "click WatchButton");
            client.WaitFor("Fyber ~ DisplayOffer = True");
            client.WaitFor("Fyber ~ OnMBEResultReceived: ERROR");
            client.WaitFor("Fyber ~ DisplayVideoOffer = True");
            client.WaitFor("Fyber ~ OnSPBrandEngageResponseReceived: offersAvailable = False");
            // No offer opens the video's gate again too, so a second try asks once more.
            Assert.Contains("Fyber ~ DisplayVideoOffer = True", Screen(client, "Fyber ~ DisplayVideoOffer", "click WatchButton"));
            Assert.Contains("FreeAwardForm/AdvertisementButton: on", screen);
            Assert.Equal(gold, LastGold(client));
            client.Quit();
        }
    }

    // A Deathmatch of one, `seconds` long, in the test's copy of the auth stand-in's data (the
    // remote config further changed by `change`): a new person is queued for it at once, plays it
    // alone (`during` on the battle screen) and so finishes first; returns back in the lobby.
    private static Programs.Run PlayAlone(Programs programs, string name, int seconds, Func<string, string> change, Action<Programs.Run> during, out Programs.Run auth)
    {
        string data = programs.CopyData();
        string remote = Path.Combine(data, "remoteconfig.xml");
        File.WriteAllText(remote, change(Regex.Replace(File.ReadAllText(remote), "<Type GameType=\"deathmatch\"[^>]*/>",
            "<Type GameType=\"deathmatch\" TimeSec=\"" + seconds + "\" EndPointTimeSec=\"10\" Members=\"1\"/>")));
        programs.MakeUpdate();
        programs.StartAuthAndLobby(out auth, data, "--verbose");

        Programs.Run client = Enter(programs);
        client.Rename(name);
        client.WaitFor("\\[->\\] UpdatePersonData");
        Screen(client, "^form DailyQuestForm");
        Screen(client, "^form LocationForm", "click ContinueButton");
        during(client);
        client.WaitFor("\\[->\\] SendStatistic: 0, ");
        Screen(client, "^form LocationRatingTutorialForm");
        client.Send("click OkButton");
        client.WaitFor("\\[<-\\] GetLobbyInfo: False");
        return client;
    }

    [Fact]
    public void AQuestDoneInAMatchShowsAsCompleteInTheDailyQuestForm()
    {
        using (Programs programs = new Programs())
        {
            // Alone in the Deathmatch, the person finishes first: quest.xml's "Finish first in
            // Deathmatch" is done on the instance, which tells the client and the lobby (QuestSync).
            Programs.Run client = PlayAlone(programs, "Quest3", 10, r => r, c => { }, out _);
            client.WaitFor("\\[->\\] DailyQuestNotificationReceived");
            client.Quit();

            client = Enter(programs);
            string screen = Screen(client, "Description: Finish first", "click PlayButton", "click DailyQuestButton/Body");
            Assert.Matches("Description: Finish first in Deathmatch\\n  progressText: Daily quest complete\\n", screen);
            Assert.Matches("Description: Kill 5 enemies in Deathmatch\\n  progressText: Daily quest uncomplete\\n", screen);
            client.Quit();
        }
    }

    [Fact]
    public void AnAchievementDoneInAMatchIsCreditedAndShownDoneInTheAchievementsForm()
    {
        using (Programs programs = new Programs())
        {
            // The winner of the match gets shooter.xml's FirstVictory (100 gold) on top of the
            // first place's 100 gold; the instance syncs it to the lobby (AchievementSync).
            Programs.Run client = PlayAlone(programs, "Ach4", 10, r => r, c => { }, out _);
            int start = int.Parse(Regex.Match(client.Text, "\\[->\\] OnMoneyChange: (\\d+),").Groups[1].Value);
            client.WaitFor("\\[->\\] OnMoneyChange: " + (start + 200) + ",");
            Assert.Equal(start + 200, LastGold(client));
            client.Quit();

            // The achievements form lists shooter.xml's thirteen; one of them is done (no mask left).
            client = Enter(programs);
            string screen = Screen(client, "AchievementFrame\\(Clone\\)/GreenMask: fill", "click AchievementsButton/Body");
            Assert.Contains("form LobbyAchievementsForm", screen);
            Assert.Equal(13, Regex.Matches(screen, "\\n  RewardText: ").Count);
            Assert.Contains("Title: FirstVictory\n  BodyText: FirstVictory.\n", screen);
            Assert.Single(Regex.Matches(screen, "AchievementFrame\\(Clone\\)/GreenMask: fill 0\\.00"));
            client.Quit();
        }
    }

    // The person that played today's match alone is first in the day's rating;
    // once the client pings the lobby again (the login ping "LP" of game type Lobby, 4), the
    // operator closes the day's rating at the auth stand-in ("RA"), and the lobby gives the
    // person Raiting1 (300 gold in shooter.xml) and tells the client in the lobby of it.
    [Fact]
    public void TheFirstOfTheDaysRatingGetsItsAchievementWhenTheDaysRatingCloses()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run client = PlayAlone(programs, "Top5", 10, r => r, c => { }, out Programs.Run auth);
            client.WaitFor("\\[->\\] UpdateRating: 1, ");
            int start = int.Parse(Regex.Match(client.Text, "\\[->\\] OnMoneyChange: (\\d+),").Groups[1].Value);
            client.WaitFor("\\[->\\] OnMoneyChange: " + (start + 200) + ",");
            WaitCount(auth, "lobby -> ASLP \\d+\\|4\\b", Regex.Matches(auth.Text, "lobby -> ASLP \\d+\\|4\\b").Count + 1);
            auth.Send("close day");
            client.WaitFor("\\[->\\] UpdateAchievementLobby: 4, ");
            client.WaitFor("Achieve ~ Send: id = 4, title = Raiting1,");
            client.WaitFor("\\[->\\] OnMoneyChange: " + (start + 500) + ",");
            client.Quit();
        }
    }

    [Fact]
    public void TheTournamentFormShowsItsPrizesAndWhenItStartsSellsTheTicketAndJoins()
    {
        using (Programs programs = new Programs())
        {
            string data = programs.CopyData();
            programs.MakeUpdate();
            programs.StartAuthAndLobby(out Programs.Run auth, data, "--verbose");
            Programs.Run client = Enter(programs);
            client.Rename("Tour8");
            client.Quit();

            // tournament.xml (pushed by the auth stand-in when it changes) now starts in 20 s.
            client = Enter(programs);
            int diamonds = int.Parse(Regex.Matches(client.Text, "\\[->\\] OnMoneyChange: \\d+, (\\d+)").Last().Groups[1].Value);
            string tournament = Path.Combine(data, "tournament.xml");
            string xml = File.ReadAllText(tournament);
            File.WriteAllText(tournament, Regex.Replace(xml, "Begin=\"[^\"]*\"", "Begin=\"" + DateTime.Now.AddSeconds(20).ToString("yyyy-dd-MM HH:mm:ss") + "\""));
            WaitCount(auth, "Tournament state 1", 1);

            string screen = Screen(client, "TournamentButton: Tournament timer till start", "click PlayButton");
            screen = Screen(client, "MinRankValueText: ", "click TournamentButton");
            client.WaitFor("\\[->\\] TournamentItemsAnswer");
            Assert.Contains("form LobbyTournamentForm", screen);
            Assert.Matches("CountText: 1000\\n  PlaceText: Tournament first place\\n", screen);
            Assert.Contains("StartText: Tournament start", screen);
            Assert.Contains("LivesLimitValueText: 3", screen);
            Assert.Contains("CostValueText: 5", screen);

            // At the start the form asks to buy the ticket; Continue buys it for 5 diamonds and
            // joins the tournament's group.
            screen = Screen(client, "^form MessageBoxForm");
            Assert.Contains("Text: Tournament question emerald", screen);
            client.Send("click OkButton");
            client.WaitFor("\\[->\\] BuyItemAnswer: 0, 323");
            client.WaitFor("\\[->\\] OnMoneyChange: \\d+, " + (diamonds - 5) + "$");
            client.WaitFor("\\[->\\] GroupInfo: GameId = \\d+, GameType = Tournament");

            // The lobby reports the state to the auth stand-in ("TS"), and at the end asks for
            // the results ("TR").
            File.WriteAllText(tournament, Regex.Replace(File.ReadAllText(tournament), "End=\"[^\"]*\"", "End=\"" + DateTime.Now.AddSeconds(2).ToString("yyyy-dd-MM HH:mm:ss") + "\""));
            auth.WaitFor("Tournament state 3");
            auth.WaitFor("lobby -> TRTR .*RT\\|TR");
            client.Quit();
        }
    }

    // Alpha plays a tournament match (15 s), so the auth stand-in has it first in
    // the tournament's rating, and leaves the game; the tournament ends more than the lobby's
    // online window (10 s) later, and the results' first place is paid tournament.xml's prizes
    // (1000 gold, 5 emeralds) at Alpha's next entry.
    [Fact]
    public void TheTournamentsFirstPlaceGetsItsPrizesAtItsNextEntry()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run client = BattleTests.Players(programs, "tournament", 15, 1, out _, out Programs.Run auth)[0];
            BattleTests.Join(client, "TournamentButton", "Tournament");
            client.WaitFor("\\[->\\] UpdatePersonData");
            client.Screen("form DailyQuestForm");
            client.Send("click ContinueButton");
            client.WaitFor("\\[->\\] SendStatistic: 0, ");
            client.Screen("form LocationRatingTutorialForm\n");
            int changes = Regex.Matches(client.Text, "OnMoneyChange: ").Count;
            client.Send("click OkButton");
            client.WaitFor("\\[<-\\] GetLobbyInfo: False");
            WaitCount(client, "OnMoneyChange: ", changes + 1);
            int gold = LastGold(client);
            client.Quit();

            string tournament = Path.Combine(programs.Root, "data", "tournament.xml");
            File.WriteAllText(tournament, Regex.Replace(File.ReadAllText(tournament), "End=\"[^\"]*\"", "End=\"" + DateTime.Now.AddSeconds(12).ToString("yyyy-dd-MM HH:mm:ss") + "\""));
            auth.WaitFor("Tournament state 3");
            client = programs.StartPlayerAs("alpha", "client");
            client.WaitFor("Login ~ ShowLoginForm");
            client.Send("click GuestButton");
            client.WaitFor("\\[->\\] OnMoneyChange: " + (gold + 1000) + ", ");
            auth.WaitFor("Account \\d+: reason 4, summ 5, ");
            client.Quit();
        }
    }

    [Fact]
    public void TheSurvivalFormShowsTheBestTimeAndGoldAndPlayQueuesThePerson()
    {
        using (Programs programs = new Programs())
        {
            StartServers(programs);
            Programs.Run client = Enter(programs);
            client.Rename("Surv9");
            client.Quit();

            client = Enter(programs);
            string screen = Screen(client, "personQueueCounter: ", "click PlayButton", "click SurvivalButton");
            client.WaitFor("\\[->\\] SurvivalInfoAnswer");
            Assert.Contains("form LobbySurvivalForm", screen);
            Assert.Contains("TimeValueText: 00:00:00", screen);
            Assert.Contains("GoldWinValueText: 0", screen);
            Assert.Contains("personQueueCounter: 0", screen);

            // Play queues the person: the survival queue now counts one.
            screen = Screen(client, "personQueueCounter: 1", "click LobbySurvivalForm/MyPerson/Panel/PlayButton");
            client.WaitFor("\\[->\\] GroupInfo: GameId = \\d+, GameType = Survival");
            Assert.Contains("form StartGameForm\n  Text: Survival", screen);
            client.Quit();
        }
    }

    [Fact]
    public void AfterEnoughMatchesTheLobbyAsksForARatingAndYesSendsAppRated()
    {
        using (Programs programs = new Programs())
        {
            // The remote config's DisplayPraisedNum: asked after the first match.
            Programs.Run client = PlayAlone(programs, "Rate10", 10,
                r => r.Replace("<RemoteXmlConfig ", "<RemoteXmlConfig DisplayPraisedNum=\"1\" "), c => { }, out _);
            client.WaitFor("\\[->\\] RateApp$");
            Screen(client, "^form RateAppForm");
            client.Send("click ButtonYes");
            client.WaitFor("\\[<-\\] AppRated");
            client.WaitFor("rate app page opened");
            Assert.DoesNotContain("form RateAppForm", Screen(client, "^form DontForgetForm"));
            client.Quit();
        }
    }

    [Fact]
    public void TheBattleTutorialStartsAtTheSavedStepAndTheSessionIsSavedWithTheSettings()
    {
        using (Programs programs = new Programs())
        {
            // A new login's settings are empty: its first match starts the hints at the first
            // step; the left stick pushed up passes it (the next hint's text waits for the
            // panel's fade animation, the engine's part), and the step is saved (SettingsSave
            // through the instance) with the first session over; they come back with the lobby's
            // settings. The stick held back and a jump pass the next two steps; at the fourth, Aim,
            // a pause and resume show its hint over the look pad.
            Programs.Run client = PlayAlone(programs, "Tut11", 20, r => r, c =>
            {
                Screen(c, "left stick.*up to run forward");
                c.Send("touch JoystickLeft 0 100");
                Screen(c, "hero \\w+: .* Run True X 0.00 Y 1.00");
                c.Send("touch JoystickLeft 0 -100");
                Screen(c, "hero \\w+: .* Y -1.00");
                c.Send("touch JoystickJump");
                c.Send("untouch JoystickJump");
                Screen(c, "hero \\w+: .* Jump");
                Screen(c, "right side of the screen.*to look around", "click Pause", "click ResumeButton");
            }, out _);
            Assert.Equal("[->] SettingsGet: ", Regex.Match(client.Text, "\\[->\\] SettingsGet: .*").Value);
            WaitCount(client, "\\[->\\] SettingsGet: ", 2);
            string settings = Regex.Matches(client.Text, "\\[->\\] SettingsGet: .*").Last().Value;
            Assert.Contains("\"isFirstGameSession\":false", settings);
            Assert.Contains("\"tutorialStage\":4", settings);
            client.Quit();
        }
    }

    [Fact]
    public void ATournamentTicketGivesEveryPersonTheLivesAndIsSoldOncePerTournament()
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<Root><TournamentTicket Id=\"323\" ItemType=\"tournamentticket\" DiamondPrice=\"5\"/>"
            + "<Turnament TournamentId=\"7\" Begin=\"" + DateTime.Now.AddDays(-1).ToString("yyyy-dd-MM HH:mm:ss")
            + "\" End=\"" + DateTime.Now.AddDays(1).ToString("yyyy-dd-MM HH:mm:ss") + "\" LiveCount=\"3\" PersonRank=\"1\"/></Root>");
        ItemTournamentTicket ticket = new ItemTournamentTicket(doc.DocumentElement["TournamentTicket"]);
        TournamentInfo.Fill(null, doc.DocumentElement);
        Assert.Equal(TournamentState.Run, TournamentInfo.GetState());
        // No price in tournament.xml: the ticket is free, which the lobby buys on its own.
        Assert.True(ticket.GoldPrice <= 0 && ticket.DiamondPrice <= 0);
        Assert.False(TournamentInfo.IsTimeError());

        LobbyLogin login = new LobbyLogin(true);
        login.GetNewLoginTournamentInfo();
        Assert.True(ticket.CanBuyItem(null, login, null, out Errors err), err.ToString());
        Assert.True(ticket.OnBuyItem(login, null, null));
        Assert.True(login.loginTournamentInfo.BuyTicket);
        Assert.All(login.persons.Keys, type => Assert.Equal(3, login.loginTournamentInfo.GetLifes(type)));
        Assert.False(ticket.CanBuyItem(null, login, null, out err));
    }

    private static readonly string RepoRoot = typeof(Programs).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "RepoRoot").Value;

    private static ServerDataCollections RemoteData()
    {
        AppConfig cfg = new AppConfig();
        ServerDataCollections data = new ServerDataCollections(cfg, new GameEventManager());
        XmlDocument doc = new XmlDocument();
        doc.Load(Path.Combine(RepoRoot, "stubs", "AuthServer", "data", "remoteconfig.xml"));
        data.InitRemoteConfig(doc.DocumentElement);
        return data;
    }

    [Fact]
    public void ADailyBonusIsDueOncePerCalendarDayAndTheChainStartsAgainAfterTheLastDay()
    {
        ServerDataCollections data = RemoteData();
        Assert.Equal(3, data.TotalDailyBonusCount);

        // A new login gets nothing on the day it is made.
        LobbyLogin login = new LobbyLogin(true);
        Assert.Equal(-1, login.GetAvailableBonus(data));

        // Next day (the GM "bonusdate" moves the last claim back a day): day 0, 100 gold, and
        // nothing more that day.
        login.MoveBonusDate();
        Assert.Equal(0, login.AddPersonBonus(data));
        Assert.Equal(100, login.Gold);
        Assert.Equal(-1, login.AddPersonBonus(data));
        Assert.Equal(100, login.Gold);

        // Two days later the chain skips ahead by two; past the last day it starts again at 0.
        login.MoveBonusDate();
        login.MoveBonusDate();
        Assert.Equal(2, login.GetAvailableBonus(data));
        login.MoveBonusDate();
        Assert.Equal(0, login.GetAvailableBonus(data));
        // The day after a claim gives the following day's bonus (200 gold).
        Assert.Equal(0, login.AddPersonBonus(data));
        login.MoveBonusDate();
        Assert.Equal(1, login.AddPersonBonus(data));
        Assert.Equal(100 + 100 + 200, login.Gold);
    }

    [Fact]
    public void QuestsAreRenewedOnceMoreThanADayHasPassedKeepingTheTimeOfDay()
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(Path.Combine(RepoRoot, "stubs", "AuthServer", "data", "quest.xml"));
        QuestBuilder.instance.LoadXML(doc.DocumentElement["Quests"]);
        LobbyLogin.serverDataCollection = new ServerDataCollections(new AppConfig(), new GameEventManager());

        LobbyLogin login = new LobbyLogin(false);
        login.CheckQuest();
        Assert.Equal(new[] { 1, 2, 3 }, login.quests.quests.Select(q => q.Id));
        LoginQuestCollection first = login.quests;

        // Within the day the set stays.
        first.CreateTime = DateTime.Now.AddHours(-23);
        login.CheckQuest();
        Assert.Same(first, login.quests);

        // After it a new set starts, dated whole days on from the old one.
        DateTime old = DateTime.Now.AddHours(-50);
        first.CreateTime = old;
        login.CheckQuest();
        Assert.NotSame(first, login.quests);
        Assert.Equal(old.AddDays(2), login.quests.CreateTime);
        Assert.Equal(3, login.quests.quests.Count);
    }

    [Fact]
    public void TheRankListHasTheRankAndStarsThatTheRankFormGivesEachSkill()
    {
        ServerDataCollections data = RemoteData();
        RankList list = data.GetRankList();
        // LobbyRankForm shows skills 2..30: title rank (id - 2) / 3 + 2, stars by (id - 1) % 3.
        for (int id = 2; id <= 30; id++)
        {
            RankInfo info = list.Ranks.Single(r => r.Id == id);
            Assert.Equal((id - 2) / 3 + 2, info.Rank);
            Assert.Equal((id - 2) % 3 + 1, info.Stars);
        }
        // The person's place follows the XP along the chain.
        Assert.Equal(1 + 100, data.TotalXPForSkill(2));
        Assert.Equal(1 + 100 + 300, data.TotalXPForSkill(3));
    }
}
