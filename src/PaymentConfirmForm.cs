/*
 * Confirmation dialog for buying a currency pack in the lobby. InitControls locates the frame's
 * texts, icon, value and bonus panels and buttons, then hides the frame until a ShopItem is
 * assigned through Data. The Data setter fills the title, description, panels and buy label from
 * the item and localization. It also caches the item's purchase fields, which the buy button later
 * passes to the form manager. Hide hides the frame again and, unless the dialog was opened from a
 * location shortfall, restores the shop form's previous filter.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


internal class PaymentConfirmForm : GuiForm
{
    protected string selectedTitle;
    protected string deselectedTitle;

    protected Button Buy;
    protected Button Free;
    protected Button Cancel;

    protected GuiControl frameGui;
    protected GuiControl signGui;
    protected GuiControl bestPricePanelGui;
    protected GuiControl descriptionGui;
    protected GuiControl discountTextGui;
    protected GuiControl buyGui;
    protected GuiControl cancelGui;
    protected GuiControl goldPriceGui;

    protected Text goldPriceText;
    protected Text TitleTop;
    protected Text title;
    protected Text description;
    protected Text bestPriceText;
    protected Text timerText;
    protected Image icon;
    protected Sprite originalIcon;
    protected int available;
    protected Text buyText;
    protected Text discountValueText;
    protected Animator buyAnimator;

    protected ValuePanelInfo valuePanel;
    protected ValuePanelInfo bonusPanel;

    protected SignType sign;
    /// <summary>
    /// Both prices are -1 until an item is assigned; the Data setter then overwrites them with the
    /// item's prices.
    /// </summary>
    protected int priceDiamond = -1;
    protected int priceGold = -1;

    protected int count = 1;

    public int ItemId;
    protected string ShopType;
    protected bool isGold;
    protected bool isAvailable;
    protected bool isTutorial;

    public LocationItem ItemType;

    /// <summary>
    /// Purchase fields copied from the assigned ShopItem; the buy listener forwards them unchanged
    /// to BuyCurrencyFromLocation.
    /// </summary>
    protected int PointId;
    protected int PointPrice;
    protected int PointBase;
    protected int PointSumm;
    protected string PointBonus;
    protected string PointMaker;
    protected string PointCurrency;
    protected string PointName;
    protected string PointImage;
    protected string PointType;
    protected string ExternPoint;

    /// <summary>
    /// Filter restored on the shop form when this dialog hides; it stays -1 until a caller sets it.
    /// </summary>
    public int prevShopFilter = -1;
    /// <summary>
    /// When true, Hide leaves the shop form's filter unchanged.
    /// </summary>
    public bool notEnoughFromLocation = false;

    private IInAppPurchaseManager inAppPurchasing;

    /// <summary>
    /// A caller sets this before assigning Data so the title comes from the item's own template
    /// instead of the not-enough text; the setter resets it to false after using it.
    /// </summary>
    public bool IsConfirm;

    public PaymentConfirmForm(FormManager lobbyManager, NetworkManager networkManager, EntityManager entityManager, PlayerPersistentData playerData, IInAppPurchaseManager inAppPurchasing)
        : base(lobbyManager, networkManager, entityManager, playerData)
    {
        this.inAppPurchasing = inAppPurchasing;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override FormType Type
    {
        get { return FormType.PaymentConfirm; }
    }

    public override string PrefabName
    {
        get { return "PaymentConfirmForm"; }
    }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        if (Root == null || RootControl == null)
        {
            return;
        }
        InitControls();
    }

    protected override GameObject GetDefaultGuiControl()
    {
        // Focus starts on Buy, so InitControls must have found the buy button.
        return Buy.gameObject;
    }

    public void InitControls()
    {
        GuiControl control;

        // The Top header and its Text child are expected to exist; their text is exposed through
        // TopTitle.
        control = RootControl.Find("Top");
        GuiControl topTitle = control.Find("Text");
        TitleTop = topTitle.GetComponent<Text>();

        frameGui = RootControl.Find("CurrencyShopItemFrame");

        if (frameGui != null)
        {
            control = frameGui.Find("Title");
            if (control != null)
            {
                title = control.GetComponent<Text>();
            }

            descriptionGui = frameGui.Find("Description");
            if (descriptionGui != null)
            {
                description = descriptionGui.GetComponent<Text>();
            }

            buyGui = frameGui.Find("BuyButton");
            if (buyGui != null)
            {
                control = buyGui.Find("Text");
                if (control != null)
                {
                    buyText = control.GetComponent<Text>();
                }

                Buy = buyGui.GetComponent<Button>();
                if (Buy != null)
                {
                    Buy.onClick.AddListener(() => {
                        if (formManager != null)
                        {
                            // Only currency packs trigger a purchase; for any other ShopType the
                            // click does nothing, not even closing the form.
                            if (ShopType == "DiamondPack" || ShopType == "GoldPack")
                            {
                                formManager.BuyCurrencyFromLocation(
                                    PointId,
                                    PointPrice,
                                    PointBase,
                                    PointSumm,
                                    PointBonus,
                                    PointMaker,
                                    PointCurrency,
                                    PointName,
                                    PointImage,
                                    PointType,
                                    ExternPoint
                                    );
                                // The form closes right after the purchase is handed off, without
                                // waiting for its result.
                                formManager.OnFormBack();
                            }
                        }
                    });
                }
            }

            control = frameGui.Find("FreeButton");
            if (control != null)
            {
                Free = control.GetComponent<Button>();
                if (Free != null)
                {
                    Free.onClick.AddListener(() => {
                        if (formManager != null)
                        {
                            // Starts the get-emeralds flow through the form manager, then closes
                            // this dialog.
                            formManager.OnGetEmeraldsButtonClick();
                            formManager.OnFormBack();
                        }
                    });
                }
            }

            cancelGui = frameGui.Find("CancelButton");
            if (cancelGui != null)
            {
                Cancel = cancelGui.GetComponent<Button>();
                if (Cancel != null)
                {
                    Cancel.onClick.AddListener(() =>
                    {
                        if (formManager != null)
                        {
                            formManager.OnFormBack();
                        }
                    });
                }
            }

            control = frameGui.Find("Icon");
            if (control != null)
            {
                icon = control.GetComponent<Image>();
                if (icon != null)
                {
                    // The prefab's initial sprite is kept before any item replaces it.
                    originalIcon = icon.sprite;
                }
            }

            control = frameGui.Find("ValuePanel");
            if (control != null)
            {
                valuePanel = new ValuePanelInfo(control);
            }

            control = frameGui.Find("BonusPanel");
            if (control != null)
            {
                bonusPanel = new ValuePanelInfo(control);
            }
        }

        // The frame starts hidden; the Data setter shows it once an item is assigned.
        if (frameGui != null)
        {
            frameGui.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// This and the text accessors below return an empty string when their control was not found,
    /// and ignore writes in that case.
    /// </summary>
    public string TopTitle
    {
        get
        {
            if (TitleTop != null)
            {
                return TitleTop.text;
            }
            return string.Empty;
        }
        set
        {
            if (TitleTop != null)
            {
                TitleTop.text = value;
            }
        }
    }

    public string Title
    {
        get
        {
            if (title != null)
            {
                return title.text;
            }

            return string.Empty;
        }
        set
        {
            if (title != null)
            {
                title.text = value;
            }
        }
    }

    public string Description
    {
        get
        {
            if (description != null)
            {
                return description.text;
            }
            return string.Empty;
        }
        set
        {
            if (description != null)
            {
                description.text = value;
            }
        }
    }

    public Sprite Icon
    {
        get
        {
            if (icon != null)
            {
                return icon.sprite;
            }
            return null;
        }
        // Assigning null hides the icon object instead of clearing the sprite; a non-null sprite
        // reactivates the object and shows the new image.
        set
        {
            if (icon != null)
            {
                if (value != null)
                {
                    icon.gameObject.SetActive(true);
                    icon.sprite = value;
                }
                else
                {
                    icon.gameObject.SetActive(false);
                }
            }
        }
    }

    public ShopItem Data
    {
        get
        {
            // Builds a new ShopItem from ItemId alone, so the other fields written through the
            // setter are not read back.
            return new ShopItem(ItemId);
        }
        set
        {
            // A null item is ignored, which leaves the previous content and frame state in place.
            if (value != null)
            {
                ShopType = value.Type;
                isAvailable = value.Available;
                isTutorial = value.IsTutorial;

                // Display text is filled only when localization is available; the prices and
                // purchase fields below are copied either way.
                if (localizationManager != null)
                {
                    // Store-formatted price string, used as the buy label for currency packs.
                    string text = inAppPurchasing.GetPriceFormatted(value.PointId, value.PointType, value.PointCurrency);

                    bool gold = ShopType == "GoldPack";
                    bool diamond = ShopType == "DiamondPack";

                    // For a confirm request the title comes from the item's template; otherwise a
                    // gold pack gets the gold shortfall title, and every other type, diamond packs
                    // included, gets the emerald one.
                    if (IsConfirm)
                    {
                        Title = localizationManager.MessageTemplatesStorage.getItemTitle((uint)value.ItemId);
                        IsConfirm = false;
                    }
                    else if (gold)
                    {
                        Title = localizationManager.Translate("lobby_mbox_notenough_gold_top");
                    }
                    else
                    {
                        Title = localizationManager.Translate("lobby_mbox_notenough_ems_top");
                    }

                    Description = localizationManager.Translate("lobby_shop_currency_get");

                    // The value panel shows the base amount without the bonus: for example, Count
                    // 150 with Bonus 50 shows 100 here and 50 on the bonus panel.
                    valuePanel.SetValue(value.Count - value.Bonus, diamond, gold);
                    bonusPanel.SetBonus(value.Bonus, diamond, gold, 50);

                    valuePanel.IsGold = gold;
                    bonusPanel.IsGold = gold;

                    if (buyText != null)
                    {
                        // Currency packs show the store price on the buy button; any other type
                        // shows the generic translated buy label.
                        if (ShopType == "DiamondPack" || ShopType == "GoldPack")
                        {
                            buyText.text = text;
                        }
                        else
                        {
                            buyText.text = localizationManager.Translate("lobby_shop_buy");
                        }
                    }
                }

                priceDiamond = value.DiamondPrice;
                priceGold = value.GoldPrice;

                ItemId = value.ItemId;

                PointId = value.PointId;
                PointPrice = value.PointPrice;
                // Uses the same split as the panels: with Count 150 and Bonus 50, PointBase is 100
                // and PointSumm is 150.
                PointBase = value.Count - value.Bonus;
                PointSumm = value.Count;
                PointBonus = value.PointBonus;
                PointMaker = value.PointMaker;
                PointCurrency = value.PointCurrency;
                // Read back from the title set above, so the purchase name matches what the dialog
                // shows; without localization it keeps the title's previous text.
                PointName = Title;
                PointImage = value.PointImage;
                PointType = value.PointType;
                ExternPoint = value.ExternPoint;

                if (frameGui != null)
                {
                    frameGui.gameObject.SetActive(true);
                }
            }
        }
    }

    public override void Hide()
    {
        if (frameGui != null)
        {
            frameGui.gameObject.SetActive(false);
        }

        // The shop filter is restored only when the dialog was not opened from a location
        // shortfall; false is passed to SetFilter as is.
        if (!notEnoughFromLocation)
        {
            LobbyShopForm form = formManager.Get(FormType.Shop) as LobbyShopForm;

            if (form != null)
            {
                form.SetFilter(prevShopFilter, false);
            }
        }

        base.Hide();
    }
}
