/*
 * Lobby prompt asking the player to rate the app. The yes button closes the form, reports the
 * rating to the lobby server and triggers the rate-app vote, while the later button only closes
 * it. Show and Hide toggle the loading screen's large background around the base behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

internal class RateAppForm : GuiForm
{
    private LoadingScreenControl screen;
    private IRateAppManager rateApp;
    private Button YesButton;

    public RateAppForm(FormManager formManager, NetworkManager networkManager, EntityManager entityManager, PlayerPersistentData playerData, LoadingScreenControl screen, IRateAppManager rateApp)
        : base(formManager, networkManager, entityManager, playerData)
    {
        this.screen = screen;
        this.rateApp = rateApp;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override FormType Type
    {
        get { return FormType.RateApp; }
    }

    public override string PrefabName
    {
        get { return "RateAppForm"; }
    }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        if (Root == null || RootControl == null)
        {
            return;
        }
        InitControls();
    }

    public override void Show()
    {
        base.Show();
        // The background is turned on after the base show and turned off before the base hide, so
        // it covers exactly the time the form is visible.
        screen.SetLargeBackgroundVisible(true);
    }

    public override void Hide()
    {
        screen.SetLargeBackgroundVisible(false);
        base.Hide();
    }

    protected override GameObject GetDefaultGuiControl()
    {
        return YesButton.gameObject;
    }

    public void InitControls()
    {
        GuiControl control;

        control = RootControl.Find("ButtonYes");
        if (control != null)
        {
            YesButton = control.GetComponent<Button>();
            if (YesButton != null)
            {
                YesButton.onClick.AddListener(YesBtnClick);
            }
        }

        control = RootControl.Find("ButtonLater");
        if (control != null)
        {
            // The later button is kept only as a local variable, because nothing else refers to
            // it.
            Button NoButton = control.GetComponent<Button>();
            if (NoButton != null)
            {
                NoButton.onClick.AddListener(LaterBtnClick);
            }
        }
    }

    protected virtual void YesBtnClick()
    {
        // The form closes first, and the server report and vote follow; subclasses may override
        // this handler.
        formManager.OnFormBack();
        
        networkManager.Lobby.SendAppRated();
        rateApp.Vote();
    }

    protected virtual void LaterBtnClick()
    {
        formManager.OnFormBack();
    }
}
