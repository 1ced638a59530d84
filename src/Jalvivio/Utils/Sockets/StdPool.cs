/*
 * The TCP and UDP stacks are independent, and each is locked on itself, so TCP and UDP callers
 * never wait on each other. A Get hands out the most recently freed command, or builds a new one
 * when its stack is empty. The logger argument is used only when a new command is built.
 */
using System.Collections.Generic;

namespace Jalvivio.Utils.Sockets
{
    /// <summary>
    /// Keeps up to capacity free TCP and UDP commands each; a Get takes a free one or makes a new
    /// one, a Free past the capacity drops the command.
    /// </summary>
    internal sealed class StdPool
    {
        private readonly int capacity;
        private readonly Stack<SocketCommand> freeTcp = new Stack<SocketCommand>();
        private readonly Stack<SocketCommand> freeUdp = new Stack<SocketCommand>();

        public StdPool(int capacity)
        {
            this.capacity = capacity;
        }

        public SocketCommand GetTcpObject(ILogger logger)
        {
            lock (freeTcp)
            {
                if (freeTcp.Count > 0)
                {
                    return freeTcp.Pop();
                }
            }
            // The new command is built outside the lock, so other callers are not held up while it
            // is constructed.
            return new TcpServerCommand(logger);
        }

        public SocketCommand GetUdpObject(ILogger logger)
        {
            lock (freeUdp)
            {
                if (freeUdp.Count > 0)
                {
                    return freeUdp.Pop();
                }
            }
            return new UdpServerCommand(logger);
        }

        public void FreeTcpObject(SocketCommand command)
        {
            lock (freeTcp)
            {
                // Contains stops the same command being pushed twice and later handed to two
                // callers. It scans the whole stack, up to capacity items. With a capacity of 0 or
                // less nothing is kept, and every Get builds a new command.
                if (freeTcp.Count < capacity && !freeTcp.Contains(command))
                {
                    freeTcp.Push(command);
                }
            }
        }

        public void FreeUdpObject(SocketCommand command)
        {
            lock (freeUdp)
            {
                if (freeUdp.Count < capacity && !freeUdp.Contains(command))
                {
                    freeUdp.Push(command);
                }
            }
        }
    }
}
