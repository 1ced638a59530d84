/*
 * Shows one toggle per available language and switches the game language when one is picked. Init
 * finds the panel, toggle group, scroll view, title and person frame, then AddFrames creates a
 * LanguageButtonFrame for each language from localizationManager, all off and disabled. Each Show
 * turns on the frame matching config.Settings.Language, subscribes LanguageChanged, enables the
 * frames, resizes the panel and sets the title. Hide unsubscribes and disables the frames again,
 * so the handler is attached once per showing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

class LobbySettingsLanguageForm : GuiForm
{
    protected GuiControl Panel;
    protected GridLayoutGroup Grid;
    protected ToggleGroup ToggleGroup;

    protected Text Title;

    private ScrollRect scroller;

    private AppConfig config;

    /// <summary>
    /// Holds the frames in the order GetAllLanguages returns them; GetFrame and GetFramesCount
    /// index into it.
    /// </summary>
    private List<GuiFrame> frames = new List<GuiFrame>();

    public LobbySettingsLanguageForm(FormManager formManager, EntityManager entityManager, AppConfig config, PlayerPersistentData playerData) : base(formManager, null, entityManager, playerData)
    {
        this.config = config;
        this.playerData = playerData;
    }

    /// <summary>
    /// Virtual so a derived form can supply other frames to ShowFrames and HideFrames.
    /// </summary>
    protected virtual List<GuiFrame> Frames
    {
        get { return frames; }
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    protected override GameObject GetDefaultGuiControl()
    {
        // Focus starts on the toggle that is on, which is the current language; returns null when
        // no toggle is on.
        for (int i = 0; i < frames.Count; i++)
        {
            LanguageButtonFrame fr = frames[i] as LanguageButtonFrame;

            if (fr.Toggle.isOn)
            {
                return fr.Toggle.gameObject;
            }
        }

        return null; 
    }

    public override FormType Type
    {
        get { return FormType.SettingsLanguage; }
    }

    public override string PrefabName
    {
        get { return "LobbySettingsLanguageForm"; }
    }

    /// <summary>
    /// Localization key for the title. Show translates it and also stores it, wrapped as !_key_!,
    /// on the title's TextControl.
    /// </summary>
    protected virtual string TitleText
    {
        get { return "lobby_settings_language_title"; }
    }

	public override void Init(GameObject sceneRoot) {
        base.Init(sceneRoot);
        if (Root == null || RootControl == null) return;
        InitControls();              
        // Runs after InitControls because it needs Panel and ToggleGroup.
        AddFrames();        
    }

    public void InitControls()
    {
        GuiControl control = RootControl.Find("Left");
        if (control != null)
        {
            Panel = control.Find("Panel");
            if (Panel != null)
            {
                ToggleGroup = Panel.GetComponent<ToggleGroup>();
            }

            GuiControl scrollControl = control.Find("ScrollView");
            if (scrollControl != null)
            {
                scroller = scrollControl.GetComponent<ScrollRect>();
            }
        }

        control = RootControl.Find("Top");
        if (control != null)
        {
            GuiControl textControl = control.Find("Text");
            if (textControl != null)
            {
                Title = textControl.GetComponent<Text>();
            }
        }

        control = RootControl.Find("PersonFrame");
        if (control != null)
        {
            personFrame = new PersonFrame(control, entityManager, localizationManager, playerData, formManager, null);
        }

        ScrollHelper scrollHelper = Root.AddComponent<ScrollHelper>();
        // Uses the same area as the settings menu, full width by screen height minus 200 times
        // ScreenCoef, and also passes the ScrollRect found under Left.
        scrollHelper.Initialize(this, new Rect(0, 0, Screen.width, Screen.height - 200 * config.ScreenCoef), true, scroller, true);
    }

    public override GuiElement GetFrame(int index)
    {
        return frames[index];
    }

    public override int GetFramesCount()
    {
        return frames.Count;
    }

    private void LanguageChanged(int code)
    {
        if(formManager != null)
        {
            formManager.PlaySound("btn_click");
            // Passes the chosen language code on to the form manager.
            formManager.UpdateLocalization(code);
        }
    }

    public virtual void AddFrames()
    {
        // If Panel, localizationManager or config is missing, no frames are made and the form
        // stays empty.
        if (Panel != null && localizationManager != null && config != null)
        {
            for (int i = 0; i < localizationManager.GetAllLanguages().Count; i++)
            {
                LanguageButtonFrame frame = new LanguageButtonFrame(formManager, localizationManager);
                frame.SetItemFrame(Panel.Transform);
                frame.SetData(localizationManager.GetAllLanguages()[i].Code, ToggleGroup);               
                // Frames start off and disabled; ShowFrames picks the selected one and enables
                // them when the form opens.
                frame.Toggle.isOn = false;
                frame.Disable();
                frames.Add(frame);                                        
            }
            Grid = Panel.GetComponent<GridLayoutGroup>();
        }
    }

    public void HideFrames()
    {
        if (Panel != null)
        {
            for (int i = 0; i < Frames.Count; i++)
            {
                LanguageButtonFrame fr = Frames[i] as LanguageButtonFrame;
                if(fr != null)
                {
                    fr.OnLanguageChange -= LanguageChanged;
                    fr.Disable();
                }
            }
        }
    }

    public void ShowFrames()
    {
        if (Panel != null)
        {
            for (int i = 0; i < Frames.Count; i++)
            {
                LanguageButtonFrame fr = Frames[i] as LanguageButtonFrame;
                if (fr != null)
                {
                    if (fr.Id == config.Settings.Language)
                    {
                        fr.Toggle.isOn = true;
                    }
                    else
                    {
                        fr.Toggle.isOn = false;
                    }
                    fr.OnLanguageChange += LanguageChanged;
                    fr.Enable();
                }
            }
        }
    }

    public void UpdatePanelSize()
    {
        if (Panel == null || Grid == null) return;
        // Counts only active children of the panel. With padding 10 and 10, cell height 60,
        // spacing 5 and 4 active children, the height is 20 + 240 + 15 = 275. With none active,
        // the spacing term is negative and the height is 20 - 5 = 15.
        int cnt = Panel.Transform.childCount;
        int deact = 0;
        for (int i = 0; i < cnt; i++)
        {
            if (!Panel.Transform.GetChild(i).gameObject.activeSelf)
            {
                deact++;
            }
        }
        cnt -= deact;

        float h = Grid.padding.top + Grid.padding.bottom;
        h += Grid.cellSize.y * cnt + Grid.spacing.y * (cnt - 1);
        Panel.GetComponent<RectTransform>().sizeDelta =
            new Vector2(Panel.GetComponent<RectTransform>().sizeDelta.x, h);
    }

    public override void Show()
    {
        // Frames are set up before the panel is sized, and all of this happens before the base
        // shows the form.
        ShowFrames();

        UpdatePanelSize();

        if(Title != null && localizationManager != null)
        {
            TextControl t = Title.GetComponent<TextControl>();
            if(t != null)
            {
                t.OriginalText = "!_" + TitleText + "_!";
            }
            Title.text = localizationManager.Translate(TitleText);
        }

        base.Show();
    }

    public override void Hide()
    {
        // Removes the handlers added in ShowFrames before the base hides the form.
        HideFrames();
        base.Hide();
    }

    public override void Dispose()
    {
        Panel = null;
        Grid = null;
        
        base.Dispose();
    }

    protected override void OnPersonChanged(object sender, INetworkManager networkManager)
    {
        base.OnPersonChanged(sender, networkManager);
    }
}
