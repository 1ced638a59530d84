using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

// Runs the real programs (auth stand-in, `Player lobby|client`) as processes on free loopback
// ports: a temp copy of the built player's StreamingAssets with the ports of cfg/main.xml,
// lobby.xml and instance.xml rewritten, each program's output kept, and every process killed
// on Dispose.
public sealed class Programs : IDisposable
{
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

    private readonly List<Run> runs = new List<Run>();
    private readonly Dictionary<int, int> ports = new Dictionary<int, int>();
    public readonly string Root = Path.Combine(Path.GetTempPath(), "e2e-" + Guid.NewGuid().ToString("N"));
    public readonly string RepoRoot = FindRepoRoot();
    public readonly string PlayerDir = BuiltDir("Player");
    public string ServerAssets => Path.Combine(Root, "StreamingAssets");
    public string ClientAssets => Path.Combine(Root, "ClientStreamingAssets");
    public string UpdateDir => Path.Combine(Root, "update");

    public Programs()
    {
        CopyDir(Path.Combine(PlayerDir, "Assets", "StreamingAssets"), ServerAssets);
        CopyDir(Path.Combine(PlayerDir, "ClientStreamingAssets"), ClientAssets);
        foreach (string assets in new[] { ServerAssets, ClientAssets })
        {
            foreach (string name in new[] { "main.xml", "lobby.xml", "instance.xml" })
            {
                string file = Path.Combine(assets, "cfg", name);
                string xml = Regex.Replace(File.ReadAllText(file), "(\\s(?:port|\\w+Port))=\"(\\d+)\"",
                    m => m.Groups[1].Value + "=\"" + Port(int.Parse(m.Groups[2].Value)) + "\"");
                xml = Regex.Replace(xml, "(<update_res_android url=\")[^\"]*", m => m.Groups[1].Value + new Uri(UpdateDir).AbsoluteUri);
                File.WriteAllText(file, xml);
            }
        }
    }

    private static readonly Random PortPicker = new Random();
    private static readonly HashSet<int> Picked = new HashSet<int>();

    // The free port that stands for a port of the shipped config (the same in every file). It is
    // taken below the system's range for outgoing connections and for the instances' ports (the
    // uZone stand-in asks the system), so none of those can take it before its program listens,
    // and once in the test run, so another test's programs (which may not listen yet) can't either.
    public int Port(int shipped)
    {
        lock (ports)
        {
            if (!ports.TryGetValue(shipped, out int port))
            {
                do
                {
                    lock (PortPicker)
                    {
                        do port = PortPicker.Next(20000, 32000);
                        while (!Picked.Add(port));
                    }
                }
                while (!Free(port));
                ports[shipped] = port;
            }
            return port;
        }
    }

    private static bool Free(int port)
    {
        try
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, port);
            probe.Start();
            probe.Stop();
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    // The port of an attribute of a rewritten config file, e.g. Cfg("lobby.xml", "lobby_udp_info").
    public int Cfg(string file, string element, string attribute = "port")
    {
        string xml = File.ReadAllText(Path.Combine(ServerAssets, "cfg", file));
        return int.Parse(Regex.Match(xml, "<" + element + "\\s[^>]*\\b" + attribute + "=\"(\\d+)\"").Groups[1].Value);
    }

    // extra: more options of the auth stand-in, e.g. "--start-diamonds", "25".
    public Run StartAuth(string data = null, params string[] extra)
    {
        string cfg = Path.Combine(ServerAssets, "cfg");
        return Start("auth", Path.Combine(BuiltDir("AuthServer"), "AuthServer.dll"), null, new[] {
            "--lobby-config", Path.Combine(cfg, "lobby.xml"), "--main-config", Path.Combine(cfg, "main.xml"),
            "--dispatcher-port", Cfg("lobby.xml", "dispatcher").ToString(),
            "--auth-port", Cfg("main.xml", "host").ToString(),
            "--rating-port", Cfg("main.xml", "rating_server").ToString(),
            "--lobby-port", Cfg("lobby.xml", "lobby_udp_info").ToString(),
            "--data", data ?? Path.Combine(RepoRoot, "stubs", "AuthServer", "data"),
            "--state", Path.Combine(Root, "auth", "auth.json") }.Concat(extra).ToArray());
    }

    // The auth stand-in and the lobby, each waited for until it is up; the lobby is returned.
    public Run StartAuthAndLobby(out Run auth, string data = null, params string[] extra)
    {
        auth = StartAuth(data, extra);
        auth.WaitFor("Listening for auth");
        return StartLobby();
    }

