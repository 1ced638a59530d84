/*
 * A lobby toggle button for one shop filter. InitFormControls finds its label, toggle and sign,
 * and SetData stores the filter id and loads its localized title. Assigning ToggleGroup puts the
 * toggle in a group and wires it to raise ValueChange with the id and the sign whenever it is
 * switched on.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

internal class FilterButtonFrame : GuiFrame
{
    public delegate void ValueChangeHandler(int id, GuiControl sign);

    private Text Title;
    private Toggle toggle;
    private GuiControl sign;
    private int id = -1;
    private string text = string.Empty;

    public FilterButtonFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager)
    {
        this.localizationManager = localizationManager;
    }

    public event ValueChangeHandler ValueChange;

    public Toggle Toggle
    {
        get
        {
            return toggle;
        }
    }

    public ToggleGroup ToggleGroup
    {
        get
        {
            if(toggle != null)
            {
                return toggle.group;
            }

            return null;
        }
        set
        {
            if (toggle != null)
            {
                toggle.group = value;
                // Listeners are cleared before one is added, so assigning the group again does not
                // raise ValueChange twice for one switch-on. Switching the toggle off raises
                // nothing.
                toggle.onValueChanged.RemoveAllListeners();
                toggle.onValueChanged.AddListener((bool vl) =>
                {
                    if (ValueChange != null && vl) ValueChange(id, sign);
                });
            }
        }
    }

    public int Id
    {
        get
        {
            return id;
        }
    }

    public string Text
    {
        get
        {
            return text;
        }

        set
        {
            text = value;
            if (Title != null)
                Title.text = value;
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
            return "FilterButtonFrame";
        }
    }

    protected override void InitFormControls()
    {
        GuiControl Title = RootControl.Find("Text");
        if (Title != null)
            this.Title = Title.GetComponent<Text>();

        GuiControl back = RootControl.Find("Body");
        toggle = back.GetComponent<Toggle>();

        sign = RootControl.Find("Sign");
    }

    /// <summary>
    /// Titles are looked up with id + 1, so filter 0 reads title 1. A later Text assignment
    /// replaces the label but does not change the id.
    /// </summary>
    public void SetData(int id)
    {
        this.id = id;
        if (Title != null && localizationManager != null)
        {
            Title.text = localizationManager.MessageTemplatesStorage.getShopFilterTitle((uint)(id+1));
        }
    }

    public GuiControl SignGui
    {
        get
        {
            return sign;
        }
    }
}
