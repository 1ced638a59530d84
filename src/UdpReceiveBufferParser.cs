/*
 * Splits the shared _buffer into UDP commands at bytes of value 1. Each non-empty UTF-8 segment
 * becomes a command tagged with the static connection and is enqueued on the service. Unlike the
 * TCP parser, this leaves fullLength unchanged and keeps no bytes after the last marker.
 */
using Jalvivio.Utils.Sockets;

class UdpReceiveBufferParser
{
    public static Connection connection;

    #region Properties

    public static byte[] _buffer = null;

    #endregion

    #region Private methods

    public static void parseBuffer(ref int fullLength, ILogger logger, ISocketService service)
    {
        var start = 0;
        for (var i = 0; i < fullLength; i++)
        {
            if (!isCommandEnd(_buffer, i))
                continue;

            var commandLine = System.Text.Encoding.UTF8.GetString(_buffer, start, i - start);
            start = i + 1;

            if (!string.IsNullOrEmpty(commandLine))
            {
                var command = ServerCommandPool.Instance.GetUdpCommandRaw(commandLine, logger);
                command.Socket = connection;
                if (service != null)
                    service.ReceiveQueue.Enqueue(command);
            }
        }
    }

    private static bool isCommandEnd(byte[] data, int i)
    {
        return (data[i] == 1);
    }

    #endregion
}
