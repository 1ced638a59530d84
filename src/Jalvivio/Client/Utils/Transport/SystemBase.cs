/*
 * Base for a transport subsystem identified by a code. It routes incoming commands to handlers
 * registered in Callbacks, takes outgoing TCP or UDP commands from the shared ServerCommandPool,
 * and queues them on the ConnectionManager's socket service. Connection, ConnectionManager and
 * Logger are set from outside after construction, and Send does nothing until ConnectionManager
 * and its Service exist.
 */
namespace Jalvivio.Client.Utils.Transport
{
	using System;
	using System.Collections.Generic;

	using Jalvivio.Utils.Sockets;

	class SystemBase
	{
		/// <summary>
		/// Handlers are keyed by ISocketCommand.Command only, not by System; derived classes fill
		/// this map and Dispatch reads it.
		/// </summary>
		protected readonly Dictionary<string, Action<Jalvivio.Utils.Sockets.ISocketCommand>> Callbacks = new Dictionary<string, Action<Jalvivio.Utils.Sockets.ISocketCommand>>(20);
		
		public SystemBase(string code)
		{
			this.Code = code;

		}
		
		protected string Code
		{
			get;
			private set;
		}

		public Jalvivio.Utils.Sockets.Connection Connection
		{
			get;
			set;
		}
		public ConnectionManager ConnectionManager
		{
			get;
			set;
		}
		public ILogger Logger
		{
			get;
			set;
		}
		
        public void Dispatch(Jalvivio.Utils.Sockets.ISocketCommand command,ILogger logger)
		{
			Action<ISocketCommand> callback;
			// A command with no registered handler is dropped without any logging.
			if(this.Callbacks.TryGetValue(command.Command, out callback))
			{
				callback.Invoke(command);
                return;
			}
		}
		public Jalvivio.Utils.Sockets.ISocketCommand GetTcpCommand(string sysId, string cmdId)
		{
			return ServerCommandPool.Instance.GetTcpCommand(sysId, cmdId, this.Logger);
		}
		public Jalvivio.Utils.Sockets.ISocketCommand GetUdpCommand(string sysId, string cmdId)
		{
			return ServerCommandPool.Instance.GetUdpCommand(sysId, cmdId, this.Logger);
		}

		public void Send(Jalvivio.Utils.Sockets.Connection connection, Jalvivio.Utils.Sockets.ISocketCommand command)
		{
			// If any of connection, command, manager or its service is null, the call does nothing
			// and the command is never queued.
			if((connection!=null) && (command!=null) && (this.ConnectionManager!= null) && (this.ConnectionManager.Service !=null))
			{                
                command.Socket = connection;
                // Flushing right after the push sends whatever is at the head of the queue, or a
                // pending remainder in TcpService, so this command may only go out on a later
                // call.
                this.ConnectionManager.Service.PushCommandToQueue(command);
                this.ConnectionManager.Service.SendCommandFromQueue();
			}
		}

	}
}
