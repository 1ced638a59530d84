/*
 * Runs the TCP side of the client. One TcpService is shared by all connections: a single
 * dispatcher connection on a lobby server, or separate SA and SIL connections otherwise. One
 * TcpConnectionSetup drives whichever connect was requested last. UpdateConnection must be called
 * regularly; it advances the setup, tries one send, and dispatches every received command. The
 * inherited connection field points at the connection most recently asked to connect and is
 * cleared when that one is disconnected.
 */
using System;
using System.Net;
using System.Linq;

using Jalvivio.Utils.Sockets;

using UnityEngine;

class TcpConnectionManager : ConnectionManager
{

    /// <summary>
    /// Holds the ticket from the last ConnectSil call that supplied a non-empty one.
    /// </summary>
    private string silTicket;

	TcpConnection connectionSa;
	TcpConnection connectionSil;
	TcpConnection connectionDispatcher;
    TcpConnectionSetup connectionSetup;
	
    TcpService tcpService;

    PrefetchSocketPolicyDelegate PrefetchSocketPolicy;

    private SavePriorityPortDelegate SavePriorityPortFunc;

	public TcpConnectionManager(TransportConfiguration config, bool trace, AppConfig cfg, ILogger logger)
        : base(config, trace, cfg, logger)
	{
	}
	
	
	protected override void CreateInternal(TransportConfiguration config, IAppConfig cfg)
    {
        // With no app config nothing is created, so tcpService, the connections and
        // connectionSetup all stay null.
        if (cfg == null)
        {
            return;
        }

        this.tcpService = new TcpService(this.logger);

		// On a lobby server the SA systems are bound to the dispatcher connection and no SIL
		// systems are set up.
		if(cfg.IsLobbyServer)
		{
			connectionDispatcher = new DispatcherConnection(cfg, logger, tcpService);
			InitSystems(config.SASystems, connectionDispatcher);
		}
		else
		{
			connectionSa = new TcpConnection(cfg, logger, tcpService);
        	connectionSil = new TcpConnection(cfg, logger, tcpService);
			InitSystems(config.SASystems, connectionSa);
        	InitSystems(config.SILSystems, connectionSil);
		}

        // All connections share this one setup object, so starting a new connect replaces the
        // callbacks and target of any attempt still in progress.
        connectionSetup = new TcpConnectionSetup();
    }

    public override void UpdateConnection()
    {
        // Order within one tick: base update, connect progress, one send attempt, then draining
        // the receive queue.
        base.UpdateConnection();
        if (connectionSetup != null) { connectionSetup.Update(); }

        this.SendTcpHandling();
        this.ReceiveTcpHandling();
    }

    private void SendTcpHandling()
    {
        if (this.tcpService != null)
        {
            this.tcpService.SendCommandFromQueue();
        }
    } 

    public void setServerDisconnectFunction(callBack input)
    {
        if (this.tcpService != null)
        {
            this.tcpService.serverDisconnect = input;
        }
    } 

    public void ConnectSa(ConnectionDelegate succ_func, ConnectionDelegate err_func, IPEndPoint [] endPoints, PrefetchSocketPolicyDelegate PrefetchSocketPolicy, int priorityPort, bool isWebPlayer, SavePriorityPortDelegate SavePriorityPortFunc)
    {
        // Stored here and reused by ConnectSil and ConnectDispatcher; until ConnectSa has run,
        // those calls pass null delegates.
        this.PrefetchSocketPolicy = PrefetchSocketPolicy;
        this.SavePriorityPortFunc = SavePriorityPortFunc;
		this.connection = this.connectionSa;
        // SA is the only connect that passes true for pingSa.
        if (connectionSetup != null) { connectionSetup.SetData(succ_func, err_func, endPoints, PrefetchSocketPolicy, priorityPort, isWebPlayer, connectionSa, SavePriorityPortFunc, true); connectionSetup.StartConnect(); }

    }
	
