using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// A client kills another through the programs: two new guests, Killer (a machine gunner, picked with the hero arrows) and Victim, are
// matched; Killer turns to Victim with the look pad, from the positions and headings `screen`
// prints, and holds the right stick until the instance reports the kill.
public class KillTests
{
    // The killer's side: the kill reaches the killer (OnKillEnemy, KillNotification,
    // ChangeMedal with the medal count, the kill text on LocationForm) and the victim's RespawnForm
    // names the killer.
    [Fact]
    public void TheKillerIsToldOfTheKillAndTheVictimsRespawnFormNamesHim()
    {
        using (Programs programs = new Programs())
        {
            Match(programs, "deathmatch", 300, out Programs.Run killer, out Programs.Run victim, out _);
            Kill(killer);
            killer.WaitFor("\\[->\\] OnKillEnemy");
            killer.WaitFor("\\[->\\] ChangeMedal");
            Assert.DoesNotContain("RPC ChangeMedal with 1 arguments has no receiver", killer.Text);
            killer.Screen("form LocationForm\n(.|\n)*  FirstScoreValue: 1\n(.|\n)*  KillText: Kill text\n");
            victim.WaitFor("\\[->\\] NotifyPersonAboutDeath: OrdinaryDeath, \\d+, Killer, 1, 1110, ");
            victim.Screen("form RespawnForm\n(.|\n)*  Text: Respawn killed by Killer\n");
        }
    }

    // The first kill completes the FirstBlood achievement (OnAchievementComplete:
    // the achievement panel with its title) and counts for the daily kill quest (its panel with
    // the progress) on the killer's LocationForm.
    [Fact]
    public void TheFirstKillShowsTheAchievementAndTheDailyQuestPanels()
    {
        using (Programs programs = new Programs())
        {
            Match(programs, "deathmatch", 300, out Programs.Run killer, out _, out _);
            Kill(killer);
            killer.WaitFor("\\[->\\] DailyQuestNotificationReceived");
            killer.WaitFor("Achieve ~ Send: id = 1, title = FirstBlood");
            killer.Screen("form LocationForm\n(.|\n)*  Text: Achievement complete FirstBlood\n(.|\n)*  Description: Kill 5 enemies in Deathmatch\n  progressText: Daily quest complete 20%\n");
        }
    }

    // A kill earns a medal (a kill in a band of the match time,
    // StandertGameTypeManager.OnKillTarget); after the match (25 s in the test's data) the reward
    // form leads to MinigameForm: a slot draws its prize (MinigameGetInfo -> MinigameResponse), the
    // next try is bought for diamonds (332) and drawn, and leaving sends MinigameFinished.
    [Fact]
    public void AMedalFromAKillOpensTheMinigameAfterTheMatch()
    {
        using (Programs programs = new Programs())
        {
            Match(programs, "deathmatch", 25, out Programs.Run killer, out _, out _);
            Kill(killer);
            killer.WaitFor("\\[->\\] ChangeMedal");
            killer.WaitFor("\\[->\\] SendStatistic: 0, ");
            killer.Screen("form LocationRatingTutorialForm\n");
            killer.Send("click OkButton");
            killer.Screen("form LobbyRewardForm\n");
            killer.Send("click ContinueButton");
            killer.WaitFor("\\[->\\] MinigameResponse");
            killer.Screen("form MinigameForm\n");
            killer.Send("click 4/redButton");
            killer.Screen("form MinigameForm\n  BuyDORRENIXButton: Minigame buy\n  BuyDORRENIXButton: Minigame now for 2\n(  rewardText: \n){4}  rewardText: (1|50)\n");
            int diamonds = int.Parse(Regex.Match(killer.Screen("form TopForm\n"), "form TopForm\n  Text: \\d+\n  Text: (\\d+)\n").Groups[1].Value);
            killer.Send("click BuyDORRENIXButton");
            killer.WaitFor("\\[->\\] BuyItemAnswer: 0, 332$");
            killer.Screen("form TopForm\n  Text: \\d+\n  Text: " + (diamonds - 2) + "\n");
            killer.Send("click 0/redButton");
            killer.Screen("form MinigameForm\n(  BuyDORRENIXButton: .*\n)*  rewardText: (1|50)\n");
            killer.Send("click ToMenu");
            killer.WaitFor("\\[<-\\] MinigameFinished");
        }
    }

