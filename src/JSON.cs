/*
 * Decoding runs a recursive descent Parser that moves a single position through the text.
 * TryParseValue picks a branch from the first character, and objects and arrays call back into it
 * for each item. Strings, numbers and the literal words are read by JsonText helpers, which move
 * that same position forward. Encoding recurses through Encode into one StringBuilder and stops at
 * the first value it cannot write.
 */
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
        // Only whitespace may follow the value: "  5  " gives 5.0, while "{} x" gives null. The
        // text "null" also decodes to null, so a caller cannot tell it apart from invalid input.
        return parser.AtEnd ? value : null;
    }

    public static string JsonEncode(object value)
    {
        StringBuilder sb = new StringBuilder();
        // On failure, the partly written text is dropped and null is returned.
        return Encode(value, sb) ? sb.ToString() : null;
    }

    private static bool Encode(object value, StringBuilder sb)
    {
        if (value == null)
        {
            sb.Append("null");
            return true;
        }
        // A char is written as a one-character string.
        if (value is string || value is char)
        {
            JsonText.AppendString(sb, value.ToString());
            return true;
        }
        if (value is bool)
        {
            sb.Append((bool)value ? "true" : "false");
            return true;
        }
        if (value is Enum)
        {
            // An enum is written as its number, so a value of 3 decodes back as 3.0, not as the
            // enum.
            sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            return true;
        }
        if (value is double || value is float || value is decimal)
        {
            double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            // NaN and infinity have no JSON form, so meeting one fails the whole encode.
            if (double.IsNaN(d) || double.IsInfinity(d))
            {
                return false;
            }
            JsonText.AppendNumber(sb, d);
            return true;
        }
        if (value is sbyte || value is byte || value is short || value is ushort || value is int
            || value is uint || value is long || value is ulong)
        {
            // Integers are written exactly. A long or ulong larger than 2^53 decodes back as a
            // double and can lose digits.
            sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            return true;
        }
        // This check must come before the IEnumerable one. A dictionary enumerates as
        // DictionaryEntry values, which Encode cannot write, so without it every dictionary would
        // fail.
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
                // Keys are turned into text, so the keys 5 and "5" are both written as "5".
                // Decoding that object keeps only the later value.
                JsonText.AppendString(sb, Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                sb.Append(':');
                if (!Encode(entry.Value, sb))
                {
                    return false;
                }
            }
            sb.Append('}');
            return true;
        }
        // Strings are IEnumerable too, but they were handled above. Arrays and other collections
        // land here.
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
        // Any other object, such as a DateTime or a custom class, makes the whole encode fail.
        return false;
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
            // A number must start with '-' or a digit, so "+1" and ".5" are rejected.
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
            // Sets no value, so "null" gives null together with true, while unknown text gives
            // null together with false.
            return Match("null");
        }

        private bool Match(string word)
        {
            return JsonText.TryReadWord(text, ref pos, word);
        }

        private bool TryParseObject(out object value)
        {
            value = null;
            // The table is a Hashtable, so a repeated key keeps its last value.
            Hashtable table = new Hashtable();
            bool closed = TryParseOpen('}');
            while (!closed)
            {
                SkipWhitespace();
                string key;
                // Keys must be quoted strings, so {a:1} fails.
                if (AtEnd || text[pos] != '"' || !TryParseString(out key))
                {
                    return false;
                }
                SkipWhitespace();
                if (AtEnd || text[pos] != ':')
                {
                    return false;
                }
                // Steps over the ':' between the key and its value.
                pos++;
                object item;
                if (!TryParseValue(out item))
                {
                    return false;
                }
                table[key] = item;
                if (!TryParseNext('}', out closed))
                {
                    return false;
                }
            }
            value = table;
            return true;
        }

        private bool TryParseArray(out object value)
        {
            value = null;
            ArrayList list = new ArrayList();
            bool closed = TryParseOpen(']');
            while (!closed)
            {
                object item;
                // A trailing comma fails here: in "[1,]" the parser reaches ']' where a value is
                // expected.
                if (!TryParseValue(out item))
                {
                    return false;
                }
                list.Add(item);
                if (!TryParseNext(']', out closed))
                {
                    return false;
                }
            }
            value = list;
            return true;
        }

        /// <summary>
        /// Steps over the opening '{' or '['; true when the close char follows at once (an empty
        /// object or array), which is stepped over too.
        /// </summary>
        private bool TryParseOpen(char close)
        {
            // The caller must have checked that pos is on the opening '{' or '['.
            pos++;
            SkipWhitespace();
            if (pos < text.Length && text[pos] == close)
            {
                pos++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// After an item of an object or array: steps over the ',' before the next item, or over the
        /// close char (closed is then true); false when neither follows.
        /// </summary>
        private bool TryParseNext(char close, out bool closed)
        {
            closed = false;
            SkipWhitespace();
            // Text that ends before the close, such as "[1", fails here.
            if (AtEnd)
            {
                return false;
            }
            if (text[pos] == ',')
            {
                pos++;
                return true;
            }
            if (text[pos] == close)
            {
                pos++;
                closed = true;
                return true;
            }
            return false;
        }

        private bool TryParseString(out string value)
        {
            string error;
            // The error text from JsonText is dropped; only success or failure is passed up.
            return JsonText.TryReadString(text, ref pos, out value, out error);
        }

        private bool TryParseNumber(out object value)
        {
            value = null;
            double number;
            if (!JsonText.TryReadNumber(text, ref pos, out number))
            {
                return false;
            }
            // Boxed as a double, so "10" decodes to 10.0.
            value = number;
            return true;
        }
    }
}
