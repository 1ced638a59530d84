/*
 * Fetches rating data once from an HTTP rating service and hands the parsed lists to subscribers.
 * Init must supply the parameters before Unity calls Start, which launches the RequestRating
 * coroutine. That coroutine posts a signed query, parses the JSON reply into rating and player
 * entries, raises OnRatingList and then removes the component.
 */
using System.Text;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.CommonServerData.Entries;

using System.Net.Sockets;

class RatingDataReceiver : uLink.MonoBehaviour
{
    const string ExternalApiKey = "EXTERNAL_API_KEY_PLACEHOLDER";

    PersonType personType;
    int ratingId;
    int fieldId;
    bool fullInfo;
    int loginId;
    string loginName;
    AppConfig cfg;

    /// <summary>
    /// Subscribers receive both lists together; after a transport error or an unparseable reply,
    /// both lists are empty.
    /// </summary>
    public delegate void RatingListHandler(List<RatingInfo> rating, List<PlayerRatingInfo> playerList);
    public event RatingListHandler OnRatingList;

    public RatingDataReceiver()
    {
    }

    public void Init(PersonType personType, int ratingId, int fieldId, bool fullInfo, int loginId, string loginName, AppConfig cfg)
    {
        this.personType = personType;
        this.ratingId = ratingId;
        this.fieldId = fieldId;
        this.fullInfo = fullInfo;
        this.loginId = loginId;
        this.loginName = loginName;
        this.cfg = cfg;
    }

    void Start()
    {
        StartCoroutine(RequestRating());
    }


    static string Md5(string s)
    {
        // Returns the MD5 of the ASCII bytes as 32 lowercase hex characters, two per byte. The
        // pooled StringBuilder goes back to the pool in finally, even if hashing throws.
        var tmp = ObjectPoolSB.GetObject();
        try
        {
            var md5 = new MD5CryptoServiceProvider();
            var hash = md5.ComputeHash(Encoding.ASCII.GetBytes(s));
            for (var i = 0; i < 16; i++)
            {
                tmp.Append(string.Format("{0:x02}", hash[i]));
            }
            
            return tmp.ToString();
        }
        finally
        {
            ObjectPoolSB.Back(tmp);
        }
    }

    IEnumerator RequestRating()
    {
        // The login name is URL-escaped, so the query stays ASCII and the ASCII encoding below
        // does not alter it.
        var req = string.Format("action=GetRating&loginId={0}&ratingId={1}&fieldId={2}&name={3}",
                                loginId, ratingId, fieldId, WWW.EscapeURL(loginName));
        // The signature covers the exact query text plus the key constant and travels in the URL,
        // while the same text is sent as the POST body.
        var sign = Md5(req + ExternalApiKey);
        WWW www = new WWW(string.Format("http://{0}:{1}/rating.php?sign={2}", cfg.RatingIP, cfg.RatingPort, sign), Encoding.ASCII.GetBytes(req));
        yield return www;

        List<RatingInfo> rating = new List<RatingInfo>();
        List<PlayerRatingInfo> playerList = new List<PlayerRatingInfo>();
        
        
        // On any error, parsing is skipped but the event below still fires with empty lists.
        if (string.IsNullOrEmpty(www.error))
        {
            var data = JSON.JsonDecode(www.text) as Hashtable;
            if (data != null)
            {
                if (data.ContainsKey("rating"))
                {
                    var ratingArr = data["rating"];
                    if (ratingArr is ArrayList)
                    {
                        // Elements that are not JSON objects are skipped instead of failing the
                        // whole list.
                        foreach (var r in (ratingArr as ArrayList))
                        {
                            var ratingObj = r as Hashtable;
                            if (ratingObj != null)
                            {
                                rating.Add(new RatingInfo(ratingObj));
                            }
                        }
                    }
                }
                if (data.ContainsKey("playerList"))
                {
                    var playerListArr = data["playerList"];
                    if (playerListArr is ArrayList)
                    {
                        foreach (var r in (playerListArr as ArrayList))
                        {
                            var playerListObj = r as Hashtable;
                            if (playerListObj != null)
                            {
                                playerList.Add(new PlayerRatingInfo(playerListObj));
                            }
                        }
                    }
                }
            }
        }


        if (OnRatingList != null)
            OnRatingList(rating, playerList);

        www.Dispose();
        // Only this component is destroyed; its GameObject stays in place.
        Destroy(this); // only for this
    }
}
