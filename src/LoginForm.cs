/*
 * Login screen with two sign-in buttons, each picking a social account from SocialNetworkManager
 * and starting its login. A signInInProcess flag makes further clicks do nothing while a login is
 * pending, and an authorizing message is shown meanwhile. The success callback passes the result
 * to LoginManager, and both callbacks clear the flag. Show and Hide toggle the loading screen's
 * large background and reset the message and the flag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using System;

class LoginForm : GuiForm
{
    /// <summary>
    /// True from a button click until a login callback, Show or Hide clears it; while it is true,
    /// both buttons do nothing.
    /// </summary>
    private bool signInInProcess = false;

    private LoadingScreenControl screen;

    private GuiControl textMessageGui;
    private Text textMessage;

    public LoginForm(FormManager formManager, NetworkManager networkManager, EntityManager entityManager, PlayerPersistentData playerData, LoadingScreenControl screen) :
        base(formManager, networkManager, entityManager, playerData)
    {
        this.screen = screen;
    }

    protected override GameObject GetDefaultGuiControl()
    {
        return null;
    }

    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }

    public override FormType Type { get { return FormType.Login; } }

    public override string PrefabName { get { return "LoginForm"; } }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        if (Root == null || RootControl == null)
            return;

        InitControls();
    }

    public void InitControls()
    {
        GuiControl fbBtnCtrl = RootControl.Find("FbButton");
        if (fbBtnCtrl != null)
        {
            Button fbBtn = fbBtnCtrl.GetComponent<Button>();
            if (fbBtn != null)
            {
                fbBtn.onClick.AddListener(FbBtnClick);
            }
        }

        GuiControl dorrenixBtnCtrl = RootControl.Find("GuestButton");
        if (dorrenixBtnCtrl != null)
        {
            Button dorrenixBtn = dorrenixBtnCtrl.GetComponent<Button>();
            if (dorrenixBtn != null)
            {
                dorrenixBtn.onClick.AddListener(DorrenixBtnClick);
            }
        }

        textMessageGui = RootControl.Find("Message");
        if (textMessageGui != null)
        {
            textMessage = textMessageGui.GetComponent<Text>();
        }
    }

    /// <summary>
    /// Requires InitControls to have found the Message control and its Text. Shows the translated
    /// login_authorize text and sets the busy flag.
    /// </summary>
    void UpdateGUI()
    {
        textMessageGui.gameObject.SetActive(true);
        textMessage.text = LocalizationManager.Instance.Translate("login_authorize");
        signInInProcess = true;
    }

    protected virtual void FbBtnClick()
    {
        if (!signInInProcess)
        {
            // false selects the social network account, true in DorrenixBtnClick selects the guest one.
            ISocialNetwork social = SocialNetworkManager.Instance.GetSocial(false);

            social.Login(onLoginSuccess, onLoginFailure);
            UpdateGUI();
        }
    }

    protected virtual void DorrenixBtnClick()
    {
        if (!signInInProcess)
        {
            ISocialNetwork social = SocialNetworkManager.Instance.GetSocial(true);

            social.Login(onLoginSuccess, onLoginFailure);
            UpdateGUI();
        }
    }

    private void onLoginSuccess(object sender, SocialEventArgs e)
    {
        // Forwards the login result before the message is hidden and the flag is cleared.
        LoginManager.Instance.onLoginCompleted(sender, e);

        textMessageGui.gameObject.SetActive(false);
        signInInProcess = false;
    }

    private void onLoginFailure(object sender, SocialEventArgs e)
    {
        // Only the text is emptied and the message object stays active, so nothing is visible.
        // Clearing the flag lets the user press a button again.
        textMessage.text = string.Empty;
        signInInProcess = false;
    }

    public override void Show()
    {
        base.Show();

        ILogger.Instance.Send("Login ~ ShowLoginForm");

        // Relies on the screen passed to the constructor and on Message having been found in
        // InitControls.
        screen.SetLargeBackgroundVisible(true);

        textMessageGui.gameObject.SetActive(false);
        signInInProcess = false;
    }

    public override void Hide()
    {
        ILogger.Instance.Send("Login ~ HideLoginForm");

        // Cleared on hide so a login left pending does not lock the buttons the next time the form
        // opens; Show clears it as well.
        signInInProcess = false;

        screen.SetLargeBackgroundVisible(false);

        textMessageGui.gameObject.SetActive(false);

        base.Hide();
    }
}
