// Stand-in for the uLink network middleware (uLink): the loopback TCP transport (length-prefixed messages, read on background threads, handled on the main thread).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace uLink
{
	/// <summary>The first byte of every message.</summary>
	internal enum MessageKind : byte
	{
		Login = 1,
		Approved = 2,
		Denied = 3,
		Kick = 4,
		RPC = 5,
		Instantiate = 6,
		Destroy = 7,
		State = 8,
		BufferedRPCs = 9,
		Ping = 10,
		Pong = 11,
		PeerHello = 20,
		PeerWelcome = 21,
		PeerDenied = 22,
		PeerRPC = 23
	}

	/// <summary>
	/// Work posted by the socket threads, run once per frame on the main thread by the engine's
	/// frame loop (PlayerLoop.BeforeUpdate), followed by the state synchronization.
	/// </summary>
	internal static class NetworkPump
	{
		private static readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();
		private static bool _hooked;

		internal static void Hook()
		{
			if (_hooked)
			{
				return;
			}
			_hooked = true;
			UnityEngine.PlayerLoop.BeforeUpdate += Pump;
		}

		internal static void Post(Action action)
		{
			_queue.Enqueue(action);
		}

		internal static void Pump()
		{
			Action action;
			while (_queue.TryDequeue(out action))
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					NetworkLog.Error(NetworkLogFlags.None, "network message failed: ", ex);
				}
			}
			Network.SynchronizeStates();
		}
	}

	/// <summary>
	/// One TCP connection. Each message is an int32 length and that many bytes. A reader thread
	/// posts every message, and then the end of the connection, to the main thread; once the
	/// link is closed from this side nothing more is delivered.
	/// </summary>
	internal sealed class Link
	{
		private readonly TcpClient _client;
		private readonly NetworkStream _stream;
		private readonly object _sendLock = new object();
		private volatile bool _closed;

		public readonly IPEndPoint remote;
		public Action<Link, BitStream> onMessage;
		public Action<Link> onClosed;
		public object tag;

		public Link(TcpClient client)
		{
			_client = client;
			_client.NoDelay = true;
			_stream = client.GetStream();
			IPEndPoint endpoint = (IPEndPoint)client.Client.RemoteEndPoint;
			remote = endpoint.Address.IsIPv4MappedToIPv6 ? new IPEndPoint(endpoint.Address.MapToIPv4(), endpoint.Port) : endpoint;
		}

		public bool isClosed
		{
			get { return _closed; }
		}

		public void Start()
		{
			Thread thread = new Thread(ReadLoop);
			thread.IsBackground = true;
			thread.Name = "uLink " + remote;
			thread.Start();
		}

		private void ReadLoop()
		{
			try
			{
				byte[] header = new byte[4];
				while (!_closed)
				{
					ReadExactly(header);
					int length = BitConverter.ToInt32(header, 0);
					if (length < 0)
					{
						throw new IOException("bad message length " + length);
					}
					byte[] body = new byte[length];
					ReadExactly(body);
					NetworkPump.Post(() =>
					{
						if (!_closed && onMessage != null)
						{
							onMessage(this, new BitStream(body, false));
						}
					});
				}
			}
			catch (Exception)
			{
			}
			NetworkPump.Post(() =>
			{
				if (!_closed)
				{
					Close();
					if (onClosed != null)
					{
						onClosed(this);
					}
				}
			});
		}

		private void ReadExactly(byte[] buffer)
		{
			int read = 0;
			while (read < buffer.Length)
			{
				int n = _stream.Read(buffer, read, buffer.Length - read);
				if (n <= 0)
				{
					throw new EndOfStreamException();
				}
				read += n;
			}
		}

		public void Send(BitStream message)
		{
			Send(message.GetDataByteArray());
		}

		public void Send(byte[] message)
		{
			if (_closed)
			{
				return;
			}
			byte[] frame = new byte[message.Length + 4];
			Buffer.BlockCopy(BitConverter.GetBytes(message.Length), 0, frame, 0, 4);
			Buffer.BlockCopy(message, 0, frame, 4, message.Length);
			try
			{
				lock (_sendLock)
				{
					_stream.Write(frame, 0, frame.Length);
				}
			}
			catch (Exception ex)
			{
				NetworkLog.Warning(NetworkLogFlags.None, "send to ", remote, " failed: ", ex.Message);
			}
		}

		/// <summary>Closes the connection from this side; its onClosed is not called.</summary>
		public void Close()
		{
			if (_closed)
			{
				return;
			}
			_closed = true;
			try
			{
				_client.Client.Shutdown(SocketShutdown.Both);
			}
			catch (Exception)
			{
			}
			_client.Close();
		}

		/// <summary>Accepts connections on a background thread and posts each to the main thread.</summary>
		public static void AcceptLoop(TcpListener listener, Action<Link> accepted)
		{
			Thread thread = new Thread(() =>
			{
				while (true)
				{
					TcpClient client;
					try
					{
						client = listener.AcceptTcpClient();
					}
					catch (Exception)
					{
						return;
					}
					NetworkPump.Post(() => accepted(new Link(client)));
				}
			});
			thread.IsBackground = true;
			thread.Name = "uLink accept " + listener.LocalEndpoint;
			thread.Start();
		}

		/// <summary>
		/// Connects on a background thread, trying again every quarter second until the timeout
		/// (a loopback port that nobody listens on yet refuses at once), and posts the new link,
		/// or null, to the main thread.
		/// </summary>
		public static void ConnectAsync(string host, int port, float timeoutSeconds, Action<Link> done)
		{
			Thread thread = new Thread(() =>
			{
				DateTime until = DateTime.UtcNow.AddSeconds(Math.Max(0.25f, timeoutSeconds));
				while (true)
				{
					TcpClient client = new TcpClient();
					try
					{
						client.Connect(host, port);
						NetworkPump.Post(() => done(new Link(client)));
						return;
					}
					catch (Exception)
					{
						client.Close();
					}
					if (DateTime.UtcNow >= until)
					{
						NetworkPump.Post(() => done(null));
						return;
					}
					Thread.Sleep(250);
				}
			});
			thread.IsBackground = true;
			thread.Name = "uLink connect " + host + ":" + port;
			thread.Start();
		}
	}

	/// <summary>
	/// The argument list of an RPC: the count, then per value its type name and the value
	/// written by that type's BitStream codec (null values have a null type name).
	/// </summary>
	internal static class RPCArgs
	{
		private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

		public static void Write(BitStream stream, object[] args)
		{
			args = args ?? new object[0];
			stream.WriteInt32(args.Length);
			foreach (object arg in args)
			{
				if (arg == null)
				{
					stream.WriteString(null);
					continue;
				}
				Type type = arg.GetType();
				while (!BitStream.IsTypeSupported(type) && type.BaseType != null && type.BaseType != typeof(object))
				{
					type = type.BaseType;
				}
				if (!BitStream.IsTypeSupported(type))
				{
					type = arg.GetType();
				}
				stream.WriteString(type.FullName + ", " + type.Assembly.GetName().Name);
				stream.WriteObject(type, arg);
			}
		}

		public static object[] Read(BitStream stream)
		{
			int count = stream.ReadInt32();
			object[] args = new object[count];
			for (int i = 0; i < count; i++)
			{
				string name = stream.ReadString();
				if (name != null)
				{
					args[i] = stream.ReadObject(FindType(name));
				}
			}
			return args;
		}

		private static Type FindType(string name)
		{
			lock (_types)
			{
				Type type;
				if (_types.TryGetValue(name, out type))
				{
					return type;
				}
				type = Type.GetType(name, false);
				if (type == null)
				{
					string fullName = name.Substring(0, name.LastIndexOf(", ", StringComparison.Ordinal));
					foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
					{
						type = assembly.GetType(fullName, false);
						if (type != null)
						{
							break;
						}
					}
				}
				if (type == null)
				{
					throw new ArgumentException("RPC argument of unknown type " + name);
				}
				_types[name] = type;
				return type;
			}
		}
	}
}
