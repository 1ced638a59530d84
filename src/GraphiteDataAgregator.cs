/*
 * Turns performance snapshots into StatsD counting metrics each time OnTimer runs. Per-instance
 * snapshots arrive through SetPerformanceStatisticInfo under a string key. The lobby's own
 * snapshot arrives through the PerformanceStatisticsManager event. On each tick the instance
 * snapshots are merged into one record (sums, averages, min and max) and sent with the
 * "Instances." prefix. The lobby snapshot, the online counts and the running instance count are
 * sent with the "Lobby." prefix. The instance dictionary is then cleared, so a tick reports only
 * instances that reported since the previous tick. The lobby snapshot is kept, so it is resent
 * every tick until the next event replaces it.
 */
using System.Collections.Generic;
using StatsdClient;

internal class GraphiteDataAgregator : ActivatedByTimer
{
    private readonly StatsdUDP _statsdUDPClient;
    private readonly Statsd _statsdClient;
    private OnlineStatisticManager _onlineStat;
    private PerformanceStatisticsManager _lobbyPsm;
    private NodeManager.InstanceCollection _lobbyInstances;
    /// <summary>
    /// Keyed by the string passed to SetPerformanceStatisticInfo; emptied at the end of every
    /// OnTimer.
    /// </summary>
    private Dictionary<string, PerformanceStatisticInfo> _instancesPsi;
    /// <summary>
    /// Null until the first event arrives; while null, no lobby performance metrics are sent, but
    /// the online counts still are.
    /// </summary>
    private PerformanceStatisticInfo _lobbyPsi;

    public GraphiteDataAgregator(ILogger logger, OnlineStatisticManager onlineStat, PerformanceStatisticsManager lobbyPsm, NodeManager.InstanceCollection lobbyInstances, string graphitePrefix, string statsDHost, int statsDPort) 
        : base(logger, 1f)
    {
        _onlineStat = onlineStat;
        _lobbyPsm = lobbyPsm;
        _lobbyInstances = lobbyInstances;
        // The manager sets its own reference to null after raising the event and builds a new
        // object for the next window, so the snapshot stored here is not changed afterwards.
        lobbyPsm.OnUpdatePerformanceStatisticInfo += onUpdateLobbyPerformanceStatisticInfo;
		            
        _instancesPsi = new Dictionary<string, PerformanceStatisticInfo>();

		_statsdUDPClient = new StatsdUDP(statsDHost, statsDPort, 1400);        
		// Metric names built below are relative; the client is constructed with graphitePrefix.
		_statsdClient = new Statsd(_statsdUDPClient, graphitePrefix);
    }

    private void onUpdateLobbyPerformanceStatisticInfo(PerformanceStatisticInfo psi)
    {
        _lobbyPsi = psi;
    }

    /// <summary>
    /// A second report under the same key before the next tick overwrites the first, so only the
    /// latest snapshot per key is counted.
    /// </summary>
    public void SetPerformanceStatisticInfo(PerformanceStatisticInfo psi, string ticket)
    {
        _instancesPsi[ticket] = psi;
    }

    public override void OnTimer()
    {
        // Starts with every field at zero and collects sums, mins and maxes across all instances.
        var instancesPsi = new PerformanceStatisticInfo();
        var instanceCount = 0;
        foreach (var psi in _instancesPsi.Values)
        {
            instanceCount++;
            instancesPsi.FPS += psi.FPS;
            // Warn and error frame counts stay as totals across instances; the block below does
            // not average them.
            instancesPsi.WarnFramesCount += psi.WarnFramesCount;
            instancesPsi.ErrorFramesCount += psi.ErrorFramesCount;
            instancesPsi.AvgPing += psi.AvgPing;
            // Zero means "unset" for min/max ping, so a zero reported by one instance is replaced
            // by the next instance's value. For example, min pings 0 then 40 give 40.
            if (instancesPsi.MinPing > psi.MinPing || instancesPsi.MinPing == 0)
                instancesPsi.MinPing = psi.MinPing;
            if (instancesPsi.MaxPing < psi.MaxPing || instancesPsi.MaxPing == 0)
                instancesPsi.MaxPing = psi.MaxPing;
            instancesPsi.AvgMsgLoss += psi.AvgMsgLoss;
            if (instancesPsi.MaxMsgLoss < psi.MaxMsgLoss)
                instancesPsi.MaxMsgLoss = psi.MaxMsgLoss;
            // The instanceCount == 1 test makes the first instance set the minimum, so a real zero
            // loss is kept. For example, losses 0.0 then 0.2 give 0.0. The ping minimum above does
            // not do this.
            if (instanceCount == 1 || instancesPsi.MinMsgLoss > psi.MinMsgLoss)
                instancesPsi.MinMsgLoss = psi.MinMsgLoss;
            instancesPsi.MsgSentPerSec += psi.MsgSentPerSec;
            instancesPsi.MsgRecievePerSec += psi.MsgRecievePerSec;
            instancesPsi.BytesSentPerSec += psi.BytesSentPerSec;
            instancesPsi.BytesRecivePerSec += psi.BytesRecivePerSec;
        }
        // With no reports this tick, nothing is sent under "Instances.". AvgPing and the
        // per-second fields are ints, so their averages truncate. For example, pings 10 and 15
        // average to 12.
        if (instanceCount > 0)
        {
            instancesPsi.FPS /= instanceCount;
            instancesPsi.AvgPing /= instanceCount;
            instancesPsi.AvgMsgLoss /= instanceCount;
            instancesPsi.MsgSentPerSec /= instanceCount;
            instancesPsi.MsgRecievePerSec /= instanceCount;
            instancesPsi.BytesSentPerSec /= instanceCount;
            instancesPsi.BytesRecivePerSec /= instanceCount;

            addCountingPramsToStatsD(_statsdClient, instancesPsi, "Instances.");
        }

        var lobbyPrefix = "Lobby.";

        // Passes _lobbyPsi as stored; the helper returns without sending anything when it is null.
        addCountingPramsToStatsD(_statsdClient, _lobbyPsi, lobbyPrefix);

        var lobbyOnline = _onlineStat.GetLobbyOnline();
        var instancesOnline = _onlineStat.GetInstancesOnline();
        // total_online is the sum of the two counts sent on the next two lines.
        _statsdClient.Add<Statsd.Counting>(lobbyPrefix + "total_online", lobbyOnline + instancesOnline);
        _statsdClient.Add<Statsd.Counting>(lobbyPrefix + "lobby_online", lobbyOnline);
        _statsdClient.Add<Statsd.Counting>(lobbyPrefix + "instances_online", instancesOnline);
        _statsdClient.Add<Statsd.Counting>(lobbyPrefix + "instances_count", _lobbyInstances.GetRunningInstanceCount());
        // Sends everything added since the last call; this must come after all Add calls of the
        // tick.
        _statsdClient.Send();

        // Cleared only after sending, so reports that arrive later count toward the next tick.
        _instancesPsi.Clear();
    }

