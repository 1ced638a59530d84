/*
 * Skips over one JSON value using the Jboy reader. Scalars consume a single token, while objects
 * and arrays are read up to their closing token. The code recurses into nested structures of the
 * same kind, so an inner end token cannot stop the outer loop.
 */
using Jboy;
using System;

internal static class JsonHelper
{
	/// <summary>
	/// The name argument is not used; calling this only advances the reader past the value.
	/// </summary>
	public static void IdleReadProperty(String name, JsonReader reader)
	{
		Object value;
		JsonToken token = reader.Read(out value);
		switch (token)
		{
			case JsonToken.None:
			case JsonToken.Null:
			case JsonToken.String:
			case JsonToken.Number:
			case JsonToken.Bool:
				break;

			case JsonToken.ObjectStart:
				ReadObject(reader);
				break;

			case JsonToken.ArrayStart:
				ReadArray(reader);
				break;
		
		}
	}
	static void ReadObject(JsonReader reader)
	{
		JsonToken token = JsonToken.None;
		while (token != JsonToken.ObjectEnd)
		{
			Object value;
			token = reader.Read(out value);
			if (token == JsonToken.ObjectStart)
			{
				ReadObject(reader);
			}
		}
	}
	static void ReadArray(JsonReader reader)
	{
		JsonToken token = JsonToken.None;
		while (token != JsonToken.ArrayEnd)
		{
			Object value;
			token = reader.Read(out value);
			if (token == JsonToken.ArrayStart)
			{
				ReadArray(reader);
			}
		}
	}


}
