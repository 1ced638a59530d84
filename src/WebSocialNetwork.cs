/*
 * Bridges the social-network calls to the hosting page. Each request formats its arguments into a
 * small JSON object and calls the page function with the action name and a prefix naming the
 * callback that should answer. Start registers the three callbacks, so no answer is handled before
 * it runs. Friends and invite answers are parsed and raised as events, while public answers are
 * only logged. Nothing is sent and nothing is registered when no ExternalInterface was given.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Social network of the web build: every request goes to the page through the ExternalInterface
/// "clientAction" function, and the page answers through the named callback with a JSON text.
/// </summary>
internal class WebSocialNetwork : ISocialNetwork
{
    private const string FriendsCallback = "onGetFriends";
    private const string InviteCallback = "onInvite";
    private const string PublicCallback = "onPublic";

    private ExternalInterface javaScript;

    public WebSocialNetwork(ExternalInterface javaScript)
    {
        this.javaScript = javaScript;
    }

    public override void Start()
    {
        base.Start();
        if (javaScript == null)
            return;
        javaScript.RegisterCallback(FriendsCallback, OnFriendsResponse);
        javaScript.RegisterCallback(InviteCallback, OnInviteResponse);
        javaScript.RegisterCallback(PublicCallback, OnPublicResponse);
    }

    public override void GetFriends(string filterUrl, string filterText, string externMod)
    {
        // The doubled braces are format escapes, so filterUrl a, filterText b and externMod c give
        // {"filterUrl":"a","filterText":"b","externMod":"c"}.
        CallPage("friends", string.Format("{{\"filterUrl\":\"{0}\",\"filterText\":\"{1}\",\"externMod\":\"{2}\"}}", filterUrl, filterText, externMod), FriendsCallback);
    }

    public override void Invite(string inviteParam, string externMod)
    {
        CallPage("invite", string.Format("{{\"inviteParam\":\"{0}\",\"externMod\":\"{1}\"}}", inviteParam, externMod), InviteCallback);
    }

    public override void Public(string publicParam, string publicText, string externMod)
    {
        CallPage("public", string.Format("{{\"publicParam\":\"{0}\",\"publicText\":\"{1}\",\"externMod\":\"{2}\"}}", publicParam, publicText, externMod), PublicCallback);
    }

    private void CallPage(string action, string urlParams, string callback)
    {
        if (javaScript == null)
            return;
        // The last argument tells the page which registered callback answers, for example
        // {"prefix":"onInvite"} for invites.
        javaScript.CallExternalFunction("clientAction", action, urlParams, "{\"prefix\":\"" + callback + "\"}");
    }

    private void OnFriendsResponse(params object[] args)
    {
        // Only the first argument is used, read as JSON text; a call with no arguments is ignored.
        if (args.Length > 0)
        {
            // A null from ParseFriends, meaning an error answer or anything other than a JSON
            // object, is passed on as the list.
            RaiseOnFriendListReceived(FriendCallback.Normal, ParseFriends(args[0].ToString()));
        }
    }

    private void OnInviteResponse(params object[] args)
    {
        if (args.Length > 0)
        {
            RaiseOnInviteReceived(ParseInvite(args[0].ToString()));
        }
    }

    private void OnPublicResponse(params object[] args)
    {
        Sos.Debug("OnPublicResponse: " + (args.Length > 0 ? args[0] : string.Empty));
    }

    /// <summary>
    /// An answer with result "error" gives null; otherwise each entry of "loginsInfo" is a friend.
    /// </summary>
    protected override List<SocialFriendInfo> ParseFriends(string json)
    {
        // Anything the decoder returns other than a Hashtable counts as a failure and gives null,
        // the same as an error answer.
        Hashtable hashtable = JSON.JsonDecode(json) as Hashtable;
        if (hashtable == null || IsError(hashtable))
        {
            return null;
        }

        var list = new List<SocialFriendInfo>();
        // A missing or non-array loginsInfo gives an empty list rather than null. Entries that
        // aren't objects are skipped.
        ArrayList loginsInfo = hashtable.ContainsKey("loginsInfo") ? hashtable["loginsInfo"] as ArrayList : null;
        if (loginsInfo != null)
        {
            foreach (object info in loginsInfo)
            {
                Hashtable personInfo = info as Hashtable;
                if (personInfo != null)
                {
                    list.Add(new SocialFriendInfo(personInfo));
                }
            }
        }
        return list;
    }

    protected override string ParseInvite(string json)
    {
        Hashtable hashtable = JSON.JsonDecode(json) as Hashtable;
        if (hashtable == null || IsError(hashtable))
        {
            return null;
        }
        // A success without inviteId gives an empty string rather than the null an error gives.
        return hashtable.ContainsKey("inviteId") ? hashtable["inviteId"].ToString() : string.Empty;
    }

    private static bool IsError(Hashtable hashtable)
    {
        // Only a string result equal to "error" counts. A missing result, or one of another type
        // such as a number, means success.
        return hashtable.ContainsKey("result") && hashtable["result"] is string && hashtable["result"].ToString() == "error";
    }
}
