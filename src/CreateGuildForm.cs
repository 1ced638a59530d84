/*
 * A lobby form where the player types a guild name and an abbreviation, has both checked, and pays
 * to create the guild. InitControls finds the prefab's controls by child name, then subscribes to
 * three lobby network answers and to the root control's per-frame update. Show clears both fields
 * and asks the server for the creation price and currency. Each edit is checked locally by the
 * nickname verificator and, if it passes, sent to the server as a uniqueness check; the answer
 * switches the field's error icon. OnGuildCreate sends a single create request, locked by
 * `requested` until the matching buy answer arrives, and Dispose undoes every subscription.
 */
using Jboy;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//---------------------------------------------------------
internal class CreateGuildForm : GuiForm
{
    //---------------------------------------------------------
    Text Title;
    Text Name;
    Text CreateGuildButton;
    /// <summary>
    /// Text inside InfoPanel that SetInfoMessage writes. It is separate from infoText, which holds
    /// the static creation info label.
    /// </summary>
    Text errorText;
    Text infoText;
    Button CreateButton;
    InputField GuildNameField;
    InputField GuildAbbrField;
    /// <summary>
    /// The enabled state of each error icon records whether that field is currently invalid.
    /// OnGuildCreate and IsCorrectName read these icons instead of validating again.
    /// </summary>
    Image GuildNameError;
    Image GuildAbbrError;
    /// <summary>
    /// Both cost icons are hidden in InitControls, and onCreateGuildInfoAnswer turns on the one for
    /// the price's currency.
    /// </summary>
    Image CostImageGold;
    Image CostImageEmerald;
    GuiControl infoPanelGui;

    /// <summary>
    /// True from sending a create request until the matching buy answer arrives. It blocks repeat
    /// requests from both the button and the CreatePerson input.
    /// </summary>
    bool requested = false;

    float cursorTime = 0;
    bool isInputActive = false;

    UserInputManager inputManager = null;
    GameAnalytics gameAnalytics = null;
    NicknameVerificator nicknameVerificator;

    /// <summary>
    /// Item id taken from the price answer and matched against buy answers. It stays -1 until a
    /// price answer has been handled.
    /// </summary>
    int createGuildItemId = -1;
    bool mobileDefaultNameActive = false;
    GuiControl birdContainer;       // Контейнер птицы
    //---------------------------------------------------------
    public CreateGuildForm(FormManager formManager, EntityManager entityManager, NetworkManager networkManager, AppConfig config, UserInputManager inputManager, Profiler profiler, GameAnalytics gameAnalytics, PlayerPersistentData playerData, NicknameVerificator nicknameVerificator)
            : base(formManager, networkManager, entityManager, playerData)
    {
        this.inputManager = inputManager;
        this.gameAnalytics = gameAnalytics;
        this.nicknameVerificator = nicknameVerificator;
    }
    //---------------------------------------------------------
    protected override GameObject GetDefaultGuiControl() { return GuildNameField.gameObject; }
	public override GuiSceneType Scene	{ get { return GuiSceneType.Lobby; } }
	public override FormType Type		{ get { return FormType.CreateGuildForm; } }
	public override string PrefabName	{ get { return "CreateGuildForm";} }

    /// <summary>
    /// Localization keys. The button key is a format string whose {0} is filled with the price.
    /// </summary>
    private string TitleText            { get { return "lobby_create_guild_title"; } }
    private string InputText            { get { return "lobby_create_guild_info"; } }
    private string ButtonText           { get { return "lobby_create_guild_button"; } }

    //---------------------------------------------------------
    public override void Init( GameObject sceneRoot )
	{
		base.Init( sceneRoot );

		// When base.Init leaves Root or RootControl null, no controls are looked up and no network
		// events are subscribed.
		if ( Root == null || RootControl == null)
			return;
        InitControls();
    }

