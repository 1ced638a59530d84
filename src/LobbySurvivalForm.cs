/*
 * Drives the lobby screen for survival mode: it finds its child controls by name, shows the
 * player's own team frame, lists up to four bag items, and displays best time, gold won and a live
 * count of the player queue. InitControls wires the lobby network events and the root update tick
 * once. Show then sends the survival-info and bag-icon requests, and the replies fill the texts
 * and slots through the handlers. The queue count is polled from OnUpdate about every five
 * seconds. Hide leaves the friend group and resets the polling state, and Dispose unhooks the
 * events and clears the references.
 */
using System;
using Assets.Scripts.CommonServerData.Entries;
using Jboy;
using UnityEngine;
using UnityEngine.UI;

internal class LobbySurvivalForm : GuiForm {
    /// <summary>
    /// How long, in seconds, a queue-counter tick animation blocks the next trigger, measured from
    /// when it starts.
    /// </summary>
    private const float ANIM_TIME = 0.5f;
    
    /// <summary>
    /// Seconds between queue-count polls in OnUpdate.
    /// </summary>
    private const float UPDATE_FREQ = 5f;
    
    private Button InviteFriendsButton;
    
    private Text TimeValueText;
    
    private Text GoldValueText;
    
    private Text PersonQueueText;
    
    private Text inviteFriendText;
    
    private TextImageAligner goldValueImageAligner;
    
    private Animator PersonQueueAnimator;
    
    /// <summary>
    /// Team, place and frame arrays hold three slots each, but only slot 0 (the player's own
    /// person) is filled by this class.
    /// </summary>
    private GuiControl[] team = new GuiControl[3];
    
    private GuiControl[] places = new GuiControl[3];
    
    private SocialTeamFrame[] frames = new SocialTeamFrame[3];
    
    private GuiControl bagPanel;
    
    /// <summary>
    /// Four bag slots, looked up as children "item0" to "item3" and filled in packed order by
    /// OnBagItemsIcon.
    /// </summary>
    private GuiControl[] bagItems = new GuiControl[4];
    
    private AppConfig config;

    private ILogger log;

    /// <summary>
    /// Last queue count shown. A value of -1 means nothing has been shown yet, so the next answer
    /// always gets through the duplicate check.
    /// </summary>
    private int prevPersonCount = -1;

    private bool personQueueAnimActive;

    private float personQueueAnimationTime;
    
    /// <summary>
    /// Polling state for OnUpdate: -1 means a request is due on the next tick, and any other value
    /// is the Time.time of the last request.
    /// </summary>
    private float updateTime = -1f;
    
    public LobbySurvivalForm(FormManager formManager, EntityManager entityManager, AppConfig config, ILogger logger, PlayerPersistentData playerData, NetworkManager networkManager)
        : base(formManager, networkManager, entityManager, playerData) {
        this.config = config;
        log = logger;
    }

    protected override GameObject GetDefaultGuiControl() {
        // Assumes InitControls found "InviteFriendsButton". This returns the button's GameObject
        // directly, with no null check.
        return InviteFriendsButton.gameObject;
    }
    
    public override GuiSceneType Scene {
        get { return GuiSceneType.Lobby; }
    }
    
    public override FormType Type {
        get { return FormType.LobbySurvivalForm; }
    }
    
    public override string PrefabName {
        get { return "LobbySurvivalForm"; }
    }
    
    public override void Init(GameObject sceneRoot) {
        base.Init (sceneRoot);
        // InitControls is skipped when the base init produced no root, because every lookup in it
        // starts from RootControl.
        if (Root == null || RootControl == null) {
            return;
        }

        InitControls();
    }

