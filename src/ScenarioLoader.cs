/*
 * Creates scenario objects from XML children and initialises them against a map; ScenarioObject
 * collects a Uniq string and Data key-value pairs from its node.
 */
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.InstanceServer;
using Assets.Scripts.Utils.Common;

class ScenarioLoader
{
    public ScenarioLoader() {}

    /// <summary>
    /// Builds every recognised scenario first and only then calls Init on each in document order,
    /// so all exist before any initialisation runs; unknown element names are skipped.
    /// </summary>
    public static void Load(XmlNode xmlNode, Map map)
    {
        map.logger.Send("ScenarioLoader.Load");
        List<Scenario> loaded = new List<Scenario>();
        foreach(XmlNode node in xmlNode.ChildNodes)
        {
            Scenario s = GetScenario(node);
            if(s != null)
                loaded.Add(s);
        }
        foreach(Scenario s in loaded)
        {
            s.Init(map);
        }
    }

    static Scenario GetScenario(XmlNode xmlNode)
    {
        switch(xmlNode.Name)
        {
            case "ObjectTrigger":
                return new ObjectTrigger(xmlNode);
            case "PersonEnterInMapTrigger":
                return new PersonEnterInMapTrigger(xmlNode);
            case "AddMapObjectBehaviour":
                return new AddMapObjectBehaviour(xmlNode);
            default:
                return null;
        }
    }
}

class ScenarioObject
{
    public string Uniq;
    public Dictionary<string,string> data = new Dictionary<string, string>();

    public ScenarioObject(XmlNode xmlNode)
    {
        Uniq = XmlUtils.getString(xmlNode, "Uniq", string.Empty);
        foreach(XmlNode child in xmlNode.ChildNodes)
        {
            if(child.Name == "Data")
            {
                string key = XmlUtils.getString(child, "Key", string.Empty);
                string value = XmlUtils.getString(child, "Value", string.Empty);
                // A repeated Key keeps the last Value.
                data[key] = value;
            }
        }
    }
}
