using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// Friends, gifts, parties and guilds, through the programs and through the rules they rest on.
public class SocialTests
{
    [Fact]
    public void GiftBonusesStopAtTheDailyLimitAndResetNextDay()
    {
        GiftCollections gifts = new GiftCollections();
        for (int i = 0; i < GiftCollections.FriendGiftLimit; i++)
        {
            Assert.True(gifts.CheckBonusCountAndAdd());
        }
        Assert.False(gifts.CheckBonusCountAndAdd());
        gifts.AddBonus(7);
        Assert.Empty(gifts.GetBonuses());

        gifts.SetStatus(2, GiftStatus.Sended);
        Assert.False(gifts.CanSend(2));
        Assert.Empty(gifts.GetLoginIdsForGifts(1, new[] { 1, 2 }));
        Assert.Equal(new[] { 3 }, gifts.GetLoginIdsForGifts(1, new[] { 1, 2, 3, 3 }));

        gifts.CheckDate(System.DateTime.Now.AddDays(1));
        Assert.True(gifts.CanSend(2));
        Assert.True(gifts.CheckBonusCountAndAdd());
    }

    [Fact]
    public void GuildNameRulesGiveTheirErrors()
    {
        NicknameVerificator verificator = new NicknameVerificator(null, null, null);
        Assert.Equal(NicknameErrors.Success, verificator.CheckGuildName("Wolves", false));
        Assert.Equal(NicknameErrors.GuildTooShort, verificator.CheckGuildName("A", false));
        Assert.Equal(NicknameErrors.GuildTwoSpaces, verificator.CheckGuildName("Grey  Wolves", false));
        Assert.Equal(NicknameErrors.GuildForbiddenChars, verificator.CheckGuildName("Wol$es", false));
    }

    // A player makes a guild: the form shows the price, a too short name its message, and
    // CreateGuildRequest buys ItemCreateGuild (5000 gold from the GM line "gold", allowCheat on).
    [Fact]
    public void ClientCreatesAGuildForGold()
    {
        using (Programs programs = new Programs())
        {
            GuildTests.StartCheatLobby(programs, out Programs.Run auth);
            Programs.Run client = GuildTests.Player(programs, "alpha", "Alpha", true);
            GuildTests.OpenNewGuild(client);
            client.Send("type GuildNamePanel/InputField A");
            client.Screen("Text: Guildname too short");
            GuildTests.NameNewGuild(client, "Wolves", "WLV");
            client.WaitFor("\\[->\\] BuyItemAnswer: 0, 320");
            client.WaitFor("\\[->\\] OnMoneyChange: 96000");
            client.Send("quit");
        }
    }

    // A party (GroupManager): an invite taken joins the inviter's group, up to three (two in a
    // duel); a member of the group is not invited again, and one who leaves is out of it.
    [Fact]
    public void APartyTakesInvitedFriendsUpToItsSizeAndLosesTheOneWhoLeaves()
    {
        GroupManager groups = new GroupManager(null);
        LobbyLogin[] logins = Enumerable.Range(1, 4).Select(i => new LobbyLogin(false) { loginId = i }).ToArray();
        GroupManager.FriendGroup group;
        Assert.False(groups.CanAcceptInvite(logins[1], logins[0], 0, (l, b) => { }, out group));
        for (int i = 1; i < 4; i++)
        {
            Assert.True(groups.CanAddRequest(logins[0], logins[i], GameType.Deathmatch));
            groups.AddRequest(logins[0], logins[i], GameType.Deathmatch);
        }
        Assert.True(groups.CanAcceptInvite(logins[1], logins[0], 0, (l, b) => { }, out group));
        Assert.False(groups.CanAddRequest(logins[0], logins[1], GameType.Deathmatch));
        Assert.True(groups.CanAcceptInvite(logins[2], logins[0], 0, (l, b) => { }, out group));
        Assert.Equal(new[] { 1, 2, 3 }, group.loginIds);
        Assert.True(group.IsFull);
        Assert.False(groups.CanAcceptInvite(logins[3], logins[0], 0, (l, b) => { }, out group));
        groups.RemovePersonFromGroup(logins[1], groups.GetGroupByLoginId(2));
        Assert.Null(groups.GetGroupByLoginId(2));
        Assert.Equal(new[] { 1, 3 }, groups.GetGroupByLoginId(1).loginIds);
        Assert.False(groups.CanAddRequest(logins[0], logins[1], GameType.DuelMode));
    }

