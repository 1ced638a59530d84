/*
 * Shows the lobby form for inviting friends and exchanging gifts with them, with friend lists
 * drawn from the social network or from the game server. Show builds the filter toggles from the
 * config settings and requests a friend list for the selected filter. A social-network list takes
 * two steps: the friends' login names go to the lobby server, and only friends it resolves to a
 * login id are shown. The server's own friend list skips that lookup. Both routes end in
 * AddFriends, which reuses a pool of friend frames, marks pending received gifts with signs and
 * resizes the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Jboy;
using Assets.Scripts.Server;

class ShareWithFriendsForm : GuiForm
{
	/// <summary>
	/// Number of seconds OnUpdate waits before it asks the social network for the friend list
	/// again.
	/// </summary>
	const float UPDATE_FREQ = 10f;

	protected GuiControl EmptyPanel;
	protected GuiControl BonusPanel;
	protected GuiControl InfoPanel;
	GuiControl Panel;
	GridLayoutGroup Grid;
	ToggleGroup ToggleGroup;
	protected Button InviteButton;
	protected Button InviteFriendsButton;
	protected Text InviteButtonText;
	GuiControl PanelTop;
	GridLayoutGroup GridTop;
	ToggleGroup ToggleGroupTop;

	protected Text inviteFriendText;
	Text EmptyPanelText;
	Text FriendAcceptedValue;
	Text FriendRankAchievedValue;
	Text FriendRankAchievedText;
	protected Animator InviteButtonAnimator;

	GuiControl birdContainerInvite;

	/// <summary>
	/// Id of the bird loaded by Show and destroyed by Hide; -1 means none is loaded.
	/// </summary>
	int currentBirdId = -1;

	/// <summary>
	/// Passed unchanged to SendPersonFriendGift; this class never changes it from -1.
	/// </summary>
	protected int eventId = -1;
	AppConfig config;
	/// <summary>
	/// Pool of friend frames, reused by index across refreshes; surplus frames are disabled rather
	/// than removed.
	/// </summary>
	List<SocialFriendFrame> frames = new List<SocialFriendFrame>();
	protected List<SocialFilterFrame> filters = new List<SocialFilterFrame>();
	/// <summary>
	/// Index into filters of the selected filter, or -1 when none is selected.
	/// </summary>
	protected int currentFilterId = -1;
	/// <summary>
	/// Question signs placed on frames that have a gift waiting to be received; they are disposed
	/// in Dispose.
	/// </summary>
	List<BaseSignFrame> signFrames = new List<BaseSignFrame>();
	/// <summary>
	/// Holds the social friends between OnFriendsRequest and the login-name response that fills in
	/// their server data.
	/// </summary>
	List<SocialFriendInfo> friendsList = new List<SocialFriendInfo>();

	ExternalInterface javaScript;
	ILogger logger;

	/// <summary>
	/// -1 means the refresh timer in OnUpdate has not started yet.
	/// </summary>
	float updateTime = -1f;

	public ShareWithFriendsForm(FormManager formManager, EntityManager entityManager, NetworkManager networkManager, AppConfig config, ExternalInterface javaScript, ILogger logger, PlayerPersistentData playerData)
		: base(formManager, networkManager, entityManager, playerData)
	{
		this.config = config;
		this.javaScript = javaScript;
		this.logger = logger;
	}

	protected virtual bool IsInviteMod { get { return true; } }

	protected override GameObject GetDefaultGuiControl()
	{
		return InviteButton.gameObject;
	}

	/// <summary>
	/// Returns the selected filter's ExternMod, or an empty string when no filter is selected or
	/// the index is past the end of filters. The value "getthegun" switches the form to the
	/// server's friend list.
	/// </summary>
	string ExternModText
	{
		get
		{
			if(filters.Count > currentFilterId && currentFilterId != -1)
			{
				return filters[currentFilterId].Data.ExternMod;
			}

			return string.Empty;
		}
	}

	string FilterText
	{
		get
		{
			if(filters.Count > currentFilterId && currentFilterId != -1)
			{
				return filters[currentFilterId].Data.Filter;
			}

			return string.Empty;
		}
	}

	string FilterUrl
	{
		get
		{
			if(filters.Count > currentFilterId && currentFilterId != -1)
			{
				return filters[currentFilterId].Data.Url;
			}
			
			return string.Empty;
		}
	}

	/// <summary>
	/// Gets the format template of the empty-panel text from its TextControl; Show fills in slots
	/// {0} and {1} with the bonus rank and gold.
	/// </summary>
	string emptyPanelTemp
	{
		get
		{
			if(EmptyPanelText != null)
			{
				TextControl temp = EmptyPanelText.GetComponent<TextControl>();
				if(temp != null)
				{
					return temp.TemplateText;
				}
			}

			return string.Empty;
		}
	}

	/// <summary>
	/// Format template of the rank text; Show fills in slot {0} with the bonus rank.
	/// </summary>
	string friendRankTemp
	{
		get
		{
			if(FriendRankAchievedText != null)
			{
				TextControl temp = FriendRankAchievedText.GetComponent<TextControl>();
				if(temp != null)
				{
					return temp.TemplateText;
				}
			}
			
			return string.Empty;
		}
	}


	protected virtual List<SocialFriendFrame> Frames
	{
		get
		{
			return frames;
		}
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
			return FormType.ShareWithFriends;
		}
	}

	public override string PrefabName
	{
		get
		{
			return "ShareWithFriendsForm";
		}
	}

	protected virtual string InviteButtonLocalization
	{
		get
		{
			return "lobby_friend_bonus_invite_friends";
		}
	}


	/// <summary>
	/// Nothing is wired up unless the base class created Root and RootControl. The social events
	/// are subscribed only while Type is ShareWithFriends, and Type can be overridden, but the
	/// lobby server events are always subscribed.
	/// </summary>
	public override void Init(GameObject sceneRoot)
	{
		base.Init(sceneRoot);

		if(Root == null || RootControl == null)
		{
			return;
		}

		InitControls();


		if(Type == FormType.ShareWithFriends)
		{
			ISocialNetwork social = SocialNetworkManager.Instance.GetSocial();
			social.OnFriendListReceived += OnFriendsRequest;
			social.OnInviteReceived += OnInviteRequest;
		}

		networkManager.Lobby.OnDorrenixFriendsListResponse += OnDorrenixFriendsListResponse;
		networkManager.Lobby.OnSocialFriendReferersResponse += OnSocialFriendReferersResponse;
	}

	/// <summary>
	/// Looks up each control by its path in the prefab and leaves a field null when that part is
	/// absent, so later code checks most of these fields before using them.
	/// </summary>
	public void InitControls()
	{
		EmptyPanel = RootControl.Find("EmptyPanel");
		if (EmptyPanel != null)
		{
			GuiControl red = EmptyPanel.Find("Red");
			if (red != null)
			{
				GuiControl text = red.Find("Text");
				if(text != null)
				{
					EmptyPanelText = text.GetComponent<Text>();
				}
			}
		}

		BonusPanel = RootControl.Find("BonusInfo");
		InfoPanel = RootControl.Find("InfoPanel");
		if(InfoPanel != null)
		{
			GuiControl acceptedValue = InfoPanel.Find("AcceptedValue");
			if(acceptedValue != null)
			{
				FriendAcceptedValue = acceptedValue.GetComponent<Text>();
			}

			GuiControl rankValue = InfoPanel.Find("SergantValue");
			if(rankValue != null)
			{
				FriendRankAchievedValue = rankValue.GetComponent<Text>();
			}

			GuiControl rankText = InfoPanel.Find("SergantText");
			if(rankText != null)
			{
				FriendRankAchievedText = rankText.GetComponent<Text>();
			}
		}

		GuiControl inviteButton = RootControl.Find("InviteButton");
		if(inviteButton != null)
		{
			InviteButton = inviteButton.GetComponent<Button>();
			if(InviteButton != null)
			{
				InviteButton.onClick.AddListener(() => {OnInviteClick();});
			}

			GuiControl temp = inviteButton.Find("Text");
			if(temp != null)
			{
				InviteButtonText = temp.GetComponent<Text>();
			}

			InviteButtonAnimator = inviteButton.GetComponent<Animator>();

			birdContainerInvite = inviteButton.Find("BirdContainer");
		}

		GuiControl inviteFriendsButton = RootControl.Find("InviteFriendsButton");
		if(inviteFriendsButton != null)
		{
			InviteFriendsButton = inviteFriendsButton.GetComponent<Button>();
			if(InviteFriendsButton != null)
			{
				// This button only has an effect when Type has been overridden to
				// LobbyFriendsForm; it then opens the share form.
				InviteFriendsButton.onClick.AddListener(() => {
					if(Type == FormType.LobbyFriendsForm)
					{
						FormOpenButtonClick(FormType.ShareWithFriends);
					}
				});
			}
			
			GuiControl temp = inviteFriendsButton.Find("Text");
			if(temp != null)
			{
				inviteFriendText = temp.GetComponent<Text>();
			}
		}

		GuiControl center = RootControl.Find("Center");
		if(center != null)
		{
			Panel = center.Find("Panel");
			if(Panel != null)
			{
				ToggleGroup = Panel.GetComponent<ToggleGroup>();
				Grid = Panel.GetComponent<GridLayoutGroup>();
			}
		}

		GuiControl top = RootControl.Find("Top");
		if(top != null)
		{
			PanelTop = top.Find("Panel");
			if(PanelTop != null)
			{
				ToggleGroupTop = PanelTop.GetComponent<ToggleGroup>();
				GridTop = PanelTop.GetComponent<GridLayoutGroup>();
			}
		}
	}

	/// <summary>
	/// Sends one invite to all friends through the selected filter's extern mod, then takes the web
	/// player out of full screen. Clicks are ignored while the form is closed.
	/// </summary>
	protected virtual void OnInviteClick()
	{
		if(IsOpen)
		{
			formManager.SendAllFriendsInvite(ExternModText);
			formManager.WebplayerSwitchToWindowed();
		}
	}

	/// <summary>
	/// Runs when a filter toggle changes. Picking the filter that is already selected does nothing.
	/// Otherwise the old frames are disabled at once, so the previous list does not stay on screen
	/// while the new one loads. The "getthegun" filter asks the game server for friends and hides
	/// the invite button and info panel. Any other filter asks the social network and shows them
	/// again.
	/// </summary>
	void FilterValueChange(int id, GuiControl sign)
	{
		if(currentFilterId == id)
		{
			return;
		}

		currentFilterId = id;

		for(int i = 0; i < Frames.Count; i++)
		{
			Frames[i].Disable();
		}

		if(ExternModText == "getthegun")
		{
			networkManager.Lobby.SendDorrenixFriendsListRequest();

			if(InviteButton != null)
			{
				InviteButton.gameObject.SetActive(false);
			}

			if(InfoPanel != null)
			{
				InfoPanel.gameObject.SetActive(false);
			}

		}
		else
		{
			ISocialNetwork social = SocialNetworkManager.Instance.GetSocial();
			social.GetFriends(FilterUrl, FilterText, ExternModText);

			// The loading indicator is only shown when the filter has no URL; AddFriends hides it
			// again once a list arrives.
			if(string.IsNullOrEmpty(FilterUrl))
			{
				formManager.ShowIndicator(true, IndicatorAlign.Center);
			}

			if(InviteButton != null)
			{
				InviteButton.gameObject.SetActive(true);
			}

			if(InfoPanel != null)
			{
				InfoPanel.gameObject.SetActive(true);
			}
		}
	}



	/// <summary>
	/// Shows the server's counts of friends who accepted an invite and friends who reached the
	/// bonus rank.
	/// </summary>
	void OnSocialFriendReferersResponse(int accepted, int rankAchieved)
	{
		if(FriendAcceptedValue != null)
		{
			FriendAcceptedValue.text = accepted.ToString();
		}

		if(FriendRankAchievedValue != null)
		{
			FriendRankAchievedValue.text = rankAchieved.ToString();
		}
	}

	/// <summary>
	/// Turns the server's friend entries into SocialFriendInfo, marks every one online and shows
	/// them directly, with no login-name lookup.
	/// </summary>
	void OnDorrenixFriendsListResponse(List<SimpleFriendDorrenixInfo> friendList)
	{
		if(!IsOpen)
		{
			return;
		}


		List<SocialFriendInfo> temp = new List<SocialFriendInfo>();
		for(int i = 0; i < friendList.Count; i++)
		{
			SocialFriendInfo item = new SocialFriendInfo(friendList[i].LoginId, friendList[i].Name, friendList[i].SkillId, friendList[i].Type);
			item.LoginOnline = true; 
			item.LoginRating = friendList[i].Rating;
			temp.Add(item);
		}
		
		AddFriends(temp);

	}

	/// <summary>
	/// "all" marks every frame that is not a user as invited. Any other id must have the form
	/// social:id. It is split only at the first colon, so "a:b:c" gives social "a" and id "b:c".
	/// Only the first frame that matches both parts is marked, and input with no colon or an empty
	/// part is ignored.
	/// </summary>
	void OnInviteRequest(string inviteId)
	{

		if(inviteId == "all")
		{
			for(int i = 0; i < Frames.Count; i++)
			{
				if(!Frames[i].Data.IsUser)
				{
					Frames[i].IsInviteSended();	
				}
			}
		}
		else
		{
			
			string social = string.Empty;
			string id = string.Empty;
			
			string[] data = inviteId.Split(new char[]{':'}, 2);
			
			if(data.Length == 2)
			{
				social = data[0];
				id = data[1];
			}
			
			if(string.IsNullOrEmpty(social) || string.IsNullOrEmpty(id))
			{
				return;
			}

			for(int i = 0; i < Frames.Count; i++)
			{
				if(Frames[i].Data.Social == social && Frames[i].Data.Id == id)
				{
					Frames[i].IsInviteSended();	
					break;
				}
			}
		}

	}


	/// <summary>
	/// Keeps the friends of the selected social network and asks the lobby server for their login
	/// data. If any friend's Social differs from the selected extern mod, the method returns
	/// without sending the request and keeps what it collected so far.
	/// </summary>
	void OnFriendsRequest(FriendCallback callback, List<SocialFriendInfo> friends)
	{
		if(!IsOpen)
		{
			return;
		}

		if(friends != null)
		{
			friendsList = new List<SocialFriendInfo>();

			List<string> friendNames = new List<string>();
			for (int i = 0; i < friends.Count; ++i)
			{
				if(friends[i].Social == ExternModText)
				{

					friendsList.Add(friends[i]);
					friendNames.Add(friends[i].LoginName);
				}
				else
				{
					return;
				}
			}

			// The handler is added again for each list received and removes itself when its
			// response arrives; PrefabName is sent as the prefix that identifies the reply.
			networkManager.Lobby.OnFriendLoginNameResponse += OnFriendLoginNameResponse;
			networkManager.Lobby.SendFriendLoginNameRequest(friendNames.ToArray(), PrefabName);

		}

	}

	/// <summary>
	/// Only replies tagged with this form's PrefabName are handled. Each friend is matched to a
	/// server login by login name and takes that login's id, level and online state. Friends left
	/// with login id -1 are then dropped before the list is shown.
	/// </summary>
	void OnFriendLoginNameResponse(string prefix, LoginsInfoData LoginsInfo)
	{
		if(!IsOpen || prefix != PrefabName)
		{
			return;
		}

		if(networkManager != null)
		{
			networkManager.Lobby.OnFriendLoginNameResponse -= OnFriendLoginNameResponse;
		}

		for (int i = 0; i < friendsList.Count; i++) 
		{
			for (int j = 0; j < LoginsInfo.logins.Count; j++) 
			{
				if(friendsList[i].LoginName == LoginsInfo.logins[j].loginName)
				{
					friendsList[i].LoginId = LoginsInfo.logins[j].loginId;       
					friendsList[i].LoginLevel = LoginsInfo.logins[j].loginLevel;     
					friendsList[i].LoginOnline = LoginsInfo.logins[j].loginOnline;

					break;
				}
			}
		}

		friendsList.RemoveAll(value => value.LoginId == -1);


		AddFriends(friendsList);
	}

	/// <summary>
	/// Nothing happens without the center panel. The first Frames.Count friends reuse existing
	/// frames, and a new frame is created for each extra friend. Event handlers are attached only
	/// when a frame is created, so reused frames are not subscribed twice. After the loop,
	/// friendCount equals friends.Count.
	/// </summary>
	public void AddFriends(List<SocialFriendInfo> friends)
	{
		if(Panel != null)
		{
			bool sendGiftExist = false;
			int friendCount = 0;

			for(int i = 0; i < friends.Count; i++)
			{
				if(i < Frames.Count)
				{
					Frames[i].IsInviteMode = IsInviteMod;
					Frames[i].Data = friends[i];
					Frames[i].Enable();
				}
				else
				{
					SocialFriendFrame frame = new SocialFriendFrame(formManager, localizationManager, logger);
					frame.SetItemFrame(Panel.Transform);
					frame.IsInviteMode = IsInviteMod;
					frame.Data = friends[i];
					frame.OnSendGiftId += OnSendGift;
					frame.OnRecieveGiftId += OnRecieveGift;
					frame.OnDeleteDorrenixFriend += OnDeleteDorrenixFriend;
					frame.Enable();

					Frames.Add(frame);
				}

				if(friends[i].Status == GiftStatus.Send)
				{
					sendGiftExist = true;
				}

				friendCount = i + 1;
			}

			// Friends with a received gift get a question sign, added once per frame; all other
			// frames lose their sign.
			for(int i = 0; i < friendCount; i++)
			{
				SocialFriendFrame item = Frames[i];

				if(item == null)
				{
					continue;
				}

				if(friends[i].Status == GiftStatus.Recieve)
				{
					BaseSignFrame frame = Utils.FindSign(signFrames, item.SignGui);
					if(frame == null)
					{					
						Utils.CreateSign(signFrames, item.SignGui, SignType.Question, formManager);
					}
				}
				else
				{
					Utils.DestroySign(signFrames, item.SignGui, false);
				}
			}


			// Frames left over from a longer earlier list are hidden, so only the current friends
			// show.
			for(int i = friendCount; i < Frames.Count; i++)
			{
				Frames[i].Disable();
			}
		
			EmptyPanel.gameObject.SetActive(friendCount == 0);
			UpdatePanelSize();
			// The share form always enables the invite button; other form types enable it only
			// when at least one friend has gift status Send.
			SetInviteButtonEnabled(sendGiftExist || Type == FormType.ShareWithFriends);
			
			if(formManager != null)
			{
				formManager.ShowIndicator(false);
			}
		}
	}

	/// <summary>
	/// Sends the delete request for that friend to the lobby server; this method does not change
	/// the list shown.
	/// </summary>
	void OnDeleteDorrenixFriend(int id)
	{
		if(networkManager != null)
		{
			networkManager.Lobby.SendDorrenixFriendDelete(id);
		}
	}	
	/// <summary>
	/// The sign is removed right away, before the server is told that the gift was received.
	/// </summary>
	void OnRecieveGift(int id, GuiControl sign)
	{
		if(formManager != null)
		{
			formManager.PlaySound("btn_click");
		}

		Utils.DestroySign(signFrames, sign, false);

		if(networkManager != null)
		{
			networkManager.Lobby.SendFriendGiftRecieve(id);
		}
	}
	/// <summary>
	/// Marks the gift on the lobby server, then sends it through the social side with the friend's
	/// external id and mod.
	/// </summary>
	void OnSendGift(int id, string externId, string externMod)
	{
		if(formManager != null)
		{
			formManager.PlaySound("btn_click");
		}

		if(networkManager != null)
		{
			networkManager.Lobby.SendFriendGiftFor(id);
		}

		if(formManager != null)
		{
			formManager.SendPersonFriendGift(externId, eventId, externMod);
		}
	}

	/// <summary>
	/// Counts only the active children of the panel and lays them out two per row, rounding up. For
	/// example, 5 active items give 3 rows, so the height is the top and bottom padding plus 3 cell
	/// heights plus 2 spacings. Only the height is changed; the width stays as it was.
	/// </summary>
	public void UpdatePanelSize()
	{
		if(Panel == null || Grid == null)
		{
			return;
		}

		int itemCount = Panel.Transform.childCount;
		int numDeactive = 0;
		for(int i = 0; i < itemCount; i++)
		{
			if(!Panel.Transform.GetChild(i).gameObject.activeSelf)
			{
				numDeactive++;
			}
		}

		itemCount -= numDeactive;


		if(itemCount % 2 == 0)
		{
			itemCount /= 2;
		}
		else
		{
			itemCount = itemCount / 2 + 1;
		}

		float height = Grid.padding.top + Grid.padding.bottom;
		height += Grid.cellSize.y * itemCount + Grid.spacing.y * (itemCount - 1);
		
		Panel.GetComponent<RectTransform>().sizeDelta = new Vector2(Panel.GetComponent<RectTransform>().sizeDelta.x, height);
	}

	/// <summary>
	/// The opposite trigger is reset first, so a trigger still queued from an earlier call cannot
	/// switch the animator back.
	/// </summary>
	protected void SetInviteButtonEnabled(bool value)
	{
		if(InviteButtonAnimator == null)
		{
			return;
		}

		if(value)
		{
			InviteButtonAnimator.ResetTrigger("Disabled");
			InviteButtonAnimator.SetTrigger("Normal");
		}
		else
		{
			InviteButtonAnimator.ResetTrigger("Normal");
			InviteButtonAnimator.SetTrigger("Disabled");
		}	

		if(InviteButton != null)
		{
			InviteButton.interactable = value;
		}
	}


	/// <summary>
	/// Filter frames are created on the first Show only, and later Shows just enable them again.
	/// The first filter whose Enable is true becomes the selected one and the only toggle that is
	/// on. With Enable flags false, true, true, currentFilterId becomes 1. After that, the referrer
	/// counts and the friend list for the selected filter are requested.
	/// </summary>
	public override void Show()
	{
		if(Type == FormType.ShareWithFriends)
		{
			if(InviteButtonText != null && localizationManager != null)
			{
				InviteButtonText.text = localizationManager.Translate(InviteButtonLocalization);
			}

			if(InviteFriendsButton != null)
			{
				InviteFriendsButton.gameObject.SetActive(false);
			}

			if(InfoPanel != null)
			{
				InfoPanel.gameObject.SetActive(true);
			}

			if(BonusPanel != null)
			{
				BonusPanel.gameObject.SetActive(false);
			}

			if(EmptyPanel != null)
			{
				EmptyPanel.gameObject.SetActive(true);
			}

			//ALL FILTERS

			if(filters.Count == 0)
			{
				if(config != null)
				{
					SocialFilterInfo[] data = config.Settings.GetSocialFilterInfos();
					
					if(data.Length > 0)
					{
						bool checkedFilter = false;
						for(int i = 0; i < data.Length; i++)
						{
							SocialFilterFrame frame = new SocialFilterFrame(formManager, localizationManager);
							frame.SetItemFrame(PanelTop.Transform);
							frame.Data = data[i];
							frame.FilterId = i;
							frame.ToggleGroup = ToggleGroupTop;
							frame.Toggle.isOn = (data[i].Enable && !checkedFilter);
							frame.ValueChange += FilterValueChange;
							
							if(!checkedFilter)
							{
								checkedFilter = data[i].Enable;
								if(checkedFilter)
								{
									currentFilterId = i;
								}
							}
							
							frame.Enable();
							
							filters.Add(frame);
						}
					}
				}
			}
			else
			{
				for(int i = 0; i < filters.Count; i++)
				{
					filters[i].Enable();
				}
			}
			

			networkManager.Lobby.SendSocialFriendReferersRequest();

			if(ExternModText == "getthegun")
			{
				networkManager.Lobby.SendDorrenixFriendsListRequest();
			}
			else
			{
				ISocialNetwork social = SocialNetworkManager.Instance.GetSocial();
				social.GetFriends(FilterUrl, FilterText, ExternModText);
			}
		}

		if(EmptyPanelText != null)
		{
			EmptyPanelText.text = string.Format(emptyPanelTemp, formManager.SocialFriendBonusRank, formManager.SocialFriendBonusGold);
		}

		if(FriendRankAchievedText != null)
		{
			FriendRankAchievedText.text = string.Format(friendRankTemp, formManager.SocialFriendBonusRank);
		}

		base.Show();
		
		// The invite button and info panel are shown or hidden again after base.Show, to match the
		// selected filter. The button is only usable when a filter is selected.
		if(Type == FormType.ShareWithFriends)
		{
			if(ExternModText == "getthegun")
			{
				if(InviteButton != null)
				{
					InviteButton.gameObject.SetActive(false);
				}
				
				if(InfoPanel != null)
				{
					InfoPanel.gameObject.SetActive(false);
				}
			}
			else
			{
				if(InviteButton != null)
				{
					InviteButton.gameObject.SetActive(true);
				}
				
				if(InfoPanel != null)
				{
					InfoPanel.gameObject.SetActive(true);
				}
			}

			SetInviteButtonEnabled(currentFilterId != -1);

			if(formManager != null)
			{
				// Id 5 is the one GetBirdParentTransform maps to the bird container inside the
				// invite button.
				currentBirdId = 5;
				formManager.BirdLoad("bird01", currentBirdId);
			}
		}
		
		// The loading indicator stays on only when the selected filter is enabled and is not
		// "getthegun"; AddFriends turns it off when the list arrives.
		if(formManager != null)
		{
			bool showIndicator = false;

			SocialFilterInfo[] data = config.Settings.GetSocialFilterInfos();
			
			if(data.Length > 0)
			{
				for(int i = 0; i < data.Length; i++)
				{
					if(
						data[i].Enable &&
						data[i].ExternMod != "getthegun" &&
						i == currentFilterId
					)
					{
						showIndicator = data[i].Enable;
					}
				}
			}

			formManager.ShowIndicator(showIndicator, IndicatorAlign.Center);
		}
	}

	/// <summary>
	/// Resetting updateTime restarts the refresh timer on the next OnUpdate. In "getthegun" mode
	/// the invite button and info panel, hidden there, are shown again.
	/// </summary>
	public override void Hide()
	{
		if(formManager != null)
		{
			formManager.SignsUpdated = false;
			formManager.ShowIndicator(false);
		}

		
		for(int i = 0; i < filters.Count; i++)
		{
			filters[i].Disable();
		}

		for(int i = 0; i < Frames.Count; i++)
		{
			Frames[i].Disable();
		}

		updateTime = -1f;

		if(formManager != null)
		{
			formManager.DestroyBird(currentBirdId);
		}

		if(Type == FormType.ShareWithFriends && ExternModText == "getthegun")
		{
			if(InviteButton != null)
			{
				InviteButton.gameObject.SetActive(true);
			}
			
			if(InfoPanel != null)
			{
				InfoPanel.gameObject.SetActive(true);
			}
			
		}

		base.Hide();
	}

	/// <summary>
	/// The social events are removed only on web player platforms, but the lobby events are always
	/// removed. Control references are cleared before base.Dispose.
	/// </summary>
	public override void Dispose()
	{
		DestroyAllSignFrames();

		if(Application.platform == RuntimePlatform.OSXWebPlayer ||
		   Application.platform == RuntimePlatform.WindowsWebPlayer)
		{
			if(Type == FormType.ShareWithFriends)
			{
				ISocialNetwork social = SocialNetworkManager.Instance.GetSocial();
				social.OnFriendListReceived -= OnFriendsRequest;
				social.OnInviteReceived -= OnInviteRequest;
			}
		}

		if(networkManager != null)
		{
			networkManager.Lobby.OnDorrenixFriendsListResponse -= OnDorrenixFriendsListResponse;
			networkManager.Lobby.OnSocialFriendReferersResponse -= OnSocialFriendReferersResponse;
		}

		EmptyPanel = null;
		BonusPanel = null;
		InfoPanel = null;
		
		InviteButton = null;
		InviteFriendsButton = null;
		InviteButtonText = null;
		InviteButtonAnimator = null;
		
		Panel = null;
		Grid = null;
		ToggleGroup = null;
		
		PanelTop = null;
		GridTop = null;
		ToggleGroupTop = null;

		birdContainerInvite = null;
		currentBirdId = -1;

		base.Dispose();
	}

	void DestroyAllSignFrames()
	{
		for(int i = 0; i < signFrames.Count; i++)
		{
			signFrames[i].Dispose();
		}
		signFrames.Clear();
	}

	/// <summary>
	/// Works as a two-step timer. The first call records the time. The first call at least 10
	/// seconds later refreshes the list and clears the time, so the next call starts the wait
	/// again.
	/// </summary>
	void OnUpdate(object sender, EventArgs e)
	{
		if(updateTime == -1f)
		{
			updateTime = Time.time;
		}
		else if(Time.time - updateTime >= UPDATE_FREQ)
		{
			UpdateContent();

			updateTime = -1f;
		}
	}

	/// <summary>
	/// Asks the social network for the selected filter's list again, even in "getthegun" mode; the
	/// result arrives through OnFriendsRequest.
	/// </summary>
	protected virtual void UpdateContent()
	{
		if(!IsOpen)
		{
			return;
		}
		ISocialNetwork social = SocialNetworkManager.Instance.GetSocial();
		social.GetFriends(FilterUrl, FilterText, ExternModText);
	}

	/// <summary>
	/// Only id 5 has a parent here, the bird container in the invite button; any other id gets
	/// null.
	/// </summary>
	public override Transform GetBirdParentTransform(int id)
	{
		if(id == 5)
		{
			return birdContainerInvite.gameObject.transform;
		}
		
		return null;
	}
}
