/*
 * Lobby form that shows a scrolling list of daily bonus frames, one per day, plus a separate frame
 * for the gold bonus for inviting a friend. AddFrames takes the bonus data, reuses or creates
 * DailyFrame objects, resizes the panel, scrolls it to the current day and remembers the friend
 * bonus. SetFriendFrame builds the friend frame from that remembered value and runs on Show and
 * when localization becomes ready. Show loads a bird under the continue button, and Hide destroys
 * it by the same id. Dispose unsubscribes, clears listeners and disposes the pooled frames.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

internal class LobbyDailyRewardForm : GuiForm
{
	private GuiControl Panel;

	private GuiControl FriendRoot;

	private GridLayoutGroup Grid;

	private Button ContinueButton;

	private Button InviteButton;

	private GuiControl birdParent;

	private List<DailyFrame> frames = new List<DailyFrame>();

	private Text inviteFriendText;

	/// <summary>
	/// Last positive goldForFriend received; stays 0 until an answer carries a bonus.
	/// </summary>
	private int bonusForFriend;

	/// <summary>
	/// Created on the first SetFriendFrame call and reused afterwards.
	/// </summary>
	private DailyFrame friendFrame;

	public LobbyDailyRewardForm(FormManager formManager, EntityManager entityManager, NetworkManager networkManager, PlayerPersistentData playerData)
		: base(formManager, networkManager, entityManager, playerData)
	{
	}

	protected override GameObject GetDefaultGuiControl()
	{
		return ContinueButton.gameObject;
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
			return FormType.DailyReward;
		}
	}

	public override string PrefabName
	{
		get
		{
			return "LobbyDailyRewardForm";
		}
	}

	public override void Init(GameObject sceneRoot)
	{
		base.Init(sceneRoot);
		if (!(Root == null) && !(RootControl == null))
		{
			if (localizationManager != null)
			{
				localizationManager.OnLocalizationReady += OnLocalizationReady;
			}
			InitControls();
		}
	}

	public void InitControls()
	{
		GuiControl guiControl = RootControl.Find("Left");
		if (guiControl != null)
		{
			Panel = guiControl.Find("Panel");
		}
		GuiControl guiControl2 = RootControl.Find("Right");
		if (guiControl2 != null)
		{
			FriendRoot = guiControl2.Find("FriendRoot");
			GuiControl guiControl3 = guiControl2.Find("ContinueButton");
			if (guiControl3 != null)
			{
				ContinueButton = guiControl3.GetComponent<Button>();
				if (ContinueButton != null)
				{
					ContinueButton.onClick.AddListener(delegate
					{
						BackButtonClick();
					});
				}
				// The bird container sits inside the continue button, and GetBirdParentTransform
				// returns it.
				birdParent = guiControl3.Find("BirdContainer");
			}
			GuiControl guiControl4 = guiControl2.Find("InviteButton");
			if (guiControl4 != null)
			{
				InviteButton = guiControl4.GetComponent<Button>();
				if (InviteButton != null)
				{
					InviteButton.onClick.AddListener(delegate
					{
						FormOpenButtonClick(FormType.ShareWithFriends);
					});
				}
				GuiControl guiControl5 = guiControl4.Find("Text");
				if (guiControl5 != null)
				{
					inviteFriendText = guiControl5.GetComponent<Text>();
				}
			}
		}
		if (Panel != null)
		{
			// Grid is set only when Panel exists; without it UpdatePanelSize and
			// SetScrollToPosition do nothing.
			Grid = Panel.GetComponent<GridLayoutGroup>();
		}
	}

	public void BackButtonClick()
	{
		if (formManager != null)
		{
			formManager.OnFormBack();
		}
	}

	public void AddFrames(DailyBonuses bonusInfo)
	{
		if (!(Panel == null))
		{
			int num = 0;
			// Frame num shows day num, and currentDay is passed to every frame. E.g. 7 bonuses
			// with 5 pooled frames refreshes 5 and adds 2.
			for (num = 0; num < bonusInfo.bonuses.Count; num++)
			{
				if (num < frames.Count)
				{
					frames[num].SetData(num, bonusInfo.currentDay, bonusInfo.bonuses[num], false, false);
					frames[num].Enable();
				}
				else
				{
					DailyFrame dailyFrame = new DailyFrame(formManager, localizationManager);
					dailyFrame.SetItemFrame(Panel.Transform);
					dailyFrame.SetData(num, bonusInfo.currentDay, bonusInfo.bonuses[num], false, false);
					dailyFrame.Enable();
					frames.Add(dailyFrame);
				}
			}
			// Pooled frames beyond the bonus count are hidden, not destroyed.
			for (int i = num; i < frames.Count; i++)
			{
				frames[i].Disable();
			}
			UpdatePanelSize();
			// Scrolling happens after resizing so it works on the panel's new height.
			SetScrollToPosition(bonusInfo.currentDay);
			// A zero or negative goldForFriend keeps the previous value.
			if (bonusInfo.goldForFriend > 0)
			{
				bonusForFriend = bonusInfo.goldForFriend;
			}
		}
	}

	public void SetFriendFrame()
	{
		if (FriendRoot != null)
		{
			List<Reward> list = new List<Reward>();
			// Without a friend bonus, the friend frame gets an empty reward list.
			if (bonusForFriend > 0)
			{
				list.Add(new Reward(RewardType.Gold, -1, bonusForFriend, -1, -1));
			}
			if (friendFrame == null)
			{
				friendFrame = new DailyFrame(formManager, localizationManager);
				friendFrame.SetItemFrame(FriendRoot.Transform);
			}
			friendFrame.SetData(0, 0, new OneDailyBonus(list), true, false);
			friendFrame.Enable();
		}
	}

	public void SetScrollToPosition(int index)
	{
		if (!(Panel == null) && !(Grid == null))
		{
			// Offset is the vertical padding plus index rows of cell and spacing, minus 10.
			// Example: padding 10+10, cell 100, spacing 5 and index 2 give 20+210-10 = 220.
			float num = Grid.padding.top + Grid.padding.bottom;
			num += Grid.cellSize.y * (float)index + Grid.spacing.y * (float)index - 10f;
			RectTransform component = Panel.GetComponent<RectTransform>();
			component.localPosition = new Vector3(component.localPosition.x, num, component.localPosition.z);
		}
	}

	public void UpdatePanelSize()
	{
		if (!(Panel == null) && !(Grid == null))
		{
			// Height counts every child under Panel; e.g. padding 10+10, cell 100, spacing 5 and 7
			// children give 20+700+30 = 750.
			int childCount = Panel.Transform.childCount;
			float num = Grid.padding.top + Grid.padding.bottom;
			num += Grid.cellSize.y * (float)childCount + Grid.spacing.y * (float)(childCount - 1);
			Panel.GetComponent<RectTransform>().sizeDelta = new Vector2(Panel.GetComponent<RectTransform>().sizeDelta.x, num);
		}
	}

	private void OnLocalizationReady()
	{
		SetFriendFrame();
	}

	public override void Show()
	{
		UpdatePanelSize();
		if (formManager != null)
		{
			// Bird id 9 here matches the id destroyed in Hide.
			formManager.BirdLoad("bird05", 9);
		}
		SetFriendFrame();
		if (inviteFriendText != null && localizationManager != null)
		{
			// The invite label appends the friend bonus gold from formManager as larger, coloured
			// rich text.
			inviteFriendText.text = $"{localizationManager.Translate("lobby_friend_bonus_invite_friends")} <size={80}><color=#ffad00ff>+{formManager.SocialFriendBonusGold}</color></size>";
		}
		base.Show();
	}

	public override void Hide()
	{
		if (formManager != null)
		{
			formManager.DestroyBird(9);
		}
		base.Hide();
	}

	public override Transform GetBirdParentTransform(int id)
	{
		// The id is ignored; every bird is parented to the container under the continue button.
		return birdParent.gameObject.transform;
	}

	public override void Dispose()
	{
		if (localizationManager != null)
		{
			localizationManager.OnLocalizationReady -= OnLocalizationReady;
		}
		if (ContinueButton != null && ContinueButton.onClick != null)
		{
			ContinueButton.onClick.RemoveAllListeners();
		}
		Panel = null;
		Grid = null;
		FriendRoot = null;
		ContinueButton = null;
		birdParent = null;
		// Disposes every pooled daily frame and empties the pool.
		DestroyItemFrames();
		base.Dispose();
	}

	private void DestroyItemFrames()
	{
		for (int i = 0; i < frames.Count; i++)
		{
			frames[i].Dispose();
		}
		frames.Clear();
	}
}
