// Stand-in for the StatsdClient library: a statsd client that buffers metric lines and sends them as UDP datagrams.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace StatsdClient
{
	public interface IStatsdUDP
	{
		void Send(string command);
	}

	/// <summary>Sends statsd text to host:port over UDP, splitting it at line ends into datagrams of at most maxUDPPacketSize bytes.</summary>
	public class StatsdUDP : IStatsdUDP, IDisposable
	{
		private readonly UdpClient client;
		private readonly string host;
		private readonly int port;
		private readonly int maxUDPPacketSize;

		public StatsdUDP(string name, int port, int maxUDPPacketSize)
		{
			this.host = name;
			this.port = port;
			this.maxUDPPacketSize = maxUDPPacketSize;
			client = new UdpClient();
		}

		public void Send(string command)
		{
			StringBuilder packet = new StringBuilder();
			foreach (string line in command.Split('\n'))
			{
				if (packet.Length > 0 && Encoding.UTF8.GetByteCount(packet.ToString() + "\n" + line) > maxUDPPacketSize)
				{
					SendPacket(packet.ToString());
					packet.Length = 0;
				}
				if (packet.Length > 0)
					packet.Append('\n');
				packet.Append(line);
			}
			if (packet.Length > 0)
				SendPacket(packet.ToString());
		}

		private void SendPacket(string text)
		{
			byte[] data = Encoding.UTF8.GetBytes(text);
			client.Send(data, data.Length, host, port);
		}

		public void Dispose()
		{
			client.Close();
		}
	}

	public class Statsd
	{
		public abstract class Metric
		{
			internal abstract string Unit { get; }
		}

		/// <summary>A counter: "name:value|c".</summary>
		public sealed class Counting : Metric
		{
			internal override string Unit { get { return "c"; } }
		}

		private readonly IStatsdUDP udp;
		private readonly string prefix;
		private readonly List<string> commands = new List<string>();

		public Statsd(IStatsdUDP udp, string prefix)
		{
			this.udp = udp;
			this.prefix = prefix;
		}

		/// <summary>Buffers one metric line until Send.</summary>
		public void Add<TCommandType>(string name, int value) where TCommandType : Metric, new()
		{
			string fullName = string.IsNullOrEmpty(prefix) ? name : prefix + "." + name;
			commands.Add(string.Format("{0}:{1}|{2}", fullName, value, new TCommandType().Unit));
		}

		/// <summary>Sends the buffered lines and clears the buffer.</summary>
		public void Send()
		{
			if (commands.Count == 0)
				return;
			string text = string.Join("\n", commands.ToArray());
			commands.Clear();
			udp.Send(text);
		}
	}
}
