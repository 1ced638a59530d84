/*
 * A script step that pauses the chain: the map calls RunNext after TimeMS milliseconds, with -1
 * used when the XML has no TimeMS.
 */
using System.Xml;
using Assets.Scripts.Utils.Common;

internal class SleepScript : ItemScript
{
    private readonly int TimeMS;

    public SleepScript(XmlNode xmlNode)
    {
        TimeMS = XmlUtils.getInt(xmlNode, "TimeMS", -1);
    }

    public override void Run(Map map, RunScriptInstance rsi)
    {
        map.AfterMilliSec(TimeMS,
                                 delegate()
                                 {
                                     rsi.RunNext();
                                 });
    }
}
