// Stand-in for uLink's statistics utility script (uLinkStatisticsGUI): writes the connections' traffic counters to a log every interval.
using System;
using System.Text;
using uLink;

public class uLinkStatisticsGUI : UnityEngine.MonoBehaviour
{
	private Action<string> _log;
	private float _interval;
	private float _next;

	/// <summary>Logs through <paramref name="log"/> every <paramref name="interval"/> seconds (0 or less: never).</summary>
	public void Init(Action<string> log, int interval)
	{
		_log = log;
		_interval = interval;
		_next = UnityEngine.Time.time + _interval;
	}

	private void Update()
	{
		if (_log == null || _interval <= 0f || UnityEngine.Time.time < _next)
		{
			return;
		}
		_next = UnityEngine.Time.time + _interval;
		_log(Report());
	}

	private static string Report()
	{
		NetworkPlayer[] connections = Network.connections;
		StringBuilder sb = new StringBuilder();
		sb.Append("uLink status=").Append(Network.status).Append(" connections=").Append(connections.Length);
		foreach (NetworkPlayer player in connections)
		{
			NetworkStatistics s = player.statistics;
			if (s == null)
			{
				continue;
			}
			sb.Append("; player ").Append(player.id)
				.Append(" ping=").Append(player.averagePing)
				.Append(" sent=").Append(s.messagesSent)
				.Append(" received=").Append(s.messagesReceived)
				.Append(" resent=").Append(s.messagesResent);
		}
		return sb.ToString();
	}
}
