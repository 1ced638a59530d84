
/*
 * Edits lobby control settings: a sensitivity slider, toggles for vertical inversion, graphic
 * interface and aim assist, and a button that opens the key configuration form. InitControls finds
 * the controls once and, depending on whether the config uses the keyboard, hides either the
 * interface toggle or the key config button. Show copies the stored settings into the controls and
 * attaches click-sound listeners. Hide writes changed values back into config.Settings, saves them
 * through the network and entity managers only if something changed, and removes the listeners.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

internal class LobbySettingsControlsForm : GuiForm
{
    #region PrivateVariables
    private Slider Sensibility;
	protected Button KeyConfig;
    private Toggle Inversion;
    private Toggle Interface;
    private Toggle Aim;
    protected GuiControl birdContainer;
    protected GuiControl pauseButtonsGui;
    /// <summary>
    /// Settings are read from and written to config.Settings; with a null config the controls are
    /// neither loaded nor saved.
    /// </summary>
    protected AppConfig config;
    #endregion

    #region ConstructorDestructor
	public LobbySettingsControlsForm(FormManager formManager, AppConfig config, NetworkManager networkManager, EntityManager entityManager, PlayerPersistentData playerData)
		: base(formManager, networkManager, entityManager, playerData)
    {
        this.config = config;
    }
    #endregion

    #region GuiForm
    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
    public override FormType Type { get { return FormType.SettingsControls; } }
    public override string PrefabName { get { return "LobbySettingsControlsForm"; } }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        if (Root == null || RootControl == null)
            return;
        InitControls();
    }

	protected override GameObject GetDefaultGuiControl()
    {
        // Default selected control; Inversion is only set when InversionButton/Toggle is found.
        return Inversion.gameObject;
    }

    #region GuiFormFunctions
    public virtual void InitControls()
    {
        GuiControl SensibilityButton = RootControl.Find("SensibilityButton");
        if (SensibilityButton != null)
        {
            GuiControl Slider = SensibilityButton.Find("Slider");
            if (Slider != null)
            {
                Sensibility = Slider.GetComponent<Slider>();
            }
        }
        GuiControl InversionButton = RootControl.Find("InversionButton");
        if (InversionButton != null)
        {
            GuiControl Toggle = InversionButton.Find("Toggle");
            if (Toggle != null)
            {
                Inversion = Toggle.GetComponent<Toggle>();
            }
        }

        GuiControl InterfaceButton = RootControl.Find("InterfaceButton");
        if (InterfaceButton != null)
        {
            GuiControl Toggle = InterfaceButton.Find("Toggle");
            if (Toggle != null)
            {
                Interface = Toggle.GetComponent<Toggle>();
            }
            // With keyboard input the graphic interface toggle is hidden, and without it the key
            // config button is hidden below, so only one of the two shows when a config is
            // present.
            if (config != null && config.UseKeyboard)
                InterfaceButton.gameObject.SetActive(false);
        }

        GuiControl AimAssistButton = RootControl.Find("AimAssistButton");
        if (AimAssistButton != null)
        {
            GuiControl Toggle = AimAssistButton.Find("Toggle");
            if (Toggle != null)
            {
                Aim = Toggle.GetComponent<Toggle>();
            }
        }

        GuiControl KeyConfigButton = RootControl.Find("KeyConfigButton");
        if (KeyConfigButton != null)
        {
            KeyConfig = KeyConfigButton.GetComponent<Button>();
            if (KeyConfig != null)
            {
                KeyConfig.onClick.AddListener(() =>
                {
                    this.OnKeyConfig();
                });
                if (config != null && !config.UseKeyboard)
                    KeyConfig.gameObject.SetActive(false);
            }
        }

        // The pause buttons are always hidden on this form.
        pauseButtonsGui = RootControl.Find("PauseButtons");
        if (pauseButtonsGui != null)
            pauseButtonsGui.gameObject.SetActive(false);
    }

    /// <summary>
    /// Opens the key configuration form; derived forms can override it.
    /// </summary>
    protected virtual void OnKeyConfig()
    {
        FormOpenButtonClick(FormType.SettingsKeyConfig);
    }

    public override Transform GetBirdParentTransform(int id)
    {
        return this.birdContainer.gameObject.transform;
    }

    public override void Show()
    {
        // Listeners are added on every Show and cleared with RemoveAllListeners in Hide, so they
        // do not pile up across visits; the slider gets no listener here.
        if(Sensibility != null && config != null)
        {
            Sensibility.value = config.Settings.SensibilityValue;
        }
        if (Inversion != null && config != null)
        {
            Inversion.isOn = config.Settings.VerticalInversion;
            Inversion.onValueChanged.AddListener((vl) =>
            {
                if (formManager != null)
                    formManager.PlaySound("checkbox");
            });
        }
        if (Interface != null && config != null)
        {
            Interface.isOn = config.Settings.GraphicInterface;
            Interface.onValueChanged.AddListener((vl) =>
            {
                if (formManager != null)
                    formManager.PlaySound("checkbox");
            });
        }
        if (Aim != null && config != null)
        {
            Aim.isOn = config.Settings.AimAssist;
            Aim.onValueChanged.AddListener((vl) =>
            {
                if (formManager != null)
                    formManager.PlaySound("checkbox");
            });
        }
        // This class's own Type is SettingsControls, so bird slot 11 is loaded only when a derived
        // form reports SettingsControlsLocation; Hide destroys it under the same test.
        if (this.formManager != null && this.Type == FormType.SettingsControlsLocation)
            this.formManager.BirdLoad("bird05", 11);
        base.Show();
    }

    public override void Hide()
    {
        // Set when any control differs from the stored setting, so saving happens only on a real
        // change.
        bool needClose = false;
        if(Sensibility != null && config != null)
        {
            if (config.Settings.SensibilityValue != Sensibility.value)
            {
                config.Settings.SensibilityValue = Sensibility.value;
                needClose = true;
            }
            Sensibility.onValueChanged.RemoveAllListeners();
        }
        if (Inversion != null && config != null)
        {
            if (config.Settings.VerticalInversion != Inversion.isOn)
            {
                config.Settings.VerticalInversion = Inversion.isOn;
                needClose = true;
            }
            Inversion.onValueChanged.RemoveAllListeners();
        }
        if (Interface != null && config != null)
        {
            if (config.Settings.GraphicInterface != Interface.isOn)
            {
                config.Settings.GraphicInterface = Interface.isOn;
                needClose = true;
            }
            Interface.onValueChanged.RemoveAllListeners();
        }
        if (Aim != null && config != null)
        {
            if (config.Settings.AimAssist != Aim.isOn)
            {
                config.Settings.AimAssist = Aim.isOn;
                needClose = true;
            }
            Aim.onValueChanged.RemoveAllListeners();
        }

        // Both saves run only after every changed value has been written into config.Settings.
        if (networkManager != null && needClose)
        {
            networkManager.SaveSettings();
        }
        if (entityManager != null && needClose)
        {
            entityManager.SaveSettings(networkManager);
        }
        if (this.formManager != null && this.Type == FormType.SettingsControlsLocation)
            this.formManager.DestroyBird(11);
        base.Hide();
    }

    public override void Dispose()
    {
        // Only KeyConfig's click listener is removed here; the toggle and slider listeners are
        // already cleared in Hide.
        if(KeyConfig != null)
            KeyConfig.onClick.RemoveAllListeners();
        Sensibility = null;
        Inversion = null;
        Interface = null;
        Aim = null;
        KeyConfig = null;
        birdContainer = null;
        pauseButtonsGui = null;
        base.Dispose();
    }
    #endregion
    #endregion
}
