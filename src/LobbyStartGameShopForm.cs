/*
 * Runs a lobby screen that combines an item shop with the player's party: filter tabs, a grid of
 * shop items, a strip of bag consumables and three group member slots. Data arrives
 * asynchronously: Show sends filter, item, bag-icon and group requests through the lobby RPC
 * listener, and the answer handlers fill pools of frames, reusing existing ones and disabling any
 * surplus. The selected filter id, cached gold and diamond amounts and the filterChanged flag are
 * shared between the filter handlers and AddFrames, which drops answers that no longer match the
 * selection. Friend data goes from the social network to a server login-name lookup and then to
 * group-info requests, which OnUpdate repeats every five seconds.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;
using UnityEngine.UI;

internal class LobbyStartGameShopForm : GuiForm
	{
		/// <summary>
		/// Seconds between automatic group-info refreshes, measured by OnUpdate against updateTime.
		/// </summary>
		private const float UPDATE_FREQ = 5f;

		private GuiControl FilterPanel;

		private GridLayoutGroup FilterGrid;

		private ToggleGroup ToggleGroup;

		/// <summary>
		/// Id of the selected filter tab; Show resets it to 1, FilterChanged sets it, and AddFrames
		/// ignores item answers for any other id.
		/// </summary>
		private int currentFilterId;

		/// <summary>
		/// Pool of filter tab frames; ShopFilterAnswer reuses entries by position and disables
		/// those past the visible count instead of destroying them.
		/// </summary>
		private List<FilterButtonFrame> filterFrames = new List<FilterButtonFrame>();

		/// <summary>
		/// Only filters of this type become tabs; all others in a filter answer are skipped.
		/// </summary>
		private FilterType currentFilterType = FilterType.Shop;

		/// <summary>
		/// Set on each tab change so the next accepted AddFrames resets the scroll position and
		/// recomputes the grid height, then cleared.
		/// </summary>
		private bool filterChanged = true;

		private bool requestItemsInfoHack = true;

		/// <summary>
		/// Sign badges currently shown on tabs and items, kept so the Utils helpers can find,
		/// replace or destroy them by their GuiControl.
		/// </summary>
		private List<BaseSignFrame> signFrames = new List<BaseSignFrame>();

		private AppConfig config;

		/// <summary>
		/// Slot 0 is the local player's frame, made in Show; slots 1 and 2 hold other group
		/// members, filled by OnFriendGroupReadyStatus.
		/// </summary>
		private SocialTeamFrame[] frames = new SocialTeamFrame[3];

		/// <summary>
		/// Container under which each slot's SocialTeamFrame is built, indexed like frames.
		/// </summary>
		private GuiControl[] team = new GuiControl[3];

		/// <summary>
		/// Placeholder shown for an occupied member slot; slots 1 and 2 start hidden.
		/// </summary>
		private GuiControl[] places = new GuiControl[3];

		/// <summary>
		/// Pool of shop item frames, reused by position across item answers; frames past the
		/// current item count stay in the list but disabled.
		/// </summary>
		private List<ShopItemFrame> shopFrames = new List<ShopItemFrame>();

		private GuiControl InfoSalePanel;

		private GridLayoutGroup Grid;

		private InfoSaleHelper infoSaleHelper;

		private GuiControl Panel;

		/// <summary>
		/// All ToggleGroup components on the item grid, indexed by ShopItem.ToggleId so items with
		/// the same id share one group.
		/// </summary>
		private ToggleGroup[] ItemToggles;

		private GuiControl PanelBase;

		/// <summary>
		/// Cached gold used for the affordability checks in AddFrames; -1 until Show or ChangeMoney
		/// sets it.
		/// </summary>
		private int tempPlayerGold = -1;

		private int tempPlayerDiamonds = -1;

		/// <summary>
		/// Scroll position of PanelBase recorded at init and restored whenever the filter changes.
		/// </summary>
		private Vector3 PanelOriginalPosition = Vector3.zero;

		/// <summary>
		/// Set after a successful purchase so the refreshed item list does not start the scroll
		/// hint animation.
		/// </summary>
		private bool skipNextLittleScroll;

		private GuiControl RightSale;

		private GuiControl bagPanel;

		/// <summary>
		/// Four bag slots, found as item0 to item3, filled in order by OnBagItemsIcon.
		/// </summary>
		private GuiControl[] bagItems = new GuiControl[4];

		/// <summary>
		/// True from Show until the first group status handled while open, which then moves
		/// selection to the play button.
		/// </summary>
		private bool selectStartButton = true;

		private ExternalInterface javaScript;

		private ScrollRect scroller;

		/// <summary>
		/// Number of people in the local group, counting the local player; starts at 1 and feeds
		/// the availability checks in OnFriendGroupInfo.
		/// </summary>
		private int groupCount = 1;

		private List<SocialFriendInfo> friendsList = new List<SocialFriendInfo>();

		/// <summary>
		/// -1 means the five-second timer is not running; OnUpdate then records the current time on
		/// the next frame.
		/// </summary>
		private float updateTime = -1f;

		/// <summary>
		/// Shared by every instance to order item answers before they are mapped onto the frame
		/// pool.
		/// </summary>
		private static ShopItemPlaceComparer shopItemPlaceComparer = new ShopItemPlaceComparer();

		public LobbyStartGameShopForm(FormManager formManager, NetworkManager networkManager, EntityManager entityManager, PlayerPersistentData playerData, AppConfig config, ExternalInterface javaScript)
			: base(formManager, networkManager, entityManager, playerData)
		{
			this.config = config;
			this.javaScript = javaScript;
		}

		/// <summary>
		/// Gives the local player's play button as the default selection, or null before Show has
		/// created frame 0.
		/// </summary>
		protected override GameObject GetDefaultGuiControl()
		{
			if (frames.Length > 0)
			{
				SocialTeamFrame frame = frames[0];
				if (frame != null && frame.PlayButton != null)
				{
					return frame.PlayButton.gameObject;
				}
			}
			return null;
		}

		public override GuiSceneType Scene
		{
			get
			{
				return GuiSceneType.Lobby;
			}
		}

		public override FormType Type
		{
			get
			{
				return FormType.StartGameShop;
			}
		}

		public override string PrefabName
		{
			get
			{
				return "LobbyStartGameShopForm";
			}
		}

		/// <summary>
		/// Skips control lookup and subscriptions when the base init left no root; otherwise
		/// subscribes to the social friend list once for the form's lifetime.
		/// </summary>
		public override void Init(GameObject sceneRoot)
		{
			base.Init(sceneRoot);
			if (Root == null || RootControl == null)
			{
				return;
			}
			InitControls();
			ISocialNetwork social = SocialNetworkManager.Instance.GetSocial();
			social.OnFriendListReceived += OnFriendsRequest;
		}

		/// <summary>
		/// Looks up child controls by name, storing null where one is missing, so later code checks
		/// each before use.
		/// </summary>
		public void InitControls()
		{
			GuiControl guiControl = RootControl.Find("Left");
			if (guiControl != null)
			{
				PanelBase = guiControl.Find("PanelBase");
				Panel = guiControl.Find("Panel");
				if (PanelBase != null)
				{
					// Stored before any scrolling so the filter-change reset in AddFrames returns
					// to the untouched position.
					PanelOriginalPosition = PanelBase.Transform.localPosition;
				}
				GuiControl guiControl2 = guiControl.Find("ScrollView");
				if (guiControl2 != null)
				{
					scroller = guiControl2.GetComponent<ScrollRect>();
				}
			}
			InfoSalePanel = RootControl.Find("InfoSalePanel");
			if (InfoSalePanel != null)
			{
				InfoSalePanel.gameObject.SetActive(false);
			}
			RightSale = RootControl.Find("RightSale");
			if (RightSale != null)
			{
				RightSale.gameObject.SetActive(false);
			}
			if (Panel != null)
			{
				Grid = Panel.GetComponent<GridLayoutGroup>();
				ItemToggles = Panel.GetComponents<ToggleGroup>();
			}
			GuiControl guiControl3 = RootControl.Find("Top");
			if (guiControl3 != null)
			{
				FilterPanel = guiControl3.Find("Panel");
			}
			if (FilterPanel != null)
			{
				FilterGrid = FilterPanel.GetComponent<GridLayoutGroup>();
				ToggleGroup = FilterPanel.GetComponent<ToggleGroup>();
			}
			GuiControl guiControl4 = RootControl.Find("MyPerson");
			if (guiControl4 != null)
			{
				GuiControl guiControl2 = guiControl4.Find("Panel");
				if (guiControl2 != null)
				{
					team[0] = guiControl2;
				}
				GuiControl place = guiControl4.Find("Place");
				if (place != null)
				{
					places[0] = place;
				}
			}
			guiControl4 = RootControl.Find("GroupPerson1");
			if (guiControl4 != null)
			{
				GuiControl guiControl2 = guiControl4.Find("Panel");
				if (guiControl2 != null)
				{
					team[1] = guiControl2;
				}
				GuiControl place2 = guiControl4.Find("Place");
				if (place2 != null)
				{
					// Member slots 1 and 2 stay hidden until OnFriendGroupReadyStatus reports a
					// member for them.
					place2.gameObject.SetActive(false);
					places[1] = place2;
				}
			}
			guiControl4 = RootControl.Find("GroupPerson2");
			if (guiControl4 != null)
			{
				GuiControl guiControl2 = guiControl4.Find("Panel");
				if (guiControl2 != null)
				{
					team[2] = guiControl2;
				}
				GuiControl place3 = guiControl4.Find("Place");
				if (place3 != null)
				{
					place3.gameObject.SetActive(false);
					places[2] = place3;
				}
			}
			bagPanel = RootControl.Find("BagPanel");
			if (bagPanel != null)
			{
				for (int i = 0; i < bagItems.Length; i++)
				{
					bagItems[i] = bagPanel.Find("item" + i);
				}
			}
			// These lobby and form events stay subscribed across Show and Hide; Dispose removes
			// most of them.
			networkManager.Lobby.OnShopItemsAnswer += AddFrames;
			networkManager.Lobby.OnFriendGroupInfo += OnFriendGroupInfo;
			networkManager.Lobby.OnFriendGroupInfoChange += OnFriendGroupInfoChange;
			networkManager.Lobby.OnFriendGroupReadyStatus += OnFriendGroupReadyStatus;
			networkManager.Lobby.OnTakeItemResponse += OnTakeItemResponse;
			RootControl.OnUpdate += OnUpdate;
			formManager.OnChangeMoney += ChangeMoney;
			ScrollHelper scrollHelper = Root.AddComponent<ScrollHelper>();
			// Hands this form and its scroll area to ScrollHelper, which reads frames through
			// GetFrame and GetFramesCount.
			scrollHelper.Initialize(this, ScrollRect, false, scroller, false);
		}

		protected override Rect ScrollRect
		{
			get
			{
				// Visible area is the full width and the screen height less 350 scaled units; for
				// a 1080-pixel screen with ScreenCoef 1 that is 1080 - 350 = 730.
				return new Rect(0f, 0f, Screen.width, (float)Screen.height - 350f * config.ScreenCoef);
			}
		}

		/// <summary>
		/// Indexes the whole pool, so disabled frames past the current item count are still
		/// reachable here.
		/// </summary>
		public override GuiElement GetFrame(int index)
		{
			return shopFrames[index];
		}

		public override int GetFramesCount()
		{
			return shopFrames.Count;
		}

		/// <summary>
		/// Each Show restarts selection, group refresh, bag, filters and items from scratch, then
		/// asks the server for fresh data.
		/// </summary>
		public override void Show()
		{
			selectStartButton = true;
			// On the web build the friend list comes from the social network and arrives in
			// OnFriendsRequest; elsewhere the group request uses the friends already held.
			if (config.Platform == TargetPlatform.Web)
			{
				ISocialNetwork social = SocialNetworkManager.Instance.GetSocial();
				social.GetGroupFriends(string.Empty);
			}
			else
			{
				RefreshFriendsList();
			}
			if (formManager.GameType == GameType.GuildMode)
			{
				networkManager.Lobby.SendGuildWarGameEnterTry();
			}
			// The local player's frame is built once and kept across Show calls; later calls only
			// mark it as the local player again.
			if (frames[0] == null && team[0] != null)
			{
				SocialTeamFrame socialTeamFrame = new SocialTeamFrame(formManager, localizationManager, playerData);
				socialTeamFrame.SetItemFrame(team[0].Transform);
				socialTeamFrame.IsMyPerson = true;
				socialTeamFrame.OnPlayButtonClick += delegate
				{
					if (formManager != null)
					{
						formManager.SearchForGroup();
					}
				};
				socialTeamFrame.Enable();
				frames[0] = socialTeamFrame;
			}
			else if (frames[0] != null)
			{
				frames[0].IsMyPerson = true;
			}
			updateTime = -1f;
			bagPanel.gameObject.SetActive(true);
			// Hides all four bag slots until the bag-icon answer fills them.
			for (int i = 0; i < bagItems.Length; i++)
			{
				UpdateBagItem(i, -1, -1);
			}
			base.Show();
			LobbyRpcListener lobby = networkManager.Lobby;
			if (lobby != null)
			{
				// Subscribed before the request is sent, and the handler unsubscribes itself, so
				// each request is handled once.
				lobby.OnBagItemsIconResponse += OnBagItemsIcon;
				lobby.BagItemsIconRequest();
				lobby.OnShopFilterAnswer += ShopFilterAnswer;
				lobby.SendShopFilterRequest();
			}
			if (formManager != null)
			{
				// Snapshot of the player's money for the affordability checks; ChangeMoney keeps
				// it current afterwards.
				tempPlayerDiamonds = formManager.Gem;
				tempPlayerGold = formManager.Gold;
			}
			currentFilterId = 1;
			UpdateFilterToggles();
			// Items are requested for filter 1 here, and AddFrames drops the answer if the user
			// has switched tabs before it arrives.
			GetShopItems();
			UpdateFullInfo();
		}

		/// <summary>
		/// Marks the player not ready and leaves the friend group on the server before the base
		/// class hides the form.
		/// </summary>
		public override void Hide()
		{
			networkManager.Lobby.SendSetFriendGroupReadyStatus(false, formManager.GameType);
			networkManager.Lobby.SendLeaveFriendGroup();
			updateTime = -1f;
			base.Hide();
		}

		/// <summary>
		/// Unsubscribes at once, so only the first answer after each request is handled.
		/// </summary>
		private void ShopFilterAnswer(List<FilterInfo> filters)
		{
			LobbyRpcListener lobby = networkManager.Lobby;
			lobby.OnShopFilterAnswer -= ShopFilterAnswer;
			if (FilterPanel != null)
			{
				int num = 0;
				int num2 = 0;
				// num walks every filter received, while num2 counts only the visible ones and
				// serves as the index into the tab pool.
				for (num = 0; num < filters.Count; num++)
				{
					if (filters[num].Hidden || filters[num].FilterType != currentFilterType)
					{
						continue;
					}
					FilterButtonFrame filterButtonFrame = null;
					if (num2 < filterFrames.Count)
					{
						filterButtonFrame = filterFrames[num2];
						filterButtonFrame.SetData(filters[num].Id);
						// FilterChanged is detached while isOn is set and attached again after, so
						// a ValueChange raised by the assignment does not reach it.
						filterButtonFrame.ValueChange -= FilterChanged;
						// This compares filters[num].Id with the selected id. UpdateFilterToggles,
						// called from Show and UpdateFullInfo, sets the toggles again by Id.
						if (filters[num].Id == currentFilterId)
						{
							filterButtonFrame.Toggle.isOn = true;
						}
						else
						{
							filterButtonFrame.Toggle.isOn = false;
						}
						filterButtonFrame.ValueChange += FilterChanged;
						filterButtonFrame.Enable();
					}
					else
					{
						filterButtonFrame = new FilterButtonFrame(formManager, localizationManager);
						filterButtonFrame.SetItemFrame(FilterPanel.Transform);
						filterButtonFrame.SetData(filters[num].Id);
						// New tabs join the shared ToggleGroup; reused tabs keep the group they
						// already have.
						filterButtonFrame.ToggleGroup = ToggleGroup;
						if (filters[num].Id == currentFilterId)
						{
							filterButtonFrame.Toggle.isOn = true;
						}
						else
						{
							filterButtonFrame.Toggle.isOn = false;
						}
						filterButtonFrame.ValueChange += FilterChanged;
						filterButtonFrame.Enable();
						filterFrames.Add(filterButtonFrame);
					}
					num2++;
					// A tab that already has a sign keeps it when the value matches, and has it
					// replaced otherwise; a tab with Sign 0 loses any sign it had.
					if (filters[num].Sign != 0)
					{
						BaseSignFrame baseSignFrame = Utils.FindSign(signFrames, filterButtonFrame.SignGui);
						if (baseSignFrame != null)
						{
							baseSignFrame = Utils.FindSign(signFrames, filterButtonFrame.SignGui, filters[num].Sign);
							if (baseSignFrame == null)
							{
								Utils.DestroySign(signFrames, filterButtonFrame.SignGui, false);
								Utils.CreateSign(signFrames, filterButtonFrame.SignGui, filters[num].Sign, formManager);
							}
						}
						else
						{
							Utils.CreateSign(signFrames, filterButtonFrame.SignGui, filters[num].Sign, formManager);
						}
					}
					else
					{
						Utils.DestroySign(signFrames, filterButtonFrame.SignGui, false);
					}
				}
				// Tabs past the visible count stay pooled but disabled, ready to be reused by a
				// later answer.
				for (int i = num2; i < filterFrames.Count; i++)
				{
					filterFrames[i].Disable();
				}
			}
			UpdateFilterPanelSize();
		}

		/// <summary>
		/// Widens the tab strip to fit every child of the panel, disabled tabs included; with
		/// padding 10 and 10, cell width 100, spacing 5 and 3 children the width is 20 + 300 + 10 =
		/// 330.
		/// </summary>
		public void UpdateFilterPanelSize()
		{
			if (FilterPanel == null || FilterGrid == null)
			{
				return;
			}
			int childCount = FilterPanel.Transform.childCount;
			float num = (float)(FilterGrid.padding.left + FilterGrid.padding.right);
			num += FilterGrid.cellSize.x * (float)childCount + FilterGrid.spacing.x * (float)(childCount - 1);
			FilterPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(num, FilterPanel.GetComponent<RectTransform>().sizeDelta.y);
		}

		/// <summary>
		/// Removes the clicked tab's sign before switching filters and requesting that filter's
		/// items.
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

		/// <summary>
		/// Sends the item request for the selected filter with the configured payment point and
		/// currency; the answer comes back through AddFrames.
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
		/// Sets each tab's toggle to match currentFilterId, with FilterChanged and the ToggleGroup
		/// detached during the assignment so the group does not react to each one.
		/// </summary>
		public void UpdateFilterToggles()
		{
			for (int i = 0; i < filterFrames.Count; i++)
			{
				filterFrames[i].ValueChange -= FilterChanged;
				filterFrames[i].ToggleGroup = null;
				if (filterFrames[i].Id == currentFilterId)
				{
					filterFrames[i].Toggle.isOn = true;
				}
				else
				{
					filterFrames[i].Toggle.isOn = false;
				}
				filterFrames[i].ToggleGroup = ToggleGroup;
				filterFrames[i].ValueChange += FilterChanged;
			}
		}

		private void DestroyFilterFrames()
		{
			for (int i = 0; i < filterFrames.Count; i++)
			{
				filterFrames[i].Dispose();
			}
			filterFrames.Clear();
		}

		private void DestroyItemFrames()
		{
			for (int i = 0; i < shopFrames.Count; i++)
			{
				shopFrames[i].Dispose();
			}
			shopFrames.Clear();
		}

		private void DestroyAllSignFrames()
		{
			for (int i = 0; i < signFrames.Count; i++)
			{
				signFrames[i].Dispose();
			}
			signFrames.Clear();
		}

		/// <summary>
		/// Drops answers for another character, for a filter no longer selected or while the form
		/// is closed, so a late answer cannot overwrite the current tab.
		/// </summary>
		public void AddFrames(List<ShopItem> items, int personId, int filterId)
		{
			if (playerData.LoginInfo.SelectedPersonType != personId || filterId != currentFilterId || !IsOpen)
			{
				return;
			}
			ShopItem[] array = items.ToArray();
			Array.Sort(array, shopItemPlaceComparer);
			// Filter id 10 shows the sale panel above the grid; with a 120-unit panel the grid's
			// top padding becomes 40 + 120 = 160.
			if (filterId == 10)
			{
				int num = 40;
				if (InfoSalePanel != null)
				{
					num += (int)InfoSalePanel.GetComponent<RectTransform>().sizeDelta.y;
				}
				if (Grid != null)
				{
					Grid.padding.top = num;
				}
				float num2 = 0f;
				if (array.Length > 0)
				{
					// The sale timer follows the first item after sorting, or 0 when the list is
					// empty.
					num2 = array[0].TimerSec;
				}
				if (InfoSalePanel != null)
				{
					InfoSalePanel.gameObject.SetActive(true);
				}
				if (infoSaleHelper != null)
				{
					infoSaleHelper.StartTimer(num2);
				}
			}
			else
			{
				if (Grid != null)
				{
					Grid.padding.top = 20;
				}
				if (InfoSalePanel != null)
				{
					InfoSalePanel.gameObject.SetActive(false);
				}
				if (infoSaleHelper != null)
				{
					infoSaleHelper.StopTimer();
				}
			}
			if (Panel != null && formManager != null)
			{
				int num3 = 0;
				for (num3 = 0; num3 < array.Length; num3++)
				{
					// Premium discount applies to every item type except gold packs, diamond packs
					// and premium itself, which keep factor 1.
					float num4 = 1f;
					if (array[num3].Type != "GoldPack" && array[num3].Type != "DiamondPack" && array[num3].Type != "Premium")
					{
						num4 = formManager.PremiumDiscount;
					}
					if (num3 < shopFrames.Count)
					{
						shopFrames[num3].ValueChange -= OnTakeItem;
						shopFrames[num3].Data = array[num3];
						bool flag = true;
						// Diamond price wins over gold price; premium players compare the
						// discounted price, so price 100 at factor 0.8 fits in 90 diamonds, while
						// others compare the full price.
						if (array[num3].DiamondPrice > 0)
						{
							flag = ((formManager.IsPremium && (float)array[num3].DiamondPrice * num4 <= (float)tempPlayerDiamonds) || (!formManager.IsPremium && array[num3].DiamondPrice <= tempPlayerDiamonds));
						}
						else if (array[num3].GoldPrice > 0)
						{
							flag = ((formManager.IsPremium && (float)array[num3].GoldPrice * num4 <= (float)tempPlayerGold) || (!formManager.IsPremium && array[num3].GoldPrice <= tempPlayerGold));
						}
						else
						{
							flag = true;
						}
						// A rank lock disables the item, but an available weapon turns it back on,
						// so the weapon check has the last word.
						if (!shopFrames[num3].IsAvailableByRank())
						{
							flag = false;
						}
						if (shopFrames[num3].IsWeaponAvailable())
						{
							flag = true;
						}
						shopFrames[num3].Active = flag;
						// Unlimited items and items with no price show as free or unlimited
						// instead of a price.
						if (array[num3].DiamondPrice > 0 && !array[num3].IsUnlimited)
						{
							shopFrames[num3].SetDiamondPrice();
						}
						else if (array[num3].GoldPrice > 0 && !array[num3].IsUnlimited)
						{
							shopFrames[num3].SetGoldPrice();
						}
						else
						{
							shopFrames[num3].SetFreeOrUnlimited();
						}
						// ToggleId values outside the ItemToggles array leave the frame's toggle
						// group unchanged.
						if (ItemToggles.Length > array[num3].ToggleId)
						{
							shopFrames[num3].ToggleGroup = ItemToggles[array[num3].ToggleId];
						}
						shopFrames[num3].ValueChange += OnTakeItem;
						shopFrames[num3].Enable();
					}
					else
					{
						// New frames also get the buy and discount-end handlers; reused frames
						// already have them from when they were made.
						ShopItemFrame shopItemFrame = new ShopItemFrame(formManager, localizationManager, playerData, null);
						shopItemFrame.SetItemFrame(Panel.Transform);
						shopItemFrame.Data = array[num3];
						bool flag2 = true;
						if (array[num3].DiamondPrice > 0)
						{
							flag2 = ((formManager.IsPremium && (float)array[num3].DiamondPrice * num4 <= (float)tempPlayerDiamonds) || (!formManager.IsPremium && array[num3].DiamondPrice <= tempPlayerDiamonds));
						}
						else if (array[num3].GoldPrice > 0)
						{
							flag2 = ((formManager.IsPremium && (float)array[num3].GoldPrice * num4 <= (float)tempPlayerGold) || (!formManager.IsPremium && array[num3].GoldPrice <= tempPlayerGold));
						}
						else
						{
							flag2 = true;
						}
						if (!shopItemFrame.IsAvailableByRank())
						{
							flag2 = false;
						}
						if (shopItemFrame.IsWeaponAvailable())
						{
							flag2 = true;
						}
						shopItemFrame.Active = flag2;
						if (array[num3].DiamondPrice > 0 && !array[num3].IsUnlimited)
						{
							shopItemFrame.SetDiamondPrice();
						}
						else if (array[num3].GoldPrice > 0 && !array[num3].IsUnlimited)
						{
							shopItemFrame.SetGoldPrice();
						}
						else
						{
							shopItemFrame.SetFreeOrUnlimited();
						}
						shopItemFrame.OnBuy += OnBuyItem;
						shopItemFrame.OnDiscountFinish += OnDiscountFinish;
						if (ItemToggles.Length > array[num3].ToggleId)
						{
							shopItemFrame.ToggleGroup = ItemToggles[array[num3].ToggleId];
						}
						shopItemFrame.ValueChange += OnTakeItem;
						shopItemFrame.Enable();
						shopFrames.Add(shopItemFrame);
					}
				}
				// Signs are rebuilt for every frame in use: any old one is removed first, then one
				// is made if the item's Sign is non-zero.
				for (int i = 0; i < num3; i++)
				{
					ShopItemFrame shopItemFrame2 = shopFrames[i];
					if (shopItemFrame2 == null)
					{
						continue;
					}
					Utils.DestroySign(signFrames, shopItemFrame2.SignGui, false);
					if (shopItemFrame2.Data.Sign != 0)
					{
						Utils.CreateSign(signFrames, shopItemFrame2.SignGui, shopItemFrame2.Data.Sign, formManager);
					}
				}
				// Pooled frames beyond this answer's item count are disabled rather than
				// destroyed.
				for (int j = num3; j < shopFrames.Count; j++)
				{
					shopFrames[j].Disable();
				}
				if (filterChanged)
				{
					PanelBase.Transform.localPosition = PanelOriginalPosition;
					UpdatePanelSize();
					filterChanged = false;
				}
			}
			// The scroll hint plays once per filter, tracked in settings under 1 + filterId and
			// saved to the server; it is skipped after a purchase.
			if (skipNextLittleScroll)
			{
				skipNextLittleScroll = false;
			}
			else if (config.Settings.Ready && !config.Settings.GetLittleScroll(1 + filterId))
			{
				config.Settings.SetLittleScroll(1 + filterId, true);
				if (networkManager != null)
				{
					networkManager.SaveSettings();
				}
				LittleScrollPanel.StartLittleScroll(Root);
			}
		}

		/// <summary>
		/// Sizes the grid to its active children only; with 6 children, 2 inactive, padding 20 and
		/// 20, cell height 150 and spacing 10, the height is 40 + 600 + 30 = 670.
		/// </summary>
		public void UpdatePanelSize()
		{
			if (Panel == null || Grid == null)
			{
				return;
			}
			int childCount = Panel.Transform.childCount;
			int num = 0;
			for (int i = 0; i < childCount; i++)
			{
				if (!Panel.Transform.GetChild(i).gameObject.activeSelf)
				{
					num++;
				}
			}
			childCount -= num;
			float num2 = (float)(Grid.padding.top + Grid.padding.bottom);
			// With no active children the spacing term is negative, giving padding minus one
			// spacing.
			num2 += Grid.cellSize.y * (float)childCount + Grid.spacing.y * (float)(childCount - 1);
			Panel.GetComponent<RectTransform>().sizeDelta = new Vector2(Panel.GetComponent<RectTransform>().sizeDelta.x, num2);
			// PanelBase gets the same size so the scroll content matches the grid.
			PanelBase.GetComponent<RectTransform>().sizeDelta = Panel.GetComponent<RectTransform>().sizeDelta;
		}

		/// <summary>
		/// Always sends the take request; for an accessory it also updates the local data so the
		/// lobby figure changes at once.
		/// </summary>
		private void OnTakeItem(int id, bool isAccessory, bool isWeapon)
		{
			formManager.PlaySound("btn_click");
			networkManager.Lobby.OnItemTakeRequest(id);
			if (isAccessory)
			{
				if (playerData != null)
				{
					// The selected character gets the new head item, and any other character
					// wearing the same id is cleared to -1, so for id 7 worn by another character
					// that one becomes -1.
					foreach (PersonType key in playerData.LoginInfo.persons.Keys)
					{
						if (playerData.LoginInfo.SelectedPersonType == (int)key)
						{
							playerData.LoginInfo.persons[(PersonType)playerData.LoginInfo.SelectedPersonType].HeadId = id;
						}
						else if (playerData.LoginInfo.persons[key].HeadId == id)
						{
							playerData.LoginInfo.persons[key].HeadId = -1;
						}
					}
				}
				entityManager.Hero.RpgData.AccessoryId = id;
				UpdateLobbyPerson();
			}
		}

		/// <summary>
		/// After the server confirms a take, the bag strip is requested again while the form is
		/// open.
		/// </summary>
		private void OnTakeItemResponse()
		{
			if (IsOpen)
			{
				networkManager.Lobby.OnBagItemsIconResponse += OnBagItemsIcon;
				networkManager.Lobby.BagItemsIconRequest();
			}
		}

		private void OnDiscountFinish()
		{
			UpdateFullInfo();
		}

		/// <summary>
		/// Refreshes the money snapshot and the tab states, then requests the items again.
		/// </summary>
		private void UpdateFullInfo()
		{
			if (Type == FormType.Shop)
			{
				LobbyRpcListener lobby = networkManager.Lobby;
				lobby.OnShopFilterAnswer += ShopFilterAnswer;
				lobby.SendShopFilterRequest();
			}
			tempPlayerDiamonds = formManager.Gem;
			tempPlayerGold = formManager.Gold;
			UpdateFilterToggles();
			GetShopItems();
		}

		/// <summary>
		/// Returns the first tab frame with the given id, skipping null entries, or null when none
		/// matches.
		/// </summary>
		private FilterButtonFrame FindFilter(int id)
		{
			for (int i = 0; i < filterFrames.Count; i++)
			{
				FilterButtonFrame filterButtonFrame = filterFrames[i];
				if (filterButtonFrame == null)
				{
					continue;
				}
				if (filterButtonFrame.Id == id)
				{
					return filterButtonFrame;
				}
			}
			return null;
		}

		/// <summary>
		/// Clears the sign on the current tab and on the bought item, then waits for a single
		/// purchase answer.
		/// </summary>
		private void OnBuyItem(int id, bool isGold, GuiControl sign, bool isUpgradeAvailable)
		{
			FilterButtonFrame filterButtonFrame = FindFilter(currentFilterId);
			if (filterButtonFrame != null)
			{
				Utils.DestroySign(signFrames, filterButtonFrame.SignGui, true);
			}
			Utils.DestroySign(signFrames, sign, false);
			networkManager.Lobby.OnBuyItemAnswer += OnBuyItemAnswer;
			networkManager.Lobby.OnBuyItemRequest(id, isGold);
		}

		/// <summary>
		/// Error code 0 is success: the item list and bag are requested again, and the scroll hint
		/// is skipped for the refreshed list.
		/// </summary>
		private void OnBuyItemAnswer(int errorCode, int itemId)
		{
			networkManager.Lobby.OnBuyItemAnswer -= OnBuyItemAnswer;
			if (errorCode == 0)
			{
				formManager.PlaySound("buy");
				skipNextLittleScroll = true;
				GetShopItems();
				networkManager.Lobby.OnBagItemsIconResponse += OnBagItemsIcon;
				networkManager.Lobby.BagItemsIconRequest();
			}
			else
			{
				formManager.PlaySound("wrong_click");
				int num = -1;
				int num2 = -1;
				// Looks up the failed item's prices among the pooled frames, the last match
				// winning; both stay -1 when the item is not found.
				for (int i = 0; i < shopFrames.Count; i++)
				{
					if (shopFrames[i].Data.ItemId == itemId)
					{
						num = shopFrames[i].Data.DiamondPrice;
						num2 = shopFrames[i].Data.GoldPrice;
					}
				}
				// A gold price above zero tells OnBuyError the purchase was in gold.
				formManager.OnBuyError(errorCode, false, num2 > 0, num2, num, false);
			}
		}

		/// <summary>
		/// Fills bag slots from index 0 with only the categories present, so with no primary ammo
		/// the secondary ammo takes slot 0; slots after the last filled one keep their earlier
		/// content.
		/// </summary>
		private void OnBagItemsIcon(BagIcons bagIcons)
		{
			networkManager.Lobby.OnBagItemsIconResponse -= OnBagItemsIcon;
			if (IsOpen)
			{
				int num = 0;
				if (bagIcons.PrimaryAmmoId >= 0)
				{
					UpdateBagItem(num++, bagIcons.PrimaryAmmoId, bagIcons.PrimaryAmmoCount);
				}
				if (bagIcons.SecondaryAmmoId >= 0)
				{
					UpdateBagItem(num++, bagIcons.SecondaryAmmoId, bagIcons.SecondaryAmmoCount);
				}
				if (bagIcons.HealthPotionId >= 0)
				{
					UpdateBagItem(num++, bagIcons.HealthPotionId, bagIcons.HealthPotionCount);
				}
				if (bagIcons.EnergyPotionId >= 0)
				{
					UpdateBagItem(num++, bagIcons.EnergyPotionId, bagIcons.EnergyPotionCount);
				}
			}
		}

		/// <summary>
		/// A negative itemId hides the slot; a negative count hides the count circle and text, and
		/// a count of 0 sets the Animator's Empty flag.
		/// </summary>
		private void UpdateBagItem(int index, int itemId, int count)
		{
			if (!(bagItems[index] != null))
			{
				return;
			}
			if (itemId < 0)
			{
				bagItems[index].gameObject.SetActive(false);
				return;
			}
			bagItems[index].gameObject.SetActive(true);
			Image component = bagItems[index].GetComponent<Image>();
			if (component != null)
			{
				// The icon image is shown only when the form manager finds an icon for the item.
				if (formManager.UpdateItemIcon(component, itemId))
				{
					component.enabled = true;
				}
				else
				{
					component.enabled = false;
				}
			}
			GuiControl guiControl = bagItems[index].Find("circle");
			GuiControl guiControl2 = bagItems[index].Find("text");
			Animator component2 = bagItems[index].GetComponent<Animator>();
			if (count < 0)
			{
				if (guiControl != null)
				{
					guiControl.gameObject.SetActive(false);
				}
				if (guiControl2 != null)
				{
					guiControl2.gameObject.SetActive(false);
				}
				return;
			}
			if (guiControl != null)
			{
				guiControl.gameObject.SetActive(true);
			}
			if (guiControl2 != null)
			{
				guiControl2.gameObject.SetActive(true);
				Text component3 = guiControl2.GetComponent<Text>();
				if (component3 != null)
				{
					component3.text = count.ToString();
				}
			}
			if (component2 != null)
			{
				component2.SetBool("Empty", count == 0);
			}
		}

		/// <summary>
		/// Kept so later affordability checks in AddFrames use the current balance without another
		/// request.
		/// </summary>
		private void ChangeMoney(int gold, int diamonds)
		{
			tempPlayerGold = gold;
			tempPlayerDiamonds = diamonds;
		}

		/// <summary>
		/// Detaches the social, update, lobby and money handlers and disposes the member frames
		/// before the base class cleans up.
		/// </summary>
		public override void Dispose()
		{
			ISocialNetwork social = SocialNetworkManager.Instance.GetSocial();
			social.OnFriendListReceived -= OnFriendsRequest;
			if (RootControl != null)
			{
				RootControl.OnUpdate -= OnUpdate;
			}
			networkManager.Lobby.OnFriendGroupInfo -= OnFriendGroupInfo;
			networkManager.Lobby.OnFriendGroupInfoChange -= OnFriendGroupInfoChange;
			networkManager.Lobby.OnFriendGroupReadyStatus -= OnFriendGroupReadyStatus;
			networkManager.Lobby.OnBagItemsIconResponse -= OnBagItemsIcon;
			networkManager.Lobby.OnTakeItemResponse -= OnTakeItemResponse;
			for (int i = 0; i < frames.Length; i++)
			{
				if (frames[i] != null)
				{
					frames[i].OnPlayButtonClick -= formManager.SearchForGroup;
					frames[i].Dispose();
				}
			}
			bagPanel = null;
			for (int j = 0; j < bagItems.Length; j++)
			{
				bagItems[j] = null;
			}
			formManager.OnChangeMoney -= ChangeMoney;
			base.Dispose();
		}

		/// <summary>
		/// Slot 0 stays the local player; other members fill slots 1 onward in list order, and
		/// slots left over are disabled and their places hidden.
		/// </summary>
		private void OnFriendGroupReadyStatus(PersonsGroupInfo pgi, bool needRefresh)
		{
			if (IsOpen)
			{
				// The form manager's member id list is rebuilt from this answer only while the
				// form is open.
				formManager.groupMembersIds.Clear();
			}
			int num = 0;
			int i = 1;
			for (num = 0; num < pgi.personList.Count; num++)
			{
				if (pgi.personList[num].loginId != playerData.LoginId)
				{
					if (frames[i] == null)
					{
						SocialTeamFrame socialTeamFrame = new SocialTeamFrame(formManager, localizationManager, playerData);
						socialTeamFrame.SetItemFrame(team[i].Transform);
						socialTeamFrame.IsMyPerson = false;
						socialTeamFrame.Data = pgi.personList[num];
						socialTeamFrame.OnPlayButtonClick += delegate
						{
							if (formManager != null)
							{
								formManager.SearchForGroup();
							}
						};
						socialTeamFrame.Enable();
						frames[i] = socialTeamFrame;
					}
					else
					{
						frames[i].IsMyPerson = false;
						frames[i].Data = pgi.personList[num];
						frames[i].Enable();
					}
					if (places[i] != null)
					{
						places[i].gameObject.SetActive(true);
					}
					i++;
					if (IsOpen)
					{
						formManager.groupMembersIds.Add(pgi.personList[num].loginId);
					}
				}
				else if (!pgi.personList[num].bReady && frames[0] != null)
				{
					frames[0].IsMyPerson = true;
					frames[0].UpdateRating(playerData.GetRating((PersonType)playerData.LoginInfo.SelectedPersonType));
				}
			}
			// i ends as one plus the number of other members, so two other members give a group
			// count of 3.
			groupCount = i;
			for (int j = i; j < frames.Length; j++)
			{
				if (frames[j] != null)
				{
					frames[j].Disable();
				}
				if (places[j] != null)
				{
					places[j].gameObject.SetActive(false);
				}
			}
			if (needRefresh)
			{
				RefreshFriendsList();
			}
			// Only the first group status after Show moves selection to the play button.
			if (IsOpen && selectStartButton)
			{
				SelectDefaultGuiControl();
				selectStartButton = false;
			}
		}

		/// <summary>
		/// Sends the friends' login names to the server, tagged with PrefabName so only this form's
		/// answer is accepted.
		/// </summary>
		private void OnFriendsRequest(FriendCallback callback, List<SocialFriendInfo> friends)
		{
			if (!IsOpen)
			{
				return;
			}
			if (friends != null)
			{
				// The new list replaces the old one; the ids and online state are filled in by
				// OnFriendLoginNameResponse.
				friendsList = friends;
				List<string> list = new List<string>();
				for (int i = 0; i < friendsList.Count; i++)
				{
					list.Add(friendsList[i].LoginName);
				}
				networkManager.Lobby.OnFriendLoginNameResponse += OnFriendLoginNameResponse;
				networkManager.Lobby.SendFriendLoginNameRequest(list.ToArray(), PrefabName);
			}
		}

		private void OnFriendLoginNameResponse(string prefix, LoginsInfoData LoginsInfo)
		{
			// Answers with another prefix belong to another form and are left subscribed for it.
			if (!IsOpen || prefix != PrefabName)
			{
				return;
			}
			if (networkManager != null)
			{
				networkManager.Lobby.OnFriendLoginNameResponse -= OnFriendLoginNameResponse;
			}
			// Copies id, level and online state from the first login whose name matches each
			// friend.
			for (int i = 0; i < friendsList.Count; i++)
			{
				for (int j = 0; j < LoginsInfo.logins.Count; j++)
				{
					if (friendsList[i].LoginName == LoginsInfo.logins[j].loginName)
					{
						friendsList[i].LoginId = LoginsInfo.logins[j].loginId;
						friendsList[i].LoginLevel = LoginsInfo.logins[j].loginLevel;
						friendsList[i].LoginOnline = LoginsInfo.logins[j].loginOnline;
						break;
					}
				}
			}
			// Entries with LoginId -1 are dropped before the ids are sent in the group request.
			friendsList.RemoveAll((SocialFriendInfo value) => value.LoginId == -1);
			List<int> list = new List<int>();
			for (int k = 0; k < friendsList.Count; k++)
			{
				list.Add(friendsList[k].LoginId);
			}
			if (networkManager != null)
			{
				if (formManager.GameType == GameType.GuildMode)
				{
					networkManager.Lobby.SendGuildGroupRequest();
				}
				else
				{
					networkManager.Lobby.SendFriendGroupInfoRequest(list);
				}
			}
			updateTime = -1f;
		}

		/// <summary>
		/// Polls every frame; the first frame after a reset starts the timer, so a reset at 10 s
		/// leads to a refresh at about 15 s.
		/// </summary>
		private void OnUpdate(object sender, EventArgs e)
		{
			if (updateTime == -1f)
			{
				updateTime = Time.time;
			}
			else if (Time.time - updateTime >= UPDATE_FREQ)
			{
				RefreshFriendsList();
				updateTime = -1f;
			}
		}

		private void RefreshFriendsList()
		{
			List<int> list = new List<int>();
			for (int i = 0; i < friendsList.Count; i++)
			{
				list.Add(friendsList[i].LoginId);
			}
			if (formManager.GameType == GameType.GuildMode)
			{
				networkManager.Lobby.SendGuildGroupRequest();
			}
			else
			{
				networkManager.Lobby.SendFriendGroupInfoRequest(list);
			}
			updateTime = -1f;
		}

		private void OnFriendGroupInfoChange(int loginId, FriendGroupInfo groupInfo)
		{
		}

		/// <summary>
		/// Combines two sources into one list: DorrenixItems become new friend entries, and Items
		/// update matching entries in friendsList by LoginId.
		/// </summary>
		private void OnFriendGroupInfo(FriendGroupInfos fgi)
		{
			if (!IsOpen)
			{
				return;
			}
			List<SocialFriendInfo> list = new List<SocialFriendInfo>();
			for (int i = 0; i < fgi.DorrenixItems.Count; i++)
			{
				bool groupAvailable = false;
				// In guild mode a person not in guild mode is always available; otherwise their
				// group size plus ours must fit, so Count 2 with groupCount 2 and a limit of 4
				// passes and Count 3 does not.
				if (formManager.GameType == GameType.GuildMode && fgi.DorrenixItems[i].GameType != GameType.GuildMode)
				{
					groupAvailable = true;
				}
				else
				{
					groupAvailable = fgi.DorrenixItems[i].Count + groupCount <= formManager.MaxGroupPersons;
				}
				SocialFriendInfo socialFriendInfo = new SocialFriendInfo(fgi.DorrenixItems[i]);
				socialFriendInfo.GroupAvailable = groupAvailable;
				socialFriendInfo.LoginRating = fgi.DorrenixItems[i].Rating;
				socialFriendInfo.LoginOnline = true;
				list.Add(socialFriendInfo);
			}
			for (int j = 0; j < fgi.Items.Count; j++)
			{
				for (int k = 0; k < friendsList.Count; k++)
				{
					if (fgi.Items[j].LoginId == friendsList[k].LoginId)
					{
						bool groupAvailable2 = false;
						// Reads the game type of the Items entry being walked.
						if (formManager.GameType == GameType.GuildMode && fgi.Items[j].GameType != GameType.GuildMode)
						{
							groupAvailable2 = true;
						}
						else
						{
							groupAvailable2 = (fgi.Items[j].Count + groupCount <= formManager.MaxGroupPersons);
						}
						// The friendsList entry is updated in place and the same object is added
						// to the combined list.
						friendsList[k].GroupId = fgi.Items[j].GroupId;
						friendsList[k].GroupCount = fgi.Items[j].Count;
						friendsList[k].IsLobby = fgi.Items[j].IsLobby;
						friendsList[k].GroupStatus = fgi.Items[j].Status;
						friendsList[k].GroupAvailable = groupAvailable2;
						friendsList[k].LoginOnline = true;
						list.Add(friendsList[k]);
						break;
					}
				}
			}
			AddFriends(list);
		}

		public void AddFriends(List<SocialFriendInfo> friends)
		{
		}
	}
