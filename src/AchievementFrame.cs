/*
 * Shows one achievement card in the lobby. InitFormControls finds the prefab's named children, and
 * the setters then fill text from localization templates keyed by the achievement id, draw
 * progress by shrinking a green mask's fill and printing a percentage, and brighten or grey out
 * the card through Active. Complete, Progress and Active depend on each other: a progress strictly
 * between 0 and 1 turns Active on, while any other progress turns it off unless Complete is set.
 * SetRewardValue fills up to two reward panels and picks the long or short description.
 */
using Jboy;
internal class AchievementFrame : GuiFrame {
	public AchievementFrame(FormManager formManager, LocalizationManager localizationManager)
		: base(formManager) {
		this.localizationManager = localizationManager;
	}

	public int Id {
		get {
			return id;
		}
		set {
			if (localizationManager != null) {
				if (Title != null) {
					Title.text = localizationManager.MessageTemplatesStorage.getAchievementTitle((uint)value);
				}
				if (Description != null) {
					Description.text = localizationManager.MessageTemplatesStorage.getAchievementDescr((uint)value);
					// Both description controls get the same text; SetRewardValue later enables
					// only one of them.
					DescriptionShort.text = localizationManager.MessageTemplatesStorage.getAchievementDescr((uint)value);
				}
				// Id also sets the icon, so assigning IconId after Id replaces this icon.
				if (Icon != null && formManager != null) {
					formManager.UpdateAchieveIcon(Icon, value);
				}
			}
			id = value;
		}
	}
	public int IconId {
		get {
			return iconId;
		}
		set {
			// -1 is the field's default and means no icon, so the current sprite is left
			// unchanged.
			if (Icon != null && formManager != null && value != -1) {
				formManager.UpdateAchieveIcon(Icon, value);
			}
			iconId = value;
		}
	}
	public bool Complete {
		get {
			return complete;
		}
		set {
			// Active runs first, so a completed card is drawn in full color with DarkMask off, and
			// an incomplete one is greyed with DarkMask on.
			Active = value;
			complete = value;
		}
	}
	public float Progress {
		get {
			return progress;
		}
		set {
			// Values at or beyond the ends mean no partial bar: 0 or less sets the green mask's
			// fill to 1 and 1 or more sets it to 0; both clear the label and grey the card unless
			// Complete is set.
			if (value <= 0 || value >= 1) {
				if (GreenMask != null) {
					if (value <= 0) {
						GreenMask.fillAmount = 1;
					}
					else {
						GreenMask.fillAmount = 0;
					}
				}
				if (Percent != null) {
					Percent.text = string.Empty;
				}
				if (!Complete) {
					Active = false;
				}
			}
			else {
				if (GreenMask != null) {
					// The fill counts down as progress grows. For 0.3, fillAmount is 0.7 and the
					// label reads "30%"; the int cast truncates, so 0.999 shows "99%".
					GreenMask.fillAmount = 1 - value;
				}
				if (Percent != null) {
					Percent.text = ((int)(value * 100)).ToString() + "%";
				}

				Active = true;

				// Active = true just turned DarkMask off; it is turned back on here for an
				// incomplete achievement, so an in-progress card is bright but still masked.
				if (DarkMask != null) {
					DarkMask.enabled = !Complete;
				}
			}

			progress = value;
		}
	}
	public bool Active {
		get {
			return active;
		}
		set {
			if (RootControl != null) {
				// Passing true includes inactive children, so hidden elements already carry the
				// right tint when they are shown later.
				var childs = RootControl.GetComponentsInChildren<UnityEngine.UI.Graphic>(true);
				for (int i = 0; i < childs.Length; ++i) {
					// The progress label and the green bar keep their own colors and are never
					// tinted.
					if (childs[i].name == "Percent" || childs[i].name == "GreenMask") {
						continue;
					}

					if (value) {
						childs[i].color = UnityEngine.Color.white;
					}
					else {
						childs[i].color = new UnityEngine.Color(0.75f, 0.75f, 0.75f, 1.0f);
					}
				}
			}

			if (DarkMask != null) {
				DarkMask.enabled = !value;
			}

			active = value;
		}
	}
	public override GuiSceneType Scene {
		get {
			return GuiSceneType.Lobby;
		}
	}
	public override string PrefabName {
		get {
			return "AchievementFrame";
		}
	}