    // Friends made in battle are listed on the
    // share form's game network tab (DorrenixFriendsListRequest); a delete takes them off both lists.
    [Fact]
    public void FriendsMadeInBattleAreListedAndOneDeletesTheOther()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run[] clients = FriendsFromBattle(programs);
            foreach (Programs.Run client in clients)
            {
                ToModes(client);
                client.Send("click FriendButton/Body");
                client.WaitFor("\\[->\\] DorrenixFriendsListResponse");
            }
            clients[0].Screen(s => s.Contains("form ShareWithFriendsForm\n") && s.Contains("DorrenixNameText: Bravo\n"));
            clients[1].Screen(s => s.Contains("form ShareWithFriendsForm\n") && s.Contains("DorrenixNameText: Alpha\n"));

            clients[0].Send("click ShareWithFriendsForm/DeleteButton");
            clients[0].Screen(s => s.Contains("form ShareWithFriendsForm\n") && !s.Contains("DorrenixNameText"));
            clients[1].Send("click BackButton");
            clients[1].Screen(s => s.Contains("form SelectGameModeForm\n"));
            clients[1].Send("click FriendButton/Body");
            clients[1].Screen(s => s.Contains("form ShareWithFriendsForm\n") && !s.Contains("DorrenixNameText")
                && Regex.Matches(clients[1].Text, "DorrenixFriendsListResponse").Count == 2);
        }
    }

    // Alpha invites its friend Bravo from the party form (FriendGroupInvite), Bravo
    // takes it on the top form's invite panel (FriendGroupInviteAccept): both party forms show the
    // two; Bravo leaves (LeaveFriendGroup) and Alpha's shows Alpha alone.
    [Fact]
    public void FriendsMakeAPartyAndOneLeavesIt()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run[] clients = FriendsFromBattle(programs);
            Programs.Run alpha = clients[0], bravo = clients[1];
            ToModes(bravo);
            ToModes(alpha);
            alpha.Send("click DeathmatchButton");
            alpha.Screen(s => s.Contains("form LobbyGroupSearchForm\n") && s.Contains("DorrenixNameText: Bravo\n"));
            alpha.Send("click InviteButton");
            bravo.WaitFor("\\[->\\] FriendGroupInviteRecieve");
            bravo.Screen(s => s.Contains("  NameText: Alpha\n  NameTextLocation: \n"));
            bravo.Send("click InvitePanel/RecieveButton");
            bravo.WaitFor("\\[->\\] FriendGroupInviteAcceptSuccess");
            bravo.Screen(s => s.Contains("form LobbyGroupSearchForm\n") && s.Contains("\n  NameText: Alpha\n  ReadyText:"));
            alpha.Screen(s => s.Contains("\n  NameText: Bravo\n  ReadyText:"));

            bravo.Send("click LeaveButton");
            alpha.Screen(s => s.Contains("form LobbyGroupSearchForm\n") && !s.Contains("\n  NameText: Bravo\n"));
            bravo.Screen(s => s.Contains("form LobbyGroupSearchForm\n") && !s.Contains("\n  NameText: Alpha\n"));
        }
    }

    // The share form shows the referrer counts (SocialFriendReferersRequest, "FR" to
    // the auth stand-in) on the Facebook tab, whose invite asks the login's referral parameter
    // (LoginParamsRequest, "LS") before it goes to the social network (a guest's logs it only).
    [Fact]
    public void TheShareFormShowsTheReferrerCountsAndAsksTheInviteParameter()
    {
        using (Programs programs = new Programs())
        {
            programs.MakeUpdate();
            programs.StartAuthAndLobby(out Programs.Run auth);
            Programs.Run client = programs.StartGuest();
            client.WaitFor("\\[->\\] LobbyInfo: , \\d+");
            client.Send("type InputField Charlie");
            client.Send("click HugeButton");
            client.WaitFor("\\[->\\] GroupInfo: ");
            client.Send("quit");
            Assert.True(client.Process.WaitForExit(30000), "the client did not quit:\n" + client.Text);

            client = programs.StartGuest();
            client.Screen(s => s.Contains("form LobbyMenuForm\n"));
            client.Send("click FriendsButton/Body");
            client.Screen(s => s.Contains("  InviteFriendsButton: "));
            client.Send("click InviteFriendsButton");
            client.WaitFor("\\[->\\] SocialFriendReferersResponse: 0, 0");
            client.Send("click SocialFilterFrame(Clone)#1/Body");
            client.Screen(s => s.Contains("  AcceptedValue: 0\n  SergantValue: 0\n") && s.Contains("  InviteButton: "));
            client.Send("click InviteButton");
            client.WaitFor("\\[<-\\] LoginParamsRequest: 1, facebook");
            client.WaitFor("\\[->\\] LoginParamsResponse: i=1\\.\\d+\\.facebook, facebook");
        }
    }

    // Two new guests, Alpha and Bravo, meet in a Deathmatch of two (the test's remote config) and
    // become friends in it (BefriendInBattle).
    private static Programs.Run[] FriendsFromBattle(Programs programs)
    {
        string data = programs.CopyData("TimeSec=\"120\" Members=\"2\"");
        programs.MakeUpdate();
        programs.StartAuthAndLobby(out Programs.Run auth, data);
        string[] names = { "Alpha", "Bravo" };
        Programs.Run[] clients = programs.StartGuests(names);
        for (int i = 0; i < 2; i++)
        {
            clients[i].Send("type InputField " + names[i]);
            clients[i].Send("click HugeButton");
        }
        BefriendInBattle(clients, names);
        return clients;
    }

    // The two clients, matched into a battle of two, become friends on the battle's rating form:
    // the first invites (LocationFriendInvite), the second takes it (LocationFriendRecieve, the
    // instance tells the lobby MakeFriends); both leave through the pause menu for the lobby.
    internal static void BefriendInBattle(Programs.Run[] clients, string[] names)
    {
        foreach (Programs.Run client in clients)
        {
            client.WaitFor("\\[->\\] UpdatePersonData");
            client.Screen(s => s.Contains("form DailyQuestForm"));
            client.Send("click ContinueButton");
            client.WaitFor("\\[->\\] PersonName: ViewID \\d+, " + names[1 - Array.IndexOf(clients, client)] + ", ");
            client.Send("click InfoPanel");
            client.Screen(s => s.Contains("form LocationRatingForm\n") && s.Contains("  Panel: " + names[1 - Array.IndexOf(clients, client)] + "\n"));
        }
        clients[0].Send("click InviteButton");
        clients[1].WaitFor("\\[->\\] LocationFriendInviteReceive");
        clients[1].Send("click RecieveButton/Body");
        foreach (Programs.Run client in clients)
        {
            // Invited or Recieved, then Friends.
            Stopwatch watch = Stopwatch.StartNew();
            while (Regex.Matches(client.Text, "\\[->\\] LocationFriendStatusChange").Count < 2)
            {
                Assert.True(watch.Elapsed < Programs.Timeout, client.Name + ": no second LocationFriendStatusChange");
                Thread.Sleep(200);
            }
            client.Send("click ClickHandler");
            client.Send("click Pause");
            client.Screen(s => s.Contains("form PauseForm\n"));
            client.Send("click MenuButton");
            client.Screen(s => s.Contains("  CancelButton: Menu text\n"));
            client.Send("click CancelButton");
            client.WaitFor("\\[<-\\] GetLobbyInfo: False");
        }
    }

    // From the lobby the battle left: past the reminder, if it shows, to the game modes.
    private static void ToModes(Programs.Run client)
    {
        string screen = client.Screen(s => s.Contains("form DontForgetForm\n") || s.Contains("form SelectGameModeForm\n"));
        if (screen.Contains("form DontForgetForm\n"))
        {
            client.Send("click NextButton");
            client.Screen(s => s.Contains("form SelectGameModeForm\n"));
        }
    }
}

