using System;
using System.IO;
using System.Text;
using Jalvivio.Common.Utils.Zlib;

namespace Assets.Scripts.Utils.Common
{
    /// <summary>
    /// Unpacks the XML documents that the auth server pushes: the text is Base64 of zlib (RFC 1950)
    /// compressed bytes, which are XORed with the key (UTF-8, repeated) after inflating and read
    /// as UTF-8. An empty key leaves the bytes as they are.
    /// </summary>
    public static class ZipUtils
    {
        public static string GetUnZipBase64DecodeXorString(string data, string key)
        {
            if (string.IsNullOrEmpty(data))
            {
                return string.Empty;
            }
            byte[] packed = Convert.FromBase64String(data.Trim());
            byte[] bytes = Inflate(packed);
            Xor(bytes, key);
            return Encoding.UTF8.GetString(bytes);
        }

        private static byte[] Inflate(byte[] packed)
        {
            using (MemoryStream input = new MemoryStream(packed))
            using (ZInputStream inflater = new ZInputStream(input))
            using (MemoryStream output = new MemoryStream(packed.Length * 4))
            {
                inflater.CopyTo(output);
                return output.ToArray();
            }
        }

        private static void Xor(byte[] bytes, string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] ^= keyBytes[i % keyBytes.Length];
            }
        }
    }
}