	protected override void InitFormControls() {
		GuiControl control;
		control = RootControl.Find("Title");
		if (control != null) {
			Title = control.GetComponent<UnityEngine.UI.Text>();
		}

		control = RootControl.Find("BodyText");
		if (control != null) {
			Description = control.GetComponent<UnityEngine.UI.Text>();
		}

		control = RootControl.Find("BodyTextShort");
		if (control != null) {
			DescriptionShort = control.GetComponent<UnityEngine.UI.Text>();
		}

		control = RootControl.Find("Icon");
		if (control != null) {
			Icon = control.GetComponent<UnityEngine.UI.Image>();
		}

		control = RootControl.Find("DarkMask");
		if (control != null) {
			DarkMask = control.GetComponent<UnityEngine.UI.Image>();
		}

		control = RootControl.Find("GreenMask");
		if (control != null) {
			GreenMask = control.GetComponent<UnityEngine.UI.Image>();
		}

		control = RootControl.Find("Percent");
		if (control != null) {
			Percent = control.GetComponent<UnityEngine.UI.Text>();
		}

		control = RootControl.Find("RewardLeft");
		if (control != null) {
			// Both reward panels start hidden and are shown only by SetRewardValue.
			rewardLeftPanel = new AchievementRewardPanelInfo(control, localizationManager, formManager);
			rewardLeftPanel.Disable();
		}

		var rewardRightRootControl = RootControl.Find("RewardRight");
		if (rewardRightRootControl != null) {
			rewardRightPanel = new AchievementRewardPanelInfo(rewardRightRootControl, localizationManager, formManager);
			rewardRightPanel.Disable();
		}
	}

	/// <summary>
	/// Only the first two entries are used, and later ones are ignored. A single reward goes to the
	/// right panel and the left stays hidden.
	/// </summary>
	public void SetRewardValue(System.Collections.Generic.List<Reward> rewardList) {
		if (rewardList == null || rewardList.Count == 0) {
			rewardLeftPanel.Disable();
			rewardRightPanel.Disable();
			DescriptionShort.enabled = false;
			Description.enabled = true;
		}
		else if (rewardList.Count == 1) {
			rewardLeftPanel.Disable();
			rewardRightPanel.Enable();

			// An IconId of -1 falls back to the item id: IconId -1 with ItemId 42 shows icon 42.
			int iconId = rewardList[0].IconId == -1 ? rewardList[0].ItemId : rewardList[0].IconId;
			rewardRightPanel.SetValue(iconId, rewardList[0].Count, rewardList[0].TitleId, (AchievementRewardType)rewardList[0].Type);

			// When a shown reward is an Item, the short description replaces the full one.
			if (rewardList[0].Type == RewardType.Item) {
				DescriptionShort.enabled = true;
				Description.enabled = false;
			}
			else {
				DescriptionShort.enabled = false;
				Description.enabled = true;
			}
		}
		else {
			rewardLeftPanel.Enable();
			rewardRightPanel.Enable();

			int iconId = rewardList[0].IconId == -1 ? rewardList[0].ItemId : rewardList[0].IconId;
			rewardLeftPanel.SetValue(iconId, rewardList[0].Count, rewardList[0].TitleId, (AchievementRewardType)rewardList[0].Type);
			iconId = rewardList[1].IconId == -1 ? rewardList[1].ItemId : rewardList[1].IconId;
			rewardRightPanel.SetValue(iconId, rewardList[1].Count, rewardList[1].TitleId, (AchievementRewardType)rewardList[1].Type);

			// With two rewards, a single Item among them is enough to switch to the short
			// description.
			if (rewardList[0].Type == RewardType.Item || rewardList[1].Type == RewardType.Item) {
				DescriptionShort.enabled = true;
				Description.enabled = false;
			}
			else {
				DescriptionShort.enabled = false;
				Description.enabled = true;
			}
		}
	}

	public override void Dispose() {
		// The panels exist only if their child controls were found in InitFormControls.
		if (rewardLeftPanel != null) {
			rewardLeftPanel.Dispose();
		}
		if (rewardRightPanel != null) {
			rewardRightPanel.Dispose();
		}

		base.Dispose();
	}
	private UnityEngine.UI.Text Title;
	private UnityEngine.UI.Text Description;
	private UnityEngine.UI.Text DescriptionShort;
	private UnityEngine.UI.Image Icon;
	private UnityEngine.UI.Image DarkMask;
	private UnityEngine.UI.Image GreenMask;
	private UnityEngine.UI.Text Percent;
	private AchievementRewardPanelInfo rewardLeftPanel;
	private AchievementRewardPanelInfo rewardRightPanel;
	private int id = -1;
	private int iconId = -1;
	private bool complete = false;
	private float progress = 0;
	private bool active = false;
}
