/*
 * Drives the lobby screen where the player types a nickname, browses persons and sends a rename
 * request to the lobby server. InitControls finds the child controls by name, wires the create
 * button, the arrows and live name checking, and hooks Update and OnRender to the root control. On
 * the first open frame, Update prefills the name from the device. After that, each frame it
 * handles swipes and the create-person input. OnPersonCreate validates the name, subscribes
 * PersonRenameRecieved and sends the request, with the requested flag blocking a second send until
 * the answer. Dispose unhooks everything and resets the prefill flag.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

class CreatePersonForm : PersonGuiForm
{
    /// <summary>
    /// On Android, ActivateInput falls back to SystemInfo.deviceModel when SystemInfo.deviceName is
    /// empty or equals this value.
    /// </summary>
    protected const string DEFAULT_ANDROIND_NAME = "<unknown>";

    protected Text Title;
    protected Text Name;
    protected Text Button;
    protected Button Create;
    protected InputField NameField;
    protected Button leftArrow;
    protected Button rightArrow;
    protected Text Profession;
    protected Text Character;
    protected Text MainWeapon;
    protected Text AdditionalWeapon;
    protected Image NicknameError;
    protected Animator InputAnimation;

    /// <summary>
    /// Set when a rename request goes out and cleared in PersonRenameRecieved. While it is true,
    /// OnPersonCreate sends nothing more, so repeated clicks add neither requests nor
    /// OnPersonRename subscriptions.
    /// </summary>
    bool requested;

    protected float cursorTime;
    bool isInputActive;
    UserInputManager inputManager;
    GameAnalytics gameAnalytics;
    protected NicknameVerificator nicknameVerificator;
    /// <summary>
    /// Makes the device-name prefill in ActivateInput run once per Init/Dispose cycle. Show clears
    /// the field through UpdateInputField, and the first open frame then fills in the device name.
    /// This flag stays true across Hide and Show, so later openings keep the cleared field.
    /// </summary>
    bool mobileDefaultNameActive;
    /// <summary>
    /// Found under the HugeButton control; GetBirdParentTransform returns it for any id, so the
    /// bird Show loads with id 4 is placed under the create button.
    /// </summary>
    GuiControl birdContainer;
    PreloadManager preloadManager;

    public CreatePersonForm(FormManager formManager, EntityManager entityManager, NetworkManager networkManager, AppConfig config, UserInputManager inputManager, Profiler profiler, GameAnalytics gameAnalytics, PlayerPersistentData playerData, NicknameVerificator nicknameVerificator, PreloadManager preloadManager)
        : base(formManager, networkManager, entityManager, config, profiler, playerData)
    {
        this.inputManager = inputManager;
        this.gameAnalytics = gameAnalytics;
        this.nicknameVerificator = nicknameVerificator;
        this.preloadManager = preloadManager;
    }

    protected override GameObject GetDefaultGuiControl()
    {
        return NameField.gameObject;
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
            return FormType.CreatePersonForm;
        }
    }

    public override string PrefabName
    {
        get
        {
            return "CreatePersonForm";
        }
    }

    protected virtual string TitleText
    {
        get
        {
            return "lobby_create_person_title";
        }
    }

    protected virtual string InputText
    {
        get
        {
            return "lobby_name";
        }
    }

    protected virtual string ButtonText
    {
        get
        {
            return "lobby_create_person_create";
        }
    }

    /// <summary>
    /// If the base Init yields no root or root control, no controls are looked up and Update is
    /// never hooked, so the form stays inert.
    /// </summary>
    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        if (Root == null || RootControl == null)
        {
            return;
        }

        InitControls();
    }

    /// <summary>
    /// Each lookup is null-guarded, so a prefab lacking a child leaves the matching field null
    /// instead of throwing here.
    /// </summary>
    public void InitControls()
    {
        GuiControl control = null;

        control = RootControl.Find("Top");
        if (control != null)
        {
            GuiControl text = control.Find("Text");
            if (text != null)
            {
                Title = text.GetComponent<Text>();
            }
        }

        control = RootControl.Find("HugeButton");
        if (control != null)
        {
            Create = control.GetComponent<Button>();
            if (Create != null)
                Create.onClick.AddListener(() =>
                {
                    OnPersonCreate();
                });

            GuiControl text = control.Find("Text");
            if (text != null)
            {
                Button = text.GetComponent<Text>();
            }

            birdContainer = control.Find("BirdContainer");
        }

        control = RootControl.Find("NameText");
        if (control != null)
        {
            Name = control.GetComponent<Text>();
        }

        control = RootControl.Find("InputField");
        if (control != null)
        {
            NameField = control.GetComponent<InputField>();

            if (NameField != null)
            {
                // Only a form whose Type is exactly CreatePersonForm checks the name while typing.
                // For another type, the error icon changes only when OnPersonCreate calls
                // CheckName(true).
                if (Type == FormType.CreatePersonForm)
                {
                    NameField.onValueChange.AddListener((String name) =>
                    {
                        OnCheckName();
                    });
                }
                // An InputField characterLimit of 0 means no limit, so with cheats allowed any
                // length can be typed; the same flag is also passed to the nickname check.
                if (config.AllowCheat)
                {
                    NameField.characterLimit = 0;
                }
            }

            GuiControl error = control.Find("Error");
            if (error != null)
            {
                NicknameError = error.GetComponent<Image>();
            }

            GuiControl input = control.Find("Animation");
            if (input != null)
            {
                InputAnimation = input.GetComponent<Animator>();
            }

        }

        control = RootControl.Find("InputField Input Caret");
        if (control != null)
        {
            var rect = control.GetComponent<RectTransform>();
            if (rect != null)
            {
                rect.anchoredPosition = new Vector2(0, 20);
            }
        }

        control = RootControl.Find("LeftArrow");
        if (control != null)
        {
            leftArrow = control.GetComponent<Button>();

            if (leftArrow != null)
            {
                // Each arrow moves the selection first and then refreshes the four dossier texts,
                // so the texts follow the move.
                leftArrow.onClick.AddListener
                (
                    () =>
                    {
                        MoveToPrevPerson();
                        UpdatePersonInfo();
                    }
                );
            }
        }

        control = RootControl.Find("RightArrow");
        if (control != null)
        {
            rightArrow = control.GetComponent<Button>();

            if (rightArrow != null)
            {
                rightArrow.onClick.AddListener
                (
                    () =>
                    {
                        MoveToNextPerson();
                        UpdatePersonInfo();
                    }
                );
            }
        }

        control = RootControl.Find("ProfessionText");
        if (control != null)
        {
            Profession = control.GetComponent<Text>();
        }

        control = RootControl.Find("CharacterText");
        if (control != null)
        {
            Character = control.GetComponent<Text>();
        }

        control = RootControl.Find("MainWeaponText");
        if (control != null)
        {
            MainWeapon = control.GetComponent<Text>();
        }

        control = RootControl.Find("AdditionalWeaponText");
        if (control != null)
        {
            AdditionalWeapon = control.GetComponent<Text>();
        }

        personFrame = new PersonFrame(null, entityManager, localizationManager, playerData, formManager, null);

        // Removed again in Dispose; while the form is closed, Update returns at once.
        RootControl.OnUpdate += Update;
        RootControl.OnRender += OnRender;
    }

    /// <summary>
    /// Per frame while open: prefill and caret blink, then swipe handling with a text refresh when
    /// a swipe moved the person, then the create shortcut from the input manager.
    /// </summary>
    private void Update(System.Object sender, System.EventArgs e)
    {
        if (!IsOpen)
        {
            return;
        }

        ActivateInput();

        if (SwipePerson())
        {
            UpdatePersonInfo();
        }

        if (inputManager != null && inputManager.CreatePerson)
        {
            OnPersonCreate();
        }
    }

    /// <summary>
    /// Gaining focus only resets isInputActive; losing focus changes nothing.
    /// </summary>
    public override void OnFocus(bool focus)
    {
        if (focus)
        {
            isInputActive = false;
        }
    }

    /// <summary>
    /// Example: with a maximum length of 12, a 20-character device name is cut to its first 12
    /// characters by Remove(12) before it goes into the field.
    /// </summary>
    void ActivateInput()
    {
        if (!mobileDefaultNameActive)
        {
            string deviceName = SystemInfo.deviceName;
            if (config.Platform == TargetPlatform.Android)
            {
                if (string.IsNullOrEmpty(deviceName) || deviceName == DEFAULT_ANDROIND_NAME)
                {
                    deviceName = SystemInfo.deviceModel;
                }
            }
            if (!string.IsNullOrEmpty(deviceName))
            {
                if (deviceName.Length > nicknameVerificator.GetMaxLength())
                {
                    deviceName = deviceName.Remove(nicknameVerificator.GetMaxLength());
                }
                NameField.text = deviceName;
            }
            mobileDefaultNameActive = true;
        }

        // Runs every frame, so the blink starts and stops as soon as the field becomes empty or
        // filled.
        InputAnimation.SetBool("Blink", string.IsNullOrEmpty(NameField.text));
    }

    /// <summary>
    /// Label texts come from the virtual key properties, so a subclass changes the wording by
    /// overriding TitleText, InputText or ButtonText. The field is cleared before base.Show, and
    /// the dossier texts are filled after it.
    /// </summary>
    public override void Show()
    {
        if (Title != null && localizationManager != null)
        {
            Title.text = localizationManager.Translate(TitleText);
        }

        if (Name != null && localizationManager != null)
        {
            Name.text = localizationManager.Translate(InputText);
        }

        if (Button != null && localizationManager != null)
        {
            Button.text = localizationManager.Translate(ButtonText);
        }

        UpdateInputField();

        if (formManager != null)
        {
            formManager.BirdLoad("bird04", 4);
        }

        if (gameAnalytics != null)
        {
            gameAnalytics.SendEvent("CharacterFormOpened");
        }

        base.Show();

        UpdatePersonInfo();

        // An empty stored name means the player has no person name yet; only then are assets
        // preloaded, for the login level and the entity manager's persons.
        if (String.IsNullOrEmpty(playerData.LoginInfo.Name) && preloadManager != null)
        {
            preloadManager.PreloadAll(playerData.LoginInfo.LevelName, entityManager.Persons);
        }
    }

    /// <summary>
    /// Destroys the bird with id 4, the one Show loaded.
    /// </summary>
    public override void Hide()
    {
        if (formManager != null)
        {
            formManager.DestroyBird(4);
        }

        isInputActive = false;

        base.Hide();
    }

    /// <summary>
    /// Dossier slots 1 to 4 feed the profession, character, main weapon and additional weapon
    /// texts; a missing text control only skips its slot.
    /// </summary>
    protected virtual void UpdatePersonInfo()
    {
        if (formManager == null)
        {
            return;
        }

        if (Profession != null)
        {
            Profession.text = formManager.GetPersonDosierInfo(1);
        }

        if (Character != null)
        {
            Character.text = formManager.GetPersonDosierInfo(2);
        }

        if (MainWeapon != null)
        {
            MainWeapon.text = formManager.GetPersonDosierInfo(3);
        }

        if (AdditionalWeapon != null)
        {
            AdditionalWeapon.text = formManager.GetPersonDosierInfo(4);
        }
    }

    protected virtual void UpdateInputField()
    {
        if (NameField != null)
        {
            NameField.text = String.Empty;
        }
    }

    void OnCheckName()
    {
        CheckName(false);
    }

    /// <summary>
    /// With checkEmptyName false (typing), an empty field just hides the error icon. With true
    /// (from OnPersonCreate), even an empty or short name goes through the verifier, so TooShort
    /// can be shown. Any result other than None turns the icon on, but only the four listed errors
    /// get a message; other results leave errorMessage null.
    /// </summary>
    void CheckName(bool checkEmptyName)
    {
        if (NameField != null)
        {
            string errorMessage = null;
            if (String.IsNullOrEmpty(NameField.text) && !checkEmptyName)
            {
                if (NicknameError != null)
                    NicknameError.enabled = false;
            }
            else
            {
                // Without a verifier, every name counts as valid and no info panel call is made.
                if (nicknameVerificator == null)
                {
                    if (NicknameError != null)
                        NicknameError.enabled = false;
                    return;
                }

                NicknameErrors nicknameResult = nicknameVerificator.CheckNickname(NameField.text, config.AllowCheat);
                switch (nicknameResult)
                {
                    case NicknameErrors.TooShort:
                        errorMessage = localizationManager.Translate("nickname_too_short");
                        break;
                    case NicknameErrors.TwoSpaces:
                        errorMessage = localizationManager.Translate("nickname_two_spaces");
                        break;
                    case NicknameErrors.ForbiddenChars:
                        errorMessage = localizationManager.Translate("nickname_forbidden_chars");
                        break;
                    case NicknameErrors.ForbiddenWords:
                        errorMessage = localizationManager.Translate("nickname_forbidden_words");
                        break;
                }

                if (nicknameResult != NicknameErrors.None)
                {
                    if (NicknameError != null)
                        NicknameError.enabled = true;
                }
                else
                {
                    if (NicknameError != null)
                        NicknameError.enabled = false;

                }
            }

            // Reached on every path except the missing verifier, so an empty field while typing
            // also calls ShowInfoPanel with a null message.
            if (formManager != null)
            {
                formManager.ShowInfoPanel(errorMessage);
            }
        }
    }

    /// <summary>
    /// Example: the text "ab" has length 2, below 3, so CheckName(true) shows the error, a
    /// wrong-click sound plays and nothing is sent. This length check runs even while a request is
    /// pending. A longer name still needs a network manager, no pending request, an open form and
    /// no error icon before anything is sent.
    /// </summary>
    protected void OnPersonCreate()
    {
        if (NameField != null && Create != null && NameField.text.Length < 3)
        {
            CheckName(true);

            if (formManager != null)
            {
                formManager.PlaySound("wrong_click");
            }

            isInputActive = false;
            return;
        }

        if (networkManager != null && !requested && IsOpen)
        {
            if (NicknameError.enabled)
            {
                if (formManager != null)
                {
                    formManager.PlaySound("wrong_click");
                }

                return;
            }

            if (NameField != null && NameField.text != String.Empty)
            {
                // The handler is subscribed before the request is sent so that the answer cannot
                // be missed; PersonRenameRecieved removes it again.
                networkManager.Lobby.OnPersonRename += PersonRenameRecieved;

                networkManager.Lobby.RenamePersonRequest(NameField.text);
                requested = true;
                return;
            }
            else
            {
                // Reached with empty text only when the length check above was skipped because the
                // field or the create button is null; the form then simply goes back.
                formManager.OnFormBack();
                return;
            }
        }
    }

    /// <summary>
    /// The correctness result is taken before the optional clearing, so isClear true returns the
    /// verdict for the text as it was.
    /// </summary>
    public bool IsCorrectName(bool isClear)
    {
        bool isCorrectName = true;

        if (NicknameError.enabled || NameField == null ||  String.IsNullOrEmpty(NameField.text))
        {
            isCorrectName = false;
        }

        if (isClear && NameField != null)
        {
            NameField.text = String.Empty;
        }

        return isCorrectName;
    }

    /// <summary>
    /// A zero errorCode stores the field text as the new name; any other leaves the form open with
    /// the old name, so the player can try again.
    /// </summary>
    void PersonRenameRecieved(Int32 errorCode)
    {
        // An answer that arrives after the form has closed ends the request and is otherwise
        // ignored.
        if (!IsOpen)
        {
            requested = false;
            networkManager.Lobby.OnPersonRename -= PersonRenameRecieved;
            return;
        }

        if (requested)
        {
            requested = false;

            networkManager.Lobby.OnPersonRename -= PersonRenameRecieved;

            if (errorCode != 0)
            {
                if (formManager != null)
                {
                    formManager.PlaySound("wrong_click");
                }

                return;
            }

            // The old name is read before it is overwritten. An empty old name means a first
            // naming, which starts a group search for the stored game type; otherwise the form
            // goes back.
            string oldName = playerData.LoginInfo.Name;

            playerData.LoginInfo.Name = NameField.text;

            if (!String.IsNullOrEmpty(oldName))
            {
                formManager.OnFormBack();
            }
            else
            {
                formManager.SearchForGroup(playerData.LoginInfo.GameType, true, true);
            }

            if (gameAnalytics != null)
            {
                gameAnalytics.SendEvent("CreatePersonSuccess");
            }
        }
    }

    public override Transform GetBirdParentTransform(int id)
    {
        // Ignores id and returns the container under the create button.
        return birdContainer.gameObject.transform;
    }

    /// <summary>
    /// Unhooks the frame events and the click listeners added in InitControls and resets the
    /// prefill flag, so a later Init prefills the name again.
    /// </summary>
    public override void Dispose()
    {
        if (RootControl != null)
        {
            RootControl.OnUpdate -= Update;
            RootControl.OnRender -= OnRender;
        }

        if (Create != null)
        {
            Create.onClick.RemoveAllListeners();
        }

        if (leftArrow != null)
        {
            leftArrow.onClick.RemoveAllListeners();
        }

        if (rightArrow != null)
        {
            rightArrow.onClick.RemoveAllListeners();
        }

        Title = null;
        Create = null;
        NameField = null;
        leftArrow = null;
        rightArrow = null;
        mobileDefaultNameActive = false;

        base.Dispose();
    }

    protected override void OnPersonChanged(System.Object sender, INetworkManager networkManager)
    {
        base.OnPersonChanged(sender, networkManager);
    }
}
