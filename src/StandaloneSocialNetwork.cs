/*
 * Implements the desktop and editor social backend. It talks to the web service through
 * short-lived StandaloneSocialRequest components and to the game lobby through NetworkManager.
 * Friend requests for the game's own network go to the lobby, while other networks go to
 * CreateFriendRequest. JSON replies are turned into friend lists and invite ids by ParseFriends
 * and ParseInvite before the base events are raised. The session id from the sid request is kept
 * in gameSid, and the lobby's token in gameToken.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using uLink;
using UnityEngine;
using Assets.Scripts.Server;

internal class StandaloneSocialNetwork : ISocialNetwork
{
    private GameObject pcRequestHelper;
    private AppConfig cfg;
    private NetworkManager networkManager;
    private string gameSid = String.Empty;
    private string gameToken = String.Empty;

    public StandaloneSocialNetwork(AppConfig cfg, NetworkManager networkManager)
    {
        this.cfg = cfg;
        this.networkManager = networkManager;
    }

    public override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Unsubscribes itself first, so only the first token response after subscribing is stored.
    /// </summary>
    private void OnGetToken(string token)
    {
        LobbyRpcListener lobby = networkManager.Lobby;
        lobby.OnTokenResponse -= OnGetToken;
        gameToken = token;
    }

    /// <summary>
    /// The helper GameObject sits at the scene root, and the request runs from the component's
    /// Start one frame later. That is why subscribing to OnSocialResponse right after SetData still
    /// catches the reply. The current gameSid, empty at first, goes into the URL.
    /// </summary>
    private void Authorize()
    {
        pcRequestHelper = new GameObject("PcRequestHelper");
        pcRequestHelper.transform.parent = null;
        StandaloneSocialRequest request = pcRequestHelper.AddComponent<StandaloneSocialRequest>();
        request.SetData(cfg, "action=sid", gameSid);
        request.OnSocialResponse += OnSocialLoginInfoReceived;
    }

    /// <summary>
    /// Leaves gameSid unchanged when the reply is not a JSON object or reports result error.
    /// Otherwise any gameSid value is stored through ToString.
    /// </summary>
    private void OnSocialLoginInfoReceived(string json)
    {
        object o = JSON.JsonDecode(json);
        Hashtable hashtable = o as Hashtable;
        if (hashtable == null)
        {
            return;
        }

        if (hashtable.ContainsKey("result"))
        {
            object obj = hashtable["result"];
            if (obj is string && obj.ToString() == "error")
            {
                return;
            }
        }

        if (hashtable.ContainsKey("gameSid"))
        {
            object obj = hashtable["gameSid"];
            gameSid = obj.ToString();
            Sos.Debug("SID received");
        }
    }

    private void CreateFriendRequest(string externMod)
    {
    }

    /// <summary>
    /// A non-empty externMod targets that one network, while an empty one walks every enabled
    /// filter from the settings. The externMod literal for the game's own friends is sent to the
    /// lobby instead of a web request.
    /// </summary>
    public override void GetFriends(string filterUrl, string filterText, string externMod)
    {
        if (!string.IsNullOrEmpty(externMod))
        {
            if (externMod != "getthegun")
            {
                CreateFriendRequest(externMod);
            }
            else
            {
                networkManager.Lobby.SendDorrenixFriendsListRequest();
            }
        }
        else
        {
            SocialFilterInfo[] infos = cfg.Settings.GetSocialFilterInfos();
            for (int i = 0; i < infos.Length; i++)
            {
                if (infos[i].Enable)
                {
                    if (infos[i].ExternMod != "getthegun")
                    {
                        CreateFriendRequest(infos[i].ExternMod);
                    }
                    else
                    {
                        networkManager.Lobby.SendDorrenixFriendsListRequest();
                    }
                }
            }
        }
    }

    /// <summary>
    /// The list may be null when the reply could not be parsed or asked for a page to be opened.
    /// Subscribers receive it as is, with FriendCallback.Normal.
    /// </summary>
    private void OnSocialFreindInfoReceived(string json)
    {
        List<SocialFriendInfo> friends = ParseFriends(json);
        RaiseOnFriendListReceived(FriendCallback.Normal, friends);
    }

    /// <summary>
    /// Only a result string other than error, with no url key and with a loginsInfo array, yields a
    /// list. Entries that are not objects are skipped, and an empty array gives an empty list
    /// rather than null. A reply with error AUTH_FAIL plus url, or a non-error reply with url,
    /// opens that page and returns null. A missing result key also returns null.
    /// </summary>
    protected override List<SocialFriendInfo> ParseFriends(string json)
    {
        object o = JSON.JsonDecode(json);
        Hashtable hashtable = o as Hashtable;
        if (hashtable == null)
        {
            return null;
        }

        if (hashtable.ContainsKey("result"))
        {
            object obj = hashtable["result"];
            if (obj is string)
            {
                if (obj.ToString() == "error")
                {
                    if (hashtable.ContainsKey("error"))
                    {
                        object error = hashtable["error"];
                        if (error.ToString() == "AUTH_FAIL" && hashtable.ContainsKey("url"))
                        {
                            OpenWebUrl(hashtable["url"].ToString());
                        }
                    }
                }
                else if (hashtable.ContainsKey("url"))
                {
                    OpenWebUrl(hashtable["url"].ToString());
                }
                else if (hashtable.ContainsKey("loginsInfo"))
                {
                    object loginsInfo = hashtable["loginsInfo"];
                    if (loginsInfo is ArrayList)
                    {
                        var list = new List<SocialFriendInfo>();
                        foreach (object info in (loginsInfo as ArrayList))
                        {
                            Hashtable personInfo = info as Hashtable;
                            if (personInfo != null)
                            {
                                var friendInfo = new SocialFriendInfo(personInfo);
                                list.Add(friendInfo);
                            }
                        }

                        return list;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Opens the address only when it parses as an absolute http or https URI. Relative paths and
    /// other schemes such as file are ignored.
    /// </summary>
    private static void OpenWebUrl(string url)
    {
        Uri uri;
        if (Uri.TryCreate(url, UriKind.Absolute, out uri) &&
            (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
        {
            Application.OpenURL(url);
        }
    }

    private void CreateInviteRequest(string externMod)
    {
    }

    public override void Invite(string inviteParam, string externMod)
    {
        CreateInviteRequest(externMod);
    }

    private void OnInviteInfoReceived(string json)
    {
        Sos.Debug("OnInviteInfoReceived: " + json);
        string inviteId = ParseInvite(json);
        RaiseOnInviteReceived(inviteId);
    }

    /// <summary>
    /// Null means the reply was not a JSON object or reported result error. An empty string means
    /// success without an inviteId key.
    /// </summary>
    protected override string ParseInvite(string json)
    {
        object o = JSON.JsonDecode(json);
        Hashtable hashtable = o as Hashtable;
        if (hashtable == null)
        {
            return null;
        }

        if (hashtable.ContainsKey("result"))
        {
            object obj = hashtable["result"];
            if (obj is string && obj.ToString() == "error")
            {
                return null;
            }
        }

        String inviteId = string.Empty;
        if (hashtable.ContainsKey("inviteId"))
        {
            inviteId = hashtable["inviteId"].ToString();
        }

        return inviteId;
    }

    private void CreatePublicRequest(string externMod, string publicText)
    {
    }

    public override void Public(string publicParam, string publicText, string externMod)
    {
        CreatePublicRequest(externMod, publicText);
    }
}
