/*
 * Chooses between automatic social login and the login form, based on the login mode remembered in
 * PlayerPrefs. On success it records the new mode and hands the login id to the lobby.
 */
using UnityEngine;

internal class LoginManager
{
    public LoginManager()
    {
    }

    private static LoginManager instance = null;

    public static LoginManager Instance
    {
        get { return instance; }
    }

    public static void SetInstance(LoginManager theInstance)
    {
        instance = theInstance;
    }

    public void Login()
    {
        string loginMode = PlayerPrefs.GetString("loginMode");
        ILogger.Instance.Send("Login ~ Read LoginMode: " + loginMode);
        // Any stored mode other than empty or guest, such as fb, logs in again through the
        // non-guest social network. No failure callback is passed, so only success is handled
        // here.
        if (!string.IsNullOrEmpty(loginMode) && loginMode != "guest")
        {
            {
                ISocialNetwork social = SocialNetworkManager.Instance.GetSocial(false);
                social.Login(onLoginCompleted, null);
            }
        }
        else
        {
            FormManager.Instance.ShowLoginForm();
        }
    }

    public void onLoginCompleted(object sender, SocialEventArgs e)
    {
        ILogger.Instance.Send("Login ~ Save LoginMode: " + e.Type);
        // Only Guest and Facebook change the stored mode. Other network types keep whatever was
        // saved before, but LobbyManager is still told about the login.
        switch (e.Type)
        {
            case SocialNetworkType.Guest:
                PlayerPrefs.SetString("loginMode", "guest");
                break;
            case SocialNetworkType.Facebook:
                PlayerPrefs.SetString("loginMode", "fb");
                break;
        }

        LobbyManager.Instance.LoginSuccess(e.LoginId);
    }
}