// The gift rules run through LobbyLogin's shared game data, which other tests set: they run in the
// collection that runs alone, with none.
[Collection("BattleRules")]
public class GiftRulesTests
{
    // A gift goes one way a day: the sender's side reads Sended and the friend's Recieve until the
    // friend takes it (both Recieved); neither can send the other another that day.
    [Fact]
    public void AGiftIsSentAndTakenOnceADay()
    {
        LobbyLogin.serverDataCollection = null;
        LobbyLogin alpha = new LobbyLogin(false) { loginId = 1 };
        LobbyLogin bravo = new LobbyLogin(false) { loginId = 2 };
        Assert.Equal(new[] { 2 }, alpha.GetLoginIdsForGifts(new[] { 1, 2 }));
        alpha.SendGift(bravo);
        Assert.Equal(GiftStatus.Sended, alpha.GetFriendGiftStatuses(new[] { 2 }).Items[0].Status);
        Assert.Equal(GiftStatus.Recieve, bravo.GetFriendGiftStatuses(new[] { 1 }).Items[0].Status);
        Assert.Empty(alpha.GetLoginIdsForGifts(new[] { 2 }));
        bravo.SendGift(alpha);
        Assert.Equal(GiftStatus.Recieve, bravo.GetFriendGiftStatuses(new[] { 1 }).Items[0].Status);
        alpha.ReceiveGift(bravo);
        Assert.Equal(GiftStatus.Sended, alpha.GetFriendGiftStatuses(new[] { 2 }).Items[0].Status);
        bravo.ReceiveGift(alpha);
        Assert.Equal(GiftStatus.Recieved, alpha.GetFriendGiftStatuses(new[] { 2 }).Items[0].Status);
        Assert.Equal(GiftStatus.Recieved, bravo.GetFriendGiftStatuses(new[] { 1 }).Items[0].Status);
        Assert.Empty(bravo.GetLoginIdsForGifts(new[] { 1 }));
    }
}
