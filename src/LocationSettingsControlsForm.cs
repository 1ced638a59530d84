/*
 * Location-scene variant of the lobby controls settings form that adds the pause buttons on top of
 * the base controls. InitControls makes the PauseButtons group visible, wires its menu button to
 * load the lobby and its resume button to resume the location, and takes birdContainer from the
 * resume button. The key config action opens the location key config form, and Dispose removes the
 * listeners added here.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

class LocationSettingsControlsForm : LobbySettingsControlsForm
{
    private Button Return;
    private Button Resume;

    public LocationSettingsControlsForm(FormManager formManager, AppConfig config, NetworkManager networkManager, EntityManager entityManager, PlayerPersistentData playerData) :
        base(formManager, config, networkManager, entityManager, playerData)
        { }

    public override GuiSceneType Scene { get { return GuiSceneType.Location; } }

    public override FormType Type { get { return FormType.SettingsControlsLocation; } }

    /// <summary>
    /// The base controls are built first. Each pause control is then looked up by name and skipped
    /// when it is missing.
    /// </summary>
    public override void InitControls()
    {
        base.InitControls();
        GuiControl Buttons = RootControl.Find("PauseButtons");
        if (Buttons != null)
        {
            Buttons.gameObject.SetActive(true);

            GuiControl bExit = Buttons.Find("MenuButton");
            if (bExit != null)
            {
                Return = bExit.GetComponent<Button>();
                if (Return != null)
                {
                    Return.onClick.AddListener(delegate()
                    {
                        if (formManager != null)
                        {
                            formManager.LoadLobby();
                        }
                    });
                    // When keyboard input is enabled in the config, the menu button stays wired
                    // but is hidden.
                    if (config != null && config.UseKeyboard)
                    {
                        Return.gameObject.SetActive(false);
                    }
                }
            }

            GuiControl resume = Buttons.Find("ResumeButton");
            if (resume != null)
            {
                Resume = resume.GetComponent<Button>();

                if (Resume != null)
                {
                    Resume.onClick.AddListener(delegate()
                    {
                        if (formManager != null)
                        {
                            formManager.OnLocationResume();
                        }
                    });
                }

                // birdContainer is set from the resume button's BirdContainer child, and only when
                // ResumeButton exists.
                birdContainer = resume.Find("BirdContainer");
            }           
        }
    }

    protected override void OnKeyConfig()
    {
        // Opens the location key config form rather than the lobby one.
        FormOpenButtonClick(FormType.SettingsKeyConfigLocation); 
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
        Resume = null;
        
        base.Dispose();
    }
}
