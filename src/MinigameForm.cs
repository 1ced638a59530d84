/*
 * Runs a nine-slot prize minigame in the lobby, where the server decides each prize and the player
 * spends medals to open slots, buys more medals or uses a like. Show resets local state,
 * subscribes to lobby network events and asks for the current info with -1. OnMinigameInfo stores
 * the answer in the slot array and the price fields and clears waitingResponse. The per-frame
 * Update state machine polls that flag and its timers, then calls UpdateInfo to redraw the slots,
 * the buttons and the top form's medal counter. Hide destroys the slot birds, removes the slot
 * listeners, reports the finish once and unsubscribes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Implements IElementSelector so that each SlotGuiHelper can pass its slot index back to Select.
/// </summary>
class MinigameForm : PersonGuiForm, IElementSelector {
	ILogger logger;

	public MinigameForm(FormManager formManager, ILogger logger, NetworkManager networkManager, EntityManager entityManager,
	                       AppConfig config, Profiler profiler, PlayerPersistentData playerData)
		: base(formManager, networkManager, entityManager, config, profiler, playerData) {

		this.logger = logger;
	}

	/// <summary>
	/// Returns the first slot's button object, or null when there are no helpers or the first slot
	/// has no button or Button component.
	/// </summary>
	protected override GameObject GetDefaultGuiControl() {
		if(helpers.Length > 0 && helpers[0].button != null) {
			Button but = helpers[0].button.GetComponent<Button>();
			if(but != null) {
				return but.gameObject;
			}
		}
		return null;
	}

	public override GuiSceneType Scene {
		get { return GuiSceneType.Lobby; }
	}

	public override FormType Type {
		get { return FormType.Minigame; }
	}

	public override string PrefabName {
		get { return "MinigameForm"; }
	}

	/// <summary>
	/// Start waits for the first answer; WaitResponse follows a slot pick; WaitResponseBuyLike
	/// follows a buy or like and is capped by BuyTimeLimit; WaitAnimationTime holds for
	/// AnimationTime before redrawing; WaitFinish holds for FinishTime before going back.
	/// </summary>
	private enum MinigameState
	{
		None = 0,
		Start,
		WaitResponseBuyLike,
		WaitInput,
		WaitResponse,
		WaitAnimationTime,
		WaitFinish
	}

	/// <summary>
	/// Prize of one slot as reported by the server; the default value is a closed slot with count
	/// 0.
	/// </summary>
	struct SlotInfo
	{
		public ItemType type;
		public bool opened;
		public int itemId;
		public int count;
	}

	/// <summary>
	/// Holds the controls of one slot and forwards its button click to the selector with the slot
	/// index.
	/// </summary>
	private class SlotGuiHelper {
		public GuiControl button;
		public GuiControl openPrizeObj;
		public GuiControl image;
		public Text prizeCount;
		public EntityLoader birdLoader;

		public int index;
		public IElementSelector selector;

		public SlotGuiHelper() {
		}

		/// <summary>
		/// Called on every Show; Hide removes all listeners from the slot buttons, so a listener is
		/// not added twice.
		/// </summary>
		public void SetupFunc(Button but) {
			but.onClick.AddListener(Select);
		}

		public void Select() {
			if(selector != null) {
				selector.Select(index);
			}
		}
	}

	/// <summary>
	/// Seconds after a buy or like click before the form returns to input even with no answer.
	/// </summary>
	private const float BuyTimeLimit = 4.0f;
	private const int slotsCount = 9;

	/// <summary>
	/// Built once in InitControls, with null entries for slot objects that were not found.
	/// </summary>
	private SlotGuiHelper[] helpers;
	/// <summary>
	/// Recreated on every Show, so all slots start closed.
	/// </summary>
	private SlotInfo[] slots;

	private MinigameState State = MinigameState.None;
	/// <summary>
	/// -1 means no slot pick is pending; a server answer counts as a reveal only when its opened
	/// index equals this value.
	/// </summary>
	private int lastSelected = -1;
	/// <summary>
	/// Set true before each request and cleared by OnMinigameInfo; Update polls it to leave the
	/// waiting states.
	/// </summary>
	private bool waitingResponse = false;
	/// <summary>
	/// Time.time of the last pick, buy or like, or of the moment all slots were found open.
	/// </summary>
	private float startAnimation;

	private const float AnimationTime = 1.0f;
	private const float FinishTime = 3.0f;

	/// <summary>
	/// Copied from the first answer, so the like button stays visible, though not clickable, after
	/// the like has been used.
	/// </summary>
	private bool canLikeAtStart = false;
	private bool canLikeCurrent = false;
	/// <summary>
	/// Stays -1 when the server gives neither a gold nor a gem price; which currency it is in is
	/// recorded only by which icon is enabled.
	/// </summary>
	private int medalPrice = -1;
	private int currentMedalCount = 0;
	/// <summary>
	/// Set when a buy or like raised the medal count; UpdateInfo consumes it once to flash the top
	/// form.
	/// </summary>
	private bool needMedalFlash = false;
	private int medalItemId = -1;
	/// <summary>
	/// Set only by the to-menu button; CanClose reports it.
	/// </summary>
	private bool canClose = false;
	/// <summary>
	/// Makes Hide send SendMinigameFinished once per Show.
	/// </summary>
	private bool wasStarted = false;

	#region GUI

	GuiControl buyButton;
	GuiControl likeButton;
    GuiControl toMenuButton;
    Text likeMessage;
	Text buyText;
	Image medalImage;
	Text buy2Text;
	Image emeraldsSymbol;
	GuiControl textPanel;
    Image GoldIcon;
    Image GemIcon;

    /// <summary>
    /// Horizontal gap between the parts of the buy label, used by updateBuyMessage.
    /// </summary>
    private const int stepElement = 30;

	/// <summary>
	/// Skips control lookup when the base Init left no root or root control.
	/// </summary>
	public override void Init(GameObject sceneRoot) {
		base.Init(sceneRoot);

		if(Root == null || RootControl == null) {
			return;
		}

		InitControls();
	}

	/// <summary>
	/// Looks up controls by name and leaves any missing one null. The buy, like and to-menu buttons
	/// start hidden, because UpdateInfo decides their visibility.
	/// </summary>
	public void InitControls() {
		// ищем кнопку "ВЕРНУТЬ ЭЛЕМЕНТ"
		buyButton = RootControl.Find("BuyDORRENIXButton");
		if(buyButton != null) {
			buyButton.gameObject.SetActive(false);
			Button but = buyButton.GetComponent<Button>();
			if(but != null) {
				but.onClick.AddListener(OnBuyClick);
			}

            // The currency icons are looked up only when the buy button exists, and both start
            // disabled until OnMinigameInfo receives a price.
            GuiControl goldIcon = RootControl.Find("GoldIcon");
            if (goldIcon != null)
            {
                GoldIcon = goldIcon.GetComponent<Image>();
            }
            GuiControl gemIcon = RootControl.Find("GemIcon");
            if (gemIcon != null)
            {
                GemIcon = gemIcon.GetComponent<Image>();
            }
            if (GoldIcon != null)
            {
                GoldIcon.enabled = false;
            }
            if (GemIcon != null)
            {
                GemIcon.enabled = false;
            }

            // The text panel's children are the parts of the buy label, later laid out in a row by
            // updateBuyMessage.
            textPanel = buyButton.Find("TextPanel");
            if(textPanel != null)
            {
                GuiControl cont = textPanel.Find("BuyText");
                if(cont != null)
                {
                    buyText = cont.GetComponent<Text>();
                }
                cont = textPanel.Find("Ball");
                if (cont != null)
                {
                    medalImage = cont.GetComponent<Image>();
                }
                cont = textPanel.Find("NowForPriceText");
                if (cont != null)
                {
                    buy2Text = cont.GetComponent<Text>();
                }
            }
		}

		// ищем кнопку "НРАВИТСЯ"
		likeButton = RootControl.Find("LikeButton");
		if(likeButton != null) {
			likeButton.gameObject.SetActive(false);
			Button but = likeButton.GetComponent<Button>();
			if(but != null) {
				but.onClick.AddListener(OnLikeClick);
			}

			GuiControl cont = likeButton.Find("Text");
			if(cont != null) {
				likeMessage = cont.GetComponent<Text>();
			}
		}

        // ищем кнопку "На главную"
        toMenuButton = RootControl.Find("ToMenu");
        if(toMenuButton != null) {
            toMenuButton.gameObject.SetActive(false);
            Button but = toMenuButton.GetComponent<Button>();
            if(but != null) {
                but.onClick.AddListener(OnToMenuClick);
            }
        }

		// ищем кнопки выбора элементов
		helpers = new SlotGuiHelper[slotsCount];
		// Slot roots are children named "0" to "8".
		for(int i = 0; i < slotsCount; i++) {
			GuiControl part = RootControl.Find(i.ToString());
			if(part != null) {
				helpers[i] = new SlotGuiHelper();
				helpers[i].index = i;
				helpers[i].selector = this;
				helpers[i].button = part.Find("redButton");
				helpers[i].image = part.Find("image");
				helpers[i].openPrizeObj = part.Find("opened");
				GuiControl cont = part.Find("rewardText");
				if(cont != null) {
					helpers[i].prizeCount = cont.GetComponent<Text>();
				}

				if(helpers[i].openPrizeObj != null) {
					helpers[i].openPrizeObj.gameObject.SetActive(false);
				}
			}
		}

		personFrame = new PersonFrame(null, entityManager, localizationManager, playerData, formManager, null);

		State = MinigameState.None;

		// Update is hooked to the root control's update event, which drives the state machine
		// every frame.
		RootControl.OnUpdate += Update;
	}

	#endregion

	/// <summary>
	/// Maps a slot to a bird instance id by adding 100, so slot 3 becomes bird 103; GetBirdSlot
	/// reverses this so OnBirdReady can find the slot.
	/// </summary>
	private int GetBirdId(int slot) {
		return slot + 100;
	}

	private int GetBirdSlot(int birdInstanceId) {
		return birdInstanceId - 100;
	}

	/// <summary>
	/// Only slots that have a prize object get a bird and a click listener here.
	/// </summary>
	public override void Show() {
		if(helpers != null) {
			for(int i = 0; i < slotsCount; i++) {
				if(helpers[i] != null && helpers[i].openPrizeObj != null) {
					helpers[i].openPrizeObj.gameObject.SetActive(false);

					if(helpers[i].button != null) {
						PersonsConfig.BirdDesc desc = entityManager.Config.GetBirdDesc("bird04");
						if(desc != null) {
							helpers[i].birdLoader = IAmmoManager.Instance.CreateLobbyBird(GetBirdId(i), desc.id, OnBirdReady);
						}
					}

					if(helpers[i].button != null) {
						Button but = helpers[i].button.GetComponent<Button>();
						if(but != null) {
							helpers[i].SetupFunc(but);
						}
					}
				}
			}
		}

		slots = new SlotInfo[slotsCount];
		State = MinigameState.Start;

		lastSelected = -1;

		// Keeps the Start state waiting until the answer to GetMinigameInfo(-1) arrives.
		waitingResponse = true;

		wasStarted = true;

		// The handlers are subscribed before the request is sent, so the answer cannot be missed.
		if(networkManager != null) {
			networkManager.Lobby.OnMinigameResponse += OnMinigameInfo;
			networkManager.Lobby.OnBuyItemAnswer += OnBuyMedalAnswer;
		}

		canLikeAtStart = false;
		canLikeCurrent = false;
		medalPrice = -1;
		medalItemId = -1;
		currentMedalCount = 0;
		needMedalFlash = false;
		canClose = false;

		// -1 asks for the current state without opening a slot.
		GetMinigameInfo(-1);

		base.Show();
	}

	/// <summary>
	/// When the loader is ready, puts the bird under its slot button, offsets it, scales it by 3.5
	/// and gives it the MinigameBirdBehaviour that Select triggers, then removes itself from the
	/// loader's event. While the loader is not ready, the handler stays subscribed.
	/// </summary>
	private void OnBirdReady(object sender, INetworkManager networkManager) {
		EntityLoader loader = sender as EntityLoader;
		if(loader == null) {
			return;
		}

		if(loader.IsReady()) {
			Entity entity = loader.Entity;
			if(entity != null && entity.RpgData != null) {
				int slot = GetBirdSlot(entity.RpgData.Id);
				loader.transform.parent = helpers[slot].button.gameObject.transform;
				loader.transform.localPosition = new Vector3(0.0f, -90.0f, -50.0f);
				entity.PushBehaviour(new MinigameBirdBehaviour());
				entity.transform.localScale = Vector3.one * 3.5f;
			}

			loader.OnViewChanged -= OnBirdReady;
		}
	}

	/// <summary>
	/// Destroys all nine bird ids, whether or not each was created.
	/// </summary>
	public override void Hide() {
		for(int i = 0; i < slotsCount; i++) {
			IAmmoManager.Instance.DestroyBird(GetBirdId(i));
		}

		if(helpers != null) {
			for(int i = 0; i < slotsCount; i++) {
				if(helpers[i].button != null) {
					Button but = helpers[i].button.gameObject.GetComponent<Button>();
					if(but != null) {
						but.onClick.RemoveAllListeners();
					}
				}
			}
		}

		State = MinigameState.None;

		if(wasStarted) {
			networkManager.Lobby.SendMinigameFinished();
			wasStarted = false;
		}

		networkManager.Lobby.OnMinigameResponse -= OnMinigameInfo;
		networkManager.Lobby.OnBuyItemAnswer -= OnBuyMedalAnswer;

		base.Hide();
	}

	/// <summary>
	/// Removes the buy and like button listeners and drops the cached control references before
	/// base disposal.
	/// </summary>
	public override void Dispose() {
		if(buyButton != null) {
			Button but = buyButton.GetComponent<Button>();
			if(but != null) {
				but.onClick.RemoveAllListeners();
			}
		}

		if(likeButton != null) {
			Button but = likeButton.GetComponent<Button>();
			if(but != null) {
				but.onClick.RemoveAllListeners();
			}
		}

		buyButton = null;
		likeButton = null;
		likeMessage = null;
		buyText = null;
		medalImage = null;
		buy2Text = null;
		emeraldsSymbol = null;
		textPanel = null;

		base.Dispose();
	}

	/// <summary>
	/// -1 only queries the state; a slot index asks the server to open that slot. Nothing is sent
	/// without a network manager.
	/// </summary>
	public void GetMinigameInfo(int selected) {
		if(networkManager != null) {
			networkManager.Lobby.MinigameGetInfo(selected);
		}
	}

	/// <summary>
	/// Ignored unless the form is waiting in Start, WaitResponse or WaitResponseBuyLike.
	/// </summary>
	private void OnMinigameInfo(int openedIndex, int itemId, int count, int gold, int diamonds,
	                       int medalCount, int medalGoldPrice, int medalGemPrice, int medalItemId, bool canLike) {
		if(State == MinigameState.Start || State == MinigameState.WaitResponse || State == MinigameState.WaitResponseBuyLike) {
			waitingResponse = false;

			// A reveal is stored only for the pending pick and only with a non-empty prize. Gold
			// wins over diamonds, and diamonds over an item, so gold 50 with diamonds 5 gives a
			// Gold slot of 50.
			if(openedIndex == lastSelected && lastSelected >= 0) {
				if((itemId > 0 && count > 0) || gold > 0 || diamonds > 0) {
					slots[lastSelected].opened = true;

					if(gold > 0) {
						slots[lastSelected].type = ItemType.Gold;
						slots[lastSelected].count = gold;
					} else if(diamonds > 0) {
						slots[lastSelected].type = ItemType.Gems;
						slots[lastSelected].count = diamonds;
					} else {
						slots[lastSelected].type = ItemType.Item;
						slots[lastSelected].itemId = itemId;
						slots[lastSelected].count = count;
                    }
                }
            }

            // Flash only when a buy or like raised the count, for example from 0 to 1.
            if(State == MinigameState.WaitResponseBuyLike && medalCount > currentMedalCount) {
                needMedalFlash = true;
            }

			currentMedalCount = medalCount;
            // A gold price other than 0 or -1 wins; otherwise a gem price; otherwise there is no
            // price and both icons are hidden. The enabled icon later picks the currency in
            // UpdateInfo and OnBuyClick.
            if (medalGoldPrice != -1 && medalGoldPrice != 0)
            {
                medalPrice = medalGoldPrice;
                if (GoldIcon != null)
                {
                    GoldIcon.enabled = true;
                }
                if (GemIcon != null)
                {
                    GemIcon.enabled = false;
                }
            }
            else if (medalGemPrice != -1 && medalGemPrice != 0)
            {
                medalPrice = medalGemPrice;
                if (GoldIcon != null)
                {
                    GoldIcon.enabled = false;
                }
                if (GemIcon != null)
                {
                    GemIcon.enabled = true;
                }
            }
            else
            {
                medalPrice = -1;
                if (GoldIcon != null)
                {
                    GoldIcon.enabled = false;
                }
                if (GemIcon != null)
                {
                    GemIcon.enabled = false;
                }
            }
			this.medalItemId = medalItemId;
			canLikeCurrent = canLike;
			// Only the first answer of a session fixes canLikeAtStart.
			if(State == MinigameState.Start) {
				canLikeAtStart = canLikeCurrent;
			}
		}
	}

	/// <summary>
	/// Ignores opened slots, clicks outside WaitInput and clicks with no medals left. After the
	/// bird's reaction it asks the server to open the slot, and startAnimation times the reveal.
	/// </summary>
	public void Select(int index) {
		if(slots[index].opened) {
			return;
		}
		if(State != MinigameState.WaitInput) {
			return;
		}

		if(currentMedalCount <= 0) {
			return;
		}

        if (formManager != null)
        {
            formManager.PlaySound("bird_click");
        }

        EntityLoader loader = helpers[index].birdLoader;
		if(loader != null) {
			if(loader.Entity != null) {
				MinigameBirdBehaviour bh = loader.Entity.FindBehaviour(BehaviourType.MinigameBird) as MinigameBirdBehaviour;
				if(bh != null) {
					bh.PointReaction();
				}
			}
		}

		State = MinigameState.WaitResponse;
		lastSelected = index;
		startAnimation = Time.time;
		waitingResponse = true;

		GetMinigameInfo(lastSelected);
	}

	/// <summary>
	/// Redraws slots and buttons from the stored state.
	/// </summary>
	private void UpdateInfo() {
		if(helpers != null && slots != null && formManager != null) {
			for(int i = 0; i < slotsCount; i++) {
				SlotInfo info = slots[i];
                // True for a slot that is marked opened but whose prize object is still inactive,
                // meaning it was revealed since the last redraw, so its "start" animation plays.
                bool wasClosed = info.opened && !helpers[i].openPrizeObj.gameObject.activeSelf;

				helpers[i].openPrizeObj.gameObject.SetActive(info.opened);
				if(info.count > 0) {
					helpers[i].prizeCount.text = string.Format("{0}", info.count);
				}

				switch(info.type) {
					case ItemType.Item:
						if(info.itemId > 0) {
							formManager.UpdateItemIcon(helpers[i].image.GetComponent<Image>(), info.itemId);
						}
						break;
					case ItemType.Gold:
                        if (formManager != null)
                        {
                            formManager.PlaySound("take_coins");
                        }
                        formManager.UpdateItemIcon(helpers[i].image.GetComponent<Image>(), 202);
						break;
					case ItemType.Gems:
                        if (formManager != null)
                        {
                            formManager.PlaySound("take_gems");
                        }
                        formManager.UpdateItemIcon(helpers[i].image.GetComponent<Image>(), 212);
						break;
				}

                if(wasClosed) {
                    Animator animator = helpers[i].openPrizeObj.gameObject.GetComponent<Animator>();
                    if(animator != null) {
                        animator.Play("start");
                    }
                }
			}
		}

		bool allIsOpened = isAllOpened();

		// Buying is disabled while the medals cover every closed slot. Otherwise it needs a
		// balance in the icon's currency of at least medalPrice; for example 2 medals, 5 closed
		// slots, price 30 and 40 gold make it clickable.
		if(buyButton != null) {
			int closedCount = 0;
			for(int i = 0; i < slotsCount; i++) {
				if(!slots[i].opened) {
					closedCount++;
				}
			}
			{
				Button but = buyButton.GetComponent<Button>();
				if(but != null) {
					if(currentMedalCount >= closedCount) {
						but.interactable = false;
					} else if(formManager != null) {
						if((GoldIcon.enabled ? formManager.Gold : formManager.Gem) >= medalPrice) {
							but.interactable = true;
						} else {
							but.interactable = false;
						}
					} else {
						but.interactable = true;
					}
				}
			}

			// Shown only with a price, zero medals and some slot still closed. Hidden when there
			// is no price or all slots are open. In other cases its current visibility is kept, so
			// a visible button stays visible at 1 medal.
			bool havePrice = (medalPrice > 0 && currentMedalCount == 0 && !allIsOpened);
			bool dontHavePrice = (medalPrice <= 0 || allIsOpened);
			if(buyButton.gameObject.activeSelf && dontHavePrice) {
				buyButton.gameObject.SetActive(false);
			} else if(!buyButton.gameObject.activeSelf && havePrice) {
				buyButton.gameObject.SetActive(true);
			}

			if(medalPrice > 0) {
				updateBuyMessage(medalPrice);
			}
		}

		// The back button appears when no medals remain, and the like button is hidden while it
		// shows.
		bool showBackButton = false;
		if(toMenuButton != null) {
			showBackButton = currentMedalCount == 0;
			if(toMenuButton.gameObject.activeSelf != showBackButton) {
				toMenuButton.gameObject.SetActive(showBackButton);
			}
		}

		if(likeButton != null) {
			// Visible when a like is available now or was available at start, but clickable only
			// now; the text switches between the two cases.
			likeButton.gameObject.SetActive((canLikeCurrent || canLikeAtStart) && !showBackButton);
			{
				Button but = likeButton.gameObject.GetComponent<Button>();
				if(but != null) {
					but.interactable = canLikeCurrent;
				}
			}
			if(localizationManager != null) {
				if(canLikeCurrent || canLikeAtStart) {
					if(canLikeCurrent) {
						likeMessage.text = localizationManager.Translate("minigame_like_plus_one");
					} else {
						likeMessage.text = localizationManager.Translate("minigame_liked");
					}
				}
			}
        }

		// Pushes the medal count to the top form and plays the flash at most once per request.
		TopForm topForm = formManager.Get(FormType.Top) as TopForm;
		if(topForm != null) {
			topForm.SetMedalCount(currentMedalCount);
			if(needMedalFlash) {
				needMedalFlash = false;
				topForm.MedalFlash();
			}
		}
	}

	/// <summary>
	/// Lays the label parts out left to right. Each part adds its width plus 1 to lastX and is
	/// centred at lastX minus half its width, with stepElement between parts, then the panel is
	/// moved by -lastX/2. Widths 100, 40, 80 and a gold icon of 30 give centres 51, 152, 243 and
	/// 329, lastX 344 and panel x -172.
	/// </summary>
	private void updateBuyMessage(int medalPrice)
	{
		if (localizationManager == null)
			return;

		if (buyText != null)
		{
			buyText.text = localizationManager.Translate("minigame_buy");
		}

		if(buy2Text != null)
		{
			string strPrice = localizationManager.Translate("minigame_now_for");
            // The translated prefix gets a placeholder for the price.
            strPrice += " {0}";
            buy2Text.text = string.Format(strPrice, medalPrice);
        }

		int lastX = 0;
		if (buyText != null)
		{
            lastX = lastX + (int)(buyText.preferredWidth+1);
			buyText.transform.localPosition = new Vector3((int)(lastX - buyText.preferredWidth/2), 0, 0);
        }

		lastX = lastX + stepElement;
		if (medalImage != null)
		{
            lastX = lastX + (int)(medalImage.preferredWidth + 1);
			medalImage.transform.localPosition = new Vector3((int)(lastX - medalImage.preferredWidth/2), 0, 0);
        }

        lastX = lastX + stepElement;
        if (buy2Text != null)
		{
            lastX = lastX + (int)(buy2Text.preferredWidth + 1);
			buy2Text.transform.localPosition = new Vector3((int)(lastX - buy2Text.preferredWidth/2), 0, 0);
        }

        lastX = lastX + stepElement;
        if (GoldIcon != null && GoldIcon.enabled)
        {
            lastX = lastX + (int)(GoldIcon.preferredWidth + 1);
            GoldIcon.transform.localPosition = new Vector3((int)(lastX - GoldIcon.preferredWidth/2), 0, 0);
        }

        if (GemIcon != null && GemIcon.enabled)
        {
            lastX = lastX + (int)(GemIcon.preferredWidth + 1);
            GemIcon.transform.localPosition = new Vector3((int)(lastX - GemIcon.preferredWidth/2), 0, 0);
        }

        if (textPanel != null)
        {
            textPanel.transform.localPosition = new Vector3(-lastX/2, 0, 0);
        }
    }

    /// <summary>
    /// Advances the minigame one step per frame; WaitInput does nothing and waits for a click
    /// handler.
    /// </summary>
    private void Update(object sender, EventArgs args) {
		switch(State) {
			case MinigameState.Start:
				if(!waitingResponse) {
					UpdateInfo();
					State = MinigameState.WaitInput;
				}
				break;
			case MinigameState.WaitResponseBuyLike:
				// After BuyTimeLimit (4 s) the form redraws and returns to input even with no
				// answer.
				if(Time.time - startAnimation > BuyTimeLimit) {
					UpdateInfo();
					State = MinigameState.WaitInput;
					break;
				}

				if(!waitingResponse) {
					UpdateInfo();
					State = MinigameState.WaitInput;
				}
				break;
			case MinigameState.WaitInput:
				break;
			case MinigameState.WaitResponse:
				// The answer only arms the reveal timer; the redraw waits until AnimationTime has
				// passed since the pick.
				if(!waitingResponse) {
					State = MinigameState.WaitAnimationTime;
				}
				break;
			case MinigameState.WaitAnimationTime:
				if(Time.time - startAnimation >= AnimationTime) {
					UpdateInfo();
					// When every slot is open, the finish timer restarts from now.
					if(!isAllOpened()) { 
						State = MinigameState.WaitInput;
					} else {
						State = MinigameState.WaitFinish;
						startAnimation = Time.time;
					}
				}
				break;
			case MinigameState.WaitFinish:
				// The state stays WaitFinish after this, so OnFormBack is called on each later
				// frame until something else changes the state.
				if(Time.time - startAnimation >= FinishTime) {
					if(formManager != null) {
						formManager.OnFormBack();
					}
				}
				break;
		}
	}

	private bool isAllOpened() {
		bool allIsOpened = true;
		for(int i = 0; i < slots.Length; i++) {
			if(!slots[i].opened) {
				allIsOpened = false;
				break;
			}
		}

		return allIsOpened;
	}

	private void OnBuyClick() {
        // Needs a known price and medal item id. No info request is sent here, so the form leaves
        // WaitResponseBuyLike on a minigame answer or after BuyTimeLimit.
        if (State == MinigameState.WaitInput && networkManager != null && medalPrice > 0 && medalItemId > 0) {
            networkManager.Lobby.OnBuyItemRequest(medalItemId, GoldIcon.enabled);
			State = MinigameState.WaitResponseBuyLike;
			waitingResponse = true;

			lastSelected = -1;
			startAnimation = Time.time;
		}
	}

	private void OnLikeClick() {
		if(State == MinigameState.WaitInput && networkManager != null && canLikeCurrent) {
			// Sends the like, then asks for fresh info, whose answer ends WaitResponseBuyLike.
			networkManager.Lobby.MinigameSelectSpecialItem(true);
			State = MinigameState.WaitResponseBuyLike;
			waitingResponse = true;

			lastSelected = -1;
			startAnimation = Time.time;

			GetMinigameInfo(-1);
		}
	}

    /// <summary>
    /// Marks the form closable before going back, so CanClose reports true during that call.
    /// </summary>
    private void OnToMenuClick() {
        canClose = true;
        if(formManager != null) {
            formManager.OnFormBack(true);
        }
    }

    /// <summary>
    /// Only errors are handled here; the new medal count arrives through OnMinigameInfo.
    /// </summary>
    private void OnBuyMedalAnswer(int errorCode, int itemId) {
        if(errorCode != 0) {
            formManager.OnBuyError(errorCode, false, false, -1, medalPrice, false);
        }
    }

    /// <summary>
    /// True only while the form is open and after the to-menu button was pressed.
    /// </summary>
    public bool CanClose() {
		return IsOpen && canClose;
	}
}