    /// <summary>
    /// Each lookup is guarded, so a missing child leaves its field null. Later handlers check most
    /// of these fields before use.
    /// </summary>
    public void InitControls() {
        var myPersonControl = RootControl.Find("MyPerson");

        if (myPersonControl != null) {
            GuiControl myPersonPanelControl = myPersonControl.Find("Panel");
            if (myPersonPanelControl != null) {
                team[0] = myPersonPanelControl;
            }
            GuiControl myPersonPlaceControl = myPersonControl.Find("Place");
            if (myPersonPlaceControl != null) {
                places[0] = myPersonPlaceControl;
            }
        }
        
        var personInfoPanel = RootControl.Find("SurvivalPersonInfo");
        if (personInfoPanel != null) {
            GuiControl timeValueTextControl = personInfoPanel.Find("TimeValueText");
            if (timeValueTextControl != null) {
                TimeValueText = timeValueTextControl.GetComponent<Text>();
            }
            
            GuiControl goldValueTextControl = personInfoPanel.Find("GoldWinValueText");
            if (goldValueTextControl != null) {
                GoldValueText = goldValueTextControl.GetComponent<Text>();
            }

            GuiControl goldValuePanel = personInfoPanel.Find("ValuePanel");
            if (goldValuePanel != null) {
                goldValueImageAligner = goldValuePanel.GetComponent<TextImageAligner>();
                var goldImage = goldValuePanel.Find("Gold");
                if (goldImage != null) {
                    // goldValueImageAligner comes from GetComponent and is not null-checked before
                    // its image field is set.
                    goldValueImageAligner.image = goldImage.GetComponent<Image>();
                }
            }
        }

        var personQueuePanel = RootControl.Find("personQueuePanel");
        if (personQueuePanel != null) {
            var queueCounter = personQueuePanel.Find("personQueueCounter");
            
            if (queueCounter != null) {
                PersonQueueText = queueCounter.GetComponent<Text>();
                PersonQueueAnimator = queueCounter.GetComponent<Animator>();
            }
        }

        var inviteFriendsButtonControl = RootControl.Find("InviteFriendsButton");
        if (inviteFriendsButtonControl != null) {
            InviteFriendsButton = inviteFriendsButtonControl.GetComponent<Button>();
            if (InviteFriendsButton != null) {
                InviteFriendsButton.onClick.AddListener(() => FormOpenButtonClick(FormType.ShareWithFriends));
            }

            var textObjectControl = inviteFriendsButtonControl.Find("Text");
            if (textObjectControl != null) {
                inviteFriendText = textObjectControl.GetComponent<Text>();
            }
        }

        bagPanel = RootControl.Find("BagPanel");
        if (bagPanel != null) {
            // Missing "itemN" children leave null entries, and UpdateBagItem skips those.
            for (int i = 0; i < bagItems.Length; i++) {
                bagItems[i] = bagPanel.Find("item" + i);
            }
        }

        // Handlers are added here and removed in Dispose, so InitControls must run only once per
        // form, or each reply would be handled twice.
        if (networkManager != null && networkManager.Lobby != null) {
            networkManager.Lobby.OnSurvivalInfoAnswer += onSurvivalInfoAnswer;
            networkManager.Lobby.OnSurvivalPersonQueueAnswer += onSurvivalPersonQueueAnswer;
            networkManager.Lobby.OnBagItemsIconResponse += OnBagItemsIcon;
        }

        RootControl.OnUpdate += OnUpdate;
    }
    
    private void OnUpdate(object sender, EventArgs e) {
        // The first tick after a reset sends a request and records the time. Later ticks clear the
        // marker once five seconds pass. For example, a request at t=10 is followed by a reset on
        // the first tick at or after t=15, and the next request goes out on the tick after that,
        // so the real interval is five seconds plus about one frame.
        if (updateTime == -1f) {
            updateTime = Time.time;
            
            if (networkManager != null && networkManager.Lobby != null) {
                networkManager.Lobby.SendSurvivalPersonQueueRequest();
            }
        } else {
            if (Time.time - updateTime >= UPDATE_FREQ) {
                updateTime = -1f;
            }
        }
    }
    
    /// <summary>
    /// A negative itemId hides the whole slot. A negative count hides the count circle and text but
    /// keeps the icon. A count of zero shows "0" and sets the animator's Empty flag. index must be
    /// within bagItems (0 to 3).
    /// </summary>
    private void UpdateBagItem(int index, int itemId, int count) {
        if (bagItems[index] != null) {
            if (itemId < 0) {
                bagItems[index].gameObject.SetActive(false);
            } else {
                bagItems[index].gameObject.SetActive(true);
                var icon = bagItems[index].GetComponent<Image>();
                if (icon != null) {
                    // The icon stays visible only when the form manager reports that it could set
                    // the sprite for itemId.
                    if (formManager.UpdateItemIcon(icon, itemId)) {
                        icon.enabled = true;
                    } else {
                        icon.enabled = false;
                    }
                }

                var countCircleControl = bagItems[index].Find("circle");
                var countTextControl = bagItems[index].Find("text");
                var anim = bagItems[index].GetComponent<Animator>();

                if (count < 0) {
                    if (countCircleControl != null) {
                        countCircleControl.gameObject.SetActive(false);
                    }
                    if (countTextControl != null) {
                        countTextControl.gameObject.SetActive(false);
                    }
                } else {
                    if (countCircleControl != null) {
                        countCircleControl.gameObject.SetActive(true);
                    }
                    if (countTextControl != null) {
                        countTextControl.gameObject.SetActive(true);
                        var countText = countTextControl.GetComponent<Text>();
                        if (countText != null) {
                            countText.text = count.ToString();
                        }
                    }

                    if (anim != null) {
                        anim.SetBool("Empty", count == 0);
                    }
                }
            }
        }
    }

