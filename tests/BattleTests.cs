using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// Entering the battle (issue 10 job 3) through the programs: a client and two bots are matched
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
            string data = programs.CopyData();
            string remote = Path.Combine(data, "remoteconfig.xml");
            File.WriteAllText(remote, Regex.Replace(File.ReadAllText(remote), "<Type GameType=\"deathmatch\"[^>]*/>",
                "<Type GameType=\"deathmatch\" TimeSec=\"20\" EndPointTimeSec=\"10\" Members=\"3\"/>"));

            programs.MakeUpdate();
            Programs.Run lobby = programs.StartAuthAndLobby(out Programs.Run auth, data);

            // A new guest names its person and goes straight to the Deathmatch search; the waiting
            // form shows the group.
            Programs.Run client = programs.StartGuest();
            client.WaitFor("\\[->\\] LobbyInfo: , \\d+");
            client.Send("type InputField Warrior");
            client.Send("click HugeButton");
            client.WaitFor("\\[->\\] GroupInfo: GameId = \\d+, GameType = Deathmatch");
            Screen(client, "form StartGameForm\n  NameText: Warrior\n(.|\n)*Text: Deathmatch title");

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
            Screen(client, "form DailyQuestForm");
            client.Send("click ContinueButton");
            // Both bots are the client's contenders: named on its instance connection, and on
            // screen in the score header (and as titles over the ones in sight).
            foreach (Programs.Run bot in bots)
            {
                string name = "Bot#" + Regex.Match(bot.WaitFor("Auth ~ Login id = \\d+"), "Login id = (\\d+)").Groups[1].Value;
                client.WaitFor("\\[->\\] PersonName: ViewID \\d+, " + name + ", ");
            }
            string screen = Screen(client, "form LocationForm\n");
            Assert.Matches("FirstScore: 1\\. (Bot#\\d+|Warrior):", screen);
            Assert.Matches("YourScore: \\d\\. Warrior:", screen);
            Assert.Matches("Text: 0[01]:\\d\\d", screen);
            string before = Regex.Matches(client.Text, "OnMoneyChange: (\\d+), ").Last().Groups[1].Value;

            // The time is up: the final statistic shows the results, then the first game's rating
            // hints; OK goes back to the lobby, whose money counter shows the match reward.
            client.WaitFor("\\[->\\] SendStatistic: 0, ");
            string results = Screen(client, "form LocationRatingForm\n");
            Assert.Contains("Panel: Warrior", results);
            Screen(client, "form LocationRatingTutorialForm\n");
            client.Send("click OkButton");
            client.WaitFor("\\[<-\\] GetLobbyInfo: False");
            Screen(client, "form TopForm\n  Text: \\d+\n  Text: \\d+\n");
            string after = Regex.Matches(client.Text, "OnMoneyChange: (\\d+), ").Last().Groups[1].Value;
            Assert.True(int.Parse(after) > int.Parse(before), before + " -> " + after);
            Assert.Contains("Text: " + after, Screen(client, "form TopForm\n  Text: " + after + "\n"));
            lobby.WaitFor("Notify lobby about stop");

            Match exception = Regex.Match(client.Text, "Exception: .*\\n.*\\n.*");
            Assert.False(exception.Success, exception.Value);
        }
    }

    private static int CountIn(string text, string pattern)
    {
        return Regex.Matches(text, pattern).Count;
    }

    // The client's `screen` (printed up to the help line that an unknown command adds after it),
    // asked again until it matches the pattern.
    private static string Screen(Programs.Run client, string pattern)
    {
        Stopwatch watch = Stopwatch.StartNew();
        string screen;
        do
        {
            int before = CountIn(client.Text, "\ncommands: ");
            client.Send("screen");
            client.Send("?");
            while (CountIn(client.Text, "\ncommands: ") <= before)
            {
                Assert.True(watch.Elapsed < Programs.Timeout, "timed out");
                Thread.Sleep(100);
            }
            string text = client.Text;
            int end = text.LastIndexOf("\ncommands: ");
            int start = text.LastIndexOf("\ncommands: ", Math.Max(0, end - 1));
            screen = text.Substring(start < 0 ? 0 : start, end - (start < 0 ? 0 : start));
            screen = string.Join("\n", screen.Split('\n').Where(l => l.StartsWith("form ") || l.StartsWith("  ") || l == "(no open form)"));
            if (Regex.IsMatch(screen, pattern))
            {
                return screen;
            }
            Thread.Sleep(300);
        }
        while (watch.Elapsed < TimeSpan.FromSeconds(20));
        throw new Exception("the screen did not show /" + pattern + "/:\n" + screen);
    }
}
