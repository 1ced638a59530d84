/*
 * Hands out reusable commands from one shared StdPool and takes them back. Each Get method
 * validates its arguments, takes a raw TCP or UDP object from the pool, fills or parses its header
 * and parameters, clears IsFree and adds the first reference. The matching Free method accepts a
 * command only when its reference count is back to zero and it is not already free. It then wipes
 * the command with ResetCommand and returns it to the pool of the same kind.
 */
using System;

namespace Jalvivio.Utils.Sockets
{
    internal sealed class ServerCommandPool
    {
        /// <summary>
        /// Process-wide instance exposed by Instance; SocketCommand.FreeObject returns commands
        /// through it.
        /// </summary>
        private static readonly ServerCommandPool _defaultInstance = new ServerCommandPool();
        private readonly StdPool _commandPool = new StdPool(100);

        #region Constructors

        public ServerCommandPool()
        {
        }

        #endregion

        public static ServerCommandPool Instance
        {
            get { return _defaultInstance; }
        }

        // POOLS
        public ISocketCommand GetTcpCommand(string system, string command, ILogger logger)
        {
            // Forwards with a fixed default ticket, so callers that have no ticket still get one
            // set.
            return GetTcpCommand(system, command, "00000000000000000000000000000000", logger);
        }

        public ISocketCommand GetUdpCommand(string system, string command, ILogger logger)
        {           
            if (string.IsNullOrEmpty(system))
            {
                throw new ArgumentNullException("system");
            }

            if (string.IsNullOrEmpty(command))
            {
                throw new ArgumentNullException("command");
            }

            TcpServerCommand serverCommand = getRawUdpObject(logger);

            // Unlike GetTcpCommand, this path does not assign Ticket.
            serverCommand.System = system;
            serverCommand.Command = command;          
            // Parameters and ParametersString are cleared so no values from an earlier use of the
            // pooled object carry over.
            serverCommand.Parameters.Clear();
            serverCommand.ParametersString = string.Empty;
            serverCommand.IsFree = false;
            // Free accepts only a count of zero, so a returned object taken again holds exactly
            // one reference after this AddRef; the caller releases it when done.
            serverCommand.AddRef();         

            return serverCommand;
        }

        public ISocketCommand GetTcpCommand(string system, string command, string ticket, ILogger logger)
        {           
            if (string.IsNullOrEmpty(system))
            {
                throw new ArgumentNullException("system");
            }

            if (string.IsNullOrEmpty(command))
            {
                throw new ArgumentNullException("command");
            }

            TcpServerCommand serverCommand = getRawTcpObject(logger);

            serverCommand.System = system;
            serverCommand.Command = command;
            serverCommand.Ticket = ticket;          
            serverCommand.Parameters.Clear();
            serverCommand.ParametersString = string.Empty;
            serverCommand.IsFree = false;
            serverCommand.AddRef();            

            return serverCommand;
        }

        private TcpServerCommand getRawTcpObject(ILogger logger)
        {
            SocketCommand command = _commandPool.GetTcpObject(logger);

            // The pool yields SocketCommand, and this cast throws InvalidCastException if the
            // object is of another type.
            return (TcpServerCommand)command;            
        }

        private TcpServerCommand getRawUdpObject(ILogger logger)
        {
            SocketCommand command = _commandPool.GetUdpObject(logger);            

            return (TcpServerCommand)command;
        }
        
        public ISocketCommand GetTcpCommandRaw(string commandString, ILogger logger)
        {
            if (string.IsNullOrEmpty(commandString))
            {
                throw new ArgumentNullException("commandString");
            }

            TcpServerCommand command = getRawTcpObject(logger);
            // Header and parameters come from Parse instead of being set one by one.
            command.Parse(commandString);
            command.IsFree = false;
            command.AddRef();     

            return command;
        }

        public ISocketCommand GetUdpCommandRaw(string commandString, ILogger logger)
        {
            if (string.IsNullOrEmpty(commandString))
            {
                throw new ArgumentNullException("commandString");
            }

            TcpServerCommand command = getRawUdpObject(logger);
            command.Parse(commandString);
            command.IsFree = false;
            command.AddRef();     

            return command;
        }

        public void FreeTcpCommand(ISocketCommand serverCommand)
        {
            // Rejects null, an already freed command and one still referenced, throwing
            // ArgumentNullException in each case; returning the same command twice fails on the
            // second call because ResetCommand set IsFree.
            if (serverCommand == default(ISocketCommand) || serverCommand.IsFree || serverCommand.RefCounter != 0)
            {
                throw new ArgumentNullException("serverCommand");
            }

            TcpServerCommand command = (TcpServerCommand)serverCommand;
            ResetCommand(command);            

            _commandPool.FreeTcpObject(command);
        }

        public void FreeUdpCommand(ISocketCommand serverCommand)
        {
            if (serverCommand == default(ISocketCommand) || serverCommand.IsFree || serverCommand.RefCounter != 0)
            {
                throw new ArgumentNullException("serverCommand");
            }

            TcpServerCommand command = (TcpServerCommand)serverCommand;
            ResetCommand(command);            

            _commandPool.FreeUdpObject(command);
        }

        void ResetCommand(TcpServerCommand command)
        {
            // Sets IsFree so a repeated Free is refused, and blanks the header and parameters
            // before the object goes back into the pool.
            if (command == null)
                return;
            
            command.Command = null;
            command.System = null;
            command.Ticket = null;
            command.IsFree = true;

            command.Parameters.Clear();
            command.ParametersString = string.Empty;
        }
    }
}
