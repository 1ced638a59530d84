using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// What a player does in battle through the programs: a new guest is matched
// into a Deathmatch with one bot, plays on its LocationForm and the instance (its log is the
// lobby's, which starts it) answers.
public class InBattleTests
{
    // Job 6: the energy potion is drunk on the instance and its pad's count drops; once a bot's hit
    // took health, the health potion is drunk too.
    [Fact]
    public void PotionsAreDrunkOnTheInstanceAndThePadCountsDrop()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run client = Battle(programs, null, null, out Programs.Run lobby, out _, out _);
            string view = HeroView(client);
            client.Send("click EnergyBottlePad");
            lobby.WaitFor("add elixir effect 139");
            client.Screen("Text: 3\n  Text: 3\n  Text: 2\n");
            client.WaitFor("OnChangeHealth: ViewID " + view + ", 0\\.\\d+, False");
            client.Send("click HealthBottlePad");
            lobby.WaitFor("add elixir effect 131");
            client.Screen("Text: 3\n  Text: 2\n  Text: 2\n");
        }
    }

    // Job 7: the instance spawns a booster at the level's booster point and, nobody taking it,
    // removes it after its time (the test's remote config: spawn after 2 s, live 3 s).
    [Fact]
    public void ABoosterIsSpawnedAtTheLevelsPointAndRemovedAfterItsTime()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run client = Battle(programs, "BoosterSpawnTime=\"2\" BoosterLiveTime=\"3\"", null, out Programs.Run lobby, out _, out _);
            string id = Regex.Match(client.WaitFor("\\[->\\] SpawnBooster: \\d+, \\d+, \\(5\\.0, 0\\.0, 5\\.0\\)"), "SpawnBooster: (\\d+), ").Groups[1].Value;
            lobby.WaitFor("Booster \\d+ is spawned in \\(5\\.0, 0\\.0, 5\\.0\\)");
            client.WaitFor("\\[->\\] DestroyBooster: " + id + ", False");
        }
    }

    // Job 10: a chat line reaches both players and shows on the sender's LocationForm; a forbidden
    // or empty line is not sent.
    [Fact]
    public void AChatLineReachesBothPlayersAndAForbiddenOneIsNotSent()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run client = Battle(programs, null, null, out _, out Programs.Run bot, out _);
            client.Send("type InputField hello all");
            client.WaitFor("\\[->\\] ChatMessageAnswer: \\d+, hello all");
            bot.WaitFor("\\[->\\] ChatMessageAnswer: \\d+, hello all");
            client.Screen("form LocationForm\n(.|\n)*  Message: hello all\n");
            client.Send("type InputField myadmin");
            client.Send("type InputField ");
            client.Send("type InputField good game");
            bot.WaitFor("\\[->\\] ChatMessageAnswer: \\d+, good game");
            Assert.DoesNotContain("myadmin", bot.Text);
            Assert.Equal(2, Regex.Matches(bot.Text, "\\[->\\] ChatMessageAnswer: ").Count);
        }
    }

    // Job 11: Pause opens PauseForm, Resume returns to the battle; Menu asks and goes to the lobby.
    [Fact]
    public void PauseResumesAndMenuLeavesForTheLobby()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run client = Battle(programs, null, null, out _, out _, out _);
            client.Send("click Pause");
            client.Screen("form PauseForm\n");
            client.Send("click ResumeButton");
            Assert.DoesNotContain("form PauseForm", client.Screen("form LocationForm\n"));
            client.Send("click Pause");
            client.Screen("form PauseForm\n");
            client.Send("click MenuButton");
            client.Screen("form MessageBoxForm\n  Text: Exit to menu title\n(.|\n)*CancelButton: Menu text");
            client.Send("click CancelButton");
            client.WaitFor("uLink_OnDisconnectedFromServer");
            client.WaitFor("\\[->\\] LobbyInfo: Warrior, ");
        }
    }

    // Job 13: aim assist turned off in the in-battle controls settings is saved through the
    // instance and comes back from the lobby.
    [Fact]
    public void AimAssistTurnedOffInBattleIsSaved()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run client = Battle(programs, null, null, out Programs.Run lobby, out _, out _);
            client.Send("click Pause");
            client.Send("click ControlsButton");
            client.Screen("form LobbySettingsControlsForm\n(.|\n)*AimAssistButton/Toggle: on");
            client.Send("click AimAssistButton/Toggle");
            client.Screen("AimAssistButton/Toggle: off");
            client.Send("click PauseButtons/ResumeButton");
            lobby.WaitFor("RPC SettingsSave: settings = .*\"aimAssistMobile\":false");
            client.Screen("form LocationForm\n");
            client.Send("click Pause");
            client.Send("click MenuButton");
            client.Send("click CancelButton");
            client.WaitFor("\\[->\\] SettingsGet: .*\"aimAssistMobile\":false");
        }
    }

    // Job 15: a client whose game clock runs ahead of the wall clock reports itself, and the lobby
    // blocks its login at the auth server ("BL").
    [Fact]
    public void ASpeedHackingClientIsBlockedThroughTheLobby()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run client = Battle(programs, null, new Dictionary<string, string> { ["UNITY_TIME_SCALE"] = "4" }, out Programs.Run lobby, out _, out Programs.Run auth);
            lobby.WaitFor("AntiSpeedHack -> busted block");
            auth.WaitFor("Login \\d+ blocked until .*, reason ");
        }
    }

    // The operator's kick takes the player out of its match; the instance and the
    // lobby refuse the tickets it had, and the loading screen shows the lobby's refusal.
    [Fact]
    public void AKickedPlayerIsNotLetBackOnItsTickets()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run client = Battle(programs, null, null, out Programs.Run lobby, out _, out Programs.Run auth);
            string login = Regex.Match(client.WaitFor("Auth ~ Login id = \\d+"), "Login id = (\\d+)").Groups[1].Value;
            auth.Send("kick " + login);
            lobby.WaitFor("Client connection attempt was denied. login - blocked");
            client.WaitFor("Failed to connect: LoginSessionExpired");
            client.Screen("  ErrorMessage: error_game_session_expired\n");
        }
    }

    // A new guest named Warrior, matched into a Deathmatch with one bot, on its LocationForm.
    private static Programs.Run Battle(Programs programs, string remote, Dictionary<string, string> clientEnv, out Programs.Run lobby, out Programs.Run bot, out Programs.Run auth)
    {
        string data = programs.CopyData();
        string file = Path.Combine(data, "remoteconfig.xml");
        string text = Regex.Replace(File.ReadAllText(file), "<Type GameType=\"deathmatch\"[^>]*/>", "<Type GameType=\"deathmatch\" TimeSec=\"300\" Members=\"2\"/>");
        if (remote != null)
        {
            text = text.Replace("<RemoteXmlConfig ", "<RemoteXmlConfig " + remote + " ");
        }
        File.WriteAllText(file, text);
        programs.MakeUpdate();
        lobby = programs.StartAuthAndLobby(out auth, data);
        Programs.Run client = programs.StartPlayerWith("client", "client", clientEnv);
        client.WaitFor("Login ~ ShowLoginForm");
        client.Send("click GuestButton");
        client.WaitFor("\\[->\\] LobbyInfo: , \\d+");
        client.Rename("Warrior");
        client.WaitFor("\\[->\\] GroupInfo: GameId = \\d+, GameType = Deathmatch");
        bot = programs.StartPlayerAs("bot1", "bot");
        client.WaitFor("\\[->\\] UpdatePersonData");
        client.Screen("form DailyQuestForm");
        client.Send("click ContinueButton");
        client.Screen("form LocationForm\n");
        return client;
    }

    private static string HeroView(Programs.Run client)
    {
        return Regex.Match(client.WaitFor("\\[->\\] PersonName: ViewID \\d+, Warrior, "), "ViewID (\\d+)").Groups[1].Value;
    }
}
