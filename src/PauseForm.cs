/*
 * Pause menu shown over a location scene. InitControls wires the resume, menu, controls and sound
 * buttons found under the root control. Show and Hide load and destroy a bird model that is
 * parented under the resume button, and an update handler closes the form when the pause input
 * fires again. The menu button opens an exit confirmation: accepting resumes the location, and
 * declining vibrates and loads the lobby. Dispose removes every listener and the update
 * subscription that InitControls added.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

internal class PauseForm : GuiForm
{
    private Button Return;
    private Button Resume;
    private Button controlsButton;
    private Button soundButton;

    /// <summary>
    /// Polled on each update by OnUpdate; when it is null, the pause input has no effect on this
    /// form.
    /// </summary>
    private UserInputManager inputManager;

    /// <summary>
    /// Container found under the resume button; it is returned as the bird parent for any id.
    /// </summary>
    private GuiControl birdParent;

    public PauseForm(FormManager formManager, UserInputManager inputManager, NetworkManager networkManager, EntityManager entityManager, PlayerPersistentData playerData)
        : base(formManager, networkManager, entityManager, playerData)
    {
        this.inputManager = inputManager;
    }

    protected override GameObject GetDefaultGuiControl()
    {
        // Focus starts on the resume button, so InitControls must have found it, since Resume is
        // dereferenced directly.
        return Resume.gameObject;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Location; }
    }

    public override FormType Type
    {
        get { return FormType.Pause; }
    }

    public override string PrefabName
    {
        get { return "PauseForm"; }
    }

    public override void Init(GameObject sceneRoot)
    {
        // Controls are wired only when the base init produced both a root object and a root
        // control; otherwise the form has no button handlers and no update hook.
        base.Init(sceneRoot);

        if (Root == null || RootControl == null)
        {
            return;
        }
        InitControls();
    }

    public void InitControls()
    {
        GuiControl control = RootControl.Find("MenuButton");
        if (control != null)
        {
            Return = control.GetComponent<Button>();
            if (Return != null)
            {
                // The menu button does not leave right away; it first asks for confirmation
                // through ShowConfirmMessageBox.
                Return.onClick.AddListener(()=>{ ShowConfirmMessageBox(); });
            }
        }

        control = RootControl.Find("ResumeButton");
        if (control != null)
        {
            Resume = control.GetComponent<Button>();
            if (Resume != null)
            {
                Resume.onClick.AddListener(()=>{ if (formManager != null) {formManager.OnLocationResume(); } });
            }
            birdParent = control.Find("BirdContainer");
        }

        control = RootControl.Find("ControlsButton");
        if (control != null)
        {
            controlsButton = control.GetComponent<Button>();
            if (controlsButton != null)
            {
                controlsButton.onClick.AddListener(()=>{ FormOpenButtonClick(FormType.SettingsControlsLocation); });
            }
        }

        control = RootControl.Find("SoundButton");
        if (control != null)
        {
            soundButton = control.GetComponent<Button>();
            if (soundButton != null)
            {
                soundButton.onClick.AddListener(()=>{ FormOpenButtonClick(FormType.SettingsSoundLocation); });
            }

            // The sound button's label is replaced with the translated "lobby_settings_sound_vibe"
            // text, and a child named Text is expected under the button.
            Text textSoundButton = control.Find("Text").GetComponent<Text>();
            textSoundButton.text = localizationManager.Translate("lobby_settings_sound_vibe");
        }

        // Dispose performs the matching unsubscription.
        RootControl.OnUpdate += OnUpdate;
    }

    public override void Show()
    {
        if (formManager != null)
        {
            // The same bird id 8 is used here and in Hide, so the bird loaded on show is the one
            // destroyed on hide.
            formManager.BirdLoad("bird05", 8);
        }
        base.Show();
    }

    public override void Hide()
    {
        if (formManager != null)
        {
            formManager.DestroyBird(8);
        }
        base.Hide();
    }

    public override Transform GetBirdParentTransform(int id)
    {
        // The id argument is ignored; every bird is placed under birdParent.
        return birdParent.gameObject.transform;
    }

    public override void Dispose()
    {
        if (Return != null && Return.onClick != null)
        {
            Return.onClick.RemoveAllListeners();
        }
        if (Resume != null && Resume.onClick != null)
        {
            Resume.onClick.RemoveAllListeners();
        }
        if (controlsButton != null && controlsButton.onClick != null)
        {
            controlsButton.onClick.RemoveAllListeners();
        }
        if (soundButton != null && soundButton.onClick != null)
        {
            soundButton.onClick.RemoveAllListeners();
        }

        Return = null;
        Resume = null;
        controlsButton = null;
        soundButton = null;
        birdParent = null;
       
        // Matches the subscription in InitControls, so a disposed form no longer reacts to the
        // pause input.
        RootControl.OnUpdate -= OnUpdate;

        base.Dispose();
    }

    void OnUpdate(object sender, EventArgs e)
    {
        if (inputManager != null && formManager != null)
        {
            // While the form is open, pressing pause again acts like back and closes the pause
            // menu.
            if (inputManager.Pause)
            {
                formManager.OnFormBack();
            }
        }
    }

    private void ShowConfirmMessageBox()
    {
        if (formManager != null)
        {
            // Passes four localization keys, then the accept and decline callbacks, and a true
            // flag.
            formManager.ShowMessageBox(
                MessageBoxType.ConfirmExit,
                "lobby_continue",
                "lobby_menu_text",
                "exit_to_menu_title",
                "exit_to_menu_text",
                MessageBoxAccept,
                MessageBoxDecline,
                true
                );
        }
    }

    private void MessageBoxAccept()
    {
        if (formManager != null)
        {
            // Accepting resumes play, the same action as the resume button.
            formManager.OnLocationResume();
            return;
        }
    }

    private void MessageBoxDecline()
    {
        // The vibration plays before leaving, even when formManager is null.
        VibrationManager.Instance.Play(VibroActions.ConfirmExit);
        if (formManager != null)
        {
            formManager.LoadLobby();
            return;
        }
    }
}
