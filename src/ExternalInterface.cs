/*
 * Bridges to the hosting page. CallExternalFunction forwards calls through
 * Application.ExternalCall, and ExternalFunction receives incoming "name;arg;arg" strings and
 * dispatches them to callbacks registered by name. Calling, registering and unregistering all do
 * nothing unless _isAvailable is true. Logging happens only after Init has supplied a logger.
 */
using System.Reflection;
using UnityEngine;
using System.Collections.Generic;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
class ExternalInterface : MonoBehaviour
{
    public delegate void ExternalInterfaceCallback(params object[] args);

    private ILogger logger;

    private bool _isAvailable;
    /// <summary>
    /// Maps a function name from ExternalFunction to the callback registered for it.
    /// </summary>
    private Dictionary<string, ExternalInterfaceCallback> _callbacks;

    public ExternalInterface()
    {
        _isAvailable = false;
    }

    public void Init(ILogger logger)
    {
        this.logger = logger;
    }

    void Start()
    {
    }

    void Update()
    {
    }

    public bool IsAvailable
    {
        get
        {
            return _isAvailable;
        }
    }
    
    public void CallExternalFunction(string functionName, params object[] args)
    {
        if (_isAvailable)
        {
            if (logger != null)
            {
                logger.Send("ExternalInterface: CallExternalFunction, functionName - " + functionName);
            }
            // The args array is passed through unchanged as the external function's arguments.
            Application.ExternalCall(functionName, args);
        }
    }

    public void RegisterCallback(string callbackName, ExternalInterfaceCallback callback)
    {
        // Duplicate names are ignored, so the first registered callback stays in place.
        if (_isAvailable && !_callbacks.ContainsKey(callbackName))
        {
            _callbacks.Add(callbackName, callback);
        }
    }

    public void UnRegisterCallback(string callbackName)
    {
        if (_isAvailable)
        {
            _callbacks.Remove(callbackName);
        }
    }

    [Obfuscation(Exclude = true)]
    void ExternalFunction(string args)
    {
        try
        {
            if (logger != null)
            {
                logger.Send("ExternalInterface: ExternalFunction, args - " + args + "; t = " + Time.time);
            }
            // Splits on ';' and drops empty parts, so "onLogin;42;;abc" calls the onLogin callback
            // with ["42", "abc"].
            string[] strings = args.Split(';');
            string functionName = strings[0];
            List<string> parameters = new List<string>();
            for (int i = 1; i < strings.Length; i++)
            {
                if (string.IsNullOrEmpty(strings[i]))
                {
                    continue;
                }
                parameters.Add(strings[i]);
            }

            // The dictionary indexer throws KeyNotFoundException for an unknown name, which the
            // catch below logs. The null branch covers only a name registered with a null
            // callback.
            var callback = _callbacks[functionName];

            if (callback == null)
            {
                if (logger != null)
                {
                    logger.Send("ExternalInterface: No callback for function " + functionName, ErrorLevel.error);
                }
            }
            else
            {
                callback(parameters.ToArray());
            }
        }
        catch (System.Exception e)
        {
            if (logger != null)
            {
                logger.Send(e.ToString(), ErrorLevel.error);
            }
        }
    }
}
