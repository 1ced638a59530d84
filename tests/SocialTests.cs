using System.IO;
using System.Threading;
using Xunit;

// Issue 8: friends, gifts, parties and guilds, through the programs and through the rules they rest on.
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
            string lobbyXml = Path.Combine(programs.ServerAssets, "cfg", "lobby.xml");
            File.WriteAllText(lobbyXml, File.ReadAllText(lobbyXml).Replace("<allowCheat>false</allowCheat>", "<allowCheat>true</allowCheat>"));
            programs.MakeUpdate();
            Programs.Run lobby = programs.StartAuthAndLobby(out Programs.Run auth);

            Programs.Run client = programs.StartGuest();
            client.WaitFor("\\[->\\] GetSignsResponse");
            Thread.Sleep(500);
            client.Rename("Alpha");
            client.Send("click BackButton");
            client.WaitFor("\\[<-\\] OnUnsubscribeGroup");
            Thread.Sleep(500);
            client.Send("type InputField gold");
            client.Send("click HugeButton");
            client.WaitFor("\\[->\\] OnMoneyChange: 101000");
            client.Send("quit");
            Assert.True(client.Process.WaitForExit(30000), "the client did not quit:\n" + client.Text);

            client = programs.StartGuest();
            client.WaitFor("\\[->\\] LobbyInfo: Alpha");
            client.WaitFor("\\[->\\] GetSignsResponse");
            Thread.Sleep(500);
            client.Send("click GuildButton/Body");
            client.WaitFor("\\[->\\] FriendGuildInfoResponse");
            client.Send("click NewGuildButton");
            client.WaitFor("\\[->\\] CreateGuildInfoAnswer");
            client.Send("type GuildNamePanel/InputField A");
            client.Send("screen");
            client.WaitFor("Text: Guildname too short");
            client.Send("type GuildNamePanel/InputField Wolves");
            client.Send("type GuildAbbreviationPanel/InputField WLV");
            client.Send("screen");
            client.WaitFor("HugeButton: Create guild 5000");
            Thread.Sleep(500);
            client.Send("click HugeButton");
            client.WaitFor("\\[->\\] BuyItemAnswer: 0, 320");
            client.WaitFor("\\[->\\] OnMoneyChange: 96000");
            client.WaitFor("\\[->\\] GuildInfoResponse: \\d+, Wolves, WLV");
            client.Send("quit");
        }
    }
}
