/*
 * Shows the player's new rank after a location match. SetData chooses which star images and which
 * rank control are visible, sets the rank title, and stores the star count. Show then starts a
 * five-second countdown, driven by the root control's update event, and triggers the star
 * animation for that stored count. When the countdown ends or Continue is clicked, survival games
 * return to the lobby and other games open the rating tutorial form. SetData must run before Show
 * for the animation to play, because Show consumes the stored count and resets it to -1.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.InstanceServer;
using UnityEngine;
using UnityEngine.UI;

internal class LocationRankForm : GuiForm
{
    /// <summary>
    /// Holds the controls named Rank2 upward in the order they were found. Names that are absent
    /// are skipped rather than stored as null, so index i matches rank i + 2 only while every
    /// control from Rank2 up exists.
    /// </summary>
    private List<GuiControl> ranks = new List<GuiControl>();

    private Button Continue;
    private Text rankText;
    private Image Star1;
    private Image Star2;
    private Image Star3;

    private Animator Anim;

    /// <summary>
    /// Highest rank suffix looked up. The search starts at 2, so at most nine controls are
    /// collected.
    /// </summary>
    private const int RANKS_COUNT = 10;
    /// <summary>
    /// The star sound plays once the countdown's remaining time drops below this. With the
    /// five-second countdown from Show, that is about half a second after the countdown starts.
    /// </summary>
    private const float STAR_SOUND_TIME = 4.5f;

    private bool isTimerStarted;
    /// <summary>
    /// Makes the star sound play once per countdown. StartTimer re-arms it.
    /// </summary>
    private bool playStarSound = true; 

    /// <summary>
    /// Star count stored by SetData for the next Show. -1 means no star animation is pending.
    /// </summary>
    private int strs = -1;

    /// <summary>
    /// While the countdown runs, startInitGameTime is advanced from its start value and compared
    /// with finishInitGameTime. Both are -1 when the countdown is stopped.
    /// </summary>
    private float startInitGameTime = -1;
    private float finishInitGameTime = -1;

    public LocationRankForm(FormManager formManager, NetworkManager networkManager, PlayerPersistentData playerData)
        : base(formManager, networkManager, null, playerData)
    {
    }

    protected override GameObject GetDefaultGuiControl()
    {
        // Continue is null if no ContinueButton control was found.
        return Continue.gameObject;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Location; }
    }

    public override FormType Type
    {
        get { return FormType.RankLocation; }
    }

    public override string PrefabName
    {
        get { return "LocationRankForm"; }
    }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        // Controls are looked up only when the base init produced a root. Otherwise every control
        // field stays null, and the null checks elsewhere skip them.
        if (Root == null || RootControl == null)
            return;

        InitControls();
    }

    #region Initialization

    public void InitControls()
    {
        GuiControl continueButton = RootControl.Find("ContinueButton");
        if (continueButton != null)
        {
            Continue = continueButton.GetComponent<Button>();
            if (Continue != null)
            {
                // Routes the same way as the countdown's end. Clicking does not stop the countdown
                // itself.
                Continue.onClick.AddListener(() =>
                {
                    if (formManager != null)
                    {
                        if (formManager.GameType == GameType.Survival)
                        {
                            formManager.LoadLobby();
                        } else
                        {
                            formManager.ShowRatingTutorialForm();
                        }                        
                    }
                });
            }
        }

        GuiControl ctrl = RootControl.Find("RankText");
        if (ctrl != null)
        {
            rankText = ctrl.GetComponent<Text>();
        }

        ctrl = RootControl.Find("Star1");
        if (ctrl != null)
        {
            Star1 = ctrl.GetComponent<Image>();
        }

        ctrl = RootControl.Find("Star2");
        if (ctrl != null)
        {
            Star2 = ctrl.GetComponent<Image>();
        }

        ctrl = RootControl.Find("Star3");
        if (ctrl != null)
        {
            Star3 = ctrl.GetComponent<Image>();
        }

        // Rank 1 has no control of its own. With RANKS_COUNT at 10, this searches Rank2 through
        // Rank10.
        for (int i = 2; i <= RANKS_COUNT; i++)
        {
            GuiControl ran = RootControl.Find("Rank" + i);
            if (ran != null)
            {
                ranks.Add(ran);
            }
        }

        // Show and Hide call Anim without a null check, so they rely on the root carrying an
        // Animator.
        Anim = RootControl.GetComponent<Animator>();
    }

    #endregion

    #region Internal logic

    /// <summary>
    /// A stars value outside 0 to 3 leaves the star images as they were, but it is still stored for
    /// the animation. The rank control is chosen by matching i + 2 against rank. For example, rank
    /// 4 activates ranks[2] and hides the rest, while rank 1 hides every one of them.
    /// </summary>
    public void SetData(int rank, int stars)
    {
        switch (stars)
        {
            case 0:
                if (Star1 != null)
                {
                    Star1.enabled = false;
                }

                if (Star2 != null)
                {
                    Star2.enabled = false;
                }

                if (Star3 != null)
                {
                    Star3.enabled = false;
                }

                break;
            case 1:
                if (Star1 != null)
                {
                    Star1.enabled = true;
                }

                if (Star2 != null)
                {
                    Star2.enabled = false;
                }

                if (Star3 != null)
                {
                    Star3.enabled = false;
                }

                break;
            case 2:
                if (Star1 != null)
                {
                    Star1.enabled = true;
                }

                if (Star2 != null)
                {
                    Star2.enabled = true;
                }

                if (Star3 != null)
                {
                    Star3.enabled = false;
                }
                break;
            case 3:
                if (Star1 != null)
                {
                    Star1.enabled = true;
                }

                if (Star2 != null)
                {
                    Star2.enabled = true;
                }

                if (Star3 != null)
                {
                    Star3.enabled = true;
                }
                break;
        }

        strs = stars;

        for (int i = 0; i < ranks.Count; i++)
        {
            GuiControl ranksItem = ranks[i];
            if (ranksItem == null)
            {
                continue;
            }

            if ((i + 2) == rank)
            {
                ranksItem.gameObject.SetActive(true);
            } else
            {
                ranksItem.gameObject.SetActive(false);
            }
        }

        if (rankText != null && localizationManager != null)
        {
            // The cast to uint turns a negative rank into a very large value before the title
            // lookup.
            rankText.text = localizationManager.MessageTemplatesStorage.getRankTitle((uint)rank);
        }
    }

    private void StartTimer(float timer)
    {
        // Does nothing while a countdown is running, so OnTimerUpdate is subscribed at most once.
        if (RootControl == null || isTimerStarted)
            return;

        RootControl.OnUpdate += OnTimerUpdate;
        startInitGameTime = Time.time;
        finishInitGameTime = startInitGameTime + timer;
        isTimerStarted = true;
        playStarSound = true;
    }

    private void StopTimer()
    {
        if (RootControl != null && isTimerStarted)
        {
            RootControl.OnUpdate -= OnTimerUpdate;
            isTimerStarted = false;
            startInitGameTime = -1;
            finishInitGameTime = -1;
        }
    }

    private void OnTimerUpdate(object sender, EventArgs args)
    {
        // The start value is advanced by frame time instead of being re-read from Time.time. For
        // example, with start 10.0 and finish 15.0, after 0.5 s of frames the start reaches 10.5.
        // The remaining 4.5 is not yet below STAR_SOUND_TIME, so the sound fires on the next
        // frame.
        startInitGameTime += Time.deltaTime;

        if (playStarSound && (finishInitGameTime - startInitGameTime) < STAR_SOUND_TIME)
        {
            if (formManager != null)
            {
                formManager.PlaySound("star");
            }

            playStarSound = false;
        }

        if (startInitGameTime >= finishInitGameTime)
        {
            // StopTimer unsubscribes first, so the navigation below runs only once per countdown.
            StopTimer();
            if (formManager != null)
            {
                if (formManager.GameType == GameType.Survival)
                {
                    formManager.LoadLobby();
                }
                else
                {
                    formManager.ShowRatingTutorialForm();
                }
            }
        }
    }


    #endregion

    #region Show/Hide

    public override void Show()
    {
        // In practice a countdown already running from an earlier Show is not restarted, because
        // StartTimer ignores the call.
        StartTimer(5);
        base.Show();
        if (strs != -1)
        {
            Anim.SetBool("Star_" + strs, true);
        }

        // Clearing the count means a later Show with no new SetData plays no star animation.
        strs = -1;

        if (formManager != null)
        {
            formManager.StopLoop("timer");
            formManager.PlaySound("new_rang");
        }
    }

    public override void Hide()
    {
        // Stopping the countdown keeps it from navigating after the form closes. Clearing all
        // three flags lets the next Show start from no stars.
        StopTimer();
        Anim.SetBool("Star_1", false);
        Anim.SetBool("Star_2", false);
        Anim.SetBool("Star_3", false);
        base.Hide();
    }


    #endregion


    #region Dispose

    public override void Dispose()
    {
        if (Continue != null)
        {
            // Removes the click listener added in InitControls.
            Continue.onClick.RemoveAllListeners();
        }

        Continue = null;

        base.Dispose();
    }

    #endregion
}