    public void InitControls()
    {
        // Controls are found by the prefab's child names. A name that is missing leaves its field
        // null, and most later uses check for that.
        GuiControl top = RootControl.Find("Top");
        if (top != null)
        {
            GuiControl text = top.Find("Text");
            if (text != null)
                Title = text.GetComponent<Text>();
        }

        GuiControl infoText = RootControl.Find("infoText");
        if (infoText != null)
        {
            this.infoText = infoText.GetComponent<Text>();
        }

        infoPanelGui = RootControl.Find("InfoPanel");
        if (infoPanelGui != null)
        {
            GuiControl text = infoPanelGui.Find("Text");
            if (text != null)
                errorText = text.GetComponent<Text>();

            // The info panel starts hidden, and SetInfoMessage shows it only for a non-empty
            // message.
            infoPanelGui.gameObject.SetActive(false);
        }

        GuiControl btn = RootControl.Find("HugeButton");
        if (btn != null)
        {
            CreateButton = btn.GetComponent<Button>();
            if (CreateButton != null)
                CreateButton.onClick.AddListener(() => { OnGuildCreate(); });

            GuiControl text = btn.Find("Text");
            if (text != null)
                CreateGuildButton = text.GetComponent<Text>();

            birdContainer = btn.Find("BirdContainer");

            GuiControl costImage = btn.Find("goldIcon");
            if (costImage)
            {
                CostImageGold = costImage.GetComponent<Image>();
                CostImageGold.enabled = false;
            }

            costImage = btn.Find("emeraldIcon");
            if (costImage)
            {
                CostImageEmerald = costImage.GetComponent<Image>();
                CostImageEmerald.enabled = false;
            }
        }

        GuiControl guildNamePanel = RootControl.Find("GuildNamePanel");
        GuiControl guildNameInput = guildNamePanel.Find("InputField");
        if (guildNameInput != null)
        {
            GuildNameField = guildNameInput.GetComponent<InputField>();
            if (GuildNameField != null)
                GuildNameField.onValueChange.AddListener((string name) => { OnCheckGuildName(); });

            GuiControl errImage = guildNameInput.Find("Error");
            if (errImage != null)
                GuildNameError = errImage.GetComponent<Image>();
        }

        GuiControl guildNameInputCaret = guildNamePanel.Find("InputField Input Caret");
        if (guildNameInputCaret != null)
        {
            RectTransform caret = guildNameInputCaret.GetComponent<RectTransform>();
            if (caret != null)
                caret.anchoredPosition = new Vector2(0, 20);
        }

        GuiControl guildAbbrPanel = RootControl.Find("GuildAbbreviationPanel");
        GuiControl guildAbbrInput = guildAbbrPanel.Find("InputField");
        if (guildAbbrInput != null)
        {
            GuildAbbrField = guildAbbrInput.GetComponent<InputField>();
            if (GuildAbbrField != null)
                GuildAbbrField.onValueChange.AddListener((string name) => { OnCheckGuildAbbreviation(); });

            GuiControl errImage = guildAbbrInput.Find("Error");
            if (errImage != null)
                GuildAbbrError = errImage.GetComponent<Image>();
        }

        GuiControl guildAbbrInputCaret = guildAbbrPanel.Find("InputField Input Caret");
        if (guildAbbrInputCaret != null)
        {
            RectTransform caret = guildAbbrInputCaret.GetComponent<RectTransform>();
            if (caret != null)
                caret.anchoredPosition = new Vector2(0, 20);
        }

        if (networkManager != null)
        {
            // OnBuyItemAnswer is a shared buy answer, so onCreateGuildAnswer filters it by item
            // id. All three subscriptions are removed again in Dispose.
            networkManager.Lobby.OnCheckGuildNameAnswer += onCheckGuildNameAnswer;
            networkManager.Lobby.OnCreateGuildInfoAnswer += onCreateGuildInfoAnswer;
            networkManager.Lobby.OnBuyItemAnswer += onCreateGuildAnswer;
        }

        // Update runs on each update of the root control for as long as this subscription stays in
        // place.
        RootControl.OnUpdate += Update;
    }

    void Update(object sender, EventArgs e)
    {
        // Input is ignored while the form is closed. An open form treats the CreatePerson input
        // exactly like a button click.
        if (!IsOpen)
            return;

        ActivateInput();

        if (inputManager != null && inputManager.CreatePerson)
            OnGuildCreate();
    }

    public override void OnFocus(bool focus)
    {
        // Gaining focus resets isInputActive. Losing focus leaves it unchanged.
        if (focus)
            isInputActive = false;
    }

    void ActivateInput()
    {

    }

