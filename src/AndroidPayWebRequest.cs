/*
 * Queues JSON strings and posts them one at a time to AppConfig.Instance.GooglePaymentUrl. Each
 * response text is passed to OnRequest subscribers.
 */
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AndroidPayWebRequest : MonoBehaviour
{
    public delegate void RequestHandler(string text);
    public event RequestHandler OnRequest;

    /// <summary>
    /// Set at the start of GetWWW and cleared at its end, so Update never runs two requests at
    /// once.
    /// </summary>
    private bool inProcess;

    private Queue<string> requestPool = new Queue<string>();

    public void SendRequest(string json)
    {
        requestPool.Enqueue(json);
    }
    private void Update()
    {
        if (requestPool.Count > 0 && !inProcess)
        {
            StartCoroutine(GetWWW());
        }
    }
    IEnumerator GetWWW()
    {
        ILogger.Instance.Send("InApp ~ Payment URL = " + AppConfig.Instance.GooglePaymentUrl);
        inProcess = true;
        // The body is "json=" followed by the URL-escaped head of the queue. Peek leaves the entry
        // queued until a response arrives without an error.
        WWW www = new WWW(AppConfig.Instance.GooglePaymentUrl, Encoding.UTF8.GetBytes(string.Format("json={0}", WWW.EscapeURL(requestPool.Peek()))));
        while (!www.isDone)
        {
            yield return null;
        }
        // On error the entry stays at the head of the queue, so the next Update posts the same
        // JSON again.
        if (!string.IsNullOrEmpty(www.error))
        {
            www.Dispose();
        }
        else
        {
            if (OnRequest != null)
            {
                OnRequest(www.text);
            }
            if (requestPool.Count > 0)
            {
                requestPool.Dequeue();
            }
        }
        inProcess = false;
    }
}
