using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using Xunit;

// The shop, the currencies and the offers through the programs, as a player types them
// into the client, and the server rules they rest on through the project's own classes. A new
// login has the start bonus of cfg/shooter (1000 gold, 10 diamonds that the auth stand-in holds).
public class ShopTests
{
    // Job 1: the shop button opens LobbyShopForm; the filters (ShopFilterAnswer) fill the tabs and
    // a tab's items (ShopItemsAnswer) fill the grid with the names and prices of cfg/shooter and
    // shop.xml; the weapons tab's upgrade shows its damage row (this level's bar New, the next
    // level's Old, WeaponParameters of cfg/shooter); the accessories switch shows the Head filter.
    [Fact]
    public void TheShopShowsTheFiltersAndTheItemsWithTheirPrices()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run client = SignInTests.EnterLobbyAgain(programs, "Shopper");
            OpenShop(client);
            client.WaitFor("\\[->\\] ShopFilterAnswer: WeaponUpgrades, Ammo, SecondAmmo, Elixir, Equip, ItemPack, GoldPack, DiamondPack, Premium, MiniGame, Sale, Head$");
            client.Screen("form LobbyShopForm(.|\n)*  Text: WeaponUpgrades\n  Text: Ammo\n  Text: SecondAmmo\n  Text: Elixir\n  Text: Equip\n  Text: ItemPack\n  Text: GoldPack\n  Text: DiamondPack\n  Text: Premium\n  Text: Sale\n");
            client.Screen("  FilterButtonFrame\\(Clone\\)/Body: on\n(  FilterButtonFrame\\(Clone\\)/Body: off\n){9}");
            client.Screen("  Title: [\\w ]+ upgrade\n(.|\n)*  uInfo1: Shop weapon damage\n(.|\n)*  uInfo1/Old: fill 0.50\n  uInfo1/New: fill 0.40\n");

            client.Send("click FilterButtonFrame(Clone)#3/Body");
            client.WaitFor("\\[->\\] ShopItemsAnswer: PersonId = \\d, FilterId = 3, Count = 2");
            client.Screen("  Title: Health elixir\n  Description: Health elixir.\n  PriceRegularText: 50\n(.|\n)*  Title: Energy elixir\n  Description: Energy elixir.\n  PriceRegularText: 50\n");

