/*
 * Collects frame and network statistics for this process in fixed time windows and publishes each
 * window as a PerformanceStatisticInfo. Update must run every frame, because frames are counted
 * and classified as they pass. When more than _UPDATE_INTERVAL of Time.time has passed since the
 * last publish, every uLink connection is sampled. The snapshot is handed to
 * OnUpdatePerformanceStatisticInfo and then dropped, so the next window starts from zero with a
 * new object.
 */
using UnityEngine;
using uLink;

internal class PerformanceStatisticsManager : IGameManager
{
    /// <summary>
    /// In Time.time units; the window closes only when the elapsed time is strictly greater than
    /// this.
    /// </summary>
    private const float _UPDATE_INTERVAL = 1;

    private float _prevUpdateTime;
    private PerformanceStatisticInfo _psi;
    /// <summary>
    /// Cumulative message totals, summed over all connections, as seen at the previous publish;
    /// per-window rates are differences from these. On the first window they are zero, so the first
    /// rate equals the whole cumulative total.
    /// </summary>
    private long _prevMsgSentCount;
    private long _prevMsgReciveCount;

    public PerformanceStatisticsManager(ILogger logger) : base(logger)
    {
        logger.Send("PerformanceStatisticsManager is starting", ErrorLevel.info);
    }

    public delegate void OnUpdatePerformanceStatisticInfoHandler(PerformanceStatisticInfo psi);

    public event OnUpdatePerformanceStatisticInfoHandler OnUpdatePerformanceStatisticInfo;

    public override void Update()
    {
		base.Update();
        if (_psi == null)
            _psi = new PerformanceStatisticInfo();
        // Counts frames; over a window slightly longer than one interval this is the frame count
        // for that window.
        _psi.FPS += 1;
        var frameTimeMs = Time.deltaTime * 1000;
        // Frame time over 100 ms and under 300 ms is a warning; 300 ms or more is an error;
        // exactly 100 ms is neither. For example, deltaTime 0.15 s is 150 ms and counts as a
        // warning.
        if (frameTimeMs > 100 && frameTimeMs < 300)
            _psi.WarnFramesCount += 1;
        else if (frameTimeMs >= 300)
            _psi.ErrorFramesCount += 1;

        if (Time.time - _prevUpdateTime > _UPDATE_INTERVAL)
        {
            NetworkPlayer[] connections = Network.connections;
            long msgSentCount = 0;
            long msgRecieveCount = 0;
            bool msgLossSampled = false;
            for (int i = 0; i < connections.Length; i++)
            {
                NetworkPlayer connection = connections[i];
                var stat = connection.statistics;
                // Connections without statistics add nothing to any field, including ping.
                if (stat == null)
                    continue;
                var avgPing = connection.averagePing;
                // Summed over connections; nothing here divides by the connection count, so
                // "Lobby." avg_ping is a total.
                _psi.AvgPing += avgPing;
                if (_psi.MinPing > avgPing || _psi.MinPing == 0)
                    _psi.MinPing = avgPing;
                if (_psi.MaxPing < avgPing || _psi.MaxPing == 0)
                    _psi.MaxPing = avgPing;
                // Ratio of resent to sent messages; for example, 5 resent of 200 sent gives 0.025.
                // A connection with nothing sent counts as 0, which avoids a float division by
                // zero.
                var avgMsgLoss = stat.messagesSent > 0 ? (float)stat.messagesResent / (float)stat.messagesSent : 0f;
                _psi.AvgMsgLoss += avgMsgLoss;
                // The flag lets the first sampled connection set the minimum even when its loss is
                // 0.
                if (!msgLossSampled || _psi.MinMsgLoss > avgMsgLoss)
                    _psi.MinMsgLoss = avgMsgLoss;
                msgLossSampled = true;
                if (_psi.MaxMsgLoss < avgMsgLoss || _psi.MaxMsgLoss == 0)
                    _psi.MaxMsgLoss = avgMsgLoss;
                msgSentCount += stat.messagesSent;
                msgRecieveCount += stat.messagesReceived;
                // Bytes per second are summed over connections and truncated to int per
                // connection.
                _psi.BytesSentPerSec += (int)stat.bytesSentPerSecond;
                _psi.BytesRecivePerSec += (int)stat.bytesReceivedPerSecond;
            }
            // If connections closed since the last window, their totals drop out of the sum, and
            // the difference reflects that.
            _psi.MsgSentPerSec = (int)(msgSentCount - _prevMsgSentCount);
            _prevMsgSentCount = msgSentCount;
            _psi.MsgRecievePerSec = (int)(msgRecieveCount - _prevMsgReciveCount);
            _prevMsgReciveCount = msgRecieveCount;

            // With no subscriber, the snapshot is discarded.
            if (OnUpdatePerformanceStatisticInfo != null)
                OnUpdatePerformanceStatisticInfo(_psi);

            // Dropping the reference here, instead of resetting fields, keeps listeners that hold
            // the published object from seeing it change.
            _psi = null;
            _prevUpdateTime = Time.time;
        }
    }    
}
