/*
 * Shows one language choice inside a toggle group in the lobby. SetData assigns the language id,
 * which fills the title and marks the title localizable or not. It also puts the toggle into the
 * given group and raises OnLanguageChange with that id whenever the toggle turns on.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

internal class LanguageButtonFrame : GuiFrame
{
    public delegate void LanguageChangeHandler(int id);

    public event LanguageChangeHandler OnLanguageChange;

    private Text Title;

    private Toggle toggle;

    private int id = -1;

    public LanguageButtonFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager)
    {
        this.localizationManager = localizationManager;
    }

    public Toggle Toggle
    {
        get
        {
            return this.toggle;
        }
    }

    public int Id
    {
        get
        {
            return this.id;
        }
        
        // Derives the title text from the id, and stores the id even when the Title text is
        // missing.
        private set
        {
            if (this.Title != null)
            {
                this.Title.text = this.localizationManager.MessageTemplatesStorage.getLanguageTitle((uint)value);

                TextControl titleControl = this.Title.GetComponent<TextControl>();
                if (titleControl != null)
                {
                    int evalId;
                    // After the "!_" and "_!" markers are removed, a title that parses as an
                    // integer becomes the control's EvalId; any other title marks the control
                    // unlocalizable.
                    if (int.TryParse(Title.text.Replace("!_", string.Empty).Replace("_!", string.Empty), out evalId))
                    {
                        titleControl.EvalId = evalId;
                        titleControl.Unlocalizable = false;
                    }
                    else
                    {
                        titleControl.Unlocalizable = true;
                    }
                }
            }
            this.id = value;
        }
    }

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Lobby;
        }
    }

    public override string PrefabName
    {
        get
        {
            return "LanguageButtonFrame";
        }
    }

    protected override void InitFormControls()
    {
        GuiControl titleComponent = this.RootControl.Find("Text");
        if (titleComponent != null)
        {
            this.Title = titleComponent.GetComponent<Text>();
        }

        // The Toggle is on the root control itself, not on a child.
        this.toggle = this.RootControl.GetComponent<Toggle>();
    }

    public void SetData(int id, ToggleGroup tg)
    {
        this.Id = id;
        if (this.toggle != null)
        {
            this.toggle.group = tg;
            // Clearing listeners first stops repeated SetData calls from stacking up listeners
            // that would each fire.
            toggle.onValueChanged.RemoveAllListeners();
            toggle.onValueChanged.AddListener((value) =>
            {
                // Only switching on raises the event, so being deselected by another toggle in the
                // group reports nothing.
                if (this.OnLanguageChange != null && value)
                {
                    this.OnLanguageChange(id);
                }
            });
        }
    }
}
