/*
 * Connection manager for the SIL systems over UDP. CreateInternal builds one UdpService and a
 * UdpConnection that share it, and registers the SIL systems on that connection. Each
 * UpdateConnection does the base work, sends queued outgoing commands, then drains the receive
 * queue.
 */
using System;
using System.Net;
using Jalvivio.Utils.Sockets;


/// <summary>
/// Менженер для UDP-соединения с игровым сервером
/// </summary>
class UdpConnectionManager : ConnectionManager
{
    /// <summary>
    /// Сервис для работы с UDP
    /// </summary>
    private UdpService udpService;

    public UdpConnectionManager(TransportConfiguration config, bool trace, AppConfig cfg, ILogger logger)
        : base(config, trace, cfg, logger)
    {
    }

    protected override void CreateInternal(TransportConfiguration config, IAppConfig cfg)
    {
        udpService = new UdpService(logger);
        connection = new UdpConnection(logger, udpService);
        InitSystems(config.SILSystems, connection, true);
    }

    protected override void ReceiveCommandLoopForConnection(Connection connection)
    {
        // Receive errors are logged as fatal and the connection is closed instead of the exception
        // reaching the caller.
        try
        {
            connection.ReceiveCommandLoop();
        }
        catch (Exception ex)
        {
            if (logger != null)
            {
                logger.Send("ReceiveCommandLoop catch: " + ex.ToString(), ErrorLevel.fatal);
            }
            connection.Close(); 
        }
    }

    private void SendUdpHandling()
    {
        if (udpService != null)
        {
            udpService.SendCommandFromQueue();
        }
    }

    public override void UpdateConnection()
    {
        base.UpdateConnection();

        SendUdpHandling();
        ReceiveUdpHandling();
    }

    public override ISocketService Service
    {
        get
        {
            return udpService;
        }
    }

    /// <summary>
    /// Создает слушателя сервера
    /// </summary>
    /// <param name="endPoint"></param>
    public void CreateListener(IPEndPoint endPoint)
    {
        if (udpService != null)
        {
            udpService.To = endPoint;
        }

        // When the connection is not a UdpConnection, only the service destination is set.
        var connect = connection as UdpConnection;
        if (connect != null)
        {
            connect.From = endPoint;
        }
    }

    /// <summary>
    /// Выполняет обработку полученных команд с сервера
    /// </summary>
    public void ReceiveUdpHandling()
    {
        while (true)
        {
            if (udpService.ReceiveQueue.Count <= 0)
                break;

            var command = udpService.ReceiveQueue.Dequeue();
            // A null entry is removed and ends this tick's draining; the rest wait for the next
            // UpdateConnection.
            if (command == null)
                break;

            Dispatch(command);
            // The command is released right after Dispatch returns, so handlers must not keep a
            // reference to it.
            command.Release();
        }
    }
}
