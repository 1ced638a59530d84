// Stand-in for the uLink network middleware (uLink): the traffic counters of one connection.
namespace uLink
{
	public class NetworkStatistics
	{
		public long messagesSent;
		public long messagesReceived;
		public long messagesResent;
		public long bytesSent;
		public long bytesReceived;
		public float bytesSentPerSecond;
		public float bytesReceivedPerSecond;

		internal int averagePing;
	}
}
