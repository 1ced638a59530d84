// Stand-in for the game's auth/dispatcher server: frames of the project's TCP framing (HTTP-like header, "SSCC\nparam..." commands ended by 0x01).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using Jalvivio.Utils.Sockets;

// The linked Enumerators.cs and ObjectPoolSB.cs name UnityEngine in a using; nothing from it is used.
namespace UnityEngine { }

namespace AuthServer
{
    /// <summary>
    /// Writes to the console; the framing classes log through it.
    /// </summary>
    internal class ConsoleLogger : ILogger
    {
        public static bool Verbose;

        public override void Init()
        {
        }

        public override void Send(string message)
        {
            Send(message, ErrorLevel.info);
        }

        public override void Send(string message, ErrorLevel level)
        {
            if (level > ErrorLevel.info && !Verbose)
                return;
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " [" + level + "] " + message);
        }

        public override void Send(string title, string message, ErrorLevel level)
        {
            Send(title + ": " + message, level);
        }

        public override void AddExtra(string title, string value)
        {
        }

        public override void AddTag(string title, string value)
        {
        }
    }

    /// <summary>
    /// Reads whole packets from a stream: header up to "\r\n\r\n", then Content-Length bytes of body
    /// (zlib-inflated when the Content-Type is application/zip). A body holds commands ended by 0x01.
    /// </summary>
    internal class FrameReader
    {
        private static readonly byte[] EndOfHeader = Encoding.UTF8.GetBytes("\r\n\r\n");
        private readonly Stream stream;
        private byte[] buffer = new byte[65536];
        private int length;

        public FrameReader(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// The command lines of the next packet, or null when the peer closed the connection.
        /// </summary>
        public List<string> ReadCommands()
        {
            while (true)
            {
                int headerEnd = IndexOf(buffer, length, EndOfHeader);
                if (headerEnd >= 0)
                {
                    string header = Encoding.UTF8.GetString(buffer, 0, headerEnd);
                    int bodyLength = HeaderInt(header, "Content-Length");
                    if (bodyLength < 0)
                        throw new InvalidDataException("packet without Content-Length: " + header);
                    int total = headerEnd + EndOfHeader.Length + bodyLength;
                    if (length >= total)
                    {
                        byte[] body = new byte[bodyLength];
                        Array.Copy(buffer, headerEnd + EndOfHeader.Length, body, 0, bodyLength);
                        Array.Copy(buffer, total, buffer, 0, length - total);
                        length -= total;
                        if (HeaderValue(header, "Content-Type") == "application/zip")
                            body = Inflate(body);
                        return SplitCommands(Encoding.UTF8.GetString(body));
                    }
                    if (total > buffer.Length)
                        Array.Resize(ref buffer, total);
                }
                else if (length == buffer.Length)
                {
                    Array.Resize(ref buffer, buffer.Length * 2);
                }
                int count = stream.Read(buffer, length, buffer.Length - length);
                if (count <= 0)
                    return null;
                length += count;
            }
        }

        public static List<string> SplitCommands(string body)
        {
            var lines = new List<string>();
            foreach (string line in body.Split('\x0001'))
            {
                if (line.Length >= 4)
                    lines.Add(line);
            }
            return lines;
        }

        private static int IndexOf(byte[] data, int count, byte[] pattern)
        {
            for (int i = 0; i + pattern.Length <= count; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }

        public static string HeaderValue(string header, string name)
        {
            foreach (string line in header.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && string.Equals(line.Substring(0, colon).Trim(), name, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(colon + 1).Trim();
            }
            return null;
        }

        private static int HeaderInt(string header, string name)
        {
            int value;
            string text = HeaderValue(header, name);
            return text != null && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : -1;
        }

        private static byte[] Inflate(byte[] data)
        {
            using (var input = new ZLibStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }
    }

    /// <summary>
    /// Builds commands with the project's TcpServerCommand and wraps them as answer packets.
    /// </summary>
    internal static class Wire
    {
        /// <summary>
        /// The lobby's DispatcherConnection parses from a 128 KiB buffer, so a packet must fit in it
        /// whole; bodies above ZipAbove are sent zlib-packed (Content-Type application/zip).
        /// </summary>
        public const int ZipAbove = 32 * 1024;
        public const int MaxPacket = 131072 - 256;

        public static ISocketCommand Command(string system, string code, params object[] parameters)
        {
            ISocketCommand command = ServerCommandPool.Instance.GetTcpCommand(system, code, ILogger.Instance);
            foreach (object p in parameters)
            {
                if (p is int)
                    command.AddParameter((int)p);
                else if (p is bool)
                    command.AddParameter((bool)p);
                else if (p is long)
                    command.AddParameter((long)p);
                else
                    command.AddParameter(OneLine(p == null ? string.Empty : p.ToString()));
            }
            return command;
        }

        /// <summary>
        /// A newline separates parameters and 0x01 ends a command, so neither may appear inside a
        /// string parameter.
        /// </summary>
        public static string OneLine(string value)
        {
            return value.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ').Replace('\x0001', ' ');
        }

        /// <summary>
        /// One packet holding the given commands, each released once encoded.
        /// </summary>
        public static byte[] Packet(params ISocketCommand[] commands)
        {
            var body = new StringBuilder();
            foreach (ISocketCommand command in commands)
            {
                string message = command.ToNetStringMessage();
                body.Append(message.Substring(message.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4));
                command.Release();
            }
            byte[] data = Encoding.UTF8.GetBytes(body.ToString());
            string type = "application/binary";
            if (data.Length > ZipAbove)
            {
                data = Deflate(data);
                type = "application/zip";
            }
            byte[] header = Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: " + type + "\r\nContent-Length: " + data.Length + "\r\n\r\n");
            byte[] packet = new byte[header.Length + data.Length];
            Array.Copy(header, packet, header.Length);
            Array.Copy(data, 0, packet, header.Length, data.Length);
            return packet;
        }

        private static byte[] Deflate(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var zip = new ZLibStream(output, CompressionLevel.Optimal, true))
                {
                    zip.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        public static ISocketCommand Parse(string line)
        {
            ISocketCommand command = ServerCommandPool.Instance.GetTcpCommandRaw(line, ILogger.Instance);
            command.SaveParameters = false;
            command.Reset();
            return command;
        }

        /// <summary>
        /// Number of parameters the command carries.
        /// </summary>
        public static int Count(ISocketCommand command)
        {
            return command.Parameters.Count;
        }
    }
}