    // A lobby (again after a restart, with the same run/lobby), waited for until it is registered;
    // env as StartPlayerWith's.
    public Run StartLobby(Dictionary<string, string> env = null)
    {
        Run lobby = StartPlayerWith("lobby", "lobby", env);
        lobby.WaitFor("Lobby is registered on dispatcher");
        return lobby;
    }

    // A copy of the auth stand-in's data in Root/data, for a test to change.
    public string CopyData()
    {
        string data = Path.Combine(Root, "data");
        CopyDir(Path.Combine(RepoRoot, "stubs", "AuthServer", "data"), data);
        return data;
    }

    // A client started up to its login form, where it signs in as a guest.
    public Run StartGuest()
    {
        Run client = StartPlayer("client");
        client.WaitFor("Login ~ ShowLoginForm");
        client.Send("click GuestButton");
        return client;
    }

    // New guests, a client each, started together and each signed in up to its lobby data.
    public Run[] StartGuests(params string[] names)
    {
        Run[] clients = names.Select(n => StartPlayerAs(n, "client")).ToArray();
        foreach (Run client in clients)
        {
            client.WaitFor("Login ~ ShowLoginForm");
            client.Send("click GuestButton");
            client.WaitFor("\\[->\\] LobbyInfo: , \\d+");
        }
        return clients;
    }

    public Run StartPlayer(string program, params string[] args)
    {
        return StartPlayerAs(program, program, args);
    }

    // A program with its own files in run/<name>, e.g. a second bot that signs in as another device.
    public Run StartPlayerAs(string name, string program, params string[] args)
    {
        return StartPlayerWith(name, program, null, args);
    }

    // The same with more environment, e.g. UNITY_TIME_SCALE (player/Program.cs) or UNITY_DATA_PATH (Application).
    public Run StartPlayerWith(string name, string program, Dictionary<string, string> more, params string[] args)
    {
        Dictionary<string, string> env = new Dictionary<string, string>(more ?? new Dictionary<string, string>())
        {
            ["UNITY_STREAMING_ASSETS_PATH"] = program == "client" ? ClientAssets : ServerAssets,
            ["UNITY_PERSISTENT_DATA_PATH"] = Path.Combine(Root, "run", name),
        };
        return Start(name, Path.Combine(PlayerDir, "Player.dll"), env, new[] { program }.Concat(args).ToArray());
    }

    // The same, with the remote config's Deathmatch given these attributes, e.g. TimeSec="20" Members="3".
    public string CopyData(string deathmatch)
    {
        string data = CopyData();
        string remote = Path.Combine(data, "remoteconfig.xml");
        File.WriteAllText(remote, Regex.Replace(File.ReadAllText(remote), "<Type GameType=\"deathmatch\"[^>]*/>", "<Type GameType=\"deathmatch\" " + deathmatch + "/>"));
        return data;
    }

    // The client's Android update at main.xml's update_res_android url, made as README says.
    public void MakeUpdate()
    {
        Run make = Start("make_update", "bash", null, Path.Combine(RepoRoot, "src", "Assets", "make_update.sh"), UpdateDir, ClientAssets);
        if (!make.Process.WaitForExit((int)Timeout.TotalMilliseconds) || make.Process.ExitCode != 0)
        {
            throw new Exception("make_update.sh failed:\n" + make.Text);
        }
    }

