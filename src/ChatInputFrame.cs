/// <summary>
/// Chat entry bar for the location scene. It shows the sender's name, avatar and team background,
/// and checks the text on every change. The text is copied into the textHack Text, the character
/// count is capped once that rendered width reaches MAX_PIXEL_LENGTH, and the error image is shown
/// when the NicknameVerificator rejects the text. Callers check IsCorrectMessage, read GetMessage
/// and then call ClearMessage. On mobile, the send button focuses the field and raises
/// OnActivateMobileChat. Enable and Disable switch interactivity and the root's per-frame update
/// subscription.
/// </summary>
internal class ChatInputFrame : GuiFrame {
	public delegate void EndEditMessageHandler();
	public delegate void ActivateMobileChatHandler();
	public event ChatInputFrame.EndEditMessageHandler OnEndEditMessage;
	public event ChatInputFrame.ActivateMobileChatHandler OnActivateMobileChat;
	
	public ChatInputFrame(FormManager formManager, LocalizationManager localizationManager, AppConfig config, NicknameVerificator nicknameVerificator) : base(formManager) {
		this.localizationManager = localizationManager;
		this.config = config;
		this.nicknameVerificator = nicknameVerificator;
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
			return "ChatInputFrame";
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

		control = RootControl.Find("SendMessageButton");
		if (control != null) {
			sendButton = control.GetComponent<UnityEngine.UI.Button>();
			if (sendButton != null) {
				sendButton.onClick.AddListener(() => {
					onActivateMobileChat();
				});
				// The send button stays only on Android and iPhone. It is deactivated on other
				// platforms, and stays if config is null.
				if (config != null && config.Platform != TargetPlatform.Android && config.Platform != TargetPlatform.iPhone) {
					sendButton.gameObject.SetActive(false);
				}
			}
		}

		chatInputFieldGui = RootControl.Find("InputField");
		if (chatInputFieldGui != null) {
			chatInputField = chatInputFieldGui.GetComponent<UnityEngine.UI.InputField>();
			if (chatInputField != null) {
				// In Unity's InputField a characterLimit of 0 means no limit; CheckCharacterLimit
				// sets a real cap later.
				chatInputField.characterLimit = 0;
				chatInputField.interactable = true;
				chatInputField.text = string.Empty;
				chatInputField.onValueChange.AddListener((string name) => {
					OnCheckMessage();
				});
				// On these platforms, finishing an edit raises OnEndEditMessage. On other
				// platforms it is not wired here.
				if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXWebPlayer ||
					config.Platform == TargetPlatform.iPhone || config.Platform == TargetPlatform.Android) {
					chatInputField.onEndEdit.AddListener((string name) => {
						onEntEditMessage();
					});
				}
			}

			var caret = chatInputFieldGui.Find("InputField Input Caret");
			if (caret != null) {
				UnityEngine.Object.Destroy(caret.gameObject);
			}

			GuiControl errorControl = chatInputFieldGui.Find("Error");
			if (errorControl != null) {
				errorImage = errorControl.GetComponent<UnityEngine.UI.Image>();
			}
		}

		GuiControl textHackControl = RootControl.Find("textHack");
		if (textHackControl != null) {
			chatInputTextHack = textHackControl.GetComponent<UnityEngine.UI.Text>();
		}

