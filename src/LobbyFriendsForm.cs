/*
 * Lobby friends screen, built on the share-with-friends form, that shows game friends with their
 * gift status and lets the player send gifts to all of them. Opening the form asks the social
 * network for gift friends and the lobby for the friend bonus. The friend list that comes back is
 * matched by login name to game login ids, friends without a match are dropped, and their gift
 * statuses are requested. That status answer updates the list and redraws it. Send-all gifts every
 * listed friend and flags the next status answer to also notify each enabled social filter.
 * Handlers added in Init are removed in Dispose.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Server;

internal class LobbyFriendsForm : ShareWithFriendsForm
{
	private List<SocialFriendFrame> frames = new List<SocialFriendFrame>();

	private Text sendCountText;

	private Text recieveCountText;

	private Image sendImage;

	private Image recieveImage;

	private ExternalInterface javaScript;

	/// <summary>
	/// Friends matched to game logins; replaced by each non-null social list and filled in by later
	/// answers.
	/// </summary>
	private List<SocialFriendInfo> friendsList = new List<SocialFriendInfo>();

	/// <summary>
	/// Set by send-all and cleared by the next gift status answer.
	/// </summary>
	private bool isSendedAll;

	/// <summary>
	/// Set by a silent friend list callback so the list is resolved even while the form is closed.
	/// </summary>
	private bool isSilent;

	/// <summary>
	/// Count label format, e.g. 3 becomes "x3".
	/// </summary>
	private string sendTemp => "x{0}";

	private string recieveTemp => "x{0}";

	private AppConfig config
	{
		get;
		set;
	}

	public LobbyFriendsForm(FormManager lobbyManager, EntityManager entityManager, AppConfig config, ExternalInterface javaScript, ILogger logger, NetworkManager networkManager, PlayerPersistentData playerData)
		: base(lobbyManager, entityManager, networkManager, config, javaScript, logger, playerData)
	{
		this.networkManager = networkManager;
		this.javaScript = javaScript;
		this.config = config;
	}

	protected override bool IsInviteMod
	{
		get
		{
			return false;
		}
	}

	protected override List<SocialFriendFrame> Frames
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
			return FormType.LobbyFriendsForm;
		}
	}

	public override string PrefabName
	{
		get
		{
			return "ShareWithFriendsForm";
		}
	}

	protected override string InviteButtonLocalization
	{
		get
		{
			return "lobby_friend_bonus_send_all";
		}
	}

	public override void Init(GameObject sceneRoot)
	{
		base.Init(sceneRoot);
		networkManager.Lobby.OnFriendBonus += OnFriendBonusResponse;
		networkManager.Lobby.OnFriendsGiftStatus += OnFriendsGiftResponse;
		ISocialNetwork social = SocialNetworkManager.Instance.GetSocial();
		social.OnFriendListReceived += OnFriendsRequest;
		InitControls();
	}

	public void InitControls()
	{
		GuiControl guiControl = RootControl.Find("SendCount");
		if (guiControl != null)
		{
			sendCountText = guiControl.GetComponent<Text>();
		}
		GuiControl guiControl2 = RootControl.Find("RecieveCount");
		if (guiControl2 != null)
		{
			recieveCountText = guiControl2.GetComponent<Text>();
		}
		GuiControl guiControl3 = RootControl.Find("SendImage");
		if (guiControl3 != null)
		{
			sendImage = guiControl3.GetComponent<Image>();
		}
		GuiControl guiControl4 = RootControl.Find("RecieveImage");
		if (guiControl4 != null)
		{
			recieveImage = guiControl4.GetComponent<Image>();
		}
	}

	protected override void OnInviteClick()
	{
		if (IsOpen)
		{
			List<int> list = new List<int>();
			// Sends gifts to every friend currently in the list, whatever their status.
			for (int i = 0; i < friendsList.Count; i++)
			{
				list.Add(friendsList[i].LoginId);
			}
			if (networkManager != null)
			{
				networkManager.Lobby.SendFriendGiftsFor(list);
			}
			isSendedAll = true;
			if (formManager != null)
			{
				formManager.WebplayerSwitchToWindowed();
			}
		}
	}

	protected void OnFriendsGiftResponse(FriendGiftStatuses statuses)
	{
		// Each returned status is copied onto the first friend with the same login id; ids not in
		// the list are ignored.
		for (int i = 0; i < statuses.Items.Count; i++)
		{
			for (int j = 0; j < friendsList.Count; j++)
			{
				if (friendsList[j].LoginId == statuses.Items[i].LoginId)
				{
					friendsList[j].Status = statuses.Items[i].Status;
					break;
				}
			}
		}
		// Redraws the friend frames with the updated statuses.
		AddFriends(friendsList);
		if (isSendedAll)
		{
			isSendedAll = false;
			if (config != null)
			{
				// After a send-all, each enabled social filter is notified with the eventId from
				// the last bonus answer.
				SocialFilterInfo[] socialFilterInfos = config.Settings.GetSocialFilterInfos();
				for (int k = 0; k < socialFilterInfos.Length; k++)
				{
					if (socialFilterInfos[k].Enable && formManager != null)
					{
						formManager.SendAllFriendsGifts(eventId, socialFilterInfos[k].ExternMod);
					}
				}
			}
		}
	}

	private void OnFriendsRequest(FriendCallback callback, List<SocialFriendInfo> friends)
	{
		// Silent callbacks proceed even while the form is closed; other callbacks are ignored
		// unless it is open.
		if (callback == FriendCallback.Silent)
		{
			isSilent = true;
		}
		else if (!IsOpen)
		{
			return;
		}
		if (friends != null)
		{
			friendsList = friends;
			List<string> list = new List<string>();
			for (int i = 0; i < friendsList.Count; i++)
			{
				list.Add(friendsList[i].LoginName);
			}
			// The handler is attached for each request and removed by the first matching answer.
			networkManager.Lobby.OnFriendLoginNameResponse += OnFriendLoginNameResponse;
			// PrefabName tags the request so OnFriendLoginNameResponse can recognise its answer.
			networkManager.Lobby.SendFriendLoginNameRequest(list.ToArray(), PrefabName);
		}
	}

	private void OnFriendLoginNameResponse(string prefix, LoginsInfoData LoginsInfo)
	{
		// Only answers tagged with PrefabName are handled, and only while the form is open or
		// during a silent refresh.
		if ((IsOpen || isSilent) && !(prefix != PrefabName))
		{
			networkManager.Lobby.OnFriendLoginNameResponse -= OnFriendLoginNameResponse;
			for (int i = 0; i < friendsList.Count; i++)
			{
				for (int j = 0; j < LoginsInfo.logins.Count; j++)
				{
					// Names must match exactly; the first login with the same name supplies the
					// id, level and online state.
					if (friendsList[i].LoginName == LoginsInfo.logins[j].loginName)
					{
						friendsList[i].LoginId = LoginsInfo.logins[j].loginId;
						friendsList[i].LoginLevel = LoginsInfo.logins[j].loginLevel;
						friendsList[i].LoginOnline = LoginsInfo.logins[j].loginOnline;
						break;
					}
				}
			}
			// Friends still holding LoginId -1 after matching are removed before statuses are
			// requested.
			friendsList.RemoveAll((SocialFriendInfo value) => value.LoginId == -1);
			List<int> list = new List<int>();
			for (int k = 0; k < friendsList.Count; k++)
			{
				list.Add(friendsList[k].LoginId);
			}
			// A silent pass stops here and empties the list instead of requesting gift statuses.
			if (isSilent)
			{
				isSilent = false;
				friendsList.Clear();
			}
			else
			{
				if (networkManager != null)
				{
					networkManager.Lobby.SendFriendsGiftStatusRequest(list.ToArray());
				}
			}
		}
	}

	public override void Show()
	{
		if (InviteButtonText != null && localizationManager != null)
		{
			InviteButtonText.text = localizationManager.Translate(InviteButtonLocalization);
		}
		if (inviteFriendText != null && localizationManager != null)
		{
			inviteFriendText.text = $"{localizationManager.Translate("lobby_friend_bonus_invite_friends")} <size={80}><color=#ffad00ff>+{formManager.SocialFriendBonusGold}</color></size>";
		}
		if (InviteFriendsButton != null)
		{
			InviteFriendsButton.gameObject.SetActive(true);
		}
		if (InfoPanel != null)
		{
			InfoPanel.gameObject.SetActive(false);
		}
		if (BonusPanel != null)
		{
			BonusPanel.gameObject.SetActive(true);
		}
		if (EmptyPanel != null)
		{
			EmptyPanel.gameObject.SetActive(false);
		}
		ISocialNetwork social = SocialNetworkManager.Instance.GetSocial();
		social.GetGiftFriends(string.Empty);
		if (networkManager != null)
		{
			networkManager.Lobby.SendFriendBonusRequest();
		}
		base.Show();
		// Disabled after base.Show, so this is the last state set here.
		SetInviteButtonEnabled(false);
	}

	private void OnFriendBonusResponse(int sendItemId, int sendCount, int recieveItemId, int recieveCount, int eventId)
	{
		if (formManager != null)
		{
			if (sendImage != null)
			{
				formManager.UpdateItemIcon(sendImage, sendItemId);
			}
			if (sendCountText != null)
			{
				sendCountText.text = string.Format(sendTemp, sendCount);
			}
			if (recieveImage != null)
			{
				formManager.UpdateItemIcon(recieveImage, recieveItemId);
			}
			if (recieveCountText != null)
			{
				recieveCountText.text = string.Format(recieveTemp, recieveCount);
			}
		}
		// Kept for the social filter notifications after a send-all.
		this.eventId = eventId;
	}

	/// <summary>
	/// Refreshes by asking the social network for gift friends again, and only while the form is
	/// open.
	/// </summary>
	protected override void UpdateContent()
	{
		if (IsOpen)
		{
			ISocialNetwork social = SocialNetworkManager.Instance.GetSocial();
			social.GetGiftFriends(string.Empty);
		}
	}

	public override void Dispose()
	{
		ISocialNetwork social = SocialNetworkManager.Instance.GetSocial();
		social.OnFriendListReceived -= OnFriendsRequest;
		networkManager.Lobby.OnFriendBonus -= OnFriendBonusResponse;
		networkManager.Lobby.OnFriendsGiftStatus -= OnFriendsGiftResponse;
		base.Dispose();
	}
}
