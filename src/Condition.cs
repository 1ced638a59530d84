/*
 * Builds an all-must-pass check from the child elements of an XML node and evaluates it against a
 * map and a lobby person.
 */
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.InstanceServer;
using Assets.Scripts.Utils.Common;

class Condition
{
    private readonly List<ItemCondition> conditions = new List<ItemCondition>();
    
    /// <summary>
    /// Child elements whose names ItemCondition.Create does not recognise are skipped, so they
    /// never affect the result.
    /// </summary>
    public Condition(XmlNode xmlNode)
    {
        foreach(XmlNode node in xmlNode.ChildNodes)
        {
            ItemCondition itemCondition = ItemCondition.Create(node);
            if(itemCondition != null)
                conditions.Add(itemCondition);
        }
    }

    /// <summary>
    /// Stops at the first failing item; with no items the condition passes.
    /// </summary>
    public bool Check(Map map, LobbyPerson p)
    {
        foreach(ItemCondition ic in conditions)
        {
            if(!ic.Check(map, p))
                return false;
        }
        return true;
    }
}

abstract class ItemCondition
{
    public abstract bool Check(Map map, LobbyPerson p);

    public static ItemCondition Create(XmlNode xmlNode)
    {
        switch(xmlNode.Name)
        {
            case "ExistVariableActor":
                return new ExistVariableActor(xmlNode);
            case "CurrentStateForGameObject":
                return new CurrentStateForGameObject(xmlNode);
            default:
                return null;
        }
    }
}

class TrueCondition : ItemCondition
{
    private TrueCondition() {}

    /// <summary>
    /// Shared instance that passes for any input.
    /// </summary>
    public static TrueCondition Instance = new TrueCondition();

    public override bool Check(Map map, LobbyPerson p)
    {
        return true;
    }
}
