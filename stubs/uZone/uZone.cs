// Stand-in for the uZone instance manager (uZone): the lobby's InstanceManager starts instance servers as child processes of this machine; Instance tells a child how it was started.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace uZone
{
	public enum NodeSelectionMode
	{
		ServerSide = 0
	}

	public enum InstanceState
	{
		Starting = 0,
		Running = 1,
		Stopping = 2,
		Stopped = 3
	}

	public struct InstanceID : IEquatable<InstanceID>
	{
		private readonly int _value;

		public InstanceID(int value)
		{
			_value = value;
		}

		public int value
		{
			get { return _value; }
		}

		public bool Equals(InstanceID other)
		{
			return _value == other._value;
		}

		public override bool Equals(object obj)
		{
			return obj is InstanceID && Equals((InstanceID)obj);
		}

		public override int GetHashCode()
		{
			return _value;
		}

		public override string ToString()
		{
			return _value.ToString(CultureInfo.InvariantCulture);
		}
	}

	/// <summary>A machine that runs instances; here the one local node, 127.0.0.1.</summary>
	public class Node
	{
		public readonly string name;
		public readonly string publicAddress;

		internal Node(string name, string publicAddress)
		{
			this.name = name;
			this.publicAddress = publicAddress;
		}

		public override string ToString()
		{
			return "Node " + name + " (" + publicAddress + ")";
		}
	}

	public class InstanceOptions
	{
		public readonly string group;
		public string commandLine = string.Empty;

		public InstanceOptions(string group)
		{
			this.group = group;
		}
	}

	/// <summary>A started instance server: the child process, its node and its port.</summary>
	public class InstanceProcess
	{
		public readonly InstanceID id;
		public readonly Node node;
		public readonly int port;
		public readonly string group;
		internal Process process;
		private InstanceState _state = InstanceState.Starting;

		internal InstanceProcess(InstanceID id, Node node, int port, string group)
		{
			this.id = id;
			this.node = node;
			this.port = port;
			this.group = group;
		}

		public InstanceState state
		{
			get { return _state; }
		}

		internal void SetState(InstanceState value)
		{
			InstanceState old = _state;
			_state = value;
			if (old != value)
			{
				InstanceManager.RaiseStateChanged(this, old);
			}
		}

		/// <summary>Ends the child process (and its children).</summary>
		public void Stop()
		{
			if (_state == InstanceState.Stopped)
			{
				return;
			}
			SetState(InstanceState.Stopping);
			try
			{
				if (process != null && !process.HasExited)
				{
					process.Kill(true);
				}
			}
			catch (InvalidOperationException)
			{
			}
		}

		public override string ToString()
		{
			return "Instance " + id + " [" + group + "] on " + node.publicAddress + ":" + port + " (" + _state + ")";
		}
	}

	public abstract class Request
	{
		private string _error;

		public bool isDone { get; internal set; }

		public bool isSuccessful
		{
			get { return isDone && _error == null; }
		}

		/// <summary>The error text, or null when the request succeeded.</summary>
		public string GetError()
		{
			return _error;
		}

		internal void SetError(string error)
		{
			_error = error;
		}
	}

	public class ConnectRequest : Request
	{
		public readonly string host;
		public readonly int port;

		internal ConnectRequest(string host, int port)
		{
			this.host = host;
			this.port = port;
		}
	}

	public class StartInstanceRequest : Request
	{
		public readonly InstanceOptions options;
		private InstanceProcess _instance;

		internal StartInstanceRequest(InstanceOptions options)
		{
			this.options = options;
		}

		public InstanceProcess GetInstance()
		{
			return _instance;
		}

		internal void SetInstance(InstanceProcess instance)
		{
			_instance = instance;
		}
	}

	/// <summary>
	/// The lobby side. The "master server" is this machine: Connect succeeds for an address of
	/// this machine (a loopback address or one of its own) and fails for any other. StartInstance
	/// runs the player program as "instance" with the options' command line, giving it a free
	/// loopback port through the environment (see Instance). Answers and events are delivered on
	/// the main thread.
	/// </summary>
	public static class InstanceManager
	{
		public class GlobalEvents
		{
			public Action<Node> onNodeConnected;
			public Action<Node> onNodeDisconnected;
			public Action<InstanceProcess> onInstanceStarted;
			public Action<InstanceProcess> onInstanceStopped;
			public Action<InstanceProcess, InstanceState> onInstanceStateChanged;
		}

		internal const string PortVariable = "UZONE_INSTANCE_PORT";
		internal const string IdVariable = "UZONE_INSTANCE_ID";
		internal const string GroupVariable = "UZONE_INSTANCE_GROUP";

		private static GlobalEvents _events = new GlobalEvents();
		private static Node _node;
		private static int _nextId = 1;
		private static readonly List<InstanceProcess> _instances = new List<InstanceProcess>();
		private static readonly Queue<Action> _mainThread = new Queue<Action>();

		public static bool isConnected
		{
			get { return _node != null; }
		}

		public static InstanceProcess[] instances
		{
			get
			{
				lock (_instances)
				{
					return _instances.ToArray();
				}
			}
		}

		public static void Initialize(GlobalEvents events)
		{
			_events = events ?? new GlobalEvents();
		}

		public static ConnectRequest Connect(string host, int port, Action<ConnectRequest> onConnected, Action<ConnectRequest> onFailed)
		{
			ConnectRequest request = new ConnectRequest(host, port);
			IPAddress address = LocalAddress(host);
			if (port <= 0 || port > 65535)
			{
				request.SetError("invalid master server port " + port);
			}
			else if (address == null)
			{
				request.SetError("master server " + host + " is not reachable: only this machine's node is available");
			}
			request.isDone = true;
			if (request.isSuccessful)
			{
				bool first = _node == null;
				_node = new Node("local", IPAddress.IsLoopback(address) ? "127.0.0.1" : address.ToString());
				Post(() =>
				{
					if (onConnected != null)
					{
						onConnected(request);
					}
					if (first && _events.onNodeConnected != null)
					{
						_events.onNodeConnected(_node);
					}
				});
			}
			else
			{
				Post(() =>
				{
					if (onFailed != null)
					{
						onFailed(request);
					}
				});
			}
			return request;
		}

		public static void Disconnect()
		{
			Node node = _node;
			_node = null;
			if (node != null)
			{
				Post(() =>
				{
					if (_events.onNodeDisconnected != null)
					{
						_events.onNodeDisconnected(node);
					}
				});
			}
		}

		public static StartInstanceRequest StartInstance(InstanceOptions options, NodeSelectionMode mode, Action<StartInstanceRequest> onSuccess, Action<StartInstanceRequest> onError)
		{
			StartInstanceRequest request = new StartInstanceRequest(options);
			request.isDone = true;
			if (_node == null)
			{
				request.SetError("not connected to the master server");
				Post(() => { if (onError != null) onError(request); });
				return request;
			}
			InstanceProcess instance = null;
			try
			{
				instance = Launch(options);
			}
			catch (Exception ex)
			{
				request.SetError("instance could not be started: " + ex.Message);
			}
			if (instance == null)
			{
				Post(() => { if (onError != null) onError(request); });
				return request;
			}
			request.SetInstance(instance);
			Post(() =>
			{
				instance.SetState(InstanceState.Running);
				if (onSuccess != null)
				{
					onSuccess(request);
				}
				if (_events.onInstanceStarted != null)
				{
					_events.onInstanceStarted(instance);
				}
			});
			return request;
		}

		private static InstanceProcess Launch(InstanceOptions options)
		{
			int port = FreeLoopbackPort();
			InstanceID id = new InstanceID(_nextId++);
			ProcessStartInfo info = PlayerStartInfo();
			info.Arguments = (info.Arguments.Length > 0 ? info.Arguments + " " : string.Empty) + "instance " + (options.commandLine ?? string.Empty).Trim();
			info.UseShellExecute = false;
			info.Environment[PortVariable] = port.ToString(CultureInfo.InvariantCulture);
			info.Environment[IdVariable] = id.ToString();
			info.Environment[GroupVariable] = options.group ?? string.Empty;
			InstanceProcess instance = new InstanceProcess(id, _node, port, options.group);
			Process process = new Process();
			process.StartInfo = info;
			process.EnableRaisingEvents = true;
			process.Exited += (sender, e) => Enqueue(() => OnExited(instance));
			instance.process = process;
			process.Start();
			lock (_instances)
			{
				_instances.Add(instance);
			}
			return instance;
		}

		/// <summary>The command that started this process (the player program), without its own arguments.</summary>
		private static ProcessStartInfo PlayerStartInfo()
		{
			string processPath = Environment.ProcessPath;
			Assembly entry = Assembly.GetEntryAssembly();
			string name = Path.GetFileNameWithoutExtension(processPath ?? string.Empty);
			if (string.Equals(name, "dotnet", StringComparison.OrdinalIgnoreCase) && entry != null)
			{
				return new ProcessStartInfo(processPath, "\"" + entry.Location + "\"");
			}
			if (string.IsNullOrEmpty(processPath))
			{
				throw new InvalidOperationException("the player program's path is unknown");
			}
			return new ProcessStartInfo(processPath, string.Empty);
		}

		private static void OnExited(InstanceProcess instance)
		{
			lock (_instances)
			{
				_instances.Remove(instance);
			}
			instance.SetState(InstanceState.Stopped);
			if (_events.onInstanceStopped != null)
			{
				_events.onInstanceStopped(instance);
			}
		}

		internal static void RaiseStateChanged(InstanceProcess instance, InstanceState old)
		{
			if (_events.onInstanceStateChanged != null)
			{
				_events.onInstanceStateChanged(instance, old);
			}
		}

		/// <summary>A free port whose next port is free too: the instance's peer-to-peer side listens
		/// there (instance.xml p2pSelfConnect shiftport).</summary>
		internal static int FreeLoopbackPort()
		{
			while (true)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				TcpListener next = new TcpListener(IPAddress.Loopback, port + 1);
				try
				{
					next.Start();
					next.Stop();
					return port;
				}
				catch (SocketException)
				{
				}
				finally
				{
					probe.Stop();
				}
			}
		}

		/// <summary>The address when <paramref name="host"/> names this machine, else null.</summary>
		private static IPAddress LocalAddress(string host)
		{
			if (string.IsNullOrEmpty(host))
			{
				return null;
			}
			IPAddress[] addresses;
			try
			{
				IPAddress parsed;
				addresses = IPAddress.TryParse(host, out parsed) ? new[] { parsed } : Dns.GetHostAddresses(host);
			}
			catch (SocketException)
			{
				return null;
			}
			HashSet<IPAddress> own = new HashSet<IPAddress>();
			try
			{
				own.UnionWith(Dns.GetHostAddresses(Dns.GetHostName()));
			}
			catch (SocketException)
			{
			}
			foreach (IPAddress a in addresses)
			{
				if (IPAddress.IsLoopback(a) || own.Contains(a))
				{
					return a;
				}
			}
			return null;
		}

		/// <summary>Queues work for the main thread (called on it); the pump component runs it each frame.</summary>
		internal static void Post(Action action)
		{
			Pump.Ensure();
			Enqueue(action);
		}

		private static void Enqueue(Action action)
		{
			lock (_mainThread)
			{
				_mainThread.Enqueue(action);
			}
		}

		internal static void RunPending()
		{
			while (true)
			{
				Action action;
				lock (_mainThread)
				{
					if (_mainThread.Count == 0)
					{
						return;
					}
					action = _mainThread.Dequeue();
				}
				action();
			}
		}
	}

	/// <summary>Runs InstanceManager's queued answers and events from the frame loop.</summary>
	internal class Pump : UnityEngine.MonoBehaviour
	{
		private static Pump _instance;

		/// <summary>Called on the main thread: makes the "uZone" object whose Update runs the queue.</summary>
		internal static void Ensure()
		{
			if (_instance == null)
			{
				UnityEngine.GameObject go = new UnityEngine.GameObject("uZone");
				_instance = go.AddComponent<Pump>();
			}
		}

		private void Update()
		{
			InstanceManager.RunPending();
		}

		private void OnDestroy()
		{
			if (_instance == this)
			{
				_instance = null;
			}
		}
	}

	/// <summary>
	/// The instance side: a process started by InstanceManager.StartInstance finds its port,
	/// id and group in its environment.
	/// </summary>
	public static class Instance
	{
		public class GlobalEvents
		{
			public Action<InstanceID> onInitialized;
			public Action onStoppingSignal;
		}

		private static GlobalEvents _events;

		public static bool wasStartedByuZone
		{
			get { return port != -1; }
		}

		/// <summary>The port given by the node, or -1 when this process was not started by uZone.</summary>
		public static int port
		{
			get
			{
				int value;
				string text = Environment.GetEnvironmentVariable(InstanceManager.PortVariable);
				return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) && value > 0 && value <= 65535 ? value : -1;
			}
		}

		public static InstanceID id
		{
			get
			{
				int value;
				string text = Environment.GetEnvironmentVariable(InstanceManager.IdVariable);
				return new InstanceID(int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0);
			}
		}

		public static string group
		{
			get { return Environment.GetEnvironmentVariable(InstanceManager.GroupVariable) ?? string.Empty; }
		}

		/// <summary>Registers the events; onInitialized is raised with this instance's id when it was started by uZone.</summary>
		public static void Initialize(GlobalEvents events)
		{
			_events = events ?? new GlobalEvents();
			if (wasStartedByuZone && _events.onInitialized != null)
			{
				_events.onInitialized(id);
			}
		}
	}
}
