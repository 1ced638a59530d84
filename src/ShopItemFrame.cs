/*
 * Shows one lobby shop entry. InitFormControls finds named child controls once, and the Data
 * setter then fills them from a ShopItem, branching on its Type string to pick the price layout,
 * the take, wear or take-weapon toggle, the buy and look buttons, and the rank and upgrade panels.
 * Clicks reach subscribers through OnBuy, OnLook and ValueChange; currency packs are first offered
 * to formManager.BuyCurrencyFromLobby. A discount countdown and a free-ammo countdown hook
 * RootControl.OnUpdate and raise OnDiscountFinish or OnFreeAmmoTimeFinish when they run out. Data,
 * SetGoldPrice, SetDiamondPrice and ToggleGroup use the bound controls without null checks, so
 * InitFormControls must run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Класс фрейма для предмета магазина.
/// </summary>
internal class ShopItemFrame: GuiFrame
{
	/// <summary>
	/// Stores the collaborators. A null localizationManager or playerData is tolerated in many
	/// places: Title falls back to the item id, and UpdateWeaponInfo returns without doing
	/// anything.
	/// </summary>
	public ShopItemFrame(FormManager formManager, LocalizationManager localizationManager, PlayerPersistentData playerData, ILogger logger) :
		base(formManager)
	{
		this.localizationManager = localizationManager;
        this.playerData = playerData;
		this.logger = logger;
	}

    /// <summary>
    /// Set only when StartTimer subscribes a nonzero countdown to OnUpdate. StartTimer reads it to
    /// stop the previous run first, so OnTimerUpdate is never subscribed twice.
    /// </summary>
    private bool isTimerStarted = false;

    #region Public properties

    // Заголовок

    public string Title
    {
        get
        {
            // Returns an empty string when no "Title" child was found; in that case the setter
            // drops the value.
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

    // Описание

    public string Description
    {
        get
        {
            // ApplyDescriptionParameters reads and writes the text through this property, so with
            // no "Description" child the placeholder pass works on an empty string.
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

    // Цена покупки в алмазах

	private int priceDiamond = -1;

    /// <summary>
    /// priceDiamond starts at -1. The setter stores the value only when both regular-layout texts
    /// and both templates exist; otherwise the assignment is dropped. Example with PremiumDiscount
    /// 0.75 and value 99: the regular text is formatted with 99 and the premium text with
    /// (int)74.25 = 74. isPremiumFree forces the premium figure to 0.
    /// </summary>
    public int PriceDiamond
	{
		get { return priceDiamond; }
		set 
		{
			if (priceText != null && pricePremiumText != null && !string.IsNullOrEmpty(priceTemp) && !string.IsNullOrEmpty(pricePremiumTemp))
			{
				priceText.text = string.Format(priceTemp, value);
                pricePremiumText.text = string.Format(pricePremiumTemp, isPremiumFree ? 0 : (int)(value * formManager.PremiumDiscount));
				priceDiamond = value;
			}
		}
	}

	// Цена покупки в золоте

    private int priceGold = -1;

    /// <summary>
    /// Same rules as PriceDiamond, applied to gold. The -1 starting value matters: the Data setter
    /// treats DiamondPrice 0 together with GoldPrice -1 as a free item.
    /// </summary>
    public int PriceGold
	{
		get { return priceGold; }
		set
		{
            if (priceText != null && pricePremiumText != null && !string.IsNullOrEmpty(priceTemp) && !string.IsNullOrEmpty(pricePremiumTemp))
			{
				priceText.text = string.Format(priceTemp, value);
                pricePremiumText.text = string.Format(pricePremiumTemp, isPremiumFree ? 0 : (int)(value * formManager.PremiumDiscount));
				priceGold = value;
			}
		}
	}

    // Цена покупки в алмазах (вывод прем цены)

    public int PremiumDiamond
    {
        get { return priceDiamond; }
        // Fills the premium-layout pair. premiumPremiumText gets the discounted figure and
        // premiumRegularText the full one. It shares the priceDiamond backing field with
        // PriceDiamond, so both getters return the same number whichever layout SetDiamondPrice
        // chose.
        set
        {
            if (premiumPremiumText != null && premiumRegularText != null && !string.IsNullOrEmpty(premiumPremiumTemp) && !string.IsNullOrEmpty(premiumRegularTemp))
            {
                premiumPremiumText.text = string.Format(premiumPremiumTemp, isPremiumFree ? 0 : (int)(value * formManager.PremiumDiscount));
                premiumRegularText.text = string.Format(premiumRegularTemp, value);
                priceDiamond = value;
            }
        }
    }

    // Цена покупки в золоте (вывод прем цены)

    public int PremiumGold
    {
        get { return priceGold; }
        // The gold counterpart of PremiumDiamond. It writes priceGold only when both premium texts
        // and their templates are present.
        set
        {
            if (premiumPremiumText != null && premiumRegularText != null && !string.IsNullOrEmpty(premiumPremiumTemp) && !string.IsNullOrEmpty(premiumRegularTemp))
            {
                premiumPremiumText.text = string.Format(premiumPremiumTemp, isPremiumFree ? 0 : (int)(value * formManager.PremiumDiscount));
                premiumRegularText.text = string.Format(premiumRegularTemp, value);
                priceGold = value;
            }
        }
    }

	// Количество, доступное пользователю
	
	private int available = 0;
	
	/// <summary>
	/// If availableText or its template is missing, the value is dropped and the getter keeps
	/// returning the previous count (0 at first). The Data setter's take-toggle logic and the
	/// Active setter read this getter, not the separate availableCount field.
	/// </summary>
	public int AvailableCount
	{
		get { return available; }
		set 
		{
			if (availableText != null && !string.IsNullOrEmpty(availableTemp))
			{
			 	availableText.text = string.Format(availableTemp, value);
				available = value;
			}
		}
	}

    // Купленное количество

    private int count = 1;

	/// <summary>
	/// A value above 1 is shown as its number, and the CountPanel is shown. Any value of 1 or less
	/// clears the text and hides the panel, but is still stored. Example: 5 shows "5"; 1 shows
	/// nothing. countText is used without a null check, so a "CountText" child is required.
	/// </summary>
	public int Count
	{
        get { return count; }
        set
        {
            if (value > 1)
            {
                countText.text = value.ToString();
                count = value;
            }
            else
            {
                countText.text = string.Empty;
                count = value;
            }

            if (countPanelGui != null)
            {
                countPanelGui.gameObject.SetActive(value > 1);
            }
        }
	}
	
	// Иконка
	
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
		// Passing null hides the Image rather than clearing its sprite, so the previous sprite
		// remains on the hidden object and the getter still returns it.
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

    // Иконка

    public Sprite IconBack
    {
        get
        {
            if (iconBack != null)
            {
                return iconBack.sprite;
            }
            return null;
        }
        // Same show/hide rule as Icon, applied to the "IconBack" image.
        set
        {
            if (iconBack != null)
            {
                if (value != null)
                {
                    iconBack.gameObject.SetActive(true);
                    iconBack.sprite = value;
                }
                else
                {
                    iconBack.gameObject.SetActive(false);
                }
            }
        }
    }
	
	#endregion
	
	#region GuiControl properties
	
	/// <summary>
	/// This is the same "Sign" control under BuyButton that is passed as the sign argument of
	/// OnBuy.
	/// </summary>
	public GuiControl SignGui
	{
		get
		{
			return signGui;
		}
	}
	
	/// <summary>
	/// Группа переключателей, в котрой состоит экземпляр.
	/// </summary>
	public ToggleGroup ToggleGroup
	{
		// Accessories report the Wear toggle's group and other items the Take toggle's group. It
		// returns null when the relevant toggle was not found.
		get
		{
			if (Take != null && !isAccessory)
			{
				return Take.group;
			}
			else if (Wear != null && isAccessory)
            {
                return Wear.group;
            }
			return null;
		}
		
		// Assigning a group also rewires the toggle's single listener. Accessories use Wear;
		// WeaponUpgrade uses TakeWeapon and reports isWeapon true; everything else uses Take.
		// Switching on raises ValueChange and shows selectedTitle; switching off only shows
		// deselectedTitle. The Data setter clears listeners and groups and chooses those titles,
		// so this property must be assigned again after each Data assignment.
		set
		{
			if (Take != null && !isAccessory)
			{
                if (Type != "WeaponUpgrade")
                {
                    Take.group = value;
                    // Clearing before adding keeps exactly one handler however many times the
                    // group is assigned.
                    Take.onValueChanged.RemoveAllListeners();
                    Take.onValueChanged.AddListener((vl) =>
                    {
                        if (ValueChange != null && vl)
                        {
                            // The event receives ItemId even for weapon upgrades, whereas the look
                            // button sends Upgrade for non-accessories.
                            ValueChange(ItemId, isAccessory, false);
                            if (takeText != null && localizationManager != null)
                                takeText.text = localizationManager.Translate(selectedTitle);
                        }
                        else if (!vl && takeText != null && localizationManager != null)
                            takeText.text = localizationManager.Translate(deselectedTitle);
                    });
                }
                else 
                {
                    TakeWeapon.group = value;
                    TakeWeapon.onValueChanged.RemoveAllListeners();
                    TakeWeapon.onValueChanged.AddListener((vl) =>
                    {
                        if (ValueChange != null && vl)
                        {
                            ValueChange(ItemId, isAccessory, true);
                            if (takeWeaponText != null && localizationManager != null)
                                takeWeaponText.text = localizationManager.Translate(selectedTitle);
                        }
                        else if (!vl && takeWeaponText != null && localizationManager != null)
                            takeWeaponText.text = localizationManager.Translate(deselectedTitle);
                    });
                }
			}
			else if (Wear != null && isAccessory)
			{
				Wear.group = value;
                Wear.onValueChanged.RemoveAllListeners();
                Wear.onValueChanged.AddListener((vl) =>
                {
                    if (ValueChange != null && vl)
                    {
                        ValueChange(ItemId, isAccessory, false);
                        if (wearText != null && localizationManager != null)
                            wearText.text = localizationManager.Translate(selectedTitle);
                    }
                    else if (!vl && wearText != null && localizationManager != null)
                        wearText.text = localizationManager.Translate(deselectedTitle);
                });
			}
		}
	}
	
	/// <summary>
	/// Возвращает принадлежность экземпляра экрану.
	/// </summary>
	public override GuiSceneType Scene
	{
		// Always the lobby scene.
		get
		{
			return GuiSceneType.Lobby;
		}
	}
	
	/// <summary>
	/// Возвращает имя префаба для экземпляра.
	/// </summary>
	public override string PrefabName
	{
		get 
		{
			// Prefab name the GuiFrame base uses to create this frame's root.
			return "ShopItemFrame";
		}
	}
	
	#endregion
	
	#region Private Fields
	
    /// <summary>
    /// Localization keys chosen by the Data setter for each item type, such as
    /// "lobby_shop_take"/"lobby_shop_taken" or "lobby_shop_use"/"lobby_shop_used". They are
    /// translated when a toggle changes state.
    /// </summary>
    private string selectedTitle = null;
    private string deselectedTitle = null;
    /// <summary>
    /// Found under the "Body" child of BuyButton. Its click handler is attached once in
    /// InitFormControls.
    /// </summary>
    protected Button Buy = null;
    protected Button Premium = null;
    protected Button Look = null;
    /// <summary>
    /// Take, Wear and TakeWeapon are the three alternative selection toggles. The Data setter shows
    /// at most one of them for a given item.
    /// </summary>
    protected Toggle Take = null;
    protected Toggle Wear = null;
    protected Toggle TakeWeapon = null;
	private GuiControl signGui = null;
	private GuiControl countPanelGui = null;
    private GuiControl bestPricePanelGui = null;
	private GuiControl freeAmmoPanel = null;
    private Text title = null;
    private Text description = null;
    private Text priceText = null;
    private Text availableText = null;
    private Text countText = null;
    private Text takeText = null;
    private Text pricePremiumText = null;
    private Text premiumRegularText = null;
    private Text premiumPremiumText = null;
    private Text discountValueText = null;
    private Text bestPriceText = null;
    private Text timerText = null;
    private Text wearText = null;
    private Text takeWeaponText = null;
	private Text freeAmmoText = null;
	private Image icon = null;
    private Image iconBack = null;
    private Sprite originalIcon = null;
    private Image priceGemIconBig = null;
    private Image priceGoldIconBig = null;
    private Image priceGemIconSmall = null;
    private Image priceGoldIconSmall = null;

    /// <summary>
    /// Rich-text templates: {0} receives a font size and {1} the text to wrap.
    /// </summary>
    public const string EMERALD_COLOR_STR = "<size={0}><color=#35f9b4ff>{1}</color></size>";
    public const string GOLD_COLOR_STR = "<size={0}><color=#ffad00ff>{1}</color></size>";

    private Text buyText = null;
    private Animator buyAnimator = null;
    private Animator lookAnimator = null;
    private ValuePanelInfo valuePanel = null;
    private ValuePanelInfo bonusPanel = null;
    /// <summary>
    /// Icon id passed to formManager.UpdateItemIcon for the best-price badge background.
    /// </summary>
    private const int BEST_PRICE_ITEM_ID = 249;
    /// <summary>
    /// Copied from ShopItem.Sign in the Data setter and handed back by the Data getter.
    /// </summary>
    private SignType sign = SignType.None;

	/// <summary>
	/// Set from the Data setter and sent with OnBuy and ValueChange, and with OnLook for
	/// accessories.
	/// </summary>
	public int ItemId = 0;
	/// <summary>
	/// Every layout branch compares this against literals: "WeaponUpgrade", "DiamondPack",
	/// "GoldPack", "Premium", "ItemPack", "Equip", "Ammo" and "SecondAmmo".
	/// </summary>
	private string Type = string.Empty;
	/// <summary>
	/// Upgrade level from ShopItem. OnLook sends it for non-accessories, and the Data setter uses
	/// it to pick the levels compared in the upgrade panel.
	/// </summary>
	public int Upgrade = 0;
    private PlayerPersistentData playerData = null;
    /// <summary>
    /// Set by SetGoldPrice (true), SetDiamondPrice and SetFreeOrUnlimited (false), and passed to
    /// OnBuy as the chosen currency.
    /// </summary>
    protected bool isGold = false;
    /// <summary>
    /// ShopItem.Available. For weapon upgrades it is both the rank check returned by
    /// IsAvailableByRank and the isUpgradeAvailable argument of OnBuy.
    /// </summary>
    private bool isAvailable = false;
    protected bool isTutorial = false;
    private bool isAccessory = false;
    private bool isPremiumFree = false;

    /// <summary>
    /// Raw ShopItem.AvailableCount, stored unconditionally for IsWeaponAvailable. It is distinct
    /// from the AvailableCount property, which depends on its text control.
    /// </summary>
    private int availableCount = 0;
    /// <summary>
    /// Purchase parameters copied by the Data setter and forwarded unchanged to
    /// BuyCurrencyFromLobby when a currency pack's buy button is clicked.
    /// </summary>
    private int PointId = 0;
    private int PointPrice = 0;
    private int PointBase = 0;
    private int PointSumm = 0;
    private string PointBonus = string.Empty;
    private string PointMaker = string.Empty;
    private string PointCurrency = string.Empty;
    private string PointName = string.Empty;
    private string PointImage = string.Empty;
    private string PointType = string.Empty;
    private string ExternPoint = string.Empty;

    /// <summary>
    /// Filled with six UpgradeInfoHelper slots in InitFormControls and written by UpdateWeaponInfo.
    /// </summary>
    private List<UpgradeInfoHelper> upgradeInfos = new List<UpgradeInfoHelper>();
    private GuiControl weaponInfoGui = null;

    private GuiControl blueRankTitle = null;
    private GuiControl redRankTitle = null;
    private GuiControl rankName = null;
    private GuiControl descriptionGui = null;
    private GuiControl priceTextGui = null;
    private GuiControl discountTextGui = null;
    private GuiControl takeWeaponButtonGui = null;
    private GuiControl lookBodyGui = null;
    private GuiControl premGui = null;
    private GuiControl goldPriceGui = null;
    private Text goldPriceText = null;
    private Text rankText = null;
    private ILogger logger = null;

    #endregion
	
	#region Private methods
	
	/// <summary>
	/// Reads the format template from the TextControl on the same object. It yields an empty string
	/// when either component is missing, and that makes the price setters ignore assignments.
	/// </summary>
	private string priceTemp
	{
		get
		{
			if (priceText != null)
			{
				TextControl control = priceText.GetComponent<TextControl>();
				if (control != null)
				{
					return control.TemplateText;
				}
			}
			return string.Empty;
		}
	}

    /// <summary>
    /// Same lookup for the premium price text; an empty result blocks PriceDiamond and PriceGold.
    /// </summary>
    private string pricePremiumTemp
    {
        get
        {
            if (pricePremiumText != null)
            {
                TextControl control = pricePremiumText.GetComponent<TextControl>();
                if (control != null)
                {
                    return control.TemplateText;
                }
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Template for the full price in the premium layout, used by PremiumDiamond and PremiumGold.
    /// </summary>
    private string premiumRegularTemp
    {
        get
        {
            if (premiumRegularText != null)
            {
                TextControl control = premiumRegularText.GetComponent<TextControl>();
                if (control != null)
                {
                    return control.TemplateText;
                }
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Template for the discounted price in the premium layout.
    /// </summary>
    private string premiumPremiumTemp
    {
        get
        {
            if (premiumPremiumText != null)
            {
                TextControl control = premiumPremiumText.GetComponent<TextControl>();
                if (control != null)
                {
                    return control.TemplateText;
                }
            }
            return string.Empty;
        }
    }
	
	/// <summary>
	/// Template for AvailableCount; an empty result makes that setter drop its value.
	/// </summary>
	private string availableTemp
	{
		get
		{
			if (availableText != null)
			{
				TextControl control = availableText.GetComponent<TextControl>();
				if (control != null)
				{
					return control.TemplateText;
				}
			}
			return string.Empty;
		}
	}
	
	/// <summary>
	/// Same lookup for the count text.
	/// </summary>
	private string countTemp
	{
		get
		{
			if (countText != null)
			{
				TextControl control = countText.GetComponent<TextControl>();
				if (control != null)
				{
					return control.TemplateText;
				}
			}
			return string.Empty;
		}
	}
	
	#endregion
	
	#region Action Controls
	
	// Покупка
	public delegate void BuyHandler(int id, bool isGold, GuiControl sign, bool isUpgradeAvailable);
    /// <summary>
    /// Raised by the buy button with the item id, the currency flag, the sign control and, for
    /// weapon upgrades, the rank availability (true for other types).
    /// </summary>
    public event BuyHandler OnBuy;
	
	// Изменение выбора
	public delegate void ValueChangeHandler(int id, bool isAccessory, bool isWeapon);
    /// <summary>
    /// Raised only when a wired toggle turns on, never when it turns off.
    /// </summary>
    public event ValueChangeHandler ValueChange;

    // Просмотр
    public delegate void LookHandler(int id, ShopItemFrame frame, bool isAccessory);
    /// <summary>
    /// Raised by the look button with ItemId for accessories and Upgrade otherwise, plus this
    /// frame.
    /// </summary>
    public event LookHandler OnLook;
	
	#endregion

    #region Load common equpment

    /// <summary>
    /// Проверяет доступность покупки апгрейда по рангу.
    /// </summary>
    public bool IsAvailableByRank()
    {
        // Only weapon upgrades are rank-gated; every other type reports true.
        if (Type == "WeaponUpgrade")
        {
            return isAvailable;
        }
        return true;
    }

    /// <summary>
    /// True only for weapon upgrades with a positive raw available count; false for all other
    /// types.
    /// </summary>
    public bool IsWeaponAvailable()
    {
        if (Type == "WeaponUpgrade")
        {
            return availableCount > 0;
        }
        return false;
    }
	
	/// <summary>
	/// Возвращает границы в экранных координатах.
	/// </summary>
	public Rect Rectangle
	{
		// Caches the RectTransform on first use, projects its four world corners through the UI
		// camera, and takes the min and max. Example: screen corners (100,200), (100,300),
		// (400,300) and (400,200) give Rect(100, 200, 300, 100).
		get
		{
            if (rectangle == null)
            {
                rectangle = Root.GetComponent<RectTransform>();
            }

            rectangle.GetWorldCorners(corners);
            float xMin = float.PositiveInfinity, xMax = float.NegativeInfinity, yMin = float.PositiveInfinity, yMax = float.NegativeInfinity;
            for (int i = 0; i < 4; i++)
            {
                Vector3 screenCoord = RectTransformUtility.WorldToScreenPoint(Utils3D.FindUiCamera().camera, corners[i]);
                if (screenCoord.x < xMin)
                    xMin = screenCoord.x;
                if (screenCoord.x > xMax)
                    xMax = screenCoord.x;
                if (screenCoord.y < yMin)
                    yMin = screenCoord.y;
                if (screenCoord.y > yMax)
                    yMax = screenCoord.y;
                // Overwrites the shared corners array with screen positions; the next call refills
                // it from GetWorldCorners.
                corners[i] = screenCoord;

            }
            return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
        }
	}

    private RectTransform rectangle = null;
    private Vector3[] corners = new Vector3[4];

	#endregion
	
	#region IGuiHandler implementation

	/// <summary>
	/// Binds controls by child name. A missing child leaves its field null, and the price and
	/// toggle methods then fail when they use it. Price icons, the gold price panel, the best-price
	/// badge and the free-ammo panel start hidden, and the two Stop calls at the end clear both
	/// timer texts.
	/// </summary>
	protected override void InitFormControls()
	{
		GuiControl titleGui = RootControl.Find("Title");
		if (titleGui != null)
		{
            title = titleGui.GetComponent<Text>();
		}

        descriptionGui = RootControl.Find("Description");
		if (descriptionGui != null)
		{
            description = descriptionGui.GetComponent<Text>();
		}
		
		GuiControl priceRegularTextGui = RootControl.Find("PriceRegularText");
		if (priceRegularTextGui != null)
		{
            priceText = priceRegularTextGui.GetComponent<Text>();
		}

        GuiControl pricePremuimTextGui = RootControl.Find("PricePremiumText");
        if (pricePremuimTextGui != null)
        {
            pricePremiumText = pricePremuimTextGui.GetComponent<Text>();
        }

        GuiControl premiumRegularTextGui = RootControl.Find("PremiumRegularText");
        if (premiumRegularTextGui != null)
        {
            premiumRegularText = premiumRegularTextGui.GetComponent<Text>();
        }

        GuiControl premiumPremuimTextGui = RootControl.Find("PremiumPremuimText");
        if (premiumPremuimTextGui != null)
        {
            premiumPremiumText = premiumPremuimTextGui.GetComponent<Text>();
        }

		GuiControl availableControl = RootControl.Find("AvailableText");
		if (availableControl != null)
		{
            availableText = availableControl.GetComponent<Text>();
		}

        countPanelGui = RootControl.Find("CountPanel");
		GuiControl countTextGui = RootControl.Find("CountText");
		if (countTextGui != null)
		{
            countText = countTextGui.GetComponent<Text>();
		}

        bestPricePanelGui = RootControl.Find("BestPricePanel");
        if (bestPricePanelGui != null)
        {
            GuiControl bestPriceTextGui = bestPricePanelGui.Find("bestPriceText");
            if (bestPriceTextGui != null)
            {
                bestPriceText = bestPriceTextGui.GetComponent<Text>();
                // Adds an Outline component offset 2 right and 2 down. A new one is added each
                // time this method runs.
                Outline outline = bestPriceText.gameObject.AddComponent<Outline>();
                if (outline != null)
                {
                    outline.effectDistance = new Vector2(2, -2);
                }
            }

            GuiControl bestPriceBackgroundGui = bestPricePanelGui.Find("bestPriceBackground");
            if (bestPriceBackgroundGui != null)
            {
                Image icon = bestPriceBackgroundGui.GetComponent<Image>();
                if (icon != null)
                {
                    // The badge background is drawn from BEST_PRICE_ITEM_ID rather than from the
                    // shown item.
                    formManager.UpdateItemIcon(icon, BEST_PRICE_ITEM_ID);
                }
            }

            // The badge stays hidden until ApplyDescriptionParameters finds a "best_price" or
            // "most_popular" key.
            bestPricePanelGui.gameObject.SetActive(false);
        }

        priceTextGui = RootControl.Find("PriceText");
        discountTextGui = RootControl.Find("DiscountText");
        GuiControl discountTextValueGui = RootControl.Find("DiscountValue");
        if (discountTextValueGui != null)
        {
            discountValueText = discountTextValueGui.GetComponent<Text>();
        }

        buyGui = RootControl.Find("BuyButton");
		if (buyGui != null)
		{
            // The clickable Button and its Animator live on "Body"; "Text", "GoldPricePanel",
            // "Timer" and "Sign" are direct children of BuyButton itself.
            GuiControl buyBalanceGui = buyGui.Find("Body");
			if (buyBalanceGui != null)
			{
                buyAnimator = buyBalanceGui.GetComponent<Animator>();
                GuiControl buyTextGui = buyGui.Find("Text");
                if (buyTextGui != null)
                {
                    buyText = buyTextGui.GetComponent<Text>();
                }

				Buy = buyBalanceGui.GetComponent<Button>();
				if (Buy != null)
				{
					// Currency packs are offered to BuyCurrencyFromLobby first. Only when that
					// returns true does the click stop there; a false result, or a null
					// formManager, falls through to OnBuy like any other item.
					Buy.onClick.AddListener(() =>
					{
                        if (Type == "DiamondPack" || Type == "GoldPack")
                        {
                            if (formManager != null && formManager.BuyCurrencyFromLobby(PointId, PointPrice, PointBase, PointSumm, PointBonus, PointMaker, PointCurrency, PointName, PointImage, PointType, ExternPoint))
                            {
                                return;
                            }
                        }

                        bool isaval = true;

                        // Non-upgrade items always report isUpgradeAvailable true.
                        if (Type == "WeaponUpgrade")
                            isaval = isAvailable;

						if (OnBuy != null)
						{
                            OnBuy(ItemId, isGold, signGui, isaval);
						}
			        });
				}

                goldPriceGui = buyGui.Find("GoldPricePanel");
                if (goldPriceGui != null)
                {
                    GuiControl goldPriceTextGui = goldPriceGui.Find("GoldPriceText");
                    if (goldPriceTextGui != null)
                    {
                        goldPriceText = goldPriceTextGui.GetComponent<Text>();
                    }
                    goldPriceGui.gameObject.SetActive(false);
                }

                GuiControl timerControl = buyGui.Find("Timer");
                if (timerControl != null)
                {
                    timerText = timerControl.GetComponent<Text>();
                }
            }

            // Looked up even when "Body" is missing, so SignGui can exist without a buy button.
            signGui = buyGui.Find("Sign");
		}

        takeButtonGui = RootControl.Find("TakeButton");
        if (takeButtonGui != null)
        {
            Take = takeButtonGui.GetComponent<Toggle>();
            GuiControl takeTextControl = takeButtonGui.Find("TakeText");
            if (takeTextControl != null)
            {
                takeText = takeTextControl.GetComponent<Text>();
            }
        }

        wearButtonGui = RootControl.Find("WearButton");
        if (wearButtonGui != null)
        {
            Wear = wearButtonGui.GetComponent<Toggle>();
            // The wear toggle's label child is also named "TakeText".
            GuiControl wearTextControl = wearButtonGui.Find("TakeText");
            if (wearTextControl != null)
            {
                wearText = wearTextControl.GetComponent<Text>();
            }
        }

        takeWeaponButtonGui = RootControl.Find("TakeWeaponButton");
        if (takeWeaponButtonGui != null)
        {
            TakeWeapon = takeWeaponButtonGui.GetComponent<Toggle>();
            GuiControl takeTextControl = takeWeaponButtonGui.Find("TakeText");
            if (takeTextControl != null)
            {
                takeWeaponText = takeTextControl.GetComponent<Text>();
            }
        }

        lookGui = RootControl.Find("LookButton");
		if (lookGui != null)
		{
            lookBodyGui = lookGui.Find("Body");
            if (lookBodyGui != null)
			{
                Look = lookBodyGui.GetComponent<Button>();
                // The handler reads isAccessory, ItemId and Upgrade at click time, so it reflects
                // the latest Data assignment.
                Look.onClick.AddListener(() =>
                {
                    if (OnLook != null)
                    {
                        OnLook(isAccessory ? ItemId : Upgrade, this, isAccessory);
                    }
                });
                lookAnimator = lookBodyGui.GetComponent<Animator>();
			}
		}

        premGui = RootControl.Find("PremiumButton");
        if (premGui != null)
        {
            Premium = premGui.GetComponent<Button>();
        }

        // All four currency icons start hidden. SetGoldPrice and SetDiamondPrice show the pair
        // they need, and the Data setter hides them again.
        GuiControl priceImageGemControl = RootControl.Find("PriceImageGemBig");
        if (priceImageGemControl != null)
        {
            priceGemIconBig = priceImageGemControl.GetComponent<Image>();
            if (priceGemIconBig != null)
            {
                priceGemIconBig.gameObject.SetActive(false);
            }
        }

        GuiControl priceImageGoldControl = RootControl.Find("PriceImageGoldBig");
        if (priceImageGoldControl != null)
        {
            priceGoldIconBig = priceImageGoldControl.GetComponent<Image>();
            if (priceGoldIconBig != null)
            {
                priceGoldIconBig.gameObject.SetActive(false);
            }
        }

        GuiControl priceImageGemControlSmall = RootControl.Find("PriceImageGemSmall");
        if (priceImageGemControlSmall != null)
        {
            priceGemIconSmall = priceImageGemControlSmall.GetComponent<Image>();
            if (priceGemIconSmall != null)
            {
                priceGemIconSmall.gameObject.SetActive(false);
            }
        }

        GuiControl priceImageGoldControlSmall = RootControl.Find("PriceImageGoldSmall");
        if (priceImageGoldControlSmall != null)
        {
            priceGoldIconSmall = priceImageGoldControlSmall.GetComponent<Image>();
            if (priceGoldIconSmall != null)
            {
                priceGoldIconSmall.gameObject.SetActive(false);
            }
        }

		GuiControl iconControl = RootControl.Find("Icon");
		if (iconControl != null)
		{
            icon = iconControl.GetComponent<Image>();
            if (icon != null)
            {
                // Keeps the prefab's sprite before any item icon replaces it.
                originalIcon = icon.sprite;
            }
		}

        GuiControl iconBackControl = RootControl.Find("IconBack");
        if (iconBackControl != null)
        {
            iconBack = iconBackControl.GetComponent<Image>();
        }

        GuiControl valuePanelControl = RootControl.Find("ValuePanel");
        if (valuePanelControl != null)
        {
            // The value and bonus panels are enabled only for currency packs and disabled by the
            // Data setter for everything else.
            valuePanel = new ValuePanelInfo(valuePanelControl);
        }

        GuiControl bonusPanelControl = RootControl.Find("BonusPanel");
        if (bonusPanelControl != null)
        {
            bonusPanel = new ValuePanelInfo(bonusPanelControl);
        }

        weaponInfoGui = RootControl.Find("UpgradeInfo");
        if (weaponInfoGui != null)
        {
            // Always creates six slots, "uInfo1" to "uInfo6", passing whatever Find returns. Six
            // is also the cap Mathf.Min(Upgrade, 6) puts on the next level in the Data setter.
            for (int i = 0; i < 6; i++)
            {
                GuiControl upgradeControl = weaponInfoGui.Find("uInfo" + (i + 1).ToString());
                UpgradeInfoHelper helper = new UpgradeInfoHelper(upgradeControl);
                upgradeInfos.Add(helper);
            }
        }

        blueRankTitle = RootControl.Find("BlueRankTitle");
        redRankTitle = RootControl.Find("RedRankTitle");
        rankName = RootControl.Find("RankName");
        if (rankName != null)
        {
            rankText = rankName.GetComponent<Text>();
        }

        freeAmmoPanel = RootControl.Find("FreeAmmoPanel");
        if (freeAmmoPanel != null)
        {
            GuiControl timerControl = freeAmmoPanel.Find("FreeAmmoTimer");
            if (timerControl != null)
            {
                freeAmmoText = timerControl.GetComponent<Text>();
            }
            freeAmmoPanel.gameObject.SetActive(false);
        }

        // Resets the timer fields, blanks the timer text and hides the free-ammo panel before any
        // data arrives.
        StopTimer();
        StopFreeAmmoTimer();
	}

    /// <summary>
    /// A premium player (formManager.IsPremium) gets the two-price premium layout, except for
    /// Premium, DiamondPack and GoldPack, which always use the regular layout. The stored price is
    /// then re-run through the matching setter so the visible texts are formatted, and the gold
    /// icons are shown. Every text and icon field is used without a null check.
    /// </summary>
    public void SetGoldPrice()
    {
        bool pr = false;
        if (formManager != null && Type != "Premium" && Type != "DiamondPack" && Type != "GoldPack")
        {
            pr = formManager.IsPremium;
        }

        if (!pr)
        {
            premiumRegularText.gameObject.SetActive(false);
            premiumPremiumText.gameObject.SetActive(false);
            priceText.gameObject.SetActive(true);
            pricePremiumText.gameObject.SetActive(true);
            // The Data setter writes priceGold directly without formatting, so this
            // self-assignment is what puts the number into the texts.
            PriceGold = priceGold;
        }
        else
        {
            premiumRegularText.gameObject.SetActive(true);
            premiumPremiumText.gameObject.SetActive(true);
            priceText.gameObject.SetActive(false);
            pricePremiumText.gameObject.SetActive(false);
            PremiumGold = priceGold;
        }

        priceGoldIconBig.gameObject.SetActive(true);
        priceGemIconBig.gameObject.SetActive(false);
        priceGoldIconSmall.gameObject.SetActive(true);
        priceGemIconSmall.gameObject.SetActive(false);

        // These three types keep only the main price and the big icon; the secondary text and the
        // small icons are hidden.
        if (Type == "Premium" || Type == "DiamondPack" || Type == "GoldPack")
        {
            premiumRegularText.gameObject.SetActive(false);
            pricePremiumText.gameObject.SetActive(false);
            priceGoldIconSmall.gameObject.SetActive(false);
            priceGemIconSmall.gameObject.SetActive(false);
        }

        isGold = true;
    }

    /// <summary>
    /// Mirror of SetGoldPrice for diamonds. For currency packs it also hides the main price and the
    /// big gem, leaving the price to the buy button caption that the Data setter writes from
    /// PointPrice.
    /// </summary>
    public void SetDiamondPrice()
    {
        bool pr = false;
        if (formManager != null && Type != "Premium" && Type != "DiamondPack" && Type != "GoldPack")
        {
            pr = formManager.IsPremium;
        }

        if (!pr)
        {
            premiumRegularText.gameObject.SetActive(false);
            premiumPremiumText.gameObject.SetActive(false);
            priceText.gameObject.SetActive(true);
            pricePremiumText.gameObject.SetActive(true);
            PriceDiamond = priceDiamond;
        }
        else
        {
            premiumRegularText.gameObject.SetActive(true);
            premiumPremiumText.gameObject.SetActive(true);
            priceText.gameObject.SetActive(false);
            pricePremiumText.gameObject.SetActive(false);
            PremiumDiamond = priceDiamond;
        }

        priceGoldIconBig.gameObject.SetActive(false);
        priceGemIconBig.gameObject.SetActive(true);
        priceGoldIconSmall.gameObject.SetActive(false);
        priceGemIconSmall.gameObject.SetActive(true);

        if (Type == "Premium" || Type == "DiamondPack" || Type == "GoldPack")
        {
            premiumRegularText.gameObject.SetActive(false);
            pricePremiumText.gameObject.SetActive(false);
            priceGoldIconSmall.gameObject.SetActive(false);
            priceGemIconSmall.gameObject.SetActive(false);
            if (Type == "DiamondPack" || Type == "GoldPack")
            {
                priceText.gameObject.SetActive(false);
                priceGemIconBig.gameObject.SetActive(false);
            }
        }

        isGold = false;
    }

    /// <summary>
    /// Hides every price text and currency icon and resets isGold, so a later OnBuy reports false
    /// for the currency flag.
    /// </summary>
    public void SetFreeOrUnlimited()
    {
        premiumRegularText.gameObject.SetActive(false);
        premiumPremiumText.gameObject.SetActive(false);
        priceText.gameObject.SetActive(false);
        pricePremiumText.gameObject.SetActive(false);
        priceGoldIconBig.gameObject.SetActive(false);
        priceGemIconBig.gameObject.SetActive(false);
        priceGoldIconSmall.gameObject.SetActive(false);
        priceGemIconSmall.gameObject.SetActive(false);

        isGold = false;
    }

    /// <summary>
    /// Compares two weapon levels from playerData. Each key of the first level's values, in
    /// dictionary order, fills the next slot with the translated key, NewValue from the first
    /// level, and OldValue from the second level or 0. Keys beyond the sixth slot are skipped and
    /// unused slots are hidden. Example: the Data setter with Upgrade 3 compares levels 2 and 3;
    /// with Upgrade 9 it compares 8 and 6.
    /// </summary>
    public void UpdateWeaponInfo(int currUpgradeLevel, int nextUpgradeLevel)
    {
        if (playerData == null)
        {
            return;
        }

        WeaponInfo currInfo = playerData.GetWeaponInfo(currUpgradeLevel);
        WeaponInfo nextInfo = playerData.GetWeaponInfo(nextUpgradeLevel);

        int count = 0;
        if (currInfo != null)
        {
            foreach (var item in currInfo.values.Keys)
            {
                if (upgradeInfos.Count > count)
                {
                    string name = string.Empty;
                    // Without a localization manager the slot title stays empty rather than
                    // showing the raw key.
                    if (localizationManager != null)
                    {
                        name = localizationManager.Translate(item);
                    }
                    upgradeInfos[count].Title = name;
                    upgradeInfos[count].NewValue = currInfo.values[item];
                    if (nextInfo != null && nextInfo.values.ContainsKey(item))
                    {
                        upgradeInfos[count].OldValue = nextInfo.values[item];
                    }
                    else
                    {
                        upgradeInfos[count].OldValue = 0;
                    }
                    upgradeInfos[count].Show();
                    count++;
                }
            }
        }

        // When currInfo is null, count stays 0 and every slot is hidden.
        for (int i = count; i < upgradeInfos.Count; i++)
        {
            upgradeInfos[i].Hide();
        }
    }
    #endregion

    #region Shop Item Data

    /// <summary>
    /// Возвращает и устанавливает данные товара.
    /// </summary>
    public ShopItem Data
    {
        // Builds a fresh ShopItem. Of this frame's state it copies only the id, available count,
        // both prices, count and sign.
        get
        {
            return new ShopItem(ItemId)
            {
                AvailableCount = AvailableCount,
                DiamondPrice = PriceDiamond,
                GoldPrice = PriceGold,
                Count = Count,
                Sign = sign
            };
        }
        // Null is ignored. Type is stored first because every later branch reads it. Prices go
        // straight into the backing fields without formatting, and all price icons are hidden;
        // SetGoldPrice, SetDiamondPrice or SetFreeOrUnlimited then choose what is shown. Toggle
        // listeners and groups are cleared at the end, so ToggleGroup must be assigned again
        // afterwards.
        set
        {
            if (value != null)
            {
                Type = value.Type;
                Count = value.Count;

                isAvailable = value.Available;

                priceTextGui.gameObject.SetActive(true);
                discountTextGui.gameObject.SetActive(false);
                discountValueText.gameObject.SetActive(false);

                isTutorial = value.IsTutorial;
                isAccessory = value.IsAccessory;
                isPremiumFree = value.IsPremiumFree;

                availableCount = value.AvailableCount;
                
                // Any negative TimerSec stops the discount timer. Otherwise the timer starts with
                // two extra seconds, so TimerSec 0 still starts a 2-second countdown and never
                // reaches StartTimer's zero branch.
                if (value.TimerSec < 0)
                {
                    StopTimer();
                }
                else
                {
                    StartTimer(value.TimerSec + 2);
                }

                if (localizationManager != null)
                {
                    Title = localizationManager.MessageTemplatesStorage.getItemTitle((uint)value.ItemId);
                    if (Type == "GoldPack" || Type == "DiamondPack")
                    {
                        // These locals only choose the panel style and hide the isGold field; the
                        // currency sent with OnBuy still comes from SetGoldPrice or
                        // SetDiamondPrice.
                        bool isGold = Type == "GoldPack";
                        bool isDiamond = Type == "DiamondPack";
                        Description = localizationManager.Translate("lobby_shop_currency_get");

                        // The main panel shows the amount without the bonus. Example: Count 120
                        // and Bonus 20 show 100 here and 20 on the bonus panel.
                        valuePanel.SetValue(value.Count - value.Bonus, isDiamond, isGold);
                        bonusPanel.SetBonus(value.Bonus, isDiamond, isGold, 40);

                        valuePanel.IsGold = isGold;
                        bonusPanel.IsGold = isGold;

                        valuePanel.Enable();
                        bonusPanel.Enable();

                        // Overrides the pack's Count assigned above so the count badge is hidden
                        // for currency packs.
                        Count = 1;
                        Take.gameObject.SetActive(false);
                        Premium.gameObject.SetActive(false);
                        priceTextGui.gameObject.SetActive(false);
                        discountTextGui.gameObject.SetActive(true);
                        discountValueText.gameObject.SetActive(true);
                        // Example: BonusPercent 20 shows "20%".
                        discountValueText.text = value.BonusPercent + "%";
                    }
                    else
                    {
                        if (Type == "WeaponUpgrade" && formManager != null)
                        {
                            Description = formManager.GetWeaponUpgradeDescription(value.ItemId);
                        }
                        else
                        {
                            Description = localizationManager.MessageTemplatesStorage.getItemDescription((uint)value.ItemId);
                        }
                        valuePanel.Disable();
                        bonusPanel.Disable();
                        Take.gameObject.SetActive(true);
                        Premium.gameObject.SetActive(false);
                    }

                    // A non-pack item with DiamondPrice 0 and GoldPrice -1 counts as free: the
                    // price caption is hidden and the discount text shows the translated
                    // "lobby_free_title".
                    if (Type != "GoldPack" && Type != "DiamondPack" && value.DiamondPrice == 0 && value.GoldPrice == -1)
                    {
                        priceTextGui.gameObject.SetActive(false);
                        discountTextGui.gameObject.SetActive(false);
                        discountValueText.gameObject.SetActive(true);
                        discountValueText.text = localizationManager.Translate("lobby_free_title");
                    }
                }
                else
                {
                    Title = value.ItemId.ToString();
                }

                // Runs after Description has been set, so bracket placeholders in the localized
                // text are replaced and the badge visibility is chosen.
                ApplyDescriptionParameters(value.Parameters);

                priceDiamond = value.DiamondPrice;
                priceGold = value.GoldPrice;
                priceGoldIconBig.gameObject.SetActive(false);
                priceGemIconBig.gameObject.SetActive(false);
                priceGoldIconSmall.gameObject.SetActive(false);
                priceGemIconSmall.gameObject.SetActive(false);
                // Applied before the toggle logic below, which tests AvailableCount == 0 through
                // the property.
                AvailableCount = value.AvailableCount;
                ItemId = value.ItemId;
                Upgrade = value.Upgrade;

				PointId = value.PointId;
				PointPrice = value.PointPrice;
				// The same base amount shown on the value panel, Count minus Bonus; PointSumm is
				// the total including the bonus.
				PointBase = value.Count - value.Bonus;
				PointSumm = value.Count;
				PointBonus = value.PointBonus;
				PointMaker = value.PointMaker;
                PointCurrency = value.PointCurrency;
                // Uses the title just displayed, which is the item id as text when there is no
                // localization manager.
                PointName = Title;
				PointImage = value.PointImage;
				PointType = value.PointType;
				ExternPoint = value.ExternPoint;

                if (formManager != null)
                {
                    // Weapon upgrades take their icon from a separate source through
                    // UpdateWeaponUpgradeIcon.
                    if (Type == "WeaponUpgrade")
                    {
                        formManager.UpdateWeaponUpgradeIcon(icon, value.IconId);
                    }
                    else
                    {
                        formManager.UpdateItemIcon(icon, value.IconId);
                    }
                }

                if (Take != null)
                {
                    // Special types, accessories and items with nothing available leave the plain
                    // Take layout unless the item is unlimited. Example: an ordinary item with
                    // AvailableCount 3 takes the else branch and gets Take with take/taken labels,
                    // or use/used for "Equip".
                    if (Type == "WeaponUpgrade" || Type == "ItemPack" || Type == "GoldPack" || Type == "DiamondPack" || Type == "Premium" || value.IsAccessory || AvailableCount == 0)
                    {
                        // Limited items show their available count. An accessory offers Wear only
                        // once owned, a weapon upgrade offers TakeWeapon only once owned, and the
                        // other types get no toggle.
                        if (!value.IsUnlimited)
                        {
                            Take.gameObject.SetActive(false);
                            if (availableText != null)
                            {
                                availableText.gameObject.SetActive(true);
                            }
                            if (value.IsAccessory)
                            {
                                TakeWeapon.gameObject.SetActive(false);
                                Wear.gameObject.SetActive(value.AvailableCount > 0);
                                selectedTitle = "lobby_shop_weared";
                                deselectedTitle = "lobby_shop_wear";

                            }
                            else
                            {
                                Wear.gameObject.SetActive(false);
                                if (Type == "WeaponUpgrade")
                                {
                                    TakeWeapon.gameObject.SetActive(value.AvailableCount > 0);
                                    selectedTitle = "lobby_shop_taken";
                                    deselectedTitle = "lobby_shop_take";
                                }
                                else
                                {
                                    TakeWeapon.gameObject.SetActive(false);
                                }
                            }
                        }
                        else
                        {
                            // Unlimited items get the Take toggle and hide the available-count
                            // text.
                            TakeWeapon.gameObject.SetActive(false);
                            Take.gameObject.SetActive(true);
                            if (availableText != null)
                            {
                                availableText.gameObject.SetActive(false);
                            }
                            selectedTitle = "lobby_shop_taken";
                            deselectedTitle = "lobby_shop_take";
                        }
                    }
                    else
                    {
                        TakeWeapon.gameObject.SetActive(false);
                        Take.gameObject.SetActive(true);
                        Wear.gameObject.SetActive(false);
                        if (availableText != null)
                        {
                            availableText.gameObject.SetActive(true);
                        }
                        if (Type == "Equip")
                        {
                            selectedTitle = "lobby_shop_used";
                            deselectedTitle = "lobby_shop_use";
                        }
                        else
                        {
                            selectedTitle = "lobby_shop_taken";
                            deselectedTitle = "lobby_shop_take";
                        }
                    }
                    // Listeners and groups are removed before isOn is set, so restoring IsTaken
                    // raises no old ValueChange handler and switches off no sibling in a group.
                    // Wear and TakeWeapon are used here without null checks.
                    Take.onValueChanged.RemoveAllListeners();
                    Take.group = null;
                    Take.isOn = value.IsTaken;

                    Wear.onValueChanged.RemoveAllListeners();
                    Wear.group = null;
                    Wear.isOn = value.IsTaken;

                    TakeWeapon.onValueChanged.RemoveAllListeners();
                    TakeWeapon.group = null;
                    TakeWeapon.isOn = value.IsTaken;

                    // Sets the take-weapon label for upgrades straight away, because the listener
                    // that would update it is attached only later by ToggleGroup.
                    if (Type == "WeaponUpgrade" && takeWeaponText != null && localizationManager != null && !value.IsAccessory)
                    {
                        if (value.IsTaken)
                        {
                            takeWeaponText.text = localizationManager.Translate(selectedTitle);
                        }
                        else
                        {
                            takeWeaponText.text = localizationManager.Translate(deselectedTitle);
                        }
                    }

                    if (takeText != null && localizationManager != null && !value.IsAccessory)
                    {
                        if (value.IsTaken)
                        {
                            takeText.text = localizationManager.Translate(selectedTitle);
                        }
                        else
                        {
                            takeText.text = localizationManager.Translate(deselectedTitle);
                        }
                    }
                    else if (wearText != null && localizationManager != null && value.IsAccessory)
                    {
                        if (value.IsTaken)
                        {
                            wearText.text = localizationManager.Translate(selectedTitle);
                        }
                        else
                        {
                            wearText.text = localizationManager.Translate(deselectedTitle);
                        }
                    }

                    // Unlimited items read "lobby_shop_unlimited", currency packs show PointPrice
                    // followed by the translated PointClientCurrency, and everything else reads
                    // "lobby_shop_buy".
                    if (buyText != null && localizationManager != null)
                    {
                        if (goldPriceGui != null)
                        {
                            goldPriceGui.gameObject.SetActive(false);
                        }

                        if (value.IsUnlimited)
                        {
                            buyText.text = localizationManager.Translate("lobby_shop_unlimited");
                        }
                        else if (Type == "DiamondPack" || Type == "GoldPack")
                        {
                            buyText.text = string.Format("{0} {1}", value.PointPrice, localizationManager.Translate(value.PointClientCurrency));
                        }
                        else
                        {
                            buyText.text = localizationManager.Translate("lobby_shop_buy");
                        }
                    }

                    sign = value.Sign;

                    // The opposite trigger is reset before the new one is set so a pending trigger
                    // cannot override the new state. Unlimited items also get a non-interactable
                    // button with its image and caption dimmed; other items are restored to white.
                    if (buyAnimator != null && Buy != null)
                    {
                        if (value.IsUnlimited)
                        {
                            Buy.interactable = false;
                            buyAnimator.ResetTrigger("Normal");
                            buyAnimator.SetTrigger("Disabled");

                            Image buyImage = buyAnimator.gameObject.GetComponent<Image>();
                            if (buyImage != null)
                            {
                                buyImage.color = new Color(0.5f, 0.5f, 0.5f);
                            }

                            if (buyText != null)
                            {
                                buyText.color = new Color(0.5f, 0.5f, 0.5f);
                            }
                        }
                        else
                        {
                            Buy.interactable = true;
                            buyAnimator.ResetTrigger("Disabled");
                            buyAnimator.SetTrigger("Normal");

                            Image buyImage = buyAnimator.gameObject.GetComponent<Image>();
                            if (buyImage != null)
                            {
                                buyImage.color = Color.white;
                            }

                            if (buyText != null)
                            {
                                buyText.color = Color.white;
                            }
                        }
                    }
                }

                // Non-upgrades hide Buy when unbuyable or when the item is an accessory already
                // owned. Upgrades show Buy only while none is owned.
                if (Buy != null)
                {
                    if (Type != "WeaponUpgrade")
                    {
                        Buy.gameObject.SetActive(!value.IsUnbuyable && !(value.IsAccessory && value.AvailableCount > 0));
                    }
                    else
                    {
                        Buy.gameObject.SetActive(value.AvailableCount == 0);
                    }
                }

                if (Type == "WeaponUpgrade")
                {
                    if (playerData != null)
                    {
                        var person = playerData.GetPerson();
                        if (person != null)
                        {
                            // Runs only when playerData returns a person. Upgrade 0 compares level
                            // 0 with itself.
                            UpdateWeaponInfo(Math.Max(0, Upgrade - 1), Mathf.Min(Upgrade, 6));
                        }
                    }
                    if (Look != null && !Look.gameObject.activeSelf)
                    {
                        Look.gameObject.SetActive(true);
                    }
                    // The red and blue rank titles are mutually exclusive: red marks an upgrade
                    // not yet available by rank.
                    if (redRankTitle != null)
                    {
                        redRankTitle.gameObject.SetActive(!value.Available);
                    }
                    if (blueRankTitle != null)
                    {
                        blueRankTitle.gameObject.SetActive(value.Available);
                    }
                    if (rankName != null)
                    {
                        rankName.gameObject.SetActive(true);
                    }
                    if (rankText != null && localizationManager != null)
                    {
                        rankText.text = localizationManager.MessageTemplatesStorage.getRankTitle((uint)value.RequiredRank);
                    }
                    if (descriptionGui != null)
                    {
                        descriptionGui.gameObject.SetActive(false);
                    }
                    if (weaponInfoGui != null)
                    {
                        weaponInfoGui.gameObject.SetActive(true);
                    }
                }
                else
                {
                    // Outside upgrades, Look is shown only for accessories. The activeSelf
                    // comparison skips SetActive when nothing would change.
                    if (Look != null && Look.gameObject.activeSelf != value.IsAccessory)
                    {
                        Look.gameObject.SetActive(value.IsAccessory);
                    }
                    if (redRankTitle != null)
                    {
                        redRankTitle.gameObject.SetActive(false);
                    }
                    if (blueRankTitle != null)
                    {
                        blueRankTitle.gameObject.SetActive(false);
                    }
                    if (rankName != null)
                    {
                        rankName.gameObject.SetActive(false);
                    }
                    if (descriptionGui != null)
                    {
                        descriptionGui.gameObject.SetActive(true);
                    }
                    if (weaponInfoGui != null)
                    {
                        weaponInfoGui.gameObject.SetActive(false);
                    }
                }

                // Look is disabled for a taken accessory or upgrade and enabled otherwise; other
                // types leave its state alone.
                if (value.IsAccessory || Type == "WeaponUpgrade")
                {
                    SetLookEnabled(!value.IsTaken);
                }

                // Only Ammo and SecondAmmo run the free-ammo timer, and only when the time is
                // above -1, again with two extra seconds. Example: 60 gives a 62-second countdown.
                // Every other case stops the timer and hides its panel.
                freeAmmoTime = value.FreeAmmoTime;
                if (Type == "Ammo" || Type == "SecondAmmo")
                {
                    if (freeAmmoTime > -1)
                    {
                        StartFreeAmmoTimer(freeAmmoTime + 2);
                    }
                    else
                    {
                        StopFreeAmmoTimer();
                    }
                }
                else
                {
                    StopFreeAmmoTimer();
                }
            }
        }
    }

    /// <summary>
    /// Acts only on a real change, so each animator trigger fires once per transition. Enabling
    /// sets interactable before the trigger; disabling sets the trigger first.
    /// </summary>
    public void SetLookEnabled(bool enabled)
    {
        if (lookAnimator != null && Look != null)
        {
            if (enabled && !Look.interactable)
            {
                Look.interactable = true;
                lookAnimator.SetTrigger("Normal");
            }
            else if (!enabled && Look.interactable)
            {
                lookAnimator.SetTrigger("Disabled");
                Look.interactable = false;
            }
        }
    }

    #endregion

    #region Timer

    /// <summary>
    /// startInitGameTime advances each frame and finishInitGameTime marks the end; both are -1 when
    /// no timer is running.
    /// </summary>
    private float startInitGameTime = -1;
    private float finishInitGameTime = -1;
    private bool isTimerPaused = false;
    /// <summary>
    /// Raised once when the discount countdown reaches its end, after the timer has already been
    /// stopped.
    /// </summary>
    public event DiscountFinishHandler OnDiscountFinish;

    /// <summary>
    /// Старт таймера.
    /// </summary>
    public void StartTimer(float timer)
    {
        // Does nothing without a root, without a formManager, or for a negative duration.
        if (RootControl == null || formManager == null || timer < 0)
        {
            return;
        }

        // Stops a countdown already in progress so OnTimerUpdate is not subscribed twice.
        if (isTimerStarted)
        {
            StopTimer();
        }

        if (timerText != null)
        {
            TextControl control = timerText.gameObject.GetComponent<TextControl>();
            if (control != null)
            {
                // Marks the timer's TextControl Unlocalizable before the countdown string is
                // written to it.
                control.Unlocalizable = true;
            }
        }

        // A zero duration only blanks the text; nothing is subscribed and isTimerStarted stays
        // false.
        if (timer == 0)
        {
            if (timerText != null)
            {
                timerText.text = string.Empty;
            }
        }
        else
        {
            RootControl.OnUpdate += OnTimerUpdate;
            startInitGameTime = Time.time;
            // Example: a 62-second timer started at Time.time 10 sets the finish to 72.
            finishInitGameTime = startInitGameTime + timer;

            if (timerText != null)
            {
                timerText.text = Utils.getDateTime((int)timer, true, true, true, true, true);
            }
            isTimerStarted = true;
        }

    }
    
    /// <summary>
    /// Остановка и сброс таймера.
    /// </summary>
    private void StopTimer()
    {
        // Also called from InitFormControls and Dispose. Without a root it changes nothing, not
        // even the flags.
        if (RootControl != null)
        {
            RootControl.OnUpdate -= OnTimerUpdate;
            isTimerStarted = false;
            startInitGameTime = -1;
            finishInitGameTime = -1;

            if (timerText != null)
            {
                timerText.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Пауза таймера.
    /// </summary>
    private void PauseTimer()
    {
        // Unsubscribes but keeps finishInitGameTime, so ResumeTimer can measure what remains.
        if (RootControl != null && isTimerStarted)
        {
            RootControl.OnUpdate -= OnTimerUpdate;
            startInitGameTime = -1;
            isTimerPaused = true;
        }
    }

    /// <summary>
    /// Возобновление таймера.
    /// </summary>
    private void ResumeTimer()
    {
        // Counts the remainder from the current Time.time against the original finish, so time
        // spent paused still counts down. Example: finish 72, resumed at 70, shows 2 seconds.
        if (RootControl == null || formManager == null || !isTimerPaused)
        {
            return;
        }
        RootControl.OnUpdate += OnTimerUpdate;
        startInitGameTime = Time.time;

        float timer = finishInitGameTime - startInitGameTime;
        if (timerText != null)
        {
            timerText.text = Utils.getDateTime((int)timer, true, true, true, true, true);
        }

        isTimerPaused = false;
    }

    /// <summary>
    /// Advances the start time by each frame's delta and truncates the remaining seconds. Example:
    /// finish 72 and start 70.4 show 1.
    /// </summary>
    private void OnTimerUpdate(object sender, EventArgs args)
    {
        startInitGameTime += Time.deltaTime;
        int timer = (int)(finishInitGameTime - startInitGameTime);
        if (timerText != null)
        {
            timerText.text = Utils.getDateTime(timer, true, true, true, true, true);
        }

        if (startInitGameTime >= finishInitGameTime)
        {
            // Stops before raising the event, so a handler that starts a new countdown is not
            // cancelled by this stop.
            StopTimer();
            if (OnDiscountFinish != null)
            {
                OnDiscountFinish();
            }
        }
    }

    public delegate void DiscountFinishHandler();

    #endregion

    #region Description parser

    // Обработка описания

    private void ApplyDescriptionParameters(Dictionary<string, string> parameters)
    {
        // Replaces every bracketed name that has a matching parameter and leaves the others
        // bracketed. Example: "Deals [dmg] damage" with dmg = "50" becomes "Deals 50 damage".
        // Replace covers repeated occurrences of the same name.
        if (parameters != null && parameters.Count > 0)
        {
            string text = Description;
            string[] strArr = ExtractFromString(text, "[", "]");
            for (int i = 0; i < strArr.Length; i++)
            {
                if (parameters.ContainsKey(strArr[i]))
                {
                    text = text.Replace("[" + strArr[i] + "]", parameters[strArr[i]]);
                }
            }
            Description = text;
        }

        // "best_price" wins over "most_popular"; null parameters, or neither key, hide the badge.
        // The badge controls and localizationManager are used without null checks.
        if (parameters != null)
        {
            if (parameters.ContainsKey("best_price"))
            {
                bestPricePanelGui.gameObject.SetActive(true);
                bestPriceText.text = localizationManager.Translate("best_price");
            }
            else if (parameters.ContainsKey("most_popular"))
            {
                bestPricePanelGui.gameObject.SetActive(true);
                bestPriceText.text = localizationManager.Translate("most_popular");
            }
            else
            {
                bestPricePanelGui.gameObject.SetActive(false);
            }
        }
        else
        {
            bestPricePanelGui.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Repeatedly takes the text between the first start marker and the first end marker, then
    /// continues after that end marker, until either marker is no longer found. Example: "a [x] b
    /// [y]" yields ["x", "y"].
    /// </summary>
    private string[] ExtractFromString(string text, string start, string end)
    {
        List<string> values = new List<string>();
        int startIndex;
        int endIndex;
        bool isBreak = false;
        while (!isBreak)
        {
            startIndex = text.IndexOf(start);
            endIndex = text.IndexOf(end);
            if (startIndex != -1 && endIndex != -1)
            {
                values.Add(text.Substring(startIndex + start.Length, endIndex - startIndex - start.Length));
                text = text.Substring(endIndex + end.Length);
            }
            else
            {
                isBreak = true;
            }
        }
        return values.ToArray();
    }
    #endregion

    #region Free Ammo

    /// <summary>
    /// Copied from ShopItem.FreeAmmoTime in the Data setter; -1 there means no free-ammo countdown.
    /// </summary>
    private int freeAmmoTime = -1;
    private float startFreeAmmoTime = -1;
    private float finishFreeAmmoTime = -1;
    private bool isFreeAmmoTimerStarted = false;
    private bool isFreeAmmoTimerPaused = false;
    /// <summary>
    /// Raised when the free-ammo countdown ends, after the panel has been hidden.
    /// </summary>
    public event FreeAmmoTimeFinishHandler OnFreeAmmoTimeFinish;

    /// <summary>
    /// Старт таймера.
    /// </summary>
    public void StartFreeAmmoTimer(float timer)
    {
        // Same rules as StartTimer, but it also shows or hides freeAmmoPanel and wraps the
        // remaining time in the translated "free_ammo_in_time" template. freeAmmoPanel and
        // localizationManager are used without null checks.
        if (RootControl == null || formManager == null || timer < 0)
        {
            return;
        }

        if (isFreeAmmoTimerStarted)
        {
            StopFreeAmmoTimer();
        }

        if (freeAmmoText != null)
        {
            TextControl control = freeAmmoText.gameObject.GetComponent<TextControl>();
            if (control != null)
            {
                control.Unlocalizable = true;
            }
        }

        // A zero duration hides the panel and subscribes nothing.
        if (timer == 0)
        {
            if (freeAmmoText != null)
            {
                freeAmmoText.text = string.Empty;
            }
            freeAmmoPanel.gameObject.SetActive(false);
        }
        else
        {
            RootControl.OnUpdate += OnFreeAmmoTimeUpdate;
            startFreeAmmoTime = Time.time;
            finishFreeAmmoTime = startFreeAmmoTime + timer;

            freeAmmoPanel.gameObject.SetActive(true);
            if (freeAmmoText != null)
            {
                string template = localizationManager.Translate("free_ammo_in_time");
                string value = Utils.getDateTime((int)timer, false, false, true, true, true);
                freeAmmoText.text = string.Format(template, value);
            }
            isFreeAmmoTimerStarted = true;
        }

    }

    /// <summary>
    /// Остановка и сброс таймера.
    /// </summary>
    private void StopFreeAmmoTimer()
    {
        // Hides the panel as well as clearing the text, so stopping always removes the free-ammo
        // notice.
        if (RootControl != null)
        {
            RootControl.OnUpdate -= OnFreeAmmoTimeUpdate;
            isFreeAmmoTimerStarted = false;
            startFreeAmmoTime = -1;
            finishFreeAmmoTime = -1;

            if (freeAmmoText != null)
            {
                freeAmmoText.text = string.Empty;
            }

            if (freeAmmoPanel != null)
            {
                freeAmmoPanel.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Пауза таймера.
    /// </summary>
    private void PauseFreeAmmoTimer()
    {
        // Keeps finishFreeAmmoTime so ResumeFreeAmmoTimer can compute the remainder.
        if (RootControl != null && isFreeAmmoTimerStarted)
        {
            RootControl.OnUpdate -= OnFreeAmmoTimeUpdate;
            startFreeAmmoTime = -1;
            isFreeAmmoTimerPaused = true;
        }
    }

    /// <summary>
    /// Возобновление таймера.
    /// </summary>
    private void ResumeFreeAmmoTimer()
    {
        // As with ResumeTimer, the remainder is measured from now against the original finish, so
        // paused time is not added back.
        if (RootControl == null || formManager == null || !isFreeAmmoTimerPaused)
        {
            return;
        }
        RootControl.OnUpdate += OnFreeAmmoTimeUpdate;
        startFreeAmmoTime = Time.time;

        float timer = finishFreeAmmoTime - startFreeAmmoTime;
        if (freeAmmoText != null)
        {
            string template = localizationManager.Translate("free_ammo_in_time");
            string value = Utils.getDateTime((int)timer, false, false, true, true, true);
            freeAmmoText.text = string.Format(template, value);
        }

        isFreeAmmoTimerPaused = false;
    }

    /// <summary>
    /// Translates the template again on every frame before formatting the remaining time.
    /// </summary>
    private void OnFreeAmmoTimeUpdate(object sender, EventArgs args)
    {
        startFreeAmmoTime += Time.deltaTime;
        int timer = (int)(finishFreeAmmoTime - startFreeAmmoTime);
        if (freeAmmoText != null)
        {
            string template = localizationManager.Translate("free_ammo_in_time");
            string value = Utils.getDateTime(timer, false, false, true, true, true);
            freeAmmoText.text = string.Format(template, value);
        }

        if (startFreeAmmoTime >= finishFreeAmmoTime)
        {
            StopFreeAmmoTimer();
            if (OnFreeAmmoTimeFinish != null)
            {
                OnFreeAmmoTimeFinish();
            }
        }
    }

    public delegate void FreeAmmoTimeFinishHandler();

    #endregion

    #region Active

    private bool active = true;
    private bool isActive = true;

	/// <summary>
	/// An accessory that is already owned is always shown active. With a root, every Graphic
	/// underneath, inactive ones included, is tinted. The look label and direct children of
	/// LookButton are skipped, "MagazineOld" switches between green and a dark shade, and only
	/// graphics that are currently white or the passive gray toggle between those two, so other
	/// colors are kept. The button subtrees are then forced back to white.
	/// </summary>
	public bool Active
	{
		get { return active; }
		set
		{
            if (isAccessory && AvailableCount > 0)
            {
                value = true;
            }

			if (RootControl != null)
			{
                Color passiveColor = new Color(0.75f, 0.75f, 0.75f, 1);
				Graphic[] controls = RootControl.GetComponentsInChildren<Graphic>(true);
				for (int count = 0; count < controls.Length; count++)
				{
					if (controls[count].name == "LookText" || controls[count].transform.parent.name == "LookButton")
					{
						continue;
					}

                    if (controls[count].name == "MagazineOld")
                    {
                        if (value)
                        {
                            controls[count].color = Color.green;
                        }
                        else
                        {
                            controls[count].color = new Color(0.267f, 0.345f, 0.16f, 1f);
                        }
                        continue;
                    }

					// Example: with value false, a white graphic becomes (0.75, 0.75, 0.75); with
					// value true it goes back to white. A red graphic is left as it is.
					if (controls[count].color == Color.white || controls[count].color == passiveColor)
					{
						if (value)
						{
							controls[count].color = Color.white;
						}
						else
						{
							controls[count].color = passiveColor;
						}
					}
				}

                if (takeButtonGui != null)
                {
                    Graphic[] borders = takeButtonGui.GetComponentsInChildren<Graphic>(true);
                    for (int count = 0; count < borders.Length; count++)
                    {
                        borders[count].color = new Color(1f, 1f, 1f, 1f);
                    }
                }

                if (wearButtonGui != null)
                {
                    Graphic[] borders = wearButtonGui.GetComponentsInChildren<Graphic>(true);
                    for (int count = 0; count < borders.Length; count++)
                    {
                        borders[count].color = new Color(1f, 1f, 1f, 1f);
                    }
                }

                if (buyGui != null)
                {
                    Graphic[] borders = buyGui.GetComponentsInChildren<Graphic>(true);
                    for (int count = 0; count < borders.Length; count++)
                    {
                        borders[count].color = new Color(1f, 1f, 1f, 1f);
                    }
                }

                if (lookBodyGui != null)
                {
                    Graphic[] borders = lookBodyGui.GetComponentsInChildren<Graphic>(true);
                    for (int count = 0; count < borders.Length; count++)
                    {
                        // Skips the Body object itself, whose parent is LookButton, so only Body's
                        // descendants are whitened.
                        if (borders[count].transform.parent.name == "LookButton")
                        {
                            continue;
                        }
                        borders[count].color = new Color(1f, 1f, 1f, 1f);
                    }
                }

                if (premGui != null)
                {
                    Graphic[] borders = premGui.GetComponentsInChildren<Graphic>(true);
                    for (int count = 0; count < borders.Length; count++)
                    {
                        borders[count].color = new Color(1f, 1f, 1f, 1f);
                    }
                }

                // This is the only place content is looked up, so Active must have been set with a
                // root before SetActive(false) is called.
                content = RootControl.Find("Content");
            }
			active = value;
		}
	}

    private GuiControl content = null;

    private GuiControl buyGui = null;
    private GuiControl takeButtonGui = null;
    private GuiControl wearButtonGui = null;
    private GuiControl lookGui = null;

    #endregion

    /// <summary>
    /// Acts only when the state changes, which the XOR tests. Turning off collects the Graphic
    /// components under content (GetComponentsInChildren without includeInactive) and disables
    /// their rendering, except any named "Checkmark", so a toggle's selected mark stays visible.
    /// Turning on re-enables exactly the collected list and empties it. The Count checks keep it
    /// from collecting twice.
    /// </summary>
    public void SetActive(bool active)
    {
        if (isActive ^ active)
        {
            if (graphics != null)
            {
                if (graphics.Count == 0 && !active)
                {
                    graphics = new List<Graphic>(content.GetComponentsInChildren<Graphic>());

                    for (int i = 0; i < graphics.Count; i++)
                    {
                        if (graphics[i] != null)
                        {
                            if (graphics[i].name != "Checkmark")
                            {
                                graphics[i].enabled = false;
                            }
                        }
                    }
                }
                else if (graphics.Count > 0 && active)
                {
                    for (int i = 0; i < graphics.Count; i++)
                    {
                        if (graphics[i] != null)
                        {
                            if (graphics[i].name != "Checkmark")
                            {
                                graphics[i].enabled = true;
                            }
                        }
                    }
                    graphics.Clear();
                }
            }
            isActive = active;
        }
    }

    /// <summary>
    /// Non-empty only while the frame is switched off through SetActive.
    /// </summary>
    private List<Graphic> graphics = new List<Graphic>();

    /// <summary>
    /// Stops both timers first so their OnUpdate handlers are removed while RootControl is still
    /// available, then drops the control references and calls base.Dispose last.
    /// </summary>
    public override void Dispose()
    {
        StopTimer();
        StopFreeAmmoTimer();

		Buy = null;
        Premium = null;
        Look = null;
        Take = null;
        signGui = null;
        title = null;
		description = null;
        priceText = null;
        availableText = null;
		countText = null;
        takeText = null;
        pricePremiumText = null;
        icon = null;
        iconBack = null;
        originalIcon = null;
        priceGemIconBig = null;
        priceGoldIconBig = null;
        priceGemIconSmall = null;
        priceGoldIconSmall = null;
        buyText = null;
        buyAnimator = null;
        valuePanel = null;
        bonusPanel = null;
        weaponInfoGui = null;
        blueRankTitle = null;
        redRankTitle = null;
        rankName = null;
        descriptionGui = null;
        rankText = null;
        lookAnimator = null;
        buyGui = null;
        takeButtonGui = null;
        wearButtonGui = null;
        lookGui = null;
        premGui = null;
        discountValueText = null;
        priceTextGui = null;
        discountTextGui = null;
        timerText = null;
        countPanelGui = null;
        bestPricePanelGui = null;
        bestPriceText = null;
        base.Dispose();
    }
}
