/*
 * Runs the top bar of the menu screens. InitControls looks up the bar's child controls once and
 * wires their clicks to the form manager, and SetState then shows or hides them for each FormType.
 * The currency labels follow the form manager's money-change event: the first update is written
 * directly and later ones go through two MoneyTransitionInfo helpers plus icon flashes. Sign
 * markers and friend, group and guild invites arrive through the lobby and client RPC listeners;
 * signs are matched against a list of frames, while invites are queued and shown one at a time
 * from an update handler. A premium countdown runs on per-frame updates, pauses on Hide and
 * resumes on Show, and Dispose removes the subscriptions that initialization added.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;

/// <summary>
/// Holds references to controls found under RootControl. Any child lookup in InitControls may find
/// nothing, so most later uses check their field for null before touching it.
/// </summary>
class TopForm : GuiForm
{
	/// <summary>
	/// Seconds the full-screen button keeps flashing. OnUpdate adds Time.deltaTime to
	/// animateFullScreenTime and keeps the Flash flag on until that sum passes this value.
	/// </summary>
	private const float FULL_SCREEN_FLASH_DURATION = 5f;

	private GuiControl backButtonGui;
	private GuiControl shopButtonGui;
	private GuiControl freeButtonGui;
	private GuiControl premiumButtonGui;
	private GuiControl goldButtonGui;
	private GuiControl gemButtonGui;
	private GuiControl fsButtonGui;
	private GuiControl accessoriesButtonGui;
	private GuiControl goldPanelGui;
	private GuiControl gemPanelGui;
	private GuiControl infoPanelGui;
	private GuiControl ballPanelGui;
	private GuiControl slicesGui;

	private Text GoldText;
	private Text DiamondText;
	private Text timerText;
	private Text infoText;
	private Text ballText;
	private Image slicesBack;
	private Toggle accessoriesToggle;
	private Button shopButton;

	/// <summary>
	/// Last state given to SetState, which differs from the Type property. Show reads it and sends
	/// a sign request only when the bar is shown for a state other than Lobby. The Lobby default
	/// means no request is sent before the first SetState.
	/// </summary>
	private FormType type = FormType.Lobby;
	/// <summary>
	/// Sign frames currently shown on the buttons. OnSignsReceived rebuilds this list, and Dispose
	/// disposes every frame still in it.
	/// </summary>
	private List<BaseSignFrame> signFrames = new List<BaseSignFrame>();
	/// <summary>
	/// Scratch list used only while OnSignsReceived runs. It collects the frames to keep so
	/// DestroyAllSignFrames can skip them, and it is empty again when that method returns.
	/// </summary>
	private List<BaseSignFrame> remaining = new List<BaseSignFrame>();

	/// <summary>
	/// Incoming invites wait here in arrival order. OnInviteUpdate removes at most one per update,
	/// and only while the invite panel is not already showing one.
	/// </summary>
	private Queue<SocialFriendInfo> inviteQueue = new Queue<SocialFriendInfo>();
	/// <summary>
	/// Created only when an InvitePanel child exists. While it is null, queued invites are never
	/// taken off the queue.
	/// </summary>
	private InvitePanelInfo invitePanelInfo;

	private UserInputManager inputManager;

	// float time of starting timer
	private float startInitGameTime = -1f;
	// end time of timer
	private float finishInitGameTime = -1f;

	/// <summary>
	/// Set by StartTimer for a positive duration and cleared only by StopTimer, so it stays true
	/// while the countdown is paused.
	/// </summary>
	private bool isTimerStarted;
	/// <summary>
	/// Set by PauseTimer and cleared by ResumeTimer. ResumeTimer returns early unless this is set.
	/// </summary>
	private bool isTimerPaused;

	// fullscreen button
	private bool fullscreeenButtonDisabled;
	/// <summary>
	/// Turns on the flash handling in OnUpdate. InitControls copies it from needAnimateFullScreen
	/// only when the full-screen button stays visible.
	/// </summary>
	private bool animateFullScreenButton;
	/// <summary>
	/// Seconds spent flashing so far. SwitchFullscreen sets it to 10, which is above
	/// FULL_SCREEN_FLASH_DURATION, so the next update turns the flash off and the value stops
	/// growing.
	/// </summary>
	private float animateFullScreenTime;
	private Animator fsAnimator;

	/// <summary>
	/// Supplied by the constructor and read once in InitControls. A full-screen click clears it,
	/// but that does not change animateFullScreenButton, which was already copied from it.
	/// </summary>
	private bool needAnimateFullScreen;

	// config
	private AppConfig config;

	// sign
	private GuiControl shopButtonSignGui;
	private GuiControl premiumButtonSignGui;
	private GuiControl goldSignGui;
	private GuiControl emeraldSignGui;
	private GuiControl rankButtonSignGui;

	// animations
	private Animator goldAnimator;
	private Animator gemAnimator;
	private Animator ballAnimator;
	private Animator goldTextAnimator;
	private Animator gemTextAnimator;
	private Animator ballTextAnimator;

	// money
	private bool skipMoneyAnimation;
	/// <summary>
	/// Index 0 drives the gold label and index 1 the gem label, following the order in which
	/// InitControls adds them. PlayMoneyEffet depends on these two positions.
	/// </summary>
	private List<MoneyTransitionInfo> moneyTransInfo = new List<MoneyTransitionInfo>();

	/// <summary>
	/// constructor
	/// </summary>
	public TopForm(FormManager formManager, NetworkManager networkManager, UserInputManager inputManager, AppConfig config, bool needAnimateFullScreen, PlayerPersistentData playerData)
		: base(formManager, networkManager, null, playerData)
	{
		// Only stores dependencies. Every control field stays null until Init runs, so members
		// called earlier find nothing to update.
		this.inputManager = inputManager;
		this.config = config;
		this.needAnimateFullScreen = needAnimateFullScreen;
	}

	protected override GameObject GetDefaultGuiControl()
	{
		return null;
	}

	public override GuiSceneType Scene
	{
		get { return GuiSceneType.Common; }
	}

	/// <summary>
	/// This is the form's own type. The type field instead records which screen state the bar is
	/// currently arranged for.
	/// </summary>
	public override FormType Type
	{
		get { return FormType.Top; }
	}

	public override string PrefabName
	{
		get { return "TopForm"; }
	}

	/// <summary>
	/// Base initialization runs first. If it leaves Root or RootControl null, no controls are
	/// looked up and no money handler is attached, so every later call finds the control fields
	/// null. Dispose removes the same money handler that is added here.
	/// </summary>
	public override void Init(GameObject sceneRoot)
	{
		base.Init(sceneRoot);

		if (this.Root == null || this.RootControl == null)
			return;

		// init controls
		this.InitControls();

		// watch
		if (this.formManager != null)
		{
			this.formManager.OnChangeMoney += new FormManager.MoneyChangeHandler(this.ChangeMoney);
		}
	}

	/// <summary>
	/// Looks up each named child of RootControl and wires listeners to it. A missing child or
	/// component just leaves its field null and skips that wiring. Each call adds another full set
	/// of listeners and RPC subscriptions, because nothing here removes earlier ones.
	/// </summary>
	public void InitControls()
	{
		// FORM BACK
		backButtonGui = RootControl.Find("BackButton");
		if (backButtonGui != null)
		{
			Button button = backButtonGui.GetComponent<Button>();
			if (button != null)
			{
				button.onClick.AddListener(() => BackButtonClick());
			}
		}

		// SHOP
		shopButtonGui = RootControl.Find("ShopButton");
		if (shopButtonGui != null)
		{
			// The Sign child is what GetGuiByType returns for the Shop type. Sign frames for this
			// button are looked up and created against it.
			this.shopButtonSignGui = shopButtonGui.Find("Sign");

			GuiControl body = shopButtonGui.Find("Body");
			if (body != null)
			{
				shopButton = body.GetComponent<Button>();
				if (shopButton != null)
				{
					shopButton.onClick.AddListener(() =>
						{
							// DestroySign reports the cleared sign through the lobby listener and
							// removes the local frame before the shop is opened.
							this.DestroySign(SignedButtonType.Shop);

							if (this.formManager != null)
							{
								this.formManager.OnShopButtonClick();
							}
						});
				}
			}
		}

		// FREE
		freeButtonGui = RootControl.Find("FreeButton");
		if (freeButtonGui != null)
		{
			Button button = freeButtonGui.GetComponent<Button>();
			if (button != null)
			{
				button.onClick.AddListener(() =>
					{
						if (this.formManager != null)
						{
							formManager.OnFormOpen(FormType.FreeAwardForm);
						}
					}
				);
			}
		}

		// PREMIUM
		premiumButtonGui = RootControl.Find("PremiumButton");
		if (premiumButtonGui != null)
		{
			this.premiumButtonSignGui = premiumButtonGui.Find("Sign");

			GuiControl body = premiumButtonGui.Find("Body");
			if (body != null)
			{
				Button button = body.GetComponent<Button>();
				if (button != null)
				{
					button.onClick.AddListener(() =>
						{
							// A premium click clears both the Premium and the Shop sign, then
							// opens the shop through ValueButtonClick with filter id 8.
							this.DestroySign(SignedButtonType.Premium);
							this.DestroySign(SignedButtonType.Shop);
							this.ValueButtonClick(8);
						});
				}
			}

			// StartTimer, ResumeTimer and OnTimerUpdate write the formatted premium countdown into
			// this Text.
			GuiControl timer = premiumButtonGui.Find("Timer");
			if (timer != null)
			{
				this.timerText = timer.GetComponent<Text>();
			}
		}

		// GOLD
		goldPanelGui = RootControl.Find("GoldPanel");
		if (goldPanelGui != null)
		{
			GuiControl icon = goldPanelGui.Find("Icon");
			if (icon != null)
			{
				this.goldAnimator = icon.GetComponent<Animator>();
			}

			GuiControl text = goldPanelGui.Find("Text");
			if (text != null)
			{
				// The label starts with the form manager's current gold. Later changes arrive
				// through ChangeMoney.
				this.GoldText = text.GetComponent<Text>();
				TextControl tc = text.GetComponent<TextControl>();
				if (tc != null)
				{
					tc.Unlocalizable = true;
				}
				if (this.GoldText != null && this.formManager != null)
				{
					this.GoldText.text = this.formManager.Gold.ToString();
				}
				this.goldTextAnimator = text.GetComponent<Animator>();
			}
			// The buy button is a child of GoldPanel. In Unity an inactive parent hides its
			// children, so when SetState hides the panel the button is also out of sight, whatever
			// its own active flag says.
			goldButtonGui = goldPanelGui.Find("Button");
			if (goldButtonGui != null)
			{
				this.goldSignGui = goldButtonGui.Find("Sign");

				GuiControl body = goldButtonGui.Find("Body");
				if (body != null)
				{
					Button button = body.GetComponent<Button>();
					if (button != null)
					{
						button.onClick.AddListener(() =>
						{
							this.DestroySign(SignedButtonType.PlusGold);

							if (this.formManager != null)
							{
								this.formManager.OnGoldBuyClick();
							}
						});
					}
				}
			}
		}

		// EMERALDS
		gemPanelGui = RootControl.Find("GemPanel");
		if (gemPanelGui != null)
		{
			GuiControl icon = gemPanelGui.Find("Icon");
			if (icon != null)
			{
				this.gemAnimator = icon.GetComponent<Animator>();
			}

			GuiControl text = gemPanelGui.Find("Text");
			if (text != null)
			{
				this.DiamondText = text.GetComponent<Text>();
				TextControl tc = text.GetComponent<TextControl>();
				if (tc != null)
				{
					tc.Unlocalizable = true;
				}
				if (this.DiamondText != null && this.formManager != null)
				{
					this.DiamondText.text = this.formManager.Gem.ToString();
				}
				this.gemTextAnimator = text.GetComponent<Animator>();
			}
			// As with gold, this buy button is a child of GemPanel and is only visible while that
			// panel is active.
			gemButtonGui = gemPanelGui.Find("Button");
			if (gemButtonGui != null)
			{
				this.emeraldSignGui = gemButtonGui.Find("Sign");

				GuiControl body = gemButtonGui.Find("Body");
				if (body != null)
				{
					Button button = body.GetComponent<Button>();
					if (button != null)
					{
						button.onClick.AddListener(() =>
							{
								this.DestroySign(SignedButtonType.PlusEmerald);

								if (this.formManager != null)
								{
									this.formManager.OnEmeraldBuyClick();
								}
							});
					}
				}
			}
		}

		// Both helpers are created even when a label was not found. Adding gold first and gems
		// second fixes the indices 0 and 1 that PlayMoneyEffet uses.
		this.moneyTransInfo.Add(new MoneyTransitionInfo(this.RootControl, this.GoldText, null));
		this.moneyTransInfo.Add(new MoneyTransitionInfo(this.RootControl, this.DiamondText, null));

		// FULL SCREEN
		fsButtonGui = RootControl.Find("FullScreenButton");
		if (fsButtonGui != null)
		{
			Button button = fsButtonGui.GetComponent<Button>();
			if (button != null)
			{
				button.onClick.AddListener(SwitchFullscreen);
				this.fsAnimator = button.GetComponent<Animator>();
				this.fullscreeenButtonDisabled = false;
				// Without a config the button stays usable. With a config whose UseKeyboard is
				// off, the button is hidden and flagged as disabled, so SetState never turns it
				// back on.
				if (this.config != null &&
					!this.config.UseKeyboard)
				{
					this.fullscreeenButtonDisabled = true;
					button.gameObject.SetActive(false);
				}
				else
				{
					// Flashing starts only if the constructor asked for it; OnUpdate then runs it
					// until the duration is used up.
					this.animateFullScreenButton = this.needAnimateFullScreen;
				}
			}
		}

		// ACCESSORIES
		accessoriesButtonGui = RootControl.Find("AccessoriesButton");
		if (accessoriesButtonGui != null)
		{
			this.accessoriesToggle = accessoriesButtonGui.GetComponent<Toggle>();

			if (this.accessoriesToggle != null)
			{
				// SetState sets isOn to false in most states. Unity raises onValueChanged when the
				// value actually changes, so a reset from true also reaches
				// SwitchAccessories(false).
				this.accessoriesToggle.onValueChanged.AddListener((bool value) =>
					{
						if (this.formManager != null)
						{
							this.formManager.SwitchAccessories(value);
						}
					});
			}
		}

		// INFO
		this.infoPanelGui = RootControl.Find("InfoPanel");
		if (this.infoPanelGui != null)
		{
			GuiControl text = infoPanelGui.Find("Text");
			if (text != null)
			{
				this.infoText = text.GetComponent<Text>();
			}
		}

		// BALL MEDAL
		this.ballPanelGui = RootControl.Find("BallPanel");
		if (this.ballPanelGui != null)
		{
			GuiControl text = this.ballPanelGui.Find("Text");
			if (text != null)
			{
				this.ballText = text.GetComponent<Text>();
				this.ballTextAnimator = text.GetComponent<Animator>();
			}

			GuiControl icon = this.ballPanelGui.Find("Icon");
			if (icon != null)
			{
				this.ballAnimator = icon.GetComponent<Animator>();
			}
		}

		// SIGN
		if (this.networkManager != null)
		{
			// The lobby listener supplies signs and three invite kinds. The same invite handlers
			// are also attached to the client listener, which adds location friend invites, so
			// invites from either channel end up in the one queue.
			LobbyRpcListener lobbyRpcListener = this.networkManager.Lobby;

			if (lobbyRpcListener != null)
			{
				lobbyRpcListener.OnSignsInfo += this.OnSignsReceived;
				lobbyRpcListener.OnFriendGroupInviteRecieve += this.OnFriendGroupInviteRecieve;
				lobbyRpcListener.OnOnGuildInviteRecieve += this.OnOnGuildInviteRecieve;
				lobbyRpcListener.OnOnGuildInviteRequestRecieve += this.OnOnGuildInviteRequestRecieve;
			}

			ClientRpcListener clientRpcListener = this.networkManager.Client;

			if (clientRpcListener != null)
			{
				clientRpcListener.OnFriendGroupInviteRecieve += this.OnFriendGroupInviteRecieve;
				clientRpcListener.OnLocationFriendInviteReceive += this.OnLocationFriendInviteReceive;
				clientRpcListener.OnOnGuildInviteRecieve += this.OnOnGuildInviteRecieve;
				clientRpcListener.OnOnGuildInviteRequestRecieve += this.OnOnGuildInviteRequestRecieve;
			}
		}
		var invitePanel = RootControl.Find("InvitePanel");
		if (invitePanel != null)
		{
			// The panel is given the form manager and the base form's localization manager, and
			// reports accepted invites through OnInviteAccept.
			this.invitePanelInfo = new InvitePanelInfo(invitePanel, this.formManager, this.localizationManager);
			// isGuild is checked before isRequest, so an invite with both flags set takes the
			// guild branch. Only the plain group invite passes groupId to the server.
			this.invitePanelInfo.OnInviteAccept += (int loginId, int groupId, bool isGuild, bool isRequest) =>
				{
					if (this.networkManager != null)
					{
						if (isGuild)
						{
							this.networkManager.Lobby.SendFriendGuildInviteRecieve(loginId);
						}
						else if (isRequest)
						{
							this.networkManager.Lobby.SendGuildMasterInviteAccept(loginId);
						}
						else
						{
							// send request to accept invite
							this.networkManager.Lobby.SendFriendGroupInviteAccept(loginId, groupId);
						}
					}
				};
		}

		// slicesBack is the Image on RootControl itself. SetState disables it, together with
		// hiding Slices, for the in-location states.
		this.slicesGui = this.RootControl.Find("Slices");
		this.slicesBack = this.RootControl.GetComponent<Image>();
		
		// Makes the next ChangeMoney write the numbers directly without animation. ChangeMoney
		// clears the flag after that one call.
		this.skipMoneyAnimation = true;
		
		if (this.slicesGui != null)
		{
			// OnUpdate, which handles the full-screen flash and the back input, runs off the
			// Slices control's update event, so it is wired only if that child exists. Showing
			// invites runs off RootControl's update instead.
			this.slicesGui.OnUpdate += this.OnUpdate;
		}
		this.RootControl.OnUpdate += this.OnInviteUpdate;
	}

	/// <summary>
	/// One flag shared by every queued invite. Each invite handler overwrites it, and
	/// OnInviteUpdate passes its current value when it shows the next invite from the queue.
	/// </summary>
	private bool isLocationInvite = false;

	/// <summary>
	/// Queues a guild membership request with group id -1 and IsRequestForMaster set, and records
	/// the event's location flag.
	/// </summary>
	private void OnOnGuildInviteRequestRecieve(int loginId, string personName, PersonType personType, bool isLocation)
	{
		var info = new SocialFriendInfo(loginId, personName, -1, personType);
		info.IsRequestForMaster = true;
		this.isLocationInvite = isLocation;
		this.inviteQueue.Enqueue(info);
	}

	/// <summary>
	/// Queues a guild invite with group id -1, carrying the guild name for the panel to show.
	/// </summary>
	private void OnOnGuildInviteRecieve(int loginId, string personName, PersonType personType, bool isLocation, string guildName)
	{
		var info = new SocialFriendInfo(loginId, personName, -1, personType);
		info.GuildName = guildName;
		this.isLocationInvite = isLocation;
		this.inviteQueue.Enqueue(info);
	}

	/// <summary>
	/// Location friend invites have no location argument, so this handler always sets the shared
	/// flag to true.
	/// </summary>
	private void OnLocationFriendInviteReceive(int loginId, string personName, PersonType personType)
	{
		var info = new SocialFriendInfo(loginId, personName, -1, personType);
		this.isLocationInvite = true;
		this.inviteQueue.Enqueue(info);
	}

	/// <summary>
	/// The payload is decoded with JSON.JsonDecode. If the result is not a Hashtable, the invite is
	/// dropped without being queued and the shared location flag keeps its previous value.
	/// </summary>
	private void OnFriendGroupInviteRecieve(int loginId, int groupId, string json, GameType gameType, bool isLocation)
	{
		Hashtable jsonData = JSON.JsonDecode(json) as Hashtable;

		if (jsonData != null)
		{
			var info = new SocialFriendInfo(jsonData);
			info.GroupId = groupId;
			info.GameType = gameType;
			this.isLocationInvite = isLocation;
			this.inviteQueue.Enqueue(info);
		}
	}

	/// <summary>
	/// event received when message for sign is received
	/// </summary>
	private void OnSignsReceived(Dictionary<SignedButtonType, SignType> signs)
	{
		// Brings the shown frames in line with the server's map. Each entry whose type is not None
		// and whose button has a sign control either reuses a frame that FindSign matches or gets
		// a new one from CreateSign, and that frame is marked to keep. Example: frames exist on
		// Shop and PlusGold, and the message maps Shop to its current type and PlusGold to None.
		// The matched Shop frame is kept, the PlusGold frame is disposed, and the list ends up
		// holding only the Shop frame.
		this.remaining.Clear();

		foreach (var sign in signs)
		{
			if (sign.Value == SignType.None)
				continue;

			GuiControl signControl = this.GetGuiByType(sign.Key);
			if (signControl == null)
				continue;

			// check
			BaseSignFrame frame = Utils.FindSign(this.signFrames, signControl, sign.Value);

			// not found, create
			if (frame == null)
			{
				frame = Utils.CreateSign(this.signFrames, signControl, sign.Value, this.formManager);
			}

			this.remaining.Add(frame);
		}

		// This must run after the loop so that remaining already holds the frames to keep. It then
		// empties signFrames, and AddRange puts back only the kept frames, so each kept frame
		// appears once whether or not CreateSign also added it to the list.
		this.DestroyAllSignFrames();

		this.signFrames.AddRange(this.remaining);
		this.remaining.Clear();
	}

	/// <summary>
	/// Maps a button type to its Sign child control. A type without a case returns null, and every
	/// caller skips null.
	/// </summary>
	private GuiControl GetGuiByType(SignedButtonType type)
	{
		switch (type)
		{
			case SignedButtonType.Shop:
				return this.shopButtonSignGui;

			case SignedButtonType.Premium:
				return this.premiumButtonSignGui;

			case SignedButtonType.Rank:
				return this.rankButtonSignGui;

			case SignedButtonType.PlusGold:
				return this.goldSignGui;

			case SignedButtonType.PlusEmerald:
				return this.emeraldSignGui;
		}

		return null;
	}

	/// <summary>
	/// event received when button sign is clicked
	/// </summary>
	private void DestroySign(SignedButtonType type)
	{
		// Does nothing when the type has no sign control. Otherwise it sends SendClearSign through
		// the lobby listener, if there is one, before Utils.DestroySign removes the local frame.
		GuiControl signControl = this.GetGuiByType(type);

		if (signControl != null)
		{
			// send to server
			if (this.networkManager != null)
			{
				LobbyRpcListener lobbyRpcListener = this.networkManager.Lobby;

				if (lobbyRpcListener != null)
				{
					lobbyRpcListener.SendClearSign(type);
				}
			}
			Utils.DestroySign(this.signFrames, signControl, false);
		}
	}

	/// <summary>
	/// event received when all frames need to destroy
	/// </summary>
	private void DestroyAllSignFrames()
	{
		// Disposes every non-null frame that OnSignsReceived did not put in remaining, then
		// empties the list. When remaining is empty, as it is when Dispose calls this, every frame
		// is disposed.
		for (int i = 0; i < this.signFrames.Count; i++)
		{
			BaseSignFrame frame = this.signFrames[i];

			if (frame == null)
			{
				continue;
			}
			if (this.remaining.Contains(frame))
			{
				continue;
			}

			// destroy control
			frame.Dispose();
		}

		this.signFrames.Clear();
	}

	/// <summary>
	/// full screen button clicked
	/// </summary>
	private void SwitchFullscreen()
	{
		// The value 10 is above the 5-second limit, so OnUpdate switches the flash off on its next
		// run and stops adding time. The flash therefore cannot restart after a click.
		this.animateFullScreenTime = 10f; // animate only one time
		this.needAnimateFullScreen = false;

		if (this.formManager != null)
		{
			this.formManager.SwitchFullscreen();
		}
	}

	/// <summary>
	/// change amount of money
	/// </summary>
	private void ChangeMoney(int gold, int diamonds)
	{
		// no animate
		if (this.skipMoneyAnimation)
		{
			// The first change after InitControls is written straight into the labels and clears
			// the skip flag. Every later change goes through PlayMoneyEffet, which sets up the
			// transitions and flashes the icons.
			if (this.GoldText != null)
			{
				this.GoldText.text = gold.ToString();
			}
			if (this.DiamondText != null)
			{
				this.DiamondText.text = diamonds.ToString();
			}

			this.skipMoneyAnimation = false;
		}
		else
		{
			// need animate
			this.PlayMoneyEffet(gold, diamonds);
		}
	}

	/// <summary>
	/// setup parameters for animate
	/// </summary>
	private void PlayMoneyEffet(int gold, int diamonds)
	{
		// setup gold
		if (this.GoldText != null && gold != -1)
		{
			// An argument of -1 leaves that currency alone. An empty label takes the new value
			// directly. Otherwise the label's current text is parsed with Convert.ToInt32, which
			// throws on text that is not an integer, and used as the start of the transition.
			// Example: label "120" and gold 150 give SetupTransition(120, 150). OnShowReward then
			// flashes each currency not passed as -1.
			if (string.IsNullOrEmpty(this.GoldText.text))
			{
				this.GoldText.text = gold.ToString();
			}
			else
			{
				this.moneyTransInfo[0].SetupTransition(Convert.ToInt32(this.GoldText.text), gold);
			}
		}

		// setup diamond
		if (this.DiamondText != null && diamonds != -1)
		{
			if (string.IsNullOrEmpty(this.DiamondText.text))
			{
				this.DiamondText.text = diamonds.ToString();
			}
			else
			{
				this.moneyTransInfo[1].SetupTransition(Convert.ToInt32(this.DiamondText.text), diamonds);
			}
		}

		// coins animation
		this.OnShowReward(gold, diamonds);
	}

	/// <summary>
	/// replay money animation from zero to the current value
	/// </summary>
	public void BlinkMoney(int gold, int diamonds)
	{
		// setup gold
		if (this.GoldText != null && gold != -1)
		{
			// The arguments only decide which currency replays: -1 skips it, and any other value
			// replays it. The numbers themselves come from the labels. Example: a gold label of
			// "250" is reset to "0", and PlayMoneyEffet(250, -1) then sets up a transition from 0
			// to 250 and flashes only gold. Gems get their own separate call, and a currency whose
			// label is empty is skipped.
			if (!string.IsNullOrEmpty(this.GoldText.text))
			{
				int prevGold = Convert.ToInt32(this.GoldText.text);
				this.GoldText.text = "0"; // w/o animation
				this.PlayMoneyEffet(prevGold, -1);
			}
		}

		// setup diamond
		if (this.DiamondText != null && diamonds != -1)
		{
			if (!string.IsNullOrEmpty(this.DiamondText.text))
			{
				int prevDiamonds = Convert.ToInt32(this.DiamondText.text);
				this.DiamondText.text = "0"; // w/o animation
				this.PlayMoneyEffet(-1, prevDiamonds);
			}
		}
	}

	/// <summary>
	/// Back button clicked
	/// </summary>
	public void BackButtonClick()
	{
		// Plays the button-click vibration, then asks the form manager to go back. Without a form
		// manager, neither happens.
		if (this.formManager != null)
		{
			VibrationManager.Instance.Play(VibrationType.ButtonClick);
			this.formManager.OnFormBack(true);
		}
	}

	/// <summary>
	/// Value button clicked
	/// </summary>
	public void ValueButtonClick(int id)
	{
		if (this.formManager != null)
		{
			// open shop
			this.formManager.OpenShopFilter(id);
		}
	}

	/// <summary>
	/// show reward particles
	/// </summary>
	private void OnShowReward(int gold, int diamonds)
	{
		// gold
		if (gold != -1)
		{
			// Only whether an argument is -1 matters. Any other value, including 0, fires the
			// icon's flash trigger and restarts the label's start animation.
			if (this.goldAnimator != null)
			{
				this.goldAnimator.SetTrigger("flash");
			}
			if (this.goldTextAnimator != null)
			{
				this.goldTextAnimator.Play("start");
			}
		}

		// diamonds
		if (diamonds != -1)
		{
			if (this.gemAnimator != null)
			{
				this.gemAnimator.SetTrigger("flash");
			}
			if (this.gemTextAnimator != null)
			{
				this.gemTextAnimator.Play("start");
			}
		}
	}


	/// <summary>
	/// set top state
	/// </summary>
	public void SetState(FormType type)
	{
		// clear info message
		if (this.infoPanelGui != null)
		{
			// Each case sets the visibility of the whole bar for a group of FormTypes. A FormType
			// with no case leaves every control as it was, although the info panel is still hidden
			// and type is still stored. The full-screen button is touched only if InitControls did
			// not disable it. Most cases also switch the accessories toggle off, which raises its
			// listener.
			this.infoPanelGui.gameObject.SetActive(false);
		}

		this.type = type;

		switch (type)
		{
			case FormType.Lobby:
			case FormType.Reward:

				if (!this.fullscreeenButtonDisabled && this.fsButtonGui != null)
				{
					this.fsButtonGui.gameObject.SetActive(true);
				}
				if (this.slicesGui != null)
				{
					this.slicesGui.gameObject.SetActive(true);
				}
				if (this.slicesBack != null)
				{
					this.slicesBack.enabled = true;
				}
				if (this.accessoriesToggle != null && this.accessoriesToggle.isOn)
				{
					this.accessoriesToggle.isOn = false;
				}
				if (backButtonGui != null)
				{
					backButtonGui.gameObject.SetActive(false);
				}
				if (shopButtonGui != null)
				{
					shopButtonGui.gameObject.SetActive(true);
				}
				if (freeButtonGui != null)
				{
					freeButtonGui.gameObject.SetActive(true);
				}
				if (premiumButtonGui != null)
				{
					premiumButtonGui.gameObject.SetActive(true);
				}
				if (this.goldPanelGui != null)
				{
					this.goldPanelGui.gameObject.SetActive(true);
				}
				if (this.gemPanelGui != null)
				{
					this.gemPanelGui.gameObject.SetActive(true);
				}
				if (this.goldButtonGui != null)
				{
					this.goldButtonGui.gameObject.SetActive(true);
				}
				if (this.gemButtonGui != null)
				{
					this.gemButtonGui.gameObject.SetActive(true);
				}
				if (this.ballPanelGui != null)
				{
					this.ballPanelGui.gameObject.SetActive(false);
				}
				if (this.accessoriesButtonGui != null)
				{
					this.accessoriesButtonGui.gameObject.SetActive(false);
				}
				break;
			// Hides almost everything. The free button follows formManager.FromLocation: it is
			// hidden when the form manager reports coming from a location and shown otherwise.
			case FormType.NotEnough:
				if (!this.fullscreeenButtonDisabled && this.fsButtonGui != null)
				{
					this.fsButtonGui.gameObject.SetActive(false);
				}
				if (this.slicesGui != null)
				{
					this.slicesGui.gameObject.SetActive(true);
				}
				if (this.slicesBack != null)
				{
					this.slicesBack.enabled = true;
				}
				if (this.accessoriesToggle != null && this.accessoriesToggle.isOn)
				{
					this.accessoriesToggle.isOn = false;
				}
				if (backButtonGui != null)
				{
					backButtonGui.gameObject.SetActive(false);
				}
				if (shopButtonGui != null)
				{
					shopButtonGui.gameObject.SetActive(false);
				}
				if (freeButtonGui != null)
				{
					freeButtonGui.gameObject.SetActive(!this.formManager.FromLocation);
				}
				if (premiumButtonGui != null)
				{
					premiumButtonGui.gameObject.SetActive(false);
				}
				if (this.goldPanelGui != null)
				{
					this.goldPanelGui.gameObject.SetActive(false);
				}
				if (this.gemPanelGui != null)
				{
					this.gemPanelGui.gameObject.SetActive(false);
				}
				if (this.goldButtonGui != null)
				{
					this.goldButtonGui.gameObject.SetActive(false);
				}
				if (this.gemButtonGui != null)
				{
					this.gemButtonGui.gameObject.SetActive(false);
				}
				if (this.ballPanelGui != null)
				{
					this.ballPanelGui.gameObject.SetActive(false);
				}
				if (this.accessoriesButtonGui != null)
				{
					this.accessoriesButtonGui.gameObject.SetActive(false);
				}
				break;
			case FormType.Settings:
			case FormType.SettingsControls:
			case FormType.SettingsLanguage:
			case FormType.SettingsSound:
			case FormType.SettingsName:
			case FormType.SettingsKeyConfig:
				if (!this.fullscreeenButtonDisabled && this.fsButtonGui != null)
				{
					this.fsButtonGui.gameObject.SetActive(true);
				}
				if (this.slicesGui != null)
				{
					this.slicesGui.gameObject.SetActive(true);
				}
				if (this.slicesBack != null)
				{
					this.slicesBack.enabled = true;
				}
				if (this.accessoriesToggle != null && this.accessoriesToggle.isOn)
				{
					this.accessoriesToggle.isOn = false;
				}
				if (backButtonGui != null)
				{
					backButtonGui.gameObject.SetActive(true);
				}

				if (shopButtonGui != null)
				{
					shopButtonGui.gameObject.SetActive(false);
				}
				if (freeButtonGui != null)
				{
					freeButtonGui.gameObject.SetActive(false);
				}
				if (premiumButtonGui != null)
				{
					premiumButtonGui.gameObject.SetActive(false);
				}
				if (this.goldPanelGui != null)
				{
					this.goldPanelGui.gameObject.SetActive(true);
				}
				if (this.gemPanelGui != null)
				{
					this.gemPanelGui.gameObject.SetActive(true);
				}
				if (this.goldButtonGui != null)
				{
					this.goldButtonGui.gameObject.SetActive(true);
				}
				if (this.gemButtonGui != null)
				{
					this.gemButtonGui.gameObject.SetActive(true);
				}
				if (this.ballPanelGui != null)
				{
					this.ballPanelGui.gameObject.SetActive(false);
				}
				if (this.accessoriesButtonGui != null)
				{
					this.accessoriesButtonGui.gameObject.SetActive(false);
				}
				break;
			case FormType.SelectGameMode:
			case FormType.TeamModeGame:
			case FormType.DeathmatchGame:
			case FormType.ShareWithFriends:
			case FormType.Rating:
			case FormType.Achievements:
			case FormType.Rank:
			case FormType.LobbyFriendsForm:
			case FormType.LobbyGroupSearchForm:
			case FormType.TournamentInfoForm:
			case FormType.CreateGuildForm:
			case FormType.GuildForm:
			case FormType.GuildRatingForm:
			case FormType.GuildOptionsForm:
			case FormType.GuildTreasureForm:
			case FormType.LobbySurvivalForm:
			case FormType.GuildWarForm:
			case FormType.FreeAwardForm:
				if (!this.fullscreeenButtonDisabled && this.fsButtonGui != null)
				{
					this.fsButtonGui.gameObject.SetActive(true);
				}
				if (this.slicesGui != null)
				{
					this.slicesGui.gameObject.SetActive(true);
				}
				if (this.slicesBack != null)
				{
					this.slicesBack.enabled = true;
				}
				if (this.accessoriesToggle != null && this.accessoriesToggle.isOn)
				{
					this.accessoriesToggle.isOn = false;
				}
				if (backButtonGui != null)
				{
					backButtonGui.gameObject.SetActive(true);
				}
				if (shopButtonGui != null)
				{
					shopButtonGui.gameObject.SetActive(true);
				}
				if (freeButtonGui != null)
				{
					freeButtonGui.gameObject.SetActive(true);
				}
				if (premiumButtonGui != null)
				{
					premiumButtonGui.gameObject.SetActive(true);
				}
				if (this.goldPanelGui != null)
				{
					this.goldPanelGui.gameObject.SetActive(true);
				}
				if (this.gemPanelGui != null)
				{
					this.gemPanelGui.gameObject.SetActive(true);
				}
				if (this.goldButtonGui != null)
				{
					this.goldButtonGui.gameObject.SetActive(true);
				}
				if (this.gemButtonGui != null)
				{
					this.gemButtonGui.gameObject.SetActive(true);
				}
				if (this.ballPanelGui != null)
				{
					this.ballPanelGui.gameObject.SetActive(false);
				}
				if (this.accessoriesButtonGui != null)
				{
					this.accessoriesButtonGui.gameObject.SetActive(false);
				}
				break;
			// Unlike most cases, this one does not reset the accessories toggle. The accessories
			// button is shown for Shop only, not for StartGameShop.
			case FormType.Shop:
			case FormType.StartGameShop:
				if (!this.fullscreeenButtonDisabled && this.fsButtonGui != null)
				{
					this.fsButtonGui.gameObject.SetActive(true);
				}
				if (this.slicesGui != null)
				{
					this.slicesGui.gameObject.SetActive(true);
				}
				if (this.slicesBack != null)
				{
					this.slicesBack.enabled = true;
				}
				if (backButtonGui != null)
				{
					backButtonGui.gameObject.SetActive(true);
				}
				if (shopButtonGui != null)
				{
					shopButtonGui.gameObject.SetActive(false);
				}
				if (freeButtonGui != null)
				{
					freeButtonGui.gameObject.SetActive(true);
				}
				if (premiumButtonGui != null)
				{
					premiumButtonGui.gameObject.SetActive(true);
				}
				if (this.goldPanelGui != null)
				{
					this.goldPanelGui.gameObject.SetActive(true);
				}
				if (this.gemPanelGui != null)
				{
					this.gemPanelGui.gameObject.SetActive(true);
				}
				if (this.goldButtonGui != null)
				{
					this.goldButtonGui.gameObject.SetActive(true);
				}
				if (this.gemButtonGui != null)
				{
					this.gemButtonGui.gameObject.SetActive(true);
				}
				if (this.ballPanelGui != null)
				{
					this.ballPanelGui.gameObject.SetActive(false);
				}
				if (this.accessoriesButtonGui != null)
				{
					this.accessoriesButtonGui.gameObject.SetActive(type == FormType.Shop);
				}
				break;
			case FormType.CurrencyForm:
				if (!this.fullscreeenButtonDisabled && this.fsButtonGui != null)
				{
					this.fsButtonGui.gameObject.SetActive(true);
				}
				if (this.slicesGui != null)
				{
					this.slicesGui.gameObject.SetActive(true);
				}
				if (this.slicesBack != null)
				{
					this.slicesBack.enabled = true;
				}
				if (this.accessoriesToggle != null && this.accessoriesToggle.isOn)
				{
					this.accessoriesToggle.isOn = false;
				}
				if (backButtonGui != null)
				{
					backButtonGui.gameObject.SetActive(true);
				}
				if (shopButtonGui != null)
				{
					shopButtonGui.gameObject.SetActive(false);
				}
				if (freeButtonGui != null)
				{
					freeButtonGui.gameObject.SetActive(true);
				}
				if (premiumButtonGui != null)
				{
					premiumButtonGui.gameObject.SetActive(true);
				}
				if (this.goldPanelGui != null)
				{
					this.goldPanelGui.gameObject.SetActive(true);
				}
				if (this.gemPanelGui != null)
				{
					this.gemPanelGui.gameObject.SetActive(true);
				}
				if (this.goldButtonGui != null)
				{
					this.goldButtonGui.gameObject.SetActive(true);
				}
				if (this.gemButtonGui != null)
				{
					this.gemButtonGui.gameObject.SetActive(true);
				}
				if (this.ballPanelGui != null)
				{
					this.ballPanelGui.gameObject.SetActive(false);
				}
				if (this.accessoriesButtonGui != null)
				{
					this.accessoriesButtonGui.gameObject.SetActive(false);
				}
				break;
			// CreatePersonForm hides both money panels, while DailyReward shows them. The buy
			// buttons are set active in both cases but appear only where their parent panel is
			// active.
			case FormType.CreatePersonForm:
			case FormType.DailyReward:
				if (!this.fullscreeenButtonDisabled && this.fsButtonGui != null)
				{
					this.fsButtonGui.gameObject.SetActive(true);
				}
				if (this.slicesGui != null)
				{
					this.slicesGui.gameObject.SetActive(true);
				}
				if (this.slicesBack != null)
				{
					this.slicesBack.enabled = true;
				}
				if (this.accessoriesToggle != null && this.accessoriesToggle.isOn)
				{
					this.accessoriesToggle.isOn = false;
				}
				if (backButtonGui != null)
				{
					backButtonGui.gameObject.SetActive(false);
				}
				if (shopButtonGui != null)
				{
					shopButtonGui.gameObject.SetActive(false);
				}
				if (freeButtonGui != null)
				{
					freeButtonGui.gameObject.SetActive(false);
				}
				if (premiumButtonGui != null)
				{
					premiumButtonGui.gameObject.SetActive(false);
				}
				if (this.goldPanelGui != null)
				{
					this.goldPanelGui.gameObject.SetActive(type != FormType.CreatePersonForm);
				}
				if (this.gemPanelGui != null)
				{
					this.gemPanelGui.gameObject.SetActive(type != FormType.CreatePersonForm);
				}
				if (this.goldButtonGui != null)
				{
					this.goldButtonGui.gameObject.SetActive(true);
				}
				if (this.gemButtonGui != null)
				{
					this.gemButtonGui.gameObject.SetActive(true);
				}
				if (this.ballPanelGui != null)
				{
					this.ballPanelGui.gameObject.SetActive(false);
				}
				if (this.accessoriesButtonGui != null)
				{
					this.accessoriesButtonGui.gameObject.SetActive(false);
				}
				break;
			// Only PaymentConfirm hides the full-screen button and shows the back button; the
			// other types here do the reverse. The buy buttons are set active, but their panels
			// are hidden, so they stay out of sight.
			case FormType.Pause:
			case FormType.MessageBox:
			case FormType.TournamentForm:
			case FormType.DontForgetForm:
			case FormType.SpecialOffer:
			case FormType.SpecialItemOffer:
			case FormType.PaymentConfirm:
				if (!this.fullscreeenButtonDisabled && this.fsButtonGui != null)
				{
					this.fsButtonGui.gameObject.SetActive(type != FormType.PaymentConfirm);
				}
				if (this.slicesGui != null)
				{
					this.slicesGui.gameObject.SetActive(true);
				}
				if (this.slicesBack != null)
				{
					this.slicesBack.enabled = true;
				}
				if (this.accessoriesToggle != null && this.accessoriesToggle.isOn)
				{
					this.accessoriesToggle.isOn = false;
				}
				if (backButtonGui != null)
				{
					backButtonGui.gameObject.SetActive(type == FormType.PaymentConfirm);
				}
				if (shopButtonGui != null)
				{
					shopButtonGui.gameObject.SetActive(false);
				}
				if (freeButtonGui != null)
				{
					freeButtonGui.gameObject.SetActive(false);
				}
				if (premiumButtonGui != null)
				{
					premiumButtonGui.gameObject.SetActive(false);
				}
				if (this.goldPanelGui != null)
				{
					this.goldPanelGui.gameObject.SetActive(false);
				}
				if (this.gemPanelGui != null)
				{
					this.gemPanelGui.gameObject.SetActive(false);
				}
				if (this.goldButtonGui != null)
				{
					this.goldButtonGui.gameObject.SetActive(true);
				}
				if (this.gemButtonGui != null)
				{
					this.gemButtonGui.gameObject.SetActive(true);
				}
				if (this.ballPanelGui != null)
				{
					this.ballPanelGui.gameObject.SetActive(false);
				}
				if (this.accessoriesButtonGui != null)
				{
					this.accessoriesButtonGui.gameObject.SetActive(false);
				}
				break;
			case FormType.SettingsControlsLocation:
			case FormType.SettingsSoundLocation:
			case FormType.SettingsKeyConfigLocation:
				if (!this.fullscreeenButtonDisabled && this.fsButtonGui != null)
				{
					this.fsButtonGui.gameObject.SetActive(true);
				}
				if (this.slicesGui != null)
				{
					this.slicesGui.gameObject.SetActive(true);
				}
				if (this.slicesBack != null)
				{
					this.slicesBack.enabled = true;
				}
				if (this.accessoriesToggle != null && this.accessoriesToggle.isOn)
				{
					this.accessoriesToggle.isOn = false;
				}
				if (backButtonGui != null)
				{
					backButtonGui.gameObject.SetActive(true);
				}
				if (shopButtonGui != null)
				{
					shopButtonGui.gameObject.SetActive(false);
				}
				if (freeButtonGui != null)
				{
					freeButtonGui.gameObject.SetActive(false);
				}
				if (premiumButtonGui != null)
				{
					premiumButtonGui.gameObject.SetActive(false);
				}
				if (this.goldPanelGui != null)
				{
					this.goldPanelGui.gameObject.SetActive(false);
				}
				if (this.gemPanelGui != null)
				{
					this.gemPanelGui.gameObject.SetActive(false);
				}
				if (this.goldButtonGui != null)
				{
					this.goldButtonGui.gameObject.SetActive(true);
				}
				if (this.gemButtonGui != null)
				{
					this.gemButtonGui.gameObject.SetActive(true);
				}
				if (this.ballPanelGui != null)
				{
					this.ballPanelGui.gameObject.SetActive(false);
				}
				if (this.accessoriesButtonGui != null)
				{
					this.accessoriesButtonGui.gameObject.SetActive(false);
				}
				break;
			// Shows both currency panels without their buy buttons, and shows the ball medal
			// panel. This is the only case that shows the ball medal panel.
			case FormType.Minigame:
				if (!this.fullscreeenButtonDisabled && this.fsButtonGui != null)
				{
					this.fsButtonGui.gameObject.SetActive(false);
				}
				if (this.slicesGui != null)
				{
					this.slicesGui.gameObject.SetActive(true);
				}
				if (this.slicesBack != null)
				{
					this.slicesBack.enabled = true;
				}
				if (this.accessoriesToggle != null && this.accessoriesToggle.isOn)
				{
					this.accessoriesToggle.isOn = false;
				}
				if (backButtonGui != null)
				{
					backButtonGui.gameObject.SetActive(false);
				}
				if (shopButtonGui != null)
				{
					shopButtonGui.gameObject.SetActive(false);
				}
				if (freeButtonGui != null)
				{
					freeButtonGui.gameObject.SetActive(false);
				}
				if (premiumButtonGui != null)
				{
					premiumButtonGui.gameObject.SetActive(false);
				}
				if (this.goldPanelGui != null)
				{
					this.goldPanelGui.gameObject.SetActive(true);
				}
				if (this.gemPanelGui != null)
				{
					this.gemPanelGui.gameObject.SetActive(true);
				}
				if (this.goldButtonGui != null)
				{
					this.goldButtonGui.gameObject.SetActive(false);
				}
				if (this.gemButtonGui != null)
				{
					this.gemButtonGui.gameObject.SetActive(false);
				}
				if (this.ballPanelGui != null)
				{
					this.ballPanelGui.gameObject.SetActive(true);
				}
				if (this.accessoriesButtonGui != null)
				{
					this.accessoriesButtonGui.gameObject.SetActive(false);
				}
				break;
			// Hides every control and also disables the root background image, leaving the bar
			// blank for these states.
			case FormType.Location:
			case FormType.RatingLocation:
			case FormType.RankLocation:
			case FormType.Respawn:
			case FormType.RatingTutorial:
			case FormType.LocationDailyQuestForm:
			case FormType.RateApp:
				if (!this.fullscreeenButtonDisabled && this.fsButtonGui != null)
				{
					this.fsButtonGui.gameObject.SetActive(false);
				}
				if (this.slicesGui != null)
				{
					this.slicesGui.gameObject.SetActive(false);
				}
				if (this.slicesBack != null)
				{
					this.slicesBack.enabled = false;
				}
				if (this.accessoriesToggle != null && this.accessoriesToggle.isOn)
				{
					this.accessoriesToggle.isOn = false;
				}
				if (backButtonGui != null)
				{
					backButtonGui.gameObject.SetActive(false);
				}
				if (shopButtonGui != null)
				{
					shopButtonGui.gameObject.SetActive(false);
				}
				if (freeButtonGui != null)
				{
					freeButtonGui.gameObject.SetActive(false);
				}
				if (premiumButtonGui != null)
				{
					premiumButtonGui.gameObject.SetActive(false);
				}
				if (this.goldPanelGui != null)
				{
					this.goldPanelGui.gameObject.SetActive(false);
				}
				if (this.gemPanelGui != null)
				{
					this.gemPanelGui.gameObject.SetActive(false);
				}
				if (this.goldButtonGui != null)
				{
					this.goldButtonGui.gameObject.SetActive(false);
				}
				if (this.gemButtonGui != null)
				{
					this.gemButtonGui.gameObject.SetActive(false);
				}
				if (this.ballPanelGui != null)
				{
					this.ballPanelGui.gameObject.SetActive(false);
				}
				if (this.accessoriesButtonGui != null)
				{
					this.accessoriesButtonGui.gameObject.SetActive(false);
				}
				break;
			// Shows only the gem panel, without its buy button. This case leaves the accessories
			// toggle and the accessories button unchanged.
			case FormType.LocationCurrencyForm:
				if (!this.fullscreeenButtonDisabled && this.fsButtonGui != null)
				{
					this.fsButtonGui.gameObject.SetActive(true);
				}
				if (this.slicesGui != null)
				{
					this.slicesGui.gameObject.SetActive(true);
				}
				if (this.slicesBack != null)
				{
					this.slicesBack.enabled = true;
				}
				if (backButtonGui != null)
				{
					backButtonGui.gameObject.SetActive(true);
				}
				if (shopButtonGui != null)
				{
					shopButtonGui.gameObject.SetActive(false);
				}
				if (freeButtonGui != null)
				{
					freeButtonGui.gameObject.SetActive(false);
				}
				if (premiumButtonGui != null)
				{
					premiumButtonGui.gameObject.SetActive(false);
				}
				if (this.goldPanelGui != null)
				{
					this.goldPanelGui.gameObject.SetActive(false);
				}
				if (this.gemPanelGui != null)
				{
					this.gemPanelGui.gameObject.SetActive(true);
				}
				if (this.goldButtonGui != null)
				{
					this.goldButtonGui.gameObject.SetActive(false);
				}
				if (this.gemButtonGui != null)
				{
					this.gemButtonGui.gameObject.SetActive(false);
				}
				if (this.ballPanelGui != null)
				{
					this.ballPanelGui.gameObject.SetActive(false);
				}
				break;
			// Shows the gold panel without its buy button and shows the back button. The gem panel
			// and every other button are hidden.
			case FormType.WatchVideo:
				if (!this.fullscreeenButtonDisabled && this.fsButtonGui != null)
				{
					this.fsButtonGui.gameObject.SetActive(false);
				}
				if (this.slicesGui != null)
				{
					this.slicesGui.gameObject.SetActive(true);
				}
				if (this.slicesBack != null)
				{
					this.slicesBack.enabled = true;
				}
				if (this.accessoriesToggle != null && this.accessoriesToggle.isOn)
				{
					this.accessoriesToggle.isOn = false;
				}
				if (backButtonGui != null)
				{
					backButtonGui.gameObject.SetActive(true);
				}
				if (shopButtonGui != null)
				{
					shopButtonGui.gameObject.SetActive(false);
				}
				if (freeButtonGui != null)
				{
					freeButtonGui.gameObject.SetActive(false);
				}
				if (premiumButtonGui != null)
				{
					premiumButtonGui.gameObject.SetActive(false);
				}
				if (this.goldPanelGui != null)
				{
					this.goldPanelGui.gameObject.SetActive(true);
				}
				if (this.gemPanelGui != null)
				{
					this.gemPanelGui.gameObject.SetActive(false);
				}
				if (this.goldButtonGui != null)
				{
					this.goldButtonGui.gameObject.SetActive(false);
				}
				if (this.gemButtonGui != null)
				{
					this.gemButtonGui.gameObject.SetActive(false);
				}
				if (this.ballPanelGui != null)
				{
					this.ballPanelGui.gameObject.SetActive(false);
				}
				if (this.accessoriesButtonGui != null)
				{
					this.accessoriesButtonGui.gameObject.SetActive(false);
				}
				break;
		}
	}

	/// <summary>
	/// True while the countdown runs or is paused. It becomes false only after StopTimer, either
	/// when the countdown reaches zero or when a new StartTimer replaces it.
	/// </summary>
	public bool IsPremium
	{
		get
		{
			return this.isTimerPaused || this.isTimerStarted;
		}
	}

	/// <summary>
	/// Compares the fixed deadline with Time.time rather than with the per-frame counter, so the
	/// value keeps falling while the timer is paused. Example: a deadline of 3700 at Time.time 3500
	/// returns 200. Past the deadline, or without premium, it returns 0.
	/// </summary>
	public float PremiumSeconds
	{
		get
		{
			if (this.IsPremium && this.finishInitGameTime > Time.time)
			{
				return this.finishInitGameTime - Time.time;
			}
			return 0f;
		}
	}

	/// <summary>
	/// setup premium timer
	/// </summary>
	public void StartTimer(float timer)
	{
		// Negative durations are ignored. Zero means no premium and clears the label. A positive
		// value counts down that many seconds from the current Time.time. Example: timer 3600 at
		// Time.time 100 sets the deadline to 3700 and formats 3600 into the label. A running
		// countdown is stopped first so OnTimerUpdate is not attached twice.
		if (this.RootControl == null || this.formManager == null || timer < 0f)
			return;

		if (this.isTimerStarted)
		{
			this.StopTimer();
		}

		// hack: if this is first timer start, we need to remove localization
		if (this.timerText != null)
		{
			TextControl tc = this.timerText.gameObject.GetComponent<TextControl>();
			if (tc != null)
			{
				tc.Unlocalizable = true;
			}
		}

		// there is no premium
		if (timer == 0f)
		{
			if (this.timerText != null)
			{
				this.timerText.text = string.Empty;
			}
		}
		else
		{
			this.RootControl.OnUpdate += this.OnTimerUpdate;
			this.startInitGameTime = Time.time;
			this.finishInitGameTime = this.startInitGameTime + timer;
			if (this.timerText != null)
			{
				this.timerText.text = Utils.getDateTime((int)timer, true, true, true, true, true);
			}

			this.isTimerStarted = true;

			// pause timer
			if (!this.IsOpen)
			{
				// If the form is hidden when the countdown starts, it is paused at once. The
				// ResumeTimer call in Show restarts the per-frame updates.
				this.PauseTimer();
			}
		}
	}

	/// <summary>
	/// shutdown timer
	/// </summary>
	private void StopTimer()
	{
		// Acts only on a started timer: it detaches the tick handler, resets both times to -1 and
		// clears the label. It leaves isTimerPaused as it is.
		if (this.RootControl != null && this.isTimerStarted)
		{
			this.RootControl.OnUpdate -= this.OnTimerUpdate;
			this.isTimerStarted = false;
			this.startInitGameTime = -1f;
			this.finishInitGameTime = -1f;

			if (this.timerText != null)
			{
				this.timerText.text = string.Empty;
			}
		}
	}

	/// <summary>
	/// pause game timer
	/// </summary>
	private void PauseTimer()
	{
		// Stops the per-frame updates but keeps finishInitGameTime, so the deadline does not move
		// while the form is hidden. isTimerStarted stays true, which keeps IsPremium true.
		if (this.RootControl != null && this.isTimerStarted)
		{
			this.RootControl.OnUpdate -= this.OnTimerUpdate;
			this.startInitGameTime = -1f;
			this.isTimerPaused = true;
		}
	}

	/// <summary>
	/// resume game timer
	/// </summary>
	private void ResumeTimer()
	{
		// Restarts from the current Time.time against the unchanged deadline, so time spent hidden
		// still counts down. Example: with a deadline of 3700 and the form shown again at 500, the
		// label shows 3200 seconds. If the deadline passed while hidden, the difference is
		// negative and the next OnTimerUpdate stops the timer.
		if (this.RootControl == null || this.formManager == null || !this.isTimerPaused)
			return;

		this.RootControl.OnUpdate += this.OnTimerUpdate;
		this.startInitGameTime = Time.time;
		float dif = this.finishInitGameTime - this.startInitGameTime;
		if (this.timerText != null)
		{
			this.timerText.text = Utils.getDateTime((int)dif, true, true, true, true, true);
		}
		this.isTimerPaused = false;
	}

	/// <summary>
	/// tick handler
	/// </summary>
	private void OnTimerUpdate(object sender, EventArgs args)
	{
		// Advances the counter by the frame delta instead of reading Time.time. The remaining time
		// is truncated to whole seconds for display, so 12.7 seconds shows as 12. Once the counter
		// reaches the deadline, StopTimer detaches this handler and clears the label.
		this.startInitGameTime += Time.deltaTime;

		int gt = (int)(this.finishInitGameTime - this.startInitGameTime);

		if (this.timerText != null)
		{
			this.timerText.text = Utils.getDateTime(gt, true, true, true, true, true);
		}

		if (this.startInitGameTime >= this.finishInitGameTime)
		{
			this.StopTimer();
		}
	}

	/// <summary>
	/// setup message info for user
	/// </summary>
	public void SetInfoMessage(string message)
	{
		// A null or empty message clears the text and hides the panel; any other message is shown.
		// SetState hides the panel again on every state change.
		if (this.infoPanelGui != null)
		{
			if (string.IsNullOrEmpty(message))
			{
				this.infoText.text = string.Empty;
				this.infoPanelGui.gameObject.SetActive(false);
			}
			else
			{
				this.infoText.text = message;
				this.infoPanelGui.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// The countdown is paused before the base form hides, and the deadline is kept for the next
	/// Show.
	/// </summary>
	public override void Hide()
	{
		this.PauseTimer();

		base.Hide();
	}

	/// <summary>
	/// Signs are requested only while the form manager's SignsUpdated flag is still false and the
	/// bar is not in the Lobby state. The flag is set right after the request, so the request is
	/// sent at most once until something else resets it. The server's reply arrives later through
	/// OnSignsReceived.
	/// </summary>
	public override void Show()
	{
		if (this.formManager != null && !this.formManager.SignsUpdated && this.type != FormType.Lobby &&
			this.networkManager != null)
		{
			LobbyRpcListener lobbyRpcListener = this.networkManager.Lobby;

			if (lobbyRpcListener != null)
			{
				lobbyRpcListener.GetSigns();

				this.formManager.SignsUpdated = true;
			}
		}

		// Resumes a paused countdown with the time left until the unchanged deadline. ResumeTimer
		// returns at once if nothing is paused.
		this.ResumeTimer();

		base.Show();
	}

	public override void Dispose()
	{
		if (this.formManager != null)
		{
			// A new delegate for the same target and method compares equal to the one added in
			// Init, so this removes that subscription.
			this.formManager.OnChangeMoney -= new FormManager.MoneyChangeHandler(this.ChangeMoney);
		}

		if (this.networkManager != null)
		{
			LobbyRpcListener lobbyRpcListener = this.networkManager.Lobby;

			if (lobbyRpcListener != null)
			{
				lobbyRpcListener.OnSignsInfo -= this.OnSignsReceived;
				lobbyRpcListener.OnFriendGroupInviteRecieve -= this.OnFriendGroupInviteRecieve;
				lobbyRpcListener.OnOnGuildInviteRecieve -= this.OnOnGuildInviteRecieve;
				lobbyRpcListener.OnOnGuildInviteRequestRecieve -= this.OnOnGuildInviteRequestRecieve;
			}

			ClientRpcListener clientRpcListener = this.networkManager.Client;

			if (clientRpcListener != null)
			{
				clientRpcListener.OnFriendGroupInviteRecieve -= this.OnFriendGroupInviteRecieve;
				clientRpcListener.OnLocationFriendInviteReceive -= this.OnLocationFriendInviteReceive;
				clientRpcListener.OnOnGuildInviteRecieve -= this.OnOnGuildInviteRecieve;
				clientRpcListener.OnOnGuildInviteRequestRecieve -= this.OnOnGuildInviteRequestRecieve;
			}
		}

		// Disposes both transition helpers and empties the list.
		if (this.moneyTransInfo != null)
		{
			for (int i = 0; i < this.moneyTransInfo.Count; i++)
			{
				if (this.moneyTransInfo[i] != null)
				{
					this.moneyTransInfo[i].Dispose();
				}
			}

			this.moneyTransInfo.Clear();
		}

		// remaining is empty at this point, so every sign frame is disposed.
		this.DestroyAllSignFrames();
		this.StopTimer();
		this.backButtonGui = null;
		this.shopButtonGui = null;
		this.freeButtonGui = null;
		this.premiumButtonGui = null;
		this.goldButtonGui = null;
		this.gemButtonGui = null;
		this.fsButtonGui = null;
		this.accessoriesButtonGui = null;
		GoldText = null;
		DiamondText = null;
		this.fsAnimator = null;
		this.shopButtonSignGui = null;
		this.premiumButtonSignGui = null;
		this.goldSignGui = null;
		this.emeraldSignGui = null;
		this.rankButtonSignGui = null;
		this.goldAnimator = null;
		this.gemAnimator = null;
		this.ballAnimator = null;
		this.goldTextAnimator = null;
		this.gemTextAnimator = null;
		this.ballTextAnimator = null;
		this.infoPanelGui = null;
		this.infoText = null;
		this.ballPanelGui = null;
		this.ballText = null;
		this.inviteQueue.Clear();

		// Detaches the two update handlers that InitControls attached to the Slices control and to
		// RootControl.
		this.slicesGui.OnUpdate -= this.OnUpdate;
		this.slicesGui = null;

		this.RootControl.OnUpdate -= this.OnInviteUpdate;

		base.Dispose();
	}

	/// <summary>
	/// Update
	/// </summary>
	private void OnUpdate(object sender, EventArgs e)
	{
		// full screen button
		if (this.animateFullScreenButton)
		{
			// Keeps the Flash flag on and adds time until the total passes
			// FULL_SCREEN_FLASH_DURATION, then sets it off. Example: at 60 frames a second, that
			// is about 300 frames of flashing. The back input calls OnFormBack on every update
			// where it reads true, unless key configuration editing is active.
			if (this.animateFullScreenTime > FULL_SCREEN_FLASH_DURATION)
			{
				if (this.fsAnimator != null)
				{
					this.fsAnimator.SetBool("Flash", false);
				}
			}
			else
			{
				if (this.fsAnimator != null)
				{
					this.fsAnimator.SetBool("Flash", true);
				}
				this.animateFullScreenTime += Time.deltaTime;
			}
		}

		// check android back button
		if (this.inputManager != null && this.formManager != null && this.inputManager.Back && !this.formManager.IsKeyConfigEditing)
		{
			this.formManager.OnFormBack(true);
		}
	}

	/// <summary>
	/// Shows the oldest queued invite when the panel is free, passing the shared location flag as
	/// it stands at that moment.
	/// </summary>
	private void OnInviteUpdate(object sender, EventArgs e)
	{
		// check invite
		if (this.invitePanelInfo != null && this.inviteQueue.Count > 0 && !this.invitePanelInfo.IsShown)
		{
			this.invitePanelInfo.Show(this.inviteQueue.Dequeue(), this.isLocationInvite);
		}
	}

	/// <summary>
	/// flash medal ball
	/// </summary>
	public void MedalFlash()
	{
		// Plays the same two animations that OnShowReward uses for gold and gems, but on the ball
		// medal icon and its label.
		if (this.ballAnimator != null)
		{
			this.ballAnimator.SetTrigger("flash");
		}
		if (this.ballTextAnimator != null)
		{
			this.ballTextAnimator.Play("start");
		}
	}

	/// <summary>
	/// Writes the count without any animation; MedalFlash is a separate call.
	/// </summary>
	public void SetMedalCount(int count)
	{
		if (this.ballText != null)
		{
			this.ballText.text = count.ToString();
		}
	}

	/// <summary>
	/// disable all sign and all adding money before game result of first game
	/// </summary>
	public void DisableOnFirstSession()
	{
		// Hides the navigation and purchase buttons and both money panels. The full-screen button,
		// the accessories button and the ball panel are left unchanged, and the next SetState call
		// can show the hidden controls again.
		if (this.backButtonGui != null)
		{
			this.backButtonGui.gameObject.SetActive(false);
		}
		if (this.shopButtonGui != null)
		{
			this.shopButtonGui.gameObject.SetActive(false);
		}
		if (this.freeButtonGui != null)
		{
			this.freeButtonGui.gameObject.SetActive(false);
		}
		if (this.premiumButtonGui != null)
		{
			this.premiumButtonGui.gameObject.SetActive(false);
		}
		if (this.goldPanelGui != null)
		{
			this.goldPanelGui.gameObject.SetActive(false);
		}
		if (this.gemPanelGui != null)
		{
			this.gemPanelGui.gameObject.SetActive(false);
		}
		if (this.goldButtonGui != null)
		{
			this.goldButtonGui.gameObject.SetActive(false);
		}
		if (this.gemButtonGui != null)
		{
			this.gemButtonGui.gameObject.SetActive(false);
		}
	}
}
