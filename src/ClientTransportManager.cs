/*
 * Drives the client's connection through a state machine: Idle, Auth, Lobby, Instance, WaitForExit
 * and LogicError. The public Start methods only check their inputs, drop any open uLink connection
 * and set the state; the real work happens in Update on later frames. In Auth, Update adds an
 * AuthServerConnector component and waits for its callbacks; in Lobby or Instance, it calls
 * Network.Connect whenever uLink reports Disconnected. uLink callbacks and auth results are turned
 * into events for the host. Error keys map to messages in a static table, which is translated once
 * the LocalizationManager reports Ready.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using uLink;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
internal class ClientTransportManager : MonoBehaviour
{
    private const int _SECURITY_PREFETCH_PORT = 843;
    
    private AppConfig _cfg;
    private ILogger _logger;
    /// <summary>
    /// Set only by the first Init overload; StartAuth throws while it is still empty.
    /// </summary>
    private string _deviceUniqId = string.Empty;
    /// <summary>
    /// Key of the last error passed to connectionError, which Update reports again on every frame
    /// while the state is LogicError.
    /// </summary>
    private string _lastMessageKey = string.Empty;
    
    /// <summary>
    /// Holds the tickets, endpoints and login id that Update passes to Network.Connect; it comes
    /// from Init or from a successful auth.
    /// </summary>
    private PlayerLoginData _playerLoginData;
    /// <summary>
    /// Text describing the last connect attempt, added to the log when uLink reports a failed
    /// connect.
    /// </summary>
    private string tmpLog = string.Empty;
    private State _state = State.Idle;

    private LocalizationManager _localizationManager;
    /// <summary>
    /// Static, so every instance shares it and sees its values replaced in place by translations.
    /// Keys not listed here, such as "error_game_session_expired", come back unchanged from
    /// getErrorMessage.
    /// </summary>
    private static Dictionary<string, string> _errorMessages = new Dictionary<string, string>()
    {
        {"max_lobby_online", "The server is overloaded, come back later"},
        {"old_version", "Please update your client, you have old version"},
        {"auth_server_logic_error", "Auth server logic error, please contact support"},   
        {"error_servers", "No game servers available, please come back later"},        
        {"lobby_enter_error", "Lobby enter error, please contact support"},   
        {"instance_enter_error", "Instance enter error, please contact support"}   
    };
    /// <summary>
    /// Makes sure the translation pass in Update runs only once.
    /// </summary>
    private bool _localizationWasInited;

    public delegate void ExternalInterfaceHandler(string functionName, params object[] args);
    public event ExternalInterfaceHandler OnExternalInterface;
    public delegate void ConnectionErrorHandler(string message);
    public event ConnectionErrorHandler OnConnectionError;
    public event EventHandler OnNetworkProblems;
    public event EventHandler OnAuthReady;
    public event EventHandler OnConnectedLobby;
    public event EventHandler OnConnectedSil;
    public event EventHandler OnReturnToLobby;

    #region properties
    public PlayerLoginData LoginData
    {
        get
        {
            return _playerLoginData;
        }
        set
        {
            _playerLoginData = value;
        }
    }

    public State CurrentState
    { 
        get { return _state; } 
    }
    #endregion

    /// <summary>
    /// Used for a fresh login: the device id is needed by StartAuth and sent to the auth server.
    /// </summary>
    public void Init(ILogger logger, AppConfig cfg, string deviceUniqId)
    {
        _deviceUniqId = deviceUniqId;
        init(logger, cfg);
    }

    /// <summary>
    /// Used when login data already exists: Update in the Auth state creates a connector only while
    /// this data is null.
    /// </summary>
    public void Init(ILogger logger, AppConfig cfg, PlayerLoginData playerLoginData)
    {
        _playerLoginData = playerLoginData;
        init(logger, cfg);
    }


    private void init(ILogger logger, AppConfig cfg)
    {
        _cfg = cfg;
        _logger = logger;
    }

    public void SetLocalizationManager(LocalizationManager localizationManager)
    {
        _localizationManager = localizationManager;
    }

    /// <summary>
    /// Old instance data is cleared first. On a nonzero error code only a log entry is written. If
    /// the IP does not parse, the ticket stays set but no endpoint is stored. StartInstance then
    /// throws unless HasInstanceData reports the data as present.
    /// </summary>
    public void OnReciveEnterToInstanceData(int errorCode, string ip, int port, string ticket, string levelName)
    {
        _playerLoginData.ClearInstanceData();

        if (errorCode == 0)
        {
            _playerLoginData.InstanceTicket = ticket;

            try
            {
                // IPAddress.Parse throws for text that is not an address, which lands in the catch
                // below.
                _playerLoginData.IpPointInstance = new IPEndPoint(IPAddress.Parse(ip), port);
            }
            catch (Exception ex)
            {
                _logger.Send("Instance invalid ip", ex.ToString() + System.Environment.NewLine + string.Format("ip={0}, port={1}, ticket={2}, levelName={3}", ip, port, ticket, levelName), ErrorLevel.error);
            }
        }
        else
        {
            _logger.Send("Instance enter error", string.Format("ip={0}, port={1}, ticket={2}, levelName={3}", ip, port, ticket, levelName), ErrorLevel.error);
        }
    }
    
    /// <summary>
    /// Blanking both tickets keeps a later connect from reusing them. LogicError stops Update from
    /// reconnecting.
    /// </summary>
    public void KickUser()
    {
        if (_playerLoginData != null)
        {
            _playerLoginData.InstanceTicket = string.Empty;
            _playerLoginData.LobbyTicket = string.Empty;
        }

        if (Network.status == NetworkStatus.Connected)
        {
            Network.Disconnect();
        }

        _state = State.LogicError;
    }

    /// <summary>
    /// Only switches the state; the auth connector is created on the next Update.
    /// </summary>
    public void StartAuth()
    {
        if (string.IsNullOrEmpty(_deviceUniqId))
        {
            throw new Exception("ClientTransportManager->StartAuth was not inited correctly !!!");
        }

        _state = State.Auth;
    }

    /// <summary>
    /// Disconnecting first matters because Update connects only while the status is Disconnected.
    /// Without it, a live connection would be kept instead of the lobby one being opened.
    /// </summary>
    public void StartLobby()
    {
        if (_playerLoginData == null)
        {
            throw new Exception("ClientTransportManager->StartLobby was not inited correctly !!!");
        }

        if (Network.status == NetworkStatus.Connected)
        {
            Network.Disconnect();
        }

        _state = State.Lobby;
    }

    public void StartInstance()
    {
        if (_playerLoginData.HasInstanceData() == false)
        {
            throw new Exception("ClientTransportManager->StartInstance was not inited correctly !!!");
        }

        if (Network.status == NetworkStatus.Connected)
        {
            Network.Disconnect();
        }

        _state = State.Instance;
    }

    /// <summary>
    /// Update takes no action in this state, so no reconnects happen.
    /// </summary>
    public void StartWaitingForExit()
    {
        _state = State.WaitForExit;
    }

    /// <summary>
    /// On ServiceNotAvailable the connector is destroyed, but the state stays Auth and the login
    /// data stays null, so a later Update adds a fresh connector and tries again. Every other error
    /// leaves the connector in place and ends in LogicError.
    /// </summary>
    private void connectorOnAuthRequestFailed(AuthServerConnector sender, AuthServerConnector.Errors authError)
    {
        if(authError == AuthServerConnector.Errors.ServiceNotAvailable)
        {
            if (OnNetworkProblems != null)
            {
                OnNetworkProblems(this, EventArgs.Empty);
            }
            disposeAuthServiceConnector(sender);
            return;
        }
        else
        {
            string messageKey = string.Empty;
            
            // For example, OldVersion and VersionNotAvailable both map to "old_version", and any
            // unlisted error maps to "auth_server_logic_error".
            switch(authError)
            {
                case AuthServerConnector.Errors.MaxLobbyOnline:
                    messageKey = "max_lobby_online";
                    break;
                case AuthServerConnector.Errors.NoGameServersAvailable:
                    messageKey = "error_servers";
                    break;
                case AuthServerConnector.Errors.OldVersion:
                case AuthServerConnector.Errors.VersionNotAvailable:
                    messageKey = "old_version";
                    break;
                default:
                    messageKey = "auth_server_logic_error"; 
                    break;
            }
            
            connectionError(messageKey);
        }
    }

    /// <summary>
    /// The state is not changed here. Update stays idle in Auth because the login data is now set.
    /// </summary>
    private void connectorOnAuthRequesSuccess(AuthServerConnector sender, PlayerLoginData playerLoginData)
    {
        _playerLoginData = playerLoginData;
        disposeAuthServiceConnector(sender);

        if (OnAuthReady != null)
        {
            OnAuthReady(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Handlers are detached before Destroy so the destroyed connector cannot call back into this
    /// object.
    /// </summary>
    private void disposeAuthServiceConnector(AuthServerConnector authConnector)
    {
        authConnector.OnAuthRequesSuccess -= connectorOnAuthRequesSuccess;
        authConnector.OnAuthRequestFailed -= connectorOnAuthRequestFailed;
        Destroy(authConnector);
    }

    private void Update()
    {
        if (_localizationManager != null)
        {
            if (_localizationManager.Ready && !_localizationWasInited)
            {
                _localizationWasInited = true;
                // Iterating over a copy of the keys avoids changing the dictionary while its own
                // key collection is being enumerated.
                foreach (string key in new List<string>(_errorMessages.Keys))
                {
                    _errorMessages[key] = _localizationManager.Translate(key);
                }
            }

            // This runs every frame while in LogicError, but only if a localization manager was
            // set.
            if (this._state == State.LogicError && this.OnConnectionError != null)
            {
                this.OnConnectionError(getErrorMessage(this._lastMessageKey));
            }
        }

        switch (_state)
        {
            case State.Auth:

                if (_playerLoginData == null)
                {
                    // Checking for an existing component keeps later frames from starting a second
                    // auth request while one is in flight.
                    AuthServerConnector authConnector = gameObject.GetComponent<AuthServerConnector>();
    
                    if (authConnector == null)
                    {
                        authConnector = gameObject.AddComponent<AuthServerConnector>();
                        authConnector.OnAuthRequesSuccess += connectorOnAuthRequesSuccess;
                        authConnector.OnAuthRequestFailed += connectorOnAuthRequestFailed;
                        // Only the first configured auth endpoint is tried.
                        authConnector.Connect(_logger, _deviceUniqId, _cfg.AuthServerEndPoints[0], _cfg.Version, _cfg.LoginExternId,
                                              _cfg.AffilateId, _cfg.SubAffilateId, _cfg.AffilateParam, false, _cfg.LngCode);
                    }
                }

                break;
            case State.Lobby:
            case State.Instance:

                // While connecting or connected nothing is done. After a failed or lost connection
                // the status returns to Disconnected, so the same state retries on the next frame.
                if (Network.status == NetworkStatus.Disconnected)
                {
                    if (_state == State.Lobby)
                    {
                        // The lobby connection uses only the first lobby endpoint.
                        Network.Connect(_playerLoginData.IpPointsLobby[0], string.Empty, _playerLoginData.LobbyTicket, _playerLoginData.LoginId, _cfg.Settings.Language.ToString(), _cfg.Version);
                        tmpLog = "State = " + _state.ToString() + ", Lobby ip = " + _playerLoginData.IpPointsLobby[0].ToString() + ", Ticket = " + _playerLoginData.LobbyTicket + ", Login Id = " + _playerLoginData.LoginId + ", Lng = " + _cfg.Settings.Language.ToString() + ", Version = " + _cfg.Version;
                    }
                    else
                    {
                        Network.Connect(_playerLoginData.IpPointInstance, string.Empty, _playerLoginData.InstanceTicket, _playerLoginData.LoginId);
                        tmpLog = "State = " + _state.ToString() + ", Instance ip = " + _playerLoginData.IpPointInstance.ToString() + ", Ticket = " + _playerLoginData.InstanceTicket + ", Login Id = " + _playerLoginData.LoginId;
                    }

                    _logger.Send("Connection log = " + tmpLog);
                }

                break;
	    }
    }

    /// <summary>
    /// Logs the failure with the state and the behaviour's IP, detaches and destroys the behaviour,
    /// then reports network problems.
    /// </summary>
    private void onSocketPolicyError(object sender, EventArgs e)
    {
        WebSecurityBehaviour behaviour = sender as WebSecurityBehaviour;
        _logger.Send("Security.PrefetchSocketPolicy error", string.Format("State={0}, ip={1}", _state, behaviour.Ip), ErrorLevel.error);
        disposeWebSecurityBehaviour(behaviour);
        if (OnNetworkProblems != null)
        {
            OnNetworkProblems(this, EventArgs.Empty);
        }
    }

    private void disposeWebSecurityBehaviour(WebSecurityBehaviour securityBehaviour)
    {
        securityBehaviour.OnSocketPolicyError -= onSocketPolicyError;
        Destroy(securityBehaviour);
    }

    /// <summary>
    /// uLink invokes this by name. In states other than Instance or Lobby, the connection raises no
    /// event.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public void uLink_OnConnectedToServer(IPEndPoint server)
    {
        if (_state == State.Instance)
        {
            if (OnConnectedSil != null)
            {
                OnConnectedSil(this, EventArgs.Empty);
            }
        }
        else if (_state == State.Lobby)
        {
            if (OnConnectedLobby != null)
            {
                OnConnectedLobby(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Records the key so Update can repeat the message. It then sets LogicError and raises the
    /// event once right away.
    /// </summary>
    private void connectionError(string messageKey)
    {
        _lastMessageKey = messageKey;
        _state = State.LogicError;

        if (this.OnConnectionError != null)
        {
            this.OnConnectionError(getErrorMessage(messageKey));
        }
    }

    /// <summary>
    /// For example, "lobby_enter_error" returns its possibly translated text, and an unlisted key
    /// returns the key itself.
    /// </summary>
    private static string getErrorMessage(string messageKey)
    {
        string message;
        return _errorMessages.TryGetValue(messageKey, out message) ? message : messageKey;
    }

    /// <summary>
    /// Unlike getErrorMessage, this indexer throws KeyNotFoundException for a key that is not in
    /// the table.
    /// </summary>
    public static string Translate(string messageKey)
    {
        return _errorMessages[messageKey];
    }

    /// <summary>
    /// ConnectionFailed and TooManyPendingSentMessages leave the state unchanged, so Update retries
    /// on the next frame. Other errors end in LogicError, except in Instance, which moves to
    /// WaitForExit and asks to return to the lobby. In any state other than Lobby or Instance, the
    /// key stays empty.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public void uLink_OnFailedToConnect(NetworkConnectionError error)
    {
        _logger.Send("Failed to connect: " + error.ToString(), ", Connection log = " + tmpLog, ErrorLevel.error);

        if (error == NetworkConnectionError.ConnectionFailed || error == NetworkConnectionError.TooManyPendingSentMessages)
        {
            if (OnNetworkProblems != null)
            {
                OnNetworkProblems(this, EventArgs.Empty);
            }
            return;
        }
        else
        {
            bool isMissionFailed = false;
            string messageKey = string.Empty;
            if (_state == State.Lobby)
            {
                if (error == NetworkConnectionError.LoginSessionExpired)
                {
                    if (OnExternalInterface != null)
                    {
                        // Passes the host function name, an error kind and two JSON payloads.
                        OnExternalInterface("clientAction", "error", "{ \"error\":\"TOKEN_EXPIRED\" }", "{}");
                    }
                    messageKey = "error_game_session_expired";
                }
                else
                {
                    messageKey = "lobby_enter_error";   
                }
            }
            else if (_state == State.Instance)
            {
                messageKey = "instance_enter_error";
                isMissionFailed = true;
            }


            // isMissionFailed is true only for a failure in the Instance state.
            if (isMissionFailed == false)
            {
                connectionError(messageKey);
            }
            else
            {
                _state = State.WaitForExit;
                if (OnReturnToLobby != null)
                {
                    OnReturnToLobby(this, EventArgs.Empty);
                }
            }
        }
    }
    
    /// <summary>
    /// Only LostConnection is reported. Because the state is kept, Update reconnects while in Lobby
    /// or Instance.
    /// </summary>
    [Obfuscation(Exclude = true)]
    private void uLink_OnDisconnectedFromServer(NetworkDisconnection mode)
    {
        _logger.Send("uLink_OnDisconnectedFromServer -> " + mode.ToString());

        if (mode == NetworkDisconnection.LostConnection && OnNetworkProblems != null)
        {
            OnNetworkProblems(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Only Auth, Lobby and Instance make Update act. LogicError and WaitForExit stop all
    /// connecting.
    /// </summary>
    public enum State
    {
        Idle = 0,
        LogicError,
        Auth,
        Lobby,
        Instance,
	WaitForExit,
    }
}
