/*
 * A script step that sends the SetMapObjectState RPC through the map with the object name, the
 * condition string and the time (default 0) read from XML. It then continues the chain immediately
 * rather than waiting for that time.
 */
using System.Xml;
using Assets.Scripts.Utils.Common;
using UnityEngine;

internal class SetMapObjectState : ItemScript
{
    private readonly string name;
    private readonly string condition;
    private readonly float time;

    public SetMapObjectState(XmlNode xmlNode)
    {
        this.name = XmlUtils.getString(xmlNode, "Name", string.Empty);
        this.condition = XmlUtils.getString(xmlNode, "Condition", string.Empty);
        this.time = XmlUtils.getFloat(xmlNode, "Time", 0);
    }

    public override void Run(Map map, RunScriptInstance rsi)
    {
        map.SendRPC("SetMapObjectState", null, new object[] { name, condition, time});
        rsi.RunNext();
    }
}
