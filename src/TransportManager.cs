/*
 * Owns the TCP connection manager and runs at most one active transport behaviour plus one pending
 * behaviour. Update promotes the pending behaviour when none is running, pumps TCP receiving and
 * connection upkeep, then ticks the current behaviour and disposes it once it returns false.
 * AcceptState turns connection-state notices into log lines and the four connect/disconnect
 * events. Disconnect closes both server links, and Dispose releases both behaviours before the
 * base cleanup.
 */
using System;

/// <summary>
/// Addresses, ports and system lists for building the connection managers. The default
/// CreateServices fills only SASystems and SILSystems, leaving the addresses null, the ports 0 and
/// SuperVisorSystems null.
/// </summary>
class TransportConfiguration
{
    public string AuthServerAddress { get; set; }

    public int AuthServerPort { get; set; }

    public string SuperVisorServerAddress { get; set; }

    public int SuperVisorServerPort { get; set; }

    public System.Collections.Generic.List<SystemConfiguration> SuperVisorSystems { get; set; }

    public System.Collections.Generic.List<SystemConfiguration> SASystems { get; set; }

    public System.Collections.Generic.List<SystemConfiguration> SILSystems { get; set; }
}

/// <summary>
/// Менеджер сетевого взаимодействия
/// </summary>
class TransportManager : IGameManager
{
    /// <summary>
    /// Менеджер tcp-соединения
    /// </summary>
    private TcpConnectionManager tcpConnectionManager;

    /// <summary>
    /// Текущее поведение
    /// </summary>
    private ITransportBehaviour currBehaviour;

    /// <summary>
    /// Следующее поведение
    /// </summary>
    private ITransportBehaviour nextBehaviour;

    /// <summary>
    /// Текущее состояния менеджера сетевого взаимодействия
    /// </summary>
    private TransportState lastState;

    public TransportManager(ILogger logger, AppConfig cfg)
        : base(logger)
    {
        bool trace = false;

        // CreateServices is virtual and is called from the constructor, so a derived override runs
        // before the derived constructor body has executed.
        var configuration = CreateServices();
        tcpConnectionManager = new TcpConnectionManager(configuration, trace, cfg, logger);
        // The registered callback has an empty body, so server disconnect notices take no action
        // here.
        tcpConnectionManager.setServerDisconnectFunction(this.OnServerDisconnect);
    }

    public event EventHandler OnConnectedToSa;

    public event EventHandler OnConnectedToSil;

    public event EventHandler OnDisconnectedFromSa;

    public event EventHandler OnDisconnectedFromSil;

    /// <summary>
    /// Сохранение некоторого поведения
    /// </summary>
    /// <param name="beh">Поведение для сохранения</param>
    public void SetBehaviour(ITransportBehaviour beh)
    {
        // Any ping behaviour, pending or running, is disposed first, so a new behaviour always
        // replaces a ping. Create runs now, but Start waits until Update finds the current slot
        // empty.
        StopBehaviour(TransportBehaviourType.Ping);

        nextBehaviour = beh;
        if (nextBehaviour != null)
        {
            nextBehaviour.Create(this);   
        }
    }

    /// <summary>
    /// Тик менеджера сетевого взаимодействия
    /// </summary>
    public override void Update()
    {
        // Promotion happens only when no behaviour is running; otherwise the pending one waits for
        // the current one to finish.
        if (currBehaviour == null && nextBehaviour != null)
        {
            currBehaviour = nextBehaviour;
            currBehaviour.Start();
            nextBehaviour = null;
        }

        // Incoming commands are processed before the current behaviour's Update in the same tick.
        UpdateTcpConnection();

        if (currBehaviour != null)
        {
            var res = currBehaviour.Update();
            
            // Returning false ends the behaviour; a pending behaviour can then be promoted on the
            // next tick.
            if (!res)
            {
                currBehaviour.Dispose();
                currBehaviour = null;
            }
        }
    }

    protected void UpdateTcpConnection()
    {
        if (tcpConnectionManager != null)
        {
            tcpConnectionManager.ReceiveCommandLoop();
            tcpConnectionManager.UpdateConnection();
        }
    }

    /// <summary>
    /// Изменяет текущее состояние менеджера сетевого взаимодействия
    /// </summary>
    /// <param name="state">На какое состояние заменить</param>
    public void AcceptState(TransportState state)
    {
        switch (state)
        {
            case TransportState.ConnectionWithSaEstablished:
                if (Logger != null)
                {
                    Logger.Send("Connection with Lobby Server established");
                }
                if (OnConnectedToSa != null)
                {
                    OnConnectedToSa.Invoke(this, EventArgs.Empty);
                }
                break;
            case TransportState.ConnectionWithSilEstablished:
                if (Logger != null)
                {
                    Logger.Send("Connection with Instance Server established");
                }
                if (OnConnectedToSil != null)
                {
                    OnConnectedToSil.Invoke(this, EventArgs.Empty);
                }
                break;
            case TransportState.ConnectionWithSaLost:
                if (Logger != null)
                {
                    Logger.Send("Connection with Lobby Server lost");
                }
                if (OnDisconnectedFromSa != null)
                {
                    OnDisconnectedFromSa.Invoke(this, EventArgs.Empty);
                }
                break;
            case TransportState.ConnectionWithSilLost:
                if (Logger != null)
                {
                    Logger.Send("Connection with Instance Server lost");
                }
                if (OnDisconnectedFromSil != null)
                {
                    OnDisconnectedFromSil.Invoke(this, EventArgs.Empty);
                }
                break;
        }

        // Every state is recorded, including states the switch ignores, which produce no log line
        // or event.
        lastState = state;
    }

    public void OnServerDisconnect(object data)
    {
    }

    /// <summary>
    /// Возвращает менеджер tcp-соединения
    /// </summary>
    public TcpConnectionManager TcpManager
    {
        get
        {
            return tcpConnectionManager;
        }
    }

    /// <summary>
    /// Выполняет разрыв соединения
    /// </summary>
    public void Disconnect()
    {
        if (tcpConnectionManager != null)
        {
            if (Logger != null)
            {
                Logger.Send("Transport ~ Manager.Disconnect()", ErrorLevel.debug);
            }
            // Both links are closed regardless of which one is connected.
            tcpConnectionManager.DisconnectSa();
            tcpConnectionManager.DisconnectSil();
        }
    }

    /// <summary>
    /// Создает конфигурацию сетевого взаимодействия
    /// </summary>
    protected virtual TransportConfiguration CreateServices()
    {
        return new TransportConfiguration()
        {
            SASystems = new System.Collections.Generic.List<SystemConfiguration>(),
            SILSystems = new System.Collections.Generic.List<SystemConfiguration>()
        };
    }

    public override void Dispose()
    {
        if (nextBehaviour != null)
        {
            nextBehaviour.Dispose();
            nextBehaviour = null;
        }

        if (currBehaviour != null)
        {
            currBehaviour.Dispose();
            currBehaviour = null;
        }

        base.Dispose();
    }

    /// <summary>
    /// Checks the pending and current slots independently, so both are disposed when both match the
    /// type.
    /// </summary>
    public void StopBehaviour(TransportBehaviourType type)
    {
        if (nextBehaviour != null && nextBehaviour.Type == type)
        {
            nextBehaviour.Dispose();
            nextBehaviour = null;
        }

        if (currBehaviour != null && currBehaviour.Type == type)
        {
            currBehaviour.Dispose();
            currBehaviour = null;
        }
    }
}
