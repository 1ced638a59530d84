/*
 * Queues analytics requests and sends them one at a time to an HTTP endpoint from a Unity
 * component. Init records the endpoint, session and logger, queues a session event built by
 * GetInitParams and turns on pinging; SendEvent and UpdateSessionInfo also only enqueue. Update
 * dequeues the head of the queue when nothing is in flight, builds its GET URL with
 * generateRequest and waits in WaitForRequest, which stores any sessionId the server returns and
 * frees the slot. Once Init has run, a ping is queued when more than 60 seconds have passed since
 * the last dequeue.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using System.Reflection;

[System.Reflection.ObfuscationAttribute(Exclude = true, ApplyToMembers = false)]
class GameAnalytics : MonoBehaviour
{
  private string _url;
  private string _sessionId;
  private ILogger _logger;

  /// <summary>
  /// Time.time of the last dequeue; the ping timer counts from here.
  /// </summary>
  private float _prevSendTime;

  private const float _PING_SEND_TIMEOUT = 60.0f;
  private bool _startPinging = false;
  
  public enum EventTypes { Ping = 1, Session = 2, Event = 3 }

  private const string _SESSION_HASH = "YOUR_ANALYTICS_SESSION_SALT";

  private class EventTimeTrack
  {
    public float time;
    public string timePropertyName = string.Empty;
  }

  /// <summary>
  /// For each event name, this records when timing started and which property receives the elapsed
  /// seconds.
  /// </summary>
  private Dictionary<string, EventTimeTrack> _eventTimeTraks = new Dictionary<string, EventTimeTrack>();

  private class SendingTrackData
  {
    public EventTypes eventType;
    public Dictionary<string, string> properties;
    public WWW request;
  }
  /// <summary>
  /// The request in flight, or null; while it is set, Update starts nothing new.
  /// </summary>
  private SendingTrackData _curentSendingTrack;
  private List<SendingTrackData> _watingTraks = new List<SendingTrackData>();

  public void Init(AppConfig config, ILogger logger, string loginId)
  {
    _url = config.AnalyticsUrl;
    _logger = logger;
    _sessionId = config.AnalyticsSession;
    _localIp = config.LocalIP;
    string version = config.Version.Trim();
    var properties = GetInitParams(config.AnalyticsProjectKey, config.Version, loginId);
    
    if (_logger != null)
      _logger.Send("GameAnalytics->Init. url = " + _url + ", sessionId = " + _sessionId + ", projectKey = " + config.AnalyticsProjectKey + ", version = " + version + ", platform = " + Application.platform.ToString());
    // The event is queued, not sent, and Update sends it on a later frame.
    sendEvent(EventTypes.Session, properties);
    _startPinging = true;
  }
  public void UpdateSessionInfo(Dictionary<string, string> sessionParams)
  {
    sendEvent(EventTypes.Session, sessionParams);
  }

  void Update()
  {
    if (_watingTraks.Count > 0 && _curentSendingTrack == null)
    {
      // Requests leave in the order queued, and WaitForRequest clears _curentSendingTrack when
      // each one finishes.
      _curentSendingTrack = _watingTraks[0];
      _curentSendingTrack.request = generateRequest(_url, _curentSendingTrack.eventType, _curentSendingTrack.properties);
      _watingTraks.RemoveAt(0);
      StartCoroutine(WaitForRequest());
      _prevSendTime = Time.time;
    }
    if (_startPinging && (Time.time - _prevSendTime) > _PING_SEND_TIMEOUT)
      sendEvent(EventTypes.Ping, null);
  }

  public void SetTimeTrackForEvent(string targetEventName, string timePropertyName)
  {
    // Calling again for the same event restarts its timer.
    _eventTimeTraks[targetEventName] = new EventTimeTrack() { time = Time.time, timePropertyName = timePropertyName };
  }

  public void SendEvent(string eventName)
  {
    SendEvent(eventName, null);
  }

  public static Dictionary<string, string> GetInitParams(string projectKey, string version, string loginId)
  {
    string _version = version.Trim();
    Dictionary<string, string> properties = new Dictionary<string, string>();
    properties["projectKey"] = projectKey;
    properties["version"] = _version;
    properties["platform"] = Application.platform.ToString();
    properties["device"] = SystemInfo.deviceModel;
    properties["os"] = SystemInfo.operatingSystem;
    properties["gameMod"] = Utils.GetGameMod();
    if (!string.IsNullOrEmpty(loginId))
      properties["loginId"] = loginId;
    return properties;
  }

  public void SendEvent(string eventName, Dictionary<string, string> properties)
  {
    if (properties == null)
      properties = new Dictionary<string, string>();
    properties["eventKey"] = eventName;
 
    // Timing is one-shot: set at Time.time 10.0 and sent at 42.7, the property gets "32" and the
    // track is removed.
    if (_eventTimeTraks.ContainsKey(eventName))
    {
      EventTimeTrack track = _eventTimeTraks[eventName];
      properties.Add(track.timePropertyName, ((int)(Time.time - track.time)).ToString());

      _eventTimeTraks.Remove(eventName);
    }

    if (_logger != null)
    {
    	if (properties.Count > 0) 
    	{
	        StringBuilder sb = ObjectPoolSB.GetObject();
	        int i = 0;
	        foreach (var prop in properties)
	        {
	          // Pairs are joined as "k:v, k:v" with no separator after the last one.
	          if (i < (properties.Count - 1))
	            sb.AppendFormat("{0}:{1}, ", prop.Key.ToString(), prop.Value.ToString());
	          else
	            sb.AppendFormat("{0}:{1}", prop.Key.ToString(), prop.Value.ToString());
	          i++;
	        }      
					_logger.Send("GameAnalytics: event - " + eventName + " [ Session Id = " + _sessionId + ":" + sb.ToString() + " ]", ErrorLevel.debug);
	      	ObjectPoolSB.Back(sb);
	      }
	      else
				_logger.Send("GameAnalytics: event - " + eventName + "[ Session Id = " + _sessionId + " ]", ErrorLevel.debug);
    }
    sendEvent(EventTypes.Event, properties);
  }

  private void sendEvent(EventTypes eType, Dictionary<string, string> properties)
  {
    if (properties == null)
      properties = new Dictionary<string, string>();
    _watingTraks.Add(new SendingTrackData() { eventType = eType, properties = properties });
  }

  private WWW generateRequest(string url, EventTypes eType, Dictionary<string, string> properties)
  {
    // The session id is read at send time, so a sessionId from an earlier reply reaches events
    // queued before it; it is added to the caller's dictionary.
    if (!string.IsNullOrEmpty(_sessionId))
      properties.Add("sessionId", _sessionId);

    string addr = _url;
    switch (eType)
    {
      case EventTypes.Ping:
        addr += "/ping?";
        break;
      case EventTypes.Event:
        addr += "/events?";
        break;
      case EventTypes.Session:
        addr += "/session?";
        break;
    }

    StringBuilder md5 = new StringBuilder();
    StringBuilder sbAddr = new StringBuilder();
    foreach(var prop in properties)
    {
      // The hash text uses raw values while the URL escapes them, and both walk the same
      // dictionary so the pairs line up.
      md5.AppendFormat("{0}={1}&", prop.Key, prop.Value);
      sbAddr.AppendFormat("{0}={1}&", prop.Key, WWW.EscapeURL(prop.Value));
    }
    md5.AppendFormat("loginAddr={0}&", GetLocalIP());
    sbAddr.AppendFormat("loginAddr={0}&", GetLocalIP());
    
    string md5String = md5.ToString();
    string addrString = sbAddr.ToString();
    // Only session requests are signed: the MD5 of the unescaped query text plus _SESSION_HASH, as
    // 32 lowercase hex digits, is appended as sign.
    if (eType == EventTypes.Session)
    {
      string md5Hash = calculateMD5Hash(md5String + _SESSION_HASH);
      addrString += "sign=" + md5Hash;
    }

    Sos.Debug("URL = " + addr);
    addr += addrString;

    return new WWW(addr);
  }


  IEnumerator WaitForRequest()
  {
    WWW request = _curentSendingTrack.request;
    yield return request;

    // check for errors
    if (string.IsNullOrEmpty(request.error))
    {
      Hashtable result = JSON.JsonDecode(request.text) as Hashtable;
      if (result != null && result.ContainsKey("sessionId"))
      {
        if (_logger != null)
          _logger.Send("GameAnalytics processed event, eType = " + _curentSendingTrack.eventType.ToString());
        // A reply carrying sessionId replaces the stored one for all later requests.
        _sessionId = result["sessionId"].ToString();
      }
      else
      {
        if (_logger != null)
          _logger.Send("GameAnalytics returned error for eType = " + _curentSendingTrack.eventType.ToString());
      }
    }
    else
    {
      if (_logger != null)
        _logger.Send("GameAnalytics request error: " + request.error);
    }

    // This runs after both success and error, so the queue moves on either way.
    request.Dispose();
    _curentSendingTrack = null;
  }


  private string _localIp = string.Empty;
  /// <summary>
  /// Returns the first address resolved for the host name, or an empty string when none resolve or
  /// a socket error is caught.
  /// </summary>
  private string GetLocalIP()
  {
    try
    {
      string hostName = System.Net.Dns.GetHostName();
      if (!string.IsNullOrEmpty(hostName))
      {
        System.Net.IPAddress[] addresses = System.Net.Dns.GetHostAddresses(hostName);
        if (addresses.Length > 0)
          return addresses[0].ToString();
      }
    }
    catch (System.Net.Sockets.SocketException ex)
    {
      if (_logger != null)
        _logger.Send("GameAnalytics->GetLocalIP: " + ex.Message, ErrorLevel.error);
    }
    return string.Empty;
  }

  MD5 _md5 = new MD5CryptoServiceProvider();
  Encoding _encoding = new UTF8Encoding();
  private string calculateMD5Hash(string input)
  {
    // step 1, calculate MD5 hash from input
    MD5 md5 = System.Security.Cryptography.MD5.Create();
    // ASCII encoding turns any non-ASCII character into '?' before hashing.
    byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
    byte[] hash = md5.ComputeHash(inputBytes);

    // step 2, convert byte array to hex string
    StringBuilder sb = new StringBuilder();
    for (int i = 0; i < hash.Length; i++)
    {
      sb.Append(hash[i].ToString("x2"));
    }
    return sb.ToString();
  }
}
