/*
 * Builds one selectable social-network filter entry in the lobby, a toggle with a title, a network
 * icon and a sign control, and reports when that entry is switched on. InitFormControls must run
 * first to look up the child controls. The ToggleGroup setter then attaches the toggle to a group
 * and wires the click handler, and the Data setter fills the visuals. When the toggle turns on,
 * ValueChange is raised with the FilterId that was assigned from outside, not the Id taken from
 * the data, together with the sign control.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Server;
class SocialFilterFrame : GuiFrame
{
    /// <summary>
    /// На нажатие на фильтр
    /// </summary>
    /// <param name="id">Код события какой фильтр выбран</param>
    /// <param name="sign">Кнопка для подписей</param>
    public delegate void ValueChangeHandler(int id, GuiControl sign);
    /// <summary>
    /// Raised only when this entry's toggle becomes on, never when it turns off.
    /// </summary>
    public event ValueChangeHandler ValueChange;

    private Text Title;
    private Image Social;
    private Toggle toggle;
    private GuiControl sign;


    /// <summary>
    /// Null until Data is assigned, so Id returns -1 and Text returns an empty string until then.
    /// </summary>
    private SocialFilterInfo data = null;

    /// <summary>
    /// Kept apart from data.Id so the owner can number the entries its own way; stays -1 until set.
    /// </summary>
    private int filterId = -1;

    public SocialFilterFrame(FormManager formManager,LocalizationManager localizationManager)
        : base(formManager)
    {
        this.localizationManager = localizationManager;
    }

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
            if (toggle != null)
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
 
                // Clearing the listeners first means that setting the group again replaces the
                // handler instead of adding a second one, which would raise ValueChange twice per
                // click.
                toggle.onValueChanged.RemoveAllListeners();
                toggle.onValueChanged.AddListener(delegate (bool vl)
                {

                    // FilterId is read at click time, so a FilterId assigned after the group still
                    // reaches the handler.
                    if (ValueChange != null && vl == true)
                    {
                        ValueChange(FilterId,sign);
                    }
                });
            }
        }
    }


    public int Id
    {
        get
        {
            if (data != null)
            {
                return data.Id;
            }
            return -1;
        }
    }

    public int FilterId
    {
        get
        {
            return filterId;
        }
        set
        {
            filterId = value;
        }
    }

    public string Text
    {
        get
        {
            if (data != null)
            {
                return data.Title;
            }
            return string.Empty;
        }
    }

    public SocialFilterInfo Data
    {
        get
        {
            return data;
        }
        set
        {
            // Setting null stores null but leaves the title, icon and colours as they were.
            data = value;
            if (data != null)
            {
                if (Social != null && formManager != null)
                {
                    formManager.UpdateSocialIcon(Social, data.Id);
                }
                if (Title != null)
                {
                    Title.text = data.Title;
                }
                // A disabled filter stays visible but cannot be toggled by the user.
                if (Toggle != null)
                {
                    Toggle.interactable = data.Enable;
                }

                if (RootControl != null)
                {
                    // The true argument also collects inactive children, so every graphic is
                    // tinted, even ones hidden at this moment.
                    Graphic[] gs = RootControl.GetComponentsInChildren<Graphic>(true);
                    for (int i = 0; i < gs.Length; i++)
                    {
                        if (data.Enable == true)
                        {
                            gs[i].color = Color.white;
                        }
                        else
                        {
                            // Disabled filters get a uniform light grey tint on every graphic,
                            // including text and icon, while enabled ones go back to plain white.
                            gs[i].color = new Color(0.75f, 0.75f, 0.75f, 1.0f);
                        }
                    }       
                }
            }
        }
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "SocialFilterFrame"; }
    }

    /// <summary>
    /// Runs before Data or ToggleGroup can take effect: both setters skip any control field that is
    /// still null.
    /// </summary>
    protected override void InitFormControls()
    {
        GuiControl titleControl = RootControl.Find("Text");
        if (titleControl != null)
        {
            Title = titleControl.GetComponent<Text>();
        }

        GuiControl bodyControl = RootControl.Find("Body");
        // The toggle sits on the "Body" child, not on the root, and the same lookup also provides
        // the Toggle property.
        toggle = bodyControl.GetComponent<Toggle>();

        sign = RootControl.Find("Sign");

        GuiControl socialControl = RootControl.Find("Social");
        if (socialControl != null)
        {
            Social = socialControl.GetComponent<Image>();
        }

    }
}
