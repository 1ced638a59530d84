/*
 * A prefab resource whose ready step parses the loaded text asset as UTF-8 XML. Readiness reaches
 * subscribers only after a successful parse; a missing text asset or malformed XML is reported as
 * an error.
 */
using UnityEngine;
using System.Xml;
using System.Text;
using System.IO;


internal class XmlResource : PrefabResource
{
    private XmlDocument xml;

    public XmlResource(string url, ResourceManager resourceManager, ILogger logger)
        : base(url, resourceManager, logger)
    {
    }

    public override XmlDocument Xml
    {
        get
        {
            return xml;
        }
    }

    protected override void FireOnReady()
    {
        // A new document is created on each call, so a failed parse leaves an empty or partial
        // document in Xml.
        xml = new XmlDocument();
        // A null resolver keeps the parser from fetching external entities or DTDs.
        xml.XmlResolver = null;
        TextAsset textFile = download as TextAsset;

        if (textFile != null)
        {
            using (MemoryStream xmlStream = new MemoryStream(textFile.bytes))
            {
                using (var sr = new StreamReader(xmlStream, Encoding.UTF8))
                {
                    // Malformed XML throws here and is reported as an error.
                    try
                    {
                        xml.Load(sr);
                    }
                    catch (XmlException)
                    {
                        FireOnError();
                        return;
                    }
                }
            }
            // Called only after parsing has succeeded.
            base.FireOnReady();
        }
        else
        {
            FireOnError();
        }
    }
}