    /// <summary>
    /// Logs the same fields, with the same scaling, as addCountingPramsToStatsD; null is ignored.
    /// </summary>
    private void print(PerformanceStatisticInfo psi)
    {
        if (psi == null)
            return;
        Logger.Send(string.Format("fps = {0}", (int)psi.FPS));
        Logger.Send(string.Format("warn_frames = {0}", psi.WarnFramesCount));
        Logger.Send(string.Format("error_frames = {0}", psi.ErrorFramesCount));
        Logger.Send(string.Format("avg_ping = {0}", psi.AvgPing));
        Logger.Send(string.Format("min_ping = {0}", psi.MinPing));
        Logger.Send(string.Format("max_ping = {0}", psi.MaxPing));
        Logger.Send(string.Format("avg_msg_loss = {0}", (int)(psi.AvgMsgLoss * 100)));
        Logger.Send(string.Format("min_msg_loss = {0}", (int)(psi.MinMsgLoss * 100)));
        Logger.Send(string.Format("max_msg_loss = {0}", (int)(psi.MaxMsgLoss * 100)));                        
        Logger.Send(string.Format("msg_sent = {0}", psi.MsgSentPerSec));
        Logger.Send(string.Format("msg_recieve = {0}", psi.MsgRecievePerSec));
        Logger.Send(string.Format("bytes_sent = {0}", psi.BytesSentPerSec));
        Logger.Send(string.Format("bytes_recive = {0}", psi.BytesRecivePerSec));
    }

    /// <summary>
    /// Loss ratios are multiplied by 100 and truncated, so 0.256 is sent as 25. FPS is truncated to
    /// an int. A null snapshot sends nothing.
    /// </summary>
    private void addCountingPramsToStatsD(Statsd statsdClient, PerformanceStatisticInfo psi, string prefix)
    {
        if (psi == null)
            return;
        statsdClient.Add<Statsd.Counting>(prefix + "fps", (int)psi.FPS);
        statsdClient.Add<Statsd.Counting>(prefix + "warn_frames", psi.WarnFramesCount);
        statsdClient.Add<Statsd.Counting>(prefix + "error_frames", psi.ErrorFramesCount);
        statsdClient.Add<Statsd.Counting>(prefix + "avg_ping", psi.AvgPing);
        statsdClient.Add<Statsd.Counting>(prefix + "min_ping", psi.MinPing);
        statsdClient.Add<Statsd.Counting>(prefix + "max_ping", psi.MaxPing);
        statsdClient.Add<Statsd.Counting>(prefix + "avg_msg_loss", (int)(psi.AvgMsgLoss * 100));
        statsdClient.Add<Statsd.Counting>(prefix + "min_msg_loss", (int)(psi.MinMsgLoss * 100));
        statsdClient.Add<Statsd.Counting>(prefix + "max_msg_loss", (int)(psi.MaxMsgLoss * 100));                        
        statsdClient.Add<Statsd.Counting>(prefix + "msg_sent", psi.MsgSentPerSec);
        statsdClient.Add<Statsd.Counting>(prefix + "msg_recieve", psi.MsgRecievePerSec);
        statsdClient.Add<Statsd.Counting>(prefix + "bytes_sent", psi.BytesSentPerSec);
        statsdClient.Add<Statsd.Counting>(prefix + "bytes_recive", psi.BytesRecivePerSec);
    }
}
