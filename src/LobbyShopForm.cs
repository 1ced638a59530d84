/*
 * Runs the lobby shop screen. Opening it sends a filter request and an item request to the lobby
 * RPC listener. ShopFilterAnswer builds the filter toggles and AddFrames fills a pooled grid of
 * item frames from the sorted server answer. A toggle change sets currentFilterId and asks for
 * items again, and AddFrames drops any answer whose filter, person or open state no longer
 * matches. Buying, equipping and previewing go through the item frames' events: buying waits for a
 * one-shot server answer, and a preview changes the hero's weapon or accessory until a five-second
 * timeout restores the saved values. Init must run before Show, because InitControls finds the
 * panels and subscribes the network, money and update handlers that Dispose later removes.
 */
using Assets.Scripts.CommonServerData.Entries;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
internal class LobbyShopForm : GuiForm
{
    /// <summary>
    /// Saved in InitControls. AddFrames moves the item panel back here after a filter change, which
    /// drops the scroll offset left from the previous filter.
    /// </summary>
    private Vector3 PanelOriginalPosition = Vector3.zero;
    private Button leftArrow;
    private Button rightArrow;
    /// <summary>
    /// Pool of item frames. AddFrames reuses them by index, creates one only when there are more
    /// items than frames, and disables the rest; only Dispose empties the list.
    /// </summary>
    private List<ShopItemSmallFrame> frames = new List<ShopItemSmallFrame>();
    private List<FilterButtonFrame> filterFrames = new List<FilterButtonFrame>();
    /// <summary>
    /// Badge frames for both filter toggles and item frames. OnUpdate ticks them, and Hide and
    /// Dispose dispose all of them.
    /// </summary>
    private List<BaseSignFrame> signFrames = new List<BaseSignFrame>();
    private FilterType currentFilterType = FilterType.Shop;
    private GuiControl Panel;
    private GuiControl PanelBase;
    private GridLayoutGroup Grid;
    private GuiControl FilterPanel;
    private GridLayoutGroup FilterGrid;
    private ToggleGroup ToggleGroup;
    private ToggleGroup[] ItemToggles;
    private GuiControl RightSale;
    private GuiControl InfoSalePanel;
    private ScrollRect scroller;
    /// <summary>
    /// Id of the filter whose items are shown. AddFrames ignores any answer carrying another filter
    /// id.
    /// </summary>
    private int currentFilterId;
    private int currentWeaponUpgrade;
    private int currentAccessoryId;
    private ILogger logger;
    private AppConfig config;
    private float lookTime;
    private bool isLooked;
    private ShopItemSmallFrame lookFrame;
    private InfoSaleHelper infoSaleHelper;
    /// <summary>
    /// Set after a successful purchase so that the item refresh it triggers does not start the
    /// one-time scroll hint.
    /// </summary>
    private bool skipNextLittleScroll;
    private DailyQuestMedalFrame dailyMedalFrame;
    /// <summary>
    /// Starts true so the first item answer resets the panel position and width.
    /// </summary>
    private bool filterChanged = true;
    /// <summary>
    /// -1 until UpdateFullInfo or ChangeMoney supplies real balances, so before that every priced
    /// item compares as unaffordable.
    /// </summary>
    private int tempPlayerGold = -1;
    private int tempPlayerDiamonds = -1;
    /// <summary>
    /// When false, the next GetShopItems call sends no request. That call then sets it back to
    /// true, so only one request is skipped.
    /// </summary>
    private bool requestItemsInfoHack = true;

    public LobbyShopForm(FormManager formManager, EntityManager entityManager, NetworkManager networkManager, PlayerPersistentData playerData, ILogger logger, AppConfig config, Profiler profiler) : base(formManager, networkManager, entityManager, playerData)
    {
        this.logger = logger;
        this.config = config;
    }

    /// <summary>
    /// Shared by every instance to sort item answers by place before they fill the frames.
    /// </summary>
    private static ShopItemPlaceComparer shopItemPlaceComparer = new ShopItemPlaceComparer();
    /// <summary>
    /// Gives the first filter toggle as the default selection, or null while no filter frames exist
    /// yet.
    /// </summary>
    protected override GameObject GetDefaultGuiControl()
    {
        if (filterFrames.Count > 0)
            return filterFrames[0].Toggle.gameObject;
        return null;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override FormType Type
    {
        get { return FormType.Shop; }
    }
    public override string PrefabName
    {
        get { return "LobbyShopForm"; }
    }

    /// <summary>
    /// When the root or root control is missing, no controls are found and no events are
    /// subscribed, so the form stays inert.
    /// </summary>
    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        if (Root == null || RootControl == null)
            return;
        InitControls();
        if (formManager != null)
        {
            formManager.OnChangeMoney += new FormManager.MoneyChangeHandler(ChangeMoney);
        }
    }

