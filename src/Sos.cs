using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

/// <summary>
/// Sink for the SOS log viewer. Each message goes out as one UTF-8 text line in a UDP datagram to
/// the sos ip and port of the config. Nothing is sent until the logger has read the config and
/// enabled it, and nothing is sent when the config turns it off.
/// </summary>
internal static class Sos
{
    private static readonly object sync = new object();
    private static UdpClient client;
    private static IPEndPoint target;

    /// <summary>
    /// Points the sink at host:port when enabled is true; otherwise closes it.
    /// </summary>
    public static void Configure(bool enabled, string host, int port)
    {
        lock (sync)
        {
            Close();
            if (!enabled || string.IsNullOrEmpty(host) || port <= 0 || port > 65535)
            {
                return;
            }

            IPAddress address;
            if (!IPAddress.TryParse(host, out address))
            {
                try
                {
                    IPAddress[] addresses = Dns.GetHostAddresses(host);
                    address = addresses.Length > 0 ? addresses[0] : null;
                }
                catch (SocketException)
                {
                    address = null;
                }
            }
            if (address == null)
            {
                return;
            }

            target = new IPEndPoint(address, port);
            client = new UdpClient(address.AddressFamily);
        }
    }

    private static void Close()
    {
        lock (sync)
        {
            if (client != null)
            {
                client.Close();
                client = null;
            }
            target = null;
        }
    }

    public static void Debug(string message)
    {
        Send("debug", message);
    }

    public static void Send(string level, string message)
    {
        lock (sync)
        {
            if (client == null)
            {
                return;
            }
            byte[] line = Encoding.UTF8.GetBytes(DateTime.Now.ToString("HH:mm:ss.fff") + " [" + level + "] " + message + "\n");
            try
            {
                client.Send(line, line.Length, target);
            }
            catch (SocketException)
            {
                // A sink that cannot be reached loses the line; logging must never stop the game.
            }
        }
    }
}
