/*
 * Shows a lobby offer for a bundle of up to four rewards, lets the player buy it or back out, and
 * counts down the time left on the offer. Showing the form sends an offer request to the lobby.
 * The response handler fills the icons, count badges and price label, and starts the countdown
 * when the offer exists and its timer is active. The countdown runs on the root control's
 * per-frame update event and closes the form when it runs out. Buying attaches a one-shot answer
 * handler just before the purchase request is sent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

class SpecialItemOfferForm : GuiForm
{
    /// <summary>
    /// Item id sent with every purchase request from the OK button.
    /// </summary>
    const int ITEM_OFFER_ID = 322;

    private Button okButton;
    private Button cancelButton;
    private Text Timer;
    private Text Price;
    private bool isTimerStarted;

    /// <summary>
    /// Slots for reward icons, count labels and count badges, filled by InitControls from the
    /// children "Icon1" to "Icon4". A slot stays null when its child or component is missing, so
    /// every use checks it first.
    /// </summary>
    private Image[] Icons = new Image[4];
    private Text[] Counts = new Text[4];
    private GuiControl[] Circles = new GuiControl[4];
    /// <summary>
    /// Last price received from the server, kept so a failed purchase can be reported with it; it
    /// is -1 until a response arrives.
    /// </summary>
    private int price = -1;

    /// <summary>
    /// Countdown clock: start is set to Time.time and then advanced by each frame's delta, and
    /// finish is start plus the offered seconds. Both go back to -1 when the timer stops.
    /// </summary>
    private float startInitGameTime = -1.0f;
    private float finishInitGameTime = -1.0f;

    public SpecialItemOfferForm(FormManager lobbyManager, NetworkManager networkManager, EntityManager entityManager, PlayerPersistentData playerData)
		: base(lobbyManager, networkManager, entityManager, playerData) { }
    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
    protected override GameObject GetDefaultGuiControl() { return okButton.gameObject; }
    public override FormType Type { get { return FormType.SpecialItemOffer; } }
    public override string PrefabName { get { return "SpecialItemOfferForm"; } }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        // Without a loaded root there are no controls to bind, so the response subscription and
        // InitControls are both skipped.
        if (Root == null || RootControl == null) { return; }

        if (networkManager != null)
        {
			networkManager.Lobby.OnSpecialItemOfferResponse += OnSpecialOfferResponse;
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
                    if (networkManager != null)
                    {
                        // The answer handler is attached before the request is sent and removes
                        // itself when it runs, so it handles the answer to this request.
                        networkManager.Lobby.OnBuyItemAnswer += OnBuyItemAnswer;
                        networkManager.Lobby.OnBuyItemRequest(ITEM_OFFER_ID, false);
                    }
                });
            }

            GuiControl r1 = r0.Find("Text");
            if (r1 != null)
            {
                Price = r1.GetComponent<Text>();
            }
        }

        GuiControl r01 = RootControl.Find("CancelButton");
        if (r01 != null)
        {
            cancelButton = r01.GetComponent<Button>();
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

        GuiControl r3 = RootControl.Find("Timer");
        if (r3 != null)
        {
            Timer = r3.GetComponent<Text>();
        }

        // Children are numbered from 1 while the arrays are indexed from 0, hence i - 1. Each icon
        // starts hidden and is shown only when a reward fills its slot.
        for (int i = 1; i <= 4; ++i)
        {
            GuiControl r2 = RootControl.Find("Icon" + i);
            if (r2 != null)
            {
                Icons[i - 1] = r2.GetComponent<Image>();
                if (Icons[i - 1] != null) { Icons[i - 1].gameObject.SetActive(false); }

                Circles[i - 1] = r2.Find("Image");

                GuiControl r4 = r2.Find("Text");
                if (r4 != null)
                {
                    Counts[i - 1] = r4.GetComponent<Text>();
                }
            }
        }
    }

    /// <summary>
    /// Detaches itself first, then closes the form whatever the result. An error code of 0 plays
    /// the purchase sound. Any other code plays the error sound and passes the code and the stored
    /// price to the form manager's error handling.
    /// </summary>
    void OnBuyItemAnswer(int errorCode, int itemId)
    {
        if (networkManager != null)
        {
			networkManager.Lobby.OnBuyItemAnswer -= OnBuyItemAnswer;
            if (formManager != null) { formManager.OnFormBack(); }

            if (errorCode == 0)
            {
                if (formManager != null) { formManager.PlaySound("buy"); }
            }
            else
            {
                if (formManager != null)
                {
                    formManager.PlaySound("wrong_click");
                }

                formManager.OnBuyError(errorCode, false, false, -1, price, false);
            }
        }
    }

    /// <summary>
    /// Responses that arrive while the form is closed are dropped. Reward i goes to slot i, and
    /// rewards past the fourth are not shown.
    /// </summary>
    void OnSpecialOfferResponse(bool hasSpacialOffer, bool isTimerActivated, int seconds, int price, List<Reward> rewards)
    {
        if (!IsOpen) { return; }
        this.price = price;
        for (int i = 0; i < rewards.Count; ++i)
        {
            if (i < Icons.Length && Icons[i] != null)
            {
                // The second reward's icon is resolved as a weapon upgrade icon; every other slot
                // uses the item icon lookup.
                if (i != 1)
                {
                    formManager.UpdateItemIcon(Icons[i], rewards[i].IconId);
                }
                else
                {
                    formManager.UpdateWeaponUpgradeIcon(Icons[i], rewards[i].IconId);
                }
                Icons[i].gameObject.SetActive(true);
            }

            if (i < Counts.Length && Counts[i] != null && Circles[i] != null)
            {
                // The badge with the number appears only for stacks larger than one. For a count
                // of 1 or less the badge is hidden and the label text is left as it was.
                if (rewards[i].Count > 1)
                {
                    Counts[i].text = rewards[i].Count.ToString();
                    Circles[i].gameObject.SetActive(true);
                }
                else
                {
                    Circles[i].gameObject.SetActive(false);
                }
            }
        }

        if (Price != null) { Price.text = price.ToString(); }
        if (hasSpacialOffer && isTimerActivated) { StartTimer(seconds); }
    }

    /// <summary>
    /// Negative times are ignored. A running countdown is stopped first, so a new response restarts
    /// it from the new value. Zero only clears the label and never subscribes to updates.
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
            // Marks the label's TextControl as unlocalizable before the formatted time is written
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

    /// <summary>
    /// Does nothing unless a countdown is running, so Hide can call it whether or not a countdown
    /// exists.
    /// </summary>
    void StopTimer()
    {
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
    /// Remaining time is truncated to whole seconds: with 90 seconds offered, after 0.4 s the
    /// remainder is 89.6 and shows as 89. Once the advanced start reaches finish, the timer stops,
    /// which clears the label, and the form is closed.
    /// </summary>
    void OnTimerUpdate(object sender, EventArgs args)
    {
        startInitGameTime += Time.deltaTime;
        int t = (int)(finishInitGameTime - startInitGameTime);
        if (Timer != null)
        {
			Timer.text = Utils.getDateTime(t, true, true, true, true, true);;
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

    public override void Show()
    {
        if (networkManager != null)
        {
            // The offer is requested on every show; its response is applied only while IsOpen is
            // true.
            networkManager.Lobby.SendSpecialItemOfferRequest();
        }
        base.Show();
    }

    public override void Hide()
    {
        // Stopping the countdown detaches the per-frame handler, so it does not keep ticking while
        // the form is hidden.
        StopTimer();
        base.Hide();
    }

    public override void Dispose()
    {
        // Removes the response handler added in Init.
        if (networkManager != null)
        {
			networkManager.Lobby.OnSpecialItemOfferResponse -= OnSpecialOfferResponse;
        }
        base.Dispose();
    }
}