    private Run Start(string name, string program, Dictionary<string, string> env, params string[] args)
    {
        ProcessStartInfo info = new ProcessStartInfo(program.EndsWith(".dll") ? Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet" : program)
        {
            WorkingDirectory = Root,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        if (program.EndsWith(".dll"))
        {
            info.ArgumentList.Add(program);
        }
        foreach (string arg in args)
        {
            info.ArgumentList.Add(arg);
        }
        foreach (KeyValuePair<string, string> pair in env ?? new Dictionary<string, string>())
        {
            info.Environment[pair.Key] = pair.Value;
        }
        Run run = new Run(name);
        lock (runs)
        {
            runs.Add(run);
        }
        run.Process = new Process { StartInfo = info };
        run.Process.OutputDataReceived += (s, e) => run.Add(e.Data);
        run.Process.ErrorDataReceived += (s, e) => run.Add(e.Data);
        run.Process.Start();
        run.Process.BeginOutputReadLine();
        run.Process.BeginErrorReadLine();
        return run;
    }

    public void Dispose()
    {
        foreach (Run run in runs)
        {
            try
            {
                if (!run.Process.HasExited)
                {
                    run.Process.Kill(entireProcessTree: true);
                    run.Process.WaitForExit(10000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            run.Process.Dispose();
        }
        try
        {
            Directory.Delete(Root, true);
        }
        catch (IOException)
        {
        }
    }

    // The built output of a project referenced by Tests.csproj: beside this assembly's output
    // (artifacts layout bin/<Project>/<config>) or in <project>/bin/<Configuration>/<tfm>.
    private static string BuiltDir(string project)
    {
        string here = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        string artifacts = here.Replace(Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar + "Tests" + Path.DirectorySeparatorChar,
            Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar + project + Path.DirectorySeparatorChar);
        if (artifacts != here && File.Exists(Path.Combine(artifacts, project + ".dll")))
        {
            return artifacts;
        }
        string tail = Path.GetRelativePath(Path.Combine(FindRepoRoot(), "tests"), here);
        string folder = project == "Player" ? "player" : Path.Combine("stubs", "AuthServer");
        return Path.Combine(FindRepoRoot(), folder, tail);
    }

    // The repository, as the build wrote it into this assembly (Tests.csproj, AssemblyMetadata RepoRoot).
    private static string FindRepoRoot()
    {
        return typeof(Programs).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "RepoRoot").Value;
    }

    private static void CopyDir(string from, string to)
    {
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string dest = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(dest));
            File.Copy(file, dest);
        }
    }

    // One started program and the lines of its standard output and error.
    public sealed class Run
    {
        private readonly List<string> lines = new List<string>();
        public readonly string Name;
        public Process Process;

        public Run(string name)
        {
            Name = name;
        }

        public string Text
        {
            get { lock (lines) return string.Join("\n", lines); }
        }

        internal void Add(string line)
        {
            if (line != null)
            {
                lock (lines) lines.Add(line);
            }
        }

        public void Send(string line)
        {
            Process.StandardInput.WriteLine(line);
            Process.StandardInput.Flush();
        }

        // The name typed into the open name form and sent, up to the lobby's answer.
        public void Rename(string name)
        {
            Send("type InputField " + name);
            Send("click HugeButton");
            WaitFor("\\[->\\] RenamePersonAnswer: 0");
        }

        // The client's `screen` (printed up to the help line that an unknown command adds after it):
        // the forms with their texts, the hero and the contenders, a line each and a newline at the
        // end; asked again until it matches the pattern.
        public string Screen(string pattern)
        {
            return Screen(screen => Regex.IsMatch(screen, pattern));
        }

        public string Screen(Func<string> pattern)
        {
            return Screen(screen => Regex.IsMatch(screen, pattern()));
        }

        public string Screen(Func<string, bool> shows)
        {
            Stopwatch watch = Stopwatch.StartNew();
            string screen;
            do
            {
                int before = Regex.Matches(Text, "\ncommands: ").Count;
                Send("screen");
                Send("?");
                while (Regex.Matches(Text, "\ncommands: ").Count <= before)
                {
                    if (watch.Elapsed > Timeout || Exited())
                    {
                        throw new TimeoutException(Name + " did not answer `screen`; last lines:\n" + Tail());
                    }
                    Thread.Sleep(100);
                }
                string text = Text;
                int end = text.LastIndexOf("\ncommands: ");
                int start = text.LastIndexOf("\ncommands: ", Math.Max(0, end - 1));
                screen = text.Substring(start < 0 ? 0 : start, end - (start < 0 ? 0 : start));
                screen = string.Join("\n", screen.Split('\n').Where(l => Regex.IsMatch(l, "^(form |loading |  |hero |contender |\\(no open form\\))"))) + "\n";
                if (shows(screen))
                {
                    return screen;
                }
                Thread.Sleep(300);
            }
            while (watch.Elapsed < TimeSpan.FromSeconds(30));
            throw new Exception(Name + ": the screen did not show what was waited for:\n" + screen);
        }

        public void Quit()
        {
            Send("quit");
            if (!Process.WaitForExit(30000))
            {
                throw new TimeoutException(Name + " did not quit; last lines:\n" + Tail());
            }
        }

        private string Tail()
        {
            return string.Join("\n", Text.Split('\n').TakeLast(40));
        }

        // An exited program counts only once its last output lines have been read.
        private bool Exited()
        {
            if (!Process.HasExited)
            {
                return false;
            }
            Process.WaitForExit();
            return true;
        }

        // The first line that matches the pattern, waited for up to Timeout.
        public string WaitFor(string pattern)
        {
            Regex regex = new Regex(pattern);
            Stopwatch watch = Stopwatch.StartNew();
            for (bool over = false; ; over = watch.Elapsed > Timeout || Exited())
            {
                lock (lines)
                {
                    string found = lines.FirstOrDefault(regex.IsMatch);
                    if (found != null)
                    {
                        return found;
                    }
                }
                if (over)
                {
                    throw new TimeoutException(Name + (Process.HasExited ? " exited (" + Process.ExitCode + ")" : " timed out")
                        + " before a line matching /" + pattern + "/; last lines:\n" + Tail());
                }
                Thread.Sleep(200);
            }
        }
    }
}
