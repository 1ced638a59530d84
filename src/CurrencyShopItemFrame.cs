/*
 * Drives one lobby shop tile for a currency pack or another item. InitFormControls looks up the
 * child controls by name once. Each later assignment to Data fills the tile's text, prices, icon
 * and badge, and stores the in-app purchase fields that the buy button's click handler sends to
 * the form manager or to OnBuy. A countdown, started from the item's TimerSec, runs through the
 * root control's OnUpdate event, refreshing the timer text each frame and raising OnDiscountFinish
 * when it ends. Data is meant to be assigned after InitFormControls, because the setter uses the
 * panels and texts that method finds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

class CurrencyShopItemFrame : GuiFrame
{
    /// <summary>
    /// Item id passed to UpdateItemIcon to choose the sprite for the badge background.
    /// </summary>
    protected const int BEST_PRICE_ITEM_ID = 249;
    /// <summary>
    /// Delay in seconds between setting Data with a badge parameter and firing the badge's
    /// getReward animation trigger.
    /// </summary>
    private const float WAIT_GET_REWARD_TIME = 1f;
    
    /// <summary>
    /// Raised by the buy button unless the form manager path has already handled a currency pack
    /// purchase; the last argument is always true here.
    /// </summary>
    public delegate void BuyHandler(int id, bool isGold, GuiControl sign, bool isUpgradeAvailable);
    public event BuyHandler OnBuy;

    /// <summary>
    /// Raised from OnTimerUpdate once the countdown reaches its end, right after the timer has been
    /// stopped.
    /// </summary>
    public delegate void DiscountFinishHandler();
    public event DiscountFinishHandler OnDiscountFinish;
    
    protected string selectedTitle;
    protected string deselectedTitle;
    
    protected Button Buy;
    
    protected GuiControl signGui;
    protected GuiControl bestPricePanelGui;
    protected GuiControl descriptionGui;
    protected GuiControl discountTextGui;
    protected GuiControl buyGui;
    protected GuiControl goldPriceGui;
    
    protected Text goldPriceText;
    protected Text title;
    protected Text description;
    protected Text bestPriceText;
    protected Text timerText;
    protected Image icon;
    
    protected Sprite originalIcon;
    
    /// <summary>
    /// Both prices stay -1 until Data supplies them.
    /// </summary>
    protected int priceDiamond = -1;
    protected int priceGold = -1;
    
    protected int available;    
    protected int count = 1;
    
    protected Text buyText;
    protected Text discountValueText;
    protected Animator buyAnimator;
    protected Animator bestPriceAnimator;
    protected ValuePanelInfo valuePanel;
    protected ValuePanelInfo bonusPanel;
    
    protected SignType sign;
    
    public int ItemId;
    protected string Type;
    protected bool isGold;
    protected bool isAvailable;
    protected bool isTutorial;
    
    // InApp Data
    protected int PointId;
    /// <summary>
    /// Copied from Data and passed unchanged to BuyCurrencyFromLobby when purchase confirmation is
    /// off; PointBase is the pack count without its bonus and PointSumm the full count.
    /// </summary>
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
    /// Countdown clock in Time.time units: the start advances each frame and the finish is the
    /// moment the countdown ends; both are -1 while no timer runs.
    /// </summary>
    protected float startInitGameTime = -1f;
    protected float finishInitGameTime = -1f;

    /// <summary>
    /// Time.time after which PlayAnimUpdate fires the badge trigger.
    /// </summary>
    protected float getRewardTime;

    private IInAppPurchaseManager inAppPurchasing;
    private AppConfig config;
    
    private ShopItem data;
    public ShopItem Data
    {
        get { return data; }
        set
        {
            // A null value only sets data to null; every control and field keeps what the previous
            // item set.
            if (value != null)
            {
                Type = value.Type;
                isAvailable = value.Available;
                isTutorial = value.IsTutorial;
                sign = value.Sign;
                
                // Negative TimerSec removes any countdown. A positive one gets two seconds added,
                // so 60 starts a 62-second countdown, and zero goes to StartTimer, which just
                // blanks the timer text.
                if (value.TimerSec < 0)
                {
                    StopTimer();
                }
                else
                {
                    StartTimer(value.TimerSec > 0 ? value.TimerSec + 2 : 0);
                }
                
                // Title, panels and buy label are refreshed only when localization is available;
                // prices, ids and in-app fields below are copied either way.
                if (localizationManager != null)
                {
                    Title = localizationManager.MessageTemplatesStorage.getItemTitle((uint)value.ItemId);

                    bool isGold = Type == "GoldPack";
                    bool isSilver = Type == "DiamondPack";
                    
                    // data description
                    Description = localizationManager.Translate("lobby_shop_currency_get");
                

                    // The value panel shows the count without the bonus and the bonus panel shows
                    // the bonus alone, e.g. Count 120 with Bonus 20 shows 100 and 20.
                    valuePanel.SetValue(value.Count - value.Bonus, isSilver, isGold);
                    bonusPanel.SetBonus(value.Bonus, isSilver, isGold, 30);

                    valuePanel.IsGold = isGold;
                    bonusPanel.IsGold = isGold;

                    discountValueText.text = value.BonusPercent + "%";

                    // The gold price panel is hidden. Currency packs show the store's formatted
                    // price from the in-app manager, and other items show a translated buy label.
                    if (buyText != null)
                    {
                        if (goldPriceGui != null)
                        {
                            goldPriceGui.gameObject.SetActive(false);
                        }

                        if (Type == "DiamondPack" || Type == "GoldPack")
                        {
                            buyText.text = inAppPurchasing.GetPriceFormatted(value.PointId, value.PointType, value.PointCurrency);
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
                
                // InApp info
                PointId = value.PointId;
                PointPrice = value.PointPrice;
                PointBase = value.Count - value.Bonus;
                PointSumm = value.Count;
                PointBonus = value.PointBonus;
                PointMaker = value.PointMaker;
                PointCurrency = value.PointCurrency;
                // Reads back the title text set above, so it is empty when no Title control was
                // found, and it keeps the previous item's text when localization was missing.
                PointName = Title;
                PointImage = value.PointImage;
                PointType = value.PointType;
                ExternPoint = value.ExternPoint;
                
                if (formManager != null)
                {
                    formManager.UpdateItemIcon(icon, value.IconId);
                }

                // bestprice can be best_price and most_popular
                if (value.Parameters != null)
                {
                    // When both keys are present, best_price wins. Either key shows the badge,
                    // sets its text and schedules the getReward trigger WAIT_GET_REWARD_TIME
                    // seconds later through PlayAnimUpdate.
                    if (value.Parameters.ContainsKey("best_price"))
                    {
                        bestPricePanelGui.gameObject.SetActive(true);
                        bestPriceText.text = localizationManager.Translate("best_price");
                        RootControl.OnUpdate += PlayAnimUpdate;
                        getRewardTime = Time.time + WAIT_GET_REWARD_TIME;
                    }
                    else if (value.Parameters.ContainsKey("most_popular"))
                    {
                        bestPricePanelGui.gameObject.SetActive(true);
                        bestPriceText.text = localizationManager.Translate("most_popular");
                        RootControl.OnUpdate += PlayAnimUpdate;
                        getRewardTime = Time.time + WAIT_GET_REWARD_TIME;
                    }
                    else
                    {
                        // With neither key, or no parameters at all, the badge panel is hidden.
                        bestPricePanelGui.gameObject.SetActive(false);
                    }
                }
                else
                {
                    bestPricePanelGui.gameObject.SetActive(false);
                }
            }
            // Stored last, so the getter returns the new item; the click handler passes it to the
            // confirmation dialog.
            data = value;
        }
    }
    
    public CurrencyShopItemFrame(FormManager formManager, LocalizationManager localizationManager, AppConfig config, IInAppPurchaseManager inAppPurchasing)
    : base(formManager)
    {
        this.localizationManager = localizationManager;
        this.config = config;
        this.inAppPurchasing = inAppPurchasing;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "CurrencyShopItemFrame"; }
    }

    protected override void InitFormControls()
    {
        // Each control is looked up by name under the root; a missing one leaves its field null,
        // and the code that checks for null skips it.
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

        bestPricePanelGui = RootControl.Find("BestPricePanel");
        if (bestPricePanelGui != null)
        {
            GuiControl bestPriceTextGui = bestPricePanelGui.Find("bestPriceText");
            if (bestPriceTextGui != null)
            {
                bestPriceText = bestPriceTextGui.GetComponent<Text>();
                
                // adding outlines
                Outline outline = bestPriceText.gameObject.AddComponent<Outline>();
                if (outline != null)
                {
                    // The outline is drawn two units right and two units down from the text.
                    outline.effectDistance = new Vector2(2,-2);
                }
            }
            
            GuiControl bestPriceBackgroundGui = bestPricePanelGui.Find("bestPriceBackground");
            if (bestPriceBackgroundGui != null)
            {
                bestPriceAnimator = bestPriceBackgroundGui.GetComponent<Animator>();

                Image bgImage = bestPriceBackgroundGui.GetComponent<Image>();
                if (bgImage != null)
                {
                    // The badge background sprite comes from BEST_PRICE_ITEM_ID rather than from
                    // Data.
                    formManager.UpdateItemIcon(bgImage, BEST_PRICE_ITEM_ID);
                }
            }
            
            // The badge stays hidden until Data carries a best_price or most_popular parameter.
            bestPricePanelGui.gameObject.SetActive(false);
        }

        discountTextGui = RootControl.Find("DiscountText");

        GuiControl discountValueGui = RootControl.Find("DiscountValue");
        if (discountValueGui != null)
        {
            discountValueText = discountValueGui.GetComponent<Text>();
        }

        buyGui = RootControl.Find("BuyButton");
        if (buyGui != null)
        {
            // The clickable Button and its Animator sit on the Body child, while the label Text is
            // found directly under the BuyButton control.
            GuiControl buyTextGui = buyGui.Find("Body");
            if (buyTextGui != null)
            {
                buyAnimator = buyTextGui.GetComponent<Animator>();

                GuiControl textGui = buyGui.Find("Text");
                if (textGui != null)
                {
                    buyText = textGui.GetComponent<Text>();
                }

                Buy = buyTextGui.GetComponent<Button>();
                if (Buy != null)
                {
                    // Registered once here, so the handler reads Type, Data and the Point fields
                    // at click time and acts on the latest item assigned.
                    Buy.onClick.AddListener(delegate {
                        if (formManager != null)
                        {
                            // For currency packs with PaymentConfirm on, the confirmation dialog
                            // opens and OnBuy is still raised afterwards. With it off, a true
                            // result from BuyCurrencyFromLobby returns early and skips OnBuy,
                            // while a false result falls through to OnBuy.
                            if (Type == "DiamondPack" || Type == "GoldPack")
                            {
                                if (config.PaymentConfirm)
                                {
                                    formManager.ShowConfirmMessage(Data, LocationItem.None, true);
                                }
                                else
                                {
                                    if(formManager.BuyCurrencyFromLobby(PointId, PointPrice, PointBase, PointSumm, 
                                        PointBonus, PointMaker, PointCurrency, PointName, PointImage, PointType, ExternPoint))
                                        return;
                                }
                            }
                        }

                        // Other item types, and the fall-through cases above, arrive here and
                        // report the click together with the tile's sign control.
                        if (OnBuy != null)
                        {
                            OnBuy(ItemId, isGold, signGui, true);
                        }
                    })
                    ;
                }

                goldPriceGui = buyGui.Find("GoldPricePanel");
                if (goldPriceGui != null)
                {
                    GuiControl goldPriceTextGui = goldPriceGui.Find("GoldPriceText");
                    if (goldPriceTextGui != null)
                    {
                        goldPriceText = goldPriceTextGui.GetComponent<Text>();
                    }

                    // Hidden from the start; the Data setter keeps it hidden.
                    goldPriceGui.gameObject.SetActive(false);
                }

                GuiControl timerTextGui = buyGui.Find("Timer");
                if (timerTextGui != null)
                {
                    timerText = timerTextGui.GetComponent<Text>();
                }
            }

            signGui = buyGui.Find("Sign");
        }

        GuiControl iconGui = RootControl.Find("Icon");
        if (iconGui != null)
        {
            icon = iconGui.GetComponent<Image>();
            if (icon != null)
            {
                // Keeps the prefab's sprite from before any item icon replaces it.
                originalIcon = icon.sprite;
            }
        }

        GuiControl valueGui = RootControl.Find("ValuePanel");

        if (valueGui != null)
        {
            valuePanel = new ValuePanelInfo(valueGui);
        }

        GuiControl bonusGui = RootControl.Find("BonusPanel");
        if (bonusGui != null)
        {
            bonusPanel = new ValuePanelInfo(bonusGui);
        }

        // Clears any timer text the prefab had; StopTimer acts only once RootControl exists.
        StopTimer();
    }

    /// <summary>
    /// Reading returns an empty string when no Title control exists, and writing is then ignored.
    /// </summary>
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

    /// <summary>
    /// Assigning null hides the icon object instead of clearing its sprite; a non-null sprite shows
    /// the object again.
    /// </summary>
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

    protected bool active;
    public bool Active
    {
        get 
        { 
            return active; 
        }
        set
        {
            // Only graphics that are currently pure white or the gray disabled tint are recolored,
            // so elements with any other color keep it through enabling and disabling.
            if (RootControl != null)
            {
                Color disabledColor = new Color(0.75f, 0.75f, 0.75f, 1f);

                // Set colors for childs
                Graphic[] graphics = RootControl.GetComponentsInChildren<Graphic>(true);
                for (int i = 0; i < graphics.Length; i++)
                {
                    if (graphics[i].color == Color.white || graphics[i].color == disabledColor)
                    {
                        if (value)
                        {
                            graphics[i].color = Color.white;
                        }
                        else
                        {
                            graphics[i].color = disabledColor;
                        }
                    }
                }
                
                // Each state resets the opposite animator trigger before setting its own, so a
                // trigger still pending from an earlier toggle does not play after the new one.
                if(!value)
                {
                    // Disabled button
                    Buy.interactable = false;
                    buyAnimator.ResetTrigger("Normal");
                    buyAnimator.SetTrigger("Disabled");
                }
                else
                {
                    // Enabled button
                    Buy.interactable = true;
                    buyAnimator.ResetTrigger("Disabled");
                    buyAnimator.SetTrigger("Normal");
                }
            }
        }
    }

    protected bool isTimerStarted;
    protected bool isTimerPaused;
    
    public void StartTimer(float timer)
    {
        // A negative time does nothing here; the Data setter already sends negative TimerSec
        // values to StopTimer.
        if (RootControl == null || formManager == null || timer < 0)
        {
            return;
        }

        // A running countdown is stopped first, which removes its OnUpdate handler, so handlers do
        // not stack up.
        if (isTimerStarted)
        {
            StopTimer();
        }

        if (timerText != null)
        {
            TextControl tc = timerText.gameObject.GetComponent<TextControl>();
            if (tc != null)
            {
                tc.Unlocalizable = true;
            }
        }

        // Zero only blanks the text and leaves isTimerStarted false, so no per-frame handler runs.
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
            // Example: timer 62 at Time.time 100 gives a start of 100 and a finish of 162, and the
            // text shows the full duration right away.
            startInitGameTime = Time.time;
            finishInitGameTime = startInitGameTime + timer;
            if (timerText != null)
            {
                timerText.text = Utils.getDateTime((int)timer, true, true, true, true, true);
            }

            isTimerStarted = true;
        }
    }

    protected void StopTimer()
    {
        if (RootControl != null)
        {
            // Removing a handler that was never added has no effect, so this works both as a reset
            // and as cleanup.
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

    protected void PauseTimer()
    {
        if (RootControl != null && isTimerStarted)
        {
            // Pausing removes the handler but keeps finishInitGameTime; isTimerStarted stays true.
            RootControl.OnUpdate -= OnTimerUpdate;
            startInitGameTime = -1;
            isTimerPaused = true;
        }
    }

    protected void ResumeTimer()
    {
        if (RootControl == null || formManager == null || !isTimerPaused)
        {
            return;
        }

        // finishInitGameTime is an absolute Time.time value, so the remaining time is measured
        // from now and time spent paused still counts down. For example, finish 162 resumed at 130
        // shows 32 seconds.
        RootControl.OnUpdate += OnTimerUpdate;
        startInitGameTime = Time.time;
        float timer = finishInitGameTime - startInitGameTime;
        if (timerText != null)
        {
            timerText.text = Utils.getDateTime((int)timer, true, true, true, true, true);
        }

        isTimerPaused = false;
    }

    protected void OnTimerUpdate(System.Object sender, EventArgs args)
    {
        // The local clock advances by the frame's delta instead of reading Time.time. The
        // displayed seconds are truncated, so 61.6 seconds left shows as 61.
        startInitGameTime += Time.deltaTime;
        int elapsedTime = (int)(finishInitGameTime - startInitGameTime);
        if (timerText != null)
        {
            timerText.text = Utils.getDateTime(elapsedTime, true, true, true, true, true);
        }

        // Once the clock reaches the finish, the timer is stopped before OnDiscountFinish is
        // raised, so a handler that restarts the timer finds it already stopped.
        if (startInitGameTime >= finishInitGameTime)
        {
            StopTimer();
            if (OnDiscountFinish != null)
            {
                OnDiscountFinish();
            }
        }
    }
    
    private void PlayAnimUpdate(object sender, EventArgs e)
    {
        // The handler removes itself on the first frame past getRewardTime, so the trigger fires
        // once per scheduling; it is reset before being set.
        if (Time.time > getRewardTime)
        {
            RootControl.OnUpdate -= PlayAnimUpdate;
            
            if (bestPriceAnimator != null)
            {
                bestPriceAnimator.ResetTrigger("getReward");
                bestPriceAnimator.SetTrigger("getReward");
            }
        }
    }

    /// <summary>
    /// Stops the countdown, which also removes its OnUpdate handler.
    /// </summary>
    public override void Dispose()
    {
        StopTimer();
    }
}
