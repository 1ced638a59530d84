namespace Jalvivio.Client.Utils.Transport
{
    /// <summary>
    /// Receives a command rewound to its first parameter.
    /// </summary>
    internal delegate void ReceiveCommandHandler(Jalvivio.Utils.Sockets.ISocketCommand command);
}
