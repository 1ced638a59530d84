/*
 * Drives the lobby reward screen. It shows the player's XP progress and the bonus XP, gold and gem
 * amounts, and lists reward shop items the player can buy right there. Init wires the controls and
 * subscribes to money changes and to the root control's per-frame update. Show caches the current
 * gold and gem balances, loads a bird into slot 3 and requests the item list, whose answer arrives
 * in AddFrames. AddFrames builds or reuses one ShopItemFrame per item and, on its first call after
 * InitControls, starts the staggered XP, gold and gem animation that OnUpdate plays out. SetData
 * must be called for the XP bar and bonus texts to show values, and a successful purchase or a
 * finished discount requests the list again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

internal class LobbyRewardForm : GuiForm
{
    #region PrivateVariables
    private Text Exp;
    private Text XP;
    private Text Gold;
    private Text Gem;
    private Image Progress;
    /// <summary>
    /// Local position of the Panel, captured in InitControls; stays zero when Left/Panel is not
    /// found.
    /// </summary>
    private Vector3 PanelOriginalPosition = Vector3.zero;
    private Button Continue;
    private GuiControl Panel;
    private GridLayoutGroup Grid;
    private ToggleGroup[] ItemToggles;
    private GuiControl birdParent;
    /// <summary>
    /// Item frames created by AddFrames; they are kept and reused across answers, and surplus ones
    /// are disabled rather than removed.
    /// </summary>
    List<ShopItemFrame> frames = new List<ShopItemFrame>();

    /// <summary>
    /// Lets only the first AddFrames call after InitControls start the reward animation; later list
    /// refreshes after a purchase or a finished discount do not replay it.
    /// </summary>
    private bool needShowEffects = true;

    /// <summary>
    /// Cached balances used to decide which items are affordable; they stay -1 until Show or an
    /// OnChangeMoney event sets them, so before that any item with a positive price counts as
    /// unaffordable.
    /// </summary>
    private int tempPlayerGold = -1;
    private int tempPlayerDiamonds = -1;
    #endregion

    #region ConstructorDestructor
    public LobbyRewardForm(FormManager formManager, NetworkManager networkManager, EntityManager entityManager, PlayerPersistentData playerData)
		: base(formManager, networkManager, entityManager, playerData)
    {
        
    }
    #endregion

    #region GuiForm
    protected override GameObject GetDefaultGuiControl()
    {
        // Used by the base form as the default selected control; Continue is only set when
        // InitControls finds ContinueButton with a Button component.
        return Continue.gameObject;
    }
    /// <summary>
    /// Format template of the bonus XP text, read from its TextControl; it is empty when the Text
    /// or TextControl is missing, which makes SetData leave that text unchanged. GoldTemp and
    /// GemTemp do the same lookup for their texts.
    /// </summary>
    string XPTemp
    {
        get
        {
            if(XP != null)
            {
                TextControl tc = XP.GetComponent<TextControl>();
                if (tc != null)
                    return tc.TemplateText;
            }
            return string.Empty;
        }
    }
    string GoldTemp
    {
        get
        {
            if(Gold != null)
            {
                TextControl tc = Gold.GetComponent<TextControl>();
                if (tc != null)
                    return tc.TemplateText;
            }
            return string.Empty;
        }
    }
    string GemTemp
    {
        get
        {
            if(Gem != null)
            {
                TextControl tc = Gem.GetComponent<TextControl>();
                if (tc != null)
                    return tc.TemplateText;
            }
            return string.Empty;
        }
    }
    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
    public override FormType Type { get { return FormType.Reward; } }
    public override string PrefabName { get { return "LobbyRewardForm"; } }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        // Nothing is wired if the base form produced no root, so the update handler and money
        // subscription are only attached when controls exist.
        if (Root == null || RootControl == null)
            return;
        InitControls();
        
        // Removed again in Dispose.
        if (formManager != null)
            this.formManager.OnChangeMoney += ChangeMoney;
        
    }
    public void InitControls()
    {
        var l = RootControl.Find("Left");
        if(l != null)
        {
            Panel = l.Find("Panel");
            if (Panel != null)
                PanelOriginalPosition = Panel.Transform.localPosition;
        }
        if(Panel != null)
        {
            Grid = Panel.GetComponent<GridLayoutGroup>();
            ItemToggles = Panel.GetComponents<ToggleGroup>();
        }
        var e = RootControl.Find("ContinueButton");
        if(e != null)
        {
            Continue = e.GetComponent<Button>();
            if(Continue != null)
            {
                // Continue closes the form through the form manager's back navigation.
                Continue.onClick.AddListener(() =>
                {
					if(formManager != null)
                        formManager.OnFormBack();
                });
            }
            // The bird loaded in Show is parented to this container through
            // GetBirdParentTransform.
            birdParent = e.Find("BirdContainer");
        }

        var eText = RootControl.Find("ExpText");
        if(eText != null)
        {
            Exp = eText.GetComponent<Text>();
            var ttext = eText.GetComponent<TextControl>();
            // Exp is written as raw numbers in SetData; its TextControl is flagged Unlocalizable.
            if (ttext != null)
                ttext.Unlocalizable = true;
        }

        var prog = RootControl.Find("ExpImage");
        if (prog != null)
            Progress = prog.GetComponent<Image>();

        var back = RootControl.Find("ExpBackImage");
        if (back != null)
            back.gameObject.SetActive(false);
        

        var xp = RootControl.Find("BonusXPPanel");
        if(xp != null)
        {
            // Each bonus panel contributes an Animator, triggered in OnUpdate, and the Text at
            // Info/Text, whose TextControl template SetData formats with the amount.
            animatorXp = xp.GetComponent<Animator>();
            var xpText = xp.Find("Info");
            if(xpText != null)
            {
                var xpTextText = xpText.Find("Text");
                if(xpTextText != null)
                    XP = xpTextText.GetComponent<Text>();
            }
        }

        xp = RootControl.Find("BonusGoldPanel");
        if (xp != null)
        {
            animatorGold = xp.GetComponent<Animator>();
            var xpText = xp.Find("Info");
            if (xpText != null)
            {
                var xpTextText = xpText.Find("Text");
                if (xpTextText != null)
                    Gold = xpTextText.GetComponent<Text>();
            }
        }

        xp = RootControl.Find("BonusGemPanel");
        if (xp != null)
        {
            animatorGem = xp.GetComponent<Animator>();
            var xpText = xp.Find("Info");
            if (xpText != null)
            {
                var xpTextText = xpText.Find("Text");
                if (xpTextText != null)
                    Gem = xpTextText.GetComponent<Text>();
            }
        }

        // Re-arms the one-time reward animation for the next AddFrames call.
        needShowEffects = true;

        // OnUpdate runs every frame from here on to fill the XP bar and step the animation;
        // Dispose detaches it.
        this.RootControl.OnUpdate += this.OnUpdate;
    }

    public void SetData(int xp, int gold, int gem)
    {
        if(entityManager != null)
        {
            var p = playerData.GetPerson();
            if(p != null)
            {
                // These cached values drive the bar animation in OnUpdate.
                personXp = p.CurrentXP;
                xpForNextLevel = p.XPForNextLevel;
                if (Exp != null)
                {
                    Exp.text = string.Format("{0} / {1}", p.CurrentXP, p.XPForNextLevel);
                }
                if (Progress != null)
                {
                    // The bar starts empty and OnUpdate fills it toward CurrentXP /
                    // XPForNextLevel; it is hidden entirely at zero XP.
                    Progress.fillAmount = 0;
                    Progress.enabled = p.CurrentXP > 0;
                }
                if(XP != null && !String.IsNullOrEmpty(XPTemp))
                {
                    // The template's {0} placeholder receives the passed amount.
                    XP.text = string.Format(XPTemp, xp);
                }
                if (Gold != null && !String.IsNullOrEmpty(GoldTemp))
                {
                    Gold.text = string.Format(GoldTemp, gold);
                }
                if (Gem != null && !String.IsNullOrEmpty(GemTemp))
                {
                    Gem.text = string.Format(GemTemp, gem);
                }
            }
        }
    }

    /// <summary>
    /// Handles the reward shop answer: it unsubscribes itself so each GetShopItems request is
    /// answered once, fills frames in item order, disables leftover frames and resizes the panel.
    /// The loop index is declared outside the loop so that afterwards i equals items.Count and
    /// marks the first unused frame; an empty list disables every frame.
    /// </summary>
    public void AddFrames(List<ShopItem> items)
    {
        if(Panel != null && formManager != null)
        {
            if (networkManager != null)
                this.networkManager.Lobby.OnRewardShopItemsAnswer -= this.AddFrames;
            int i = 0;
            for(i = 0; i < items.Count; i++)
            {
                // The premium discount applies to everything except gold packs, diamond packs and
                // premium itself; 1 means full price.
                float discount = 1f;
                if(items[i].Type != "GoldPack" && items[i].Type != "DiamondPack" && items[i].Type != "Premium")
                {
                    discount = this.formManager.PremiumDiscount;
                }
                if(i < frames.Count)
                {
                    frames[i].Data = items[i];

                    // Premium players compare the discounted price against the cached balance,
                    // others the full price. Example: GoldPrice 100, discount 0.8 and a balance of
                    // 85 make the frame active for a premium player (80 <= 85) and inactive
                    // otherwise (100 > 85). Items with neither price are active.
                    bool active = true;
                    if (items[i].GoldPrice > 0)
                        active = (formManager.IsPremium && items[i].GoldPrice * discount <= this.tempPlayerGold)
                            || (!formManager.IsPremium && !(items[i].GoldPrice > this.tempPlayerGold));
                    else if (items[i].DiamondPrice > 0)
                        active = (formManager.IsPremium && items[i].DiamondPrice * discount <= this.tempPlayerDiamonds)
                            || (!formManager.IsPremium && !(items[i].DiamondPrice > this.tempPlayerDiamonds));
                    else
                        active = true;
					// Rank restriction is applied after affordability, and weapon availability
					// after that, so an available weapon stays active even when unaffordable or
					// rank-locked.
					if (!frames [i].IsAvailableByRank ())
						active = false;
					
					if (frames [i].IsWeaponAvailable ())
						active = true;
                    frames[i].Active = active;

                    // Unlimited items get the free/unlimited look even if they carry a price.
                    if (items[i].GoldPrice > 0 && !items[i].IsUnlimited)
                        frames[i].SetGoldPrice();
                    else if (items[i].DiamondPrice > 0 && !items[i].IsUnlimited)
                        frames[i].SetDiamondPrice();
                    else
                        frames[i].SetFreeOrUnlimited();
                    // Toggle groups found on the Panel are paired with frames by index; frames
                    // beyond the number of ToggleGroup components get none assigned here.
                    if (ItemToggles.Length > i)
                        frames[i].ToggleGroup = ItemToggles[i];
                    frames[i].Enable();
                }
                else
                {
                    // New frames go through the same activity and price logic as reused ones, plus
                    // event subscriptions, and are added to frames so later answers reuse them.
                    ShopItemFrame itemFrame = new ShopItemFrame(formManager, this.localizationManager, null, null);
                    itemFrame.SetItemFrame(Panel.Transform);
                    itemFrame.Data = items[i];

                    bool active = true;
                    if (items[i].GoldPrice > 0)
                        active = (this.formManager != null && formManager.IsPremium && items[i].GoldPrice * discount <= this.tempPlayerGold)
                            || ((this.formManager == null || !formManager.IsPremium) && !(items[i].GoldPrice > this.tempPlayerGold));
                    else if (items[i].DiamondPrice > 0)
                        active = (this.formManager != null && formManager.IsPremium && items[i].DiamondPrice * discount <= this.tempPlayerDiamonds)
                            || ((this.formManager == null || !formManager.IsPremium) && !(items[i].DiamondPrice > this.tempPlayerDiamonds));
                    else
                        active = true;
					if (!itemFrame.IsAvailableByRank ())
						active = false;
					
					if (itemFrame.IsWeaponAvailable ())
						active = true;
                    itemFrame.Active = active;
                    if (items[i].GoldPrice > 0 && !items[i].IsUnlimited)
                        itemFrame.SetGoldPrice();
                    else if (items[i].DiamondPrice > 0 && !items[i].IsUnlimited)
                        itemFrame.SetDiamondPrice();
                    else
                        itemFrame.SetFreeOrUnlimited();
                    // Handlers are attached only when a frame is created, so a reused frame is not
                    // subscribed a second time.
                    itemFrame.OnBuy += OnBuyItem;
                    itemFrame.ValueChange += OnTakeItem;
                    itemFrame.OnDiscountFinish += this.OnDiscountFinish;
                    if (ItemToggles.Length > i)
                        itemFrame.ToggleGroup = ItemToggles[i];
                    itemFrame.Enable();
                    this.frames.Add(itemFrame);
                }
            }
            
            for (int j = i; j < frames.Count; j++) 
            {
                frames[j].Disable();
            }
            UpdatePanelSize();
        }

        if(needShowEffects)
        {
            playAnimation = true;
            playXp = false;
            playGold = false;
            playGem = false;
            needShowEffects = false;
        }

        // Each answer resets the time that the gold and gem steps in OnUpdate are measured from.
        showTime = Time.time;
    }
    

    void OnTakeItem(int id, bool isAccessory, bool isWeapon)
    {
        if(this.formManager != null)
            this.formManager.PlaySound("btn_click");
    }

    /// <summary>
    /// The answer handler is attached before the request and removed again in OnBuyItemAnswer when
    /// the answer arrives.
    /// </summary>
    void OnBuyItem(int id, bool isGold, GuiControl sign, bool isUpgradeAvailable)
    {
        if (networkManager != null)
        {
            this.networkManager.Lobby.OnBuyItemAnswer += this.OnBuyItemAnswer;
            this.networkManager.Lobby.OnBuyItemRequest(id, isGold, true);
        }
    }

    void OnDiscountFinish()
    {
        GetShopItems();
    }

    void OnBuyItemAnswer(int errorCode, int itemId)
    {
        if (networkManager != null)
        {
            this.networkManager.Lobby.OnBuyItemAnswer -= this.OnBuyItemAnswer;
            if (errorCode == 0)
            {
                if (this.formManager != null)
                    this.formManager.PlaySound("buy");
                GetShopItems();
            }
            else
            {
                if (this.formManager != null)
                    this.formManager.PlaySound("wrong_click");
                // Prices stay -1 when no frame matches itemId; if several frames match, the last
                // one wins. goldPrice > 0 tells OnBuyError whether the item was priced in gold.
                int diamondPrice = -1;
                int goldPrice = -1;
                for (int i = 0; i < frames.Count; i++)
                {
                    if (frames[i].Data.ItemId == itemId)
                    {
                        diamondPrice = frames[i].Data.DiamondPrice;
                        goldPrice = frames[i].Data.GoldPrice;
                    }
                }
                formManager.OnBuyError(errorCode, false, goldPrice > 0, goldPrice, diamondPrice, false);
            }
        }
    }

    /// <summary>
    /// Sets the panel height to fit only active children of the grid: top and bottom padding, plus
    /// cellSize.y per active child, plus spacing.y between them. Example: padding 10 and 10, cell
    /// height 100, spacing 5 and 3 active children give 20 + 300 + 10 = 330.
    /// </summary>
    public void UpdatePanelSize()
    {
        if (Panel == null || Grid == null)
            return;
        int cnt = Panel.Transform.childCount;
        int off = 0;
        for (int i = 0; i < cnt; i++)
        {
            if (!Panel.Transform.GetChild(i).gameObject.activeSelf)
                off++;
        }
        cnt -= off;
        float size = Grid.padding.top + Grid.padding.bottom;
        size += Grid.cellSize.y * cnt + Grid.spacing.y * (cnt - 1);
        Panel.GetComponent<RectTransform>().sizeDelta = new Vector2(Panel.GetComponent<RectTransform>().sizeDelta.x, size);
    }

    /// <summary>
    /// Sends the request, then attaches AddFrames, which detaches itself when it runs.
    /// </summary>
    public void GetShopItems()
    {
        if (networkManager != null)
        {
            this.networkManager.Lobby.OnRewardShopItemsRequest();
            this.networkManager.Lobby.OnRewardShopItemsAnswer += this.AddFrames;
        }
    }

    /// <summary>
    /// Only updates the cache; frame activity is recomputed on the next AddFrames call.
    /// </summary>
    void ChangeMoney(int gold, int diamonds)
    {
        tempPlayerGold = gold;
        tempPlayerDiamonds = diamonds;
    }

    /// <summary>
    /// Balances are cached before the item request goes out, so AddFrames judges affordability
    /// against the current money.
    /// </summary>
    public override void Show()
    {
        if (formManager != null)
        {
            tempPlayerDiamonds = formManager.Gem;
            tempPlayerGold = formManager.Gold;
            // Bird slot 3 is released in Hide.
            formManager.BirdLoad("bird05", 3);
        }
        GetShopItems();
        base.Show();
    }

    public override void Hide()
    {
        if (formManager != null)
        {
            formManager.DestroyBird(3);
        }
        base.Hide();
    }
    #endregion

    float showTime = 0;
    bool playAnimation = false;
    bool playXp = false;
    bool playGold = false;
    bool playGem = false;

    private void OnUpdate(object sender, EventArgs e)
    {
        if(Progress != null && xpForNextLevel != 0)
        {
            // Adds personXp per second, so the bar reaches its final value in about one second
            // whatever the amount, then holds there. Example: personXp 300 and xpForNextLevel 1000
            // give a fill of 0.15 after half a second and 0.3 from one second on.
            currXp += Time.deltaTime * personXp;
            currXp = Mathf.Min(currXp, personXp);
            Progress.fillAmount = currXp / xpForNextLevel;
        }

        // Staggered sequence measured from showTime: XP fires on the first frame, gold once more
        // than one second has passed, and gem after more than two seconds, which also ends the
        // sequence. Each step runs once because of its flag.
        if(playAnimation)
        {
            if (!playXp)
            {
                if (formManager != null)
                    formManager.PlaySound("take_exp");
                if (animatorXp != null)
                    animatorXp.SetTrigger("start");
                playXp = true;
            }
            if (!playGold && Time.time - showTime > 1f)
            {
                if (formManager != null)
                    formManager.PlaySound("take_coins");
                if (animatorGold != null)
                    animatorGold.SetTrigger("start");
                playGold = true;
                if(formManager != null)
                    formManager.BlinkMoney(1, -1);
            }
            if (!playGem && Time.time - showTime > 2f)
            {
                if (formManager != null)
                    formManager.PlaySound("take_gems");
                if (animatorGem != null)
                    animatorGem.SetTrigger("start");
                playGem = true;
                playAnimation = false;
                if (formManager != null)
                    formManager.BlinkMoney(-1, 1);
            }
        }
    }

    Animator animatorXp;
    Animator animatorGold;
    Animator animatorGem;
    float currXp = 0;
    float personXp = 0;
    float xpForNextLevel = 0;

    public override Transform GetBirdParentTransform(int id)
    {
        // Returns the same container for every id; birdParent is only set when
        // ContinueButton/BirdContainer exists.
        return this.birdParent.gameObject.transform;
    }

    public override void Dispose()
    {
        // Undoes both subscriptions made during Init before the base cleanup.
        if (this.formManager != null)
            this.formManager.OnChangeMoney -= this.ChangeMoney;
        this.birdParent = null;
        this.RootControl.OnUpdate -= this.OnUpdate;
        base.Dispose();
    }
}