		// base.Enable() calls GuiFrame's version and not this class's override, so setup neither
		// clears the field nor subscribes to OnUpdate.
		base.Enable();
	}

	private void Update(object sender, System.EventArgs e) {
		ActivateInput();
	}

	public void SetData(string name, int personType, int teamId) {
		if (playerName != null) {
			playerName.text = name;
		}
		if (playerIcon != null && formManager != null) {
			formManager.UpdatePersonLocationIcon(playerIcon, personType);
		}
		if (backgroundBlue != null && backgroundRed != null) {
			// Team 1 gets the blue background; any other id, including -1, gets red.
			if (teamId == 1) {
				backgroundBlue.enabled = true;
				backgroundRed.enabled = false;
			}
			else {
				backgroundBlue.enabled = false;
				backgroundRed.enabled = true;
			}
		}
	}
	private void OnCheckMessage() {
		chatInputTextHack.text = chatInputField.text;
		// Mirroring and capping run before the verificator check, so the width cap applies even
		// when no verificator was given.
		CheckCharacterLimit();

		if (nicknameVerificator == null) {
			if (errorImage != null) {
				errorImage.enabled = false;
			}

			return;
		}

		// A field holding only a newline is emptied and its error cleared.
		if (chatInputField.text == "\n") {
			if (errorImage != null) {
				errorImage.enabled = false;
			}
			chatInputField.text = string.Empty;
			return;
		}
		// Text that contains a newline elsewhere is not verified, and the error image keeps
		// whatever state it had before.
		if (chatInputField.text.IndexOf("\n") != -1) {
			return;
		}

		NicknameErrors error = nicknameVerificator.CheckMessage(chatInputField.text);
		if (error != NicknameErrors.Ok) {
			if (errorImage != null) {
				errorImage.enabled = true;
			}
		}
		else {
			if (errorImage != null) {
				errorImage.enabled = false;
			}
		}
	}

	private void ActivateInput() {
	}
	public string GetMessage() {
		return chatInputField.text;
	}

	public void ClearMessage() {
		chatInputField.text = string.Empty;
	}

	/// <summary>
	/// Only the alpha of every Graphic changes and their RGB is kept, so hiding is purely visual
	/// and the controls stay in place.
	/// </summary>
	public bool Active {
		get {
			return active;
		}
		set {
			if (RootControl != null) {
				var childs = RootControl.GetComponentsInChildren<UnityEngine.UI.Graphic>(true);
				for (int i = 0; i < childs.Length; ++i) {
					if (value) {
						childs[i].color = new UnityEngine.Color(childs[i].color.r, childs[i].color.g, childs[i].color.b, 1);
					}
					else {
						childs[i].color = new UnityEngine.Color(childs[i].color.r, childs[i].color.g, childs[i].color.b, 0);
					}
				}
			}

			active = value;
		}
	}

	public bool IsCorrectMessage() {
		// The result depends on the error image state that OnCheckMessage last set, so a non-empty
		// message passes only if its last check did not fail.
		if (string.IsNullOrEmpty(chatInputField.text) || errorImage.enabled) {
			return false;
		}
		return true;
	}
	private void CheckCharacterLimit() {
		if (chatInputField != null && chatInputTextHack != null) {
			// Empty text leaves the previous limit unchanged.
			if (string.IsNullOrEmpty(chatInputField.text) || string.IsNullOrEmpty(chatInputTextHack.text)) {
				return;
			}

			if (chatInputTextHack.preferredWidth >= MAX_PIXEL_LENGTH) {
				// The cap is set three characters below the current length: 60 characters at 510
				// pixels or more gives a limit of 57. Below that width the limit resets to 0,
				// meaning none.
				chatInputField.characterLimit = chatInputTextHack.text.Length - 3;
			}
			else {
				chatInputField.characterLimit = 0;
			}
		}
	}

	private void onEntEditMessage() {
		if (OnEndEditMessage != null) {
			OnEndEditMessage();
		}
	}
	private void onActivateMobileChat() {
		if (chatInputField != null) {
			chatInputField.Select();
			chatInputField.ActivateInputField();
		}

		if (OnActivateMobileChat != null) {
			OnActivateMobileChat();
		}
	}

	private const int MAX_PIXEL_LENGTH = 510;
	private GuiControl chatInputFieldGui;
	private UnityEngine.UI.Text playerName;
	private UnityEngine.UI.Image playerIcon;
	private UnityEngine.UI.Image backgroundRed;
	private UnityEngine.UI.Image backgroundBlue;
	private UnityEngine.UI.Image errorImage;
	private UnityEngine.UI.Button sendButton;
	private UnityEngine.UI.InputField chatInputField;
	private UnityEngine.UI.Text chatInputTextHack;
	private AppConfig config;
	private NicknameVerificator nicknameVerificator;
	private string name = string.Empty;
	private bool isInputActive = false;
	private bool active;

	public override void Enable() {
		if (chatInputField != null) {
			chatInputField.interactable = true;
			chatInputField.text = string.Empty;
			isInputActive = false;

			// Removing before adding keeps exactly one subscription even when Enable is called
			// repeatedly.
			RootControl.OnUpdate -= Update;
			RootControl.OnUpdate += Update;
		}
	}
	public override void Disable() {
		RootControl.OnUpdate -= Update;
		if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXWebPlayer) {
			chatInputField.DeactivateInputField();
		}
		// Clearing the current EventSystem selection takes focus from the field before it is
		// emptied and locked.
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null, null);
		chatInputField.text = string.Empty;
		chatInputField.interactable = false;
	}

	public override void Dispose() {
		if (RootControl != null) {
			RootControl.OnUpdate -= Update;
		}

		// The root is hidden and unparented before the control references are dropped.
		if (Root != null) {
			Root.SetActive(false);
			Root.transform.SetParent( null );
		}		

		chatInputFieldGui = null;
		playerName = null;
		playerIcon = null;
		backgroundRed = null;
		backgroundBlue = null;
		errorImage = null;
		sendButton = null;
		chatInputField = null;
		chatInputTextHack = null;
		config = null;
		nicknameVerificator = null;

		base.Dispose();
	}
}
