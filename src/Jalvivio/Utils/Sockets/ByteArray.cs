using System;
using System.Globalization;
using System.Text;

namespace Jalvivio.Utils.Sockets
{
    /// <summary>
    /// Packs command parameters as UTF-8 text, each one led by a newline separator (the same
    /// separator the wire text uses between parameters, so a received "SSCC\na\nb" is copied in as
    /// is). Writers take an offset and give back the new logical length.
    /// </summary>
    internal static class ByteArray
    {
        public const byte Separator = (byte)'\n';

        public static void AddSeparator(byte[] buffer, int offset, out int length)
        {
            buffer[offset] = Separator;
            length = offset + 1;
        }

        public static void StrToByteArray(string value, byte[] buffer, int offset, out int length)
        {
            StrToByteArray(value, buffer, 0, offset, out length);
        }

        /// <summary>
        /// Writes value from the character index start on; throws when the buffer is too small.
        /// </summary>
        public static void StrToByteArray(string value, byte[] buffer, int start, int offset, out int length)
        {
            int count = (value == null || value.Length <= start) ? 0 : value.Length - start;
            length = offset + (count == 0 ? 0 : Encoding.UTF8.GetBytes(value, start, count, buffer, offset));
        }

        public static void IntToByteArray(int value, byte[] buffer, int offset, out int length)
        {
            StrToByteArray(value.ToString(CultureInfo.InvariantCulture), buffer, offset, out length);
        }

        public static void LongToByteArray(long value, byte[] buffer, int offset, out int length)
        {
            StrToByteArray(value.ToString(CultureInfo.InvariantCulture), buffer, offset, out length);
        }

        public static void DecimalToByteArray(decimal value, byte[] buffer, int offset, int digitAfterComma, out int length)
        {
            StrToByteArray(value.ToString("F" + digitAfterComma, CultureInfo.InvariantCulture), buffer, offset, out length);
        }

        public static void BoolToByteArray(bool value, byte[] buffer, int offset, out int length)
        {
            buffer[offset] = value ? (byte)'1' : (byte)'0';
            length = offset + 1;
        }

        /// <summary>
        /// Number of index entries Decode gives: one per separator plus the closing one.
        /// </summary>
        public static int GetIndexCounter(byte[] buffer, int start, int length)
        {
            if (buffer == null)
            {
                return 0;
            }
            int count = 1;
            for (int i = start; i < start + length; i++)
            {
                if (buffer[i] == Separator)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Stores the position of every separator and then the end position, so parameter i lies
        /// between indexes[i] + 1 and indexes[i + 1].
        /// </summary>
        public static void Decode(byte[] buffer, int start, int length, int[] indexes, out int count)
        {
            count = 0;
            if (buffer == null || length <= 0)
            {
                return;
            }
            for (int i = start; i < start + length; i++)
            {
                if (buffer[i] == Separator)
                {
                    indexes[count++] = i;
                }
            }
            indexes[count++] = start + length;
        }

        public static string GetString(byte[] buffer, int start, int length)
        {
            if (length <= 0)
            {
                return string.Empty;
            }
            return Encoding.UTF8.GetString(buffer, start, length);
        }

        public static int GetInt(byte[] buffer, int start, int length)
        {
            return (int)GetLong(buffer, start, length);
        }

        /// <summary>
        /// An empty value reads as 0; a value with a fraction is cut to its whole part.
        /// </summary>
        public static long GetLong(byte[] buffer, int start, int length)
        {
            string text = GetString(buffer, start, length).Trim();
            if (text.Length == 0)
            {
                return 0;
            }
            long result;
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return (long)GetDecimal(buffer, start, length);
        }

        public static decimal GetDecimal(byte[] buffer, int start, int length)
        {
            string text = GetString(buffer, start, length).Trim().Replace(',', '.');
            if (text.Length == 0)
            {
                return 0m;
            }
            return decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
