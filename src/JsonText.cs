using System.Globalization;
using System.Text;

/// <summary>
/// The pieces of JSON text that JSON and the Jboy reader and writer share: writing a quoted,
/// escaped string, and reading a string, a number or a literal word at a position of the text.
/// </summary>
internal static class JsonText
{
    public static void AppendString(StringBuilder sb, string s)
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

    /// <summary>
    /// The number in the shortest form that reads back to the same double.
    /// </summary>
    public static void AppendNumber(StringBuilder sb, double value)
    {
        sb.Append(value.ToString("R", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Reads the string whose opening quote is at pos; pos ends after the closing quote. When the
    /// text is not a valid string, error names what was expected ("\u escape", "escape" or "end of
    /// string") and pos is where reading stopped.
    /// </summary>
    public static bool TryReadString(string text, ref int pos, out string value, out string error)
    {
        value = null;
        error = null;
        StringBuilder sb = new StringBuilder();
        pos++;
        while (pos < text.Length)
        {
            char c = text[pos++];
            if (c == '"')
            {
                value = sb.ToString();
                return true;
            }
            if (c != '\\')
            {
                sb.Append(c);
                continue;
            }
            if (pos >= text.Length)
            {
                break;
            }
            char e = text[pos++];
            switch (e)
            {
                case '"': sb.Append('"'); break;
                case '\\': sb.Append('\\'); break;
                case '/': sb.Append('/'); break;
                case 'b': sb.Append('\b'); break;
                case 'f': sb.Append('\f'); break;
                case 'n': sb.Append('\n'); break;
                case 'r': sb.Append('\r'); break;
                case 't': sb.Append('\t'); break;
                case 'u':
                    int code;
                    if (pos + 4 > text.Length
                        || !int.TryParse(text.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                    {
                        error = "\\u escape";
                        return false;
                    }
                    sb.Append((char)code);
                    pos += 4;
                    break;
                default:
                    error = "escape";
                    return false;
            }
        }
        error = "end of string";
        return false;
    }

    /// <summary>
    /// Reads the number that starts at pos; when it is not one, pos is left where it was.
    /// </summary>
    public static bool TryReadNumber(string text, ref int pos, out double number)
    {
        int start = pos;
        while (pos < text.Length && "+-0123456789.eE".IndexOf(text[pos]) >= 0)
        {
            pos++;
        }
        if (!double.TryParse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
        {
            pos = start;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Steps over word (true, false, null) when the text has it at pos.
    /// </summary>
    public static bool TryReadWord(string text, ref int pos, string word)
    {
        if (string.CompareOrdinal(text, pos, word, 0, word.Length) == 0)
        {
            pos += word.Length;
            return true;
        }
        return false;
    }
}
