/*
 * After Init subscribes, runs the RunScript child of its XML node for each ServerPersonBehaviour
 * announced by InstanceEvents.OnServerPersonBehaviourInit. Each run gets the map stored at Init
 * and that person as the actor.
 */
using System.Xml;

internal class PersonEnterInMapTrigger : Scenario
{
    private readonly RunScript script;
    private Map map;

    public PersonEnterInMapTrigger(XmlNode xmlNode)
    {
        foreach (XmlNode node in xmlNode.ChildNodes)
        {
            if (node.Name == "RunScript")
            {
                this.script = new RunScript(node);
            }
        }
    }

    public override void Init( Map serverMap )
    {
        this.map = serverMap;
        InstanceEvents.OnServerPersonBehaviourInit += OnAction;
    }

    private void OnAction( ServerPersonBehaviour spb )
    {
        script.Run(map, spb);
    }
}