    // In Survival, a kill sets the killer's survival timer back to a full minute
    // (SurvivalManager.OnKillTarget sends SurvivalGameTimer again) and the victim, who has no
    // resurrection in Survival, is back in the lobby.
    [Fact]
    public void ASurvivalKillResetsTheKillersTimerAndSendsTheVictimToTheLobby()
    {
        using (Programs programs = new Programs())
        {
            Match(programs, "survival", 600, out Programs.Run killer, out Programs.Run victim, out _);
            int seconds = 60;
            WaitUntil(() => (seconds = Timer(killer.Screen("form LocationForm\n(.|\n)*  Text: \\d\\d:\\d\\d\n"))) < 57);
            Kill(killer);
            WaitUntil(() => Regex.Matches(killer.Text, "\\[->\\] SurvivalGameTimer").Count == 2);
            Stopwatch watch = Stopwatch.StartNew();
            int after;
            while ((after = Timer(killer.Screen("form LocationForm\n(.|\n)*  Text: \\d\\d:\\d\\d\n"))) <= seconds)
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "the timer stayed at " + after + " s after the kill at " + seconds + " s");
            }
            victim.WaitFor("\\[->\\] NotifyPersonAboutDeath: OrdinaryDeath, ");
            victim.WaitFor("\\[->\\] LobbyInfo: Victim, ");
        }
    }

    // In a Tournament (one life in the test's tournament): the death tells the
    // victim that no life is left, the instance resurrects it no more (CanResurrect), and the
    // victim's RespawnForm takes it back to the lobby at the end of its countdown.
    [Fact]
    public void ADeathOnTheLastTournamentLifeSendsTheVictimToTheLobby()
    {
        using (Programs programs = new Programs())
        {
            Match(programs, "tournament", 300, out Programs.Run killer, out Programs.Run victim, out _);
            Kill(killer);
            victim.WaitFor("\\[->\\] NotifyPersonAboutDeath: OrdinaryDeath, \\d+, Killer, 1, 1110, 0\\b");
            victim.Screen("form RespawnForm\n");
            victim.WaitFor("\\[->\\] LobbyInfo: Victim, ");
            Assert.DoesNotContain("NotifyPersonAboutResurrect", victim.Text);
        }
    }

    // Killer turns to Victim with the look pad held (the turn per pixel rests on the frame time,
    // so it is measured again each step) and holds the right stick up to the kill.
    private static void Kill(Programs.Run killer)
    {
        float x = 0f;
        for (int i = 0; i < 12; i++)
        {
            string screen = killer.Screen("hero \\w+: at (.|\n)*contender Victim: at ");
            Match hero = Regex.Match(screen, "hero \\w+: at (\\S+) \\S+ (\\S+) heading (\\d+)");
            Match victim = Regex.Match(screen, "contender Victim: at (\\S+) \\S+ (\\S+) ");
            double want = Math.Atan2(Number(victim, 1) - Number(hero, 1), Number(victim, 2) - Number(hero, 2)) * 180.0 / Math.PI;
            double turn = ((want - Number(hero, 3)) % 360.0 + 540.0) % 360.0 - 180.0;
            if (Math.Abs(turn) < 4.0)
            {
                break;
            }
            x += (float)(turn / 1.2);
            killer.Send("touch TouchPad " + Math.Round(x).ToString(CultureInfo.InvariantCulture) + " 0");
            Thread.Sleep(500);
        }
        killer.Send("touch JoystickRight");
        killer.WaitFor("\\[->\\] KillNotification: True, 1, 1");
        killer.Send("untouch JoystickRight");
    }

    private static double Number(Match match, int group)
    {
        return double.Parse(match.Groups[group].Value, CultureInfo.InvariantCulture);
    }

    // The LocationForm timer's mm:ss in seconds.
    private static int Timer(string screen)
    {
        Match m = Regex.Match(screen, "\n  Text: (\\d\\d):(\\d\\d)\n");
        return int.Parse(m.Groups[1].Value) * 60 + int.Parse(m.Groups[2].Value);
    }

    // Two new guests in the mode of the test's data (the mode's time, two members, one tournament
    // life, open to a join up to its end; a group starts 5 s after it was made): Killer, a
    // machine gunner (the hero arrows on the name form), and Victim, each on its LocationForm. A
    // mode other than Deathmatch is chosen from the game mode menu after the first name form's
    // Deathmatch queue is left.
    private static void Match(Programs programs, string mode, int seconds, out Programs.Run killer, out Programs.Run victim, out Programs.Run lobby)
    {
        string data = programs.CopyData();
        string lobbyXml = Path.Combine(programs.ServerAssets, "cfg", "lobby.xml");
        File.WriteAllText(lobbyXml, Regex.Replace(File.ReadAllText(lobbyXml), "<groupCreationTime>\\d+<", "<groupCreationTime>5000<"));
        string tournament = Path.Combine(data, "tournament.xml");
        File.WriteAllText(tournament, File.ReadAllText(tournament).Replace("LiveCount=\"3\"", "LiveCount=\"1\""));
        string file = Path.Combine(data, "remoteconfig.xml");
        File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), "<Type GameType=\"" + mode + "\" TimeSec=\"\\d+\" Members=\"\\d+\"", "<Type GameType=\"" + mode + "\" TimeSec=\"" + seconds + "\" EndPointTimeSec=\"0\" Members=\"2\"").Replace("EndPointNoobTimeSec=\"180\"", "EndPointNoobTimeSec=\"0\""));
        programs.MakeUpdate();
        lobby = programs.StartAuthAndLobby(out _, data);
        Programs.Run[] clients = programs.StartGuests("killer", "victim");
        killer = clients[0];
        victim = clients[1];
        for (int i = 0; !Regex.IsMatch(killer.Screen("ProfessionText: "), "ProfessionText: Profession: Machinegunner\n"); i++)
        {
            Assert.True(i < 6, "no machine gunner on the hero arrows");
            Programs.Run gunner = killer;
            int answers = Regex.Matches(gunner.Text, "SelectPersonReceived: 0").Count;
            gunner.Send("click RightArrow");
            WaitUntil(() => Regex.Matches(gunner.Text, "SelectPersonReceived: 0").Count > answers);
        }
        Programs.Run[] order = { victim, killer };
        if (mode != "deathmatch")
        {
            foreach (Programs.Run client in order)
            {
                string name = client == killer ? "Killer" : "Victim";
                client.Rename(name);
                client.WaitFor("\\[->\\] GroupInfo: GameId = \\d+, GameType = Deathmatch");
                client.Send("click BackButton");
                client.WaitFor("\\[<-\\] OnUnsubscribeGroup");
                client.Screen("form CreatePersonForm\n");
                client.Send("type InputField " + name);
                client.Send("click HugeButton");
                client.Screen("form SelectGameModeForm\n");
                client.Send(mode == "survival" ? "click SurvivalButton" : "click TournamentButton");
                client.Screen(mode == "survival" ? "form LobbySurvivalForm\n" : "form MessageBoxForm\n");
            }
        }
        // The victim's group starts alone, groupCreationTime after it was made, and the killer
        // joins the running match (AddPersonToGame): the instance then places the killer away from
        // the victim (GetRndRespawnPoint passes over a point with a person near it). Two players
        // who enter at once may be given the same point, where half the shots pass the victim by.
        foreach (Programs.Run client in order)
        {
            if (mode == "deathmatch")
            {
                client.Rename(client == killer ? "Killer" : "Victim");
            }
            else
            {
                // The tournament's message box buys the ticket.
                client.Send(mode == "survival" ? "click PlayButton" : "click OkButton");
            }
            client.WaitFor("\\[->\\] UpdatePersonData");
            if (mode != "survival")
            {
                client.Screen("form DailyQuestForm");
                client.Send("click ContinueButton");
            }
            client.Screen("form LocationForm\n");
        }
    }

    private static void WaitUntil(Func<bool> done)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(watch.Elapsed < Programs.Timeout, "timed out");
            Thread.Sleep(100);
        }
    }
}
