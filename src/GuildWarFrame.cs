/*
 * Shows one guild entry in the lobby with its name and, depending on its challenge status, an
 * invite button, a receive button or an invited marker. InitFormControls looks up the child
 * controls once and wires both buttons to raise OnSendChallenge or OnRecieveChallenge with the
 * stored GroupId, so SetData or the GroupId setter should run before a click can carry a real id.
 * SetData stores the id and name, writes the name to the label, switches the visible control
 * through SetGuildWarStatus and then enables the frame. The two Activate methods switch a shown
 * button between its animator states and its interactability. Dispose detaches every listener and
 * handler before the base cleanup.
 */
using UnityEngine;
using UnityEngine.UI;

internal class GuildWarFrame : GuiFrame
{
    /// <summary>
    /// Stays null when the prefab has no NameText child with a Text component, and every later use
    /// checks for null.
    /// </summary>
    private Text guildNameText;

    private Button InviteButton;
    private Button ReceiveButton;

    /// <summary>
    /// The "Invited" child is a plain marker rather than a button, and it is shown only while the
    /// status is Invited.
    /// </summary>
    private GuiControl Invited;

    /// <summary>
    /// These animators receive the "Normal" and "Disabled" triggers, and the Activate methods do
    /// nothing unless both the button and its animator were found.
    /// </summary>
    private Animator InviteButtonAnimator;
    private Animator ReceiveButtonAnimator;

    /// <summary>
    /// Stays -1 until SetData or the setter assigns an id, so a click before that passes -1 to the
    /// handlers.
    /// </summary>
    private int groupId = -1;

    private string name = string.Empty;

    /// <summary>
    /// Holds the last status passed to SetGuildWarStatus and keeps the enum's default value until
    /// the first call.
    /// </summary>
    private GuildChallengeStatus status;

