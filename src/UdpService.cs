/*
 * Sends queued commands as UDP datagrams. Each SendCommandFromQueue call takes one command,
 * serializes it, and starts an asynchronous send from the command's socket to the To endpoint, so
 * To must be set before sending.
 */
using System;
using Jalvivio.Utils.Sockets;
using System.Text;
using System.Net.Sockets;
using System.Net;

class UdpService : ISocketService
{
	/// <summary>
	/// Destination of every datagram, whichever connection a command carries.
	/// </summary>
	EndPoint to;
	
    public UdpService(ILogger logger) : base(logger) { }
	
	public EndPoint To
	{
		get{ return to;}
		set{ to = value;}
	}

    public override void SendCommandFromQueue()
    {
        ISocketCommand command = null;
        try
        {
			if(sendingQueue.Count <= 0) { return; }
			
            command = sendingQueue.Dequeue();
			if(command == null) { return; }

            byte[] sendingDataBuffer;
            Socket sendingSocket = command.Socket.Listener;
            if (sendingSocket == null)
            {
                return;
            }

            string stringToSendingCommand = command.ToNetStringMessage();
            

            sendingDataBuffer = Encoding.UTF8.GetBytes(stringToSendingCommand);

           sendingSocket.BeginSendTo(sendingDataBuffer, 0, sendingDataBuffer.Length, 0, to, new AsyncCallback(SendCallback), sendingSocket);
        }
        catch(Exception e)
        {
			if(logger != null)
			{
            	logger.Send("Exception has occured while data was being transmitted: " + e.ToString());
			}
        }

        // The command is released as soon as the send has started, since its text is already
        // encoded into sendingDataBuffer; this also runs after a logged exception.
        if (command != null)
        {
            command.Release();
        }
    }
	
	void SendCallback(IAsyncResult ar)
	{
        Socket handler = (Socket)ar.AsyncState;

        int count = handler.EndSend(ar);
	}
}
