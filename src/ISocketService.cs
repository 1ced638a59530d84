/*
 * Base for transport services: callers queue outgoing commands with PushCommandToQueue, a subclass
 * sends them in SendCommandFromQueue, and incoming commands collect in receiveQueue, which
 * ReceiveQueue hands out as the live queue.
 */
using System.Collections.Generic;

using Jalvivio.Utils.Sockets;

abstract class ISocketService
{
    protected Queue<ISocketCommand> sendingQueue = new Queue<ISocketCommand>();
    protected Queue<ISocketCommand> receiveQueue = new Queue<ISocketCommand>();    
    protected ILogger logger;
    
    public ISocketService(ILogger logger)
    {        
        this.logger = logger;
    }

    public Queue<ISocketCommand> ReceiveQueue
    {
        get
        {
            return receiveQueue;
        }
    }

    abstract public void SendCommandFromQueue();

    public void PushCommandToQueue(ISocketCommand command)
    {
        sendingQueue.Enqueue(command);
    }     
}
