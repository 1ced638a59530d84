/*
 * Shows a timed lobby special offer with a single icon. The OK button closes the form and hands
 * off to the form manager's emerald purchase flow, while Cancel only closes it. Showing the form
 * requests the offer state from the lobby, and a response with an active timed offer starts a
 * countdown driven by the root control's per-frame update event. When the countdown runs out, the
 * label is cleared and the form closes; hiding the form stops the countdown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
class SpecialOfferFofm : GuiForm
{
    private Button okButton;
    private Button cancelButton;
    private Text Timer;
    private Image Icon;
    private bool isTimerStarted;

	/// <summary>
	/// Countdown clock: start begins at Time.time and moves forward by each frame's delta until it
	/// reaches finish, which is start plus the offered seconds. A value of -1 means no countdown is
	/// running.
	/// </summary>
	private float startInitGameTime = -1.0f;
	private float finishInitGameTime = -1.0f;
    
    public SpecialOfferFofm(FormManager lobbyManager, NetworkManager networkManager, EntityManager entityManager, PlayerPersistentData playerData)
		: base(lobbyManager, networkManager, entityManager, playerData) { }
    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
    public override FormType Type { get { return FormType.SpecialOffer; } }
    public override string PrefabName { get { return "SpecialOfferForm"; } }
    protected override GameObject GetDefaultGuiControl() { return okButton.gameObject; }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        // The controls and the response subscription are bound only when the form's root has
        // loaded.
        if (Root == null || RootControl == null) { return; }

        if (networkManager != null)
        {
			networkManager.Lobby.OnSpecialOfferResponse += OnSpecialOfferResponse;
        }

        InitControls();
    }

    public void InitControls()
    {
        GuiControl r0 = RootControl.Find("OkButton");
        if (r0 != null)
        {
            okButton = r0.GetComponent<Button>();
            if (okButton != null)
            {
                okButton.onClick.AddListener(() =>
                {
                    if (formManager != null)
                    {
                        // The form is closed before the emerald purchase flow is opened.
                        formManager.OnFormBack();
                        formManager.OnEmeraldBuyClick();
                    }
                });
            }
        }

        GuiControl r3 = RootControl.Find("CancelButton");
        if (r3 != null)
        {
            cancelButton = r3.GetComponent<Button>();
            if (cancelButton != null)
            {
                cancelButton.onClick.AddListener(() =>
                {
                    if (formManager != null)
                    {
                        formManager.OnFormBack();
                    }
                });
            }
        }

        GuiControl r1 = RootControl.Find("Timer");
        if (r1 != null)
        {
            Timer = r1.GetComponent<Text>();
        }
        
        GuiControl r2 = RootControl.Find("Icon");
        if (r2 != null)
        {
            Icon = r2.GetComponent<Image>();
        }
    }

    /// <summary>
    /// Ignored while the form is closed. Only an offer that exists and has its timer active starts
    /// the countdown; any other response leaves the label as it is.
    /// </summary>
    void OnSpecialOfferResponse(bool hasSpacialOffer, bool isTimerActivated, int seconds)
    {
        if (!IsOpen) { return; }
        if (hasSpacialOffer && isTimerActivated) { StartTimer(seconds); }
    }

    /// <summary>
    /// Negative values are rejected, a running countdown is restarted from the new value, and zero
    /// clears the label without starting a countdown.
    /// </summary>
    public void StartTimer(float timer)
    {
        if (RootControl == null || formManager == null || timer < 0)
        {
            return;
        }
        if (isTimerStarted)
        {
            StopTimer();
        }
        if (Timer != null)
        {
            // The label's TextControl is set to unlocalizable before the time string is written
            // into it.
            TextControl tc = Timer.gameObject.GetComponent<TextControl>();
            if (tc != null) { tc.Unlocalizable = true; }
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
        }
    }

    void StopTimer()
    {
        // Acts only while a countdown is running, so calling it from Hide with no countdown has no
        // effect.
        if (RootControl != null && isTimerStarted)
        {
            RootControl.OnUpdate -= OnTimerUpdate;
            isTimerStarted = false;
            startInitGameTime = -1.0f;
            finishInitGameTime = -1.0f;

            if (Timer != null)
            {
                Timer.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Shows whole seconds left, truncated: with 10 seconds offered and 2.3 s elapsed, 7.7 is left
    /// and shows as 7. When start reaches finish, the countdown stops, the label is cleared and the
    /// form is closed.
    /// </summary>
    void OnTimerUpdate(object sender, EventArgs args)
    {
        startInitGameTime += Time.deltaTime;
        int t = (int)(finishInitGameTime - startInitGameTime);
        if (Timer != null)
        {
            Timer.text = Utils.getDateTime(t, true, true, true, true, true); ;
        }

        if (startInitGameTime >= finishInitGameTime)
        {
            StopTimer();
            if (formManager != null)
            {
                formManager.OnFormBack();
            }
		}
    }

	public override void Show ()
    {
        if (networkManager != null)
        {
            networkManager.Lobby.SendSpecialOfferRequest();
        }
        // Sets the offer image through the form manager's item icon lookup each time the form is
        // shown.
        if (Icon != null && formManager != null)
        {
            formManager.UpdateItemIcon(Icon, 320);
        }
        base.Show();
	}

	public override void Hide ()
    {
        StopTimer();
        base.Hide();
	}

    public override void Dispose()
    {
        if (networkManager != null)
        {
			// Removes the handler added in Init.
			networkManager.Lobby.OnSpecialOfferResponse -= OnSpecialOfferResponse;
        }
        base.Dispose();
    }
}