            client.Send("click AccessoriesButton");
            client.WaitFor("\\[->\\] ShopItemsAnswer: PersonId = \\d, FilterId = 11, Count = 1");
            client.Screen("TopForm/AccessoriesButton: on(.|\n)*form LobbyShopForm\n  Title: Helmet\n  Description: Helmet.\n  PriceRegularText: 500\n");
            client.Quit();
        }
    }

    // Jobs 2 and 4: Buy takes the price off the gold in the top bar (BuyItemAnswer 0 and
    // OnMoneyChange) and the item shows as owned; Wear dresses the hero (TakeAccessory); after a
    // reconnect the gold, the helmet and its being worn are kept by the lobby.
    [Fact]
    public void BuyingForGoldLowersTheGoldAndTheItemStaysOwnedAndWornAfterAReconnect()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run client = SignInTests.EnterLobbyAgain(programs, "Shopper");
            client.Screen("form TopForm\n  Text: 1000\n  Text: 10\n");
            OpenShop(client);
            client.Send("click FilterButtonFrame(Clone)#3/Body");
            client.Screen("  Title: Health elixir\n  Description: Health elixir.\n  PriceRegularText: 50\n  PricePremiumText: \\d+\n  AvailableText: 3\n");
            client.Send("click ShopItemSmallFrame(Clone)#0/BuyButton/Body");
            client.WaitFor("\\[->\\] BuyItemAnswer: 0, 131$");
            client.WaitFor("\\[->\\] OnMoneyChange: 950, 10$");
            client.Screen("form TopForm\n  Text: 950\n  Text: 10\n(.|\n)*  Title: Health elixir\n  Description: Health elixir.\n  PriceRegularText: 50\n  PricePremiumText: \\d+\n  AvailableText: 4\n");

            client.Send("click AccessoriesButton");
            client.Screen("  Title: Helmet\n(.|\n)*  AvailableText: 0\n");
            client.Send("click ShopItemSmallFrame(Clone)#0/BuyButton/Body");
            client.WaitFor("\\[->\\] BuyItemAnswer: 0, 1401$");
            client.Screen("form TopForm\n  Text: 450\n  Text: 10\n(.|\n)*  Title: Helmet\n(.|\n)*  AvailableText: 1\n(.|\n)*  WearButton: Shop wear\n");
            client.Send("click ShopItemSmallFrame(Clone)#0/WearButton");
            client.WaitFor("\\[->\\] TakeAccessory: 1401$");
            client.Screen("  WearButton: Shop weared\n");
            client.Quit();

            client = programs.StartGuest();
            client.Screen("form LobbyMenuForm(.|\n)*form TopForm\n  Text: 450\n  Text: 10\n");
            OpenShop(client);
            client.Send("click AccessoriesButton");
            client.Screen("  Title: Helmet\n(.|\n)*  AvailableText: 1\n(.|\n)*  WearButton: Shop weared\n(.|\n)*ShopItemSmallFrame\\(Clone\\)/WearButton: on");
            client.Quit();
        }
    }

    // Jobs 3 and 5: an item priced in diamonds is charged by the auth stand-in ("AC", reason
    // ItemBuy) and the top bar follows; without enough diamonds the stand-in refuses, the lobby
    // answers NotEnoughEmerald (102), the client asks ShowConfirmRequest(7) and PaymentConfirmForm
    // offers the 10-diamond pack; the balance stays.
    [Fact]
    public void BuyingForDiamondsGoesThroughTheAuthStandInAndTooFewDiamondsOffersAPack()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run auth;
            Programs.Run client = SignInTests.EnterLobbyAgain(programs, "Shopper", out auth);
            OpenShop(client);
            client.Send("click FilterButtonFrame(Clone)#5/Body");
            client.Screen("  Title: Starter pack\n  Description: Starter pack.\n  PriceRegularText: 10\n");
            client.Send("click ShopItemSmallFrame(Clone)#0/BuyButton/Body");
            auth.WaitFor("Account \\d+: reason 1, summ 10, diamonds 0$");
            client.WaitFor("\\[->\\] BuyItemAnswer: 0, 1601$");
            client.Screen("form TopForm\n  Text: 1000\n  Text: 0\n");

            client.Send("click FilterButtonFrame(Clone)#2/Body");
            client.Screen("  Title: [\\w ]+ bird II\n(.|\n)*  PriceRegularText: 5\n");
            client.Send("click ShopItemSmallFrame(Clone)#0/BuyButton/Body");
            auth.WaitFor("Account \\d+: reason 1, summ 5 refused, diamonds 0$");
            client.WaitFor("\\[->\\] BuyItemAnswer: 102, 12\\d1$");
            client.WaitFor("\\[<-\\] ShowConfirmRequest: 7, ");
            client.Screen("form PaymentConfirmForm\n(.|\n)*  Title: Mbox notenough ems top\n(.|\n)*  Text: 10\n");
            Assert.Equal("1000, 0", Regex.Matches(client.Text, "OnMoneyChange: (\\d+, \\d+)").Last().Groups[1].Value);
            client.Quit();
        }
    }

    // Jobs 5 and 6: without enough gold the lobby answers NotEnoughMoney (101), the client asks
    // ShowConfirmRequest(6) and PaymentConfirmForm offers the smallest gold pack that covers the
    // price (1000, not 5000); its Buy goes to the billing stand-in, which answers unpaid, so no
    // gold is credited.
    [Fact]
    public void TooLittleGoldOffersTheSmallestCoveringPackAndUnpaidBillingCreditsNothing()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run client = SignInTests.EnterLobbyAgain(programs, "Shopper");
            OpenShop(client);
            client.Send("click FilterButtonFrame(Clone)#4/Body");
            client.Screen("  Title: Flak jacket\n  Description: Flak jacket.\n  PriceRegularText: 200\n");
            for (int i = 1; i <= 6; i++)
            {
                client.Send("click ShopItemSmallFrame(Clone)#0/BuyButton/Body");
                client.WaitFor(i == 6 ? "\\[->\\] BuyItemAnswer: 101, 1501$" : "\\[->\\] OnMoneyChange: " + (1000 - 200 * i) + ", 10$");
                client.Screen(i == 6 ? "form PaymentConfirmForm" : "AvailableText: " + 25 * i + "\n");
            }
            client.WaitFor("\\[<-\\] ShowConfirmRequest: 6, ");
            client.Screen("form PaymentConfirmForm\n(.|\n)*  Title: Mbox notenough gold top\n(.|\n)*  Text: 1000\n");

            client.Send("click CurrencyShopItemFrame/BuyButton");
            client.WaitFor("InApp ~ purchase: sku = gold_usd_\\d+_1");
            client.WaitFor("InApp ~ OnPurchaseFailedEvent: .*Billing service is not available");
            client.Screen("form TopForm\n  Text: 0\n  Text: 10\n(.|\n)*form LobbyShopForm");
            Thread.Sleep(1000);
            Assert.Equal("0, 10", Regex.Matches(client.Text, "OnMoneyChange: (\\d+, \\d+)").Last().Groups[1].Value);
            client.Quit();
        }
    }

    // The rules under the jobs: the gold path takes the price only when it is there
    // (IsEnoughMoney), a weapon upgrade above the person's rank is refused (CanBuyItem), and the
    // diamond path changes nothing in the lobby (the auth server charges; emeraldHack is off).
    [Fact]
    public void GoldIsTakenOnlyWhenEnoughAndDiamondsAndRanksAreCheckedElsewhere()
    {
        ServerDataCollections data = LoadData();
        LobbyLogin login = new LobbyLogin(true);
        login.AddGold(120, GetCurrencySource.None);

        int price;
        Item elixir = data.GetItemById(131);
        Assert.True(elixir.IsEnoughMoney(login, true, out price));
        Assert.Equal(50, price);
        Assert.Equal(70, login.Gold);
        Assert.False(data.GetItemById(1501).IsEnoughMoney(login, true, out price));
        Assert.Equal(70, login.Gold);
        Assert.False(elixir.IsEnoughMoney(login, false, out price));

        Assert.True(data.BuyItem(131, true, login, false, false, BuyItemSource.LobbyShop, null));
        Assert.Equal(20, login.Gold);
        Assert.False(data.BuyItem(131, true, login, false, false, BuyItemSource.LobbyShop, null));
        Assert.Equal(20, login.Gold);
        Assert.False(data.BuyItem(1601, false, login, false, false, BuyItemSource.LobbyShop, null));
        Assert.Equal(20, login.Gold);

        Errors error;
        Item upgrade = data.GetItemById(1311);
        Assert.False(upgrade.CanBuyItem(data, login, null, out error));
        Assert.Equal(Errors.NotEnoughRank, error);
        Assert.True(elixir.CanBuyItem(data, login, null, out error));
        Assert.Equal(Errors.Success, error);
    }

    // The shop filters are listed in the order of their ids (LobbyShopForm marks the tab whose
    // position equals the filter id), with the ids the client names: Discount 10 (the sale
    // layout), gold packs 6, diamond packs 7, premium 8 and the accessories' first filter 11.
    [Fact]
    public void ShopFilterIdsAreTheirPositionsAndTheIdsTheClientNames()
    {
        FilterInfos filters = LoadData().GetShopFilters();
        for (int i = 0; i < filters.Items.Count; i++)
        {
            Assert.Equal(i, filters.Items[i].Id);
        }
        Assert.Equal("Sale", filters.Items[(int)FilterType.Discount].Name);
        Assert.Equal("GoldPack", filters.Items[(int)FilterType.Gold].Name);
        Assert.Equal("GoldPack", filters.Items[(int)CurrencyShopType.Gold].Name);
        Assert.Equal("DiamondPack", filters.Items[(int)CurrencyShopType.Emerald].Name);
        Assert.Equal("Premium", filters.Items[(int)FilterType.Premium].Name);
        Assert.Equal(FilterType.Accessory, filters.Items[11].FilterType);
    }

    // Job 7: Play on the mode's waiting form opens LobbyStartGameShopForm on the Ammo tab with
    // the class's heavy ammo for 100 gold and the bag strip (BagItemsIconResponse: bird, health and
    // energy elixirs 3 each); Buy takes the gold, Take puts the heavy ammo into the bag (50), and a
    // bought elixir raises its bag count to 4.
    [Fact]
    public void TheShopBeforeAMatchBuysTakesAndShowsTheBag()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run client = SignInTests.EnterLobbyAgain(programs, "Shopper");
            client.Send("click PlayButton");
            client.Send("click DeathmatchButton");
            client.Screen("form LobbyGroupSearchForm");
            client.Send("click PlayButton");
            client.WaitFor("\\[->\\] BagItemsIconResponse");
            client.Screen("form LobbyStartGameShopForm\n  Title: [\\w ]+ ammo\n(.|\n)*  Title: [\\w ]+ heavy ammo\n(.|\n)*  PriceRegularText: 100\n(.|\n)*  text: 3\n  text: 3\n  text: 3\n");
            client.Send("click ShopItemFrame(Clone)#1/BuyButton/Body");
            client.WaitFor("\\[->\\] BuyItemAnswer: 0, 11\\d1$");
            client.WaitFor("\\[->\\] OnMoneyChange: 900, 10$");
            client.Screen("form TopForm\n  Text: 900\n(.|\n)*  AvailableText: 50\n(.|\n)*  TakeButton: Shop take\n");
            client.Send("click ShopItemFrame(Clone)#1/TakeButton");
            client.WaitFor("\\[->\\] TakeItemResponse");
            client.Screen("  TakeButton: Shop taken\n(.|\n)*  text: 50\n  text: 3\n  text: 3\n  text: 3\n");
            client.Send("click FilterButtonFrame(Clone)#3/Body");
            client.Screen("  Title: Health elixir\n");
            client.Send("click ShopItemFrame(Clone)#0/BuyButton/Body");
            client.WaitFor("\\[->\\] OnMoneyChange: 850, 10$");
            client.Screen("  text: 50\n  text: 3\n  text: 4\n  text: 3\n");
            client.Quit();
        }
    }

    // Job 8: after a match (the client and two bots, a 20 s Deathmatch of three in the test's
    // remote config) the lobby opens LobbyRewardForm with the match's gold and the reward shop
    // (RewardShopItemAnswer); Buy there (autoTake) takes the elixir's price.
    [Fact]
    public void TheRewardShopAfterAMatchShowsTheRewardAndSells()
    {
        using (Programs programs = new Programs())
        {
            string data = programs.CopyData("TimeSec=\"20\" EndPointTimeSec=\"10\" Members=\"3\"");
            programs.MakeUpdate();
            programs.StartAuthAndLobby(out Programs.Run auth, data);
            Programs.Run client = programs.StartGuest();
            client.WaitFor("\\[->\\] LobbyInfo: , \\d+");
            client.Send("type InputField Warrior");
            client.Send("click HugeButton");
            client.WaitFor("\\[->\\] GroupInfo: GameId = \\d+, GameType = Deathmatch");
            programs.StartPlayerAs("bot1", "bot");
            programs.StartPlayerAs("bot2", "bot");
            client.WaitFor("GuiLocation loaded successfully");
            client.WaitFor("\\[->\\] SendStatistic: 0, ");
            client.Screen("form LocationRatingTutorialForm\n");
            client.Send("click OkButton");
            client.WaitFor("\\[->\\] RewardShopItemAnswer: PersonId = -1, FilterId = -1, Count = 4");
            string gold = Regex.Matches(client.Text, "OnMoneyChange: (\\d+), ").Last().Groups[1].Value;
            client.Screen("form LobbyRewardForm\n(.|\n)*  Title: Health elixir\n  Description: Health elixir.\n  PriceRegularText: 50\n(.|\n)*  Text: \\d+\n  Text: \\d+\n  Text: \\d+\n");
            client.Send("click ShopItemFrame(Clone)#2/BuyButton/Body");
            client.WaitFor("\\[->\\] BuyItemAnswer: 0, 131$");
            client.WaitFor("\\[->\\] OnMoneyChange: " + (int.Parse(gold) - 50) + ", ");
            client.Screen("form LobbyRewardForm\n(.|\n)*  Title: Health elixir\n(.|\n)*  AvailableText: 4\n");
            client.Quit();
        }
    }

    // Job 9: the person frame's wagon opens SpecialOfferForm (promotions.xml's PaymentPromotion,
    // 24 h) whose OK goes to the diamond packs; the second wagon opens SpecialItemOfferForm (the
    // ItemOfferPack: 3 elixirs and 500 gold for 10 diamonds), whose OK buys item 322 through the
    // auth stand-in.
    [Fact]
    public void TheSpecialOffersShowTheirTimersAndTheItemOfferIsBought()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run auth;
            Programs.Run client = SignInTests.EnterLobbyAgain(programs, "Shopper", out auth);
            client.Send("click VagonImage");
            client.WaitFor("\\[->\\] SpecialOfferResponse");
            client.Screen("form SpecialOfferForm\n  Timer: 00:23:59:\\d\\d\n");
            client.Send("click OkButton");
            client.Screen("form LobbyCurrencyShopForm\n  Title: 10 diamonds\n");
            client.Send("click BackButton");
            client.Screen("form LobbyMenuForm");

            client.Send("click VagonItemImage");
            client.Screen("form SpecialItemOfferForm\n  OkButton: 10\n  Timer: 00:23:59:\\d\\d\n  Text: \n  Text: 3\n  Text: 500\n");
            client.Send("click OkButton");
            auth.WaitFor("Account \\d+: reason 1, summ 10, diamonds 0$");
            client.WaitFor("\\[->\\] BuyItemAnswer: 0, 322$");
            client.WaitFor("\\[->\\] OnMoneyChange: 1500, 0$");
            client.Screen("form LobbyMenuForm(.|\n)*form TopForm\n  Text: 1500\n  Text: 0\n");
            client.Quit();
        }
    }

    // Job 10 (its rules; a medal comes only from a kill in battle): the lobby's MinigameGetInfo
    // draws a reward of remoteconfig's MiniGame (50 gold or an elixir) and pays it, one per medal;
    // the next try on sale is MiniGameTryItems[tries], and CanBuyItem marks any other slot
    // LogicError while it still answers true (as written).
    [Fact]
    public void TheMinigameDrawsAPaidRewardAndSellsOnlyTheNextTry()
    {
        ServerDataCollections data = LoadData();
        System.Xml.XmlDocument remote = new System.Xml.XmlDocument();
        string root = typeof(ShopTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "RepoRoot").Value;
        remote.Load(System.IO.Path.Combine(root, "stubs/AuthServer/data/remoteconfig.xml"));
        data.InitRemoteConfig(remote.DocumentElement);
        LobbyLogin login = new LobbyLogin(true);
        Assert.NotNull(data.miniGame.Hit(data, login, 0));
        Assert.True(login.Gold == 50 || login.elixires[131] == 1, "gold " + login.Gold);

        Assert.Equal(9, data.MiniGameTryItems.Count);
        login.Person.MiniGameMaxTryCount = 1;
        Errors error;
        Assert.True(data.GetItemById(332).CanBuyItem(data, login, null, out error));
        Assert.Equal(Errors.Success, error);
        Assert.True(data.GetItemById(331).CanBuyItem(data, login, null, out error));
        Assert.Equal(Errors.LogicError, error);
    }

    // Job 11: the top bar's premium button opens the shop on filter 8; buying the 7-day premium
    // (20 diamonds, the auth stand-in started with 30 more) sends BuyPremium with its seconds and
    // the premium timer runs in the top bar, also after a reconnect.
    [Fact]
    public void PremiumOpensFilter8AndBuyingItStartsTheTimer()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run auth;
            Programs.Run client = SignInTests.EnterLobbyAgain(programs, "Shopper", out auth, "--start-diamonds", "30");
            client.Screen("form TopForm\n  Text: 1000\n  Text: 40\n  Timer: \n");
            client.Send("click PremiumButton/Body");
            client.WaitFor("\\[->\\] ShopItemsAnswer: PersonId = \\d, FilterId = 8, Count = 1");
            client.Screen("form LobbyShopForm\n  Title: Premium 7 days\n  Description: Premium 7 days.\n  PriceRegularText: 20\n");
            client.Send("click ShopItemSmallFrame(Clone)#0/BuyButton/Body");
            auth.WaitFor("Account \\d+: reason 1, summ 20, diamonds 20$");
            client.WaitFor("\\[->\\] BuyPremium: 60479\\d$");
            client.Screen("form TopForm\n  Text: 1000\n  Text: 20\n  Timer: 6d:23:59:\\d\\d\n");
            client.Quit();

            client = programs.StartGuest();
            client.Screen("form TopForm\n  Text: 1000\n  Text: 20\n  Timer: 6d:23:5\\d:\\d\\d\n");
            client.Quit();
        }
    }

    private static ServerDataCollections LoadData()
    {
        AppConfig cfg = new AppConfig();
        ServerDataCollections data = new ServerDataCollections(cfg, new GameEventManager());
        bool ready = false;
        data.Load(new ResourceManager(null, null, cfg, null), new PathBuilder(cfg).GetShooterXml(),
            (s, e) => ready = true, (s, e) => Assert.Fail("cfg/shooter did not load"));
        Assert.True(ready);
        return data;
    }

    // The shop button, and the filter tabs once they are there.
    private static void OpenShop(Programs.Run client)
    {
        client.Send("click ShopButton/Body");
        client.Screen("form LobbyShopForm(.|\n)*  FilterButtonFrame\\(Clone\\)/Body: on\n");
    }
}
