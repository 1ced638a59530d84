// Stand-in for the game's auth/dispatcher server: pushes the remote XMLs ("XC") and price points ("PP") shipped in its data folder to the lobby.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace AuthServer
{
    /// <summary>
    /// data/*.xml go out as "XC" (content, file name), as the lobby's handlers read them
    /// (promotions.xml, tournament.xml, remoteconfig.xml, advert.xml, shop.xml, quest.xml,
    /// sicialprizes.xml). data/prices/TYPE_ID.xml go out as "PP" (TYPE, ID, content). The files are
    /// stored as plain XML and sent encoded as the lobby's ZipUtils decodes them (zlib, then Base64;
    /// the lobby's XOR key is empty); a file is sent again when it changes.
    /// </summary>
    internal class RemoteXml
    {
        private readonly string dataDir;
        private readonly Dictionary<string, DateTime> sent = new Dictionary<string, DateTime>();

        public RemoteXml(string dataDir)
        {
            this.dataDir = dataDir;
        }

        /// <summary>
        /// A newly authorised lobby gets every file again.
        /// </summary>
        public void Forget()
        {
            sent.Clear();
        }

        public void PushChanged(LobbyLink link)
        {
            if (!Directory.Exists(dataDir))
                return;
            foreach (string file in Directory.GetFiles(dataDir, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
            {
                if (!Changed(file))
                    continue;
                string name = Path.GetFileName(file);
                link.Send(Wire.Command("AS", "XC", Encode(file), name));
                ILogger.Instance.Send("Sent remote XML " + name);
            }
            string prices = Path.Combine(dataDir, "prices");
            if (!Directory.Exists(prices))
                return;
            foreach (string file in Directory.GetFiles(prices, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
            {
                string stem = Path.GetFileNameWithoutExtension(file);
                int cut = stem.LastIndexOf('_');
                int priceId;
                if (cut <= 0 || !int.TryParse(stem.Substring(cut + 1), out priceId))
                {
                    ILogger.Instance.Send("Price file " + file + " is not named TYPE_ID.xml", ErrorLevel.warning);
                    continue;
                }
                if (!Changed(file))
                    continue;
                link.Send(Wire.Command("AS", "PP", stem.Substring(0, cut), priceId, Encode(file)));
                ILogger.Instance.Send("Sent price points " + stem);
            }
        }

        private static string Encode(string file)
        {
            byte[] xml = Encoding.UTF8.GetBytes(File.ReadAllText(file).Trim());
            MemoryStream packed = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(packed, CompressionLevel.Optimal))
                zlib.Write(xml, 0, xml.Length);
            return Convert.ToBase64String(packed.ToArray());
        }

        private bool Changed(string file)
        {
            DateTime time = File.GetLastWriteTimeUtc(file);
            DateTime last;
            if (sent.TryGetValue(file, out last) && last == time)
                return false;
            sent[file] = time;
            return true;
        }
    }
}