    /// <summary>
    /// Every lookup is null-guarded, so a prefab missing a child leaves that field null. Later
    /// methods check Panel, Grid, FilterPanel and scroller before using them.
    /// </summary>
    public void InitControls()
    {
        GuiControl left = RootControl.Find("Left");
        if (left != null)
        {
            GuiControl scrollView = left.Find("ScrollView");
            if (scrollView != null)
                scroller = scrollView.GetComponent<ScrollRect>();
            Panel = left.Find("Panel");
            if (Panel != null)
                PanelOriginalPosition = Panel.Transform.localPosition;
        }
        if (Panel != null)
        {
            Grid = Panel.GetComponent<GridLayoutGroup>();
            // All ToggleGroup components on the item panel. AddFrames picks one per item by its
            // ToggleId.
            ItemToggles = Panel.GetComponents<ToggleGroup>();
        }
        InfoSalePanel = RootControl.Find("InfoSalePanel");
        if (InfoSalePanel != null)
            InfoSalePanel.gameObject.SetActive(false);

        RightSale = RootControl.Find("RightSale");
        if (RightSale != null)
            RightSale.gameObject.SetActive(false);

        GuiControl top = RootControl.Find("Top");
        if (top != null)
            FilterPanel = top.Find("Panel");
        if (FilterPanel != null)
        {
            FilterGrid = FilterPanel.GetComponent<GridLayoutGroup>();
            ToggleGroup = FilterPanel.GetComponent<ToggleGroup>();
        }

        GuiControl infoPanel = RootControl.Find("PersonFrame");
        if (infoPanel != null)
        {
        }

        GuiControl leftA = RootControl.Find("LeftArrow");
        if (leftA != null)
        {
            leftArrow = leftA.GetComponent<Button>();
            if (leftArrow != null)
            {
                leftArrow.onClick.AddListener(() =>
                {
                });
            }
        }
        GuiControl rightA = RootControl.Find("RightArrow");
        if (rightA != null)
        {
            rightArrow = rightA.GetComponent<Button>();
            if (rightArrow != null)
            {
                rightArrow.onClick.AddListener(() =>
                {
                });
            }
        }
        // Subscriptions made here are matched by removals in Dispose. Type returns FormType.Shop
        // in this class, so the shop RPC handlers are attached.
        CreateDailyMedalFrame();
        RootControl.OnUpdate += new EventHandler(OnUpdate);
        if (Type == FormType.Shop)
        {
            LobbyRpcListener rpcListener = networkManager.Lobby;
            rpcListener.OnUpgradeWeapon += new LobbyRpcListener.UpgradeWeaponHandler(OnUpgradeWeapon);
            networkManager.Lobby.OnShopItemsAnswer += AddFrames;
        }
        ScrollHelper scrollHelper = Root.AddComponent<ScrollHelper>();
        scrollHelper.Initialize(this, ScrollRect, false, scroller, false);
    }
    /// <summary>
    /// Index is not range-checked. The count below includes every pooled frame, enabled or
    /// disabled.
    /// </summary>
    public override GuiElement GetFrame(int index)
    {
        return frames[index];
    }

    public override int GetFramesCount()
    {
        return frames.Count;
    }
    /// <summary>
    /// Switching the lobby person changes which items apply, so the whole shop state is reloaded.
    /// </summary>
    protected override void OnPersonChanged(object sender, INetworkManager networkManager)
    {
        base.OnPersonChanged(sender, networkManager);
        UpdateFullInfo();
    }

