/*
 * Drives the lobby screen where a player forms a friend or guild group before a match, and a
 * comparer that orders friend entries. The form's lifecycle is Init (once, after the scene root
 * exists), then Show and Hide any number of times, then Dispose. Friend data flows in stages: the
 * social network's friend list or a timed refresh asks the lobby server for group info, and the
 * replies are merged into friendsList and drawn as SocialGroupFrame rows through AddFriends.
 * Ready-status replies fill the three team slots, where slot 0 is always the local player. Most
 * handlers do nothing while the form is closed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Assets.Scripts.CommonServerData.Entries;
using System.Collections;
using System.Collections.Generic;
using System;
using Assets.Scripts.Server;

internal class LobbyGroupSearchForm : GuiForm
{
	// Fields
	private const float UPDATE_FREQ = 5f;
	private Text friendOnlineText;
	private Button InviteFriendsButton;
	private Button LeaveGroupButton;
	private GuiControl Panel;
	private GridLayoutGroup Grid;
	private GuiControl FriendPanel;
	private GridLayoutGroup FriendGrid;
	private GuiControl bagPanel;
	/// <summary>
	/// One slot per bag item the server can report, filled in report order by OnBagItemsIcon.
	/// </summary>
	private GuiControl[] bagItems;
	/// <summary>
	/// team, places and frames run in parallel over three slots: index 0 is the local player, and 1
	/// and 2 hold the other group members in the order the server lists them.
	/// </summary>
	private GuiControl[] team;
	private GuiControl[] places;
	private SocialTeamFrame[] frames;
	/// <summary>
	/// Rows are reused across refreshes and grow as needed; surplus rows are disabled, not removed.
	/// </summary>
	private List<SocialGroupFrame> friendFrames;
	private ExternalInterface javaScript;
	private AppConfig config;
	private ILogger log;
	/// <summary>
	/// Set true by each Show so only the first ready-status reply after opening moves the selection
	/// to the default control.
	/// </summary>
	private bool selectStartButton;
	/// <summary>
	/// Local player plus the other members shown in slots 1 and up; compared with MaxGroupPersons
	/// to decide whether a friend's group can still be joined.
	/// </summary>
	private int groupCount;
	private List<SocialFriendInfo> friendsList;
	/// <summary>
	/// -1 means no refresh timer is running; any other value is the Time.time at which the current
	/// five-second wait began.
	/// </summary>
	private float updateTime;

	// Methods
	public LobbyGroupSearchForm(FormManager formManager, EntityManager entityManager, AppConfig config, ExternalInterface javaScript, ILogger logger, PlayerPersistentData playerData, NetworkManager networkManager) : base(formManager, networkManager, entityManager, playerData)
	{
		// Three team slots and four bag slots; the loops and slot numbers used by the methods
		// below depend on these sizes.
		this.team = new GuiControl[3];
		this.places = new GuiControl[3];
		this.frames = new SocialTeamFrame[3];
		this.friendFrames = new List<SocialGroupFrame>();
		this.bagItems = new GuiControl[4];
		this.selectStartButton = true;
		this.groupCount = 1;
		this.friendsList = new List<SocialFriendInfo>();
		this.updateTime = -1f;
		this.config = config;
		this.javaScript = javaScript;
		this.log = logger;
	}

	/// <summary>
	/// Prefers the local player's play button once slot 0 has a frame; until then falls back to the
	/// invite button.
	/// </summary>
	protected override GameObject GetDefaultGuiControl()
	{
		if (this.frames.Length > 0)
		{
			SocialTeamFrame myFrame = this.frames[0];
			if (myFrame != null && myFrame.PlayButton != null)
			{
				return myFrame.PlayButton.gameObject;
			}
		}
		return this.InviteFriendsButton.gameObject;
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
			return FormType.LobbyGroupSearchForm;
		}
	}

	public override string PrefabName
	{
		get
		{
			return "LobbyGroupSearchForm";
		}
	}

	/// <summary>
	/// Subscriptions made here are matched by the removals in Dispose. If the base class produced
	/// no root, no controls are looked up and no events are subscribed.
	/// </summary>
	public override void Init(GameObject sceneRoot)
	{
		base.Init(sceneRoot);
		if (this.Root == null || this.RootControl == null)
		{
			return;
		}
		this.InitControls();
		ISocialNetwork socialNetwork = SocialNetworkManager.Instance.GetSocial();
		socialNetwork.OnFriendListReceived += new ISocialNetwork.FriendListHandler(this.OnFriendsRequest);
		this.networkManager.Lobby.OnFriendGroupInfo += new LobbyRpcListener.FriendsGroupInfoHandler(this.OnFriendGroupInfo);
		this.networkManager.Lobby.OnFriendGroupInfoChange += new LobbyRpcListener.FriendGroupInfoChangeHandler(this.OnFriendGroupInfoChange);
		this.networkManager.Lobby.OnFriendGroupReadyStatus += new LobbyRpcListener.FriendGroupReadyStatusHandler(this.OnFriendGroupReadyStatus);
		this.networkManager.Lobby.OnGuildGroupResponse += new LobbyRpcListener.GuildGroupResponseHandler(this.OnGuildGroupResponse);
	}

	/// <summary>
	/// Rebuilds the team slots from the group list the server sends. Every member other than the
	/// local player takes the next slot from 1 upward, and the local entry only refreshes slot 0's
	/// rating when it is not ready. For example, a list holding the local player and one friend
	/// fills slot 1, ends with index 2 and groupCount 2, shows the leave button and disables slot
	/// 2.
	/// </summary>
	private void OnFriendGroupReadyStatus(PersonsGroupInfo pgi, bool needRefresh)
	{
		if (IsOpen && this.formManager != null)
		{
			// The member id list is rebuilt from scratch, and only while the form is open, so the
			// form manager sees just the current members.
			this.formManager.groupMembersIds.Clear();
		}
		int num = 0;
		int index = 1;
		num = 0;
		while (num < pgi.personList.Count)
		{
			if (pgi.personList[num].loginId != this.playerData.LoginId)
			{
                // A frame is created only the first time a slot is used; later replies refill the
                // existing frame.
                if (this.frames[index] == null)
                {
                    SocialTeamFrame frame = new SocialTeamFrame(this.formManager, this.localizationManager, this.playerData);
                    frame.SetItemFrame(this.team[index].Transform);
                    frame.IsMyPerson = false;
                    frame.Data = pgi.personList[num];
                    frame.OnPlayButtonClick += delegate ()
                    {
                        if (this.formManager != null)
                        {
                            this.formManager.SearchForGroup();
                        }
                    };
                    frame.Enable();
                    this.frames[index] = frame;
                }
                else
                {
                    this.frames[index].IsMyPerson = false;
                    this.frames[index].Data = pgi.personList[num];
                    this.frames[index].Enable();
                }
				if (this.places[index] != null)
				{
					this.places[index].gameObject.SetActive(true);
				}
				index++;
				if (IsOpen && this.formManager != null)
				{
					this.formManager.groupMembersIds.Add(pgi.personList[num].loginId);
				}
			}
			else if (!pgi.personList[num].bReady && this.frames[0] != null)
			{
				this.frames[0].IsMyPerson = true;
				this.frames[0].UpdateRating(this.playerData.GetRating((PersonType)this.playerData.LoginInfo.SelectedPersonType));
			}
			num++;
		}
		this.groupCount = index;
		if (this.LeaveGroupButton != null)
		{
			this.LeaveGroupButton.gameObject.SetActive((this.groupCount > 1));
		}
		// Slots the reply did not fill are hidden so members who left disappear.
		for (int i = index; i < this.frames.Length; i++)
		{
			if (this.frames[i] != null)
			{
				this.frames[i].Disable();
			}
			if (this.places[i] != null)
			{
				this.places[i].gameObject.SetActive(false);
			}
		}
		if (needRefresh)
		{
			this.RefreshFriendsList();
		}
		if (IsOpen && this.selectStartButton)
		{
			this.SelectDefaultGuiControl();
			this.selectStartButton = false;
		}
	}

	/// <summary>
	/// Builds the friend rows from a group-info reply. Each DorrenixItems entry becomes a new row.
	/// An Items entry appears only if its LoginId matches a friend already in friendsList, and that
	/// friend's group fields are updated in place. Entries are marked joinable when their group
	/// size plus ours fits MaxGroupPersons; for example, a group of 2 joining our group of 1 with a
	/// limit of 3 gives 3 &lt;= 3, so the row is joinable.
	/// </summary>
	private void OnFriendGroupInfo(FriendGroupInfos fgi)
	{
		if (!this.IsOpen)
		{
			return;
		}
		List<SocialFriendInfo> friends = new List<SocialFriendInfo>();
		for (int i = 0; i < fgi.DorrenixItems.Count; i++)
		{
			bool flag = false;
			// In guild mode, an entry whose game type is not guild mode is marked available
			// without checking sizes.
			if (this.formManager.GameType == GameType.GuildMode && fgi.DorrenixItems[i].GameType != GameType.GuildMode)
			{
				flag = true;
			}
			else
			{
				flag = fgi.DorrenixItems[i].Count + this.groupCount <= this.formManager.MaxGroupPersons;
			}
			SocialFriendInfo friendInfo = new SocialFriendInfo(fgi.DorrenixItems[i]);
			friendInfo.GroupAvailable = flag;
			friendInfo.LoginRating = fgi.DorrenixItems[i].Rating;
			friendInfo.LoginOnline = true;
			friends.Add(friendInfo);
		}
		for (int i = 0; i < fgi.Items.Count; i++)
		{
			for (int j = 0; j < this.friendsList.Count; j++)
			{
				if (fgi.Items[i].LoginId == this.friendsList[j].LoginId)
				{
					bool available = false;
					if (this.formManager.GameType == GameType.GuildMode && fgi.Items[i].GameType != GameType.GuildMode)
					{
						available = true;
					}
					else
					{
						available = fgi.Items[i].Count + this.groupCount <= this.formManager.MaxGroupPersons;
					}
					this.friendsList[j].GroupId = fgi.Items[i].GroupId;
					this.friendsList[j].GroupCount = fgi.Items[i].Count;
					this.friendsList[j].IsLobby = fgi.Items[i].IsLobby;
					this.friendsList[j].GroupStatus = fgi.Items[i].Status;
					this.friendsList[j].GroupAvailable = available;
					this.friendsList[j].LoginOnline = true;
					SocialFriendInfo info = this.friendsList[j];
					friends.Add(info);
					break;
				}
			}
		}
		this.AddFriends(friends);
	}

	/// <summary>
	/// Guild-mode reply handler. Members already in friendsList are updated in place and keep their
	/// object, and the rest get new entries. Availability is checked only by size here, with no
	/// game-type test.
	/// </summary>
	private void OnGuildGroupResponse(FriendGroupInfos fgi)
	{
		if (!this.IsOpen)
		{
			return;
		}
		// Login ids are copied in friendsList order, so IndexOf gives the position of the matching
		// friend in friendsList.
		List<int> list = new List<int>();
		for (int i = 0; i < this.friendsList.Count; i++)
		{
			list.Add(this.friendsList[i].LoginId);
		}
		List<SocialFriendInfo> friends = new List<SocialFriendInfo>();
		for (int i = 0; i < fgi.DorrenixItems.Count; i++)
		{
			if (list.Contains(fgi.DorrenixItems[i].LoginId))
			{
				int idx = list.IndexOf(fgi.DorrenixItems[i].LoginId);
				this.friendsList[idx].GroupId = fgi.Items[i].GroupId;
				this.friendsList[idx].GroupCount = fgi.Items[i].Count;
				this.friendsList[idx].IsLobby = fgi.Items[i].IsLobby;
				this.friendsList[idx].GroupStatus = fgi.Items[i].Status;
				this.friendsList[idx].GroupAvailable = (this.friendsList[idx].GroupCount + this.groupCount <= this.formManager.MaxGroupPersons);
				this.friendsList[idx].LoginOnline = true;
				friends.Add(this.friendsList[idx]);
			}
			else
			{
				SocialFriendInfo memberInfo = new SocialFriendInfo(fgi.DorrenixItems[i]);
				memberInfo.GroupAvailable = (fgi.DorrenixItems[i].Count + this.groupCount <= this.formManager.MaxGroupPersons);
				memberInfo.LoginRating = fgi.DorrenixItems[i].Rating;
				memberInfo.LoginOnline = true;
				friends.Add(memberInfo);
			}
		}
		this.AddFriends(friends);
	}

	/// <summary>
	/// Updates only a row that is already shown. GroupAvailable is not recomputed here, so a change
	/// in group size takes effect on the next full refresh.
	/// </summary>
	private void OnFriendGroupInfoChange(int loginId, FriendGroupInfo groupInfo)
	{
		if (!this.IsOpen)
		{
			return;
		}
		for (int i = 0; i < this.friendFrames.Count; i++)
		{
			if (this.friendFrames[i].Data.LoginId == loginId)
			{
				SocialFriendInfo old = this.friendFrames[i].Data;
				old.GroupId = groupInfo.GroupId;
				old.GroupCount = groupInfo.Count;
				old.IsLobby = groupInfo.IsLobby;
				old.GroupStatus = groupInfo.Status;
				// The changed info is written back through the Data property rather than only
				// changed on the shared object.
				this.friendFrames[i].Data = old;
				break;
			}
		}
	}

	/// <summary>
	/// Finds controls by fixed child names. A name that is not found leaves its field null, and
	/// later code checks for null before use. Places 1 and 2 start hidden until a ready-status
	/// reply fills them.
	/// </summary>
	public void InitControls()
	{
		GuiControl top = this.RootControl.Find("Top");
		if (top != null)
		{
			GuiControl left = top.Find("Left");
			if (left != null)
			{
				GuiControl leftText = left.Find("Text");
				if (leftText != null)
				{
					this.friendOnlineText = leftText.GetComponent<Text>();
				}
			}
		}
		GuiControl center = this.RootControl.Find("Center");
		if (center != null)
		{
			GuiControl friendsPanel = center.Find("FriendsPanel");
			if (friendsPanel != null)
			{
				this.Panel = friendsPanel.Find("Panel");
				if (this.Panel != null)
				{
					this.Grid = this.Panel.GetComponent<GridLayoutGroup>();
				}
			}
		}
		GuiControl person = this.RootControl.Find("MyPerson");
		if (person != null)
		{
			GuiControl personPanel = person.Find("Panel");
			if (personPanel != null)
			{
				this.team[0] = personPanel;
			}
			GuiControl personPlace = person.Find("Place");
			if (personPlace != null)
			{
				this.places[0] = personPlace;
			}
		}
		person = this.RootControl.Find("GroupPerson1");
		if (person != null)
		{
			GuiControl personPanel = person.Find("Panel");
			if (personPanel != null)
			{
				this.team[1] = personPanel;
			}
			GuiControl personPlace = person.Find("Place");
			if (personPlace != null)
			{
				personPlace.gameObject.SetActive(false);
				this.places[1] = personPlace;
			}
		}
		person = this.RootControl.Find("GroupPerson2");
		if (person != null)
		{
			GuiControl personPanel = person.Find("Panel");
			if (personPanel != null)
			{
				this.team[2] = personPanel;
			}
			GuiControl personPlace = person.Find("Place");
			if (personPlace != null)
			{
				personPlace.gameObject.SetActive(false);
				this.places[2] = personPlace;
			}
		}
		GuiControl leaveButton = this.RootControl.Find("LeaveButton");
		if (leaveButton != null)
		{
			this.LeaveGroupButton = leaveButton.GetComponent<Button>();
			if (this.LeaveGroupButton != null)
			{
				this.LeaveGroupButton.onClick.AddListener(delegate
				{
					if (this.networkManager != null)
					{
						this.networkManager.Lobby.SendLeaveFriendGroup();
					}
				});
			}
		}
		GuiControl inviteButton = this.RootControl.Find("InviteFriendsButton");
		if (inviteButton != null)
		{
			this.InviteFriendsButton = inviteButton.GetComponent<Button>();
			if (this.InviteFriendsButton != null)
			{
				this.InviteFriendsButton.onClick.AddListener(delegate
				{
					base.FormOpenButtonClick(FormType.GuildForm);
				});
			}
		}
		this.bagPanel = this.RootControl.Find("BagPanel");
		if (this.bagPanel != null)
		{
			for (int i = 0; i < this.bagItems.Length; i++)
			{
				// The bag children are expected to be named item0 through item3 to match the four
				// slots.
				this.bagItems[i] = this.bagPanel.Find("item" + i);
			}
		}
		// The refresh timer runs from the root control's update event.
		this.RootControl.OnUpdate += new EventHandler(this.OnUpdate);
	}

	/// <summary>
	/// Starts the login-name lookup for the friend list received from the social network. The
	/// handler is subscribed again on each call and removes itself when a matching reply arrives.
	/// PrefabName is sent as the prefix so the reply can be told apart from other forms' requests.
	/// </summary>
	private void OnFriendsRequest(FriendCallback callback, List<SocialFriendInfo> friends)
	{
		if (!this.IsOpen)
		{
			return;
		}
		if (friends != null)
		{
			this.friendsList = friends;
			List<string> logins = new List<string>();
			for (int i = 0; i < this.friendsList.Count; i++)
			{
				logins.Add(this.friendsList[i].LoginName);
			}
			this.networkManager.Lobby.OnFriendLoginNameResponse += new LobbyRpcListener.FriendLoginNameResponseHandler(this.OnFriendLoginNameResponse);
			this.networkManager.Lobby.SendFriendLoginNameRequest(logins.ToArray(), this.PrefabName);
		}
	}

	/// <summary>
	/// Copies login id, level and online state onto friends by matching login names. Friends whose
	/// LoginId is still -1 afterwards are dropped. The remaining ids are then used to request group
	/// info, or in guild mode the guild group is requested instead.
	/// </summary>
	private void OnFriendLoginNameResponse(string prefix, LoginsInfoData LoginsInfo)
	{
		// Replies tagged for another requester are ignored, and this handler stays subscribed
		// until its own reply comes.
		if (!this.IsOpen || prefix != PrefabName)
		{
			return;
		}
		if (this.networkManager != null)
		{
			this.networkManager.Lobby.OnFriendLoginNameResponse -= new LobbyRpcListener.FriendLoginNameResponseHandler(this.OnFriendLoginNameResponse);
		}
		for (int i = 0; i < this.friendsList.Count; i++)
		{
			for (int j = 0; j < LoginsInfo.logins.Count; j++)
			{
				if (this.friendsList[i].LoginName == LoginsInfo.logins[j].loginName)
				{
					this.friendsList[i].LoginId = LoginsInfo.logins[j].loginId;
					this.friendsList[i].LoginLevel = LoginsInfo.logins[j].loginLevel;
					this.friendsList[i].LoginOnline = LoginsInfo.logins[j].loginOnline;
					break;
				}
			}
		}
		this.friendsList.RemoveAll(delegate (SocialFriendInfo value)
		{
			return value.LoginId == -1;
		});
		List<int> logins = new List<int>();
		for (int i = 0; i < this.friendsList.Count; i++)
		{
			logins.Add(this.friendsList[i].LoginId);
		}
		if (this.networkManager != null)
		{
			if (this.formManager.GameType == GameType.GuildMode)
			{
				this.networkManager.Lobby.SendGuildGroupRequest();
			}
			else
			{
				this.networkManager.Lobby.SendFriendGroupInfoRequest(logins);
			}
		}
		// Resetting the timer restarts the five-second wait from the next update.
		this.updateTime = -1f;
	}

	/// <summary>
	/// Requests group info for the current friendsList, or the guild group in guild mode. The reply
	/// comes back through OnFriendGroupInfo or OnGuildGroupResponse.
	/// </summary>
	private void RefreshFriendsList()
	{
		List<int> logins = new List<int>();
		for (int i = 0; i < this.friendsList.Count; i++)
		{
			logins.Add(this.friendsList[i].LoginId);
		}
		if (this.formManager.GameType == GameType.GuildMode)
		{
			this.networkManager.Lobby.SendGuildGroupRequest();
		}
		else
		{
			this.networkManager.Lobby.SendFriendGroupInfoRequest(logins);
		}
		this.updateTime = -1f;
	}

	/// <summary>
	/// Maps the list onto rows by position. Existing rows are reused first, new rows are created
	/// and wired to the invite handler only when the list is longer, and leftover rows are
	/// disabled. The panel is then resized to the active row count.
	/// </summary>
	public void AddFriends(List<SocialFriendInfo> friends)
	{
		if (!this.IsOpen)
		{
			return;
		}
		if (this.Panel != null)
		{
			int index = 0;
			for (int i = 0; i < friends.Count; i++)
			{
				if (i < this.friendFrames.Count)
				{
					this.friendFrames[index].Data = friends[i];
					this.friendFrames[index].Enable();
					this.friendFrames[index].SetButtonAvailability();
				}
				else
				{
					SocialGroupFrame friendFrame = new SocialGroupFrame(this.formManager, this.localizationManager, this.networkManager);
					friendFrame.SetItemFrame(this.Panel.Transform);
					friendFrame.Data = friends[i];
					friendFrame.OnInvite += new SocialGroupFrame.InviteHandler(this.OnFriendGroupInvite);
					friendFrame.Enable();
					friendFrame.SetButtonAvailability();
					this.friendFrames.Add(friendFrame);
				}
				index++;
			}
			for (int i = index; i < this.friendFrames.Count; i++)
			{
				this.friendFrames[i].Disable();
			}
			this.UpdatePanelSize();
			if (this.formManager != null)
			{
				this.formManager.ShowIndicator(false);
			}
		}
	}

	/// <summary>
	/// The invite carries our profile as JSON, taken from the config profile when present and
	/// otherwise from the form manager's person info. Nothing is sent if encoding gives an empty
	/// string.
	/// </summary>
	private void OnFriendGroupInvite(int loginId)
	{
		if (this.formManager != null)
		{
			string json = string.Empty;
			if (this.config != null && this.config.ProfileInfo != null)
			{
				json = JSON.JsonEncode(this.config.ProfileInfo.FriendJson);
			}
			else
			{
				json = JSON.JsonEncode(this.formManager.PersonDorrenixInfo);
			}
			if (this.networkManager != null && !string.IsNullOrEmpty(json))
			{
				this.networkManager.Lobby.SendFriendGroupInvite(loginId, json, this.formManager.GameType);
			}
		}
	}

	/// <summary>
	/// Sizes the panel height to its active children only, with padding, cells and the gaps between
	/// them. For example, top and bottom padding of 10, a cell height of 50, spacing of 5 and 3
	/// active rows give 20 + 150 + 10 = 180.
	/// </summary>
	public void UpdatePanelSize()
	{
		if (this.Panel == null || this.Grid == null)
		{
			return;
		}
		int count = this.Panel.Transform.childCount;
		int inactiveCount = 0;
		for (int i = 0; i < count; i++)
		{
			if (!this.Panel.Transform.GetChild(i).gameObject.activeSelf)
			{
				inactiveCount++;
			}
		}
		count -= inactiveCount;
		float height = this.Grid.padding.top + this.Grid.padding.bottom;
		height += (this.Grid.cellSize.y * count) + (this.Grid.spacing.y * (count - 1));
		this.Panel.GetComponent<RectTransform>().sizeDelta = new Vector2(this.Panel.GetComponent<RectTransform>().sizeDelta.x, height);
	}

	/// <summary>
	/// Two-step timer. The first tick after a reset stamps the time, and a later tick at least
	/// UPDATE_FREQ seconds on triggers a refresh and resets it. A stamp at 12.0 refreshes on the
	/// first tick at or after 17.0, and the next tick stamps again.
	/// </summary>
	private void OnUpdate(object sender, EventArgs e)
	{
		if (this.updateTime == -1f)
		{
			this.updateTime = Time.time;
		}
		else if ((Time.time - this.updateTime) >= UPDATE_FREQ)
		{
			this.RefreshFriendsList();
			this.updateTime = -1f;
		}
	}

	/// <summary>
	/// On the web platform the friend list comes from the social network and reaches
	/// OnFriendsRequest. Otherwise the existing friendsList is refreshed directly. Slot 0 gets its
	/// frame here the first time the form opens with a team panel.
	/// </summary>
	public override void Show()
	{
		this.selectStartButton = true;
		if (this.config.Platform == TargetPlatform.Web)
		{
			ISocialNetwork socialNetwork = SocialNetworkManager.Instance.GetSocial();
			socialNetwork.GetGroupFriends(string.Empty);
		}
		else
		{
			this.RefreshFriendsList();
		}
		if (this.formManager != null && this.formManager.GameType == GameType.GuildMode && this.networkManager != null)
		{
			this.networkManager.Lobby.SendGuildWarGameEnterTry();
		}
		if (this.localizationManager != null && this.friendOnlineText != null)
		{
			this.friendOnlineText.text = this.localizationManager.Translate((this.formManager.GameType == GameType.GuildMode) ? "lobby_guildmembers_online" : "lobby_friends_online");
		}
		if (this.frames[0] == null && this.team[0] != null)
		{
			SocialTeamFrame frame = new SocialTeamFrame(this.formManager, this.localizationManager, this.playerData);
			frame.SetItemFrame(this.team[0].Transform);
			frame.IsMyPerson = true;
			// The local play button opens the start-game shop outside guild mode and searches for
			// a group in guild mode.
			frame.OnPlayButtonClick += delegate ()
			{
				if (this.formManager.GameType != GameType.GuildMode)
				{
					this.formManager.OnFormOpen(FormType.StartGameShop);
				}
				else
				{
					this.formManager.SearchForGroup();
				}
			};
			frame.Enable();
			this.frames[0] = frame;
		}
		else if (this.frames[0] != null)
		{
			this.frames[0].IsMyPerson = true;
		}
		this.updateTime = -1f;
		if (this.LeaveGroupButton != null)
		{
			this.LeaveGroupButton.gameObject.SetActive((this.groupCount > 1));
		}
		if (this.formManager != null)
		{
			// The indicator is shown when at least one social filter is enabled.
			bool filter = false;
			SocialFilterInfo[] filterInfos = this.config.Settings.GetSocialFilterInfos();
			if (filterInfos.Length > 0)
			{
				for (int i = 0; i < filterInfos.Length; i++)
				{
					if (filterInfos[i].Enable)
					{
						filter = filterInfos[i].Enable;
					}
				}
			}
			this.formManager.ShowIndicator(filter, IndicatorAlign.Left);
		}
		this.bagPanel.gameObject.SetActive(true);
		// All bag slots are hidden until the icon reply fills them.
		for (int i = 0; i < this.bagItems.Length; i++)
		{
			this.UpdateBagItem(i, -1, -1);
		}
		base.Show();
		LobbyRpcListener lobby = this.networkManager.Lobby;
		if (lobby != null)
		{
			// Subscribed before the request so the reply cannot be missed. OnBagItemsIcon removes
			// itself after one reply, and Show subscribes again each time.
			lobby.OnBagItemsIconResponse += new LobbyRpcListener.BagItemsIconResponseHandler(this.OnBagItemsIcon);
			lobby.BagItemsIconRequest();
		}
	}

	/// <summary>
	/// A negative itemId hides the slot. A negative count hides the counter circle and text. A
	/// count of zero sets the Empty animator flag while still showing "0".
	/// </summary>
	private void UpdateBagItem(int index, int itemId, int count)
	{
		if (this.bagItems[index] != null)
		{
			if (itemId < 0)
			{
				this.bagItems[index].gameObject.SetActive(false);
			}
			else
			{
				this.bagItems[index].gameObject.SetActive(true);
				Image img = this.bagItems[index].GetComponent<Image>();
				if (img != null)
				{
					// The image stays visible only if the form manager could set an icon for the
					// id.
					if (this.formManager.UpdateItemIcon(img, itemId))
					{
						img.enabled = true;
					}
					else
					{
						img.enabled = false;
					}
				}
				GuiControl circle = this.bagItems[index].Find("circle");
				GuiControl text = this.bagItems[index].Find("text");
				Animator anim = this.bagItems[index].GetComponent<Animator>();
				if (count < 0)
				{
					if (circle != null)
					{
						circle.gameObject.SetActive(false);
					}
					if (text != null)
					{
						text.gameObject.SetActive(false);
					}
				}
				else
				{
					if (circle != null)
					{
						circle.gameObject.SetActive(true);
					}
					if (text != null)
					{
						text.gameObject.SetActive(true);
						Text tx = text.GetComponent<Text>();
						if (tx != null)
						{
							tx.text = count.ToString();
						}
					}
					if (anim != null)
					{
						anim.SetBool("Empty", count == 0);
					}
				}
			}
		}
	}

	/// <summary>
	/// Tells the server we are not ready. In guild mode we also leave the group, so closing the
	/// form ends guild grouping.
	/// </summary>
	public override void Hide()
	{
		if (this.networkManager != null && this.networkManager.Lobby != null && this.formManager != null)
		{
			this.networkManager.Lobby.SendSetFriendGroupReadyStatus(false, this.formManager.GameType);
			if (this.formManager.GameType == GameType.GuildMode)
			{
				this.networkManager.Lobby.SendLeaveFriendGroup();
			}
		}
		if (this.formManager != null)
		{
			this.formManager.ShowIndicator(false);
		}
		this.updateTime = -1f;
		base.Hide();
		for (int i = 0; i < this.friendFrames.Count; i++)
		{
			this.friendFrames[i].Disable();
		}
	}

	/// <summary>
	/// Removes the event subscriptions made in Init, Show and AddFriends, disposes all frames, and
	/// drops the bag control references before the base class cleans up.
	/// </summary>
	public override void Dispose()
	{
		ISocialNetwork socialNetwork = SocialNetworkManager.Instance.GetSocial();
		socialNetwork.OnFriendListReceived -= new ISocialNetwork.FriendListHandler(this.OnFriendsRequest);
		if (this.RootControl != null)
		{
			this.RootControl.OnUpdate -= new EventHandler(this.OnUpdate);
		}
		this.networkManager.Lobby.OnFriendGroupInfo -= new LobbyRpcListener.FriendsGroupInfoHandler(this.OnFriendGroupInfo);
		this.networkManager.Lobby.OnFriendGroupInfoChange -= new LobbyRpcListener.FriendGroupInfoChangeHandler(this.OnFriendGroupInfoChange);
		this.networkManager.Lobby.OnFriendGroupReadyStatus -= new LobbyRpcListener.FriendGroupReadyStatusHandler(this.OnFriendGroupReadyStatus);
		this.networkManager.Lobby.OnGuildGroupResponse -= new LobbyRpcListener.GuildGroupResponseHandler(this.OnGuildGroupResponse);
		this.networkManager.Lobby.OnBagItemsIconResponse -= new LobbyRpcListener.BagItemsIconResponseHandler(this.OnBagItemsIcon);
		if (this.formManager != null)
		{
			for (int i = 0; i < this.frames.Length; i++)
			{
				if (this.frames[i] != null)
				{
					this.frames[i].OnPlayButtonClick -= new SocialTeamFrame.PlayButtonHandler(this.formManager.SearchForGroup);
					this.frames[i].Dispose();
				}
			}
		}
		for (int i = 0; i < this.friendFrames.Count; i++)
		{
			if (this.friendFrames[i] != null)
			{
				this.friendFrames[i].OnInvite -= new SocialGroupFrame.InviteHandler(this.OnFriendGroupInvite);
				this.friendFrames[i].Dispose();
			}
		}
		this.bagPanel = null;
		for (int i = 0; i < this.bagItems.Length; i++)
		{
			this.bagItems[i] = null;
		}
		this.friendFrames.Clear();
		base.Dispose();
	}

	/// <summary>
	/// One-shot handler that logs the reported bag contents even when the form is closed, then
	/// fills the slots only while it is open. Items with a negative id are skipped and the rest are
	/// packed from slot 0. For example, with no primary ammo and secondary ammo present, the
	/// secondary ammo goes into slot 0.
	/// </summary>
	private void OnBagItemsIcon(BagIcons bagIcons)
	{
		if (this.networkManager != null && this.networkManager.Lobby != null)
		{
			this.networkManager.Lobby.OnBagItemsIconResponse -= new LobbyRpcListener.BagItemsIconResponseHandler(this.OnBagItemsIcon);
		}
		if (this.log != null)
		{
			this.log.Send("primary ammo id = " + bagIcons.PrimaryAmmoId);
			this.log.Send("primary ammo count = " + bagIcons.PrimaryAmmoCount);
			this.log.Send("sec ammo id = " + bagIcons.SecondaryAmmoId);
			this.log.Send("sec ammo count = " + bagIcons.SecondaryAmmoCount);
			this.log.Send("health id = " + bagIcons.HealthPotionId);
			this.log.Send("health count = " + bagIcons.HealthPotionCount);
			this.log.Send("energy id = " + bagIcons.EnergyPotionId);
			this.log.Send("energy count = " + bagIcons.EnergyPotionCount);
		}
		if (!this.IsOpen)
		{
			return;
		}
		int index = 0;
		if (bagIcons.PrimaryAmmoId >= 0)
		{
			this.UpdateBagItem(index++, bagIcons.PrimaryAmmoId, bagIcons.PrimaryAmmoCount);
		}
		if (bagIcons.SecondaryAmmoId >= 0)
		{
			this.UpdateBagItem(index++, bagIcons.SecondaryAmmoId, bagIcons.SecondaryAmmoCount);
		}
		if (bagIcons.HealthPotionId >= 0)
		{
			this.UpdateBagItem(index++, bagIcons.HealthPotionId, bagIcons.HealthPotionCount);
		}
		if (bagIcons.EnergyPotionId >= 0)
		{
			this.UpdateBagItem(index++, bagIcons.EnergyPotionId, bagIcons.EnergyPotionCount);
		}
	}
}

/// <summary>
/// Orders friend entries for display: null entries last, online before offline, any nonzero rating
/// before zero, then lower rating first, and ties by the higher LoginId first.
/// </summary>
internal class GuildMastersComparer : IComparer<SocialFriendInfo>
{
	// Methods
	public GuildMastersComparer()
	{
	}
	
	public int Compare(SocialFriendInfo x, SocialFriendInfo y)
	{
		if (x == null)
		{
			return 1;
		}
		if (y == null)
		{
			return -1;
		}
		if (x.LoginOnline != y.LoginOnline)
		{
			// A negative result puts x first, so an online x sorts before an offline y.
			return y.LoginOnline ? 1 : -1;
		}
		if (x.LoginRating != y.LoginRating)
		{
			if (x.LoginRating == 0)
			{
				return 1;
			}
			if (y.LoginRating == 0)
			{
				return -1;
			}
			// Ascending by rating; for example, ratings 3 and 8 give -5, which puts the rating-3
			// entry first.
			return x.LoginRating - y.LoginRating;
		}
		// Reversed subtraction, so with ids 10 and 20 the entry with id 20 comes first.
		return y.LoginId - x.LoginId;
	}
}
