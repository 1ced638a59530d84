using System;
using System.Collections.Generic;

namespace Jboy
{
	/// <summary>
	/// Converts registered types to and from JSON text through the codecs given to AddCodec.
	/// </summary>
	public static class Json
	{
		private static readonly object sync = new object();
		private static readonly Dictionary<Type, Func<JsonReader, object>> readers = new Dictionary<Type, Func<JsonReader, object>>();
		private static readonly Dictionary<Type, Action<JsonWriter, object>> writers = new Dictionary<Type, Action<JsonWriter, object>>();

		/// <summary>
		/// Registers how T is read and written; a later call for the same type replaces the codec.
		/// </summary>
		public static void AddCodec<T>(Func<JsonReader, object> reader, Action<JsonWriter, object> writer)
		{
			lock (sync)
			{
				readers[typeof(T)] = reader;
				writers[typeof(T)] = writer;
			}
		}

		public static T ReadObject<T>(string json)
		{
			Func<JsonReader, object> reader;
			lock (sync)
			{
				if (!readers.TryGetValue(typeof(T), out reader))
				{
					throw new InvalidOperationException("Jboy: no JSON codec for " + typeof(T));
				}
			}
			return (T)reader(new JsonReader(json));
		}

		/// <summary>
		/// JSON text of the object, written by the codec of its own type.
		/// </summary>
		public static string WriteObject(object obj)
		{
			if (obj == null)
			{
				return "null";
			}
			Action<JsonWriter, object> writer;
			lock (sync)
			{
				if (!writers.TryGetValue(obj.GetType(), out writer))
				{
					throw new InvalidOperationException("Jboy: no JSON codec for " + obj.GetType());
				}
			}
			JsonWriter jsonWriter = new JsonWriter();
			writer(jsonWriter, obj);
			return jsonWriter.ToString();
		}
	}
}
