/*
 * A TcpConnection variant that treats a completed TCP connect as the finished connection. Connect
 * results queued by the callback are drained on the thread that calls Update. Each completed
 * result for a socket that is still tracked goes straight to OnConnectionEstablished, without the
 * base class's GET X and ping exchange or its timeout checks. A result that did not complete
 * closes its socket and drops it.
 */
using System;
using System.Net.Sockets;

class DispatcherConnection : TcpConnection
{
    public DispatcherConnection(IAppConfig cfg, ILogger logger, ISocketService tcpService) : base (cfg, logger, tcpService)
    {
    }    

    public override void Update()
    {
        if (state == ConnectionState.Connecting)
        {            
            lock (this)
            {
                while (asynchConnectResultQueue.Count > 0)
                {                    
                    var ar = asynchConnectResultQueue.Dequeue();

                    var socket = (ar.AsyncState as System.Net.Sockets.Socket);

                    // Results for sockets already removed from socketList are discarded here, for
                    // example after another socket won or after Close.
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

    protected override void AsyncCallbackFuncMainThread(IAsyncResult ar)
    {
        if (ar.IsCompleted)
        {
            try
            {
                Socket socket = (ar.AsyncState as System.Net.Sockets.Socket);
                socket.Blocking = false;
                OnConnectionEstablished(socket);
            }
            catch (Exception ex)
            {
                if (null != logger)
                    logger.Send("Transport ~ AsyncCallbackFuncMainThread " + ex);
            }
        }
        else
        {
            // A connect that did not complete closes its socket and removes it from the pending
            // list.
            for (int i = 0; i < socketList.Count; i++)
            {
                if (socketList[i].socket == (ar.AsyncState as System.Net.Sockets.Socket))
                {
                    delSocket(i);
                    break;
                }
            }
        }
    }
}
