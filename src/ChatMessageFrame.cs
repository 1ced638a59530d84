/*
 * Displays one received chat line in the location scene. ChatMessageInfo holds the sender's
 * nickname, avatar type, team and text. SetData copies these into the controls that
 * InitFormControls found by name, showing the blue background for team 1 and red for any other
 * team. PlayAnimation restarts the "FadeIn" state unless the animator is in a transition. Dispose
 * hides and unparents the root before dropping its references.
 */
using Jboy;

using UnityEngine;
using UnityEngine.UI;

internal class ChatMessageInfo {
	public string nickname = string.Empty;
	public int playerType = -1;
	public int teamId = -1;
	public string messageText = string.Empty;
	public float showTime = 0;

	/// <summary>
	/// The last argument is stored in showTime. The -1 defaults mark an unset player type and team.
	/// </summary>
	public ChatMessageInfo( string nickname, int playerType, int teamId, string messageText, float hideTime ) {
		this.nickname = nickname;
		this.playerType = playerType;
		this.teamId = teamId;
		this.messageText = messageText;
		this.showTime = hideTime;
	}
}

internal class ChatMessageFrame : GuiFrame {
	public ChatMessageFrame(FormManager formManager, LocalizationManager localizationManager, AppConfig config)
		: base(formManager) {
		this.localizationManager = localizationManager;
		this.config = config;
	}

	public string Name {
		get {
			return name;
		}
	}

	public override GuiSceneType Scene {
		get {
			return GuiSceneType.Location;
		}
	}
	public override string PrefabName {
		get {
			return "ChatMessageFrame";
		}
	}

	protected override void InitFormControls() {
		GuiControl control;
		control = RootControl.Find("Avatar");
		if (control != null) {
			playerIcon = control.GetComponent<UnityEngine.UI.Image>();
		}

		control = RootControl.Find("backgroundRed");
		if (control != null) {
			backgroundRed = control.GetComponent<UnityEngine.UI.Image>();
		}

		control = RootControl.Find("backgroundBlue");
		if (control != null) {
			backgroundBlue = control.GetComponent<UnityEngine.UI.Image>();
		}

		control = RootControl.Find("PlayerName");
		if (control != null) {
			playerName = control.GetComponent<UnityEngine.UI.Text>();
		}

		control = RootControl.Find("Message");
		if (control != null) {
			messageText = control.GetComponent<UnityEngine.UI.Text>();
		}

		// The Animator is taken from the root control itself and not from a child. If there is
		// none, PlayAnimation does nothing.
		animator = RootControl.GetComponent<Animator>();
	}

	public void SetData(ChatMessageInfo messageInfo) {
		if (playerName != null) {
			playerName.text = messageInfo.nickname;
		}
		if (playerIcon != null && formManager != null) {
			formManager.UpdatePersonLocationIcon(playerIcon, messageInfo.playerType);
		}
		if (backgroundBlue != null && backgroundRed != null) {
			if (messageInfo.teamId == 1) {
				backgroundBlue.enabled = true;
				backgroundRed.enabled = false;
			}
			else {
				backgroundBlue.enabled = false;
				backgroundRed.enabled = true;
			}
		}
		if (messageText != null) {
			messageText.text = messageInfo.messageText;
		}
	}

	public void PlayAnimation() {
		if (animator != null) {
			AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
			bool isInTransition = animator.IsInTransition(0);

			// While a transition is running, a new call does not restart the fade, but the text
			// set by SetData is still updated.
			if (isInTransition) {
				return;
			}

			animator.Play( "FadeIn" );
		}
	}

	public override void Dispose() {
		if (Root != null) {
			Root.SetActive(false);
			Root.transform.SetParent( null );
		}

		playerName = null;
		playerIcon = null;
		backgroundRed = null;
		backgroundBlue = null;
		messageText = null;
		animator = null;

		config = null;		

		base.Dispose();
	}

	private Text playerName;
	private Image playerIcon;
	private Image backgroundRed;
	private Image backgroundBlue;
	private Text messageText;
	private Animator animator;
	private AppConfig config;
	private string name = string.Empty;
}
