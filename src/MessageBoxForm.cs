/*
 * A reusable modal dialog that lays out one prefab in several ways. InitControls finds the named
 * child controls once and wires the button clicks. SetData then picks which buttons are visible
 * for a MessageBoxType, fills the localized texts and can start a countdown. The click handlers
 * pass the choice on to the form manager, depending on the form's Type. The countdown runs off the
 * root control's OnUpdate event: it is paused if started while the form is closed, resumed in Show
 * and stopped in Hide, and Hide also destroys any bird that SetData loaded.
 */
using UnityEngine;
using UnityEngine.UI;

class MessageBoxForm : GuiForm
{
    protected Button okButton;
    protected Button cancelButton;
    protected Button premiumButton;
    protected Button nextButton;
    protected Text Timer;
    protected Text Title;
    protected Text Message;
    protected Text MessageCenter;
    protected Text okButtonText;
    protected Text cancelButtonText;
    protected Text premiumButtonText;
    protected Text nextButtonText;
    protected Image PromotionImage;
    protected Text PromotionText;
    protected Text PromotionTitle;
    protected Text PromotionDate;
    protected UrlImageLoader PromotionImageLoader;

    protected GuiControl okButtonGui;
    protected GuiControl premiumButtonGui;
    protected GuiControl cancelButtonGui;
    protected GuiControl nextButtonGui;

    /// <summary>
    /// Layout positions read from the prefab in InitControls. SetData puts the buttons back here
    /// before each layout, because ConfirmExit swaps them.
    /// </summary>
    private Vector3 okButtonPosition;
    private Vector3 cancelButtonPosition;
    /// <summary>
    /// Container that GetBirdParentTransform returns. SetData sets it for the Premium, ConfirmExit
    /// and tournament layouts.
    /// </summary>
    protected Transform birdParent;

    /// <summary>
    /// Read by OkBtnClick to choose between the gold and emerald purchase. SetData does not set it,
    /// so callers assign it through MessageType.
    /// </summary>
    private MessageBoxType messageType = MessageBoxType.NotSpecified;

    protected AppConfig config;

	public MessageBoxForm(FormManager formManager, NetworkManager networkManager, EntityManager entityManager,
        PlayerPersistentData playerData, AppConfig config) : base(formManager, networkManager, entityManager, playerData)
	{
        this.config = config;
    }

    /// <summary>
    /// Returns the first active button, checked in the order ok, cancel, premium. If none of those
    /// is active, it falls back to the next button.
    /// </summary>
    protected override GameObject GetDefaultGuiControl()
    {
        if (okButton.gameObject.activeSelf)
            return okButton.gameObject;
        if (cancelButton.gameObject.activeSelf)
            return cancelButton.gameObject;
        if (premiumButton.gameObject.activeSelf)
            return premiumButton.gameObject;
        
        return nextButton.gameObject;
    }

    public MessageBoxType MessageType
    {
        get
        {
            return messageType;
        }
        set
        {
            messageType = value;
        }
    }

    /// <summary>
    /// fromLocation is set at the end of SetData, so the scene reflects the most recent SetData
    /// call.
    /// </summary>
    public override GuiSceneType Scene
    {
        get
        {
            return fromLocation?GuiSceneType.Location:GuiSceneType.Lobby;
        }
    }

    public override FormType Type
    {
        get
        {
            return FormType.MessageBox;
        }
    }

    public override string PrefabName
    {
        get
        {
            return "MessageBoxForm";
        }
    }

    /// <summary>
    /// If the base class leaves Root or RootControl null, no controls are looked up and every
    /// control field stays null. That is why the rest of the class null-checks them.
    /// </summary>
    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        if (Root == null || RootControl == null)
            return;

