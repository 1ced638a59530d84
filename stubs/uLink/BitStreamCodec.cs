// Stand-in for the uLink network middleware (uLink): the registry of reader/writer delegates for custom types.
using System;
using System.Collections.Generic;

namespace uLink
{
	public static class BitStreamCodec
	{
		public delegate void Serializer(BitStream stream, object value, params object[] codecOptions);

		public delegate object Deserializer(BitStream stream, params object[] codecOptions);

		internal sealed class Entry
		{
			public Deserializer deserializer;
			public Serializer serializer;
		}

		private static readonly Dictionary<Type, Entry> _codecs = new Dictionary<Type, Entry>();
		private static readonly object _lock = new object();

		/// <summary>
		/// Registers (or replaces) the codec of type T; BitStream.Write/Read of T use it.
		/// </summary>
		public static void Add<T>(Deserializer deserializer, Serializer serializer)
		{
			Add(typeof(T), deserializer, serializer);
		}

		public static void Add(Type type, Deserializer deserializer, Serializer serializer)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}
			lock (_lock)
			{
				_codecs[type] = new Entry { deserializer = deserializer, serializer = serializer };
			}
		}

		public static bool Contains(Type type)
		{
			return Find(type) != null;
		}

		internal static Entry Find(Type type)
		{
			lock (_lock)
			{
				Entry entry;
				return _codecs.TryGetValue(type, out entry) ? entry : null;
			}
		}
	}
}
