/*
 * Sends queued commands over TCP without blocking; each SendCommandFromQueue call sends at most
 * one message and checks writability with a 1-microsecond Poll. Bytes that could not be written,
 * or a whole message whose socket was not yet writable, are kept in lostData with their command in
 * lostServerCommand. Later calls retry them before touching the queue again. A closed peer or a
 * send exception closes the socket and calls serverDisconnect.
 */
using System;
using Jalvivio.Utils.Sockets;
using System.Text;
using System.Net.Sockets;

using UnityEngine;
class TcpService : ISocketService {

    /// <summary>
    /// Non-null while a message is partly pending; its bytes must go out before any other queued
    /// command.
    /// </summary>
    public byte [] lostData = null;
    ISocketCommand lostServerCommand = null;
    public ConnectionManager.callBack serverDisconnect = null;
	
	public TcpService(ILogger logger)
		: base(logger)
	{
	}


    public override void SendCommandFromQueue()
    {
        ISocketCommand command = null;
        try
        {
            int numberOfBytesSent = 0;
            byte[] sendingDataBuffer;

            if (this.lostData != null)
            {
                command = this.lostServerCommand;
                // If the socket is gone, the pending bytes are discarded.
                if (command.Socket.Listener == null || !command.Socket.Listener.Connected)
                {
                    this.lostData = null;
                    return;
                }
                if (!command.Socket.Listener.Poll(1, SelectMode.SelectWrite))
                {
                    return;
                }
                sendingDataBuffer = new Byte[this.lostData.Length];
                Array.Copy(this.lostData, 0, sendingDataBuffer, 0, this.lostData.Length);
                numberOfBytesSent = command.Socket.Listener.Send(sendingDataBuffer);
            }
            else
            {
				if (sendingQueue.Count <= 0) { return; }

                command = sendingQueue.Dequeue();
				if (command == null) { return; }

                if (command.Socket.Listener == null || !command.Socket.Listener.Connected)
                {
                    return;
                }
                // The socket is not writable yet, so the whole message is serialized and parked as
                // lostData for the next call to send.
                if (!command.Socket.Listener.Poll(1, SelectMode.SelectWrite))
                {
                    lostServerCommand = command;
                    string stringToSendingCommand = command.ToNetStringMessage();
                    sendingDataBuffer = Encoding.UTF8.GetBytes(stringToSendingCommand);
                    lostData = new Byte[sendingDataBuffer.Length];
                    Array.Copy(sendingDataBuffer, lostData, sendingDataBuffer.Length);
                    return;
                }
                string s = command.ToNetStringMessage();
                sendingDataBuffer = Encoding.UTF8.GetBytes(s);
                numberOfBytesSent = command.Socket.Listener.Send(sendingDataBuffer);
            }

            // A short send keeps the unsent tail: for a 100-byte message with 60 bytes sent, the
            // other 40 become lostData and the next call sends only those. lostServerCommand is
            // set only on a fresh send, since on a retry it already refers to this command.
            if (numberOfBytesSent < sendingDataBuffer.Length)
            {
                if (this.lostData == null)
                {
                    this.lostServerCommand = command;
                }
                this.lostData = new Byte[sendingDataBuffer.Length - numberOfBytesSent];
                Array.Copy(sendingDataBuffer, numberOfBytesSent, this.lostData, 0, sendingDataBuffer.Length - numberOfBytesSent);
            }
            else
            {
                this.lostData = null;
            }

            // A socket that reports readable with no data available means the peer has closed the
            // connection.
            if (command.Socket.Listener.Poll(1, SelectMode.SelectRead) && command.Socket.Listener.Available == 0)
            {
                this.lostData = null;
                if (this.serverDisconnect != null)
                {
					if(logger != null){
	                    logger.Send("Функция Poll установила факт разрыва связи");
					}
                    command.Socket.Close();
                    this.serverDisconnect(command.Socket);
                }
            }
        }
        catch (Exception e)
        {
          
			if(logger != null){
            	logger.Send("Исключение при попытке передачи данных: " + e.ToString());
			}
			
			if(command == null)
			{
				this.lostData = null;
			}
			else
			{
				this.lostData = null;
            	command.Socket.Close();
				if (this.serverDisconnect != null)
				{
	            	this.serverDisconnect(command.Socket);
				}
			}
      
        }

        // A command is released only once all its bytes are sent, so one with pending data stays
        // valid for the retry.
        if (command != null)
        {
            if (this.lostData == null)
            {
                command.Release();
            }
        }
    }
}
