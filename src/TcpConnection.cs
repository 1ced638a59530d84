/*
 * Opens a TCP connection by racing one or more candidate endpoints, then reads incoming data from
 * the winner. InitConnect resets state and starts the first connect, and AddHostToConnect starts
 * more. Each socket's BeginConnect callback only queues its result under lock(this). Update,
 * called repeatedly while the state is Connecting, drains that queue and moves each tracked socket
 * through three timed phases: connect, a GET X request awaiting a reply, and a ping command
 * awaiting its answer. A socket that passes the ping check becomes listener, the others are closed
 * and succ_func runs; if every candidate is dropped, the state becomes Failed and err_func runs.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections;

using Jalvivio.Utils.Sockets;

class TcpConnection : Connection
{
    protected enum ConnectionState
    {
        Closed,
        Connecting,
        Success,
        Failed,
    }

    protected ConnectionState state = ConnectionState.Closed;

    protected List<TcpSocket> socketList = new List<TcpSocket>();

    public int port = -1;

    /// <summary>
    /// Filled from socket callback threads and drained in Update; both sides lock on this object.
    /// </summary>
    public Queue<System.IAsyncResult> asynchConnectResultQueue = new Queue<System.IAsyncResult>();

    protected ILogger logger;

    /// <summary>
    /// Chooses which command checkReceiveGetX sends and is passed to ReceivePing; InitConnect sets
    /// it for each attempt.
    /// </summary>
    bool pingSa = true;

    protected ConnectionDelegate succ_func;
    protected ConnectionDelegate err_func;

    /// <summary>
    /// Connect timeout in milliseconds; it stays 0 when no config is given, so a connect is then
    /// dropped once a millisecond has passed.
    /// </summary>
    int connectMaxTime;
    /// <summary>
    /// Count of consecutive receives that found no data and the longest gap between them; both
    /// reset when data arrives and after 500 empty reads.
    /// </summary>
    int uselessAttemptCount = 0;
    long maxAttemptInterval = 0;

    const int getXMaxTime = 10 * 1000;
    const int pingXMaxTime = 3 * 1000;
    DateTime lastReadAttemptTime;

    /// <summary>
    /// Set when a socket is accepted and cleared before serverDisconnect is raised, so the
    /// disconnect is reported once.
    /// </summary>
    bool connectionWasSetup = false;
    TcpService service;
    
    public TcpConnection(IAppConfig cfg, ILogger logger, ISocketService tcpService)
    {
        this.logger = logger;
        // Stays null when tcpService is not a TcpService, which turns off the disconnect
        // notification and gives the parser a null service.
        service = tcpService as TcpService;
        if (cfg != null)
        {
            connectMaxTime = cfg.ConnectionTimeout;
        }
    }

    public bool IsOnline
    {
        get
        {
            if (listener == null)
            {
                return false;
            }

            return listener.Connected;
        }
    }

    public override void Update()
    {
        if (state == ConnectionState.Connecting)
        {
            // Runs first, so when the timeout checks below empty the list, the failure is reported
            // on the next Update; the state then leaves Connecting, so err_func fires once.
            checkEmptySocketList();
            checkReceiveGetX();
            checkReceivePing();

            checkAttempConnectTimeouts();
            checkGetXTimeouts();
            checkPingTimeouts();

            // Only results for sockets still in socketList are processed; a socket dropped by a
            // timeout above has its late result ignored.
            lock (this)
            {
                while (asynchConnectResultQueue.Count > 0)
                {                    
                    var ar = asynchConnectResultQueue.Dequeue();

                    var socket = (ar.AsyncState as System.Net.Sockets.Socket);

                    bool find = false;
                    for (int i = 0; i < socketList.Count; i++)
                    {
                        if (socketList[i].socket == socket)
                        {
                            find = true;
                            break;
                        }
                    }

                    if (find)
                    {
                        AsyncCallbackFuncMainThread(ar);
                    }                    
                }
            }
        }              
    }

    public void checkAttempConnectTimeouts()
    {
		for (int i = 0; i < socketList.Count; ++i)
        {
            if (socketList[i].AttemptConnect == false)
                continue;

			// Elapsed milliseconds since the connect started. Example: 5,000,000 ticks ago gives
			// 500 ms, which drops the socket only if connectMaxTime is below 500.
			long diff = (DateTime.Now.Ticks - socketList[i].AttemptConnectStartTime.Ticks) / TimeSpan.TicksPerMillisecond ; 
            if (diff > connectMaxTime)
            {                
                delSocket(i);
                // Steps back because RemoveAt shifted the next socket into this slot.
                --i;
            }
        }
    }

    public void checkGetXTimeouts()
    {
		for (int i = 0; i < socketList.Count; ++i)
        {
            if (socketList[i].AttemptGetX == false)
                continue;

			long diff = (DateTime.Now.Ticks - socketList[i].AttemptGetXStartTime.Ticks) / TimeSpan.TicksPerMillisecond ; 
            if (diff > getXMaxTime)
            {
                delSocket(i);
                --i;
            }
        }     
    }

    public void checkPingTimeouts()
    {
		for (int i = 0; i < socketList.Count; ++i)
        {
            if (socketList[i].AttemptPing == false)
                continue;

			long diff = (DateTime.Now.Ticks - socketList[i].AttemptPingStartTime.Ticks) / TimeSpan.TicksPerMillisecond ; 
            if (diff > pingXMaxTime)
            {                
                delSocket(i);
                --i;
            }
        }
    }

    public void delSocket(int index)
    {
        // Closes the socket as well as forgetting it, so Update ignores any later callback result
        // for it.
        socketList[index].socket.Close();
        socketList.RemoveAt(index);  
    }

    public void checkEmptySocketList()
    {
        if (socketList.Count == 0)
        {
            // An empty list while Connecting means every candidate was dropped or none was
            // started.
            state = ConnectionState.Failed;
            if (err_func != null)
            {
                err_func();
            }
        }
    }

    public void checkReceiveGetX()
    {
		for (int i = 0; i < socketList.Count; ++i)
		{
            // Once the GET X reply arrives, sends the ping command and starts the ping timer for
            // this socket.
            if (socketList[i].AttemptGetX && socketList[i].ReceiveGetX())
            {
                if (pingSa)
                {    
                    // With pingSa the command is AC/CP with one integer parameter, otherwise IG/CP
                    // with two; the ticket is cleared in both cases.
                    ISocketCommand command = ServerCommandPool.Instance.GetTcpCommand("AC", "CP", logger);
                    command.Ticket = string.Empty;
					command.AddParameter(0);
                    byte[] send = Encoding.UTF8.GetBytes(command.ToNetStringMessage());
                    socketList[i].socket.Send(send);
                }
                else
                {
                    ISocketCommand command = ServerCommandPool.Instance.GetTcpCommand("IG", "CP", logger);
                    command.Ticket = string.Empty;
					command.AddParameter(0);
                    command.AddParameter(0);
                    byte[] send = Encoding.UTF8.GetBytes(command.ToNetStringMessage());
                    socketList[i].socket.Send(send);
                }

                socketList[i].AttemptGetX = false;
                socketList[i].AttemptPing = true;
                socketList[i].AttemptPingStartTime = System.DateTime.Now;                
            }
		}
    }
    
    public void checkReceivePing()
    {
        Socket successSocket = null;

        for (int i = 0; i < socketList.Count; ++i)
        {
            // If several sockets pass in the same call, the last one in the list wins; a null
            // result makes OnConnectionEstablished do nothing.
            if (socketList[i].AttemptPing && socketList[i].ReceivePing(pingSa))
            {
                successSocket = socketList[i].socket;
            }
        }
        OnConnectionEstablished(successSocket);
    }

    protected void OnConnectionEstablished(Socket successSocket)
    {
        // Ignored when a listener is already connected, so only the first winner is accepted.
        if ((successSocket != null) && (!IsOnline))
        {
            AcceptSocket(successSocket);

            for (int i = 0; i < socketList.Count; ++i)
            {
                if (socketList[i].socket != successSocket)
                {
                    socketList[i].socket.Close();
                }
                else
                {
                    // Records the winning endpoint's port before the list is cleared.
                    port = socketList[i].ipEndPoint.Port;
                }

            }

            socketList.Clear();

            state = ConnectionState.Success;
            if (succ_func != null)
            {
                succ_func();
            }
        }
    }

    public void InitConnect(ConnectionDelegate succ_func, ConnectionDelegate err_func, IPEndPoint ipEndPoint, bool pingSa)
    {
        this.succ_func = succ_func;
        this.err_func = err_func;

        this.pingSa = pingSa;

        this.listener = null;

        socketList.Clear();
        state = ConnectionState.Connecting;

        lock (this)
        {
            // Clearing under the lock discards results from earlier attempts that callback threads
            // may still be queuing.
            asynchConnectResultQueue.Clear();
        }

        if (IsOnline)
        {
            if (logger != null)
                logger.Send("Ошибка соединения №1", ErrorLevel.fatal);
            return;
        }

        AddHostToConnect(ipEndPoint);
    }

    public void AddHostToConnect(IPEndPoint ipEndPoint)
    {
        if (IsOnline)
        {
            if (logger != null)
                logger.Send("Ошибка соединения №2", ErrorLevel.fatal);
            return;
        }

        onConnectionSocket(ipEndPoint);
    }

    public int waitSocketsCount()
    {
        return socketList.Count;
    }

    private void onConnectionSocket(IPEndPoint ipEndPoint)
    {       
        try
        {
			Socket server = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        
            // Keep-alive is enabled and Nagle's algorithm disabled, so small commands are sent
            // without delay.
            server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            server.NoDelay = true;

            TcpSocket tcpSocket = new TcpSocket(server, ipEndPoint, logger);
            tcpSocket.AttemptConnect = true;
            tcpSocket.AttemptConnectStartTime = System.DateTime.Now;
            // Tracked before BeginConnect so its result, when Update drains it, matches an entry.
            socketList.Add(tcpSocket);
                       
            server.BeginConnect(ipEndPoint.Address, ipEndPoint.Port, new AsyncCallback(AsyncCallbackFunc), server);
        }
        catch(Exception ex)
        {         
            if (logger != null)
                logger.Send("onConnectionSocket(IPEndPoint ipEndPoint) " + ex, ErrorLevel.fatal);
        }
    }

    void AsyncCallbackFunc(System.IAsyncResult ar)
    {
        lock (this)
        {
            // Runs on a socket callback thread, so it only queues the result; the work happens in
            // AsyncCallbackFuncMainThread, called from Update.
            asynchConnectResultQueue.Enqueue(ar);
        }
    }

    virtual protected void AsyncCallbackFuncMainThread(System.IAsyncResult ar)
    {        
        if (ar.IsCompleted)
        {
            try
            {	
	            Socket tcpconnection = (ar.AsyncState as System.Net.Sockets.Socket);
	            tcpconnection.Blocking = false;
	            // The socket is made non-blocking and sent this request, and its TcpSocket then
	            // waits for a reply within getXMaxTime.
	            byte[] heartbeat = System.Text.Encoding.UTF8.GetBytes("GET X HTTP/1.0\n\n");
	            tcpconnection.Send(heartbeat);

	            for (int i = 0; i < socketList.Count; ++i)
	            {
	                if (socketList[i].socket == tcpconnection)
	                {
	                    socketList[i].AttemptConnect = false;
	                    socketList[i].AttemptGetX = true;
                        socketList[i].AttemptGetXStartTime = System.DateTime.Now;
	                    break;
	                }
	            }
            }
            catch(Exception ex)
            {
                if (logger != null)
                    logger.Send("Transport ~ AsyncCallbackFuncMainThread "  + ex);
            }
        }
        else
		{
            for (int i = 0; i < socketList.Count; ++i)
            {
                if (socketList[i].socket == (ar.AsyncState as System.Net.Sockets.Socket))
                {
                    delSocket(i);
                    break;
                }
            }
        }
    }


    public override void Close()
    {
        if (state == ConnectionState.Connecting)
        {
            // Pending candidate sockets are closed only while connecting; a connected listener is
            // closed below.
            for (int i = 0; i < socketList.Count; ++i)
            {
                socketList[i].socket.Close();
            }

            socketList.Clear();

            state = ConnectionState.Closed;
        }

        if (listener != null && listener.Connected)
        {
            listener.Close();
        }

        if (logger != null)
            logger.Send("Вызов функции TCPConnection.Close()");
        this.listener = null;
    }

    private void AcceptSocket(Socket socket)
    {
        this.listener         = socket;
        this.listener.Blocking = false;
        this.connectionWasSetup = true;
    }

    public override void ReceiveCommandLoop()
    {
        if (listener == null)
        {       
            return;
        }

        if (!listener.Connected)
        {
            if (logger != null)
                logger.Send("Socket not connected!");

            if (connectionWasSetup)
            {
                connectionWasSetup = false;
                Close();
                if (service != null && service.serverDisconnect != null)
                    service.serverDisconnect(this);
            }

            return;
        }
        SocketError socketErr = SocketError.Success;
        // Reads append after the bytes already buffered, limited to the free space left.
        int maxReceiveBufferSize = _buffer.Length - _length;
        int receiveCount = 0;
        try
        {
            receiveCount = listener.Receive(_buffer, _length, maxReceiveBufferSize, SocketFlags.None, out socketErr);

            // On a non-blocking socket with no data waiting, this Receive overload returns 0 with
            // a non-success SocketError instead of throwing.
            if (receiveCount <= 0)
            {
                // Zero bytes with no error and free buffer space means the server closed the connection.
                if (receiveCount == 0 && socketErr == SocketError.Success && maxReceiveBufferSize > 0)
                {
                    bool wasSetup = connectionWasSetup;
                    connectionWasSetup = false;
                    Close();
                    if (wasSetup && service != null && service.serverDisconnect != null)
                        service.serverDisconnect(this);
                    return;
                }

                // Otherwise the read found no data: the count of such reads grows, both counters
                // restart after 500 in a row, and nothing is parsed this time.
                DateTime now = DateTime.Now;
                if(uselessAttemptCount >= 1)
                {// Record maximum interval between attempts
                    long diff = (now.Ticks - lastReadAttemptTime.Ticks) / TimeSpan.TicksPerMillisecond;
                    if(diff > maxAttemptInterval)
                    {
                        maxAttemptInterval = diff;
                    }
                }
                lastReadAttemptTime = now;
                ++uselessAttemptCount;

                if(uselessAttemptCount == 500)
                {
                    uselessAttemptCount = 0;
                    maxAttemptInterval = 0;
                }
                return;
            }
            else if (socketErr != SocketError.Success)
            {
                if (logger != null)
                    logger.Send("RawSocket.Receive Error: " + socketErr.ToString(), ErrorLevel.fatal);
            }

            _length += receiveCount;
        }
        catch (Exception ex)
        {
            if (logger != null)
                logger.Send("RawSocket.Receive Exception " + ex, ErrorLevel.fatal);
        }

        // Reached after data or after an exception; both reset the empty-read counters and still
        // parse whatever the buffer holds.
        uselessAttemptCount = 0;
        maxAttemptInterval = 0;

        // The parser's static fields are set right before each call so it works on this
        // connection's buffer; _length is passed by ref so the parser can change how many buffered
        // bytes remain.
        TcpReceiveBufferParser._buffer = _buffer;
        TcpReceiveBufferParser.connection = this;
        TcpReceiveBufferParser.parseBuffer(ref _length, logger, service);
    }
}
