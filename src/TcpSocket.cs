/*
 * Wraps a raw Socket and its endpoint during connection setup, with flags and start times for the
 * connect, GetX and ping phases. It checks the server's handshake replies without blocking. Each
 * Receive method returns false until enough bytes are available, then reads a fixed-size block and
 * looks for a marker string in it.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Text;

class TcpSocket
{
	
	public Socket socket;
	public IPEndPoint ipEndPoint;
	public DateTime AttemptConnectStartTime = new DateTime();
	public DateTime AttemptGetXStartTime = new DateTime();
	public DateTime AttemptPingStartTime = new DateTime();
	public bool AttemptConnect = false;
	public bool AttemptGetX = false;
	public bool AttemptPing = false;
    private ILogger logger;

	public TcpSocket(Socket socket, IPEndPoint ipEndPoint, ILogger logger)
    {
        this.socket = socket;
        this.ipEndPoint = ipEndPoint;
        this.logger = logger;
	}
	
	public bool ReceiveGetX()
	{
        try
        {
            // Returns false until 20 bytes are available, so the caller can poll again; then those
            // 20 bytes are read and decoded as UTF-8.
            int logicalLength = 20;
            string getXAddress = "I'm Batiy Server"; 

            byte[] getXMessageBuff = new byte[logicalLength];        

            if (this.socket.Available < logicalLength)
            {
                return false;
            }

            SocketError err;
            int receiveByteCount = this.socket.Receive(getXMessageBuff, 0, logicalLength, SocketFlags.None, out err);

            string xDataString = Encoding.UTF8.GetString(getXMessageBuff, 0, receiveByteCount);
            // The marker may appear anywhere in the block; any exception counts as no match.
            if (xDataString.IndexOf(getXAddress) != -1)
            {
                return true;
            }
            return false;

        }
        catch (Exception)
        {
            return false;
        }
    }
	
	public bool ReceivePing(bool fromSa)
	{
        try
        {
            int logicalLength = 0;
            string getXAddress = ""; 
			// Block size and marker depend on the sender: 125 bytes when the reply comes from SA,
			// 127 otherwise.
			if(fromSa)
            {
				logicalLength = 125;
				getXAddress = "ACCP";
			}
			else
            {
				logicalLength = 127;
				getXAddress = "IGCP";
			}

            byte[] pingMessageBuff = new byte[logicalLength];  

            // Nothing is read until the whole block has arrived, so a partial reply stays in the
            // socket buffer for the next call.
            if (this.socket.Available < logicalLength)
            {
                return false;
            }

            SocketError err;
            int receiveByteCount = this.socket.Receive(pingMessageBuff, 0, logicalLength, SocketFlags.None, out err);

            string pingDataString = Encoding.UTF8.GetString(pingMessageBuff, 0, receiveByteCount);


            if (pingDataString.IndexOf(getXAddress) != -1)
            {
                	return true;
			}
			return false;

        }
        catch (Exception e)
        {
            if (logger != null)
            { 
                logger.Send("RawSocket.Receive Exception: " + e.ToString(), ErrorLevel.fatal);
            }
            return false;
        }
    }
}
