/*
 * Sends one POST of the given body to the configured request URL, with the session id as the query
 * string. It passes the response text, or null on error, to OnSocialResponse, then destroys its
 * own GameObject.
 */
using uLink;
using UnityEngine;
using System;
using System.Text;
using System.Collections;

internal class StandaloneSocialRequest : uLink.MonoBehaviour
{
    public delegate void SocialRequestHandler(string json);

    private AppConfig cfg;
    private string post = string.Empty;
    private string gameSid = String.Empty;

    public event SocialRequestHandler OnSocialResponse;

    private void Start()
    {
        StartCoroutine(ExecuteRequest());
    }

    public void SetData(AppConfig cfg, string post, string gameSid)
    {
        this.cfg = cfg;
        this.post = post;
        this.gameSid = gameSid;
    }

    private IEnumerator ExecuteRequest()
    {
        // The session id is appended after a question mark as is, so an empty gameSid yields a URL
        // ending in a question mark.
        string url = String.Format("{0}?{1}", cfg.RequestUrl, gameSid);
        Sos.Debug("URL = " + cfg.RequestUrl);
        // The body is encoded as ASCII, so any non-ASCII characters in post are replaced before
        // sending.
        var www = new WWW(url, Encoding.ASCII.GetBytes(post));
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            Sos.Debug("TEXT = " + www.text);
            if (OnSocialResponse != null)
            {
                OnSocialResponse(www.text);
            }
        }
        else
        {
            Sos.Debug("ERROR = " + www.error);
            if (OnSocialResponse != null)
            {
                OnSocialResponse(null);
            }
        }

        Destroy(gameObject);
        www.Dispose();
    }
}
