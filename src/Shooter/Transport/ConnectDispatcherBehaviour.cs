/*
 * Runs a small state machine that keeps one lobby-to-dispatcher TCP connection up. Start hooks the
 * auth system's answer event and replaces the transport's server-disconnect handler, then Connect
 * resolves the configured address and asks the TCP manager to connect. OnConnected sends the auth
 * request, and OnGetAuthReceived sends the node parameters and marks the state Ready. Update,
 * called repeatedly, is the only place that leaves WaitRetry or times out Connecting and
 * Authorising, measured from stateTime against Time.time. Dispose undoes Start's hooks and drops
 * the connection.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using Jalvivio.Utils.Sockets;
using Shooter.Transport.Protocol;
using UnityEngine;

namespace Shooter.Transport
{
    /// <summary>
    /// Keeps the lobby connected to the dispatcher named by &lt;dispatcher ip port key&gt;: connects,
    /// authorises with the key as a lobby node, then reports the lobby's address, capacity and
    /// version. A failed, lost or stalled connection is tried again after a pause.
    /// </summary>
    class ConnectDispatcherBehaviour : ITransportBehaviour
    {
        /// <summary>
        /// Seconds spent in WaitRetry before Update calls Connect again.
        /// </summary>
        private const float RetryDelay = 5f;
        /// <summary>
        /// Seconds allowed in Connecting, and again in Authorising, because SetState restarts the
        /// clock between them. Past this limit Update drops the connection and waits to retry.
        /// </summary>
        private const float ConnectTimeout = 30f;

        private enum State
        {
            Idle,
            Connecting,
            Authorising,
            Ready,
            WaitRetry
        }

        private readonly ILogger logger;
        private readonly AppConfig cfg;
        private readonly TransportManager transportManager;
        /// <summary>
        /// The manager actually used: the one passed to Create, or the constructor's
        /// transportManager when Create got null. Start dereferences it, so Create must run before
        /// Start.
        /// </summary>
        private TransportManager manager;
        private SystemAuthServer system;
        private State state = State.Idle;
        /// <summary>
        /// Time.time at the last SetState; both timeouts in Update are measured from it.
        /// </summary>
        private float stateTime;

        public ConnectDispatcherBehaviour(ILogger logger, AppConfig cfg, TransportManager transportManager)
        {
            this.logger = logger;
            this.cfg = cfg;
            this.transportManager = transportManager;
        }

        public TransportBehaviourType Type
        {
            get { return TransportBehaviourType.ConnectDispatcher; }
        }

        public void Create(TransportManager manager)
        {
            this.manager = manager ?? transportManager;
        }

        public void Start()
        {
            TcpConnectionManager tcp = manager.TcpManager;
            // system is null when the TCP manager has no SystemAuthServer. Connecting still goes
            // ahead, but OnConnected then stops without authorising, and only the ConnectTimeout
            // moves the state on to a retry.
            system = tcp.GetSystem<SystemAuthServer>();
            if (system != null)
            {
                system.GetAuthReceived += OnGetAuthReceived;
            }
            // This replaces the manager's own disconnect handler. OnServerDisconnect forwards to
            // that handler first, and Dispose puts it back.
            tcp.setServerDisconnectFunction(OnServerDisconnect);
            Connect();
        }

        public bool Update()
        {
            // Example: a connect error at Time.time 100 sets WaitRetry with stateTime 100, and the
            // first Update at or after 105 reconnects. Update always returns true.
            if (state == State.WaitRetry && Time.time - stateTime >= RetryDelay)
            {
                Connect();
            }
            else if ((state == State.Connecting || state == State.Authorising) && Time.time - stateTime >= ConnectTimeout)
            {
                Log("Dispatcher did not answer in time", ErrorLevel.warning);
                manager.TcpManager.DisconnectDispatcher();
                SetState(State.WaitRetry);
            }
            return true;
        }

        public void Dispose()
        {
            if (system != null)
            {
                system.GetAuthReceived -= OnGetAuthReceived;
            }
            if (manager != null && manager.TcpManager != null)
            {
                // Restores the handler that Start replaced before dropping the connection.
                manager.TcpManager.setServerDisconnectFunction(manager.OnServerDisconnect);
                manager.TcpManager.DisconnectDispatcher();
            }
            state = State.Idle;
        }

        private void Connect()
        {
            IPEndPoint[] endPoints = GetEndPoints();
            // An address that can't be resolved does not throw. It goes to WaitRetry, so
            // resolution is tried again every RetryDelay seconds.
            if (endPoints.Length == 0)
            {
                Log("Dispatcher address " + cfg.DispatcherIP + " can't be resolved", ErrorLevel.error);
                SetState(State.WaitRetry);
                return;
            }
            // The state is set before the call. If a callback such as OnConnectError ran inside
            // ConnectDispatcher, setting it afterwards would overwrite that callback's state.
            SetState(State.Connecting);
            Log(string.Format("Connecting to dispatcher {0}:{1}", cfg.DispatcherIP, cfg.DispatcherPort), ErrorLevel.info);
            manager.TcpManager.ConnectDispatcher(OnConnected, OnConnectError, endPoints);
        }

        private IPEndPoint[] GetEndPoints()
        {
            IPAddress address;
            // A literal IP gives one end point without DNS. A host name gives every IPv4 address
            // it resolves to, dropping IPv6 results. A lookup failure is logged and yields an
            // empty array, which Connect treats like an unresolvable address, as it does a name
            // with only IPv6 addresses.
            if (IPAddress.TryParse(cfg.DispatcherIP, out address))
            {
                return new[] { new IPEndPoint(address, cfg.DispatcherPort) };
            }
            try
            {
                return Dns.GetHostAddresses(cfg.DispatcherIP)
                    .Where(a => a.AddressFamily == AddressFamily.InterNetwork)
                    .Select(a => new IPEndPoint(a, cfg.DispatcherPort))
                    .ToArray();
            }
            catch (Exception ex)
            {
                Log("Dispatcher address: " + ex.Message, ErrorLevel.error);
                return new IPEndPoint[0];
            }
        }

        private void OnConnected()
        {
            if (system == null)
            {
                Log("No account system to authorise with", ErrorLevel.error);
                return;
            }
            SetState(State.Authorising);
            system.GetAuth(cfg.DispatcherKey, (int)NodeType.Lobby);
        }

        private void OnConnectError()
        {
            // This acts only while Connecting. An error reported after a timeout has already moved
            // to WaitRetry is neither logged again nor allowed to restart the retry clock.
            if (state == State.Connecting)
            {
                Log("Connection with dispatcher failed", ErrorLevel.warning);
                SetState(State.WaitRetry);
            }
        }

        private void OnServerDisconnect(object data)
        {
            // The manager's own handling always runs first. A drop while Ready, Connecting or
            // Authorising leads to a retry; a drop while Idle or already waiting leaves the state
            // and its clock alone.
            manager.OnServerDisconnect(data);
            if (state != State.Idle && state != State.WaitRetry)
            {
                Log("Connection with dispatcher lost", ErrorLevel.warning);
                SetState(State.WaitRetry);
            }
        }

        private void OnGetAuthReceived(ISocketCommand command)
        {
            SystemAuthServer.GetAuthData data = SystemAuthServer.ParseGetAuth(command);
            // Any non-success code drops the link and retries after RetryDelay, so a refused key
            // is retried every few seconds.
            if (data.errorCode != (int)Errors.Success)
            {
                Log("Dispatcher refused the lobby, error " + data.errorCode, ErrorLevel.error);
                manager.TcpManager.DisconnectDispatcher();
                SetState(State.WaitRetry);
                return;
            }
            // The online count is taken only at registration: logins with a non-null entry and
            // bOnline set.
            int online = LoginCollections.GetLogins().Values.Count(l => l != null && l.bOnline);
            system.GetNodeParams(cfg.LobbyMaxConnections, online, cfg.LobbySelfUdpIP, cfg.LobbySelfUdpPort, cfg.Version);
            SetState(State.Ready);
            Log("Lobby is registered on dispatcher", ErrorLevel.info);
        }

        private void SetState(State newState)
        {
            // Every transition except Dispose's reset goes through here, so stateTime always marks
            // the start of the current state.
            state = newState;
            stateTime = Time.time;
        }

        private void Log(string message, ErrorLevel level)
        {
            if (logger != null)
            {
                logger.Send(message, level);
            }
        }
    }
}
