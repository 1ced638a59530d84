/*
 * Drives a bot client through start-up: network init, authorization, lobby connection, lobby info,
 * naming, person selection and, unless onlyLobby is set, group search. Each stage subscribes a
 * handler and starts its request, and that handler unsubscribes itself before starting the next
 * stage, so the steps run strictly in that order. Time.time marks taken at each request give the
 * response times stored in botStatistic. With onlyLobby set, the chain stops after person
 * selection and Update keeps re-requesting lobby info every requestLobbyInfoCooldown seconds.
 */
using System;
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;

internal partial class BotLobbyManager : IGameManager
{
    private float requestLobbyInfoCooldown = 5f;
    /// <summary>
    /// Starts at float.MaxValue so that Time.time minus it is hugely negative, and Update never
    /// re-requests before the first real request sets it.
    /// </summary>
    private float prevrequestLobbyInfoTime = float.MaxValue;
    private IResourceManager resourceManager;
    private EntityManager entityManager;
    private IPathBuilder pathBuilder;
    private ClientTransportManager transportManager;
    private AppConfig config;
    private GameType gameType = GameType.Deathmatch;
    private NetworkManager networkManager;
    private BotAiManager botAiManager;
    private string botName = string.Empty;
    private PlayerPersistentData playerData;
    private BotStatistic botStatistic;
    private bool onlyLobby;
    private float _lobbyRequestTime;
    private float _authRequestTime;
    /// <summary>
    /// True while a lobby info request awaits its answer; a second request during that time is
    /// refused.
    /// </summary>
    private bool requestedLobbyInfo;

    public BotLobbyManager(
        IResourceManager resourceManager,
        EntityManager entityManager,
        IPathBuilder pathBuilder,
        ClientTransportManager transportManager,
        NetworkManager networkManager,
        ILogger logger,
        AppConfig config,
        BotAiManager botAi,
        PlayerPersistentData playerData,
        BotStatistic botStatistic,
        bool onlyLobby)
      : base(logger)
    {
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        this.entityManager = entityManager;
        this.transportManager = transportManager;
        this.networkManager = networkManager;
        this.botAiManager = botAi;
        this.config = config;
        this.playerData = playerData;
        this.botStatistic = botStatistic;
        this.onlyLobby = onlyLobby;
    }

    public override void Start()
    {
        base.Start();
        if (this.networkManager != null)
        {
            // Handlers are attached before Init so they are in place whenever Init reports ready
            // or error.
            this.networkManager.OnReady += new EventHandler(this.networkManager_OnReady);
            this.networkManager.OnError += new EventHandler(this.networkManager_OnError);
            this.networkManager.Init(this.pathBuilder.GetBotNetworkXml());
        }
    }

    public override void Update()
    {
        if (this.onlyLobby)
        {
            // Example: with cooldown 5 and the last request at 12.0, a new request goes out on the
            // first frame after Time.time passes 17.0.
            if ((double)Time.time - (double)this.prevrequestLobbyInfoTime > (double)this.requestLobbyInfoCooldown)
                this.requestLobbyInfo();
        }
        base.Update();
    }

    private void networkManager_OnError(object sender, EventArgs e)
    {
        this.Logger.Send("networkManager_OnError");
    }

    /// <summary>
    /// Detaches both handlers so a later ready or error from the same manager does not restart the
    /// lobby flow. It then registers the server loading stage and starts authorization.
    /// </summary>
    private void networkManager_OnReady(object sender, EventArgs e)
    {
        NetworkManager networkManager = sender as NetworkManager;
        if (networkManager == null)
            return;
        networkManager.OnReady -= new EventHandler(this.networkManager_OnReady);
        networkManager.OnError -= new EventHandler(this.networkManager_OnError);
        networkManager.RegisterStage(LoadingStage.Server, null);
        this.StartLobby();
    }

    private void StartLobby()
    {
        this._authRequestTime = Time.time;
        this.transportManager.OnAuthReady += new EventHandler(this.onAuthorizeOnAuthServer);
        this.transportManager.StartAuth();
    }

    private void onAuthorizeOnAuthServer(object sender, EventArgs e)
    {
        this.transportManager.OnAuthReady -= new EventHandler(this.onAuthorizeOnAuthServer);
        // The login id must be copied into playerData here, because the generated bot name in
        // OnLobbyInfoRecieved is built from it.
        this.playerData.LoginId = this.transportManager.LoginData.LoginId;
        // Time from StartLobby to the auth-ready event.
        this.botStatistic.AuthResponceTime = Time.time - this._authRequestTime;
        this._lobbyRequestTime = Time.time;
        this.transportManager.OnConnectedLobby += new EventHandler(this.onLobbyConnected);
        this.transportManager.StartLobby();
    }

    private void onLobbyConnected(object sender, EventArgs e)
    {
        this.botStatistic.LobbyConnectTime = Time.time - this._lobbyRequestTime;
        this.transportManager.OnConnectedLobby -= new EventHandler(this.onLobbyConnected);
        this.requestLobbyInfo();
    }