    //---------------------------------------------------------
    public override void Show()
    {
        if (Title != null && localizationManager != null)
            Title.text = localizationManager.Translate(TitleText);

        if (Name != null && localizationManager != null)
			Name.text = localizationManager.Translate(InputText);

        if (CreateGuildButton != null && localizationManager != null)
        {
            // Until the price answer arrives, the button label shows a price of 0.
            // onCreateGuildInfoAnswer replaces it with the real price.
            string errorText = String.Format(localizationManager.Translate(ButtonText), 0);
            CreateGuildButton.text = errorText;
        }

        // Clearing a non-empty field fires its value-change listener. The empty-text path then
        // hides that field's error icon without showing a message.
        UpdateInputField();

        // Bird id 15 is also used by DestroyBird in Hide. GetBirdParentTransform places the bird
        // under BirdContainer.
        if (formManager != null)
            formManager.BirdLoad("bird04", 15);

        if (gameAnalytics != null)
            gameAnalytics.SendEvent("CharacterFormOpened");

        this.infoText.text = this.localizationManager.Translate("guild_create_information");
        // The price is requested again on every Show. The answer arrives later through
        // onCreateGuildInfoAnswer.
        CreateGuildInfoRequest();

		base.Show();
    }

    //---------------------------------------------------------
    public override void Hide()
    {
        if (formManager != null)
        {
            formManager.DestroyBird(15);
        }
        isInputActive = false;
        base.Hide();
    }

    //---------------------------------------------------------
    protected virtual void UpdateInputField()
    {
        if (GuildNameField != null)
            GuildNameField.text = String.Empty;
        if (GuildAbbrField != null)
            GuildAbbrField.text = String.Empty;
    }

    void OnCheckGuildName()
    {
        CheckGuildName(false);
    }

    /// <summary>
    /// Typing calls this with checkEmptyName false, so an empty field just hides its icon.
    /// OnGuildCreate passes true, so an empty name still goes through the verifier and can report
    /// an error.
    /// </summary>
    void CheckGuildName(bool checkEmptyName)
    {
        if (GuildNameField != null)
        {
            string infoMessage = null;

            if (string.IsNullOrEmpty(GuildNameField.text) && !checkEmptyName)
            {
                if (GuildNameError != null)
                    GuildNameError.enabled = false;
            }
            else
            {
                // With no verifier, the icon is hidden and the method returns before
                // SetInfoMessage, so the current message stays as it is.
                if (nicknameVerificator == null)
                {
                    if (GuildNameError != null)
                        GuildNameError.enabled = false;
                    return;
                }

                NicknameErrors guildNameErrorValue = nicknameVerificator.CheckGuildName(GuildNameField.text, false);
                // Four error kinds map to localization keys. Any other value that is not None
                // turns the icon on but leaves the message null, which hides the panel.
                switch (guildNameErrorValue)
                {
                    case NicknameErrors.GuildTooShort:
                        infoMessage = this.localizationManager.Translate("guildname_too_short");
                        break;
                    case NicknameErrors.GuildTwoSpaces:
                        infoMessage = this.localizationManager.Translate("guildname_two_spaces");
                        break;
                    case NicknameErrors.GuildForbiddenChars:
                        infoMessage = this.localizationManager.Translate("guildname_forbidden_chars");
                        break;
                    case NicknameErrors.GuildForbiddenWords:
                        infoMessage = this.localizationManager.Translate("guildname_forbidden_words");
                        break;
                }

                if (guildNameErrorValue != NicknameErrors.None)
                {
                    if (GuildNameError != null)
                        GuildNameError.enabled = true;
                }
                else
                {
                    if (GuildNameError != null)
                        GuildNameError.enabled = false;
                    // The server uniqueness check runs only after the local check passes. isName
                    // true sends the answer to the name icon.
                    CheckGuildNameRequest(GuildNameField.text, true);
                }
            }
            // The message is replaced on every pass, so valid input hides an earlier message.
            SetInfoMessage(infoMessage);
        }
    }

    void OnCheckGuildAbbreviation()
    {
        CheckGuildAbbreviation(false);
    }

