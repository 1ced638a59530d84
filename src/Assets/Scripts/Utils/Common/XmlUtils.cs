/*
 * Every attribute reader goes through getAttribute, which turns a null node, a node without
 * attributes or a missing attribute into null. getValue then trims the text and parses it with the
 * invariant culture, so "1.5" reads the same whatever the device locale is. ConvertToStringList
 * does the splitting, and the int, float and dictionary converters are all built on it. The
 * ConvertToString writers use the comma, the colon and the invariant culture, so their output
 * reads back through the matching converters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using UnityEngine;

namespace Assets.Scripts.Utils.Common
{
    /// <summary>
    /// Reads typed values from the attributes of game data XML nodes (a missing or unreadable
    /// attribute gives the default), and converts the comma separated lists and "key:value" maps
    /// that data files and stored records hold.
    /// </summary>
    public static class XmlUtils
    {
        /// <summary>
        /// Writers always join with a comma, while readers also split on semicolons.
        /// </summary>
        private const char LIST_SEPARATOR = ',';
        private const char PAIR_SEPARATOR = ':';
        private static readonly char[] listSeparators = { ',', ';' };
        /// <summary>
        /// Start of Unix time, the base that GetEpochTimeSec subtracts.
        /// </summary>
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Returns null rather than throwing, so every public reader can fall back to its default
        /// when given a null node.
        /// </summary>
        private static string getAttribute(XmlNode node, string name)
        {
            if (node == null || node.Attributes == null)
            {
                return null;
            }
            XmlAttribute attribute = node.Attributes[name];
            return attribute != null ? attribute.Value : null;
        }

        /// <summary>
        /// An attribute that is present but empty gives the empty string, not defaultValue, because
        /// only null triggers the fallback.
        /// </summary>
        public static string getString(XmlNode node, string name, string defaultValue)
        {
            string value = getAttribute(node, name);
            return value ?? defaultValue;
        }

        /// <summary>
        /// Leading and trailing spaces and a sign are accepted. Text such as "12.5" or "1e3" does
        /// not fit the Integer style and gives defaultValue.
        /// </summary>
        public static int getInt(XmlNode node, string name, int defaultValue)
        {
            return getValue(node, name, defaultValue, tryParseInt);
        }

        public static float getFloat(XmlNode node, string name, float defaultValue)
        {
            return getValue(node, name, defaultValue, tryParseFloat);
        }

        /// <summary>
        /// Has the same shape as the TryParse methods, so getValue and convertToList can share one
        /// parsing path for int and float.
        /// </summary>
        private delegate bool TryParse<T>(string text, out T value);

        private static bool tryParseInt(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        private static bool tryParseFloat(string text, out float value)
        {
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// The trimmed attribute read by parse; defaultValue when it is missing or unreadable.
        /// </summary>
        private static T getValue<T>(XmlNode node, string name, T defaultValue, TryParse<T> parse)
        {
            T result;
            string value = getAttribute(node, name);
            if (value != null && parse(value.Trim(), out result))
            {
                return result;
            }
            return defaultValue;
        }

        /// <summary>
        /// "true"/"false" in any case, or "1"/"0".
        /// </summary>
        public static bool GetBoolean(XmlNode node, string name, bool defaultValue)
        {
            string value = getAttribute(node, name);
            if (value == null)
            {
                return defaultValue;
            }
            value = value.Trim();
            bool result;
            if (bool.TryParse(value, out result))
            {
                return result;
            }
            // Any other text, such as "yes" or "2", gives defaultValue.
            if (value == "1")
            {
                return true;
            }
            if (value == "0")
            {
                return false;
            }
            return defaultValue;
        }

        /// <summary>
        /// Position from the X, Y and Z attributes (x, y and z also accepted); a missing one is 0.
        /// </summary>
        public static Vector3 getVector3(XmlNode node)
        {
            return new Vector3(getAxis(node, "X", "x"), getAxis(node, "Y", "y"), getAxis(node, "Z", "z"));
        }

        private static float getAxis(XmlNode node, string name, string altName)
        {
            // The upper-case attribute wins: X="2" x="5" gives 2. With only x="5" present, the
            // inner call returns 5, and that is the fallback the outer call gives.
            return getFloat(node, name, getFloat(node, altName, 0f));
        }

        public static List<int> getList(XmlNode node, string name)
        {
            // A missing attribute reads as the empty string, so the result is an empty list, never
            // null.
            return ConvertToList(getString(node, name, string.Empty));
        }

        public static List<string> getStringList(XmlNode node, string name)
        {
            return ConvertToStringList(getString(node, name, string.Empty));
        }

        public static List<string> ConvertToListStr(XmlNode node, string name)
        {
            return getStringList(node, name);
        }

        /// <summary>
        /// Non-empty trimmed items of a list separated by commas (or semicolons).
        /// </summary>
        public static List<string> ConvertToStringList(string value)
        {
            List<string> result = new List<string>();
            if (string.IsNullOrEmpty(value))
            {
                return result;
            }
            // For example, "a; b,,c" splits into "a", " b", "", "c", and trimming and dropping the
            // empty item gives [a, b, c].
            foreach (string part in value.Split(listSeparators))
            {
                string item = part.Trim();
                if (item.Length > 0)
                {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// "1,2,3" gives [1, 2, 3]; items that are not numbers are skipped.
        /// </summary>
        public static List<int> ConvertToList(string value)
        {
            return convertToList<int>(value, tryParseInt);
        }

        /// <summary>
        /// For example, "0.5;2" gives [0.5, 2], and "x" gives an empty list.
        /// </summary>
        public static List<float> ConvertToFloatList(string value)
        {
            return convertToList<float>(value, tryParseFloat);
        }

        private static List<T> convertToList<T>(string value, TryParse<T> parse)
        {
            List<T> result = new List<T>();
            foreach (string item in ConvertToStringList(value))
            {
                T number;
                if (parse(item, out number))
                {
                    result.Add(number);
                }
            }
            return result;
        }

        /// <summary>
        /// "5:1,7:2" gives {5: 1, 7: 2}; the reverse of ConvertToString(IDictionary).
        /// </summary>
        public static Dictionary<int, int> ConvertToDictionary(string value)
        {
            Dictionary<int, int> result = new Dictionary<int, int>();
            foreach (string item in ConvertToStringList(value))
            {
                // An item such as "7:2:1" has three parts and is skipped, and so does an item with
                // no colon.
                string[] pair = item.Split(PAIR_SEPARATOR);
                int key;
                int number;
                if (pair.Length == 2
                    && tryParseInt(pair[0].Trim(), out key)
                    && tryParseInt(pair[1].Trim(), out number))
                {
                    // The indexer is used so that a repeated key does not throw. The last one
                    // wins: "5:1,5:3" gives {5: 3}.
                    result[key] = number;
                }
            }
            return result;
        }

        /// <summary>
        /// Null gives the empty string, the same as an empty list. For example, [1, -2] gives
        /// "1,-2".
        /// </summary>
        public static string ConvertToString(IList<int> list)
        {
            if (list == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(LIST_SEPARATOR);
                }
                sb.Append(list[i].ToString(CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        public static string ConvertToString(IList<string> list)
        {
            // Items are joined as they are. An item that holds a comma or semicolon, has
            // surrounding spaces or is empty will not come back the same through
            // ConvertToStringList.
            return list == null ? string.Empty : string.Join(LIST_SEPARATOR.ToString(), list);
        }

        /// <summary>
        /// Pairs are written in the dictionary's enumeration order. For example, {5: 1, 7: 2} gives
        /// "5:1,7:2".
        /// </summary>
        public static string ConvertToString(IDictionary<int, int> dictionary)
        {
            if (dictionary == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<int, int> pair in dictionary)
            {
                if (sb.Length > 0)
                {
                    sb.Append(LIST_SEPARATOR);
                }
                sb.Append(pair.Key.ToString(CultureInfo.InvariantCulture)).Append(PAIR_SEPARATOR)
                  .Append(pair.Value.ToString(CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Whole seconds since 1970-01-01 UTC.
        /// </summary>
        public static long GetEpochTimeSec(DateTime time)
        {
            // A DateTime of Unspecified kind is treated as local time by ToUniversalTime. The cast
            // drops the fraction toward zero, so 1.9 seconds after the epoch gives 1, and times
            // before 1970 give negative values.
            return (long)(time.ToUniversalTime() - epoch).TotalSeconds;
        }
    }
}