    private void OnBagItemsIcon(BagIcons bagIcons) {
        if (!IsOpen) {
            return;
        }
        
        if (log != null) {
            log.Send("primary ammo id = " + bagIcons.PrimaryAmmoId);
            log.Send("primary ammo count = " + bagIcons.PrimaryAmmoCount);
            log.Send("sec ammo id = " + bagIcons.SecondaryAmmoId);
            log.Send("sec ammo count = " + bagIcons.SecondaryAmmoCount);
            log.Send("health id = " + bagIcons.HealthPotionId);
            log.Send("health count = " + bagIcons.HealthPotionCount);
            log.Send("energy id = " + bagIcons.EnergyPotionId);
            log.Send("energy count = " + bagIcons.EnergyPotionCount);
        }
        
        // Slots are packed, not fixed per kind: the index moves only for items with a non-negative
        // id. For example, with no primary ammo but with secondary ammo and a health potion,
        // secondary goes to slot 0 and health to slot 1. Slots left unused keep the hidden state
        // that Show gave them.
        if (IsOpen) {
            int i = 0;
            
            if (bagIcons.PrimaryAmmoId >= 0) {
                UpdateBagItem(i++, bagIcons.PrimaryAmmoId, bagIcons.PrimaryAmmoCount);
            }
            
            if (bagIcons.SecondaryAmmoId >= 0) {
                UpdateBagItem(i++, bagIcons.SecondaryAmmoId, bagIcons.SecondaryAmmoCount);
            }
            
            if (bagIcons.HealthPotionId >= 0) {
                UpdateBagItem(i++, bagIcons.HealthPotionId, bagIcons.HealthPotionCount);
            }
            
            if (bagIcons.EnergyPotionId >= 0) {
                UpdateBagItem(i++, bagIcons.EnergyPotionId, bagIcons.EnergyPotionCount);
            }
        }
    }

    private void onSurvivalInfoAnswer(int bestTime, int goldWin) {
        if (TimeValueText != null) {
            // bestTime is formatted by Utils.getDateTime, and goldWin is shown as a plain integer.
            TimeValueText.text = Utils.getDateTime(bestTime, false, true, true, true, true);
        }

        if (GoldValueText != null) {
            GoldValueText.text = goldWin.ToString();
        }
    }

    private void onSurvivalPersonQueueAnswer(int personCount) {
        // Repeated counts are dropped, so text and animation change only when the number really
        // changes. Hide resets prevPersonCount to -1, so the first answer after reopening is
        // always shown.
        if (personCount == prevPersonCount) {
            return;
        }

        prevPersonCount = personCount;
        
        if (PersonQueueText != null) {
            PersonQueueText.text = personCount.ToString();
        }

        // While an animation window is open, new counts update the text without re-firing the
        // trigger. For example, an answer at t=3.0 starts a window until t=3.5, and an answer at
        // t=3.2 only changes the number.
        if (!personQueueAnimActive) {
            if (PersonQueueAnimator != null) {
                // Clearing the trigger first means at most one pending "counterTick" is queued
                // when it is set again.
                PersonQueueAnimator.ResetTrigger("counterTick");
                PersonQueueAnimator.SetTrigger("counterTick");
            }
            personQueueAnimActive = true;
            // This subscribes a temporary tick handler that removes itself once the window ends.
            RootControl.OnUpdate += OnQueueCounterAnimUpdate;
            personQueueAnimationTime = Time.time + ANIM_TIME;
        }
    }