    void CheckGuildAbbreviation(bool checkEmptyName)
    {
        if (GuildAbbrField != null)
        {
            string infoMessage = null;

            if (string.IsNullOrEmpty(GuildAbbrField.text) && !checkEmptyName)
            {
                if (GuildAbbrError != null)
                    GuildAbbrError.enabled = false;
            }
            else
            {
                if (nicknameVerificator == null)
                {
                    if (GuildAbbrError != null)
                        GuildAbbrError.enabled = false;
                    return;
                }

                NicknameErrors guildErrorValue = nicknameVerificator.CheckGuildAbbreviation(GuildAbbrField.text, false);
                switch (guildErrorValue)
                {
                    case NicknameErrors.GuildAbbrTooShort:
                        infoMessage = this.localizationManager.Translate("guild_tag_too_short");
                        break;
                    case NicknameErrors.GuildAbbrTwoSpaces:
                        infoMessage = this.localizationManager.Translate("guild_tag_two_spaces");
                        break;
                    case NicknameErrors.GuildAbbrForbiddenChars:
                        infoMessage = this.localizationManager.Translate("guild_tag_forbidden_chars");
                        break;
                    case NicknameErrors.GuildAbbrForbiddenWords:
                        infoMessage = this.localizationManager.Translate("guild_tag_forbidden_words");
                        break;
                }

                if (guildErrorValue != NicknameErrors.None)
                {
                    if (GuildAbbrError != null)
                        GuildAbbrError.enabled = true;
                }
                else
                {
                    if (GuildAbbrError != null)
                        GuildAbbrError.enabled = false;
                    // false marks this request as an abbreviation check, and the answer comes back
                    // with the same flag.
                    CheckGuildNameRequest(GuildAbbrField.text, false);
                }
            }
            SetInfoMessage(infoMessage);
        }
    }

    protected void OnGuildCreate()
    {
        if (GuildNameField != null && CreateButton != null)
        {
            // When either field is shorter than 3 characters, the checks run with empty text
            // treated as an error. The abbreviation is checked only when the name has text. For
            // example, name "ab" with abbreviation "x" shows the abbreviation message last, while
            // two empty fields show only the name message.
            if (GuildNameField.text.Length < 3 || GuildAbbrField.text.Length < 3)
            {
                CheckGuildName(true);
                if (!string.IsNullOrEmpty(GuildNameField.text))
                    CheckGuildAbbreviation(true);
                if (formManager != null)
                    formManager.PlaySound("wrong_click");

                this.isInputActive = false;

                return;
            }
        }

        if (networkManager != null && !requested && IsOpen)
        {
            // The icons reflect both the local checks and any server answers received so far. A
            // server check still pending does not block this step.
            if (GuildNameError.enabled || GuildAbbrError.enabled)
            {
                if (formManager != null)
                    formManager.PlaySound("wrong_click");

                return;
            }

            if (GuildNameField != null && GuildNameField.text != string.Empty
                && GuildAbbrField != null && GuildAbbrField.text != string.Empty)
            {
                CreateGuildRequest(GuildNameField.text, GuildAbbrField.text);
                // The flag is set once the request is sent, and onCreateGuildAnswer clears it when
                // the matching answer arrives.
                requested = true;
            }
        }
    }

    /// <summary>
    /// Returns false when the name icon is on, the field is missing, or the text is empty. With
    /// isClear, the field is emptied after that test, so the result describes the text as it was
    /// before clearing.
    /// </summary>
    public bool IsCorrectName(bool isClear)
    {
        bool isCorrect = true;
        if (GuildNameError.enabled || GuildNameField == null || string.IsNullOrEmpty(GuildNameField.text))
            isCorrect = false;

        if (isClear && GuildNameField != null)
            GuildNameField.text = string.Empty;

        return isCorrect;
    }

    public void SetInfoMessage(string message)
    {
        // Without an info panel, messages are dropped. Null and empty messages both hide the
        // panel.
        if (this.infoPanelGui != null)
        {
            if (string.IsNullOrEmpty(message))
            {
                this.errorText.text = string.Empty;
                this.infoPanelGui.gameObject.SetActive(false);
            }
            else
            {
                this.errorText.text = message;
                this.infoPanelGui.gameObject.SetActive(true);
            }
        }
    }

    //---------------------------------------------------------
    public void CheckGuildNameRequest(string name, bool isName)
    {
        if (networkManager != null)
            networkManager.Lobby.OnCheckGuildNameRequest(name, isName);
    }

