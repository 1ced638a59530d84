/*
 * Location-scene variant of the lobby sound settings form that also shows the pause buttons.
 * InitControls reveals the PauseButtons group, wires its menu button to load the lobby and its
 * resume button to resume the location, and takes birdContainer from the resume button. Dispose
 * removes those listeners and clears both button references before the base cleanup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

class LocationSettingsSoundForm : LobbySettingsSoundForm
{
    Button Return;
    Button Resume;

    public LocationSettingsSoundForm(FormManager formManager, AppConfig config, NetworkManager networkManager, PlayerPersistentData playerData, EntityManager entityManager) : 
        base(formManager, config, networkManager, playerData, entityManager) { }
    
    public override GuiSceneType Scene { get { return GuiSceneType.Location; } }

    public override FormType Type { get { return FormType.SettingsSoundLocation; } }

    public override void InitControls()
    {
        // The base sound controls are built first; pause controls missing from the prefab are
        // skipped.
        base.InitControls();
        GuiControl Buttons = RootControl.Find("PauseButtons");
        if (Buttons != null)
        {
            Buttons.gameObject.SetActive(true);

            // Unlike the controls settings form, this form keeps the menu button visible whatever
            // the keyboard setting.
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

                // Set only when ResumeButton exists; otherwise this form leaves birdContainer as
                // it was.
                birdContainer = resume.Find("BirdContainer");
            }           
        }
    }

    public override void Dispose()
    {
        // The null checks cover buttons that InitControls never found.
        if (Return != null && Return.onClick != null)
        {
            Return.onClick.RemoveAllListeners();
        }
        if (Resume != null && Resume.onClick != null)
        {
            Resume.onClick.RemoveAllListeners();
        }
        Return = null;
        Resume = null;
        base.Dispose();
    }
}
