// Stand-in for the game's auth/dispatcher server: the plain console program that the lobby connects to as its dispatcher and the client's AuthServerConnector asks for a login.
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace AuthServer
{
    internal class Options
    {
        public int DispatcherPort;
        public string DispatcherKey = string.Empty;
        public int AuthPort;
        public int RatingPort;
        public string LobbyIp = "127.0.0.1";
        public int LobbyPort;
        public string DataDir;
        public string StatePath;
        public int StartDiamonds;
    }

    internal static class Program
    {
        private const string Usage =
@"AuthServer: stand-in for the game's auth/dispatcher server (all on 127.0.0.1).
Ports default to src/Assets/StreamingAssets/cfg/lobby.xml (<dispatcher port key>, <lobby_udp_info ip port>)
and main.xml (<srv_connection><host port/>, <rating_server port>).
  --lobby-config FILE    lobby.xml to read
  --main-config FILE     main.xml to read
  --dispatcher-port N    port the lobby connects to
  --key TEXT             key the lobby must authorise with (empty: any)
  --auth-port N          port of the clients' AuthServerConnector
  --rating-port N        port of http://127.0.0.1:N/rating.php (0: none)
  --lobby-ip IP --lobby-port N   lobby address for clients when the lobby reports none
  --data DIR             remote XMLs (DIR/*.xml) and price points (DIR/prices/TYPE_ID.xml); default stubs/AuthServer/data
  --state FILE           accounts and ratings; default stubs/AuthServer/state/auth.json
  --start-diamonds N     diamonds of a new account (default 0)
  --verbose              log every command";

        private static int Main(string[] args)
        {
            ILogger.SetInstance(new ConsoleLogger());
            string root = FindRoot();
            string cfgDir = Path.Combine(root, "src", "Assets", "StreamingAssets", "cfg");
            string lobbyConfig = Path.Combine(cfgDir, "lobby.xml");
            string mainConfig = Path.Combine(cfgDir, "main.xml");
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--lobby-config")
                    lobbyConfig = args[i + 1];
                else if (args[i] == "--main-config")
                    mainConfig = args[i + 1];
            }

            var options = new Options
            {
                DataDir = Path.Combine(root, "stubs", "AuthServer", "data"),
                StatePath = Path.Combine(root, "stubs", "AuthServer", "state", "auth.json")
            };
            ReadLobbyConfig(lobbyConfig, options);
            ReadMainConfig(mainConfig, options);

            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--lobby-config":
                    case "--main-config":
                        i++;
                        break;
                    case "--dispatcher-port": options.DispatcherPort = Int(value); i++; break;
                    case "--key": options.DispatcherKey = value ?? string.Empty; i++; break;
                    case "--auth-port": options.AuthPort = Int(value); i++; break;
                    case "--rating-port": options.RatingPort = Int(value); i++; break;
                    case "--lobby-ip": options.LobbyIp = value; i++; break;
                    case "--lobby-port": options.LobbyPort = Int(value); i++; break;
                    case "--data": options.DataDir = value; i++; break;
                    case "--state": options.StatePath = value; i++; break;
                    case "--start-diamonds": options.StartDiamonds = Int(value); i++; break;
                    case "--verbose": ConsoleLogger.Verbose = true; break;
                    case "--help":
                    case "-h":
                        Console.WriteLine(Usage);
                        return 0;
                    default:
                        Console.Error.WriteLine("Unknown option " + args[i] + "\n" + Usage);
                        return 2;
                }
            }
            if (options.DispatcherPort <= 0 || options.AuthPort <= 0)
            {
                Console.Error.WriteLine("No dispatcher or auth port: give --dispatcher-port and --auth-port, or the config files.\n" + Usage);
                return 2;
            }
            new Server(options).Run();
            return 0;
        }

        private static int Int(string value)
        {
            return int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The repository root: the nearest folder above the working directory or the program that
        /// holds stubs/AuthServer; else the working directory.
        /// </summary>
        private static string FindRoot()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "stubs", "AuthServer", "AuthServer.csproj")))
                        return dir.FullName;
                }
            }
            return Directory.GetCurrentDirectory();
        }

        private static XmlNode Settings(string file)
        {
            if (!File.Exists(file))
                return null;
            var doc = new XmlDocument();
            doc.Load(file);
            ILogger.Instance.Send("Read " + Path.GetFullPath(file));
            return doc["settings"];
        }

        private static string Attr(XmlNode node, string name)
        {
            return node != null && node.Attributes != null && node.Attributes[name] != null ? node.Attributes[name].Value : null;
        }

        private static void ReadLobbyConfig(string file, Options options)
        {
            XmlNode settings = Settings(file);
            if (settings == null)
                return;
            XmlNode dispatcher = settings["dispatcher"];
            if (Attr(dispatcher, "port") != null)
                options.DispatcherPort = Int(Attr(dispatcher, "port"));
            if (Attr(dispatcher, "key") != null)
                options.DispatcherKey = Attr(dispatcher, "key");
            XmlNode udp = settings["lobby_udp_info"];
            if (!string.IsNullOrEmpty(Attr(udp, "ip")))
                options.LobbyIp = Attr(udp, "ip");
            if (Attr(udp, "port") != null)
                options.LobbyPort = Int(Attr(udp, "port"));
            if (Attr(settings["rating_server"], "port") != null)
                options.RatingPort = Int(Attr(settings["rating_server"], "port"));
        }

        private static void ReadMainConfig(string file, Options options)
        {
            XmlNode settings = Settings(file);
            if (settings == null)
                return;
            XmlNode connection = settings["srv_connection"];
            if (connection != null)
            {
                foreach (XmlNode host in connection.ChildNodes)
                {
                    if (host.Name == "host" && Attr(host, "port") != null)
                    {
                        options.AuthPort = Int(Attr(host, "port"));
                        break;
                    }
                }
            }
            if (Attr(settings["rating_server"], "port") != null)
                options.RatingPort = Int(Attr(settings["rating_server"], "port"));
        }
    }
}
