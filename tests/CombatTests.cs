using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// A player's hands in battle through the programs: two new guests, Warrior
// and Target, are matched into a Deathmatch of two; Warrior holds its sticks and taps its pads
// (player/Program.cs: touch, untouch, click) and both screens show the heroes as their avatars
// (place, heading, animator values). The clips, root motion and animation events that end a jump,
// a reload or an extra attack are the engine's part: the tests stop at the animator.
public class CombatTests
{
    // Job 1: the left stick runs the hero (Run, Y), the look pad turns it and the aim is set; the
    // owner's state sync reaches the other client, whose contender turns to the same heading.
    [Fact]
    public void TheLeftStickRunsTheLookPadTurnsAndTheOtherClientSeesTheTurn()
    {
        using (Programs programs = new Programs())
        {
            Match(programs, out Programs.Run warrior, out Programs.Run target, out _);
            float before = Heading(warrior.Screen("hero \\w+: "), "hero \\w+");
            warrior.Send("touch JoystickLeft 0 100");
            warrior.Screen("hero \\w+: .* Run True X 0\\.00 Y 1\\.00 Aim -?\\d");
            warrior.Send("touch TouchPad 100 0");
            warrior.Screen("hero ");
            warrior.Send("touch TouchPad 200 0");
            string screen = warrior.Screen("hero \\w+: .* heading (?!" + Math.Round(before) + " )\\d+");
            warrior.Send("untouch TouchPad");
            Stopwatch watch = Stopwatch.StartNew();
            float after, seen;
            while (Math.Abs(((after = Heading(warrior.Screen("hero \\w+: "), "hero \\w+")) - (seen = Heading(target.Screen("contender Warrior: "), "contender Warrior")) + 540f) % 360f - 180f) > 2f)
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "the contender turned to " + seen + ", the hero to " + after + ":\n" + screen);
                Thread.Sleep(300);
            }
            target.Screen("contender Warrior: .* X 0\\.00 Y 1\\.00");
            Assert.DoesNotContain("no touch control", warrior.Text);
        }
    }

    // Job 2: a tap on the jump button makes the grounded hero jump (the animator's Jump trigger).
    [Fact]
    public void TheJumpButtonMakesTheGroundedHeroJump()
    {
        using (Programs programs = new Programs())
        {
            Match(programs, out Programs.Run warrior, out _, out _);
            Assert.DoesNotMatch("hero \\w+: .* Jump", warrior.Screen("hero \\w+: "));
            warrior.Send("touch JoystickJump");
            warrior.Send("untouch JoystickJump");
            warrior.Screen("hero \\w+: .* Jump");
        }
    }

    // Job 3: the right stick held fires the class's weapon (the animator's shoot trigger, the
    // magazine bar drops where the class has one); let go, a machine gun's or shotgun's magazine
    // count reaches the instance, which also counts each spawned shot (CheatVerifier, through
    // OnSpawnBullet). A new guest's class is drawn at random (LobbyLogin.cs:1609).
    [Fact]
    public void TheRightStickFiresTheClassWeaponAndTheInstanceHearsTheMagazine()
    {
        using (Programs programs = new Programs())
        {
            Match(programs, out Programs.Run warrior, out _, out Programs.Run lobby);
            warrior.Send("touch JoystickRight");
            string hero = Regex.Match(warrior.Screen("hero \\w+: .* Shoot"), "hero (\\w+)").Groups[1].Value;
            if (hero != "Flamethrower" && hero != "Plasmagun")
            {
                warrior.Screen("BulletsPad/Progress: fill 0\\.\\d\\d");
            }
            warrior.Send("untouch JoystickRight");
            if (hero == "Machinegunner" || hero == "Shotgun")
            {
                lobby.WaitFor("UpdateMagazineCapacity: magazineCapacity = \\d+");
            }
            Assert.DoesNotContain("RPC OnSpawnBullet with 6 arguments has no receiver", lobby.Text);
        }
    }

    // Job 4: a tap on the ammo pad starts the reload (the animator's reload trigger) and asks the
    // instance for the magazine; the refill and ReloadWeapon follow the reload clip's end.
    [Fact]
    public void TheAmmoPadStartsAReloadThatAsksTheInstanceForTheMagazine()
    {
        using (Programs programs = new Programs())
        {
            Match(programs, out Programs.Run warrior, out _, out Programs.Run lobby);
            warrior.Send("click BulletsPad");
            warrior.Screen("hero \\w+: .* Reload");
            lobby.WaitFor("RequestMagazineCapacity \\d+");
        }
    }

    // Job 5: a tap on the bird pad starts the extra attack (the animator's ExtraAttack trigger) and
    // the pad's cooldown; the bird itself is made by the clip's animation event.
    [Fact]
    public void TheBirdPadStartsTheExtraAttackAndItsCooldown()
    {
        using (Programs programs = new Programs())
        {
            Match(programs, out Programs.Run warrior, out _, out _);
            warrior.Send("click BirdsPad");
            warrior.Screen("BirdsPad/Progress: fill 0\\.\\d\\d(.|\\n)*hero \\w+: .* ExtraAttack");
        }
    }

    // Job 9: the start bonus of the test's remote config gives 50 gold and one energy potion. Once it
    // is drunk, the pad's buy button shows the price; a tap buys the potion through the instance and
    // the lobby (ByItemOnInstance) and the count goes up. Drunk again (tapped until the instance's
    // cooldown, the elixir's Duration and Cooldown of 20 s, is over), the tap without gold opens the
    // confirm form with a gold pack; back in the lobby the gold is 0.
    [Fact]
    public void AnEmptyPotionPadBuysThePotionAndWithoutGoldOffersAGoldPack()
    {
        using (Programs programs = new Programs())
        {
            Match(programs, out Programs.Run warrior, out _, out Programs.Run lobby, "<StartBonus GoldCount=\"50\" EmeraldCount=\"10\"><Ammo Rank=\"0\" Count=\"100\"/>"
                + "<Bird Rank=\"0\" Count=\"3\"/><Item ItemId=\"131\" Count=\"3\"/><Item ItemId=\"139\" Count=\"1\"/></StartBonus>");
            warrior.Send("click EnergyBottlePad");
            warrior.Screen("Text: 3\n  Text: 3\n  Text: 0\n  Text: \n  Text: \n  Text: \n  Text: 50\n");
            warrior.Send("click EnergyBottlePadEmerald");
            lobby.WaitFor("ByItemOnInstanceAnswer loginId = \\d+ itemId = 139 count = 1 .* error = 0");
            warrior.WaitFor("\\[->\\] BuyItemAnswer: 0, 139");
            warrior.Screen("Text: 3\n  Text: 3\n  Text: 1\n");
            lobby.WaitFor("destroy elixires");
            Stopwatch watch = Stopwatch.StartNew();
            while (!Regex.IsMatch(warrior.Screen("form LocationForm\n"), "Text: 3\n  Text: 3\n  Text: 0\n"))
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "the potion's cooldown did not end");
                warrior.Send("click EnergyBottlePad");
                Thread.Sleep(500);
            }
            warrior.Send("click EnergyBottlePadEmerald");
            warrior.WaitFor("\\[->\\] BuyItemAnswer: 101, 139");
            warrior.WaitFor("\\[->\\] ShopItemsAnswer: PersonId = \\d+, FilterId = 6");
            warrior.Screen("form PaymentConfirmForm\n(.|\n)*Title: Mbox notenough gold top\n(.|\n)*  Text: 1000\n");
            warrior.Send("click CurrencyShopItemFrame/CancelButton");
            warrior.Send("click Pause");
            warrior.Send("click MenuButton");
            warrior.Send("click CancelButton");
            warrior.WaitFor("\\[->\\] OnMoneyChange: 0, 10");
        }
    }

    private static float Heading(string screen, string who)
    {
        return float.Parse(Regex.Match(screen, who + ": at \\S+ \\S+ \\S+ heading (\\d+)").Groups[1].Value, CultureInfo.InvariantCulture);
    }

    // Two new guests, Warrior and Target, matched into a Deathmatch of two, each on its LocationForm;
    // the remote config's copy may get more elements (e.g. a StartBonus).
    private static void Match(Programs programs, out Programs.Run warrior, out Programs.Run target, out Programs.Run lobby, string remote = null)
    {
        string data = programs.CopyData("TimeSec=\"300\" Members=\"2\"");
        if (remote != null)
        {
            string file = Path.Combine(data, "remoteconfig.xml");
            File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), "<RemoteXmlConfig [^>]*>", "$0" + remote));
        }
        programs.MakeUpdate();
        lobby = programs.StartAuthAndLobby(out _, data);
        Programs.Run[] clients = programs.StartGuests("warrior", "target");
        warrior = clients[0];
        target = clients[1];
        warrior.Rename("Warrior");
        target.Rename("Target");
        foreach (Programs.Run client in new[] { warrior, target })
        {
            client.WaitFor("\\[->\\] UpdatePersonData");
            client.Screen("form DailyQuestForm");
            client.Send("click ContinueButton");
            client.Screen("form LocationForm\n");
        }
    }
}