    /// <summary>
    /// True when the event system's selected object is the toggle of any filter frame.
    /// </summary>
    private bool IsFilterSelected()
    {
        for (int i = 0; i < filterFrames.Count; i++)
        {
            if (filterFrames[i].Toggle.gameObject == UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Runs on each update of the root control. It ticks signs, ends an expired preview and syncs
    /// the arrow visibility with the scroll position.
    /// </summary>
    private void OnUpdate(object sender, EventArgs e)
    {
        for (int i = 0; i < signFrames.Count; ++i)
        {
            BaseSignFrame sign = signFrames[i];
            // The loop stops after the first sign whose Update returns false, so at most one
            // failed sign is handled per tick.
            if(!sign.Update())
            {
                Utils.DestroySign(signFrames, sign.Owner, false);
                break;
            }
        }
        // A preview started by OnLookItem lasts 5 seconds, measured with Time.time. After that
        // StopLooking restores the hero's saved weapon and accessory.
        if (isLooked &&
            Time.time - lookTime > 5f)
        {
            StopLooking();
        }
        if (scroller != null)
        {
            // SetActive is called only when the wanted state differs from the current one, not on
            // every tick.
            if (leftArrow != null &&
                leftArrow.gameObject.activeSelf != IsLeftArrowActive)
            {
                leftArrow.gameObject.SetActive(IsLeftArrowActive);
            }
            if (rightArrow != null &&
                rightArrow.gameObject.activeSelf != IsRightArrowActive)
            {
                rightArrow.gameObject.SetActive(IsRightArrowActive);
            }
        }
    }

    /// <summary>
    /// Positions up to 0.01 count as 0. For example, 0.005 hides the left arrow and 0.3 shows it,
    /// but only while the content is wider than the scroll view.
    /// </summary>
    private bool IsLeftArrowActive
    {
        get
        {
            float normalizedPosition = scroller.horizontalNormalizedPosition > 0.01f ? scroller.horizontalNormalizedPosition : 0f;
            return normalizedPosition > 0f &&
            scroller.content.rect.size.x > scroller.GetComponent<RectTransform>().rect.size.x;
        }
    }
    private bool IsRightArrowActive
    {
        get
        {
            // Mirror of the left arrow. Positions from 0.99 count as 1, so 0.995 hides the right
            // arrow.
            float normalizedPosition = scroller.horizontalNormalizedPosition < 0.99f ? scroller.horizontalNormalizedPosition : 1f;
            return normalizedPosition < 1f &&
            scroller.content.rect.size.x > scroller.GetComponent<RectTransform>().rect.size.x;
        }
    }

    /// <summary>
    /// Linear search that skips null entries and returns the first frame with a matching Id, or
    /// null.
    /// </summary>
    private FilterButtonFrame FindFilter(int id)
    {
        for (int i = 0; i < filterFrames.Count; ++i)
        {

            FilterButtonFrame frame = filterFrames[i];
            if (frame == null)
                continue;
            if (frame.Id == id)
                return frame;
        }
        return null;
    }
    /// <summary>
    /// One-shot handler: UpdateFullInfo subscribes it before each filter request and it
    /// unsubscribes itself here. Filters that are hidden or of another filter type are skipped. The
    /// rest fill existing toggles in order, and new toggles are created only when the pool runs
    /// out.
    /// </summary>
    private void ShopFilterAnswer(List<FilterInfo> filters)
    {
        if (networkManager != null)
        {
            LobbyRpcListener rpcListener = networkManager.Lobby;
            if (rpcListener != null)
            {
                rpcListener.OnShopFilterAnswer -= new LobbyRpcListener.ShopFilterAnswerHandler(ShopFilterAnswer);
            }
        }

        if (FilterPanel != null)
        {
            int frameIndex = 0;
            int itemIndex = 0;
            for (itemIndex = 0; itemIndex < filters.Count; ++itemIndex)
            {
                if (filters[itemIndex].Hidden || filters[itemIndex].FilterType != currentFilterType)
                    continue;
                FilterButtonFrame frame = null;
                if (frameIndex < filterFrames.Count)
                {
                    frame = filterFrames[frameIndex];
                    frame.SetData(filters[itemIndex].Id);
                    // The handler is detached while isOn is set, so this update does not reach
                    // FilterChanged and send another item request.
                    frame.ValueChange -= new FilterButtonFrame.ValueChangeHandler(FilterChanged);
                    if (itemIndex == currentFilterId)
                    {
                        frame.Toggle.isOn = true;
                    }
                    else
                    {
                        frame.Toggle.isOn = false;
                    }
                    frame.ValueChange += new FilterButtonFrame.ValueChangeHandler(FilterChanged);
                    frame.Enable();
                }
                else
                {
                    frame = new FilterButtonFrame(formManager, localizationManager);
                    frame.SetItemFrame(FilterPanel.Transform);
                    frame.SetData(filters[itemIndex].Id);
                    frame.ToggleGroup = ToggleGroup;
                    if (itemIndex == currentFilterId)
                    {
                        frame.Toggle.isOn = true;
                    }
                    else
                    {
                        frame.Toggle.isOn = false;
                    }
                    frame.ValueChange += new FilterButtonFrame.ValueChangeHandler(FilterChanged);
                    frame.Enable();
                    filterFrames.Add(frame);
                }
                ++frameIndex;
                if (logger != null)
                {
                    logger.Send("Sign: " + itemIndex + ":" + filters[itemIndex].Sign);
                }
                // Reconciles the badge. A badge of the same type is kept, one of another type is
                // replaced, a missing one is created, and SignType.None removes any badge.
                if (filters[itemIndex].Sign != SignType.None)
                {
                    BaseSignFrame sign = Utils.FindSign(signFrames, frame.SignGui);
                    if (sign != null)
                    {
                        sign = Utils.FindSign(signFrames, frame.SignGui, filters[itemIndex].Sign);
                        if (sign == null)
                        {
                            Utils.DestroySign(signFrames, frame.SignGui, false);
                            Utils.CreateSign(signFrames, frame.SignGui, filters[itemIndex].Sign, formManager);
                        }
                    }
                    else
                    {
                        Utils.CreateSign(signFrames, frame.SignGui, filters[itemIndex].Sign, formManager);
                    }
                }
                else
                {
                    Utils.DestroySign(signFrames, frame.SignGui, false);
                }
            }
            // Toggles left over from an earlier, longer filter list are disabled, not destroyed.
            for (int i = frameIndex; i < filterFrames.Count; ++i)
            {
                filterFrames[i].Disable();
            }
        }
        // The width counts every child of the filter panel, including disabled toggles.
        UpdateFilterPanelSize();
        SelectDefaultGuiControl();
    }

    private void DestroyFilterFrames()
    {
        for (int i = 0; i < filterFrames.Count; ++i)
        {
            filterFrames[i].Dispose();
        }
        filterFrames.Clear();
    }

    private void DestroyItemFrames()
    {
        for (int i = 0; i < frames.Count; ++i)
        {
            frames[i].Dispose();
        }
        frames.Clear();
    }

    private void DestroyAllSignFrames()
    {
        for (int i = 0; i < signFrames.Count; ++i)
        {
            signFrames[i].Dispose();
        }
        signFrames.Clear();
    }

    /// <summary>
    /// Called when the user picks a filter. Its badge is cleared, and filterChanged makes the next
    /// item answer reset the panel position and width.
    /// </summary>
    private void FilterChanged(int id, GuiControl sign)
    {
        Utils.DestroySign(signFrames, sign, true);
        currentFilterId = id;
        filterChanged = true;
        if (formManager != null)
        {
            formManager.PlaySound("btn_click");
        }
        GetShopItems();
    }

    private void StopLooking()
    {
        StopLooking(true);
    }

    /// <summary>
    /// needRestore is false when the caller has already settled the hero's equipment, for example
    /// after an item is taken or new item data arrives. Then only the preview state and the look
    /// button are cleared.
    /// </summary>
    private void StopLooking(bool needRestore)
    {
        if (lookFrame != null)
        {
            lookFrame.SetLookEnabled(true);
        }
        if (isLooked && needRestore)
        {
            RestoreWeapon();
            RestoreAccessory();
        }
        lookTime = 0f;
        isLooked = false;
        lookFrame = null;
    }
    public void AddFrames(List<ShopItem> items, int personId, int filterId)
    {
        // Drops stale answers: a different selected person, a filter other than the current one,
        // or a closed form.
        if (playerData == null ||
            playerData.LoginInfo.SelectedPersonType != personId ||
            filterId != currentFilterId ||
            !IsOpen
            )
            return;
        // The answer is copied to an array before sorting, so the caller's list keeps its order.
        ShopItem[] itemsSorted = items.ToArray();
        Array.Sort(itemsSorted, shopItemPlaceComparer);
        // For filter id 10 the sale panel is shown and the grid is pushed down below it. For
        // example, a 120-unit-high sale panel gives a top padding of 40 + 120 = 160. The timer
        // takes its seconds from the first sorted item, or 0 when the answer is empty.
        if (filterId == 10)
        {
            int paddingTop = 40;
            if (InfoSalePanel != null)
                paddingTop +=(int)InfoSalePanel.GetComponent<RectTransform>().sizeDelta.y;
            if (Grid != null)
                Grid.padding.top = paddingTop;
            float sec = 0f;
            if (itemsSorted.Length > 0)
                sec = itemsSorted[0].TimerSec;
            if (InfoSalePanel != null)
                InfoSalePanel.gameObject.SetActive(true);
            if (infoSaleHelper != null)
            {
                infoSaleHelper.StartTimer(sec);
            }
        }
        else
        {
            if (Grid != null)
                Grid.padding.top = 20;
            if (InfoSalePanel != null)
                InfoSalePanel.gameObject.SetActive(false);
            if (infoSaleHelper != null)
            {
                infoSaleHelper.StopTimer();
            }
        }
        // New data replaces the frames, so a running preview is ended without restoring the hero's
        // equipment.
        StopLooking(false);
        if (Panel != null &&
            formManager != null)
        {
            int frameIndex = 0;
            for (frameIndex = 0; frameIndex < itemsSorted.Length; ++frameIndex)
            {
                // Gold packs, diamond packs and premium get no premium discount. Every other item
                // uses formManager.PremiumDiscount as a price multiplier.
                float discount = 1f;
                if (itemsSorted[frameIndex].Type != "GoldPack" &&
                    itemsSorted[frameIndex].Type != "DiamondPack" &&
                    itemsSorted[frameIndex].Type != "Premium")
                        discount = formManager.PremiumDiscount;
                if (frameIndex < frames.Count)
                {
                    frames[frameIndex].ValueChange -= new ShopItemSmallFrame.ValueChangeHandler(OnTakeItem);
                    frames[frameIndex].Data = itemsSorted[frameIndex];
                    bool isActive = true;
                    // Diamond price is checked before gold. For example, with a price of 100, a
                    // discount of 0.8 and 85 diamonds, a premium player gets 80 <= 85 and the
                    // frame is active, while a non-premium player gets 100 > 85 and it is
                    // inactive.
                    if (itemsSorted[frameIndex].DiamondPrice > 0)
                    {
                        isActive = (formManager.IsPremium && itemsSorted[frameIndex].DiamondPrice * discount <= tempPlayerDiamonds) ||
                             (!formManager.IsPremium && itemsSorted[frameIndex].DiamondPrice <= tempPlayerDiamonds);
                    }
                    else if (itemsSorted[frameIndex].GoldPrice > 0)
                    {
                        isActive = (formManager.IsPremium && itemsSorted[frameIndex].GoldPrice * discount <= tempPlayerGold) ||
                            (!formManager.IsPremium && itemsSorted[frameIndex].GoldPrice <= tempPlayerGold);
                    }
                    else
                    {
                        isActive = true;
                    }
                    // Rank can only turn the frame off, and IsWeaponAvailable can turn it back on,
                    // so it has the last word.
                    if (!frames[frameIndex].IsAvailableByRank())
                        isActive = false;
                    if (frames[frameIndex].IsWeaponAvailable())
                        isActive = true;
                    frames[frameIndex].Active = isActive;
                    // Unlimited items and items with no positive price get the free-or-unlimited
                    // display even when a price is set.
                    if (itemsSorted[frameIndex].DiamondPrice > 0 && !itemsSorted[frameIndex].IsUnlimited)
                    {
                        frames[frameIndex].SetDiamondPrice();
                    }
                    else if (itemsSorted[frameIndex].GoldPrice > 0 && !itemsSorted[frameIndex].IsUnlimited)
                    {
                        frames[frameIndex].SetGoldPrice();
                    }
                    else
                    {
                        frames[frameIndex].SetFreeOrUnlimited();
                    }
                    // The ToggleGroup is assigned only when ToggleId is below the number of groups
                    // on the panel. Otherwise the frame keeps its previous group.
                    if (ItemToggles.Length > itemsSorted[frameIndex].ToggleId)
                    {
                        frames[frameIndex].ToggleGroup = ItemToggles[itemsSorted[frameIndex].ToggleId];
                    }
                    // ValueChange is detached above and attached again here so a reused frame
                    // holds exactly one OnTakeItem subscription.
                    frames[frameIndex].ValueChange += new ShopItemSmallFrame.ValueChangeHandler(OnTakeItem);
                    frames[frameIndex].Enable();
                }
                else
                {
                    // Only a newly created frame subscribes buy, look, discount-finish and
                    // free-ammo handlers. Reused frames already carry these, so they are not added
                    // again.
                    ShopItemSmallFrame frame = new ShopItemSmallFrame(formManager, localizationManager, playerData, logger);
                    frame.SetItemFrame(Panel.Transform);
                    frame.Data = itemsSorted[frameIndex];
                    bool isActive = true;
                    if (itemsSorted[frameIndex].DiamondPrice > 0)
                    {
                        isActive = (formManager.IsPremium && itemsSorted[frameIndex].DiamondPrice * discount <= tempPlayerDiamonds) ||
                             (!formManager.IsPremium && itemsSorted[frameIndex].DiamondPrice <= tempPlayerDiamonds);
                    }
                    else if (itemsSorted[frameIndex].GoldPrice > 0)
                    {
                        isActive = (formManager.IsPremium && itemsSorted[frameIndex].GoldPrice * discount <= tempPlayerGold) ||
                        (!formManager.IsPremium && itemsSorted[frameIndex].GoldPrice <= tempPlayerGold);
                    }
                    else
                    {
                        isActive = true;
                    }
                    if (!frame.IsAvailableByRank())
                        isActive = false;
                    if (frame.IsWeaponAvailable())
                        isActive = true;
                    frame.Active = isActive;
                    if (itemsSorted[frameIndex].DiamondPrice > 0 && !itemsSorted[frameIndex].IsUnlimited)
                    {
                        frame.SetDiamondPrice();
                    }
                    else if (itemsSorted[frameIndex].GoldPrice > 0 && !itemsSorted[frameIndex].IsUnlimited)
                    {
                        frame.SetGoldPrice();
                    }
                    else
                    {
                        frame.SetFreeOrUnlimited();
                    }
                    frame.OnBuy += new ShopItemSmallFrame.BuyHandler(OnBuyItem);
                    frame.OnLook += new ShopItemSmallFrame.LookHandler(OnLookItem);
                    frame.OnDiscountFinish += new ShopItemSmallFrame.DiscountFinishHandler(OnDiscountFinish);
                    frame.OnFreeAmmoTimeFinish += new ShopItemSmallFrame.FreeAmmoTimeFinishHandler(OnFreeAmmoTimeFinish);
                    if (ItemToggles.Length > itemsSorted[frameIndex].ToggleId)
                    {
                        frame.ToggleGroup = ItemToggles[itemsSorted[frameIndex].ToggleId];
                    }
                    frame.ValueChange += new ShopItemSmallFrame.ValueChangeHandler(OnTakeItem);
                    frame.Enable();
                    frames.Add(frame);
                }
            }
            // Every enabled frame has its badge rebuilt from the new data, so badges from the
            // previous item in that slot do not remain.
            for (int i = 0; i < frameIndex; ++i)
            {
                ShopItemSmallFrame item = frames[i];
                if (item == null)
                    continue;
                Utils.DestroySign(signFrames, item.SignGui, false);
                if (item.Data.Sign != SignType.None)
                {
                    Utils.CreateSign(signFrames, item.SignGui, item.Data.Sign, formManager);
                }
            }
            for (int i = frameIndex; i < frames.Count; ++i)
            {
                frames[i].Disable();
            }
            // The panel is reset and resized only after a filter change, so refreshes of the same
            // filter keep the user's scroll position.
            if (filterChanged)
            {
                Panel.Transform.localPosition = PanelOriginalPosition;
                UpdatePanelSize();
                filterChanged = false;
            }
        }
        // The hint plays once per filter, stored in the settings key 1 + filterId (filter 0 uses
        // key 1) and saved to the server when it is first shown.
        if (skipNextLittleScroll)
        {
            skipNextLittleScroll = false;
        }
        else
        {
            if (config != null &&
                config.Settings.Ready &&
                !config.Settings.GetLittleScroll(1 + filterId))
            {
                config.Settings.SetLittleScroll(1 + filterId, true);
                if (networkManager != null)
                {
                    networkManager.SaveSettings();
                }
                LittleScrollPanel.StartLittleScroll(Root);
            }
        }
    }

    /// <summary>
    /// Clears the current filter's badge and the item's badge, ends any preview with a restore, and
    /// attaches the one-shot answer handler before sending the buy request.
    /// </summary>
    private void OnBuyItem(int id, bool isGold, GuiControl sign, bool isUpgradeAvailable)
    {
        FilterButtonFrame filter = FindFilter(currentFilterId);
        if (filter != null)
        {
            Utils.DestroySign(signFrames, filter.SignGui, true);
        }
        Utils.DestroySign(signFrames, sign, false);
        StopLooking();
        networkManager.Lobby.OnBuyItemAnswer += OnBuyItemAnswer;
        networkManager.Lobby.OnBuyItemRequest(id, isGold);
    }

    private void OnDiscountFinish()
    {
        UpdateFullInfo();
    }

    private void OnFreeAmmoTimeFinish()
    {
        GetShopItems();
    }

    /// <summary>
    /// Preview only: the hero's data is changed and redrawn, but the current values saved for
    /// restore are left alone, so StopLooking can return to them. Nothing changes when the
    /// accessory part, the person description or the weapon is missing.
    /// </summary>
    private void OnLookItem(int nextUpgrade, ShopItemSmallFrame frame, bool isAccessory)
    {
        if (formManager != null)
        {
            formManager.PlaySound("btn_click");
        }
        if (entityManager != null &&
            entityManager.Config != null)
        {
            Entity hero = entityManager.Hero;
            if (hero != null)
            {
                if (isAccessory)
                {
                    PersonsConfig.AccessoryPart ap = entityManager.Config.GetAccessoryPart(nextUpgrade);
                    if (ap != null)
                    {
                            hero.RpgData.AccessoryId = nextUpgrade;
                        hero.Loader.LoadAccessories();
                        isLooked = true;
                        lookTime = Time.time;
                        // The frame that was previewed before gets its look button back, and the
                        // new frame's button is disabled.
                        if (lookFrame != null)
                        {
                            lookFrame.SetLookEnabled(true);
                        }
                        lookFrame = frame;
                        if (lookFrame != null)
                        {
                            lookFrame.SetLookEnabled(false);
                        }
                    }
                }
                else
                {
                    PersonsConfig.PersonDesc p = entityManager.Config.GetPersonDesc(hero.RpgData.PersonType);
                    if (p != null)
                    {
                        WeaponBehaviour wb = hero.GetWeapon();
                        if (wb != null)
                        {
                                hero.RpgData.WeaponUpgrade = nextUpgrade;
                            wb.Refresh();
                            isLooked = true;
                            lookTime = Time.time;
                            if (lookFrame != null)
                            {
                                lookFrame.SetLookEnabled(true);
                            }
                            lookFrame = frame;
                            if (lookFrame != null)
                            {
                                lookFrame.SetLookEnabled(false);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sends the equip request and updates local state without waiting for an answer.
    /// </summary>
    private void OnTakeItem(int id, bool isAccessory, bool isWeapon)
    {
        Sos.Debug("OnTakeItem: id = " + id + ", isAccessory = " + isAccessory + ", isWeapon = " + isWeapon);
        if (formManager != null)
        {
            formManager.PlaySound("btn_click");
        }
        networkManager.Lobby.OnItemTakeRequest(id);
        VibrationManager.Instance.Play(VibrationType.Equip);
        
        if (isAccessory)
        {
            if (playerData != null)
            {
                // Only the selected person keeps this accessory id. For example, if person A is
                // selected and person B also has head 7, taking 7 sets A's HeadId to 7 and B's to
                // -1.
                foreach (var pt in playerData.LoginInfo.persons.Keys)
                {
                    if (playerData.LoginInfo.SelectedPersonType == (int) pt)
                    {
                        playerData.LoginInfo.persons[(PersonType) playerData.LoginInfo.SelectedPersonType].HeadId = id;
                    }
                    else
                    {
                        if (playerData.LoginInfo.persons[pt].HeadId == id)
                            playerData.LoginInfo.persons[pt].HeadId = -1;
                    }
                }
            }
            if (entityManager != null && entityManager.Hero != null)
            {
            }    
            // The accessory becomes the new restore target before StopLooking(false), so the
            // preview state is cleared and the taken accessory stays.
            currentAccessoryId = id;
            StopLooking(false);
            // The look button is disabled on frames of the taken item and enabled on all others.
            for (int i = 0; i < frames.Count; ++i)
            {
                if (frames[i].Data.ItemId == id)
                {
                    frames[i].SetLookEnabled(false);
                }
                else
                {
                    frames[i].SetLookEnabled(true);
                }
            }
            UpdateLobbyPerson();
        }
        else if (isWeapon)
        {
            StopLooking(false);
            for (int i = 0; i < frames.Count; ++i)
            {
                if (frames[i].Data.ItemId == id)
                {
                    frames[i].SetLookEnabled(false);
                }
                else
                {
                    frames[i].SetLookEnabled(true);
                }
            }
        }
    }

    /// <summary>
    /// One-shot handler attached by OnBuyItem. Success refreshes the items and suppresses the
    /// scroll hint. An error reports the item's prices to the form manager.
    /// </summary>
    private void OnBuyItemAnswer(int errorCode, int itemId)
    {
        if (networkManager != null)
        {
            networkManager.Lobby.OnBuyItemAnswer -= OnBuyItemAnswer;
            if (errorCode == 0)
            {
                if (formManager != null)
                {
                    formManager.PlaySound("buy");
                }
                skipNextLittleScroll = true;
                GetShopItems();
            }
            else
            {
                if (formManager != null)
                {
                    formManager.PlaySound("wrong_click");
                }
                int diamonds = -1;
                int gold = -1;
                // The loop does not stop at a match, so the last frame with this item id supplies
                // the prices. With no match both stay -1 and gold > 0 is false.
                for (int i = 0; i < frames.Count; ++i)
                {
                    if (frames[i].Data.ItemId == itemId)
                    {
                        diamonds = frames[i].Data.DiamondPrice;
                        gold = frames[i].Data.GoldPrice;
                    }
                }
                formManager.OnBuyError(errorCode, false, gold > 0, gold, diamonds, false);
            }
        }
    }

    /// <summary>
    /// The hero is refreshed only when the level differs from the stored one. currentWeaponUpgrade
    /// is updated in either case, so later previews restore to this level.
    /// </summary>
    private void OnUpgradeWeapon(int weaponUpgrade, PersonType personType)
    {
        if (entityManager != null && entityManager.Hero != null)
        {
            LobbyPersonInfo lPersonInfo = playerData.LoginInfo.persons[personType];
            if (lPersonInfo.WeaponLevel != weaponUpgrade)
            {
                entityManager.Hero.RpgData.WeaponUpgrade = weaponUpgrade;
                lPersonInfo.WeaponLevel = weaponUpgrade;
                WeaponBehaviour wb = entityManager.Hero.GetWeapon();
                if (wb != null)
                {
                    wb.Refresh();
                }
            }
            currentWeaponUpgrade = weaponUpgrade;
        }
    }

    /// <summary>
    /// Asks for the current filter's items. The answer comes back through AddFrames.
    /// </summary>
    public void GetShopItems()
    {
        if (requestItemsInfoHack)
        {
            networkManager.Lobby.OnShopItemsRequest(currentFilterId, config.PaymentPoint, config.PaymentCurrency);
        }
        requestItemsInfoHack = true;
    }

    /// <summary>
    /// Sizes the panel for two items per column and counts only active children. For example, 7
    /// active items give 4 columns, and with padding 10 + 10, cell width 200 and spacing 20 the
    /// width is 20 + 800 + 60 = 880.
    /// </summary>
    public void UpdatePanelSize()
    {
        if (Panel == null ||
            Grid == null)
        {
            return;
        }
        int towerCount = Panel.Transform.childCount;
        int deletedItemsCount = 0;
        for(int i =0; i < towerCount; ++i)
        {
            if (!Panel.Transform.GetChild(i).gameObject.activeSelf)
                ++deletedItemsCount;
        }
        towerCount -= deletedItemsCount;
        if (towerCount % 2 == 1)
        {
            towerCount = (towerCount + 1) / 2;
        }
        else
        {
            towerCount = towerCount / 2;
        }

        float value = Grid.padding.left + Grid.padding.right;
        value += Grid.cellSize.x * towerCount + Grid.spacing.x * (towerCount - 1);
        Panel.GetComponent<RectTransform>().sizeDelta = new Vector2(value, Panel.GetComponent<RectTransform>().sizeDelta.y);
    }

    /// <summary>
    /// Sizes the filter panel for one row of all its children, including disabled ones. For
    /// example, 3 children with padding 5 + 5, cell width 150 and spacing 10 give 10 + 450 + 20 =
    /// 480.
    /// </summary>
    public void UpdateFilterPanelSize()
    {
        if (FilterPanel == null ||
        FilterGrid == null)
        {
            return;
        }
        int count = FilterPanel.Transform.childCount;
        float value = FilterGrid.padding.left + FilterGrid.padding.right;
        value += FilterGrid.cellSize.x * count + FilterGrid.spacing.x * (count - 1);
        FilterPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(value, FilterPanel.GetComponent<RectTransform>().sizeDelta.y);
    }

    /// <summary>
    /// Matches on each frame's Id. The group and the handler are detached while isOn is set, so the
    /// group does not switch other toggles and FilterChanged does not fire.
    /// </summary>
    public void UpdateFilterToggles()
    {
        for (int i = 0; i < filterFrames.Count; ++i)
        {

            filterFrames[i].ValueChange -= new FilterButtonFrame.ValueChangeHandler(FilterChanged);
            filterFrames[i].ToggleGroup = null;
            if(filterFrames[i].Id == currentFilterId)
            {
                filterFrames[i].Toggle.isOn = true;
            }
            else
            {
                filterFrames[i].Toggle.isOn = false;
            }
            filterFrames[i].ToggleGroup = ToggleGroup;
            filterFrames[i].ValueChange += new FilterButtonFrame.ValueChangeHandler(FilterChanged);
        }
    }

    /// <summary>
    /// Selects a filter from outside the form. Passing false skips the item request of the next
    /// GetShopItems call.
    /// </summary>
    public void SetFilter(int filterId, bool requestItemsInfo)
    {
        requestItemsInfoHack = requestItemsInfo;
        currentFilterId = filterId;
        filterChanged = true;
        UpdateFilterToggles();
    }

    /// <summary>
    /// Does nothing for the current type. Otherwise it resets the filter to 0 for the shop or 11
    /// for any other type, then reloads everything.
    /// </summary>
    public void SetShopType(FilterType type)
    {
        if (currentFilterType == type)
            return;
        currentFilterType = type;
        currentFilterId = type == FilterType.Shop ? 0 : 11;
        filterChanged = true;
        UpdateFullInfo();
    }

    public int GetCurrentFilter()
    {
        return currentFilterId;
    }

    /// <summary>
    /// Takes the hero's current weapon upgrade and accessory as the values previews restore to, and
    /// caches the money used for affordability. The filter answer handler is attached just before
    /// its request, and the item request goes out last.
    /// </summary>
    private void UpdateFullInfo()
    {
        if (entityManager != null)
        {
            Entity hero = entityManager.Hero;
            if (hero != null)
            {
                currentWeaponUpgrade = hero.RpgData.WeaponUpgrade;
                currentAccessoryId = hero.RpgData.AccessoryId;
            }
        }
        if (Type == FormType.Shop &&
            networkManager != null)
        {
            LobbyRpcListener rpcListener = networkManager.Lobby;
            if (rpcListener != null)
            {
                rpcListener.OnShopFilterAnswer += new LobbyRpcListener.ShopFilterAnswerHandler(ShopFilterAnswer);
                rpcListener.SendShopFilterRequest();
            }
        }

        if (formManager != null)
        {
            tempPlayerDiamonds = formManager.Gem;
            tempPlayerGold = formManager.Gold;
        }
        
        UpdateFilterToggles();
        GetShopItems();
    }

    /// <summary>
    /// Only updates the cache. Existing frames keep their Active state until the next AddFrames.
    /// </summary>
    private void ChangeMoney(int gold, int diamonds)
    {
        tempPlayerGold = gold;
        tempPlayerDiamonds = diamonds;
    }
    /// <summary>
    /// The medal frame is created only when the prefab has a MedalFrameHolder. Otherwise
    /// SetDailyMedalCount does nothing.
    /// </summary>
    private void CreateDailyMedalFrame()
    {
        GuiControl medalFrameHolder = RootControl.Find("MedalFrameHolder");
        if(medalFrameHolder!= null)
        {
            dailyMedalFrame = new DailyQuestMedalFrame(formManager, localizationManager, config);
            dailyMedalFrame.SetItemFrame(medalFrameHolder.transform);
            dailyMedalFrame.Enable();
        }
    }
    private void SetDailyMedalCount()
    {
        if (dailyMedalFrame != null && playerData != null)
        {
            dailyMedalFrame.SetData(playerData.DailyQuestGoldMedal, playerData.DailyQuestSilverMedal, playerData.DailyQuestBronzeMedal);
        }
    }
    /// <summary>
    /// Data requests and medal counts are set up before the base form is shown.
    /// </summary>
    public override void Show()
    {
        UpdateFullInfo();
        SetDailyMedalCount();
        base.Show();
    }
    /// <summary>
    /// Restores any preview, drops all badges and resets to the shop type's filter 0. filterChanged
    /// makes the next opening start with a reset panel.
    /// </summary>
    public override void Hide()
    {
        StopLooking();
        DestroyAllSignFrames();
        currentFilterId = 0;
        currentFilterType = FilterType.Shop;
        filterChanged = true;
        base.Hide();
    }

    /// <summary>
    /// Removes every handler added in Init, InitControls and UpdateFullInfo before disposing the
    /// frames. With Panel and Grid cleared, UpdatePanelSize returns early.
    /// </summary>
    public override void Dispose()
    {
        if (networkManager != null)
        {
            LobbyRpcListener rpcListener = networkManager.Lobby;
            if (rpcListener != null)
            {
                rpcListener.OnShopFilterAnswer -= new LobbyRpcListener.ShopFilterAnswerHandler(ShopFilterAnswer);
                rpcListener.OnUpgradeWeapon -= new LobbyRpcListener.UpgradeWeaponHandler(OnUpgradeWeapon);
            }
            networkManager.Lobby.OnShopItemsAnswer -= AddFrames;
        }
        if (formManager != null)
        {
            formManager.OnChangeMoney -= new FormManager.MoneyChangeHandler(ChangeMoney);
        }
        RootControl.OnUpdate -= new EventHandler(OnUpdate);
        DestroyAllSignFrames();
        DestroyFilterFrames();
        DestroyItemFrames();
        Panel = null;
        Grid = null;
        base.Dispose();
    }

    /// <summary>
    /// Puts back the weapon upgrade saved by UpdateFullInfo, OnUpgradeWeapon or the last equip, and
    /// redraws the weapon if the hero has one.
    /// </summary>
    private void RestoreWeapon()
    {
        if (entityManager != null)
        {
            Entity hero = entityManager.Hero;
            if (hero != null)
            {
                        hero.RpgData.WeaponUpgrade = currentWeaponUpgrade;
                WeaponBehaviour wb = hero.GetWeapon();
                if (wb != null)
                {
                    wb.Refresh();
                }
            }
        }
    }

    /// <summary>
    /// Puts back the saved accessory id and reloads the hero's accessories.
    /// </summary>
    private void RestoreAccessory()
    {
        if (entityManager != null)
        {
            Entity hero = entityManager.Hero;
            if (hero != null)
            {
                        hero.RpgData.AccessoryId = currentAccessoryId;
                hero.Loader.LoadAccessories();
            }
        }
    }
    /// <summary>
    /// The scroll area handed to ScrollHelper is the whole screen in pixels.
    /// </summary>
    protected override Rect ScrollRect
    {
        get
        {
            return new Rect(0f, 0f, Screen.width, Screen.height);
        }
    }
}
