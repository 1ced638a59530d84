/*
 * Shows the player's guild details and lets them buy one fixed item, identified by
 * TREASURE_ITEM_ID. Show asks the lobby server for guild info, and OnGuildInfo writes the reply
 * into the labels and keeps the tax as the price. The buy button sends a purchase request.
 * OnBuyItemAnswer ignores answers for other items. On success it asks for guild info again so the
 * labels refresh; on failure it passes the error and the stored price to the form manager.
 * Handlers are attached in Init and removed in Dispose, so those two calls must be paired.
 */
using UnityEngine;
using UnityEngine.UI;

class LobbyGuildTreasureForm : GuiForm
{
    /// <summary>
    /// Item id used for the purchase request, for filtering buy answers and for loading the icon.
    /// </summary>
    const int TREASURE_ITEM_ID = 321;
    
    Text PriceValue;
    Text CurrencyValue;
	Text NameValue;
	Text MembersValue;	
	Text TaxValue;
	Button BuyButton;
    Image Icon;

    AppConfig config;
    /// <summary>
    /// Last tax value received in OnGuildInfo. It stays 0 until the first guild reply, and a failed
    /// purchase reports it as the price.
    /// </summary>
    int price = 0;
	
	public LobbyGuildTreasureForm(FormManager formManager,
        EntityManager entityManager,
        NetworkManager networkManager,
        AppConfig config,
        PlayerPersistentData playerData)
        : base(formManager, networkManager, entityManager, playerData)
	{
        this.config = config;
	}
    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
    public override FormType Type { get { return FormType.GuildTreasureForm; } }
    public override string PrefabName { get { return "LobbyGuildTreasureForm"; } }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        // Without a loaded root there are no controls to look up, so neither the network handlers
        // nor the controls are set up.
        if (Root == null || RootControl == null)
            return;

        if (networkManager != null)
        {
            networkManager.Lobby.OnGuildInfo += new LobbyRpcListener.GuildInfoHandler(OnGuildInfo);
            networkManager.Lobby.OnBuyItemAnswer += new LobbyRpcListener.BuyItemAnswerHandler(OnBuyItemAnswer);

        }

        InitControls();        
	}
    public void InitControls()
    {
        // Each lookup is guarded, so a prefab missing a named child just leaves that field null,
        // and every later write checks its field first.
        GuiControl FormButton = RootControl.Find("BuyButton");
        if (FormButton != null)
        {
            BuyButton = FormButton.GetComponent<Button>();
            if (BuyButton != null)
            {
                BuyButton.onClick.AddListener(delegate
                {
                    if (networkManager != null)
                        networkManager.Lobby.OnBuyItemRequest(TREASURE_ITEM_ID, true);                    
                });
            }
        }

        GuiControl ItemFrame = RootControl.Find("ShopItemFrame");
        if (ItemFrame != null)
        {
            GuiControl IconControl = ItemFrame.Find("Icon");
            if (IconControl != null)
            {
                Icon = IconControl.GetComponent<Image>();
            }
        }

        GuiControl priceControl = RootControl.Find("PriceValue");

        if (priceControl != null)
        {
            PriceValue = priceControl.GetComponent<Text>();
        }
        GuiControl currencyControl = RootControl.Find("CurrencyValue");
        if (currencyControl != null)
        {
            CurrencyValue = currencyControl.GetComponent<Text>();
        }
		
        GuiControl nameControl = RootControl.Find("NameValue");
        if (nameControl != null)
        {
            NameValue = nameControl.GetComponent<Text>();
        }
        GuiControl membersControl = RootControl.Find("MembersValue");
        if (membersControl != null)
        {
            MembersValue = membersControl.GetComponent<Text>();
        }
        GuiControl taxControl = RootControl.Find("TaxValue");
        if (taxControl != null)
        {
            TaxValue = taxControl.GetComponent<Text>();
        }
    }

    protected override GameObject GetDefaultGuiControl()
    {
        return BuyButton.gameObject;
    }

    void OnBuyItemAnswer(int errorCode, int itemId)
    {
        if (itemId != TREASURE_ITEM_ID)
            return;

        // An error code of 0 counts as success here; guild info is requested again so the labels
        // are refreshed from the server.
        if (errorCode == 0)
        {
            if (networkManager != null)
                networkManager.Lobby.SendGuildInfoRequest();
        }
        else
        {
            if (formManager != null)
                formManager.OnBuyError(errorCode, false, true, price, -1, false);
        }
    }

    void OnGuildInfo(Guild guild)
    {
        // The price and tax labels both show getTax(). The currency label shows goldInChest, and
        // the members label shows the count of loginGuilds.
        price = guild.getTax();

        if (PriceValue != null)
            PriceValue.text = guild.getTax().ToString();

        if (CurrencyValue != null)
            CurrencyValue.text = guild.goldInChest.ToString();
        
        if (NameValue != null)
            NameValue.text = guild.Name;
        if (MembersValue != null)
            MembersValue.text = guild.loginGuilds.Count.ToString();
        if (TaxValue != null)
            TaxValue.text = guild.getTax().ToString();
    }

    public override void Show()
    {
        if (networkManager != null)
            networkManager.Lobby.SendGuildInfoRequest();

        // The icon is loaded only while its sprite is empty, so reopening the form does not load
        // it again.
        if (formManager != null && Icon != null && Icon.sprite == null)
            formManager.UpdateItemIcon(Icon, TREASURE_ITEM_ID);

        base.Show();
    }

    public override void Dispose()
    {
        if (networkManager != null)
        {
            // Removing a newly built delegate works because delegates compare equal by target and
            // method, so this undoes the subscription made in Init.
            networkManager.Lobby.OnGuildInfo -= new LobbyRpcListener.GuildInfoHandler(OnGuildInfo);
            networkManager.Lobby.OnBuyItemAnswer -= new LobbyRpcListener.BuyItemAnswerHandler(OnBuyItemAnswer);
        }
        base.Dispose();
    }
}
