/*
 * Holds the application-wide configuration, filled mostly by Read from an XML resource whose root
 * is a settings element. Read looks up each known child element, copies any attribute or inner
 * text it finds into fields, and leaves the field defaults in place for anything absent. Callers
 * then read the values through the getters. Sections for the lobby server are read only if
 * IsLobbyServer was set to true before Read runs. Camera positions, crosshair positions and bullet
 * speeds for each person type are stored at runtime through the Add methods and looked up through
 * the Get methods. One shared instance is reached through the static Instance property after a
 * caller passes it to Set.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using UnityEngine;


/// <summary>
/// This class is responsible for global configuration and world settings
/// </summary>
class AppConfig : IAppConfig
{
	/// <summary>
	/// Returns whatever was last passed to Set; the class never assigns the static field itself, so
	/// this is null until Set has been called.
	/// </summary>
	public static AppConfig Instance
	{
		get { return instance; }
	}

	private static AppConfig instance = null;

    /// <summary>
    /// Replaces the shared instance; references that callers fetched earlier keep pointing at the
    /// old object.
    /// </summary>
    public static void Set(AppConfig theInstance)
    {
        instance = theInstance;
    }

    /// rating server connection information
	public string                      RatingIP          { get; protected set; }
    /// <summary>
    /// RatingIP and RatingPort are written only from the host and port attributes of rating_server,
    /// so they stay null and 0 when that element or attribute is absent.
    /// </summary>
    public int                         RatingPort        { get; protected set; }
    
    public string AuthConnectionError { get; set; }

    /// <summary>
    /// The Url and Xml pair for each platform is filled together from the url and xml attributes of
    /// update_res_android, update_res_ios or update_res_tricolor, and stays null when the element
    /// is absent.
    /// </summary>
    public string UpdateResAndroidUrl { get; set; }
    public string UpdateResAndroidXml { get; set; }

    public string UpdateResIosUrl { get; set; }
    public string UpdateResIosXml { get; set; }

    public string UpdateResTricolorUrl { get; set; }
    public string UpdateResTricolorXml { get; set; }

	/// <summary>
	/// Read checks this flag, so it must be set through IsLobbyServer before Read for
	/// lobby_udp_info, master_server and instance_server to be read.
	/// </summary>
	bool               isLobbyServer          = false;

	// dispatcher server
	int                dispatcherPort         = 0;
    string dispatcherIP = String.Empty;
    string dispatcherKey = String.Empty;

    ///lobby
    int lobbyMaxConnections = 0;
    bool lobbyUseNat = false;
    int lobbySelfUdpPort = 0;
    string lobbySelfUdpIP = String.Empty;

	// master server
	int                masterServerPort       = 0;
    string masterServerIP = String.Empty;

	
	/// <summary>
	/// Not read from XML; changed only through EnableUlink.
	/// </summary>
	protected bool enableUlink = false;

	/// <summary>
	/// When true, Read skips payment_url, so paymentUrl keeps whatever value was assigned
	/// elsewhere; the PaymentUrl getter also logs this flag.
	/// </summary>
	protected bool overridePaymentUrl = false;

    private int p2pLobbyConnect_port = 0;
    private int p2pLobbyConnect_interval = 0;
    private int p2pLobbyConnect_maxConnections = 0;

    /// <summary>
    /// Unlike the lobby section, the self-connect section takes a shiftport attribute rather than a
    /// port.
    /// </summary>
    private int p2pSelfConnect_shiftport = 0;
    private int p2pSelfConnect_interval = 0;
    private int p2pSelfConnect_maxConnections = 0;

    private bool allowCheat;

    /// <summary>
    /// Filled from the inner text of emeraldHack by Convert.ToBoolean, which accepts "true" or
    /// "false" in any letter case and throws on other text.
    /// </summary>
    private bool bEmeraldHack;

    /// <summary>
    /// Stays null until Read finds a riak element, so RiakNodeInfos can return null.
    /// </summary>
    private List<RiakNodeInfo> riakNodeInfos;

    protected bool fakeAuth;

    /// <summary>
    /// GraphitePrefix, StatsDHost, GraphiteEnable and StatsDPort are public fields, filled from the
    /// graphite element.
    /// </summary>
    public string GraphitePrefix = String.Empty;
    public string StatsDHost = String.Empty;
	// stats
	bool                     ulinkstats_enable  = false;
	int                      ulinkstats_interval  = 0;
    public bool GraphiteEnable = false;
    public int StatsDPort = 0;
	
	// affiliate
	int                      affiliateId;
	int                      subAffiliateId;
	/// <summary>
	/// Defaults to null, unlike the string fields around it, which default to String.Empty.
	/// </summary>
	string                   affiliateParam     = null;

    /// <summary>
    /// Created with the config object; Read hands the social_networks element to its ParseSocials
    /// method.
    /// </summary>
    private Settings settings = new Settings();
    public Settings Settings
    {
        get { return settings; }
    }

    /// <summary>
    /// The sos defaults are host "localhost", port 4444 and enabled; each is replaced only by the
    /// matching attribute of the sos element.
    /// </summary>
    private string sosIp = "localhost";
    private int sosPort = 4444;
    private bool sosEnabled = true;

    /// <summary>
    /// Not read from XML; changed only through the ConnectionTimeout property.
    /// </summary>
    private int connectionTimeout = 5000;

    /// dispatcher server
    public string DispatcherIP { get { return dispatcherIP; } }
    public int DispatcherPort { get { return dispatcherPort; } }
    public string DispatcherKey { get { return dispatcherKey; } }

    /// lobby
    public int LobbyMaxConnections { get { return lobbyMaxConnections; } }
    public bool LobbyUseNat { get { return lobbyUseNat; } }
    public string LobbySelfUdpIP { get { return lobbySelfUdpIP; } }
    public int LobbySelfUdpPort { get { return lobbySelfUdpPort; } }

    /// master server
    public string MasterServerIP { get { return masterServerIP; } }
    public int MasterServerPort { get { return masterServerPort; } }

    /// default language id in which the start languages selection dialog should be opened
    protected int defaultLanguage = 1033;
    public int DefaultLanguage
    {
        get { return defaultLanguage; }
    }

    /// langauges which should not be displayed in languge selection list
    protected List<int> excludedLanguages = new List<int>();
    public List<int> ExcludedLanguages
    {
        get { return excludedLanguages; }
    }

    // payment
    private string paymentCurrency = String.Empty;

	protected string paymentUrl = String.Empty;

    //For google Market
    protected string googlePaymentUrl = String.Empty;

    protected string freeUrl = String.Empty;

    protected string tournamentUrl = String.Empty;
    protected string tournamentImage = String.Empty;
    protected string tournamentText = String.Empty;
    protected string tournamentTitle = String.Empty;
    protected string tournamentDate = String.Empty;

    // Secondary connection
    string p2pLobbyConnect_host = String.Empty;

    string p2pLobbyConnect_pwd = String.Empty;
    string p2pLobbyConnect_type = String.Empty;

    /// <summary>
    /// Also the value restored when the FriendGiftLimit text is not an integer.
    /// </summary>
    int friendGiftLimit = 5;

    string p2pSelfConnect_host = String.Empty;
    string p2pSelfConnect_pwd = String.Empty;
    string p2pSelfConnect_type = String.Empty;

    /// <summary>
    /// Replaced from ping_warning; the value is parsed with the invariant culture, so "0.5" reads
    /// as 0.5 on every system locale.
    /// </summary>
    protected float pingWarningThreshold = 0.7f;

    /// <summary>
    /// Default of 30 * 1000 = 30000; a groupCreationTime element replaces it with its integer text
    /// as written.
    /// </summary>
    private int groupCreationTime = 30 * 1000;
    /// <summary>
    /// RiakGuildTableName is derived from this name, so the default gives "LoginInfo_Guild".
    /// </summary>
    private string riakTableName = "LoginInfo";

    /// <summary>
    /// Cleared and rebuilt only when srv_connection is present; otherwise it keeps its previous
    /// entries.
    /// </summary>
    protected List<IPEndPoint> authServerEndPoints = new List<IPEndPoint>();
    protected List<string> graphServers = new List<string>();

    public float CameraApproachSpeed = 15.0f;
    public float CameraRestoreSpeed = 15.0f;
    public float CameraDelay = 0.2f;

    public bool IsFirstEnter = true;

    public int chatMessageTime = 30;

    public int MaxBeginnersTutorialCounter = 3;

    public int MaxAdvancedTutorialCounter = 6;

    /// <summary>
    /// A mutable person type and position pair; AddCameraPosition keeps at most one entry per
    /// person type in cameraPositions.
    /// </summary>
    class CameraPositionDesc
    {
        public Assets.Scripts.CommonServerData.Entries.PersonType personType;
        public Vector3 position;
    }

    List<CameraPositionDesc> cameraPositions = new List<CameraPositionDesc>();

    class CrosshairPositionDesc
    {
        public Assets.Scripts.CommonServerData.Entries.PersonType personType;
        public Vector2 position;
    }

    List<CrosshairPositionDesc> crosshairPositions = new List<CrosshairPositionDesc>();

    class BulletSppedDesc
    {
        public Assets.Scripts.CommonServerData.Entries.PersonType personType;
        public float speed;
    }

    /// <summary>
    /// Read adds a node only when all four of hostName, uniqueId, riakPbcPort and PoolSize are
    /// present on it.
    /// </summary>
    public class RiakNodeInfo
    {
        public string hostName;
        public string uniqueId;
        public int poolSize;
        public int pbcPort;
    }

    /// <summary>
    /// Keyed by person type, so each type has at most one speed; GetBulletSpeed falls back to 20
    /// for types never added.
    /// </summary>
    Dictionary<Assets.Scripts.CommonServerData.Entries.PersonType, float> bulletSpeedList = new Dictionary<Assets.Scripts.CommonServerData.Entries.PersonType, float>();

    /// <summary>
    /// Scans the list linearly, overwrites the position of a matching entry, and appends a new
    /// entry only if none matched. The loop does not break, but entries are added only here, so at
    /// most one can match.
    /// </summary>
    public void AddCameraPosition(Assets.Scripts.CommonServerData.Entries.PersonType personType, Vector3 position)
    {
        bool found = false;
        for (int i = 0; i < cameraPositions.Count; i++)
        {
            if (cameraPositions[i].personType == personType)
            {
                cameraPositions[i].position = position;
                found = true;
            }
        }

        if (!found)
        {
            cameraPositions.Add(new CameraPositionDesc() { personType = personType, position = position });
        }
    }

    /// <summary>
    /// Sets found to true and returns the stored position on the first match. Otherwise it sets
    /// found to false and returns Vector3.zero, so callers must check found because zero could also
    /// be a stored position.
    /// </summary>
    public Vector3 GetCameraPosition(Assets.Scripts.CommonServerData.Entries.PersonType personType, ref bool found)
    {
        for (int i = 0; i < cameraPositions.Count; i++)
        {
            if (cameraPositions[i].personType == personType)
            {
                found = true;
                return cameraPositions[i].position;
            }
        }
        found = false;
        return Vector3.zero;
    }

    /// <summary>
    /// Works like AddCameraPosition on the crosshair list: it updates a match or appends one new
    /// entry.
    /// </summary>
    public void AddCrosshairPosition(Assets.Scripts.CommonServerData.Entries.PersonType personType, Vector2 position)
    {
        bool found = false;
        for (int i = 0; i < crosshairPositions.Count; i++)
        {
            if (crosshairPositions[i].personType == personType)
            {
                crosshairPositions[i].position = position;
                found = true;
            }
        }

        if (!found)
        {
            crosshairPositions.Add(new CrosshairPositionDesc() { personType = personType, position = position });
        }
    }

    /// <summary>
    /// The indexer inserts a new key or overwrites an existing one, so a repeated call for the same
    /// type keeps only the last speed.
    /// </summary>
    public void AddBulletSpeed(Assets.Scripts.CommonServerData.Entries.PersonType personType, float speed)
    {
        bulletSpeedList[personType] = speed;
    }

    /// <summary>
    /// Example: for a type never passed to AddBulletSpeed this returns 20f; after
    /// AddBulletSpeed(type, 35f) it returns 35f.
    /// </summary>
    public float GetBulletSpeed(Assets.Scripts.CommonServerData.Entries.PersonType personType)
    {
        return bulletSpeedList.ContainsKey(personType) ? bulletSpeedList[personType] : 20f;
    }

    /// <summary>
    /// Same contract as GetCameraPosition: found is false and Vector2.zero is returned when the
    /// type has no stored position.
    /// </summary>
    public Vector2 GetCrosshairPosition(Assets.Scripts.CommonServerData.Entries.PersonType personType, ref bool found)
    {
        for (int i = 0; i < crosshairPositions.Count; i++) 
        {
            if (crosshairPositions[i].personType == personType) 
            {
                found = true;
                return crosshairPositions[i].position;
            }
        }
        found = false;
        return Vector2.zero;
    }

    /// <summary>
    /// Has a protected setter and is not assigned by the shown code.
    /// </summary>
    public string LocalIP { get; protected set; }
	
	/// <summary>
	/// Returns silently on a null resource, a null Xml document or a missing settings root, keeping
	/// all current values. After that each section is independent and optional. A non-numeric value
	/// passed to Convert.ToInt32 or int.Parse throws, which stops Read and leaves the later
	/// sections at their previous values.
	/// </summary>
	public override void Read(IResource resource) 
	{
        if (resource == null)
        {
            return;
        }

        XmlDocument doc = resource.Xml;

        if (doc == null)
        {
            return;
        }

		// The indexer returns the first child element named settings, here the document root; a
		// file with a different root name is ignored entirely.
		XmlNode settingsNode = doc["settings"];
		if (settingsNode == null) 
		{
			return;
		}
        
        // enabled is compared with "true" exactly, so "True" or "TRUE" turns sos off; the tracking
        // section below lowercases its flag instead.
        XmlNode sosNode = settingsNode["sos"];
        if (sosNode != null)
        {
            if (sosNode.Attributes["enabled"] != null)
            {
                SosEnabled = sosNode.Attributes["enabled"].Value == "true";
            }
            if (sosNode.Attributes["ip"] != null)
            {
                SosIp = sosNode.Attributes["ip"].Value;
            }

            if (sosNode.Attributes["port"] != null)
            {
                SosPort = Convert.ToInt32(sosNode.Attributes["port"].Value);
            }
        }

        XmlNode sentryNode = settingsNode["sentry"];
        if (sentryNode != null)
        {
            if (sentryNode.Attributes["enabled"] != null)
            {
                SentryEnabled = sentryNode.Attributes["enabled"].Value == "true";
            }

            if (sentryNode.Attributes["dsn_url"] != null)
            {
                DsnUrl = sentryNode.Attributes["dsn_url"].Value;
            }
        }

        // The value attribute is required; an element without it leaves the 0.7 default.
        XmlNode pingWarningNode = settingsNode["ping_warning"];
        if ((pingWarningNode != null) && (pingWarningNode.Attributes["value"] != null))
        {
            pingWarningThreshold = Convert.ToSingle(pingWarningNode.Attributes["value"].Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        XmlNode analyticsNode = settingsNode["tracking"];
        if (analyticsNode != null)
        {
            if (analyticsNode.Attributes["fts_enable"] != null)
            {
                // ToLower makes this flag case-insensitive, so "TRUE" enables analytics, unlike
                // the exact checks used for sos, sentry and graphite.
                AnalyticsEnable = analyticsNode.Attributes["fts_enable"].Value.ToLower() == "true";
            }

            if (analyticsNode.Attributes["fts_url"] != null)
            {
                AnalyticsUrl = analyticsNode.Attributes["fts_url"].Value;
            }

            if (analyticsNode.Attributes["fts_project"] != null)
            {
                AnalyticsProjectKey = analyticsNode.Attributes["fts_project"].Value;
            }
        }

        // Each attribute is optional and overwrites only its own field; port, interval and
        // maxConnections must be integer text or Convert.ToInt32 throws.
        XmlNode p2pLobbyConnect = settingsNode["p2pLobbyConnect"];
        if (p2pLobbyConnect != null)
        {
            if (p2pLobbyConnect.Attributes["host"] != null)
            {
                p2pLobbyConnect_host = p2pLobbyConnect.Attributes["host"].Value;
            }

            if (p2pLobbyConnect.Attributes["port"] != null)
            {
                p2pLobbyConnect_port = Convert.ToInt32(p2pLobbyConnect.Attributes["port"].Value);
            }

            if (p2pLobbyConnect.Attributes["pwd"] != null)
            {
                p2pLobbyConnect_pwd = p2pLobbyConnect.Attributes["pwd"].Value;
            }

            if (p2pLobbyConnect.Attributes["interval"] != null)
            {
                p2pLobbyConnect_interval = Convert.ToInt32(p2pLobbyConnect.Attributes["interval"].Value);
            }

            if (p2pLobbyConnect.Attributes["maxConnections"] != null)
            {
                p2pLobbyConnect_maxConnections = Convert.ToInt32(p2pLobbyConnect.Attributes["maxConnections"].Value);
            }

            if (p2pLobbyConnect.Attributes["type"] != null)
            {
                p2pLobbyConnect_type = p2pLobbyConnect.Attributes["type"].Value;
            }
        }

        XmlNode p2pSelfConnect = settingsNode["p2pSelfConnect"];
        if (p2pSelfConnect != null)
        {
            if (p2pSelfConnect.Attributes["host"] != null)
            {
                p2pSelfConnect_host = p2pSelfConnect.Attributes["host"].Value;
            }

            if (p2pSelfConnect.Attributes["shiftport"] != null)
            {
                p2pSelfConnect_shiftport = Convert.ToInt32(p2pSelfConnect.Attributes["shiftport"].Value);
            }

            if (p2pSelfConnect.Attributes["pwd"] != null)
            {
                p2pSelfConnect_pwd = p2pSelfConnect.Attributes["pwd"].Value;
            }

            if (p2pSelfConnect.Attributes["interval"] != null)
            {
                p2pSelfConnect_interval = Convert.ToInt32(p2pSelfConnect.Attributes["interval"].Value);
            }

            if (p2pSelfConnect.Attributes["maxConnections"] != null)
            {
                p2pSelfConnect_maxConnections = Convert.ToInt32(p2pSelfConnect.Attributes["maxConnections"].Value);
            }

            if (p2pSelfConnect.Attributes["type"] != null)
            {
                p2pSelfConnect_type = p2pSelfConnect.Attributes["type"].Value;
            }
        }

        // The dispatcher ip, port and key are read for every instance, lobby or not.
        XmlNode dispatcherNode = settingsNode["dispatcher"];

        if (dispatcherNode != null)
        {
            if (dispatcherNode.Attributes["ip"] != null)
            {
                dispatcherIP = dispatcherNode.Attributes["ip"].Value;
            }
            if (dispatcherNode.Attributes["port"] != null)
            {
                dispatcherPort = Convert.ToInt32(dispatcherNode.Attributes["port"].Value);
            }
            if (dispatcherNode.Attributes["key"] != null)
            {
                dispatcherKey = dispatcherNode.Attributes["key"].Value;
            }
        }

        // Lobby-only sections; on a non-lobby instance these fields keep their defaults even if
        // the XML contains them.
        if(isLobbyServer)
        {
            XmlNode lobbySelfUdpInfoNode = settingsNode["lobby_udp_info"];

            if (lobbySelfUdpInfoNode != null)
            {
                if (lobbySelfUdpInfoNode.Attributes["ip"] != null)
                {
                    lobbySelfUdpIP = lobbySelfUdpInfoNode.Attributes["ip"].Value;
                }
                if (lobbySelfUdpInfoNode.Attributes["port"] != null)
                {
                    lobbySelfUdpPort = Convert.ToInt32(lobbySelfUdpInfoNode.Attributes["port"].Value);
                }

                if (lobbySelfUdpInfoNode.Attributes["MaxConnections"] != null)
                {
                    lobbyMaxConnections = Convert.ToInt32(lobbySelfUdpInfoNode.Attributes["MaxConnections"].Value);
                }
                if (lobbySelfUdpInfoNode.Attributes["use_nat"] != null)
                {
                    // Only the exact text "true" enables NAT; any other value sets it to false.
                    lobbyUseNat = lobbySelfUdpInfoNode.Attributes["use_nat"].Value == "true";
                }
            }
            
            XmlNode masterServerNode = settingsNode["master_server"];

            if (masterServerNode != null)
            {
                if (masterServerNode.Attributes["ip"] != null)
                {
                    masterServerIP = masterServerNode.Attributes["ip"].Value;
                }
                if (masterServerNode.Attributes["port"] != null)
                {
                    masterServerPort = Convert.ToInt32(masterServerNode.Attributes["port"].Value);
                }
            }

            XmlNode instanceNode = settingsNode["instance_server"];

            if (instanceNode != null)
            {
                if (instanceNode.Attributes["group"] != null)
                {
                    this.InstanceServerName = instanceNode.Attributes["group"].Value;
                }
                if (instanceNode.Attributes["logs"] != null)
                {
                    this.InstanceServerLogsFolder = instanceNode.Attributes["logs"].Value;
                }
            }

            // Falls back to "shooter" when instance_server or its group attribute is missing or
            // empty; on a non-lobby instance InstanceServerName stays null.
            if (String.IsNullOrEmpty(InstanceServerName))
            {
                InstanceServerName = "shooter";
            }
        }

        // Only child elements named host count, and an endpoint is added only when it has a
        // non-empty ip and a port above 0. For example, a host with port="0" or no ip attribute is
        // skipped.
        XmlNode authConnectionNode = settingsNode["srv_connection"];

        if (authConnectionNode != null)
        {
            // Clearing first makes a second Read replace the endpoint list rather than add to it.
            authServerEndPoints.Clear();
            foreach (XmlNode node in authConnectionNode.ChildNodes)
            {
                if (node.Name != "host")
                    continue;

                // Starting at -1 makes a host without a port attribute fail the port > 0 test.
                int port = -1;
                string ip = string.Empty;

                if (node.Attributes["ip"] != null)
                {
                    ip = node.Attributes["ip"].Value;
                }

                if (node.Attributes["port"] != null)
                {
                    port = Convert.ToInt32(node.Attributes["port"].Value);
                }

                if (port > 0 && !String.IsNullOrEmpty(ip))
                {
                    // IPAddress.Parse throws a FormatException on text that is not an address
                    // rather than returning null.
                    IPAddress address = IPAddress.Parse(ip);
                    if (address != null)
                    {
                        authServerEndPoints.Add(new IPEndPoint(address, port));
                    }
                }
            }
        }

        XmlNode riaknode = settingsNode["riak"];

        if (riaknode != null)
        {
            // A new list replaces any earlier one, so only the nodes in the latest riak element
            // remain.
            this.riakNodeInfos = new List<RiakNodeInfo>();
            
            if (riaknode.Attributes["LoginTableName"] != null)
            {
                this.riakTableName = riaknode.Attributes["LoginTableName"].Value;
            }
            
            foreach (XmlNode node in riaknode.ChildNodes)
            {
                if (node.Name != "node")
                    continue;

                // Each missing attribute triggers continue, which discards the partly filled info;
                // only nodes carrying all four attributes reach the Add below.
                RiakNodeInfo info = new RiakNodeInfo();

                if (node.Attributes["hostName"] != null)
                {
                    info.hostName = node.Attributes["hostName"].Value;
                }
                else
                {
                    continue;
                }

                if (node.Attributes["uniqueId"] != null)
                {
                    info.uniqueId = node.Attributes["uniqueId"].Value;
                }
                else
                {
                    continue;
                }

                if (node.Attributes["riakPbcPort"] != null)
                {
                    info.pbcPort = Convert.ToInt32(node.Attributes["riakPbcPort"].Value);
                }
                else
                {
                    continue;
                }

                if (node.Attributes["PoolSize"] != null)
                {
                    info.poolSize = Convert.ToInt32(node.Attributes["PoolSize"].Value);
                }
                else
                {
                    continue;
                }

                this.riakNodeInfos.Add(info);
            }
        }

        XmlNode graphiteNode = settingsNode["graphite"];

        if (graphiteNode != null)
        {
            if (graphiteNode.Attributes["enabled"] != null)
            {
                GraphiteEnable = graphiteNode.Attributes["enabled"].Value == "true";
            }

            if (graphiteNode.Attributes["prefix"] != null)
            {
                GraphitePrefix = graphiteNode.Attributes["prefix"].Value;
            }

            if (graphiteNode.Attributes["StatsDHost"] != null)
            {
                StatsDHost = graphiteNode.Attributes["StatsDHost"].Value;
            }

            if (graphiteNode.Attributes["StatsDPort"] != null)
            {
                // int.Parse throws on non-numeric text, like the Convert.ToInt32 calls elsewhere
                // in Read.
                StatsDPort = int.Parse(graphiteNode.Attributes["StatsDPort"].Value);
            }
        }

        XmlNode fakeAuthNode = settingsNode["fake_auth"];
        if (fakeAuthNode != null)
        {
            // Convert.ToBoolean on the inner text accepts "true" or "false" in any case and throws
            // on anything else, such as "1".
            fakeAuth = Convert.ToBoolean(fakeAuthNode.InnerText);
        }
            
        XmlNode helpUrlNode = settingsNode["help_url"];
        if (helpUrlNode != null)
        {
            this.helpUrl = helpUrlNode.InnerText;
        }
        
        XmlNode registerUrlNode = settingsNode["register_url"];
        if (registerUrlNode != null)
        {
            this.registerUrl = registerUrlNode.InnerText;
        }
        
        // TryParse sets the out field to 0 when parsing fails, so the explicit reset is needed to
        // restore 5; for example, the text "abc" yields 5 and not 0.
        XmlNode giftNode = settingsNode["FriendGiftLimit"];
        if (giftNode != null)
        {
            if (!Int32.TryParse(giftNode.InnerText, out this.friendGiftLimit))
            {
                this.friendGiftLimit = 5;
            }
        }

        XmlNode rgcNode = settingsNode["groupCreationTime"];
        if (rgcNode != null)
        {
            this.groupCreationTime = Convert.ToInt32(rgcNode.InnerText);
        }

        XmlNode allowCheatNode = settingsNode["allowCheat"];
        if (allowCheatNode != null)
        {
            this.allowCheat = Convert.ToBoolean(allowCheatNode.InnerText);
        }

        XmlNode chatMessageTimeNode = settingsNode["chat_message_time"];
        if (chatMessageTimeNode != null)
        {
            chatMessageTime = Convert.ToInt32(chatMessageTimeNode.InnerText);
        }

        XmlNode EmeraldHackNode = settingsNode["emeraldHack"];
        if (EmeraldHackNode != null)
        {
            this.bEmeraldHack = Convert.ToBoolean(EmeraldHackNode.InnerText);
        }

        XmlNode languageNode = settingsNode["default_language"];
        if (languageNode != null)
        {
            this.defaultLanguage = Convert.ToInt32(languageNode.InnerText);
        }

        // The inner text is split on commas and each piece is converted, so "3,7" appends 3 and 7.
        // An empty piece, as from a trailing comma, makes Convert.ToInt32 throw.
        XmlNode excludedLanguagesNode = settingsNode["excluded_languages"];
        if (excludedLanguagesNode != null)
        {
            string[] exclLngs = excludedLanguagesNode.InnerText.Split(',');
            for (var i = 0; i < exclLngs.Length; i++)
            {
                excludedLanguages.Add(Convert.ToInt32(exclLngs[i]));
            }
        }

		// These attributes go through Convert.ToBoolean, so "True" also enables stats here, while
		// "yes" throws.
		XmlNode ulinkstatsNode = settingsNode["uLinkStats"];

		if (ulinkstatsNode != null) {
			if (ulinkstatsNode.Attributes["enable"] != null) 
			{
				ulinkstats_enable   = Convert.ToBoolean(ulinkstatsNode.Attributes["enable"].Value);
			}

			if (ulinkstatsNode.Attributes["interval"] != null) 
			{
				ulinkstats_interval = Convert.ToInt32(ulinkstatsNode.Attributes["interval"].Value);
			}
		}

        // Skipped when overridePaymentUrl is set; payment_url_google and free_url below are read
        // either way.
        if (!overridePaymentUrl)
        {
            XmlNode paymentUrlNode = settingsNode["payment_url"];
            if (paymentUrlNode != null)
            {
                this.paymentUrl = paymentUrlNode.InnerText;
            }
		}

        XmlNode paymentUrlNode_google = settingsNode["payment_url_google"];
        if (paymentUrlNode_google != null)
        {
            this.googlePaymentUrl = paymentUrlNode_google.InnerText;
        }   

        XmlNode freeUrlNode = settingsNode["free_url"];
        if (freeUrlNode != null)
        {
            this.freeUrl = freeUrlNode.InnerText;
        }

        // Parsing of the social_networks element is left entirely to the Settings object.
        XmlNode socialNode = settingsNode["social_networks"];

		if (socialNode != null)
		{
            this.Settings.ParseSocials(socialNode);
		}

		XmlNode ratingServerNode = settingsNode["rating_server"];
		
		if (ratingServerNode != null) 
		{
            if (ratingServerNode.Attributes["host"] != null)
			{
                RatingIP = ratingServerNode.Attributes["host"].Value;
			}
			
			if (ratingServerNode.Attributes["port"] != null) 
			{
                RatingPort = Convert.ToInt32(ratingServerNode.Attributes["port"].Value);
			}
		}

        // Both the url and xml attributes are read straight from the element, so each update_res
        // element is expected to carry both.
        XmlNode updateResAndroidNode = settingsNode["update_res_android"];

        if (updateResAndroidNode != null)
        {
            UpdateResAndroidUrl = updateResAndroidNode.Attributes["url"].Value;
            UpdateResAndroidXml = updateResAndroidNode.Attributes["xml"].Value;
        }

        XmlNode updateResIosNode = settingsNode["update_res_ios"];

        if (updateResIosNode != null)
        {
            UpdateResIosUrl = updateResIosNode.Attributes["url"].Value;
            UpdateResIosXml = updateResIosNode.Attributes["xml"].Value;
        }

        XmlNode updateResTricolorNode = settingsNode["update_res_tricolor"];

        if (updateResTricolorNode != null)
        {
            UpdateResTricolorUrl = updateResTricolorNode.Attributes["url"].Value;
            UpdateResTricolorXml = updateResTricolorNode.Attributes["xml"].Value;
        }
    }

	/// <summary>
	/// Read-only views of fields set by Read; values fall back to the field defaults when the XML
	/// omits them.
	/// </summary>
	public bool uLinkStats_Enable	{get{ return ulinkstats_enable; } }
	public int  uLinkStats_Interval {get{ return ulinkstats_interval; } }
    public List<RiakNodeInfo> RiakNodeInfos { get { return riakNodeInfos; } }
    public string RiakTableName { get { return riakTableName; } }
    /// <summary>
    /// Derived on every get from the current table name, so it follows a LoginTableName read from
    /// the riak element.
    /// </summary>
    public string RiakGuildTableName { get { return riakTableName + "_Guild"; } }
    public int GroupCreationTime { get { return groupCreationTime; } }
    public bool AllowCheat { get { return allowCheat; } }
    public bool EmeraldHack { get { return bEmeraldHack; } }
    public int FriendGiftLimit { get { return friendGiftLimit; } }

    public string P2PLobbyConnect_host { get { return p2pLobbyConnect_host; } }
    public int P2PLobbyConnect_port { get { return p2pLobbyConnect_port; } }
    public string P2PLobbyConnect_pwd { get { return p2pLobbyConnect_pwd; } }
    public int P2PLobbyConnect_interval { get { return p2pLobbyConnect_interval; } }
    public int P2PLobbyConnect_maxConnections { get { return p2pLobbyConnect_maxConnections; } }
    public string P2PLobbyConnect_type { get { return p2pLobbyConnect_type; } }

    public string P2PSelfConnect_host { get { return p2pSelfConnect_host; } }
    public int P2PSelfConnect_shiftport { get { return p2pSelfConnect_shiftport; } }
    public string P2PSelfConnect_pwd { get { return p2pSelfConnect_pwd; } }
    public int P2PSelfConnect_interval { get { return p2pSelfConnect_interval; } }
    public int P2PSelfConnect_maxConnections { get { return p2pSelfConnect_maxConnections; } }
    public string P2PSelfConnect_type { get { return p2pSelfConnect_type; } }

    public bool SosEnabled
    {
        get { return sosEnabled; }
        set { sosEnabled = value; }
    }

    public string SosIp
    {
        get { return sosIp; }
        set { sosIp = value; }
    }

    public int SosPort
    {
        get { return sosPort; }
        set { sosPort = value; }
    }

    /// <summary>
    /// Overrides the base member and stores into connectionTimeout, whose default is 5000.
    /// </summary>
    public override int ConnectionTimeout
    {
        get { return connectionTimeout; }
        set { connectionTimeout = value; }
    }

    public List<IPEndPoint> AuthServerEndPoints
    {
        get { return authServerEndPoints; }
        set { authServerEndPoints = value; }
    }

    public override bool IsLobbyServer
    {
        get { return isLobbyServer; }
        set { isLobbyServer = value; }
    }

    /// <summary>
    /// True only for Standalone, Web or Editor; since Platform yields Android here, this returns
    /// false.
    /// </summary>
    public bool UseKeyboard
    {
        get
        {
            return Platform == TargetPlatform.Standalone ||
                Platform == TargetPlatform.Web ||
                Platform == TargetPlatform.Editor;
        }
    }

    /// <summary>
    /// Returns TargetPlatform.Android on every call, so Platform and every member that switches on
    /// it resolve as Android.
    /// </summary>
    public static TargetPlatform GetCurrentPlatform()
    {
        return TargetPlatform.Android;
    }

    /// <summary>
    /// Forwards to the static GetCurrentPlatform on each get rather than caching a value.
    /// </summary>
    public TargetPlatform Platform
    {
        get { return AppConfig.GetCurrentPlatform(); }
    }

    private string gameToken = String.Empty;
    public virtual string GameToken
    {
        get 
        { 
            return gameToken; 
        }
        set
        {
            gameToken = value;
        }
    }

	/// <summary>
	/// Returns 1 for Standalone and 0 for every other platform; the IOS label shares the default
	/// branch, so with Platform as Android this yields 0.
	/// </summary>
	public virtual int PaymentButton 
	{
		get 
		{
            switch (Platform)
            {
                case TargetPlatform.Standalone:
                    return 1;

                case TargetPlatform.IOS:
                default:
                    return 0;
            }
		}
	}

    /// <summary>
    /// Same platform mapping as PaymentButton: 1 for Standalone, 0 otherwise.
    /// </summary>
    public virtual int FreeButton
    {
        get
        {
            switch (Platform)
            {
                case TargetPlatform.Standalone:
                    return 1;

                case TargetPlatform.IOS:
                default:
                    return 0;
            }
        }
    }

    /// url for google
    public virtual string PaymentUrl
    {
        get
        {
            // Logs the override flag on every get, then returns a composite format string. For
            // example, a base of "pay?u=" gives "pay?u={0}&item={1}", which callers fill with
            // String.Format.
            ILogger.Instance.Send("Override payment url = " + overridePaymentUrl);
            return paymentUrl + "{0}&item={1}";
        }
    }

    public virtual string FreeUrl
    {
        get 
        {
            // Appends "item={0}&token={1}", so freeUrl should end with "?" or "&" for the result
            // to form a query string.
            return freeUrl + "item={0}&token={1}";
        }
    }

    public virtual string PaymentTokenUrl
    {
        get { return String.Empty; }
    }

    /// <summary>
    /// Returns the constant "googleplay" here; this member is virtual, so derived classes can
    /// override it.
    /// </summary>
    public virtual string PaymentPoint
	{
        get { return "googleplay"; }
	}

    public  virtual string PaymentImage
    {
        get { return String.Empty; }
    }

    public string PaymentCurrency
    {
        get
        {
            return "USD";
        }
        set
        {
            paymentCurrency = value;
        }
    }

    public virtual bool PaymentConfirm
    {
        get { return false; }
    }

    public virtual string GooglePaymentUrl
    {
        get { return googlePaymentUrl; }
    }

    public bool FakeAuth
    {
        get { return fakeAuth; }
    }

    public virtual string GraphServer
    {
        get
        {
            return String.Empty;
        }
    }

    /// <summary>
    /// AnalyticsEnable, AnalyticsUrl and AnalyticsProjectKey are filled from the fts_enable,
    /// fts_url and fts_project attributes of tracking.
    /// </summary>
    public bool AnalyticsEnable { get; protected set; }
    public string AnalyticsUrl { get; protected set; }

    /// <summary>
    /// Starts as String.Empty so AnalyticsProjectKey is non-null even without a tracking element,
    /// unlike AnalyticsUrl, which stays null.
    /// </summary>
    private string _analyticsProjectKey = String.Empty;
    public string AnalyticsProjectKey
    {
        get { return _analyticsProjectKey; }
        protected set { _analyticsProjectKey = value; }
    }

    public string AnalyticsSession { get; protected set; }
    public List<string> GraphServers
    {
        get { return graphServers; }
    }

    public bool DecryptStreamingAssets { get; set; }

    public string CurrentBrowser { get; protected set; }

	// Sentry
	public bool SentryEnabled { get; protected set; }
	/// <summary>
	/// SentryEnabled requires the exact text "true" in the sentry element's enabled attribute;
	/// DsnUrl comes from its dsn_url attribute.
	/// </summary>
	public string DsnUrl { get; protected set; }

    public bool EnableUlink
    {
        get { return enableUlink; }
        set { enableUlink = value; }
    }   

    public float PingWarningThreshold
    {
        get { return pingWarningThreshold; }
    }

    /// <summary>
    /// Both have private setters and are set only by Read in the lobby branch.
    /// </summary>
    public string InstanceServerName { get; private set; }
    public string InstanceServerLogsFolder { get; private set; }

    public string TournamentUrl
    {
        get { return tournamentUrl; }
        set { tournamentUrl = value; }
    }

    public string TournamentImage
    {
        get { return tournamentImage; }
        set { tournamentImage = value; }
    }

    public string TournamentText
    {
        get { return tournamentText; }
        set { tournamentText = value; }
    }

    public string TournamentTitle
    {
        get { return tournamentTitle; }
        set { tournamentTitle = value; }
    }

    public string TournamentDate
    {
        get { return tournamentDate; }
        set { tournamentDate = value; }
    }

    public SocialFriendInfo ProfileInfo { get; protected set; }

    public int AffilateId
    {
        get { return affiliateId; }
        set { affiliateId = value; }
    }

    public int SubAffilateId
    {
        get { return subAffiliateId; }
        set { subAffiliateId = value; }
    }

    public string AffilateParam
    {
        get { return affiliateParam; }
        set { affiliateParam = value; }
    }

    protected string helpUrl = String.Empty;
    public string HelpUrl
    {
        get { return helpUrl; }
    }

    protected string registerUrl = String.Empty;
    public string RegisterUrl
    {
        get { return registerUrl; }
    }

    /// <summary>
    /// Reads the session id from ProfileInfo when one is set and returns String.Empty otherwise,
    /// never null from this branch.
    /// </summary>
    public string GameSid
    {
        get 
        {
            if (ProfileInfo != null)
            {
                return ProfileInfo.GameSid;
            }
            
            return string.Empty;            
        }
    }

    public bool Mobile
    {
        get { return true; }
    }

    public string PatchVersion { get; set; }

    public string GameMod
    {
        get 
        { 
            // Computed on every get by Utils.GetGameMod, not stored in the config.
            return Utils.GetGameMod(); 
        }
    }

    protected string requestUrl = String.Empty;
    public string RequestUrl
    {
        get { return requestUrl; }       
    }

    public string LoginExternId { get; set; }
    public string LngCode { get; set; }

    /// <summary>
    /// Build version, set at start from the build version resource.
    /// </summary>
    public string Version { get; set; }

    /// <summary>
    /// GUI layouts are in 1920x1080 units: ScreenCoef scales them to the screen by its height, and
    /// ScreenAspectCoef says how much wider than 16:9 the screen is.
    /// </summary>
    public float ScreenCoef
    {
        // Example: on a 720-pixel-high screen this gives 720 / 1080 = 0.667, so a 300-unit layout
        // element becomes 200 pixels.
        get { return Screen.height / 1080f; }
    }

    public float ScreenAspectCoef
    {
        // Example: 2560x1080 gives 2.370 / 1.778 = 1.333, and 1920x1080 gives 1.0. A zero height
        // returns 1 and avoids dividing by zero.
        get { return Screen.height > 0 ? ((float)Screen.width / Screen.height) / (1920f / 1080f) : 1f; }
    }

    public void OverridePaymentUrl(string url)
    {
    }
}