    private void requestLobbyInfo()
    {
        this.prevrequestLobbyInfoTime = Time.time;
        // An overlapping request is logged and its response time set to -1.
        // prevrequestLobbyInfoTime was already moved, so the cooldown starts again.
        if (this.requestedLobbyInfo)
        {
            this.Logger.Send("requestLobbyInfo error. Lobby info already requested");
            this.botStatistic.LobbyInfoResponceTime = -1f;
        }
        else
        {
            // If the network manager or its lobby listener is missing, nothing is sent and
            // requestedLobbyInfo stays false, so Update in lobby-only mode tries again after the
            // cooldown.
            if (this.networkManager != null)
            {
                LobbyRpcListener lobby = this.networkManager.Lobby;
                if (lobby != null)
                {
                    lobby.OnLobbyInfo += new LobbyRpcListener.LobbyInfoHandler(OnLobbyInfoRecieved);
                    lobby.GetLobbyInfo();
                    this.requestedLobbyInfo = true;
                }
            }
        }
    }

    private void OnLobbyInfoRecieved(LobbyLoginInfo pi)
    {
        if (this.networkManager != null)
        {
            LobbyRpcListener lobby = this.networkManager.Lobby;
            if (lobby != null)
                lobby.OnLobbyInfo -= new LobbyRpcListener.LobbyInfoHandler(this.OnLobbyInfoRecieved);
        }
        this.requestedLobbyInfo = false;
        // Measured from the last call to requestLobbyInfo, including a refused one.
        this.botStatistic.LobbyInfoResponceTime = Time.time - this.prevrequestLobbyInfoTime;
        if (this.networkManager != null && this.networkManager.Lobby != null)
        {
            this.networkManager.Lobby.OnLobbyInfo -= new LobbyRpcListener.LobbyInfoHandler(this.OnLobbyInfoRecieved);
            // From now on, enter-game results start the instance connection.
            this.networkManager.Lobby.OnEnterGame += new LobbyRpcListener.EnterGameResultHandler(this.Lobby_OnEnterGame);
        }

        if (this.playerData != null)
            this.playerData.LoginInfo = pi;
        // A bot that already has a name goes straight to person selection by calling
        // personRenameRecieved with error code 0. Otherwise it asks the lobby to rename it to
        // "Bot#" plus its login id and continues when the rename answer arrives.
        if (!string.IsNullOrEmpty(pi.Name))
        {
            this.botName = pi.Name;
            this.personRenameRecieved(0);
        }
        else
        {
            this.botName = "Bot#" + this.playerData.LoginId;
            this.networkManager.Lobby.OnPersonRename += new LobbyRpcListener.PersonRenameHandler(this.personRenameRecieved);
            this.networkManager.Lobby.RenamePersonRequest(this.botName);
        }
    }

    private void Lobby_OnEnterGame(int errorCode, string ip, int port, string ticket, string levelName)
    {
        this.transportManager.StartInstance();
    }

    /// <summary>
    /// Proceeds whatever errorCode is, writing botName into the login info. Relies on
    /// playerData.LoginInfo having been set in OnLobbyInfoRecieved.
    /// </summary>
    private void personRenameRecieved(int errorCode)
    {
        this.networkManager.Lobby.OnPersonRename -= new LobbyRpcListener.PersonRenameHandler(this.personRenameRecieved);
        LobbyLoginInfo loginInfo = this.playerData.LoginInfo;
        loginInfo.Name = this.botName;
        System.Collections.Generic.List<PersonType> allowedTypes = new System.Collections.Generic.List<PersonType>();
        foreach (PersonType key in loginInfo.persons.Keys)
        {
            allowedTypes.Add(key);
        }

        // Random.Next upper bound is exclusive and the lower bound is 0, so any key can be
        // picked. With no keys the indexer throws.
        var index = new System.Random().Next(0, allowedTypes.Count);
        loginInfo.SelectedPersonType = (int)allowedTypes[index];
        // The handler is attached before SelectedPerson is set so that the selection answer is
        // caught.
        this.networkManager.Lobby.OnSelectPerson += new LobbyRpcListener.SelectPersonHandler(this.Lobby_OnSelectPerson);
        this.networkManager.Lobby.SelectedPerson = (PersonType)loginInfo.SelectedPersonType;
    }

    private void Lobby_OnSelectPerson(int personType)
    {
        // Lobby-only bots stop here. Others start group search for gameType, which stays
        // Deathmatch because nothing in this class changes it.
        if (this.onlyLobby)
            return;
        this.searchForGroup(this.gameType);
    }

    private void searchForGroup(GameType type)
    {
        // The AI is initialized before the ready flag is sent.
        this.botAiManager.Init();
        this.networkManager.Lobby.SendSetFriendGroupReadyStatus(true, type);
        this.networkManager.Lobby.OnGroupInfo += new LobbyRpcListener.GroupInfoHandler(this.Lobby_OnGroupInfo);
    }

    /// <summary>
    /// On group info the bot clears its ready status for the same game type and leaves the group.
    /// </summary>
    private void Lobby_OnGroupInfo(SubscribeManager.GroupInfo groupInfo)
    {
        this.networkManager.Lobby.SendSetFriendGroupReadyStatus(false, this.gameType);
        this.networkManager.Lobby.SendLeaveFriendGroup();
    }
}
