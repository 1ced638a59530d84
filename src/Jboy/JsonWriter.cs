using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Jboy
{
	/// <summary>
	/// Writes JSON text item by item; the commas and colons between items are put in by the writer.
	/// ToString gives the text written so far.
	/// </summary>
	public class JsonWriter
	{
		private readonly StringBuilder sb = new StringBuilder();
		// One entry per open object or array: true until its first item is written.
		private readonly Stack<bool> firstItem = new Stack<bool>();
		private bool afterPropertyName;

		public void WriteObjectStart()
		{
			BeginValue();
			sb.Append('{');
			firstItem.Push(true);
		}

		public void WriteObjectEnd()
		{
			firstItem.Pop();
			sb.Append('}');
		}

		public void WriteArrayStart()
		{
			BeginValue();
			sb.Append('[');
			firstItem.Push(true);
		}

		public void WriteArrayEnd()
		{
			firstItem.Pop();
			sb.Append(']');
		}

		public void WritePropertyName(string name)
		{
			BeginValue();
			AppendString(name);
			sb.Append(':');
			afterPropertyName = true;
		}

		/// <summary>
		/// A null string is written as JSON null.
		/// </summary>
		public void WriteString(string value)
		{
			BeginValue();
			if (value == null)
			{
				sb.Append("null");
			}
			else
			{
				AppendString(value);
			}
		}

		public void WriteNumber(double value)
		{
			BeginValue();
			sb.Append(value.ToString("R", CultureInfo.InvariantCulture));
		}

		public void WriteBoolean(bool value)
		{
			BeginValue();
			sb.Append(value ? "true" : "false");
		}

		public override string ToString()
		{
			return sb.ToString();
		}

		private void BeginValue()
		{
			if (afterPropertyName)
			{
				afterPropertyName = false;
				return;
			}
			if (firstItem.Count > 0)
			{
				if (!firstItem.Pop())
				{
					sb.Append(',');
				}
				firstItem.Push(false);
			}
		}

		private void AppendString(string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < ' ')
						{
							sb.Append("\\u").Append(((int)c).ToString("x4"));
						}
						else
						{
							sb.Append(c);
						}
						break;
				}
			}
			sb.Append('"');
		}
	}
}