    public void ConnectSil(ConnectionDelegate succ_func, ConnectionDelegate err_func, string ticket, IPEndPoint [] endPoints, int priorityPort, bool isWebPlayer)
    {
        if (logger != null)
        {
			logger.Send("Manager.ConnectSil lib, endPoints.Length: "+ endPoints.Length,ErrorLevel.trace);
        }	
        if (!string.IsNullOrEmpty(ticket))
        {
            this.silTicket = ticket;
        }		
        this.connection = connectionSil;
        if (connectionSetup != null) { connectionSetup.SetData(succ_func, err_func, endPoints, PrefetchSocketPolicy, priorityPort, isWebPlayer, connectionSil, SavePriorityPortFunc, false); connectionSetup.StartConnect(); }

    }

    public void ConnectDispatcher(ConnectionDelegate succ_func, ConnectionDelegate err_func, IPEndPoint [] endPoints)
	{
        if (logger != null)
        {
            logger.Send("Manager.ConnectDispatcher lib, endPoints.Length: " + endPoints.Length, ErrorLevel.trace);
        }
        this.connection = connectionDispatcher;
        // The dispatcher always connects with no priority port (-1) and no policy prefetch, so
        // every endpoint is marked ready at once.
        if (connectionSetup != null) { connectionSetup.SetData(succ_func, err_func, endPoints, PrefetchSocketPolicy, -1, false, connectionDispatcher, SavePriorityPortFunc, false); connectionSetup.StartConnect(); }
	}
	
    public void DisconnectSil()
    {
		if(logger != null){
        	logger.Send("Manager DisconnectSil", ErrorLevel.trace);
		}
		// Closing the shared setup cancels any connect attempt in progress, even one for a
		// different connection.
		if(connectionSetup != null){ connectionSetup.Close();}
		if(connectionSil != null){ connectionSil.Close();}
        
		// connection is cleared only when it points at the connection being closed, so another
		// active connection stays in place.
		if(this.connection == this.connectionSil)
		{
			this.connection = null;
		}
		
    }
	
    public void DisconnectSa()
    {
		if(logger != null){
        	logger.Send("Manager DisconnectSa", ErrorLevel.trace);
		}
		if(connectionSetup != null){ connectionSetup.Close();}
		if(connectionSa != null){ connectionSa.Close();}
        
		if(this.connection == this.connectionSa)
		{
			this.connection = null;
		}
		
    }

    public void DisconnectDispatcher()
	{
		if(logger != null){
        	logger.Send("Manager DisconnectDispatcher", ErrorLevel.trace);
		}
		if(connectionSetup != null){ connectionSetup.Close();}
		if(connectionDispatcher != null){ connectionDispatcher.Close();}
		if(this.connection == this.connectionDispatcher)
		{
			this.connection = null;
		}
	}
	
    protected override void ReceiveCommandLoopForConnection(Connection connection)
    {
        try
        {
            if (connection != null)
            {
                connection.ReceiveCommandLoop();
            }
        }
        catch (Exception e)
        {
            // An exception from the receive loop is handled like a server disconnect: the
            // connection is closed and serverDisconnect, if set, is told about it.
            if (logger != null)
            {
                logger.Send("ReceiveCommandLoop catch: " + e.ToString(), ErrorLevel.fatal);
            }
            connection.Close();
            if (this.tcpService.serverDisconnect != null)
            {
                this.tcpService.serverDisconnect(connection);
            }
        }
    }
	
    public void ReceiveTcpHandling()
    {
        
        while (true)
        {
            // Drains every queued command before returning; each one is dispatched and then
            // released back to its pool, so handlers must not keep it after Dispatch returns.
            if (this.tcpService.ReceiveQueue.Count <= 0) { break; }
            ISocketCommand command = this.tcpService.ReceiveQueue.Dequeue();

            if (command == null) { break; }

            Dispatch(command);
            command.Release();

        }
    }

    /// <summary>
    /// SystemBase.Send pushes outgoing commands onto this service.
    /// </summary>
    public override ISocketService Service
    {
        get
        {
            return this.tcpService;
        }
    }
}
