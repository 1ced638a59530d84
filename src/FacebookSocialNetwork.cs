/*
 * Connects the game to Facebook through the Facebook Unity SDK and turns Facebook ids into game
 * logins of the form "<id>@facebook.com". Login initializes the SDK once, opens the login dialog
 * if needed, then fetches the user's id and reports it through the success or failure handler.
 * GetFriends fetches up to 100 friends, caches their names and photo URLs in fbFriendData, and
 * asks the game server about those logins through a SocialLoginRequest. ParseFriends merges the
 * server reply with that cache before the list is raised. SendFriends forwards friend logins to
 * the lobby, and Invite and Public open the app request and feed dialogs from JSON fragments.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

class FacebookSocialNetwork : ISocialNetwork
{
  /// <summary>
  /// {0} is replaced by a Facebook user id, and ParseFacebookFriendsInfo uses the result as a
  /// friend's photo URL.
  /// </summary>
  private const string fbPictureUrl = "http://graph.facebook.com/{0}/picture?width=200&height=200";
  /// <summary>
  /// {0} takes the part of a publicImage value from its first slash onward; see ParsePublic.
  /// </summary>
  private const string fbPresentUrl = "http://clres1.resources.example/res_exts/presents/200x200/{0}";
  /// <summary>
  /// Passed as friends.limit in both friend queries, so at most this many friends are requested.
  /// </summary>
  private const int MAX_FRIENDS_NUMBER = 100;
  private GameObject fbRequestHelper;
  private AppConfig config;
  private NetworkManager networkManager;
  /// <summary>
  /// Set as soon as FB.Init is started, not when it finishes, so FB.Init is called only once.
  /// </summary>
  private bool isInited = false;
  private Dictionary<string, Hashtable> fbFriendData = new Dictionary<string, Hashtable>();

  public FacebookSocialNetwork(AppConfig config, NetworkManager networkManager)
  {
    this.config = config;
    this.networkManager = networkManager;
  }

  public override void Login(EventHandler<SocialEventArgs> onSuccess, EventHandler<SocialEventArgs> onFailure)
  {
    // The base class handles the handlers first; the callbacks below later report through
    // onLoginSuccess and onLoginFailure.
    base.Login(onSuccess, onFailure);
    if (!isInited)
    {
      // SetInit runs when initialization completes, and OnHideUnity pauses or resumes game time
      // when the SDK hides or shows the game.
      FB.Init(SetInit, OnHideUnity);
      isInited = true;
      return;
    }
    SetInit();
  }

  public override void SendFriends()
  {
    if (FB.IsLoggedIn)
      FB.API(string.Format("/me?fields=friends.limit({0}).fields(id)", MAX_FRIENDS_NUMBER), Facebook.HttpMethod.GET, OnSendFriendsCallback);
    else
      ILogger.Instance.Send("You're logged out");
  }
  /// <summary>
  /// Friends without an id are skipped, and the lobby gets the array even when it is empty, as long
  /// as a "data" key exists.
  /// </summary>
  private void OnSendFriendsCallback(FBResult result)
  {
    Hashtable decoded = JSON.JsonDecode(result.Text) as Hashtable;
    // friends
    if (decoded != null && decoded.ContainsKey("friends"))
    {
      Hashtable friends = decoded["friends"] as Hashtable;
      // data
      if (friends.ContainsKey("data"))
      {
        List<string> friendsLoginsList = new List<string>();
        object data = friends["data"];
        if (data is ArrayList)
        {
          foreach (object friend in (data as ArrayList))
          {
            Hashtable friendParsed = friend as Hashtable;
            if (friendParsed != null && friendParsed["id"] != null)
            {
              string fbUid = friendParsed["id"].ToString();
              string fbLogin = fbUid + "@facebook.com";
              friendsLoginsList.Add(fbLogin);
            }
          }
        }
        networkManager.Lobby.SendSocialFriends(friendsLoginsList.ToArray());
      }
    }
  }

  private void SetInit()
  {
    ILogger.Instance.Send("FB ~ SetInit. Logged in = " + FB.IsLoggedIn);
    if (FB.IsLoggedIn)
    {
      OnLoggedIn();
      return;
    }
    // Opens the Facebook login dialog asking for these permissions, and LoginCallback handles the
    // outcome.
    FB.Login("user_birthday,user_location,user_groups,user_friends,email,publish_actions", LoginCallback);
  }

  private void OnHideUnity(bool isGameShown)
  {
    // A timeScale of 0 freezes time-based updates while the game is hidden, and 1 restores normal
    // speed.
    if (!isGameShown)
      Time.timeScale = 0;
    else
      Time.timeScale = 1;
  }

  private void LoginCallback(FBResult result)
  {
    ILogger.Instance.Send("FB ~ LoginCallback = " + result.Text + ":" + result.Error + ":" + FB.IsLoggedIn);
    // Success is judged by FB.IsLoggedIn, not by the result text or error.
    if (FB.IsLoggedIn)
      OnLoggedIn();
    else if (onLoginFailure != null)
      onLoginFailure(this, new SocialEventArgs());
  }

  private void OnLoggedIn()
  {
    // The permission list is only logged; the id request below is what continues the login.
    FB.API("/me/permissions", Facebook.HttpMethod.GET, response => {
      ILogger.Instance.Send("FB ~ Permission: " + response.Text);
    });
    FB.API("/me?fields=id", Facebook.HttpMethod.GET, OnLoginCallback);
  }

  private void OnLoginCallback(FBResult result)
  {
    Hashtable decoded = result.Text != null ? JSON.JsonDecode(result.Text) as Hashtable : null;
    // Without an id the failure callback runs. Otherwise the success callback gets "<id>@facebook.com".
    if (decoded == null || decoded["id"] == null)
    {
      if (onLoginFailure != null)
        onLoginFailure(this, new SocialEventArgs());
      return;
    }
    string fbLogin = decoded["id"].ToString() + "@facebook.com";

    if (onLoginSuccess != null)
    {
      onLoginSuccess(this, new SocialEventArgs()
        {
          LoginId = fbLogin,
          Type = SocialNetworkType.Facebook
      });
    }
  }

  public override void GetFriends(string filterUrl, string filterText, string externMod)
  {
    if (FB.IsLoggedIn)
      FB.API(string.Format("/me?fields=friends.limit({0}).fields(id,name)", MAX_FRIENDS_NUMBER), Facebook.HttpMethod.GET, OnFriendsCallback);
    else
      ILogger.Instance.Send("You're logged out");
  }
  private void ParseFacebookFriendsInfo(string json)
  {
    Hashtable decoded = JSON.JsonDecode(json) as Hashtable;
    // friends
    if (decoded != null && decoded.ContainsKey("friends"))
    {
      Hashtable friends = decoded["friends"] as Hashtable;
      // data
      if (friends.ContainsKey("data"))
      {
        ArrayList friendsLoginsList = new ArrayList();
        // The cache is cleared on each call so it holds only the latest friend list.
        fbFriendData.Clear();
        object data = friends["data"];
        if (data is ArrayList)
        {
          foreach (object friend in (data as ArrayList))
          {
            Hashtable friendParsed = friend as Hashtable;
            if (friendParsed != null && friendParsed["id"] != null)
            {
              string fbUid = friendParsed["id"].ToString();
              string fbLogin = fbUid + "@facebook.com";
              friendsLoginsList.Add(fbLogin);

              Hashtable fbData = new Hashtable();
              fbData["externId"] = fbUid;
              fbData["externName"] = friendParsed["name"].ToString();
              // For id 12345 the photo URL is the 200x200 picture URL with 12345 in place of {0}.
              fbData["externPhoto"] = string.Format(fbPictureUrl, fbUid);
              ILogger.Instance.Send("Friend id = " + fbUid + ", name = " + friendParsed["name"].ToString());
              fbFriendData.Add(fbLogin, fbData);
            }
          }
        }

        // friends on server
        fbRequestHelper = new GameObject("FBRequestHelper");
        fbRequestHelper.transform.parent = null;
        SocialLoginRequest request = fbRequestHelper.AddComponent<SocialLoginRequest>();
        // The logins are sent as a URL-escaped JSON array, and OnSocialLoginInfoReceived receives
        // the server's JSON reply.
        request.SetData(WWW.EscapeURL(JSON.JsonEncode(friendsLoginsList)), config);
        request.OnSocialLoginsReceived += OnSocialLoginInfoReceived;
      }
    }
  }
  private void OnSocialLoginInfoReceived(string json)
  {
    ILogger.Instance.Send("FB ~ OnSocialLoginInfoReceived: " + json);
    // The list is null when ParseFriends rejects the reply, and it is raised either way as a
    // normal callback.
    List<SocialFriendInfo> list = ParseFriends(json);
    RaiseOnFriendListReceived(FriendCallback.Normal, list);
  }

  /// <summary>
  /// Returns null without a JSON object or when the server reports result "error", else a list,
  /// possibly empty. Only friends found in fbFriendData get the Facebook name, photo and IsUser flag.
  /// </summary>
  protected override List<SocialFriendInfo> ParseFriends(string json)
  {
    List<SocialFriendInfo> friends = new List<SocialFriendInfo>();
    object decoded = JSON.JsonDecode(json);
    Hashtable hashtable = decoded as Hashtable;
    if (hashtable == null)
      return null;
    if (hashtable.ContainsKey("result"))
    {
      object result = hashtable["result"];
      if (result is string && result.ToString() == "error")
      {
        // error
        return null;
      }
    }
    if (hashtable.ContainsKey("loginsInfo"))
    {
      object loginsInfo = hashtable["loginsInfo"];
      if (loginsInfo is ArrayList)
      {
        foreach (object info in (loginsInfo as ArrayList))
        {
          Hashtable hashInfo = info as Hashtable;
          if (hashInfo != null)
          {
            SocialFriendInfo friend = new SocialFriendInfo(hashInfo, true);
            Hashtable fbData = null;
            // LoginName must match the "<id>@facebook.com" key built in ParseFacebookFriendsInfo.
            // Unmatched entries keep what SocialFriendInfo built from the server data.
            if (fbFriendData.TryGetValue(friend.LoginName, out fbData))
            {
              friend.AvatarUrl = fbData["externPhoto"].ToString();
              friend.Name = fbData["externName"].ToString();
              friend.IsUser = true;
              ILogger.Instance.Send("Friend id = " + friend.LoginName + ", name = " + friend.Name + ", avatar = " + friend.AvatarUrl);

            }
            friends.Add(friend);
          }
        }
      }
    }
    return friends;
  }

  private void OnFriendsCallback(FBResult result)
  {
    ILogger.Instance.Send("OnFriendsCallback: = " + result.Text);
    ParseFacebookFriendsInfo(result.Text);
  }

  public override void Invite(string inviteParam, string externMod)
  {
    if (FB.IsLoggedIn)
    {

      // inviteParam is a JSON fragment without braces, so "inviteText":"Join us" becomes
      // {"inviteText":"Join us"} and yields the message "Join us".
      string action = ParseInvite("{" + inviteParam + "}");

      string message = action;
      // The app_non_users filter makes the dialog offer only people who do not use the app yet.
      List<object> filters = new List<object>() { "app_non_users" };
      FB.AppRequest(message, null, null, filters);
    }
    else
      ILogger.Instance.Send("You're logged out");
  }
  protected override string ParseInvite(string json)
  {
    object decoded = JSON.JsonDecode(json);
    Hashtable hashtable = decoded as Hashtable;
    if (hashtable.ContainsKey("inviteText"))
    {
      object val = hashtable["inviteText"];
      return val.ToString();
    }
    // A missing inviteText key gives an empty message.
    return string.Empty;
  }


  /// <summary>
  /// Fields stay null when ParsePublic finds no matching key.
  /// </summary>
  private class PublicDesc
  {
    public string title;
    public string message;
    public string imageUrl;
  }
  private PublicDesc ParsePublic(string json)
  {
    object decoded = JSON.JsonDecode(json);
    Hashtable hashtable = decoded as Hashtable;
    PublicDesc data = new PublicDesc();
    if (hashtable.ContainsKey("publicTitle"))
    {
      object val = hashtable["publicTitle"];
      data.title = val.ToString();
    }
    if (hashtable.ContainsKey("publicText"))
    {
      object val = hashtable["publicText"];
      data.message = val.ToString();
    }
    if (hashtable.ContainsKey("publicImage"))
    {
      object val = hashtable["publicImage"];
      string sval = val.ToString();
      // For "gifts/rose.png", the part "/rose.png", slash included, fills the {0} slot of
      // fbPresentUrl.
      data.imageUrl = string.Format(fbPresentUrl, sval.Substring(sval.IndexOf('/')));
    }
    return data;
  }

  public override void Public(string publicParam, string publicText, string externMod)
  {
    ILogger.Instance.Send("FB ~ Public " + publicParam);
    if (FB.IsLoggedIn)
    {
      // publicParam is a JSON fragment, and the doubled braces in the format add the outer { and
      // }.
      PublicDesc data = ParsePublic(string.Format("{{{0}}}", publicParam));

      ILogger.Instance.Send("FB ~ title = " + data.title + ", message = " + data.message + ", image url = " + data.imageUrl);
      // Title, message and image go in the fourth, fifth and sixth arguments; all other strings
      // are empty and no callback is given.
      FB.Feed(string.Empty, string.Empty, string.Empty, data.title, data.message, data.imageUrl, string.Empty, string.Empty, string.Empty, string.Empty, null, null);
    }
    else
      ILogger.Instance.Send("You're logged out");
  }


}
