// Stand-in for the uLink network middleware (uLink): BitStream, a byte buffer that values are written to and read from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace uLink
{
	/// <summary>
	/// Values are stored little-endian without type tags, so the reader must read the same types
	/// in the same order. Strings and arrays carry a length (-1 for null). A type registered
	/// through BitStreamCodec.Add uses its own delegates; otherwise primitives, strings, enums,
	/// arrays, the engine's math types and the uLink ids are built in.
	/// </summary>
	public partial class BitStream
	{
		private delegate void RawWriter(BitStream stream, object value);
		private delegate object RawReader(BitStream stream);

		private static readonly Dictionary<Type, RawWriter> _writers = new Dictionary<Type, RawWriter>();
		private static readonly Dictionary<Type, RawReader> _readers = new Dictionary<Type, RawReader>();

		private byte[] _data;
		private int _length;
		private int _readPos;
		private bool _isWriting;

		public BitStream() : this(true)
		{
		}

		public BitStream(bool isWriting)
		{
			_data = new byte[64];
			_isWriting = isWriting;
		}

		/// <summary>A stream for reading the given bytes.</summary>
		public BitStream(byte[] data) : this(data, false)
		{
		}

		public BitStream(byte[] data, bool isWriting)
		{
			_data = data != null ? (byte[])data.Clone() : new byte[0];
			_length = _data.Length;
			_isWriting = isWriting;
		}

		public bool isWriting
		{
			get { return _isWriting; }
			set { _isWriting = value; }
		}

		public bool isReading
		{
			get { return !_isWriting; }
			set { _isWriting = !value; }
		}

		public int bytesWritten
		{
			get { return _length; }
		}

		public int bytesRemaining
		{
			get { return _length - _readPos; }
		}

		public bool hasBytesRemaining
		{
			get { return _readPos < _length; }
		}

		public byte[] GetDataByteArray()
		{
			byte[] copy = new byte[_length];
			Buffer.BlockCopy(_data, 0, copy, 0, _length);
			return copy;
		}

		public void ResetReadPosition()
		{
			_readPos = 0;
		}

		public void Clear()
		{
			_length = 0;
			_readPos = 0;
		}

		// ---- generic entry points ----

		public void Write<T>(T value, params object[] codecOptions)
		{
			WriteObject(typeof(T), value, codecOptions);
		}

		public T Read<T>(params object[] codecOptions)
		{
			return (T)ReadObject(typeof(T), codecOptions);
		}

		/// <summary>Reads a T when the stream holds one; on a short or bad stream it returns false and restores the read position.</summary>
		public bool TryRead<T>(out T value, params object[] codecOptions)
		{
			int pos = _readPos;
			try
			{
				if (_readPos >= _length && !(typeof(T).IsArray || typeof(T) == typeof(string)))
				{
					value = default(T);
					return false;
				}
				value = Read<T>(codecOptions);
				return true;
			}
			catch (EndOfStreamException)
			{
			}
			catch (InvalidCastException)
			{
			}
			catch (ArgumentException)
			{
			}
			_readPos = pos;
			value = default(T);
			return false;
		}

		/// <summary>Writes the value as type <paramref name="type"/> (the declared type, not the runtime type).</summary>
		public void WriteObject(Type type, object value, params object[] codecOptions)
		{
			BitStreamCodec.Entry codec = BitStreamCodec.Find(type);
			if (codec != null)
			{
				codec.serializer(this, value, codecOptions);
				return;
			}
			RawWriter writer;
			if (_writers.TryGetValue(type, out writer))
			{
				writer(this, value);
				return;
			}
			if (type.IsEnum)
			{
				Type under = Enum.GetUnderlyingType(type);
				WriteObject(under, Convert.ChangeType(value, under));
				return;
			}
			if (type.IsArray && type.GetArrayRank() == 1)
			{
				Array array = (Array)value;
				if (array == null)
				{
					WriteInt32(-1);
					return;
				}
				Type element = type.GetElementType();
				WriteInt32(array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					WriteObject(element, array.GetValue(i), codecOptions);
				}
				return;
			}
			if (type == typeof(object))
			{
				if (value == null)
				{
					throw new ArgumentException("BitStream can't write a null value of type object");
				}
				WriteObject(value.GetType(), value, codecOptions);
				return;
			}
			throw new ArgumentException("BitStream has no codec for type " + type.FullName);
		}

		public object ReadObject(Type type, params object[] codecOptions)
		{
			BitStreamCodec.Entry codec = BitStreamCodec.Find(type);
			if (codec != null)
			{
				return codec.deserializer(this, codecOptions);
			}
			RawReader reader;
			if (_readers.TryGetValue(type, out reader))
			{
				return reader(this);
			}
			if (type.IsEnum)
			{
				return Enum.ToObject(type, ReadObject(Enum.GetUnderlyingType(type)));
			}
			if (type.IsArray && type.GetArrayRank() == 1)
			{
				int count = ReadInt32();
				if (count < 0)
				{
					return null;
				}
				Type element = type.GetElementType();
				Array array = Array.CreateInstance(element, count);
				for (int i = 0; i < count; i++)
				{
					array.SetValue(ReadObject(element, codecOptions), i);
				}
				return array;
			}
			throw new ArgumentException("BitStream has no codec for type " + type.FullName);
		}

		/// <summary>True when values of this type can be written (codec, built-in, enum or array of those).</summary>
		public static bool IsTypeSupported(Type type)
		{
			if (BitStreamCodec.Find(type) != null || _writers.ContainsKey(type) || type.IsEnum)
			{
				return true;
			}
			return type.IsArray && type.GetArrayRank() == 1 && IsTypeSupported(type.GetElementType());
		}

		// ---- named primitives ----

		public void WriteBoolean(bool value) { WriteByte(value ? (byte)1 : (byte)0); }
		public bool ReadBoolean() { return ReadByte() != 0; }

		public void WriteByte(byte value)
		{
			Ensure(1);
			_data[_length++] = value;
		}

		public byte ReadByte()
		{
			Need(1);
			return _data[_readPos++];
		}

		public void WriteSByte(sbyte value) { WriteByte((byte)value); }
		public sbyte ReadSByte() { return (sbyte)ReadByte(); }

		public void WriteInt16(short value) { WriteBytes(BitConverter.GetBytes(value)); }
		public short ReadInt16() { return BitConverter.ToInt16(Take(2), 0); }
		public void WriteUInt16(ushort value) { WriteBytes(BitConverter.GetBytes(value)); }
		public ushort ReadUInt16() { return BitConverter.ToUInt16(Take(2), 0); }
		public void WriteInt32(int value) { WriteBytes(BitConverter.GetBytes(value)); }
		public int ReadInt32() { return BitConverter.ToInt32(Take(4), 0); }
		public void WriteUInt32(uint value) { WriteBytes(BitConverter.GetBytes(value)); }
		public uint ReadUInt32() { return BitConverter.ToUInt32(Take(4), 0); }
		public void WriteInt64(long value) { WriteBytes(BitConverter.GetBytes(value)); }
		public long ReadInt64() { return BitConverter.ToInt64(Take(8), 0); }
		public void WriteUInt64(ulong value) { WriteBytes(BitConverter.GetBytes(value)); }
		public ulong ReadUInt64() { return BitConverter.ToUInt64(Take(8), 0); }
		public void WriteSingle(float value) { WriteBytes(BitConverter.GetBytes(value)); }
		public float ReadSingle() { return BitConverter.ToSingle(Take(4), 0); }
		public void WriteDouble(double value) { WriteBytes(BitConverter.GetBytes(value)); }
		public double ReadDouble() { return BitConverter.ToDouble(Take(8), 0); }
		public void WriteChar(char value) { WriteUInt16(value); }
		public char ReadChar() { return (char)ReadUInt16(); }

		public void WriteString(string value)
		{
			if (value == null)
			{
				WriteInt32(-1);
				return;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			WriteInt32(bytes.Length);
			WriteBytes(bytes);
		}

		public string ReadString()
		{
			int count = ReadInt32();
			if (count < 0)
			{
				return null;
			}
			return Encoding.UTF8.GetString(Take(count));
		}

		public void WriteBytes(byte[] bytes)
		{
			Ensure(bytes.Length);
			Buffer.BlockCopy(bytes, 0, _data, _length, bytes.Length);
			_length += bytes.Length;
		}

		public void WriteNetworkViewID(NetworkViewID value) { WriteInt32(value.id); }
		public NetworkViewID ReadNetworkViewID() { return new NetworkViewID(ReadInt32()); }
		public void WriteNetworkPlayer(NetworkPlayer value) { WriteInt32(value.id); }
		public NetworkPlayer ReadNetworkPlayer() { return new NetworkPlayer(ReadInt32()); }

		public void WriteNetworkPeer(NetworkPeer value)
		{
			WriteString(value.isUnassigned ? null : value.ipAddress);
			WriteInt32(value.port);
		}

		public NetworkPeer ReadNetworkPeer()
		{
			string host = ReadString();
			int port = ReadInt32();
			return host == null ? NetworkPeer.unassigned : new NetworkPeer(host, port);
		}

		/// <summary>Writes the remaining bytes of another stream, length first.</summary>
		public void WriteBitStream(BitStream value)
		{
			if (value == null)
			{
				WriteInt32(-1);
				return;
			}
			byte[] bytes = value.GetDataByteArray();
			WriteInt32(bytes.Length);
			WriteBytes(bytes);
		}

		public BitStream ReadBitStream()
		{
			int count = ReadInt32();
			return count < 0 ? null : new BitStream(Take(count), false);
		}

		// ---- buffer ----

		private void Ensure(int count)
		{
			if (_length + count <= _data.Length)
			{
				return;
			}
			int size = Math.Max(_data.Length * 2, _length + count);
			Array.Resize(ref _data, size);
		}

		private void Need(int count)
		{
			if (count < 0 || _readPos + count > _length)
			{
				throw new EndOfStreamException("BitStream: read past the end (" + count + " bytes wanted, " + (_length - _readPos) + " left)");
			}
		}

		private byte[] Take(int count)
		{
			Need(count);
			byte[] bytes = new byte[count];
			Buffer.BlockCopy(_data, _readPos, bytes, 0, count);
			_readPos += count;
			return bytes;
		}

		private static void Builtin<T>(Action<BitStream, T> write, Func<BitStream, T> read)
		{
			_writers[typeof(T)] = (s, v) => write(s, (T)v);
			_readers[typeof(T)] = s => read(s);
		}

		static BitStream()
		{
			Builtin<bool>((s, v) => s.WriteBoolean(v), s => s.ReadBoolean());
			Builtin<byte>((s, v) => s.WriteByte(v), s => s.ReadByte());
			Builtin<sbyte>((s, v) => s.WriteSByte(v), s => s.ReadSByte());
			Builtin<short>((s, v) => s.WriteInt16(v), s => s.ReadInt16());
			Builtin<ushort>((s, v) => s.WriteUInt16(v), s => s.ReadUInt16());
			Builtin<int>((s, v) => s.WriteInt32(v), s => s.ReadInt32());
			Builtin<uint>((s, v) => s.WriteUInt32(v), s => s.ReadUInt32());
			Builtin<long>((s, v) => s.WriteInt64(v), s => s.ReadInt64());
			Builtin<ulong>((s, v) => s.WriteUInt64(v), s => s.ReadUInt64());
			Builtin<float>((s, v) => s.WriteSingle(v), s => s.ReadSingle());
			Builtin<double>((s, v) => s.WriteDouble(v), s => s.ReadDouble());
			Builtin<char>((s, v) => s.WriteChar(v), s => s.ReadChar());
			Builtin<string>((s, v) => s.WriteString(v), s => s.ReadString());
			Builtin<NetworkViewID>((s, v) => s.WriteNetworkViewID(v), s => s.ReadNetworkViewID());
			Builtin<NetworkPlayer>((s, v) => s.WriteNetworkPlayer(v), s => s.ReadNetworkPlayer());
			Builtin<NetworkPeer>((s, v) => s.WriteNetworkPeer(v), s => s.ReadNetworkPeer());
			Builtin<BitStream>((s, v) => s.WriteBitStream(v), s => s.ReadBitStream());
			RegisterEngineTypes();
		}

		static partial void RegisterEngineTypes();
	}
}
