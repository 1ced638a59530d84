using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Assets.Scripts.CommonServerData;
using Jalvivio.Utils.Sockets;
using Shooter.Transport;
using Shooter.Transport.Protocol;
using Xunit;

public class LiveTests
{
    private class TestLogger : ILogger
    {
        public override void Init() { }
        public override void Send(string message) { }
        public override void Send(string message, ErrorLevel level) { }
        public override void Send(string title, string message, ErrorLevel level) { }
        public override void AddExtra(string title, string value) { }
        public override void AddTag(string title, string value) { }
    }

    // A command as the auth stand-in puts it on the wire and the lobby's connection reads it back.
    private static ISocketCommand Received(string code, params object[] parameters)
    {
        ISocketCommand command = ServerCommandPool.Instance.GetTcpCommand("AS", code, null);
        foreach (object p in parameters)
        {
            if (p is int) command.AddParameter((int)p); else command.AddParameter((string)p);
        }
        string message = command.ToNetStringMessage();
        ISocketCommand line = ServerCommandPool.Instance.GetTcpCommandRaw(message.Substring(message.IndexOf("\r\n\r\n") + 4).TrimEnd('\x0001'), null);
        line.SaveParameters = false;
        line.Reset();
        return line;
    }

    [Fact]
    public void PushedRemoteConfigIsDecodedAndApplied()
    {
        // The stand-in's encoding: zlib, then Base64 (the lobby's XOR key is empty).
        byte[] xml = Encoding.UTF8.GetBytes("<RemoteXmlConfig EnabledGuilds=\"true\" GameRanks=\"3,7,9\"/>");
        MemoryStream packed = new MemoryStream();
        using (ZLibStream zlib = new ZLibStream(packed, CompressionLevel.Optimal))
            zlib.Write(xml, 0, xml.Length);
        string encoded = Convert.ToBase64String(packed.ToArray());

        AppConfig cfg = new AppConfig();
        TransportManager transport = new LobbyTransportManager(new TestLogger(), cfg);
        ServerDataCollections data = new ServerDataCollections(cfg, new GameEventManager());
        data.SetLogger(new TestLogger());
        data.SetTransportManager(transport);
        transport.TcpManager.GetSystem<SystemAuthServer>().Dispatch(Received("XC", encoded, "remoteconfig.xml"), null);

        Assert.Equal(encoded, data.sRemoteXMLConfig);
        Assert.True(RemoteXmlConfig.EnabledGuilds);
        Assert.Equal(new[] { 3, 7, 9 }, RemoteXmlConfig.RankingList);
    }

    [Fact]
    public void AuthKickReachesTheLobbyAsLoginKick()
    {
        SystemAuthServer system = new SystemAuthServer();
        int kicked = -1;
        system.LoginKick += loginId => kicked = loginId;
        system.Dispatch(Received("LK", 42), null);
        Assert.Equal(42, kicked);
    }

    [Fact]
    public void GraphiteCountersGoToTheStatsdPort()
    {
        using (UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            listener.Client.ReceiveTimeout = 5000;
            int port = ((IPEndPoint)listener.Client.LocalEndPoint).Port;
            ILogger logger = new TestLogger();
            GraphiteDataAgregator graphite = new GraphiteDataAgregator(logger, new OnlineStatisticManager(logger, 1f, null),
                new PerformanceStatisticsManager(logger), new NodeManager.InstanceCollection(), "shooter", "127.0.0.1", port);
            graphite.SetPerformanceStatisticInfo(new PerformanceStatisticInfo { FPS = 30 }, "ticket");
            graphite.OnTimer();

            IPEndPoint from = null;
            string sent = Encoding.UTF8.GetString(listener.Receive(ref from));
            Assert.Contains("shooter.Instances.fps:30|c", sent);
            Assert.Contains("shooter.Lobby.instances_count:0|c", sent);
        }
    }
}
