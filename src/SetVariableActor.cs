/*
 * A script step that stores a string value under a named key in the acting person's lobby
 * ScenarioData, replacing any earlier value. If the actor's owner has no lobby login, the step
 * returns without calling RunNext and the chain stops.
 */
using System.Xml;
using Assets.Scripts.Utils.Common;

internal class SetVariableActor : ItemScript
{
    private readonly string Value;
    private readonly string Variable;

    public SetVariableActor(XmlNode xmlNode)
    {
        this.Variable = XmlUtils.getString(xmlNode, "Variable", string.Empty);
        this.Value = XmlUtils.getString(xmlNode, "Value", string.Empty);
    }

    public override void Run( Map map, RunScriptInstance rsi )
    {
        ServerPersonBehaviour spb = rsi.actor;
        LobbyLogin ll = spb.GetLobbyLoginByNetworkPlayer(spb.View.owner);
        if (ll == null)
        {
            return;
        }
        LobbyPerson p = ll.Person;
        p.ScenarioData[this.Variable] = this.Value;
        rsi.RunNext();
    }
}