    public GuildWarFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager)
    {
        this.localizationManager = localizationManager;
    }

    public delegate void InviteHandler(int groupId);

    /// <summary>
    /// Raised with GroupId when InviteButton is clicked, and handlers get the id current at click
    /// time rather than the id at wiring time.
    /// </summary>
    public event InviteHandler OnSendChallenge;

    public delegate void RecieveHandler(int groupId);

    public event RecieveHandler OnRecieveChallenge;

    public int GroupId
    {
        get
        {
            return this.groupId;
        }

        set
        {
            this.groupId = value;
        }
    }

    public string Name
    {
        get
        {
            return this.name;
        }

        set
        {
            this.name = value;
        }
    }

    /// <summary>
    /// Read-only from outside, so it changes only through SetGuildWarStatus.
    /// </summary>
    public GuildChallengeStatus Status
    {
        get
        {
            return this.status;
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
            return "GuildWarFrame";
        }
    }

    protected override void InitFormControls()
    {
        // Each lookup is optional: a missing child leaves its field null, and the frame keeps
        // working with whatever it found.
        GuiControl guildNameComponent = this.RootControl.Find("NameText");
        if (guildNameComponent != null)
        {
            this.guildNameText = guildNameComponent.GetComponent<Text>();
        }

        GuiControl inviteButtonComponent = this.RootControl.Find("InviteButton");
        if (inviteButtonComponent != null)
        {
            this.InviteButtonAnimator = inviteButtonComponent.GetComponent<Animator>();
            this.InviteButton = inviteButtonComponent.GetComponent<Button>();
            if (this.InviteButton != null)
            {
                // The lambda reads this.GroupId when the click happens, so later SetData calls
                // retarget the same listener without any rewiring.
                this.InviteButton.onClick.AddListener(() =>
                {
                    if (this.OnSendChallenge != null)
                    {
                        this.OnSendChallenge(this.GroupId);
                    }
                });
            }
        }

        GuiControl recieveButtonComponent = this.RootControl.Find("RecieveButton");
        if (recieveButtonComponent != null)
        {
            // The receive button's Button and Animator sit on a "Body" child, while the invite
            // button's sit on the found control itself.
            GuiControl bodyComponent = recieveButtonComponent.Find("Body");
            if (bodyComponent != null)
            {
                this.ReceiveButtonAnimator = bodyComponent.GetComponent<Animator>();
                this.ReceiveButton = bodyComponent.GetComponent<Button>();
                if (this.ReceiveButton != null)
                {
                    this.ReceiveButton.onClick.AddListener(() =>
                    {
                        if (this.OnRecieveChallenge != null)
                        {
                            this.OnRecieveChallenge(this.GroupId);
                        }
                    });
                }
            }
        }

        this.Invited = this.RootControl.Find("Invited");
    }

    /// <summary>
    /// Each known status shows exactly one of the three controls, and any other value hides all
    /// three. For example, Invited hides both buttons and shows only the marker.
    /// </summary>
    public void SetGuildWarStatus(GuildChallengeStatus status)
    {
        this.status = status;
        switch (status)
        {
            case GuildChallengeStatus.Invite:
                {
                    if (this.InviteButton != null)
                    {
                        InviteButton.gameObject.SetActive(true);
                    }

                    if (this.ReceiveButton != null)
                    {
                        this.ReceiveButton.gameObject.SetActive(false);
                    }

                    if (this.Invited != null)
                    {
                        this.Invited.gameObject.SetActive(false);
                    }

                    break;
                }

            case GuildChallengeStatus.Invited:
                {
                    if (this.InviteButton != null)
                    {
                        InviteButton.gameObject.SetActive(false);
                    }

                    if (this.ReceiveButton != null)
                    {
                        this.ReceiveButton.gameObject.SetActive(false);
                    }

                    if (this.Invited != null)
                    {
                        this.Invited.gameObject.SetActive(true);
                    }

                    break;
                }

            case GuildChallengeStatus.Receive:
                {
                    if (this.InviteButton != null)
                    {
                        InviteButton.gameObject.SetActive(false);
                    }

                    if (this.ReceiveButton != null)
                    {
                        this.ReceiveButton.gameObject.SetActive(true);
                    }

                    if (this.Invited != null)
                    {
                        this.Invited.gameObject.SetActive(false);
                    }

                    // In the Receive state the button is visible but gets the Disabled trigger and
                    // is not interactable, so ActivateReceiveButton(true) is needed before it can
                    // be clicked.
                    ActivateReceiveButton(false);
                    break;
                }

            default:
                {
                    if (this.InviteButton != null)
                    {
                        InviteButton.gameObject.SetActive(false);
                    }

                    if (this.ReceiveButton != null)
                    {
                        this.ReceiveButton.gameObject.SetActive(false);
                    }

                    if (this.Invited != null)
                    {
                        this.Invited.gameObject.SetActive(false);
                    }

                    break;
                }
        }
    }

    /// <summary>
    /// The status is applied before Enable, so the frame appears with the right control already
    /// visible.
    /// </summary>
    public void SetData(int groupId, string guildName, GuildChallengeStatus status)
    {
        this.GroupId = groupId;
        this.Name = guildName;
        if (this.guildNameText != null)
        {
            this.guildNameText.text = guildName;
        }

        this.SetGuildWarStatus(status);
        this.Enable();
    }

    /// <summary>
    /// Each branch resets the opposite trigger before setting its own, so a trigger still pending
    /// from an earlier call cannot fire afterwards. For example, calling false and then true clears
    /// "Disabled" and leaves only "Normal" set, and the button becomes interactable again.
    /// </summary>
    public void ActivateInviteButton(bool activate)
    {
        if (this.InviteButton != null && this.InviteButtonAnimator != null)
        {
            if (activate)
            {
                this.InviteButtonAnimator.ResetTrigger("Disabled");
                this.InviteButtonAnimator.SetTrigger("Normal");
                if (this.InviteButton != null)
                {
                    this.InviteButton.interactable = true;
                }
            }
            else
            {
                this.InviteButtonAnimator.ResetTrigger("Normal");
                this.InviteButtonAnimator.SetTrigger("Disabled");
                if (this.InviteButton != null)
                {
                    this.InviteButton.interactable = false;
                }
            }
        }
    }

    /// <summary>
    /// Follows the same pattern as ActivateInviteButton for the receive button, and has no effect
    /// if the Body child lacks either component.
    /// </summary>
    public void ActivateReceiveButton(bool activate)
    {
        if (this.ReceiveButton != null && this.ReceiveButtonAnimator != null)
        {
            if (activate)
            {
                this.ReceiveButtonAnimator.ResetTrigger("Disabled");
                this.ReceiveButtonAnimator.SetTrigger("Normal");
                if (this.ReceiveButton != null)
                {
                    this.ReceiveButton.interactable = true;
                }
            }
            else
            {
                this.ReceiveButtonAnimator.ResetTrigger("Normal");
                this.ReceiveButtonAnimator.SetTrigger("Disabled");
                if (this.ReceiveButton != null)
                {
                    this.ReceiveButton.interactable = false;
                }
            }
        }
    }

    /// <summary>
    /// Listeners and event handlers are cleared before the references are dropped, so the buttons
    /// of a disposed frame cannot call old subscribers; base.Dispose runs last.
    /// </summary>
    public override void Dispose()
    {
        if (this.ReceiveButton != null && this.ReceiveButton.onClick != null)
        {
            this.ReceiveButton.onClick.RemoveAllListeners();
        }

        if (this.InviteButton != null && this.InviteButton.onClick != null)
        {
            this.InviteButton.onClick.RemoveAllListeners();
        }

        this.OnRecieveChallenge = null;
        this.OnSendChallenge = null;
        this.InviteButton = null;
        this.ReceiveButton = null;
        this.Invited = null;
        this.InviteButtonAnimator = null;
        this.ReceiveButtonAnimator = null;
        base.Dispose();
    }
}
