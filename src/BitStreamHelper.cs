/*
 * Wraps a per-element uLink serializer or deserializer into one that handles a whole List<T>,
 * using a count-prefixed format.
 */
using uLink;
using System;
using System.Collections.Generic;

public static class BitStreamHelper
{
	/// <summary>
	/// Gets the list serializer.
	/// </summary>
	/// <returns>The list serializer.</returns>
	/// <param name="serializer">Serializer.</param>
	public static BitStreamCodec.Serializer GetListSerializer<T>(BitStreamCodec.Serializer serializer)
	{
		BitStreamCodec.Serializer listSerializer = delegate(BitStream stream, object value, object[] codecOptions) {
			List <T> list = (List<T>) value;
			// The int count goes first so the deserializer knows how many elements to read; an
			// empty list writes only 0.
			stream.Write(list.Count);

			foreach (T element in list) {
				serializer(stream, element, codecOptions);
			}
		};
		return listSerializer;
	}
	
	/// <summary>
	/// Gets the list deserializer.
	/// </summary>
	/// <returns>The list deserializer.</returns>
	/// <param name="deserializer">Deserializer.</param>
	public static BitStreamCodec.Deserializer GetListDeserializer<T>(BitStreamCodec.Deserializer deserializer)
	{
		BitStreamCodec.Deserializer listDeserializer = delegate(BitStream stream, object[] codecOptions)
		{
			var list = new List<T>();
			// This must be paired with an element deserializer that matches the serializer used on
			// write, or the stream falls out of step.
			int maxSize = stream.Read<int>();
			for (int i = 0; i < maxSize; i++)
			{
				var element = (T) deserializer(stream, codecOptions);
				list.Add(element);
			}
			return list;
		};
		return listDeserializer;
	}
}
