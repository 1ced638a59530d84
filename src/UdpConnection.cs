/*
 * Handles the UDP side of a Connection. It creates an IPv4 datagram socket at construction, and
 * each ReceiveCommandLoop call starts one asynchronous receive into the inherited buffer. The
 * callback stores the sender in from and passes the buffer, byte count, this connection and the
 * UdpService to the static UdpReceiveBufferParser.
 */
using System;
using Jalvivio.Utils.Sockets;
using System.Net.Sockets;
using System.Net;

class UdpConnection : Connection
{
    protected ConnectionDelegate succ_func;
    protected ConnectionDelegate err_func;
	
	ILogger logger = null;
	UdpService service = null;
	EndPoint from;
	
	public EndPoint From
	{
		get{ return from;}
		set{ from = value;}
	}
	
	public UdpConnection(ILogger logger, UdpService updService)
	{
		this.logger = logger;
		this.service = updService;
		// If socket creation fails, the error is logged and listener stays null, which
		// ReceiveCommandLoop later reports.
		CreateUdpListener ();
	}
	
	void CreateUdpListener()
	{
        try
        {
            this.listener = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        }
        catch (Exception e)
        {
			if(logger != null)
			{
            	logger.Send("onConnectionSocket(IPEndPoint ipEndPoint) " + e.ToString(), ErrorLevel.fatal);
			}
        }
	}
	
	public override void Close()
    {
          if (this.listener != null)
            {
                this.listener.Close();
            }
						this.listener = null;
    }
	
	 public override void ReceiveCommandLoop()
     {
				if(this.listener == null)
				{
					if (logger != null)
                    {
                        logger.Send("Socket is null");
                    }
				   return;
				}
				
				try
				{
				    // from is passed by reference to receive the sender's endpoint, and the socket
				    // travels as the async state for the callback.
				    this.listener.BeginReceiveFrom(this._buffer, 0, this._buffer.Length,0, ref from, new AsyncCallback(ReceiveCallback), this.listener);

				}
				catch (Exception e)
				{
				
					if (logger != null)
                    {
						logger.Send("RawSocket.Receive Exception " + e.ToString(), ErrorLevel.fatal);
                    }
 
				}
     }
	
	void ReceiveCallback(IAsyncResult ar)
	{
		Socket handler = (Socket)ar.AsyncState;

        // The parser's static fields are set before parseBuffer because that call reads them.
        int count = handler.EndReceiveFrom(ar, ref from);
			
        UdpReceiveBufferParser._buffer = this._buffer;
		UdpReceiveBufferParser.connection = this;
	    UdpReceiveBufferParser.parseBuffer(ref count, this.logger, this.service);

	}
}
