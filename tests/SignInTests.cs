using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// Sign-in, entering the lobby, the person and the settings through the programs, as a
// player types them into the client.
public class SignInTests
{
    // Job 2: Facebook does not answer here; the login form stays usable.
    [Fact]
    public void FacebookSignInIsNotReachableAndTheLoginFormStays()
    {
        using (Programs programs = new Programs())
        {
            programs.MakeUpdate();
            programs.StartAuthAndLobby(out Programs.Run auth);
            Programs.Run client = programs.StartPlayer("client");
            client.WaitFor("Login ~ ShowLoginForm");
            client.Send("click FbButton");
            client.WaitFor("FB ~ LoginCallback = :Facebook is not reachable:False");
            Assert.Matches("form LoginForm\n  FbButton: Login account\n  GuestButton: Login guest", client.Screen("form LoginForm"));
            Assert.DoesNotMatch("Client auth: device \\w+, version [\\d.]+(\n|$)", auth.Text);
        }
    }

    // Jobs 1 and 3: the guest login reaches the lobby and a new login gets CreatePersonForm; a
    // wrong nickname shows its error and sends nothing, a good one is stored and the new person
    // goes on with its gold and diamonds; the next start of the client finds the same login and
    // its name.
    [Fact]
    public void AGuestCreatesAPersonAndTheNextStartFindsTheSameLogin()
    {
        using (Programs programs = new Programs())
        {
            programs.MakeUpdate();
            Programs.Run lobby = programs.StartAuthAndLobby(out Programs.Run auth, null, "--start-diamonds", "25");
            Programs.Run client = programs.StartGuest();
            string device = Regex.Match(auth.WaitFor("Client auth: device \\w+, version [\\d.]+$"), "device (\\w+)").Groups[1].Value;
            string login = Regex.Match(client.WaitFor("Auth ~ Login id = \\d+"), "Login id = (\\d+)").Groups[1].Value;
            lobby.WaitFor("Client is approved");
            client.WaitFor("\\[->\\] LobbyInfo: , \\d+");
            client.Screen("form CreatePersonForm\n  Text: Create person title\n  HugeButton: Create person create");

            // Harmless mistakes: the error shows and no RenamePersonRequest goes out (the lobby
            // answers every one with RenamePersonAnswer).
            client.Send("type InputField myadmin");
            client.Send("click HugeButton");
            client.Screen("form TopForm\n  Text: Nickname forbidden words");
            client.Send("type InputField ab");
            client.Send("click HugeButton");
            client.Screen("form TopForm\n  Text: Nickname too short");
            Thread.Sleep(500);
            Assert.DoesNotContain("RenamePersonAnswer", client.Text);

            client.Rename("Gunner");
            // A new person goes on to the game search form with its name, its gold and its diamonds
            // (the auth stand-in's 25 and what the lobby adds), as the last OnMoneyChange says.
            client.Screen("NameText: Gunner");
            client.Screen(() => Money(client) + "(.|\n)*NameText: Gunner");
            Assert.True(int.Parse(Regex.Match(Money(client), "\\d+$").Value) >= 25);
            Assert.Single(Regex.Matches(client.Text, "RenamePersonAnswer"));
            client.Quit();

            // Second start with the same files: the same device and login, the lobby with the name.
            client = programs.StartGuest();
            Assert.Equal(login, Regex.Match(client.WaitFor("Auth ~ Login id = \\d+"), "Login id = (\\d+)").Groups[1].Value);
            Assert.Equal(2, Regex.Matches(auth.Text, "Client auth: device " + device + ", version [\\d.]+$", RegexOptions.Multiline).Count);
            client.WaitFor("\\[->\\] LobbyInfo: Gunner, \\d+");
            client.Screen(() => "form LobbyMenuForm(.|\n)*  NameText: Gunner(.|\n)*" + Money(client));
            client.Quit();
            Assert.DoesNotContain("Exception", lobby.Text);
        }
    }

