using System;
using System.Collections;
using System.Globalization;
using System.Text;

/// <summary>
/// Small JSON text codec. JsonDecode gives Hashtable for objects, ArrayList for arrays, double for
/// every number, string, bool and null; it returns null when the text is not valid JSON.
/// JsonEncode writes dictionaries, lists, strings, numbers, booleans and null, and returns null
/// when the value holds anything else.
/// </summary>
internal static class JSON
{
    public static object JsonDecode(string json)
    {
        if (json == null)
        {
            return null;
        }
        Parser parser = new Parser(json);
        object value;
        if (!parser.TryParseValue(out value))
        {
            return null;
        }
        parser.SkipWhitespace();
        return parser.AtEnd ? value : null;
    }

    public static string JsonEncode(object value)
    {
        StringBuilder sb = new StringBuilder();
        return Encode(value, sb) ? sb.ToString() : null;
    }

    private static bool Encode(object value, StringBuilder sb)
    {
        if (value == null)
        {
            sb.Append("null");
            return true;
        }
        if (value is string || value is char)
        {
            WriteString(value.ToString(), sb);
            return true;
        }
        if (value is bool)
        {
            sb.Append((bool)value ? "true" : "false");
            return true;
        }
        if (value is Enum)
        {
            sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            return true;
        }
        if (value is double || value is float || value is decimal)
        {
            double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (double.IsNaN(d) || double.IsInfinity(d))
            {
                return false;
            }
            sb.Append(d.ToString("R", CultureInfo.InvariantCulture));
            return true;
        }
        if (value is sbyte || value is byte || value is short || value is ushort || value is int
            || value is uint || value is long || value is ulong)
        {
            sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            return true;
        }
        IDictionary dictionary = value as IDictionary;
        if (dictionary != null)
        {
            sb.Append('{');
            bool first = true;
            foreach (DictionaryEntry entry in dictionary)
            {
                if (!first)
                {
                    sb.Append(',');
                }
                first = false;
                WriteString(Convert.ToString(entry.Key, CultureInfo.InvariantCulture), sb);
                sb.Append(':');
                if (!Encode(entry.Value, sb))
                {
                    return false;
                }
            }
            sb.Append('}');
            return true;
        }
        IEnumerable list = value as IEnumerable;
        if (list != null)
        {
            sb.Append('[');
            bool first = true;
            foreach (object item in list)
            {
                if (!first)
                {
                    sb.Append(',');
                }
                first = false;
                if (!Encode(item, sb))
                {
                    return false;
                }
            }
            sb.Append(']');
            return true;
        }
        return false;
    }

    private static void WriteString(string s, StringBuilder sb)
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

    private class Parser
    {
        private readonly string text;
        private int pos;

        public Parser(string text)
        {
            this.text = text;
        }

        public bool AtEnd
        {
            get { return pos >= text.Length; }
        }

        public void SkipWhitespace()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
            {
                pos++;
            }
        }

        public bool TryParseValue(out object value)
        {
            value = null;
            SkipWhitespace();
            if (AtEnd)
            {
                return false;
            }
            char c = text[pos];
            if (c == '{')
            {
                return TryParseObject(out value);
            }
            if (c == '[')
            {
                return TryParseArray(out value);
            }
            if (c == '"')
            {
                string s;
                bool ok = TryParseString(out s);
                value = s;
                return ok;
            }
            if (c == '-' || (c >= '0' && c <= '9'))
            {
                return TryParseNumber(out value);
            }
            if (Match("true"))
            {
                value = true;
                return true;
            }
            if (Match("false"))
            {
                value = false;
                return true;
            }
            return Match("null");
        }

        private bool Match(string word)
        {
            if (string.CompareOrdinal(text, pos, word, 0, word.Length) == 0)
            {
                pos += word.Length;
                return true;
            }
            return false;
        }

        private bool TryParseObject(out object value)
        {
            value = null;
            Hashtable table = new Hashtable();
            pos++;
            SkipWhitespace();
            if (pos < text.Length && text[pos] == '}')
            {
                pos++;
                value = table;
                return true;
            }
            while (true)
            {
                SkipWhitespace();
                string key;
                if (AtEnd || text[pos] != '"' || !TryParseString(out key))
                {
                    return false;
                }
                SkipWhitespace();
                if (AtEnd || text[pos] != ':')
                {
                    return false;
                }
                pos++;
                object item;
                if (!TryParseValue(out item))
                {
                    return false;
                }
                table[key] = item;
                SkipWhitespace();
                if (AtEnd)
                {
                    return false;
                }
                if (text[pos] == ',')
                {
                    pos++;
                    continue;
                }
                if (text[pos] == '}')
                {
                    pos++;
                    value = table;
                    return true;
                }
                return false;
            }
        }

        private bool TryParseArray(out object value)
        {
            value = null;
            ArrayList list = new ArrayList();
            pos++;
            SkipWhitespace();
            if (pos < text.Length && text[pos] == ']')
            {
                pos++;
                value = list;
                return true;
            }
            while (true)
            {
                object item;
                if (!TryParseValue(out item))
                {
                    return false;
                }
                list.Add(item);
                SkipWhitespace();
                if (AtEnd)
                {
                    return false;
                }
                if (text[pos] == ',')
                {
                    pos++;
                    continue;
                }
                if (text[pos] == ']')
                {
                    pos++;
                    value = list;
                    return true;
                }
                return false;
            }
        }

        private bool TryParseString(out string value)
        {
            value = null;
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
                    return false;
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
                            return false;
                        }
                        sb.Append((char)code);
                        pos += 4;
                        break;
                    default:
                        return false;
                }
            }
            return false;
        }

        private bool TryParseNumber(out object value)
        {
            value = null;
            int start = pos;
            while (pos < text.Length && "+-0123456789.eE".IndexOf(text[pos]) >= 0)
            {
                pos++;
            }
            double number;
            if (!double.TryParse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return false;
            }
            value = number;
            return true;
        }
    }
}