    private void OnQueueCounterAnimUpdate(object sender, EventArgs args) {
        if (personQueueAnimActive && Time.time >= personQueueAnimationTime) {
            RootControl.OnUpdate -= OnQueueCounterAnimUpdate;
            personQueueAnimActive = false;
        }
    }
    
    public override void Show() {
        // The player's frame is built only on the first Show that finds the team panel. Later
        // shows reuse it and only set it again as the player's own person.
        if (frames[0] == null && team[0] != null) {
            var frame = new SocialTeamFrame(formManager, localizationManager, playerData);
            frame.SetItemFrame(team[0].Transform);
            frame.IsMyPerson = true;
            // The rating shown is the one for the person type currently selected in the login
            // info.
            frame.UpdateRating(playerData.GetRating((PersonType)playerData.LoginInfo.SelectedPersonType));
            frame.OnPlayButtonClick += () => {
                if (formManager != null) {
                    formManager.SearchForGroup();
                }
            };
            frame.Enable();
            
            frames[0] = frame;
        } else if (frames[0] != null) {
            frames[0].IsMyPerson = true;
        }

        // Clearing the marker makes the next update tick send a queue request at once.
        updateTime = -1f;

        if (formManager != null) {
            bool filterEnabled = false;
            var socialFilterInfos = config.Settings.GetSocialFilterInfos();
            if (socialFilterInfos.Length > 0) {
                for (int i = 0; i < socialFilterInfos.Length; i++) {
                    if (socialFilterInfos[i].Enable) {
                        filterEnabled = socialFilterInfos[i].Enable; 
                    }
                }
            }
        }   

        bagPanel.gameObject.SetActive(true);
        // All bag slots start hidden. The bag-icon reply requested below then shows only the slots
        // it fills.
        for (int i = 0; i < bagItems.Length; i++) {
            UpdateBagItem(i, -1, -1);
        }
        
        if (inviteFriendText != null && localizationManager != null) {
            // The invite label is the translated text followed by "+" and the friend bonus gold,
            // wrapped in rich-text size and colour tags.
            inviteFriendText.text = string.Format("{0} <size=80><color=#ffad00ff>+{1}</color></size>", localizationManager.Translate("lobby_friend_bonus_invite_friends"), formManager.SocialFriendBonusGold);
        }
        
        base.Show();
        
        if (networkManager != null && networkManager.Lobby != null) {
            // Requests are sent after base.Show, and OnBagItemsIcon ignores replies when IsOpen is
            // false.
            networkManager.Lobby.SendSurvivalInfoRequest();
            networkManager.Lobby.BagItemsIconRequest();
        }
    }

    public override void Hide() {
        if (networkManager != null && networkManager.Lobby != null && formManager != null) {
            // Before hiding, the player is marked not ready for the current game type and leaves
            // the friend group.
            networkManager.Lobby.SendSetFriendGroupReadyStatus(false, formManager.GameType);
            networkManager.Lobby.SendLeaveFriendGroup();
        }

        updateTime = -1f;
        prevPersonCount = -1;
        
        base.Hide();
    }

    public override void Dispose() {
        if (RootControl != null) {
            RootControl.OnUpdate -= OnUpdate;
        }

        if (networkManager != null && networkManager.Lobby != null) {
            networkManager.Lobby.OnSurvivalInfoAnswer -= onSurvivalInfoAnswer;
            networkManager.Lobby.OnSurvivalPersonQueueAnswer -= onSurvivalPersonQueueAnswer;
            networkManager.Lobby.OnBagItemsIconResponse -= OnBagItemsIcon;
        }

        if (formManager != null) {
            // Each frame is unhooked and disposed only when a form manager is present.
            for (int i = 0; i < frames.Length; i++) {
                if (frames[i] != null) {
                    frames[i].OnPlayButtonClick -= formManager.SearchForGroup;
                    frames[i].Dispose();
                }
            }   
        }

        bagPanel = null;

        for (int i = 0; i < bagItems.Length; i++) {
            bagItems[i] = null;
        }
        
        if (InviteFriendsButton != null && InviteFriendsButton.onClick != null) {
            InviteFriendsButton.onClick.RemoveAllListeners();
        }

        InviteFriendsButton = null;
        TimeValueText = null;
        GoldValueText = null;
        PersonQueueText = null;
        PersonQueueAnimator = null;
        goldValueImageAligner = null;
                
        // base.Dispose runs last, after this form has unhooked its handlers from the lobby and
        // root control.
        base.Dispose();
    }
}
