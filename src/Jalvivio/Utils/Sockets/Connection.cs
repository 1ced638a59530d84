/*
 * Base for socket connections: holds a 131072-byte receive buffer, the count of bytes in it and
 * the connected socket, with no-op virtual hooks that subclasses override.
 */
using System.Net.Sockets;

namespace Jalvivio.Utils.Sockets
{
    class Connection
    {
        protected readonly byte[] _buffer = new byte[131072];
		protected int _length;
        protected Socket listener;

        public Connection()
        {
        }

        virtual public void Update()
        { }

        virtual public void ReceiveCommandLoop()
        { }

        virtual public void Close()
        { }

        public Socket Listener
        {
            get { return listener; }
        }    
    }
}
