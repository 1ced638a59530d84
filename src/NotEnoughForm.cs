/*
 * Shows a message box for missing gold, emeralds or rank, telling the player what is missing and
 * offering the shop or a way to continue. Show sets the button labels, picks the visible buttons
 * and texts from MessageType, chooses which button holds the bird and loads a bird under id 10;
 * Hide destroys that same id. The scene follows notEnoughFromLocation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

class NotEnoughForm : MessageBoxForm {
	ILogger logger;

	public NotEnoughForm(FormManager formManager, ILogger logger, NetworkManager networkManager, EntityManager entityManager,
	                      PlayerPersistentData playerData, AppConfig config)
		: base(formManager, networkManager, entityManager, playerData, config) {

		this.logger = logger;
	}

	public override GuiSceneType Scene {
		get { return notEnoughFromLocation ? GuiSceneType.Location : GuiSceneType.Lobby; }
	}

	public override FormType Type {
		get { return FormType.NotEnough; }
	}

	#region GUI

	/// <summary>
	/// The continue button is shown only for the rank case; a click while the form is closed is
	/// ignored.
	/// </summary>
	protected override void NextBtnClick() {
		if(!IsOpen) {
			return;
		}

		if(formManager != null) {
			formManager.OnFormBack(false);
		}
    }

	#endregion

	public override void Show() {
		okButtonText.text = localizationManager.Translate("lobby_mbox_button_shop");
		cancelButtonText.text = localizationManager.Translate("lobby_mbox_button_cancel");
		nextButtonText.text = localizationManager.Translate("lobby_continue");

		// Gold and emerald shortages show the shop and cancel buttons with the bird on the shop
		// button; a rank shortage shows only continue. Translated texts hold literal "\n" pairs,
		// which are turned into real line breaks. Other message types keep the previous buttons
		// and bird parent.
		switch(MessageType) {
			case MessageBoxType.NotEnoughGold:
				premiumButtonGui.gameObject.SetActive(false);

				okButtonGui.gameObject.SetActive(true);
				cancelButtonGui.gameObject.SetActive(true);
				nextButtonGui.gameObject.SetActive(false);

				Title.text = localizationManager.Translate("lobby_mbox_notenough_gold_top").Replace("\\n", "\n");
				Message.text = localizationManager.Translate("lobby_mbox_notenough_gold_center").Replace("\\n", "\n");

				birdParent = okButtonGui.Find("BirdContainer").gameObject.transform;
				break;
			case MessageBoxType.NotEnoughEmeralds:
				premiumButtonGui.gameObject.SetActive(false);

				okButtonGui.gameObject.SetActive(true);
				cancelButtonGui.gameObject.SetActive(true);
				nextButtonGui.gameObject.SetActive(false);

				Title.text = localizationManager.Translate("lobby_mbox_notenough_ems_top").Replace("\\n", "\n");
				Message.text = localizationManager.Translate("lobby_mbox_notenough_ems_center").Replace("\\n", "\n");

				birdParent = okButtonGui.Find("BirdContainer").gameObject.transform;
				break;
			case MessageBoxType.NotEnoughRank:
				premiumButtonGui.gameObject.SetActive(false);

				okButtonGui.gameObject.SetActive(false);
				cancelButtonGui.gameObject.SetActive(false);
				nextButtonGui.gameObject.SetActive(true);

				Title.text = localizationManager.Translate("lobby_mbox_notenough_rank_top").Replace("\\n", "\n");
				Message.text = localizationManager.Translate("lobby_mbox_notenough_rank_center").Replace("\\n", "\n");

				birdParent = nextButtonGui.Find("BirdContainer").gameObject.transform;
				break;
		}

		if(formManager != null) {
			// Id 10 matches the DestroyBird call in Hide.
			formManager.BirdLoad("bird05", 10);
		}

		if(MessageCenter != null) {
			MessageCenter.text = string.Empty;
		}

		base.Show();
	}

	public override void Hide() {
		if(formManager != null) {
			formManager.DestroyBird(10);
		}
		base.Hide();
	}
}
