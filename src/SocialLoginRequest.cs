/*
 * Runs one signed POST to the first auth server, asking for login information about a set of
 * names. It then reports the response body, or null on failure, to OnSocialLoginsReceived. The
 * caller adds it as a component, calls SetData before the next frame and subscribes. The component
 * destroys its own GameObject when done.
 */
using uLink;
using System.Text;
using System.Collections;
using System.Security.Cryptography;

internal class SocialLoginRequest : MonoBehaviour
{
    public delegate void SocialLoginHandler(string json);

    private const string ExternalApiKey = "EXTERNAL_API_KEY_PLACEHOLDER";
    private AppConfig cfg;
    private string json = string.Empty;

    public event SocialLoginHandler OnSocialLoginsReceived;

    public void SetData(string json, AppConfig cfg)
    {
        this.json = json;
        this.cfg = cfg;
    }

    private void Start()
    {
        StartCoroutine(ExecuteRequest());
    }

    private string MakeRequest(string json)
    {
        return string.Format("action=LoginsInfo&loginsName={0}", json);
    }

    /// <summary>
    /// Only the first configured auth endpoint is used. The sign query parameter is the MD5 of the
    /// exact request body followed by the key, so the body must not change after signing.
    /// </summary>
    private IEnumerator ExecuteRequest()
    {
        System.Net.IPEndPoint ipEndPoint = cfg.AuthServerEndPoints[0];
        string req = MakeRequest(json);
        string sign = Md5(req + ExternalApiKey);
        var www = new UnityEngine.WWW(string.Format("http://{0}/api.php?sign={1}", ipEndPoint, sign), Encoding.ASCII.GetBytes(req));
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            if (OnSocialLoginsReceived != null)
            {
                OnSocialLoginsReceived(www.text);
            }
        }
        else if (OnSocialLoginsReceived != null)
        {
            OnSocialLoginsReceived(null);
        }

        Destroy(gameObject);
        www.Dispose();
    }

    /// <summary>
    /// Returns the 16-byte digest as 32 lowercase hex characters, two per byte; for example byte 10
    /// becomes 0a. The pooled StringBuilder is handed back in the finally block even if hashing
    /// throws.
    /// </summary>
    private static string Md5(string s)
    {
        StringBuilder hash = null;
        try
        {
            hash = ObjectPoolSB.GetObject();
            var md5 = new MD5CryptoServiceProvider();
            byte[] bs = md5.ComputeHash(Encoding.ASCII.GetBytes(s));
            for (int i = 0; i < 16; i++)
            {
                hash.Append(string.Format("{0:x02}", bs[i]));
            }

            return hash.ToString();
        }
        finally
        {
            ObjectPoolSB.Back(hash);
        }
    }
}
