using System;

namespace Jboy
{
	/// <summary>
	/// Pull reader over JSON text. The Read*/TryRead* calls walk the text item by item; the commas
	/// and colons between items are passed over. A call that meets something other than what it
	/// asks for throws FormatException.
	/// </summary>
	public class JsonReader
	{
		private readonly string text;
		private int pos;

		public JsonReader(string json)
		{
			if (json == null)
			{
				throw new ArgumentNullException("json");
			}
			text = json;
		}

		public void ReadObjectStart()
		{
			Expect('{');
		}

		public void ReadObjectEnd()
		{
			Expect('}');
		}

		public void ReadArrayStart()
		{
			Expect('[');
		}

		public bool TryReadArrayStart()
		{
			return TryConsume('[');
		}

		public bool TryReadArrayEnd()
		{
			return TryConsume(']');
		}

		/// <summary>
		/// Reads the next property name of the current object; false, with nothing consumed, at the
		/// end of the object.
		/// </summary>
		public bool TryReadPropertyName(out string name)
		{
			char c = Peek();
			if (c == '}')
			{
				name = null;
				return false;
			}
			if (c != '"')
			{
				throw Error("property name");
			}
			name = ParseString();
			while (pos < text.Length && char.IsWhiteSpace(text[pos]))
			{
				pos++;
			}
			if (pos >= text.Length || text[pos] != ':')
			{
				throw Error("':'");
			}
			pos++;
			return true;
		}

		/// <summary>
		/// A string value, or null for a JSON null.
		/// </summary>
		public string ReadString()
		{
			char c = Peek();
			if (c == '"')
			{
				return ParseString();
			}
			if (TryWord("null"))
			{
				return null;
			}
			throw Error("string");
		}

		public double ReadNumber()
		{
			char c = Peek();
			if (c == '-' || (c >= '0' && c <= '9'))
			{
				return ParseNumber();
			}
			throw Error("number");
		}

		public bool ReadBoolean()
		{
			Peek();
			if (TryWord("true"))
			{
				return true;
			}
			if (TryWord("false"))
			{
				return false;
			}
			throw Error("boolean");
		}

		/// <summary>
		/// Reads the next item whatever it is; value holds the string, number (double) or bool.
		/// None at the end of the text.
		/// </summary>
		public JsonToken Read(out object value)
		{
			value = null;
			char c = Peek();
			switch (c)
			{
				case '\0':
					return JsonToken.None;
				case '{':
					pos++;
					return JsonToken.ObjectStart;
				case '}':
					pos++;
					return JsonToken.ObjectEnd;
				case '[':
					pos++;
					return JsonToken.ArrayStart;
				case ']':
					pos++;
					return JsonToken.ArrayEnd;
				case '"':
					value = ParseString();
					return JsonToken.String;
			}
			if (c == '-' || (c >= '0' && c <= '9'))
			{
				value = ParseNumber();
				return JsonToken.Number;
			}
			if (TryWord("true"))
			{
				value = true;
				return JsonToken.Bool;
			}
			if (TryWord("false"))
			{
				value = false;
				return JsonToken.Bool;
			}
			if (TryWord("null"))
			{
				return JsonToken.Null;
			}
			throw Error("value");
		}

		private void SkipSeparators()
		{
			while (pos < text.Length)
			{
				char c = text[pos];
				if (c == ',' || c == ':' || char.IsWhiteSpace(c))
				{
					pos++;
				}
				else
				{
					break;
				}
			}
		}

		/// <summary>
		/// The next significant character, not consumed; '\0' at the end of the text.
		/// </summary>
		private char Peek()
		{
			SkipSeparators();
			return pos < text.Length ? text[pos] : '\0';
		}

		private void Expect(char c)
		{
			if (!TryConsume(c))
			{
				throw Error("'" + c + "'");
			}
		}

		private bool TryConsume(char c)
		{
			if (Peek() == c)
			{
				pos++;
				return true;
			}
			return false;
		}

		private bool TryWord(string word)
		{
			return JsonText.TryReadWord(text, ref pos, word);
		}

		private string ParseString()
		{
			string value;
			string error;
			if (!JsonText.TryReadString(text, ref pos, out value, out error))
			{
				throw Error(error);
			}
			return value;
		}

		private double ParseNumber()
		{
			double number;
			if (!JsonText.TryReadNumber(text, ref pos, out number))
			{
				throw Error("number");
			}
			return number;
		}

		private FormatException Error(string expected)
		{
			return new FormatException("JSON: expected " + expected + " at position " + pos);
		}
	}
}