    //---------------------------------------------------------
    void onCheckGuildNameAnswer(int errorCode, bool isName)
    {
        // Error code 0 means the value is free, and only the icon named by isName is cleared. Any
        // other code shows the matching "already exists" message.
        if (errorCode == 0)
        {
            if (isName)
            {
                if (GuildNameError != null)
                    GuildNameError.enabled = false;
            }
            else
            {
                if (GuildAbbrError != null)
                    GuildAbbrError.enabled = false;
            }

        }
        else
        {
            if (isName)
            {
                string infoMessage = this.localizationManager.Translate("guild_name_already_exist");
                SetInfoMessage(infoMessage);

                // The icon is turned on only if the field still has text, so an answer that
                // arrives after the field was cleared does not mark it.
                if (GuildNameError != null && GuildNameField != null && !String.IsNullOrEmpty(GuildNameField.text))
                    GuildNameError.enabled = true;
            }
            else
            {
                string infoMessage = this.localizationManager.Translate("guild_abbreviation_already_exist");
                SetInfoMessage(infoMessage);

                if (GuildAbbrError != null && GuildAbbrField != null && !String.IsNullOrEmpty(GuildAbbrField.text))
                    GuildAbbrError.enabled = true;
            }
        }
    }

    //---------------------------------------------------------
    public void CreateGuildInfoRequest()
    {
        if (networkManager != null)
            networkManager.Lobby.OnCreateGuildInfoRequest();
    }

    //---------------------------------------------------------
    bool isGold = false;
    int price = 0;
    /// <summary>
    /// The currency and price are kept for OnBuyError. The item id is stored only when the button
    /// label and localization manager are both present, and buy answers are matched against it.
    /// </summary>
    void onCreateGuildInfoAnswer(int guildPrice, int itemId, bool isGold)
    {
        this.isGold = isGold;
        price = guildPrice;

        if (CreateGuildButton != null && this.localizationManager != null)
        {
            string text = String.Format(localizationManager.Translate(ButtonText), guildPrice);
            CreateGuildButton.text = text;
            createGuildItemId = itemId;
        }

        if (isGold)
        {
            CostImageGold.enabled = true;
            CostImageEmerald.enabled = false;
        }
        else
        {
            CostImageGold.enabled = false;
            CostImageEmerald.enabled = true;
        }
    }

    //---------------------------------------------------------
    public void CreateGuildRequest(string guildName, string guildAbbreviation)
    {
        if (networkManager != null)
            networkManager.Lobby.OnCreateGuildRequest(guildName, guildAbbreviation);
    }

    //---------------------------------------------------------
    void onCreateGuildAnswer(int errorCode, int itemId)
    {
        // Only buy answers for the guild item are handled, and only while a create request is
        // pending. Other purchases pass through untouched.
        if (itemId == createGuildItemId && requested)
        {
            requested = false;

            if (errorCode != 0)
            {
                if (formManager != null)
                    formManager.OnBuyError(errorCode, false, isGold, price, price, false);
            }
            else if (formManager != null)
            {
                // On success the form manager goes back to the previous form.
                formManager.OnFormBack();
            }

            if (gameAnalytics != null)
                gameAnalytics.SendEvent("CreateGuildSuccess");
        }
    }

    //---------------------------------------------------------
    public override Transform GetBirdParentTransform(int id)
    {
        // The bird parent is BirdContainer under the create button, whatever id is given.
        return birdContainer.gameObject.transform;
    }

    public override void Dispose()
    {
        // Undoes the update and network subscriptions made in InitControls, then nulls the control
        // references and resets the state flags before disposing the base.
        if (RootControl != null)
            RootControl.OnUpdate -= Update;

        if (networkManager != null)
        {
            networkManager.Lobby.OnCheckGuildNameAnswer -= onCheckGuildNameAnswer;
            networkManager.Lobby.OnCreateGuildInfoAnswer -= onCreateGuildInfoAnswer;
            networkManager.Lobby.OnBuyItemAnswer -= onCreateGuildAnswer;
        }

        if (CreateButton != null)
            CreateButton.onClick.RemoveAllListeners();

        createGuildItemId = -1;
        Title = null;
        Name = null;
        CreateGuildButton = null;
        errorText = null;
        this.infoText = null;
        CreateButton = null;
        GuildNameField = null;
        GuildAbbrField = null;
        GuildNameError = null;
        GuildAbbrError = null;
        infoPanelGui = null;
        requested = false;
        cursorTime = 0;
        isInputActive = false;
        inputManager = null;
        gameAnalytics = null;
        nicknameVerificator = null;
        mobileDefaultNameActive = false;
        birdContainer = null;

        mobileDefaultNameActive = false;

        base.Dispose();
    }
}