        InitControls();
    }

    /// <summary>
    /// Each control is found by child name and may be absent. A missing child just leaves its field
    /// null.
    /// </summary>
    public void InitControls()
    {
        okButtonGui = RootControl.Find("OkButton");
        if (okButtonGui != null)
        {
            // The prefab position is cached before any layout changes it, so SetData can restore
            // it.
            okButtonPosition = okButtonGui.transform.localPosition;
            okButton = okButtonGui.GetComponent<Button>();
            if (okButton != null)
            {
                okButton.onClick.AddListener(OkBtnClick);
            }

            GuiControl buttonText = okButtonGui.Find("Text");

            if (buttonText != null)
            {
                okButtonText = buttonText.GetComponent<Text>();
            }
        }

        cancelButtonGui = RootControl.Find("CancelButton");
        if (cancelButtonGui != null)
        {
            cancelButtonPosition = cancelButtonGui.transform.localPosition;
            cancelButton = cancelButtonGui.GetComponent<Button>();
            if (cancelButton != null)
            {
                cancelButton.onClick.AddListener(CancelBtnClick);
            }

            GuiControl buttonText = cancelButtonGui.Find("Text");

            if (buttonText != null)
            {
                cancelButtonText = buttonText.GetComponent<Text>();
            }
        }

        premiumButtonGui = RootControl.Find("PremiumButton");
        if (premiumButtonGui != null)
        {
            premiumButton = premiumButtonGui.GetComponent<Button>();
            if (premiumButton != null)
            {
                // The premium button shares the ok handler, so accepting the premium offer takes
                // the same route as pressing ok.
                premiumButton.onClick.AddListener(OkBtnClick);
            }

            GuiControl buttonText = premiumButtonGui.Find("Text");

            if (buttonText != null)
            {
                premiumButtonText = buttonText.GetComponent<Text>();
            }
        }

        nextButtonGui = RootControl.Find("NextButton");
        if (nextButtonGui != null)
        {
            nextButton = nextButtonGui.GetComponent<Button>();
            if (nextButton != null)
            {
                nextButton.onClick.AddListener(NextBtnClick);
            }

            // The next button starts hidden. Only the OneButtonMessage and
            // TournamentMessageContinue layouts show it.
            nextButtonGui.gameObject.SetActive(false);

            GuiControl buttonText = nextButtonGui.Find("Text");

            if (buttonText != null)
            {
                nextButtonText = buttonText.GetComponent<Text>();
            }
        }

        GuiControl timerControl = RootControl.Find("Timer");
        if (timerControl != null)
        {
            Timer = timerControl.GetComponent<Text>();
        }

        GuiControl textContainer = RootControl.Find("Center");
        if (textContainer != null)
        {
            GuiControl messageControl = textContainer.Find("Text");
            if (messageControl != null)
            {
                Message = messageControl.GetComponent<Text>();
            }

            GuiControl messageControlCenter = textContainer.Find("TextCenter");
            if (messageControlCenter != null)
            {
                MessageCenter = messageControlCenter.GetComponent<Text>();
            }
        }

        GuiControl titleContainer = RootControl.Find("Top");
        if (titleContainer != null)
        {
            GuiControl titleControl = titleContainer.Find("Text");
            if (titleControl != null)
            {
                Title = titleControl.GetComponent<Text>();
            }
        }

        GuiControl promotionImageControl = RootControl.Find("PromotionImage");
        if (promotionImageControl != null)
        {
            PromotionImage = promotionImageControl.GetComponent<Image>();

            PromotionImageLoader = promotionImageControl.GetComponent<UrlImageLoader>();

            GuiControl promotionText = promotionImageControl.Find("PromotionText");
            if (promotionText != null)
            {
                PromotionText = promotionText.GetComponent<Text>();
            }

            GuiControl promotionTitle = promotionImageControl.Find("PromotionTitle");
            if (promotionTitle != null)
            {
                PromotionTitle = promotionTitle.GetComponent<Text>();
            }


            GuiControl promotionDate = promotionImageControl.Find("PromotionDate");
            if (promotionDate != null)
            {
                PromotionDate = promotionDate.GetComponent<Text>();
            }
        }
    }

    /// <summary>
    /// Shop filter to restore when a NotEnough dialog is cancelled outside a location. -1 is the
    /// default until a caller sets it.
    /// </summary>
    public int prevShopFilter = -1;

    /// <summary>
    /// Does nothing unless the form is open. In this class Type is always MessageBox, so the
    /// NotEnough and TournamentForm branches run only if a derived class returns another type.
    /// </summary>
    protected virtual void OkBtnClick()
    {
        if (IsOpen)
        {
            if (Type == FormType.MessageBox)
            {
                // exitGame comes from the last SetData call and is passed on with the acceptance.
                formManager.MessageBoxAccept(exitGame);
            }
            else if (Type == FormType.NotEnough)
            {
                if (MessageType == MessageBoxType.NotEnoughGold)
                {
                    formManager.OnGoldBuyClick();
                }
                else
                {
                    formManager.OnEmeraldBuyClick();
                }
            }
            else if (Type == FormType.TournamentForm)
            {
                formManager.OnFormBack();
            }
        }
    }

    protected virtual void CancelBtnClick()
    {
        if (IsOpen)
        {
            if (Type == FormType.MessageBox)
            {
                if (formManager != null)
                    formManager.MessageBoxDecline();
            }
            else if (Type == FormType.NotEnough)
            {
                if (formManager != null)
                {
                    // Only when the dialog was not opened from a location, the lobby shop is given
                    // back its earlier filter before the form steps back.
                    if (!notEnoughFromLocation)
                    {
                        LobbyShopForm lsForm = formManager.Get(FormType.Shop) as LobbyShopForm;
                        if (lsForm != null)
                        {
                            lsForm.SetFilter(prevShopFilter, false);
                        }
                    }
                    formManager.OnFormBack(false);
                }
            }
            else if (Type == FormType.TournamentForm)
            {
                // The tournament URL is opened in the browser first, and then the form goes back.
                Application.OpenURL(config.TournamentUrl);

                if (formManager != null)
                    formManager.OnFormBack();
            }
        }
    }

    /// <summary>
    /// The next button behaves like ok for a MessageBox, but it has no NotEnough or TournamentForm
    /// branches.
    /// </summary>
    protected virtual void NextBtnClick()
    {
        if (IsOpen)
        {
            if (Type == FormType.MessageBox)
            {
                formManager.MessageBoxAccept(exitGame);
            }
        }
    }

    private bool fromLocation = false;
    /// <summary>
    /// Public flag set by callers. It only matters in the NotEnough cancel path.
    /// </summary>
    public bool notEnoughFromLocation = false;
    private bool exitGame = false;

    /// <summary>
    /// Short form with no countdown and exitGame false. A timer of 0 skips StartTimer.
    /// </summary>
    public void SetData(MessageBoxType Type, string okText, string cancelText, string titleText, string text, bool fromLocation)
    {
        SetData(Type, okText, cancelText, titleText, text, 0, fromLocation, false);
    }

    /// <summary>
    /// Order matters here. Button positions are reset first, then the switch sets which buttons are
    /// visible and the bird parent, then the texts are filled, then the timer may start.
    /// fromLocation is stored last. A MessageBoxType not listed in the switch leaves the buttons as
    /// the previous call left them.
    /// </summary>
    public void SetData(MessageBoxType Type, string okText, string cancelText, string titleText, string text, float timer, bool fromLocation, bool exitGame)
    {
        this.exitGame = exitGame;

        // Without this reset, a layout shown after ConfirmExit would keep the swapped ok and
        // cancel positions.
        if (okButtonGui != null)
        {
            okButtonGui.transform.localPosition = okButtonPosition;
        }
        if (cancelButtonGui != null)
        {
            cancelButtonGui.transform.localPosition = cancelButtonPosition;
        }

        switch (Type)
        {
            // Only the next button is shown, and it carries okText.
            case MessageBoxType.OneButtonMessage:
                if (okButton != null)
                {
                    okButton.gameObject.SetActive(false);
                }
                if (premiumButton != null)
                {
                    premiumButton.gameObject.SetActive(false);
                }
                if (cancelButton != null)
                {
                    cancelButton.gameObject.SetActive(false);
                }
                if (nextButton != null)
                {
                    nextButton.gameObject.SetActive(true);
                }
                if (nextButtonText != null)
                {
                    nextButtonText.text = localizationManager.Translate(okText);
                }
                break;

            case MessageBoxType.TwoButtonsMessage:
                if (okButton != null)
                {
                    okButton.gameObject.SetActive(true);
                }
                if (premiumButton != null)
                {
                    premiumButton.gameObject.SetActive(false);
                }
                if (cancelButton != null)
                {
                    cancelButton.gameObject.SetActive(true);
                }
                if (nextButton != null)
                {
                    nextButton.gameObject.SetActive(false);
                }

                break;
    
            case MessageBoxType.Premium:
                if (okButton != null)
                {
                    okButton.gameObject.SetActive(false);
                }
                if (premiumButton != null)
                {
                    premiumButton.gameObject.SetActive(true);
                }
                if (cancelButton != null)
                {
                    cancelButton.gameObject.SetActive(true);
                }
                if (nextButton != null)
                {
                    nextButton.gameObject.SetActive(false);
                }

                // birdParent must be set before CreateBird, so the loaded bird can be placed under
                // the premium button's container.
                birdParent = premiumButtonGui.Find("BirdContainer").gameObject.transform;
                CreateBird();
                break;

           // The ok and cancel buttons trade places: each is moved to the position the other had
           // in the prefab.
           case MessageBoxType.ConfirmExit:
                if (okButtonGui != null)
                {
                    okButtonGui.transform.localPosition = cancelButtonPosition;
                }
                
                if (cancelButtonGui != null)
                {
                    cancelButtonGui.transform.localPosition = okButtonPosition;
                }
                
                if (okButton != null)
                {
                    okButton.gameObject.SetActive(true);
                }
                if (premiumButton != null)
                {
                    premiumButton.gameObject.SetActive(false);
                }
                if (cancelButton != null)
                {
                    cancelButton.gameObject.SetActive(true);
                }
                if (nextButton != null)
                {
                    nextButton.gameObject.SetActive(false);
                }

                birdParent = okButtonGui.Find("BirdContainer").gameObject.transform;
                CreateBird();
                break;

            // Shows the next button like OneButtonMessage, but this path does not null-check the
            // controls and does not create a bird.
            case MessageBoxType.TournamentMessageContinue:
                okButton.gameObject.SetActive(false);
                cancelButton.gameObject.SetActive(false);
                premiumButtonGui.gameObject.SetActive(false);
                nextButtonGui.gameObject.SetActive(true);

                if (nextButtonText != null)
                {
                    nextButtonText.text = localizationManager.Translate(okText);
                }
                
                birdParent = nextButtonGui.Find("BirdContainer").gameObject.transform;

                break;

            case MessageBoxType.TournamentMessage:
                okButton.gameObject.SetActive(true);
                cancelButton.gameObject.SetActive(true);
                premiumButtonGui.gameObject.SetActive(false);
                nextButtonGui.gameObject.SetActive(false);

                if (okButtonText != null)
                {
                    okButtonText.text = localizationManager.Translate(okText);
                }

                // Both tournament layouts take the bird container from the next button, even here
                // where that button is hidden.
                birdParent = nextButtonGui.Find("BirdContainer").gameObject.transform;

                break;
        }

        if (localizationManager != null)
        {
            if (Title != null)
            {
                Title.text = localizationManager.Translate(titleText);
            }
            if (Message != null && MessageCenter != null)
            {
                // Tournament messages are shown as given, without translation. Other messages are
                // translated, and an exitGame message goes to the centered text field instead.
                // Whichever field is unused is cleared, so text from an earlier call does not
                // linger.
                if (Type == MessageBoxType.TournamentMessage || Type == MessageBoxType.TournamentMessageContinue)
                {
                    MessageCenter.text = string.Empty;
                    Message.text = text;
                }
                else if (!exitGame)
                {
                    MessageCenter.text = string.Empty;
                    Message.text = localizationManager.Translate(text);
                }
                else
                {
                    Message.text = string.Empty;
                    MessageCenter.text = localizationManager.Translate(text);
                }
            }

            // This runs for every layout, so it overwrites the okButtonText set inside the
            // TournamentMessage case with the same translation.
            if (okButtonText != null)
            {
                okButtonText.text = localizationManager.Translate(okText);
            }
            if (cancelButtonText != null)
            {
                // A null or empty cancelText falls back to the translated
                // "lobby_mbox_button_cancel" key.
                if (string.IsNullOrEmpty(cancelText))
                    cancelButtonText.text = localizationManager.Translate("lobby_mbox_button_cancel");
                else
                    cancelButtonText.text = localizationManager.Translate(cancelText);
            }
        }
        
        if (timer > 0)
        {
            StartTimer(timer);
        }

        this.fromLocation = fromLocation;
    }

    /// <summary>
    /// isTimerStarted stays true while the timer is paused, so StartTimer cannot restart a paused
    /// countdown. Only a Stop clears it.
    /// </summary>
    private bool isTimerStarted = false;
    private bool isTimerPaused = false;

    /// <summary>
    /// startInitGameTime is the running clock the countdown advances, and -1 means idle.
    /// finishInitGameTime is the absolute end time, fixed when the timer starts.
    /// </summary>
    private float startInitGameTime = -1f;
    private float finishInitGameTime = -1f;

    /// <summary>
    /// Ignored if the form has no root, has no manager, is already counting, or gets a negative
    /// time. A timer of 0 only clears the label. Example: timer 30 at Time.time 100 gives start 100
    /// and finish 130, and the label shows 30 seconds.
    /// </summary>
    public void StartTimer(float timer)
    {
        if (RootControl == null || formManager == null || isTimerStarted || timer < 0)
            return;

        if (Timer != null)
        {
            TextControl tc = Timer.gameObject.GetComponent<TextControl>();
            // The label shows a formatted time, so its TextControl is told not to localize it.
            if (tc != null)
                tc.Unlocalizable = true;
        }

        if (timer == 0)
        {
            if (Timer != null)
            {
                Timer.text = string.Empty;
            }
        }
        else
        {
            RootControl.OnUpdate += OnTimerUpdate;

            startInitGameTime = Time.time;
            finishInitGameTime = startInitGameTime + timer;

            if (Timer != null)
            {
                Timer.text = Utils.getDateTime((int)timer, true, true, true, true, true);
            }

            isTimerStarted = true;

            // Starting while the form is closed pauses at once. Show resumes it later.
            if (!IsOpen)
            {
                PauseTimer();
            }
        }
    }

    /// <summary>
    /// Unhooks the update handler and resets both times to -1. It clears the label so a later
    /// dialog does not show a stale countdown.
    /// </summary>
    private void StopTimer()
    {
        if (RootControl != null && isTimerStarted)
        {
            RootControl.OnUpdate -= OnTimerUpdate;

            isTimerStarted = false;

            startInitGameTime = -1f;
            finishInitGameTime = -1f;

            if (Timer != null)
            {
                Timer.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Only the update handler and the running clock are dropped. finishInitGameTime is kept, so
    /// time spent paused still counts toward the end.
    /// </summary>
    private void PauseTimer()
    {
        if (RootControl != null && isTimerStarted)
        {
            RootControl.OnUpdate -= OnTimerUpdate;

            startInitGameTime = -1f;
            
            isTimerPaused = true;
        }
    }

    /// <summary>
    /// The remaining time is measured against the kept end time. Example: started at 100 for 30
    /// seconds and resumed at 110, this leaves 20 seconds.
    /// </summary>
    private void ResumeTimer()
    {
        if (RootControl != null && formManager != null && isTimerPaused)
        {
            RootControl.OnUpdate += OnTimerUpdate;
            startInitGameTime = Time.time;

            float timer = finishInitGameTime - startInitGameTime;

            if (Timer != null)
            {
                Timer.text = Utils.getDateTime((int)timer, true, true, true, true, true);
            }

            isTimerPaused = false;
        }
    }

    /// <summary>
    /// Called each frame through OnUpdate. The clock moves forward by the frame delta, and the time
    /// left is truncated to whole seconds, so 4.9 shows as 4. The timer stops once the clock
    /// reaches the end time.
    /// </summary>
    private void OnTimerUpdate(object sender, System.EventArgs args)
    {
        startInitGameTime += Time.deltaTime;

        int timeLeft = (int)(finishInitGameTime - startInitGameTime);

        if (Timer != null)
        {
            Timer.text = Utils.getDateTime(timeLeft, true, true, true, true, true);
        }

        if (startInitGameTime >= finishInitGameTime)
        {
            StopTimer();
        }
    }

    /// <summary>
    /// Loads the bird under id 7. Hide destroys the same id.
    /// </summary>
    private void CreateBird()
    {
        if (formManager != null)
        {
            formManager.BirdLoad("bird05", 7);
        }
    }
    
    /// <summary>
    /// The id is ignored. Whatever container the last SetData chose is returned, or null if no
    /// layout has set one.
    /// </summary>
    public override Transform GetBirdParentTransform(int id)
    {
        return birdParent;
    }

    /// <summary>
    /// Resuming only does anything if StartTimer paused the countdown while the form was closed.
    /// The promotion image is hidden and its texts are cleared on every show, before the base form
    /// is shown.
    /// </summary>
    public override void Show()
    {
        if (Type == FormType.MessageBox)
        {
            ResumeTimer();
        }

        if (PromotionImage != null)
        {
            PromotionImage.enabled = false;
        }

        if (PromotionText != null)
        {
            PromotionText.text = string.Empty;
        }

        if (PromotionTitle != null)
        {
            PromotionTitle.text = string.Empty;
        }

        if (PromotionDate != null)
        {
            PromotionDate.text = string.Empty;
        }

        base.Show();
    }

    /// <summary>
    /// The countdown is stopped and the bird with id 7 is destroyed before the base form hides.
    /// This applies only while Type is MessageBox.
    /// </summary>
    public override void Hide()
    {
        if (Type == FormType.MessageBox)
        {
            StopTimer();
            if (formManager != null)
            {
                formManager.DestroyBird(7);
            }
        }
        base.Hide();
    }

    /// <summary>
    /// Unhooking the timer handler is unconditional. Removing a delegate that was never added
    /// leaves a C# event unchanged.
    /// </summary>
    public override void Dispose()
    {
        if (RootControl != null)
        {
            RootControl.OnUpdate -= OnTimerUpdate;
        }

        if (okButton != null)
        {
            okButton.onClick.RemoveAllListeners();
        }

        if (premiumButton != null)
        {
            premiumButton.onClick.RemoveAllListeners();
        }

        if (cancelButton != null)
        {
            cancelButton.onClick.RemoveAllListeners();
        }

        if (nextButton != null)
        {
            nextButton.onClick.RemoveAllListeners();
        }
        Title = null;
        Message = null;

        okButtonGui = null;
        okButtonText = null;
        premiumButtonGui = null;
        premiumButtonText = null;
        cancelButtonGui = null;
        cancelButtonText = null;

        okButton = null;
        premiumButton = null;
        cancelButton = null;

        base.Dispose();
    }
}
