/*
 * Tutorial slideshow shown while a location loads. Init finds the beginner and advanced panels,
 * the slider circle buttons, the arrows and the play button, then subscribes Update to the root's
 * per-frame event. Show asks TutorialManager which tutorial to run, loads that panel's Step
 * children as slides and starts an automatic slideshow. Update advances the slideshow every five
 * seconds, while the arrows and circles move tutorialStep and the two slider markers by hand. The
 * play button or the back input finishes the tutorial, and Hide returns control to the location
 * forms and the hero's behaviours.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

class TutorialForm : GuiForm
{
    /// <summary>
    /// Upper bound on the Step children read per panel and on the slider circle buttons looked up.
    /// </summary>
    private const int MAX_SLIDES_COUNT = 6;
    /// <summary>
    /// Seconds between automatic slide changes.
    /// </summary>
    private const float SHOW_TUTORIAL_SLIDE_TIME = 5.0f;

    private Text titleText;
    private Button PlayButton;
    private Button leftArrow;
    private Button rightArrow;

    private GuiControl beginnersTutorialPanel;
    private GuiControl advancedTutorialPanel;

    private GuiControl SelectedSliderImage;
    private GuiControl NextSliderImage;

    /// <summary>
    /// Refilled by SetTutorialSlides with only the Step children that exist, in order, so a missing
    /// Step shifts the later slides down one index.
    /// </summary>
    private List<GuiControl> tutorialPanelList = new List<GuiControl>();
    private List<Image> tutorialImageList = new List<Image>();
    private List<Text> tutorialTextList = new List<Text>();
    /// <summary>
    /// Built once in InitControls and shared by both panels; index i is the circle that selects
    /// slide i and gives the marker positions for that slide.
    /// </summary>
    private List<Button> tutorialButtonList = new List<Button>();
    private GameAnalytics gameAnalytics;
    private CursorManager cursorManager;
    private UserInputManager inputManager;

    private TutorialManager tutorialManager;
    private bool isTutorialActive;
    /// <summary>
    /// Set by SetLocationReady; decides whether Hide opens the location forms and whether play
    /// appears before the last slide.
    /// </summary>
    private bool isLocationReady = false;
    private int tutorialStep = 0;
    private int prevTutorialStep = 0;
    /// <summary>
    /// Set when SetLocationReady finds no hero; Update then calls OnTutorialShow once the hero
    /// exists.
    /// </summary>
    private bool needDisableBehaviors;
    /// <summary>
    /// Time.time after which Update next advances the slideshow.
    /// </summary>
    private float showTutorialSlideTime;
    private bool slideShowEnabled;

    public TutorialForm(
        FormManager formManager, 
        NetworkManager networkManager, 
        UserInputManager inputManager,
        EntityManager entityManager, 
        AppConfig config, 
        Profiler profiler, 
        GameAnalytics gameAnalytics, 
        PlayerPersistentData playerData,
        CursorManager cursorManager,
        TutorialManager tutorialManager)
        : base(formManager, networkManager, entityManager, playerData)
    {
        this.gameAnalytics = gameAnalytics;
        this.cursorManager = cursorManager;
        this.inputManager = inputManager;
        this.tutorialManager = tutorialManager;
    }

    /// <summary>
    /// Returns the play button, which InitControls must have found.
    /// </summary>
    protected override GameObject GetDefaultGuiControl()
    {
        return this.PlayButton.gameObject;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Tutorial; }
    }

    public override FormType Type
    {
        get { return FormType.TutorialForm; }
    }

    public override string PrefabName
    {
        get { return "TutorialForm"; }
    }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        // Without a root or root control no controls are looked up, and every control field stays
        // null.
        if (Root == null || RootControl == null)
        {
            return;
        }

        InitControls();
    }

    public void InitControls()
    {
        // Both panels must exist, since they are hidden here without a null check and Show
        // activates one of them.
        beginnersTutorialPanel = RootControl.Find("Beginner");
        advancedTutorialPanel = RootControl.Find("Advanced");
        beginnersTutorialPanel.gameObject.SetActive(false);
        advancedTutorialPanel.gameObject.SetActive(false);

        var guiControl = RootControl.Find("Title");
        if (guiControl != null)
        {
            titleText = guiControl.GetComponent<Text>();
        }

        for (int i = 0; i < MAX_SLIDES_COUNT; ++i)
        {
            var button = RootControl.Find("sliderCircleBg" + i);
            if (button != null)
            {
                var buttonComponent = button.GetComponent<Button>();
                if (buttonComponent != null)
                {
                    // Copies the loop index so each listener selects its own slide; a for-loop
                    // variable is shared by all the lambdas that capture it.
                    var currentStep = i;
                    buttonComponent.onClick.AddListener(() => SelectTutorialStep(currentStep));
                    tutorialButtonList.Add(buttonComponent);
                }
            }
        }

        SelectedSliderImage = RootControl.Find("SelectedSliderPoint");
        NextSliderImage = RootControl.Find("NextSliderPoint");

        guiControl = RootControl.Find("HugeButton");
        if (guiControl != null)
        {
            PlayButton = guiControl.GetComponent<Button>();

            if (PlayButton != null)
            {
                PlayButton.onClick.AddListener(() => OnPlayButtonClick());
            }
            
            // disable at first time
            this.PlayButton.gameObject.SetActive(false);
        }

        guiControl = RootControl.Find("LeftArrow");
        if (guiControl != null)
        {
            leftArrow = guiControl.GetComponent<Button>();
            if (leftArrow != null)
            {
                // An arrow click restarts the five-second timer before moving, so the next
                // automatic change comes a full interval after the manual one.
                leftArrow.onClick.AddListener(() =>
                {
                    EnableSlideShow(true);
                    MoveToPrevTutorial();
                });
            }
        }

        guiControl = RootControl.Find("RightArrow");
        if (guiControl != null)
        {
            rightArrow = guiControl.GetComponent<Button>();
            if (rightArrow != null)
            {
                rightArrow.onClick.AddListener(() =>
                {
                    EnableSlideShow(true);
                    MoveToNextTutorial();
                });
            }
        }

        // Stays subscribed for the life of the form and is removed only in Dispose; Update's
        // IsOpen check stops it while the form is hidden.
        RootControl.OnUpdate += Update;
    }

    void Update(object sender, System.EventArgs e)
    {
        if (!IsOpen)
        {
            return;
        }

        // Deferred OnTutorialShow call for when SetLocationReady ran before the hero existed; it
        // is retried every frame until a hero appears.
        if (needDisableBehaviors && this.entityManager != null)
        {
            Entity hero = this.entityManager.Hero;
            if (hero != null)
            {
                List<IBehaviour> behaviours = hero.GetBehaviours();
                for (int i = 0; i < behaviours.Count; ++i)
                {
                    behaviours[i].OnTutorialShow();
                }
                needDisableBehaviors = false;
            }
        }

        // For example, a slide shown at Time.time 10 sets the deadline to 15, so the first frame
        // after 15 moves on and sets the next deadline five seconds later.
        if (slideShowEnabled && Time.time > showTutorialSlideTime)
        {
            showTutorialSlideTime = Time.time + SHOW_TUTORIAL_SLIDE_TIME;
            MoveToNextTutorial();
        }

        // The back input acts like the play button: it finishes the tutorial and hides the form.
        if (this.inputManager != null && this.inputManager.Back)
        {
            OnPlayButtonClick();
        }
    }

    public override void Show()
    {
        // reset tutorial state
        if (this.tutorialManager != null)
        {
            // Called before IsBeginnersTutorial, whose answer decides which panel's slides are
            // loaded and shown.
            this.tutorialManager.StartTutorial();

            if (this.tutorialManager.IsBeginnersTutorial())
            {
                if (titleText != null)
                {
                    titleText.text = this.localizationManager.Translate("location_tutorial_title");
                }

                SetTutorialSlides(beginnersTutorialPanel);

                this.beginnersTutorialPanel.gameObject.SetActive(true);
                this.advancedTutorialPanel.gameObject.SetActive(false);
            }
            else
            {
                if (titleText != null)
                {
                    titleText.text = this.localizationManager.Translate("location_tutorial_02_title");
                }

                SetTutorialSlides(advancedTutorialPanel);

                this.beginnersTutorialPanel.gameObject.SetActive(false);
                this.advancedTutorialPanel.gameObject.SetActive(true);
            }
        }
        // show first tutorial slide
		if ((this.tutorialPanelList != null) &&
			(this.tutorialPanelList.Count > 0))
		{
			// Needs at least two slider buttons, since the next-slide marker is placed on circle
			// 1.
			this.tutorialStep = 0;
        
            tutorialPanelList[0].gameObject.SetActive(true);
            this.rightArrow.gameObject.SetActive(true);
            this.leftArrow.gameObject.SetActive(false);
            PlayButton.gameObject.SetActive(false);
        
            this.SelectedSliderImage.transform.localPosition = tutorialButtonList[tutorialStep].transform.localPosition;
            this.NextSliderImage.transform.localPosition = tutorialButtonList[tutorialStep + 1].transform.localPosition;
        }

        if (formManager != null)
        {
            // Hides the loading image behind the tutorial; Hide sets it back to full opacity.
            formManager.SetLoadingImageAlpha(0.0f);
            formManager.ShowMessage(string.Empty);
        }

        if (this.inputManager != null)
        {
            this.inputManager.IsTutorialActive = true;
        }
        
        if (this.gameAnalytics != null)
        {
            this.gameAnalytics.SendEvent("TutorialFormOpened");
        }

        isTutorialActive = true;

        EnableSlideShow(true);

        base.Show();
    }

    public override void Hide()
    {
        isTutorialActive = false;

        if (cursorManager != null)
        {
            cursorManager.OnEnterLevel();
        }

        if (this.inputManager != null)
        {
            this.inputManager.IsTutorialActive = false;
        }

        // If the location became ready during the tutorial, its forms are shown. Otherwise the
        // loading message returns. In both cases the loading image and indicator are made opaque
        // again.
        if (formManager != null)
        {
            if (isLocationReady)
            {
				formManager.ShowLocationForms();
            }
            else
            {
                formManager.ShowMessage(FormManager.GetRealMessage("load_location"));
            }

            formManager.SetLoadingImageAlpha(1.0f);
            formManager.SetLoadingIndicatorAlpha(1.0f);
        }
        
        // Pairs with the OnTutorialShow calls made by SetLocationReady or Update.
        if (entityManager != null)
        {
            Entity hero = this.entityManager.Hero;
            if (hero != null)
            {
                List<IBehaviour> behaviours = hero.GetBehaviours();
                for (int i = 0; i < behaviours.Count; ++i)
                {
                    behaviours[i].OnTutorialHide();
                }
            }
        }

		base.Hide();
    }

    /// <summary>
    /// Shared by the play button and the back input.
    /// </summary>
    private void OnPlayButtonClick()
    {
        if (this.tutorialManager != null)
        {
            this.tutorialManager.FinishTutorial();
        }

        Hide();
    }
    
    /// <summary>
    /// Clears and refills the lists from Step0 to Step5 of the given panel, hiding every step it
    /// finds. The image and text lists skip steps that lack those children, so their indexes need
    /// not match tutorialPanelList.
    /// </summary>
    private void SetTutorialSlides(GuiControl tutorialPanel)
    {
        tutorialImageList.Clear();
        tutorialTextList.Clear();
        tutorialPanelList.Clear();

        for (int i = 0; i < MAX_SLIDES_COUNT; ++i)
        {
            var guiControl = tutorialPanel.Find("Step" + i);
            if (guiControl != null)
            {
                var image = guiControl.Find("Image");
                if (image != null)
                {
                    var imageComponent = image.GetComponent<Image>();
                    tutorialImageList.Add(imageComponent);
                }

                var text = guiControl.Find("TutorialText");
                if (text != null)
                {
                    var textComponent = text.GetComponent<Text>();
                    tutorialTextList.Add(textComponent);
                }

                guiControl.gameObject.SetActive(false);
                tutorialPanelList.Add(guiControl);
            }
        }
    }

    /// <summary>
    /// Moves forward one slide and clamps at the last. For example, with 4 slides, from step 1 the
    /// step becomes 2 and the next marker goes to circle 3. From step 2 the step becomes 3, the
    /// next marker stays on 3, the right arrow hides, play shows and the slideshow stops.
    /// </summary>
    private void MoveToNextTutorial()
    {
        if (!IsOpen)
        {
            return;
        }

        prevTutorialStep = tutorialStep;
        tutorialStep++;
        var nextSliderPointIndex = tutorialStep + 1;

        leftArrow.gameObject.SetActive(true);

        if (tutorialStep >= tutorialPanelList.Count - 1)
        {
            tutorialStep = tutorialPanelList.Count - 1;
            nextSliderPointIndex = tutorialStep;
            rightArrow.gameObject.SetActive(false);
            PlayButton.gameObject.SetActive(true);

            EnableSlideShow(false);
        }
        else
        {
            rightArrow.gameObject.SetActive(true);
            // Before the last slide, play is offered only once the location is ready.
            PlayButton.gameObject.SetActive(this.isLocationReady);
        }

        if (formManager != null)
        {
            formManager.PlaySound("btn_click");
        }

        this.SelectedSliderImage.transform.localPosition = tutorialButtonList[tutorialStep].transform.localPosition;
        this.NextSliderImage.transform.localPosition = tutorialButtonList[nextSliderPointIndex].transform.localPosition;
        ShowTutorialStep(tutorialStep, prevTutorialStep);
    }

    /// <summary>
    /// Moves back one slide. The next marker index is taken before clamping, so from step 0 both
    /// markers stay on circle 0 and the left arrow hides. From step 1 the step becomes 0 and the
    /// next marker goes to circle 1.
    /// </summary>
    private void MoveToPrevTutorial()
    {
        if (!IsOpen)
        {
            return;
        }

        prevTutorialStep = tutorialStep;
        tutorialStep--;
        var nextSliderPointIndex = tutorialStep + 1;

        PlayButton.gameObject.SetActive(this.isLocationReady);
        rightArrow.gameObject.SetActive(true);
        
        if (tutorialStep <= 0)
        {
            tutorialStep = 0;
            leftArrow.gameObject.SetActive(false);
        }
        else
        {
            leftArrow.gameObject.SetActive(true);
        }

        if (formManager != null)
        {
            formManager.PlaySound("btn_click");
        }
        
        this.SelectedSliderImage.transform.localPosition = tutorialButtonList[tutorialStep].transform.localPosition;
        this.NextSliderImage.transform.localPosition = tutorialButtonList[nextSliderPointIndex].transform.localPosition;
        ShowTutorialStep(tutorialStep, prevTutorialStep);
    }

    /// <summary>
    /// Jumps to the slide of a clicked circle and clamps it into range; with 4 slides, index 5
    /// becomes 3. Picking the last slide stops the slideshow and shows play, while other slides
    /// leave the slideshow state unchanged.
    /// </summary>
    private void SelectTutorialStep(int index)
    {
        prevTutorialStep = tutorialStep;
        tutorialStep = index;

        int nextSliderPointIndex = tutorialStep + 1;
 
        if (tutorialStep >= tutorialPanelList.Count - 1)
        {
            tutorialStep = tutorialPanelList.Count - 1;
            nextSliderPointIndex = tutorialStep;
            leftArrow.gameObject.SetActive(tutorialStep > 0);
            rightArrow.gameObject.SetActive(false);
            PlayButton.gameObject.SetActive(true);

            EnableSlideShow(false);
        }
        else if (tutorialStep <= 0)
        {
            tutorialStep = 0;
            leftArrow.gameObject.SetActive(false);
            rightArrow.gameObject.SetActive(true);

            PlayButton.gameObject.SetActive(true);
            PlayButton.gameObject.SetActive(this.isLocationReady);
        }
        else
        {
            leftArrow.gameObject.SetActive(true);
            rightArrow.gameObject.SetActive(true);
            PlayButton.gameObject.SetActive(this.isLocationReady);
        }

        this.SelectedSliderImage.transform.localPosition = tutorialButtonList[tutorialStep].transform.localPosition;
        this.NextSliderImage.transform.localPosition = tutorialButtonList[nextSliderPointIndex].transform.localPosition;
        ShowTutorialStep(tutorialStep, prevTutorialStep);
    }

    /// <summary>
    /// The old slide is turned off before the new one is turned on, so the slide stays visible
    /// when both indexes are equal.
    /// </summary>
    private void ShowTutorialStep(int tutorialStep, int prevTutorialStep)
    {
        this.tutorialPanelList[prevTutorialStep].gameObject.SetActive(false);
        this.tutorialPanelList[tutorialStep].gameObject.SetActive(true);
    }

    /// <summary>
    /// Set in Show and cleared in Hide.
    /// </summary>
    public bool IsTutorialActive()
    {
        return isTutorialActive;
    }

    /// <summary>
    /// Both enabling and disabling push the deadline five seconds past now, but Update acts on it
    /// only when enabled.
    /// </summary>
    private void EnableSlideShow(bool isEnable)
    {
        this.showTutorialSlideTime = Time.time + SHOW_TUTORIAL_SLIDE_TIME;
        this.slideShowEnabled = isEnable;
    }

    /// <summary>
    /// Called once the location has loaded. It shows the play button on any slide and hides the
    /// loading indicator. It then tells the hero's behaviours that the tutorial is showing, or
    /// leaves that to Update when there is no hero yet.
    /// </summary>
    public void SetLocationReady(bool isReady)
    {
        isLocationReady = isReady;
        PlayButton.gameObject.SetActive(true);

        if (formManager != null)
        {
            this.formManager.SetLoadingIndicatorAlpha(0.0f);
        }

        if (this.entityManager != null)
        {
            Entity hero = this.entityManager.Hero;
            if (hero != null)
            {
                List<IBehaviour> behaviours = hero.GetBehaviours();
                for (int i = 0; i < behaviours.Count; ++i)
                {
                    behaviours[i].OnTutorialShow();
                }
            }
            else
            {
                needDisableBehaviors = true;
            }
        }
    }

    /// <summary>
    /// Unsubscribes Update and removes the play and arrow listeners before dropping the references.
    /// </summary>
    public override void Dispose()
    {
        if (RootControl != null)
        {
            RootControl.OnUpdate -= Update;
        }

        if (tutorialPanelList != null)
        {
            tutorialPanelList.Clear();
        }

        if (tutorialImageList != null)
        {
            tutorialImageList.Clear();
        }

        if (tutorialTextList != null)
        {
            tutorialTextList.Clear();
        }

        if (tutorialButtonList != null)
        {
            tutorialButtonList.Clear();
        }

        if (PlayButton != null)
        {
            PlayButton.onClick.RemoveAllListeners();
        }

        if (leftArrow != null)
        {
            leftArrow.onClick.RemoveAllListeners();
        }

        if (rightArrow != null)
        {
            rightArrow.onClick.RemoveAllListeners();
        }

        beginnersTutorialPanel = null;
        advancedTutorialPanel = null;
        titleText = null;
        PlayButton = null;
        leftArrow = null;
        rightArrow = null;
        SelectedSliderImage = null;
        NextSliderImage = null;
        gameAnalytics = null;
        cursorManager = null;
        inputManager = null;
        tutorialManager = null;

        base.Dispose();
    }
}
