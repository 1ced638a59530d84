/*
 * Records periodic network and timing snapshots of a bot client and writes them to one XML file.
 * Update counts frames to get an FPS figure about once per second. Every ten seconds it appends a
 * snapshot built from uLink's connection statistics and the four timing properties that callers
 * set on this object. The first game entry reported by the lobby supplies the instance id written
 * on the root element. SaveStatistic serialises every snapshot collected so far to the result file
 * given at construction.
 */
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

class BotStatistic : IGameManager
{
    const float _SWAP_TIME = 10;

    /// <summary>
    /// One snapshot. Its timing fields are whole milliseconds, while the BotStatistic properties
    /// they come from are in seconds.
    /// </summary>
    class BotFrameStatistic
    {
        public int FPS;

        public string lastError;
        
        public int avgPing;
        
        public long msgSent;
        
        public long msgRecived;
        
        public long msgRecent;

        public int lobbyInfoResponceTime;
        
        public int authResponceTime;
        
        public int instanceConnectTime;
        
        public int lobbyConnectTime;
        

        private BotFrameStatistic()
        { }

        public static BotFrameStatistic Create( BotStatistic bs )
        {
            BotFrameStatistic item = new BotFrameStatistic();
            item.lastError = uLink.NetworkUtility.GetErrorString( uLink.Network.lastError );

            // Seconds become truncated milliseconds: 0.2537 s is stored as 253.
            item.lobbyInfoResponceTime = (int)( bs.LobbyInfoResponceTime * 1000.0f );
            item.lobbyConnectTime = (int)( bs.LobbyConnectTime * 1000.0f );
            item.authResponceTime = (int)( bs.AuthResponceTime * 1000.0f );
            item.instanceConnectTime = (int)( bs.InstanceConnectTime * 1000.0f );
            
            uLink.NetworkPlayer[] connections = uLink.Network.connections ;

            // With several connections, the last one that has statistics wins; with none, ping and
            // the message counters stay zero.
            foreach( uLink.NetworkPlayer conn in connections )
            {
                uLink.NetworkStatistics stats = conn.statistics;

                if( stats == null )
                    continue;

                item.avgPing = conn.averagePing;
                item.msgSent = stats.messagesSent;
                item.msgRecived = stats.messagesReceived;
                item.msgRecent = stats.messagesResent;
            }

            return item;
        }
    }

    class BotFrameStatisticCollection : List<BotFrameStatistic>
    {
        public BotFrameStatisticCollection() :
            base()
        {}

        /// <summary>
        /// Builds a root frames element that carries the instance id, then one frame element per
        /// snapshot in list order, with each value stored as an attribute.
        /// </summary>
        public XmlDocument ToXML( string instanceId )
        {
            XmlDocument doc =  new XmlDocument();
            XmlElement framesEl = doc.CreateElement( "frames" );

            doc.AppendChild( framesEl );

            XmlAttribute att = doc.CreateAttribute( "instanceId" );
            att.Value = instanceId;
            framesEl.Attributes.Append( att );

            BotFrameStatistic item;

            foreach( var it in this ) {
                item = it;

                XmlElement el = doc.CreateElement( "frame" );
                framesEl.AppendChild( el );

                att = doc.CreateAttribute( "FPS" );
                att.Value = item.FPS.ToString();
                el.Attributes.Append( att );

                att = doc.CreateAttribute( "lastError" );
                att.Value = item.lastError;
                el.Attributes.Append( att );
                
                att = doc.CreateAttribute( "avgPing" );
                att.Value = item.avgPing.ToString();
                el.Attributes.Append( att );
                
                att = doc.CreateAttribute( "msgSent" );
                att.Value = item.msgSent.ToString();
                el.Attributes.Append( att );
                
                att = doc.CreateAttribute( "msgRecived" );
                att.Value = item.msgRecived.ToString();
                el.Attributes.Append( att );

                att = doc.CreateAttribute( "msgRecent" );
                att.Value = item.msgRecent.ToString();
                el.Attributes.Append( att );
                
                att = doc.CreateAttribute( "liRespTime" );
                att.Value = item.lobbyInfoResponceTime.ToString();
                el.Attributes.Append( att );
                
                att = doc.CreateAttribute( "authRespTime" );
                att.Value = item.authResponceTime.ToString();
                el.Attributes.Append( att );

                att = doc.CreateAttribute( "instConnectTime" );
                att.Value = item.instanceConnectTime.ToString();
                el.Attributes.Append( att );

                att = doc.CreateAttribute( "lobbyConnectTime" );
                att.Value = item.lobbyConnectTime.ToString();
                el.Attributes.Append( att );
            }

            return doc;
        }
    }

    /// <summary>
    /// Holds the Time.time of the last snapshot. Because it starts at zero, the first snapshot is
    /// taken once ten seconds of game time have passed.
    /// </summary>
    float _prevSwapTime;
    BotFrameStatisticCollection _botFramesStatistics;

    /// <summary>
    /// _calcFps counts Update calls since _prevFpsCalacTime, and _currFps holds the count from the
    /// last finished window, which lasts just over one second.
    /// </summary>
    int _currFps = 0;

    int _calcFps = 0;

    float _prevFpsCalacTime = 0;

    string _resultFile = string.Empty;

    NetworkManager _networkManager;

    string _instanceId = string.Empty;

    public BotStatistic( NetworkManager networkManager, ILogger logger, string resultFile )
        :base( logger )
    {
        _botFramesStatistics = new BotFrameStatisticCollection();
        _resultFile = resultFile;
        _networkManager = networkManager;
        _networkManager.Lobby.OnEnterGame += onEnterGame;  
    }
    
    private void onEnterGame(int errorCode, string ip, int port, string ticket, string levelName)
    {
        // Unsubscribes on the first call, so later game entries do not change _instanceId; the
        // ticket argument becomes the id written to the XML.
        _networkManager.Lobby.OnEnterGame -= onEnterGame;
        _instanceId = ticket;
    }

    public override void Update()
    {
        _calcFps++;

        // For example, 58 Update calls before more than one second elapses gives _currFps 58 until
        // the next window closes.
        if( Time.time - _prevFpsCalacTime > 1.0f )
        {
            _currFps = _calcFps;
            _calcFps = 0;
            _prevFpsCalacTime = Time.time; 
        }

        if( Time.time - _prevSwapTime < _SWAP_TIME )
            return;

        // The snapshot reads the timing properties as they are now, so later changes appear only
        // in later snapshots.
        BotFrameStatistic bfs = BotFrameStatistic.Create( this );
        bfs.FPS = _currFps;
        _botFramesStatistics.Add( bfs );

        _prevSwapTime = Time.time;

    }

    public void SaveStatistic()
    {
        // Writes everything gathered so far and leaves the collection intact, so a later call
        // writes a longer file.
        XmlDocument doc = _botFramesStatistics.ToXML( _instanceId );
        doc.Save( _resultFile );
    }

    public float LobbyInfoResponceTime { get; set; }
    
    public float AuthResponceTime { get; set; }
    
    public float InstanceConnectTime { get; set; }

    public float LobbyConnectTime { get; set; }
}
