using System.Collections.Generic;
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
			JsonText.AppendString(sb, name);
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
				JsonText.AppendString(sb, value);
			}
		}

		public void WriteNumber(double value)
		{
			BeginValue();
			JsonText.AppendNumber(sb, value);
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
	}
}