    // Job 4: the right arrow chooses the next hero; the lobby answers SelectPersonReceived and the
    // next start comes with that hero.
    [Fact]
    public void TheArrowChoosesTheNextHeroAndTheLobbyKeepsIt()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run client = EnterLobbyAgain(programs, "Gunner");
            int hero = int.Parse(Regex.Match(client.WaitFor("\\[->\\] LobbyInfo: Gunner, \\d+"), "Gunner, (\\d+)").Groups[1].Value);
            int answers = CountIn(client.Text, "SelectPersonReceived: 0");
            client.Send("click RightArrow");
            client.WaitFor("Vibrate ~ Play 1");
            WaitUntil(() => CountIn(client.Text, "SelectPersonReceived: 0") > answers);
            client.Quit();

            client = programs.StartGuest();
            client.WaitFor("\\[->\\] LobbyInfo: Gunner, " + (hero % 6 + 1) + "$");
            client.Quit();
        }
    }

    // Job 5: settings, sound: the vibration toggle goes off and is saved when the form closes; the
    // next start gets it back from the lobby and the form shows it.
    [Fact]
    public void TheSoundSettingsAreSavedAndComeBackOnTheNextStart()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run client = EnterLobbyAgain(programs, "Gunner");
            client.Send("click SetingsButton");
            client.Screen("form LobbySettingsForm");
            client.Send("click SoundButton");
            client.Screen("form LobbySettingsSoundForm(.|\n)*  VibrateButton/Toggle: on");
            client.Send("click Toggle");
            client.Screen("  VibrateButton/Toggle: off");
            client.Send("key Escape");
            client.Screen("form LobbySettingsForm");
            client.Quit();

            client = programs.StartGuest();
            client.WaitFor("\\[->\\] SettingsGet: \\{.*\"vibrate\":false");
            client.Screen("form LobbyMenuForm");
            client.Send("click SetingsButton");
            client.Screen("form LobbySettingsForm");
            client.Send("click SoundButton");
            client.Screen("form LobbySettingsSoundForm(.|\n)*  VibrateButton/Toggle: off");
            client.Quit();
        }
    }

    // Job 7: a later rename from the settings, and the next start has the new name.
    [Fact]
    public void ARenameFromTheSettingsLastsToTheNextStart()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run client = EnterLobbyAgain(programs, "Gunner");
            client.Send("click SetingsButton");
            client.Screen("form LobbySettingsForm");
            client.Send("click NameButton");
            client.Screen("Text: Settings change name title");
            client.Rename("Sniper7");
            client.Screen("form LobbySettingsForm(.|\n)*  NameText: Sniper7");
            client.Quit();

            client = programs.StartGuest();
            client.WaitFor("\\[->\\] LobbyInfo: Sniper7, ");
            client.Screen("form LobbyMenuForm(.|\n)*  NameText: Sniper7");
            client.Quit();
        }
    }

    // A new guest with a person of this name, started again so that it opens in LobbyMenuForm.
    internal static Programs.Run EnterLobbyAgain(Programs programs, string name)
    {
        return EnterLobbyAgain(programs, name, out _);
    }

    internal static Programs.Run EnterLobbyAgain(Programs programs, string name, out Programs.Run auth, params string[] authArgs)
    {
        programs.MakeUpdate();
        programs.StartAuthAndLobby(out auth, null, authArgs);
        Programs.Run client = programs.StartGuest();
        client.Screen("form CreatePersonForm");
        client.Rename(name);
        client.Screen("form StartGameForm");
        client.Quit();
        client = programs.StartGuest();
        client.Screen("form LobbyMenuForm(.|\n)*  NameText: " + name);
        return client;
    }

    // Job 8: a new login gets its person, the next start turns the vibration off; the client
    // closes, the lobby saves the login and, with the lobby's game clock 40 times faster than the
    // wall clock, its unload timer drops the idle login from memory (LobbyUnloadManager, 300 s);
    // the next connection loads the login from the bucket, with the person, the gold and diamonds
    // and the settings unchanged.
    [Fact]
    public void ALoginThatTheLobbyUnloadedComesBackFromTheBucketUnchanged()
    {
        using (Programs programs = new Programs())
        {
            programs.MakeUpdate();
            Programs.Run auth = programs.StartAuth();
            auth.WaitFor("Listening for auth");
            Programs.Run lobby = programs.StartLobby(new Dictionary<string, string> { ["UNITY_TIME_SCALE"] = "40" });

            Programs.Run client = programs.StartGuest();
            string login = Regex.Match(client.WaitFor("Auth ~ Login id = \\d+"), "Login id = (\\d+)").Groups[1].Value;
            client.Screen("form CreatePersonForm");
            client.Rename("Gunner");
            client.Screen("form StartGameForm\n  NameText: Gunner");
            client.Quit();

            // The next start, while the lobby still has the login: the vibration goes off.
            client = programs.StartGuest();
            client.Screen("form LobbyMenuForm(.|\n)*  NameText: Gunner");
            client.Send("click SetingsButton");
            client.Screen("form LobbySettingsForm");
            client.Send("click SoundButton");
            client.Screen("  VibrateButton/Toggle: on");
            client.Send("click Toggle");
            client.Screen("  VibrateButton/Toggle: off");
            client.Send("key Escape");
            client.Screen("form LobbySettingsForm");
            string money = Money(client);
            int unloads = CountIn(lobby.Text, "Unload login " + login + "(\n|$)");
            client.Quit();

            // The lobby saves and drops the idle login; the start after that loads it.
            WaitUntil(() => CountIn(lobby.Text, "Unload login " + login + "(\n|$)") > unloads);
            client = programs.StartGuest();
            client.WaitFor("\\[->\\] SettingsGet: \\{.*\"vibrate\":false");
            client.WaitFor("\\[->\\] LobbyInfo: Gunner, ");
            client.Screen("form LobbyMenuForm(.|\n)*  NameText: Gunner(.|\n)*" + money);
            Assert.Equal(money, Money(client));
            client.Quit();
            Assert.DoesNotContain("Exception", lobby.Text);
            Assert.DoesNotContain("can't be read", lobby.Text);
        }
    }

    // The lobby's approval reads ticket, login id, language and version from the login data: a
    // missing field, an unknown login or another ticket than the login's is denied with its error.
    [Fact]
    public void TheLobbyApprovesOnlyTheTicketOfAKnownLogin()
    {
        LobbyLogin login = new LobbyLogin();
        login.loginId = 9001;
        login.ticket = "good";
        LoginCollections.GetLogins()[login.loginId] = login;
        ServerLobbyManager lobby = new UnityEngine.GameObject("lobby").AddComponent<ServerLobbyManager>();
        Func<object[], uLink.NetworkPlayerApproval> approve = fields =>
        {
            uLink.BitStream data = new uLink.BitStream();
            foreach (object field in fields)
            {
                data.WriteObject(field.GetType(), field);
            }
            uLink.NetworkPlayerApproval approval = new uLink.NetworkPlayerApproval(uLink.NetworkPlayer.unassigned, new uLink.BitStream(data.GetDataByteArray()));
            typeof(ServerLobbyManager).GetMethod("uLink_OnPlayerApproval", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(lobby, new object[] { approval });
            return approval;
        };
        try
        {
            Assert.Equal((uLink.NetworkConnectionError)(-3), approve(new object[] { "good", 9001, "en" }).error);
            Assert.Equal((uLink.NetworkConnectionError)129, approve(new object[] { "good", 9002, "en", "1.0.0" }).error);
            Assert.Equal((uLink.NetworkConnectionError)22, approve(new object[] { "bad", 9001, "en", "1.0.0" }).error);
            uLink.NetworkPlayerApproval approved = approve(new object[] { "good", 9001, "en", "1.0.0" });
            Assert.Equal(uLink.NetworkApprovalStatus.Approved, approved.status);
            Assert.Equal(9001, approved.localData);
        }
        finally
        {
            LoginCollections.GetLogins().Remove(login.loginId);
        }
    }

    // Job 6: the language form lists the languages that main.xml does not exclude; picking German
    // reloads the texts of the open forms from lng/1031.xml, the lobby keeps the choice in the
    // settings and the next start comes up in German.
    [Fact]
    public void ALanguagePickedInTheSettingsChangesTheTextsAndIsKept()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run client = EnterLobbyAgain(programs, "Linguist");
            client.Send("click SetingsButton");
            client.Screen("form LobbySettingsForm");
            client.Send("click LanguageButton");
            client.Screen("form LobbySettingsLanguageForm\n  LanguageButtonFrame\\(Clone\\): German\n  LanguageButtonFrame\\(Clone\\): English\n  Text: Settings language title");
            client.Send("click LanguageButtonFrame(Clone)#0");
            client.WaitFor("Localization ReInit: code = 1031");
            client.Screen("  Text: Einstellungen Sprache – Titel\n(.|\n)*  RankText: Rang 1");
            client.Quit();

            client = programs.StartGuest();
            client.WaitFor("\\[->\\] SettingsGet: \\{.*\"currentLanguage\":1031");
            client.Screen("form LobbyMenuForm(.|\n)*  RankText: Rang 1");
            client.Quit();
        }
    }

    // Job 9: with the auth server down the client's version check fails, the loading screen shows
    // the connection error (its connect icon red) and the check is asked again every 3 s
    // (CheckClientVersion.RetryDelay); when the auth server comes up with a lobby of a newer
    // version (the lobby's own copy of Resources/client.txt), the client's check answers
    // OldVersion, the update box opens and the check is not asked again.
    [Fact]
    public void WithoutAuthTheLoadingScreenShowsTheErrorAndRetriesAndAnOlderClientIsAskedToUpdate()
    {
        using (Programs programs = new Programs())
        {
            programs.MakeUpdate();
            Programs.Run client = programs.StartPlayer("client");
            client.WaitFor("Client version check failed: ServiceNotAvailable");
            client.Screen("\\(no open form\\)\nloading LoadingCanvas\n  LoadingImage: shown\n  Connect: red");
            WaitUntil(() => CountIn(client.Text, "Client version check failed: ServiceNotAvailable") >= 2);
            MatchCollection tries = Regex.Matches(client.Text, "^(\\S+ \\S+) .*Auth ~ Connect to .*check version only = True", RegexOptions.Multiline);
            TimeSpan delay = DateTime.Parse(tries[1].Groups[1].Value, CultureInfo.InvariantCulture) - DateTime.Parse(tries[0].Groups[1].Value, CultureInfo.InvariantCulture);
            Assert.InRange(delay.TotalSeconds, 2.9, 4.5);
            client.Quit();

            string data = Path.Combine(programs.Root, "newer-lobby");
            string resources = Path.Combine(programs.PlayerDir, "Assets", "Resources");
            foreach (string file in Directory.GetFiles(resources, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(data, "Resources", Path.GetRelativePath(resources, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            string shipped = File.ReadAllText(Path.Combine(resources, "client.txt")).Trim();
            string[] parts = shipped.Split('.');
            string newer = parts[0] + "." + (int.Parse(parts[1]) + 1) + ".0";
            File.WriteAllText(Path.Combine(data, "Resources", "client.txt"), newer);

            Programs.Run auth = programs.StartAuth();
            auth.WaitFor("Listening for auth");
            Programs.Run lobby = programs.StartLobby(new Dictionary<string, string> { ["UNITY_DATA_PATH"] = data });
            auth.WaitFor("Lobby node: .*, version " + Regex.Escape(newer) + ",");
            client = programs.StartPlayer("client");
            client.WaitFor("Client version check failed: OldVersion");
            Assert.Contains("Auth ~ Connect to 127.0.0.1:" + programs.Cfg("main.xml", "host") + ", version = " + shipped + ", check version only = True", client.Text);
            // The box gets google_play_update_title/_text; the texts load only when the managers
            // start after the check (AndroidSystemHelper.Start), so before that they show as ids.
            client.WaitFor("update box: ");
            int asked = CountIn(client.Text, "Auth ~ Connect to ");
            Thread.Sleep(4000);
            Assert.Equal(asked, CountIn(client.Text, "Auth ~ Connect to "));
            client.Screen("\\(no open form\\)\nloading LoadingCanvas\n  LoadingImage: shown");
        }
    }

    // The top bar as the last OnMoneyChange (gold, diamonds) of the lobby sets it.
    private static string Money(Programs.Run client)
    {
        Match money = Regex.Matches(client.Text, "OnMoneyChange: (\\d+), (\\d+)").Last();
        return "form TopForm\n  Text: " + money.Groups[1].Value + "\n  Text: " + money.Groups[2].Value;
    }

    private static int CountIn(string text, string pattern)
    {
        return Regex.Matches(text, pattern).Count;
    }

    private static void WaitUntil(Func<bool> condition)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed < Programs.Timeout, "timed out");
            Thread.Sleep(100);
        }
    }
}
