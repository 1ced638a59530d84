/*
 * Runs one small shop tile in the lobby. Assigning a ShopItem to Data fills the tile's text, icon,
 * counts and prices, and uses the item's Type string to decide which of the Take, Wear,
 * TakeWeapon, Buy, Look and Premium controls appear. InitFormControls must run first: it finds
 * every child control by name and wires Buy and Look clicks to OnBuy, OnLook or the form manager's
 * currency purchase. After Data is set, callers pick a currency with SetGoldPrice, SetDiamondPrice
 * or SetFreeOrUnlimited, and assign ToggleGroup to restore toggle listeners. Two countdowns driven
 * by RootControl.OnUpdate raise OnDiscountFinish and OnFreeAmmoTimeFinish.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

internal class ShopItemSmallFrame : GuiFrame {
    /// <summary>
    /// Rich-text templates for string.Format, where {0} is the font size and {1} the text wrapped
    /// in a colour tag.
    /// </summary>
    public const string EMERALD_COLOR_STR = "<size={0}><color=#35f9b4ff>{1}</color></size>";
    public const string GOLD_COLOR_STR = "<size={0}><color=#ffad00ff>{1}</color></size>";
    /// <summary>
    /// Item id whose icon InitFormControls draws into the best-price panel's background image.
    /// </summary>
    private const int BEST_PRICE_ITEM_ID = 249;
    /// <summary>
    /// Raised by the Buy click with the item id, whether gold was the last currency chosen, the
    /// Sign control under the buy button, and the rank flag described at the click handler.
    /// </summary>
    public delegate void BuyHandler(int id, bool isGold, GuiControl sign, bool isUpgradeAvailable);

    /// <summary>
    /// Raised by the Look click; id is ItemId for accessories and Upgrade for everything else.
    /// </summary>
    public delegate void LookHandler(int id, ShopItemSmallFrame frame, bool isAccessory);

    /// <summary>
    /// Raised when the item's toggle turns on; isWeapon is true only when the TakeWeapon toggle of
    /// a weapon upgrade fires it.
    /// </summary>
    public delegate void ValueChangeHandler(int id, bool isAccessory, bool isWeapon);

    public delegate void DiscountFinishHandler();

    public delegate void FreeAmmoTimeFinishHandler();

    /// <summary>
    /// A value of -1 means no price. The Data setter writes these two fields directly, and the
    /// price properties change them only when their text templates exist.
    /// </summary>
    private int priceDiamond = -1;
    private int priceGold = -1;
    private string selectedTitle;
    private string deselectedTitle;
    /// <summary>
    /// Backing value for Count; a value above 1 shows the count panel.
    /// </summary>
    private int count = 1;
    /// <summary>
    /// One helper per uInfo1..uInfo6 child of UpgradeInfo, filled in index order by
    /// UpdateWeaponInfo.
    /// </summary>
    private List<UpgradeInfoHelper> upgradeInfos = new List<UpgradeInfoHelper>();

    protected Button Buy;
    protected UnityEngine.UI.Button Premium;
    protected UnityEngine.UI.Button Look;
    protected UnityEngine.UI.Toggle Take;
    protected UnityEngine.UI.Toggle Wear;
    protected UnityEngine.UI.Toggle TakeWeapon;
    /// <summary>
    /// Sign child of the buy button, handed to OnBuy and exposed through SignGui.
    /// </summary>
    private GuiControl signGui;
    private GuiControl countPanelGui;
    private GuiControl bestPricePanelGui;
    private GuiControl freeAmmoPanel;

    private UnityEngine.UI.Text title;
    private UnityEngine.UI.Text description;
    private UnityEngine.UI.Text priceText;
    private UnityEngine.UI.Text availableText;
    private UnityEngine.UI.Text countText;
    private UnityEngine.UI.Text takeText;
    private UnityEngine.UI.Text pricePremiumText;

    private UnityEngine.UI.Text premiumRegularText;
    private UnityEngine.UI.Text premiumPremiumText;
    private UnityEngine.UI.Text discountValueText;
    private UnityEngine.UI.Text bestPriceText;
    private UnityEngine.UI.Text timerText;
    private UnityEngine.UI.Text wearText;
    private UnityEngine.UI.Text takeWeaponText;
    private UnityEngine.UI.Text freeAmmoText;

    private UnityEngine.UI.Image icon;
    private UnityEngine.UI.Image iconBack;
    private Sprite originalIcon;

    private UnityEngine.UI.Image priceGemIconBig, priceGoldIconBig, priceGemIconSmall, priceGoldIconSmall;

    /// <summary>
    /// Backing value for AvailableCount; it only changes when the available text template is
    /// present.
    /// </summary>
    private int available;
    private UnityEngine.UI.Text buyText;
    private Animator buyAnimator;
    private Animator lookAnimator;

    private ValuePanelInfo valuePanel;
    private ValuePanelInfo bonusPanel;

    /// <summary>
    /// Copied from the data inside the Take branch of the Data setter and returned again in the
    /// Data getter's snapshot.
    /// </summary>
    private SignType sign;

    public int ItemId;
    /// <summary>
    /// Item category string copied from the data. Almost every branch compares against it, using
    /// values such as WeaponUpgrade, ItemPack, GoldPack, DiamondPack, Premium, Equip, Ammo and
    /// SecondAmmo.
    /// </summary>
    private string Type;
    public int Upgrade;

    private PlayerPersistentData playerData;
    /// <summary>
    /// isGold is true after SetGoldPrice and false after SetDiamondPrice or SetFreeOrUnlimited, and
    /// the Buy click reports it.
    /// </summary>
    protected bool isGold, isTutorial;
    /// <summary>
    /// isAvailable is the data's rank flag, isAccessory chooses Wear over Take, and isPremiumFree
    /// turns every premium price into 0.
    /// </summary>
    private bool isAvailable, isAccessory, isPremiumFree;
    /// <summary>
    /// Owned count from the data, read by IsWeaponAvailable.
    /// </summary>
    private int availableCount;

    /// <summary>
    /// Currency-pack purchase details from the data, passed unchanged to BuyCurrencyFromLobby when
    /// a GoldPack or DiamondPack is bought; PointName takes the displayed title.
    /// </summary>
    int PointId;
    int PointPrice;
    int PointBase;
    int PointSumm;
    string PointBonus;
    string PointMaker;
    string PointCurrency;
    string PointName;
    string PointImage;
    string PointType;
    string ExternPoint;

    private GuiControl weaponInfoGui;
    private GuiControl blueRankTitle;
    private GuiControl redRankTitle;
    private GuiControl rankName;
    private GuiControl descriptionGui;

    private GuiControl priceTextGui;
    private GuiControl discountTextGui;

    private GuiControl buyGui;
    private GuiControl takeButtonGui;
    private GuiControl wearButtonGui;
    private GuiControl takeWeaponButtonGui;
    private GuiControl lookGui;
    private GuiControl lookBodyGui;
    private GuiControl premGui;
    private GuiControl goldPriceGui;
    private UnityEngine.UI.Text goldPriceText;
    private UnityEngine.UI.Text rankText;

    private ILogger logger;

    public event BuyHandler OnBuy;
    public event ValueChangeHandler ValueChange;
    public event LookHandler OnLook;
    public event DiscountFinishHandler OnDiscountFinish;
    public event FreeAmmoTimeFinishHandler OnFreeAmmoTimeFinish;

    /// <summary>
    /// Weapon upgrades report the rank flag from the data; every other type counts as available.
    /// </summary>
    public bool IsAvailableByRank() {
        if (Type == "WeaponUpgrade") {
            return isAvailable;
        }

        return true;
    }

    /// <summary>
    /// True only for a weapon upgrade with an owned count above zero.
    /// </summary>
    public bool IsWeaponAvailable() {
        if (Type == "WeaponUpgrade") {
            return availableCount > 0;
        }

        return false;
    }

    /// <summary>
    /// Each template property reads TemplateText from the TextControl on its label, or empty when
    /// either is missing. An empty template makes the matching property setter skip both the text
    /// and the stored value.
    /// </summary>
    private string priceTemp {
        get {
            if (priceText != null) {
                TextControl comp = priceText.GetComponent<TextControl>();
                if (comp != null) {
                    return comp.TemplateText;
                }
            }

            return string.Empty;
        }
    }

    private string pricePremiumTemp {
        get {
            if (pricePremiumText != null) {
                TextControl comp = pricePremiumText.GetComponent<TextControl>();
                if (comp != null) {
                    return comp.TemplateText;
                }
            }

            return string.Empty;
        }
    }

    private string premiumRegularTemp {
        get {
            if (premiumRegularText != null) {
                TextControl comp = premiumRegularText.GetComponent<TextControl>();
                if (comp != null) {
                    return comp.TemplateText;
                }
            }

            return string.Empty;
        }
    }

    private string premiumPremiumTemp {
        get {
            if (premiumPremiumText != null) {
                TextControl comp = premiumPremiumText.GetComponent<TextControl>();
                if (comp != null) {
                    return comp.TemplateText;
                }
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Template for AvailableCount, formatted with the count as {0}.
    /// </summary>
    private string availableTemp {
        get {
            if (availableText != null) {
                TextControl comp = availableText.GetComponent<TextControl>();
                if (comp != null) {
                    return comp.TemplateText;
                }
            }

            return string.Empty;
        }
    }

    private string countTemp {
        get {
            if (countText != null) {
                TextControl comp = countText.GetComponent<TextControl>();
                if (comp != null) {
                    return comp.TemplateText;
                }
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Only stores dependencies; every control field stays null until InitFormControls runs.
    /// </summary>
    public ShopItemSmallFrame(FormManager formManager, LocalizationManager localizationManager,
        PlayerPersistentData playerData, ILogger logger) : base(formManager) {
        this.localizationManager = localizationManager;
        this.playerData = playerData;
        this.logger = logger;
    }

    /// <summary>
    /// State last applied by SetActive; starts true so the first hide is seen as a change.
    /// </summary>
    private bool isActive = true;

    /// <summary>
    /// Graphics disabled by the last hide, kept so the next show re-enables the same set; empty
    /// while shown.
    /// </summary>
    private List<Graphic> graphics = new List<Graphic>();

    public override void SetActive(bool active) {
        base.SetActive(active);

        // XOR makes the body run only when the requested state differs from the last applied one,
        // so repeated calls with the same value do nothing.
        if (isActive ^ active) {
            if (graphics != null) {
                // On hide with an empty list, every Graphic under the root is collected and
                // disabled. Graphics named Checkmark are left untouched on both hide and show.
                if (graphics.Count == 0 && !active) {
                    graphics = new List<Graphic>(RootControl.GetComponentsInChildren<Graphic>());
                    for (int i = 0; i < graphics.Count; i++) {
                        if (graphics[i] == null) {
                            continue;
                        }

                        if (graphics[i].name != "Checkmark") {
                            graphics[i].enabled = false;
                        }
                    }
                }
                else if (graphics.Count > 0 && active) {
                    for (int i = 0; i < graphics.Count; i++) {
                        if (graphics[i] == null) {
                            continue;
                        }

                        if (graphics[i].name != "Checkmark") {
                            graphics[i].enabled = true;
                        }
                    }

                    graphics.Clear();
                }
            }

            isActive = active;
        }
    }

    /// <summary>
    /// Each read builds a new ShopItem from ItemId, the count and price properties and the sign.
    /// Type and the other flags are not carried into it.
    /// </summary>
    public ShopItem Data {
        get {
            return new ShopItem(ItemId) {
                AvailableCount = AvailableCount,
                DiamondPrice = PriceDiamond,
                GoldPrice = PriceGold,
                Count = Count,
                Sign = sign
            };
        }
        set {
            // A null value leaves the tile as it was. The price and discount labels are reset
            // first, so each assignment starts from the regular-price layout.
            if (value != null) {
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

                // A negative TimerSec stops the discount timer; otherwise two seconds are added,
                // so TimerSec 0 runs a 2-second countdown and 60 runs 62.
                if (value.TimerSec < 0) {
                    StopTimer();
                }
                else {
                    StartTimer(value.TimerSec + 2);
                }

                if (localizationManager != null) {
                    Title = localizationManager.MessageTemplatesStorage.getItemTitle((uint)value.ItemId);
                    // Currency packs get a fixed description and Count forced to 1, which hides
                    // the count panel. They also hide Take and show the bonus percent where the
                    // price was; for example, BonusPercent 20 shows "20%".
                    if (Type == "GoldPack" || Type == "DiamondPack") {
                        Description = localizationManager.Translate("lobby_shop_currency_get");
                        Count = 1;

                        Take.gameObject.SetActive(false);
                        Premium.gameObject.SetActive(false);

                        priceTextGui.gameObject.SetActive(false);
                        discountTextGui.gameObject.SetActive(true);
                        discountValueText.gameObject.SetActive(true);
                        discountValueText.text = value.BonusPercent + "%";
                    }
                    else {
                        // Weapon upgrades take their description from the form manager; other
                        // types use the localized item description.
                        if (Type == "WeaponUpgrade" && formManager != null) {
                            Description = formManager.GetWeaponUpgradeDescription(value.ItemId);
                        }
                        else {
                            Description =
                                localizationManager.MessageTemplatesStorage.getItemDescription((uint)value.ItemId);
                        }

                        Take.gameObject.SetActive(true);
                        Premium.gameObject.SetActive(false);
                    }

                    // A non-pack item with diamond price 0 and gold price -1 is shown as free. The
                    // price and discount labels hide, and the discount value shows the translated
                    // free title.
                    if (Type != "GoldPack" && Type != "DiamondPack" && value.DiamondPrice == 0 && value.GoldPrice == -1) {
                        priceTextGui.gameObject.SetActive(false);
                        discountTextGui.gameObject.SetActive(false);
                        discountValueText.gameObject.SetActive(true);
                        discountValueText.text = localizationManager.Translate("lobby_free_title");
                    }
                }
                else {
                    // Without a localization manager the raw item id becomes the title, and the
                    // description stays as it was.
                    Title = value.ItemId.ToString();
                }

                // Replaces [key] tokens in the description just set and toggles the best-price
                // panel, so it must come after the Description assignments above.
                ApplyDescriptionParameters(value.Parameters);

                // These go to the backing fields, bypassing the properties, so no price text is
                // formatted here. The four price icons stay hidden until SetGoldPrice,
                // SetDiamondPrice or SetFreeOrUnlimited runs.
                priceDiamond = value.DiamondPrice;
                priceGold = value.GoldPrice;

                priceGoldIconBig.gameObject.SetActive(false);
                priceGemIconBig.gameObject.SetActive(false);
                priceGoldIconSmall.gameObject.SetActive(false);
                priceGemIconSmall.gameObject.SetActive(false);

                // Goes through the property so the available label is reformatted.
                AvailableCount = value.AvailableCount;
                ItemId = value.ItemId;
                Upgrade = value.Upgrade;

                PointId = value.PointId;
                PointPrice = value.PointPrice;
                // Count 1200 with Bonus 200 gives PointBase 1000 and PointSumm 1200. Both come
                // from the data, even when Count was forced to 1 above.
                PointBase = value.Count - value.Bonus;
                PointSumm = value.Count;
                PointBonus = value.PointBonus;
                PointMaker = value.PointMaker;
                PointCurrency = value.PointCurrency;
                // Takes the title set above, so it is either the localized title or the id string.
                PointName = Title;
                PointImage = value.PointImage;
                PointType = value.PointType;
                ExternPoint = value.ExternPoint;

                // Weapon upgrades and other items load their icons through different form-manager
                // lookups keyed by IconId.
                if (formManager != null) {
                    if (Type == "WeaponUpgrade") {
                        formManager.UpdateWeaponUpgradeIcon(icon, value.IconId);
                    }
                    else {
                        formManager.UpdateItemIcon(icon, value.IconId);
                    }
                }


                if (Take != null) {
                    // Weapon upgrades, item packs, currency packs, Premium, accessories and items
                    // with a zero available count form one group. Any other item always shows
                    // Take.
                    if (Type == "WeaponUpgrade" || Type == "ItemPack" ||
                        Type == "GoldPack" || Type == "DiamondPack" || Type == "Premium" || value.IsAccessory ||
                        AvailableCount == 0) {
                        // For a limited item in this group, Take hides and the owned count shows.
                        // Accessories show Wear once owned, weapon upgrades show TakeWeapon once
                        // owned, and the rest get no selection toggle.
                        if (!value.IsUnlimited) {
                            Take.gameObject.SetActive(false);
                            if (availableText != null) {
                                availableText.gameObject.SetActive(true);
                            }

                            if (value.IsAccessory) {
                                TakeWeapon.gameObject.SetActive(false);
                                Wear.gameObject.SetActive(value.AvailableCount > 0);
                                selectedTitle = "lobby_shop_weared";
                                deselectedTitle = "lobby_shop_wear";
                            }
                            else {
                                Wear.gameObject.SetActive(false);
                                if (Type == "WeaponUpgrade") {
                                    TakeWeapon.gameObject.SetActive(value.AvailableCount > 0);
                                    selectedTitle = "lobby_shop_taken";
                                    deselectedTitle = "lobby_shop_take";
                                }
                                else {
                                    TakeWeapon.gameObject.SetActive(false);
                                }
                            }
                        }
                        else {
                            // An unlimited item in this group keeps Take visible and hides the
                            // available count.
                            TakeWeapon.gameObject.SetActive(false);
                            Take.gameObject.SetActive(true);
                            if (availableText != null) {
                                availableText.gameObject.SetActive(false);
                            }

                            selectedTitle = "lobby_shop_taken";
                            deselectedTitle = "lobby_shop_take";
                        }
                    }
                    else {
                        // Ordinary items always show Take next to their available count.
                        TakeWeapon.gameObject.SetActive(false);
                        Take.gameObject.SetActive(true);
                        Wear.gameObject.SetActive(false);
                        if (availableText != null) {
                            availableText.gameObject.SetActive(true);
                        }

                        // Equip items use the use/used label keys; all other types use take/taken.
                        if (Type == "Equip") {
                            selectedTitle = "lobby_shop_used";
                            deselectedTitle = "lobby_shop_use";
                        }
                        else {
                            selectedTitle = "lobby_shop_taken";
                            deselectedTitle = "lobby_shop_take";
                        }
                    }


                    // In Unity, setting isOn fires onValueChanged and, inside a group, can switch
                    // other toggles off. Listeners and groups are therefore removed before isOn is
                    // seeded from IsTaken, and ToggleGroup must be assigned afterwards to restore
                    // them.
                    Take.onValueChanged.RemoveAllListeners();
                    Take.group = null;
                    Take.isOn = value.IsTaken;
                    Wear.onValueChanged.RemoveAllListeners();
                    Wear.group = null;
                    Wear.isOn = value.IsTaken;
                    TakeWeapon.onValueChanged.RemoveAllListeners();
                    TakeWeapon.group = null;
                    TakeWeapon.isOn = value.IsTaken;

                    // Weapon upgrades label TakeWeapon from the selected or deselected key,
                    // depending on IsTaken.
                    if (Type == "WeaponUpgrade" && takeWeaponText != null && localizationManager != null &&
                        !value.IsAccessory) {
                        if (value.IsTaken) {
                            takeWeaponText.text = localizationManager.Translate(selectedTitle);
                        }
                        else {
                            takeWeaponText.text = localizationManager.Translate(deselectedTitle);
                        }
                    }

                    // takeText serves non-accessories and wearText serves accessories, so a weapon
                    // upgrade updates both takeWeaponText and takeText.
                    if (takeText != null && localizationManager != null && !value.IsAccessory) {
                        if (value.IsTaken) {
                            takeText.text = localizationManager.Translate(selectedTitle);
                        }
                        else {
                            takeText.text = localizationManager.Translate(deselectedTitle);
                        }
                    }
                    else if (wearText != null && localizationManager != null && value.IsAccessory) {
                        if (value.IsTaken) {
                            wearText.text = localizationManager.Translate(selectedTitle);
                        }
                        else {
                            wearText.text = localizationManager.Translate(deselectedTitle);
                        }
                    }

                    // The buy label reads "unlimited" for unlimited items or "buy" for most items.
                    // Currency packs show the real-money price, for example PointPrice 99 followed
                    // by the translated PointClientCurrency key. The gold price panel under the
                    // button is hidden in every case.
                    if (buyText != null && localizationManager != null) {
                        if (goldPriceGui != null) {
                            goldPriceGui.gameObject.SetActive(false);
                        }

                        if (value.IsUnlimited) {
                            buyText.text = localizationManager.Translate("lobby_shop_unlimited");
                        }
                        else if (Type == "DiamondPack" || Type == "GoldPack") {
                            buyText.text = string.Format("{0} {1}", value.PointPrice,
                                localizationManager.Translate(value.PointClientCurrency));
                        }
                        else {
                            buyText.text = localizationManager.Translate("lobby_shop_buy");
                        }
                    }

                    // The sign is only stored when the Take toggle exists.
                    sign = value.Sign;

                    // ResetTrigger clears the opposite trigger so a queued one can't flip the
                    // animator back. For unlimited items the button is made non-interactive and
                    // its image and label are tinted 50% grey; otherwise they return to white.
                    if (buyAnimator != null && Buy != null) {
                        if (value.IsUnlimited) {
                            Buy.interactable = false;
                            buyAnimator.ResetTrigger("Normal");
                            buyAnimator.SetTrigger("Disabled");
                            Image img = buyAnimator.gameObject.GetComponent<Image>();
                            if (img != null) {
                                img.color = new Color(0.5f, 0.5f, 0.5f);
                            }

                            if (buyText != null) {
                                buyText.color = new Color(0.5f, 0.5f, 0.5f);
                            }
                        }
                        else {
                            Buy.interactable = true;
                            buyAnimator.ResetTrigger("Disabled");
                            buyAnimator.SetTrigger("Normal");
                            Image img = buyAnimator.gameObject.GetComponent<Image>();
                            if (img != null) {
                                img.color = Color.white;
                            }

                            if (buyText != null) {
                                buyText.color = Color.white;
                            }
                        }
                    }
                }

                // Non-weapon items show Buy unless they are unbuyable or are owned accessories.
                // Weapon upgrades show it only while none is owned.
                if (Buy != null) {
                    if (Type != "WeaponUpgrade") {
                        Buy.gameObject.SetActive(!value.IsUnbuyable && !(value.IsAccessory && value.AvailableCount > 0));
                    }
                    else {
                        Buy.gameObject.SetActive(value.AvailableCount == 0);
                    }
                }


                if (Type == "WeaponUpgrade") {
                    if (playerData != null) {
                        var personInfo = playerData.GetPerson();
                        if (personInfo != null) {
                            // The upgrade table compares level Upgrade-1 (at least 0) with level
                            // Upgrade capped at 6. Upgrade 3 gives levels 2 and 3, Upgrade 0 gives
                            // 0 and 0, and Upgrade 8 gives 7 and 6.
                            UpdateWeaponInfo(Math.Max(0, Upgrade - 1), Mathf.Min(Upgrade, 6));
                        }
                    }

                    // Look is hidden in both branches whenever it is active.
                    if (Look != null && Look.gameObject.activeSelf) {
                        Look.gameObject.SetActive(false);
                    }

                    // The red title shows when the rank requirement isn't met and the blue one
                    // when it is. Weapon upgrades show the rank name and the upgrade table in
                    // place of the description.
                    if (redRankTitle != null) {
                        redRankTitle.gameObject.SetActive(!value.Available);
                    }

                    if (blueRankTitle != null) {
                        blueRankTitle.gameObject.SetActive(value.Available);
                    }

                    if (rankName != null) {
                        rankName.gameObject.SetActive(true);
                    }

                    if (rankText != null && localizationManager != null) {
                        rankText.text =
                            localizationManager.MessageTemplatesStorage.getRankTitle((uint)value.RequiredRank);
                    }

                    if (descriptionGui != null) {
                        descriptionGui.gameObject.SetActive(false);
                    }

                    if (weaponInfoGui != null) {
                        weaponInfoGui.gameObject.SetActive(true);
                    }
                }
                else {
                    // Other types hide every rank element and show the plain description in place
                    // of the upgrade table.
                    if (Look != null && Look.gameObject.activeSelf) {
                        Look.gameObject.SetActive(false);
                    }

                    if (redRankTitle != null) {
                        redRankTitle.gameObject.SetActive(false);
                    }

                    if (blueRankTitle != null) {
                        blueRankTitle.gameObject.SetActive(false);
                    }

                    if (rankName != null) {
                        rankName.gameObject.SetActive(false);
                    }

                    if (descriptionGui != null) {
                        descriptionGui.gameObject.SetActive(true);
                    }


                    if (weaponInfoGui != null) {
                        weaponInfoGui.gameObject.SetActive(false);
                    }
                }

                // Accessories and weapon upgrades can use Look only while they are not taken.
                if (value.IsAccessory || Type == "WeaponUpgrade") {
                    SetLookEnabled(!value.IsTaken);
                }

                // Ammo and SecondAmmo with FreeAmmoTime of 0 or more start the free-ammo countdown
                // with two seconds added, so 0 runs 2 seconds. Every other case stops it and hides
                // the panel.
                freeAmmoTime = value.FreeAmmoTime;
                if ((Type == "Ammo" || Type == "SecondAmmo") && freeAmmoTime > -1) {
                    StartFreeAmmoTimer(freeAmmoTime + 2);
                }
                else {
                    StopFreeAmmoTimer();
                }
            }
        }
    }

    /// <summary>
    /// Title and Description read as empty and ignore writes when their label was not found.
    /// </summary>
    public string Title {
        get {
            if (title != null) {
                return title.text;
            }

            return string.Empty;
        }
        set {
            if (title != null) {
                title.text = value;
            }
        }
    }

    public string Description {
        get {
            if (description != null) {
                return description.text;
            }

            return string.Empty;
        }
        set {
            if (description != null) {
                description.text = value;
            }
        }
    }

    /// <summary>
    /// The value is stored only when both price labels and their templates exist. The premium
    /// figure is value times PremiumDiscount truncated to int; if the discount were 0.8, a value of
    /// 99 would show 79. isPremiumFree shows 0 instead.
    /// </summary>
    public int PriceDiamond {
        get { return priceDiamond; }
        set {
            if (priceText != null && pricePremiumText != null && !string.IsNullOrEmpty(priceTemp) &&
                !string.IsNullOrEmpty(pricePremiumTemp)) {
                priceText.text = string.Format(priceTemp, value);
                pricePremiumText.text =
                    string.Format(pricePremiumTemp, isPremiumFree ? 0 : (int)(value * formManager.PremiumDiscount));
                priceDiamond = value;
            }
        }
    }

    /// <summary>
    /// Same as PriceDiamond, but stores into the gold field.
    /// </summary>
    public int PriceGold {
        get { return priceGold; }
        set {
            if (priceText != null && pricePremiumText != null && !string.IsNullOrEmpty(priceTemp) &&
                !string.IsNullOrEmpty(pricePremiumTemp)) {
                priceText.text = string.Format(priceTemp, value);
                pricePremiumText.text =
                    string.Format(pricePremiumTemp, isPremiumFree ? 0 : (int)(value * formManager.PremiumDiscount));
                priceGold = value;
            }
        }
    }

    /// <summary>
    /// Premium-layout counterpart of PriceDiamond: the discounted figure goes to the premium label
    /// and the full figure to the regular one. Its getter returns priceDiamond.
    /// </summary>
    public int PremiumDiamond {
        get { return priceDiamond; }
        set {
            if (premiumPremiumText != null && premiumRegularText != null &&
                !string.IsNullOrEmpty(premiumPremiumTemp) && !string.IsNullOrEmpty(premiumRegularTemp)) {
                premiumPremiumText.text =
                    string.Format(premiumPremiumTemp, isPremiumFree ? 0 : (int)(value * formManager.PremiumDiscount));
                premiumRegularText.text = string.Format(premiumRegularTemp, value);
                priceDiamond = value;
            }
        }
    }

    /// <summary>
    /// Gold counterpart of PremiumDiamond, sharing the priceGold field with PriceGold.
    /// </summary>
    public int PremiumGold {
        get { return priceGold; }
        set {
            if (premiumPremiumText != null && premiumRegularText != null &&
                !string.IsNullOrEmpty(premiumPremiumTemp) && !string.IsNullOrEmpty(premiumRegularTemp)) {
                premiumPremiumText.text =
                    string.Format(premiumPremiumTemp, isPremiumFree ? 0 : (int)(value * formManager.PremiumDiscount));
                premiumRegularText.text = string.Format(premiumRegularTemp, value);
                priceGold = value;
            }
        }
    }

    /// <summary>
    /// Formats the available label with the count, so a template "x{0}" with 3 shows "x3". The
    /// count is stored only when the label and template exist.
    /// </summary>
    public int AvailableCount {
        get { return available; }
        set {
            if (availableText != null && !string.IsNullOrEmpty(availableTemp)) {
                availableText.text = string.Format(availableTemp, value);
                available = value;
            }
        }
    }

    /// <summary>
    /// A value above 1 shows its digits and the count panel; 1 or less blanks the text and hides
    /// the panel. The value is stored in either case.
    /// </summary>
    public int Count {
        get { return count; }
        set {
            if (value > 1) {
                countText.text = value.ToString();
                count = value;
            }
            else {
                countText.text = string.Empty;
                count = value;
            }

            if (countPanelGui != null) {
                countPanelGui.gameObject.SetActive(value > 1);
            }
        }
    }

    /// <summary>
    /// A null sprite hides the image and keeps the previous sprite; a non-null sprite shows the
    /// image and sets it. IconBack works the same way.
    /// </summary>
    public Sprite Icon {
        get {
            if (icon != null) {
                return icon.sprite;
            }

            return null;
        }
        set {
            if (icon != null) {
                if (value != null) {
                    icon.gameObject.SetActive(true);
                    icon.sprite = value;
                }
                else {
                    icon.gameObject.SetActive(false);
                }
            }
        }
    }

    public Sprite IconBack {
        get {
            if (iconBack != null) {
                return iconBack.sprite;
            }

            return null;
        }
        set {
            if (iconBack != null) {
                if (value != null) {
                    iconBack.gameObject.SetActive(true);
                    iconBack.sprite = value;
                }
                else {
                    iconBack.gameObject.SetActive(false);
                }
            }
        }
    }

    public GuiControl SignGui {
        get { return signGui; }
    }

    /// <summary>
    /// Reads and writes the group of the toggle that applies. Accessories use Wear, and weapon
    /// upgrades route writes to TakeWeapon while reads still return Take's group.
    /// </summary>
    public ToggleGroup ToggleGroup {
        get {
            if (Take != null && !isAccessory) {
                return Take.group;
            }

            if (Wear != null && isAccessory) {
                return Wear.group;
            }

            return null;
        }
        set {
            // Each branch replaces the toggle's listeners with one that, on turning on, raises
            // ValueChange and sets the selected label. Turning off sets the deselected label.
            if (Take != null && !isAccessory) {
                if (Type != "WeaponUpgrade") {
                    Take.group = value;
                    Take.onValueChanged.RemoveAllListeners();
                    Take.onValueChanged.AddListener((bool vl) => {
                        // When the toggle turns on with no ValueChange subscriber, neither branch
                        // runs and the label stays as it was.
                        if (ValueChange != null && vl) {
                            ValueChange.Invoke(ItemId, isAccessory, false);
                            if (takeText != null && localizationManager != null) {
                                takeText.text = localizationManager.Translate(selectedTitle);
                            }
                        }
                        else if (!vl && takeText != null && localizationManager != null) {
                            takeText.text = localizationManager.Translate(deselectedTitle);
                        }
                    });
                }
                else {
                    TakeWeapon.group = value;
                    TakeWeapon.onValueChanged.RemoveAllListeners();
                    TakeWeapon.onValueChanged.AddListener((bool vl) => {
                        if (ValueChange != null && vl) {
                            ValueChange.Invoke(ItemId, isAccessory, true);
                            if (takeWeaponText != null && localizationManager != null) {
                                takeWeaponText.text = localizationManager.Translate(selectedTitle);
                            }
                        }
                        else if (!vl && takeWeaponText != null && localizationManager != null) {
                            takeWeaponText.text = localizationManager.Translate(deselectedTitle);
                        }
                    });
                }
            }
            else if (Wear != null && isAccessory) {
                Wear.group = value;
                Wear.onValueChanged.RemoveAllListeners();
                Wear.onValueChanged.AddListener((bool vl) => {
                    if (ValueChange != null && vl) {
                        ValueChange.Invoke(ItemId, isAccessory, false);
                        if (wearText != null && localizationManager != null) {
                            wearText.text = localizationManager.Translate(selectedTitle);
                        }
                    }
                    else if (!vl && wearText != null && localizationManager != null) {
                        wearText.text = localizationManager.Translate(deselectedTitle);
                    }
                });
            }
        }
    }

    /// <summary>
    /// The frame belongs to the lobby scene and is built from the prefab named below.
    /// </summary>
    public override GuiSceneType Scene {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName {
        get { return "ShopItemSmallFrame"; }
    }

    private bool active;
    private GuiControl content;

    /// <summary>
    /// Owned accessories are always shown as active, whatever value is passed. Graphics that are
    /// pure white become grey (0.75) when inactive and white when active, and graphics with any
    /// other tint are left alone.
    /// </summary>
    public bool Active {
        get { return active; }
        set {
            if (isAccessory && AvailableCount > 0) {
                value = true;
            }

            if (RootControl != null) {
                var grayedColor = new Color(0.75f, 0.75f, 0.75f, 1f);

                var elements = RootControl.GetComponentsInChildren<Graphic>(true);

                for (int i = 0; i < elements.Length; i++) {
                    // The Look label and the direct children of LookButton keep their own colours.
                    if (elements[i].name == "LookText" || elements[i].transform.parent.name == "LookButton") {
                        continue;
                    }

                    // The MagazineOld graphic turns green when active and a dark olive when
                    // inactive.
                    if (elements[i].name == "MagazineOld") {
                        if (value) {
                            elements[i].color = Color.green;
                        }
                        else {
                            elements[i].color = new Color(0.267f, 0.345f, 0.16f, 1f);
                        }

                        continue;
                    }

                    if (elements[i].color == Color.white || elements[i].color == grayedColor) {
                        if (value) {
                            elements[i].color = Color.white;
                        }
                        else {
                            elements[i].color = grayedColor;
                        }
                    }
                }

                // Every graphic under the take, wear, buy and premium buttons, and under the look
                // body, is forced to white whatever its prior colour. These buttons therefore
                // never appear greyed.
                if (takeButtonGui != null) {
                    var takeElements = takeButtonGui.GetComponentsInChildren<Graphic>(true);
                    for (int i = 0; i < takeElements.Length; i++) {
                        takeElements[i].color = Color.white;
                    }
                }


                if (wearButtonGui != null) {
                    var wearElements = wearButtonGui.GetComponentsInChildren<Graphic>(true);
                    for (int i = 0; i < wearElements.Length; i++) {
                        wearElements[i].color = Color.white;
                    }
                }


                if (buyGui != null) {
                    var buyElements = buyGui.GetComponentsInChildren<Graphic>(true);
                    for (int i = 0; i < buyElements.Length; i++) {
                        buyElements[i].color = Color.white;
                    }
                }


                if (lookBodyGui != null) {
                    var lookElements = lookBodyGui.GetComponentsInChildren<Graphic>(true);
                    for (int i = 0; i < lookElements.Length; i++) {
                        // The Body object is itself a child of LookButton, so the Body image is
                        // skipped and only its descendants are whitened.
                        if (lookElements[i].transform.parent.name != "LookButton") {
                            lookElements[i].color = Color.white;
                        }
                    }
                }


                if (premGui != null) {
                    var elements1 = premGui.GetComponentsInChildren<Graphic>(true);
                    for (int i = 0; i < elements1.Length; i++) {
                        elements1[i].color = Color.white;
                    }
                }

                content = RootControl.Find("Content");
            }

            active = value;
        }
    }

    /// <summary>
    /// Looks up every control by child name and caches the components; a missing child leaves its
    /// field null. It also wires the click handlers and hides the optional panels until Data or the
    /// price methods show them.
    /// </summary>
    protected override void InitFormControls() {
        var titleGui = RootControl.Find("Title");
        if (titleGui != null) {
            title = titleGui.GetComponent<UnityEngine.UI.Text>();
        }

        descriptionGui = RootControl.Find("Description");
        if (descriptionGui != null) {
            description = descriptionGui.GetComponent<UnityEngine.UI.Text>();
        }

        var priceGui = RootControl.Find("PriceRegularText");
        if (priceGui != null) {
            priceText = priceGui.GetComponent<UnityEngine.UI.Text>();
        }

        var pricePremiumGui = RootControl.Find("PricePremiumText");
        if (pricePremiumGui != null) {
            pricePremiumText = pricePremiumGui.GetComponent<UnityEngine.UI.Text>();
        }

        var premiumRegularGui = RootControl.Find("PremiumRegularText");
        if (premiumRegularGui != null) {
            premiumRegularText = premiumRegularGui.GetComponent<UnityEngine.UI.Text>();
        }

        var premiumPremiumGui = RootControl.Find("PremiumPremuimText");
        if (premiumPremiumGui != null) {
            premiumPremiumText = premiumPremiumGui.GetComponent<UnityEngine.UI.Text>();
        }

        var availableGui = RootControl.Find("AvailableText");
        if (availableGui != null) {
            availableText = availableGui.GetComponent<UnityEngine.UI.Text>();
        }

        countPanelGui = RootControl.Find("CountPanel");
        var countGui = RootControl.Find("CountText");
        if (countGui != null) {
            countText = countGui.GetComponent<UnityEngine.UI.Text>();
        }

        // The best-price badge gets a 2-pixel drop outline and the icon for BEST_PRICE_ITEM_ID as
        // its background, and starts hidden.
        bestPricePanelGui = RootControl.Find("BestPricePanel");
        if (bestPricePanelGui != null) {
            var bestPriceTextGui = bestPricePanelGui.Find("bestPriceText");
            if (bestPriceTextGui != null) {
                bestPriceText = bestPriceTextGui.GetComponent<UnityEngine.UI.Text>();
                var outline = bestPriceText.gameObject.AddComponent<Outline>();
                if (outline != null) {
                    outline.effectDistance = new Vector2(2f, -2f);
                }
            }

            var bestPriceBackGui = bestPricePanelGui.Find("bestPriceBackground");
            if (bestPriceBackGui != null) {
                var bestPriceBackImage = bestPriceBackGui.GetComponent<UnityEngine.UI.Image>();
                if (bestPriceBackImage != null) {
                    formManager.UpdateItemIcon(bestPriceBackImage, BEST_PRICE_ITEM_ID);
                }
            }

            bestPricePanelGui.gameObject.SetActive(false);
        }

        priceTextGui = RootControl.Find("PriceText");
        discountTextGui = RootControl.Find("DiscountText");
        var discountValueGui = RootControl.Find("DiscountValue");
        if (discountValueGui != null) {
            discountValueText = discountValueGui.GetComponent<UnityEngine.UI.Text>();
        }

        buyGui = RootControl.Find("BuyButton");
        if (buyGui != null) {
            var bodyGui = buyGui.Find("Body");
            if (bodyGui != null) {
                buyAnimator = bodyGui.GetComponent<Animator>();
                var textGui = buyGui.Find("Text");
                if (textGui != null) {
                    buyText = textGui.GetComponent<UnityEngine.UI.Text>();
                }

                this.Buy = bodyGui.GetComponent<Button>();

                if (this.Buy != null) {
                    // Every Buy click goes through this handler.
                    this.Buy.onClick.AddListener(() => {
                        // For currency packs the form manager attempts the lobby purchase first.
                        // If BuyCurrencyFromLobby returns true, the click ends there; otherwise it
                        // falls through to OnBuy.
                        if (Type == "DiamondPack" || Type == "GoldPack") {
                            if (formManager != null &&
                                formManager.BuyCurrencyFromLobby(PointId, PointPrice, PointBase, PointSumm, PointBonus,
                                    PointMaker, PointCurrency, PointName, PointImage, PointType, ExternPoint)) {
                                return;
                            }
                        }

                        // Weapon upgrades report the rank flag from the data; every other type
                        // reports true.
                        bool isAvailable = true;

                        if (Type == "WeaponUpgrade") {
                            isAvailable = this.isAvailable;
                        }

                        if (OnBuy != null) {
                            OnBuy.Invoke(ItemId, isGold, signGui, isAvailable);
                        }
                    });
                }

                // The gold price panel and the timer label both live under the buy button, and the
                // panel starts hidden.
                goldPriceGui = buyGui.Find("GoldPricePanel");
                if (goldPriceGui != null) {
                    var goldPriceTextGui = goldPriceGui.Find("GoldPriceText");
                    if (goldPriceTextGui != null) {
                        goldPriceText = goldPriceTextGui.GetComponent<UnityEngine.UI.Text>();
                    }

                    goldPriceGui.gameObject.SetActive(false);
                }

                var timerGui = buyGui.Find("Timer");
                if (timerGui != null) {
                    timerText = timerGui.GetComponent<UnityEngine.UI.Text>();
                }
            }

            signGui = buyGui.Find("Sign");
        }

        takeButtonGui = RootControl.Find("TakeButton");
        if (takeButtonGui != null) {
            this.Take = takeButtonGui.GetComponent<UnityEngine.UI.Toggle>();
            var takeTextGui = takeButtonGui.Find("TakeText");

            if (takeTextGui != null) {
                takeText = takeTextGui.GetComponent<UnityEngine.UI.Text>();
            }
        }

        // The wear button's label is also named TakeText.
        wearButtonGui = RootControl.Find("WearButton");
        if (wearButtonGui != null) {
            this.Wear = wearButtonGui.GetComponent<UnityEngine.UI.Toggle>();
            var takeTextGui = wearButtonGui.Find("TakeText");

            if (takeTextGui != null) {
                wearText = takeTextGui.GetComponent<UnityEngine.UI.Text>();
            }
        }

        takeWeaponButtonGui = RootControl.Find("TakeWeaponButton");
        if (takeWeaponButtonGui != null) {
            this.TakeWeapon = takeWeaponButtonGui.GetComponent<UnityEngine.UI.Toggle>();
            var takeWeaponTextGui = takeWeaponButtonGui.Find("TakeText");
            if (takeWeaponTextGui != null) {
                takeWeaponText = takeWeaponTextGui.GetComponent<UnityEngine.UI.Text>();
            }
        }

        lookGui = RootControl.Find("LookButton");
        if (lookGui != null) {
            lookBodyGui = lookGui.Find("Body");
            if (lookBodyGui != null) {
                this.Look = lookBodyGui.GetComponent<UnityEngine.UI.Button>();
                this.Look.onClick.AddListener(() => {
                    if (this.OnLook != null) {
                        // The Look click sends ItemId for accessories and the upgrade level for
                        // everything else.
                        this.OnLook.Invoke(isAccessory ? this.ItemId : this.Upgrade, this, isAccessory);
                    }
                });
                lookAnimator = lookBodyGui.GetComponent<Animator>();
            }
        }

        premGui = RootControl.Find("PremiumButton");
        if (premGui != null) {
            this.Premium = premGui.GetComponent<UnityEngine.UI.Button>();
        }

        // All four currency icons start hidden.
        var priceImageGemBigGui = RootControl.Find("PriceImageGemBig");
        if (priceImageGemBigGui != null) {
            priceGemIconBig = priceImageGemBigGui.GetComponent<UnityEngine.UI.Image>();
            if (priceGemIconBig != null) {
                priceGemIconBig.gameObject.SetActive(false);
            }
        }

        var priceImageGoldBigGui = RootControl.Find("PriceImageGoldBig");
        if (priceImageGoldBigGui != null) {
            priceGoldIconBig = priceImageGoldBigGui.GetComponent<UnityEngine.UI.Image>();
            if (priceGoldIconBig != null) {
                priceGoldIconBig.gameObject.SetActive(false);
            }
        }

        var priceImageGemSmallGui = RootControl.Find("PriceImageGemSmall");
        if (priceImageGemSmallGui != null) {
            priceGemIconSmall = priceImageGemSmallGui.GetComponent<UnityEngine.UI.Image>();
            if (priceGemIconSmall != null) {
                priceGemIconSmall.gameObject.SetActive(false);
            }
        }

        var priceImageGoldSmallGui = RootControl.Find("PriceImageGoldSmall");
        if (priceImageGoldSmallGui != null) {
            priceGoldIconSmall = priceImageGoldSmallGui.GetComponent<UnityEngine.UI.Image>();
            if (priceGoldIconSmall != null) {
                priceGoldIconSmall.gameObject.SetActive(false);
            }
        }

        var iconGui = RootControl.Find("Icon");
        if (iconGui != null) {
            icon = iconGui.GetComponent<UnityEngine.UI.Image>();
            if (icon != null) {
                // The prefab's own sprite is kept in originalIcon.
                originalIcon = icon.sprite;
            }
        }

        var iconBackGui = RootControl.Find("IconBack");
        if (iconBackGui != null) {
            iconBack = iconBackGui.GetComponent<UnityEngine.UI.Image>();
        }

        var valuePanelGui = RootControl.Find("ValuePanel");
        if (valuePanelGui != null) {
            valuePanel = new ValuePanelInfo(valuePanelGui);
        }

        var bonusPanelGui = RootControl.Find("BonusPanel");
        if (bonusPanelGui != null) {
            bonusPanel = new ValuePanelInfo(bonusPanelGui);
        }

        weaponInfoGui = RootControl.Find("UpgradeInfo");
        if (weaponInfoGui != null) {
            // Exactly six rows are built, matching the cap of 6 used when the Data setter chooses
            // upgrade levels.
            for (int i = 0; i < 6; i++) {
                var uInfoGui = weaponInfoGui.Find("uInfo" + (i + 1));
                UpgradeInfoHelper uInfo = new UpgradeInfoHelper(uInfoGui);
                upgradeInfos.Add(uInfo);
            }
        }

        blueRankTitle = RootControl.Find("BlueRankTitle");
        redRankTitle = RootControl.Find("RedRankTitle");
        rankName = RootControl.Find("RankName");

        if (rankName != null) {
            rankText = rankName.GetComponent<UnityEngine.UI.Text>();
        }

        freeAmmoPanel = RootControl.Find("FreeAmmoPanel");
        if (freeAmmoPanel != null) {
            var freeAmmoTimerGui = freeAmmoPanel.Find("FreeAmmoTimer");
            if (freeAmmoTimerGui != null) {
                freeAmmoText = freeAmmoTimerGui.GetComponent<UnityEngine.UI.Text>();
            }

            freeAmmoPanel.gameObject.SetActive(false);
        }

        // Both countdowns also subscribe to this OnUpdate event while they run.
        RootControl.OnUpdate += Update;

        // Stopping both timers here blanks their labels and hides the free-ammo panel.
        StopTimer();
        StopFreeAmmoTimer();
    }

    private void Update(System.Object sender, EventArgs e) {
        if (Look != null && !Look.interactable) {
            if (Look.image.color.a == 1f) {
                int a = 0;
            }
        }
    }

    /// <summary>
    /// Shows the gold price in either the regular or the premium layout and sets isGold for the Buy
    /// click. Premium layout applies only when the form manager reports premium and the type is not
    /// Premium or a currency pack.
    /// </summary>
    public void SetGoldPrice() {
        var isPremium = false;
        if (formManager != null && Type != "Premium" && Type != "DiamondPack" && Type != "GoldPack") {
            isPremium = formManager.IsPremium;
        }

        if (!isPremium) {
            premiumRegularText.gameObject.SetActive(false);
            premiumPremiumText.gameObject.SetActive(false);
            priceText.gameObject.SetActive(true);
            pricePremiumText.gameObject.SetActive(true);
            // Assigning the field back through its property reformats the label from the stored
            // price; this is the step that makes the Data setter's raw price visible.
            PriceGold = priceGold;
        }
        else {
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

        // Premium and currency packs drop the second price line and the small icons, keeping only
        // the big icon and the main label.
        if (Type == "Premium" || Type == "DiamondPack" || Type == "GoldPack") {
            premiumRegularText.gameObject.SetActive(false);
            pricePremiumText.gameObject.SetActive(false);
            priceGoldIconSmall.gameObject.SetActive(false);
            priceGemIconSmall.gameObject.SetActive(false);
        }

        isGold = true;
    }

    /// <summary>
    /// Diamond counterpart of SetGoldPrice, clearing isGold.
    /// </summary>
    public void SetDiamondPrice() {
        var isPremium = false;
        if (formManager != null && Type != "Premium" && Type != "DiamondPack" && Type != "GoldPack") {
            isPremium = formManager.IsPremium;
        }

        if (!isPremium) {
            premiumRegularText.gameObject.SetActive(false);
            premiumPremiumText.gameObject.SetActive(false);
            priceText.gameObject.SetActive(true);
            pricePremiumText.gameObject.SetActive(true);
            PriceDiamond = priceDiamond;
        }
        else {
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

        if (Type == "Premium" || Type == "DiamondPack" || Type == "GoldPack") {
            premiumRegularText.gameObject.SetActive(false);
            pricePremiumText.gameObject.SetActive(false);
            priceGoldIconSmall.gameObject.SetActive(false);
            priceGemIconSmall.gameObject.SetActive(false);
            // Currency packs also hide the main price and the big gem icon; their price is shown
            // on the buy button text.
            if (Type == "DiamondPack" || Type == "GoldPack") {
                priceText.gameObject.SetActive(false);
                priceGemIconBig.gameObject.SetActive(false);
            }
        }

        isGold = false;
    }

    /// <summary>
    /// Hides every price label and icon. isGold is cleared so the Buy click reports false.
    /// </summary>
    public void SetFreeOrUnlimited() {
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
    /// Fills the upgrade rows from the player's weapon stats at two levels. Rows are filled in the
    /// order of the current level's keys, using the translated key as the title.
    /// </summary>
    public void UpdateWeaponInfo(int currUpgradeLevel, int nextUpgradeLevel) {
        if (playerData == null) {
            return;
        }

        var currentWeapon = playerData.GetWeaponInfo(currUpgradeLevel);
        var nextWeapon = playerData.GetWeaponInfo(nextUpgradeLevel);

        int index = 0;

        if (currentWeapon != null) {
            foreach (var key in currentWeapon.values.Keys) {
                if (upgradeInfos.Count > index) {
                    string title = string.Empty;
                    if (localizationManager != null) {
                        title = localizationManager.Translate(key);
                    }

                    upgradeInfos[index].Title = title;
                    // NewValue takes the currUpgradeLevel value, and OldValue takes the
                    // nextUpgradeLevel value, or 0 when that level lacks the key.
                    upgradeInfos[index].NewValue = currentWeapon.values[key];
                    if (nextWeapon != null && nextWeapon.values.ContainsKey(key)) {
                        upgradeInfos[index].OldValue = nextWeapon.values[key];
                    }
                    else {
                        upgradeInfos[index].OldValue = 0;
                    }

                    upgradeInfos[index].Show();
                    index++;
                }
            }
        }

        // Rows past the last key are hidden; with 4 keys, rows 4 and 5 hide. Keys beyond the sixth
        // row are dropped. When currentWeapon is null, every row hides.
        for (int i = index; i < upgradeInfos.Count; i++) {
            upgradeInfos[i].Hide();
        }
    }

    /// <summary>
    /// Stops both countdowns first, which removes their OnUpdate handlers and clears their labels.
    /// It then drops the cached control references before the base disposal.
    /// </summary>
    public override void Dispose() {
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

    /// <summary>
    /// Acts only when the requested state differs from Look's current one, so each animator trigger
    /// fires once per transition.
    /// </summary>
    public void SetLookEnabled(bool enabled) {
        if (lookAnimator != null && Look != null) {
            if (enabled && !Look.interactable) {
                Look.interactable = true;
                lookAnimator.SetTrigger("Normal");
            }
            else if (!enabled && Look.interactable) {
                lookAnimator.SetTrigger("Disabled");
                Look.interactable = false;
            }
        }
    }

    /// <summary>
    /// Starts the discount countdown for the given number of seconds. It does nothing without a
    /// root, a form manager, or when timer is negative, and restarts if a countdown is already
    /// running.
    /// </summary>
    public void StartTimer(float timer) {
        if (RootControl == null || formManager == null || timer < 0) {
            return;
        }

        if (isTimerStarted) {
            StopTimer();
        }

        // The TextControl is flagged Unlocalizable because the label receives raw time strings.
        if (timerText != null) {
            TextControl tc = timerText.gameObject.GetComponent<TextControl>();
            if (tc != null) {
                tc.Unlocalizable = true;
            }
        }

        // A zero timer only blanks the label; it neither subscribes to OnUpdate nor marks the
        // timer as started.
        if (timer == 0) {
            if (timerText != null) {
                timerText.text = string.Empty;
            }
        }
        else {
            RootControl.OnUpdate += OnTimerUpdate;

            // For timer 62.5 started at time 100, the finish time is 162.5, and the first label
            // shows Utils.getDateTime(62).
            startInitGameTime = Time.time;
            finishInitGameTime = startInitGameTime + timer;

            if (timerText != null) {
                timerText.text = Utils.getDateTime((int)timer);
            }


            isTimerStarted = true;
        }
    }

    /// <summary>
    /// Unsubscribing a handler that isn't attached has no effect, so this is safe to call when
    /// nothing is running. Both times reset to -1 and the label blanks.
    /// </summary>
    private void StopTimer() {
        if (RootControl != null) {
            RootControl.OnUpdate -= OnTimerUpdate;
            isTimerStarted = false;
            startInitGameTime = -1;
            finishInitGameTime = -1;

            if (timerText != null) {
                timerText.text = string.Empty;
            }
        }
    }

    private void PauseTimer() {
        if (RootControl != null && isTimerStarted) {
            RootControl.OnUpdate -= OnTimerUpdate;
            startInitGameTime = -1;
            isTimerPaused = true;
        }
    }

    private void ResumeTimer() {
        if (RootControl == null || formManager == null || !isTimerPaused) {
            return;
        }

        RootControl.OnUpdate += OnTimerUpdate;

        startInitGameTime = Time.time;
        float timer = finishInitGameTime - startInitGameTime;

        if (timerText != null) {
            timerText.text = Utils.getDateTime((int)timer);
        }

        isTimerPaused = false;
    }

    /// <summary>
    /// Runs every frame while subscribed: startInitGameTime advances by deltaTime and the label
    /// shows the remaining whole seconds. With a finish at 162.5 and the start advanced to 110.2,
    /// the label shows getDateTime(52).
    /// </summary>
    private void OnTimerUpdate(System.Object sender, EventArgs args) {
        startInitGameTime += Time.deltaTime;

        int leftTime = (int)(finishInitGameTime - startInitGameTime);

        if (timerText != null) {
            timerText.text = Utils.getDateTime(leftTime);
        }

        // Once the advanced time reaches the finish, the timer stops before OnDiscountFinish is
        // raised, so a handler can start a new countdown.
        if (startInitGameTime >= finishInitGameTime) {
            StopTimer();

            if (OnDiscountFinish != null) {
                OnDiscountFinish.Invoke();
            }
        }
    }

    /// <summary>
    /// Replaces each [key] token whose key is in the parameters; unknown tokens stay as written.
    /// "Deals [dmg] damage" with dmg=50 becomes "Deals 50 damage".
    /// </summary>
    private void ApplyDescriptionParameters(Dictionary<string, string> parameters) {
        if (parameters != null && parameters.Count > 0) {
            string tempString = Description;
            string[] ss = ExtractFromString(tempString, "[", "]");
            for (int i = 0; i < ss.Length; i++) {
                if (parameters.ContainsKey(ss[i])) {
                    tempString = tempString.Replace("[" + ss[i] + "]", parameters[ss[i]]);
                }
            }

            Description = tempString;
        }

        if (parameters != null) {
            // A best_price key wins over most_popular. The badge shows the translated key, and
            // with neither key or no parameters it hides.
            if (parameters.ContainsKey("best_price")) {
                bestPricePanelGui.gameObject.SetActive(true);
                bestPriceText.text = localizationManager.Translate("best_price");
            }
            else if (parameters.ContainsKey("most_popular")) {
                bestPricePanelGui.gameObject.SetActive(true);
                bestPriceText.text = localizationManager.Translate("most_popular");
            }
            else {
                bestPricePanelGui.gameObject.SetActive(false);
            }
        }
        else {
            bestPricePanelGui.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Returns the text between each start and end marker, left to right: "a [x] b [y]" gives "x"
    /// and "y". Each pass cuts the text after the first end marker, and the loop stops when either
    /// marker is no longer found.
    /// </summary>
    private string[] ExtractFromString(string text, string start, string end) {
        List<string> matches = new List<string>();

        int indexStart = 0;
        int indexEnd = 0;
        bool exit = false;
        while (!exit) {
            indexStart = text.IndexOf(start);
            indexEnd = text.IndexOf(end);

            if (indexStart != -1 && indexEnd != -1) {
                // Length is the gap between the markers minus the start marker's width: in
                // "[dmg]", start is at 0 and end at 4, giving length 3 and "dmg".
                matches.Add(text.Substring(indexStart + start.Length, (indexEnd - indexStart) - start.Length));

                text = text.Substring(indexEnd + end.Length);
            }
            else {
                exit = true;
            }
        }

        return matches.ToArray();
    }

    /// <summary>
    /// Last free-ammo time from the data, in seconds; -1 means no free ammo.
    /// </summary>
    private int freeAmmoTime = -1;

    /// <summary>
    /// Both hold -1 when no discount countdown runs. While running, the start value advances each
    /// frame toward the finish.
    /// </summary>
    private float startInitGameTime = -1;
    private float finishInitGameTime = -1;

    private bool isTimerStarted;
    private bool isTimerPaused;

    /// <summary>
    /// Free-ammo countdown state, handled the same way as the discount timer fields.
    /// </summary>
    private float startFreeAmmoTime;
    private float finishFreeAmmoTime;

    private bool isFreeAmmoTimerStarted;
    private bool isFreeAmmoTimerPaused;

    /// <summary>
    /// Starts the free-ammo countdown and shows its panel. It does nothing without a root, a form
    /// manager, or when timer is negative, and restarts if one is running. A zero timer blanks the
    /// label and hides the panel.
    /// </summary>
    public void StartFreeAmmoTimer(float timer) {
        if (RootControl == null || formManager == null || timer < 0) {
            return;
        }

        if (isFreeAmmoTimerStarted) {
            StopFreeAmmoTimer();
        }

        if (freeAmmoText != null) {
            TextControl tc = freeAmmoText.gameObject.GetComponent<TextControl>();
            if (tc != null) {
                tc.Unlocalizable = true;
            }
        }

        if (timer == 0) {
            if (freeAmmoText != null) {
                freeAmmoText.text = string.Empty;
            }

            freeAmmoPanel.gameObject.SetActive(false);
        }
        else {
            RootControl.OnUpdate += OnFreeAmmoTimeUpdate;

            startFreeAmmoTime = Time.time;
            finishFreeAmmoTime = startFreeAmmoTime + timer;

            freeAmmoPanel.gameObject.SetActive(true);

            // The translated free_ammo_in_time template receives the formatted time as {0}.
            if (freeAmmoText != null) {
                string freeAmmoString = localizationManager.Translate("free_ammo_in_time");
                string timeString = Utils.getDateTime((int)timer, false, false);
                freeAmmoText.text = string.Format(freeAmmoString, timeString);
            }

            isFreeAmmoTimerStarted = true;
        }
    }

    /// <summary>
    /// Removes the per-frame handler, resets both times to -1, blanks the label and hides the
    /// panel.
    /// </summary>
    private void StopFreeAmmoTimer() {
        if (RootControl != null) {
            RootControl.OnUpdate -= OnFreeAmmoTimeUpdate;
            isFreeAmmoTimerStarted = false;
            startFreeAmmoTime = -1;
            finishFreeAmmoTime = -1;

            if (freeAmmoText != null) {
                freeAmmoText.text = string.Empty;
            }

            if (freeAmmoPanel != null) {
                freeAmmoPanel.gameObject.SetActive(false);
            }
        }
    }

    private void PauseFreeAmmoTimer() {
        if (RootControl != null && isFreeAmmoTimerStarted) {
            RootControl.OnUpdate -= OnFreeAmmoTimeUpdate;
            startFreeAmmoTime = -1;
            isFreeAmmoTimerPaused = true;
        }
    }

    private void ResumeFreeAmmoTimer() {
        if (RootControl == null || formManager == null || !isFreeAmmoTimerPaused) {
            return;
        }

        RootControl.OnUpdate += OnFreeAmmoTimeUpdate;

        startFreeAmmoTime = Time.time;
        float timer = finishFreeAmmoTime - startFreeAmmoTime;

        if (freeAmmoText != null) {
            string freeAmmoString = localizationManager.Translate("free_ammo_in_time");
            string timeString = Utils.getDateTime((int)timer, false, false);
            freeAmmoText.text = string.Format(freeAmmoString, timeString);
        }

        isFreeAmmoTimerPaused = false;
    }

    /// <summary>
    /// Runs each frame like OnTimerUpdate, rewriting the translated template with the whole seconds
    /// left.
    /// </summary>
    private void OnFreeAmmoTimeUpdate(System.Object sender, EventArgs args) {
        startFreeAmmoTime += Time.deltaTime;

        int leftTime = (int)(finishFreeAmmoTime - startFreeAmmoTime);

        if (freeAmmoText != null) {
            string freeAmmoString = localizationManager.Translate("free_ammo_in_time");
            string timeString = Utils.getDateTime(leftTime, false, false);
            freeAmmoText.text = string.Format(freeAmmoString, timeString);
        }

        // At the finish the timer stops, hiding the panel, before OnFreeAmmoTimeFinish is raised.
        if (startFreeAmmoTime >= finishFreeAmmoTime) {
            StopFreeAmmoTimer();

            if (OnFreeAmmoTimeFinish != null) {
                OnFreeAmmoTimeFinish.Invoke();
            }
        }
    }
}
