using System;
using System.Collections.Generic;

using Jalvivio.Client.Utils.Transport;
using Jalvivio.Utils.Sockets;

/// <summary>
/// Base of the TCP and UDP managers: makes the protocol systems named in the configuration, binds
/// each to its connection, drives the connections every frame and hands every received command to
/// the system whose code it carries.
/// </summary>
abstract class ConnectionManager
{
    public delegate void callBack(object data);

    protected ILogger logger;
    protected bool trace;
    /// <summary>
    /// The connection of the last connect call.
    /// </summary>
    protected Connection connection;

    private readonly Dictionary<string, SystemBase> systems = new Dictionary<string, SystemBase>();
    private readonly List<Connection> connections = new List<Connection>();

    public ConnectionManager(TransportConfiguration config, bool trace, AppConfig cfg, ILogger logger)
    {
        this.logger = logger;
        this.trace = trace;
        CreateInternal(config, cfg);
    }

    protected abstract void CreateInternal(TransportConfiguration config, IAppConfig cfg);

    protected abstract void ReceiveCommandLoopForConnection(Connection connection);

    public abstract ISocketService Service { get; }

    /// <summary>
    /// Makes one system per configuration entry of the given kind (TCP or UDP) and binds it to
    /// connection; a later entry with the same code replaces the earlier one.
    /// </summary>
    protected void InitSystems(List<SystemConfiguration> configurations, Connection connection, bool udp = false)
    {
        if (connection != null && !connections.Contains(connection))
        {
            connections.Add(connection);
        }
        if (configurations == null)
        {
            return;
        }
        for (int i = 0; i < configurations.Count; i++)
        {
            SystemConfiguration sc = configurations[i];
            if (sc == null || sc.Udp != udp)
            {
                continue;
            }
            Type type = sc.SystemType;
            if (type == null)
            {
                if (logger != null)
                {
                    logger.Send("Transport ~ unknown system type " + sc.Type, ErrorLevel.error);
                }
                continue;
            }
            SystemBase system = (SystemBase)Activator.CreateInstance(type);
            system.Connection = connection;
            system.ConnectionManager = this;
            system.Logger = logger;
            systems[sc.Code] = system;
        }
    }

    public T GetSystem<T>() where T : SystemBase
    {
        foreach (SystemBase system in systems.Values)
        {
            T found = system as T;
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// Reads what has arrived on every connection.
    /// </summary>
    public void ReceiveCommandLoop()
    {
        for (int i = 0; i < connections.Count; i++)
        {
            ReceiveCommandLoopForConnection(connections[i]);
        }
    }

    /// <summary>
    /// Advances every connection (connect attempts and handshakes).
    /// </summary>
    public virtual void UpdateConnection()
    {
        for (int i = 0; i < connections.Count; i++)
        {
            connections[i].Update();
        }
    }

    /// <summary>
    /// Hands the command to the system named by its code; a command for no known system is logged
    /// and dropped.
    /// </summary>
    protected void Dispatch(ISocketCommand command)
    {
        SystemBase system;
        if (command.System != null && systems.TryGetValue(command.System, out system))
        {
            system.Dispatch(command, logger);
        }
        else if (logger != null)
        {
            logger.Send("Transport ~ command for unknown system " + command.System + command.Command, ErrorLevel.warning);
        }
    }
}
