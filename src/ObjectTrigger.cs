/*
 * Runs a script for persons standing inside a sphere on the map. The constructor reads the centre,
 * the radius (default 1), the RunScript child node and an optional Condition child node. Init
 * stores the map and registers Update with StartEveryFrame. Each Update finds persons overlapping
 * the sphere and runs the script for each one whose lobby person passes the condition.
 */
using System.Xml;
using Assets.Scripts.Utils.Common;
using UnityEngine;

internal class ObjectTrigger : Scenario
{
    private readonly Vector3 position;
    private readonly float radius;
    private readonly RunScript script;
    private readonly Condition condition;
    private Map serverMap;

    public ObjectTrigger(XmlNode xmlNode)
    {
        this.position = XmlUtils.getVector3(xmlNode);
        this.radius = XmlUtils.getFloat(xmlNode, "Radius", 1);
        // A later child with the same name replaces an earlier one, so only the last RunScript and
        // the last Condition are kept.
        foreach (XmlNode node in xmlNode.ChildNodes)
        {
            if (node.Name == "RunScript")
            {
                this.script = new RunScript(node);
            }
            if (node.Name == "Condition")
            {
                this.condition = new Condition(node);
            }
        }
    }

    public override void Init( Map serverMap )
    {
        this.serverMap = serverMap;
        serverMap.StartEveryFrame( Update );
    }

    private void Update()
    {
        Collider[] colliders = Physics.OverlapSphere(position, radius);
        foreach( Collider coll in colliders )
        {
            if ( coll == null )
            {
                continue;
            }
            ServerPersonBehaviour spb = coll.GetComponent<ServerPersonBehaviour>();
            if ( spb != null )
            {
                LobbyLogin ll = spb.GetLobbyLoginByNetworkPlayer(spb.View.owner);
                LobbyPerson lp = ll.Person;
                // With no Condition node the script runs for every person found, and it runs again
                // on every Update for as long as they stay inside the sphere.
                if (condition == null || condition.Check(serverMap, lp))
                {
                    script.Run(serverMap, spb);
                }
            }
        }
    }
}
