/*
 * Event arguments carrying a socket command's parameters. Parse copies them only when the command
 * asks to save them, and Parameters returns an empty array instead of null.
 */
using System;
using System.Linq;

namespace Jalvivio.Client.Utils.Transport
{
    internal class CommandReceivedArgs : EventArgs
    {
        private string[] parameters;

        public CommandReceivedArgs()
        {
        }

        public string[] Parameters
        {
            get
            {
                if (parameters == null)
                {
                    parameters = new string[0];
                }

                return parameters;
            }

            private set
            {
                parameters = value;
            }
        }
        /// <summary>
        /// When SaveParameters is false nothing changes, so an earlier parsed array is kept.
        /// </summary>
        public virtual void Parse(Jalvivio.Utils.Sockets.ISocketCommand command)
        {
            if (command.SaveParameters)
            {
                parameters = command.Parameters.ToArray();
            }
        }
    }
}
