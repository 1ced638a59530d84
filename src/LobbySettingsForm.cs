/*
 * Builds the lobby settings menu. InitControls looks up the controls, language, game login, sound
 * and name buttons under the form's root and wires each one to open its settings form or the login
 * form. Each button it finds becomes a GuiElement in elements, and the order of that list is what
 * GetFrame and GetFramesCount expose. In keyboard mode the login button is hidden and left out of
 * that list. Init must run before anything reads the buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

internal class LobbySettingsForm : GuiForm
{
    private Button controlsButton;
    private Button languageButton;
    private Button soundButton;
    private Button nameButton;
    private Button gameLoginButton;

    /// <summary>
    /// Read only for UseKeyboard and ScreenCoef while the controls are built.
    /// </summary>
    private AppConfig config;

    /// <summary>
    /// Filled by InitControls in lookup order: controls, language, login (left out in keyboard
    /// mode), sound, name. Index 0 is the controls button when that button exists.
    /// </summary>
    private List<GuiElement> elements = new List<GuiElement>();

    /// <summary>
    /// Passes null as the network manager to the base form and also stores playerData on the
    /// inherited field.
    /// </summary>
    public LobbySettingsForm(FormManager lobbyManager, EntityManager entityManager, PlayerPersistentData playerData, AppConfig config)
        : base(lobbyManager, null, entityManager, playerData)
    {
        this.playerData = playerData;
        this.config = config;
    }

    protected override GameObject GetDefaultGuiControl()
    {
        // Relies on InitControls having found ControlsButton; before Init, or if that child is
        // missing, controlsButton is null.
        return controlsButton.gameObject;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override FormType Type
    {
        get { return FormType.Settings; }
    }

    public override string PrefabName
    {
        get { return "LobbySettingsForm"; }
    }

	public override void Init(GameObject sceneRoot) {
        base.Init(sceneRoot);
        if (Root == null || RootControl == null) return;
        InitControls();
    }

    public void InitControls()
    {
        GuiControl control = RootControl.Find("ControlsButton");
        if (control != null)
        {
            controlsButton = control.GetComponent<Button>();
            if(controlsButton != null)
            {
                // Each lambda captures only a FormType constant, so every listener opens one fixed
                // form through FormOpenButtonClick.
                controlsButton.onClick.AddListener(() => FormOpenButtonClick(FormType.SettingsControls));
            }
            elements.Add(new GuiElement(control));
        }

        control = RootControl.Find("LanguageButton");
        if (control != null)
        {
            languageButton = control.GetComponent<Button>();
            if (languageButton != null)
            {
                languageButton.onClick.AddListener(() => FormOpenButtonClick(FormType.SettingsLanguage));
            }
            elements.Add(new GuiElement(control));
        }

        control = RootControl.Find("GameLoginButton");
        if (control != null)
        {
            gameLoginButton = control.GetComponent<Button>();
            if (gameLoginButton != null)
            {
                gameLoginButton.onClick.AddListener(() => formManager.ShowLoginForm());
            }
            // In keyboard mode the login entry is hidden and kept out of elements. The
            // ScrollView's Panel is also given zero height through sizeDelta, keeping its width.
            if(config.UseKeyboard)
            {
                gameLoginButton.gameObject.SetActive(false);
                GuiControl scroller = RootControl.Find("ScrollView");
                if (scroller != null)
                {
                    GuiControl panelControl = scroller.Find("Panel");
                    if (panelControl != null)
                    {
                        RectTransform transform = panelControl.GetComponent<RectTransform>();
                        transform.sizeDelta = new Vector2(transform.sizeDelta.x, 0);
                    }
                }
            }
            else
            {
                elements.Add(new GuiElement(control));
            }
        }

        control = RootControl.Find("SoundButton");
        if (control != null)
        {
            soundButton = control.GetComponent<Button>();
            if (soundButton != null)
            {
                soundButton.onClick.AddListener(() => FormOpenButtonClick(FormType.SettingsSound));
            }
            // Unlike the other buttons, the sound button's label needs a Text child with a Text
            // component. If that child has a TextControl, its OriginalText is set to a key wrapped
            // in !_ _! markers, the same form the language form uses for its title.
            GuiControl textControl = control.Find("Text");
            Text btnText = textControl.GetComponent<Text>();
            TextControl tc = btnText.gameObject.GetComponent<TextControl>();
            if (tc != null)
            {
                tc.OriginalText = "!_lobby_settings_sound_vibe_!";
            }
            elements.Add(new GuiElement(control));
        }

        control = RootControl.Find("NameButton");
        if (control != null)
        {
            nameButton = control.GetComponent<Button>();
            if (nameButton != null)
            {
                nameButton.onClick.AddListener(() => FormOpenButtonClick(FormType.SettingsName));
            }
            elements.Add(new GuiElement(control));
        }

        // personFrame is an inherited field; it is created only when the prefab has a PersonFrame
        // child.
        control = RootControl.Find("PersonFrame");
        if (control != null)
        {
            personFrame = new PersonFrame(control, entityManager, localizationManager, playerData, formManager, null);
        }

        ScrollHelper scrollHelper = Root.AddComponent<ScrollHelper>();
        // The scroll area spans the full screen width and the screen height minus 200 scaled by
        // ScreenCoef. For a 1080 pixel screen and a ScreenCoef of 1.5, that gives 1080 - 300 =
        // 780.
        scrollHelper.Initialize(this, new Rect(0, 0, Screen.width, Screen.height - 200 * config.ScreenCoef), false, null, false);
    }

    public override GuiElement GetFrame(int index)
    {
        // No bounds check is made, so index must be below GetFramesCount.
        return elements[index];
    }

    public override int GetFramesCount()
    {
        return elements.Count;
    }

    /// <summary>
    /// Listeners are removed before the references are cleared, and the base form finishes its own
    /// teardown last.
    /// </summary>
    public override void Dispose()
    {
        if (controlsButton != null && controlsButton.onClick != null)
        {
            controlsButton.onClick.RemoveAllListeners();
        }
        if (languageButton != null && languageButton.onClick != null)
        {
            languageButton.onClick.RemoveAllListeners();
        }
        if (soundButton != null && soundButton.onClick != null)
        {
            soundButton.onClick.RemoveAllListeners();
        }
        if (nameButton != null && nameButton.onClick != null)
        {
            nameButton.onClick.RemoveAllListeners();
        }

        controlsButton = null;
        languageButton = null;
        soundButton = null;
        nameButton = null;

        base.Dispose();
    }

    protected override void OnPersonChanged(object sender, INetworkManager networkManager)
    {
        base.OnPersonChanged(sender, networkManager);
    }
}
