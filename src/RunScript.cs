/*
 * Turns XML script elements into a sequence of map actions and runs them step by step for a map
 * and optionally one person. RunScript keeps the parsed items; each Run creates a fresh
 * RunScriptInstance that holds the position in the sequence, and each item, after its work, calls
 * RunNext to start the following one, so an item that does not call it ends the run there. The
 * condition classes here look up a person's scenario variables or the current animation state of a
 * tagged scene object.
 */
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.InstanceServer;
using Assets.Scripts.Utils.Common;

class RunScript
{
    private readonly List<ItemScript> scriptItems = new List<ItemScript>();
    
    /// <summary>
    /// Elements not recognised by ItemScript.Create are dropped.
    /// </summary>
    public RunScript(XmlNode xmlNode)
    {
        foreach(XmlNode node in xmlNode.ChildNodes)
        {
            ItemScript itemScript = ItemScript.Create(node);
            if(itemScript != null)
                scriptItems.Add(itemScript);
        }
    }

    /// <summary>
    /// Runs with no actor; items that read rsi.actor.View, such as BigJump, need the overload with
    /// a person.
    /// </summary>
    public void Run(Map map)
    {
        RunScriptInstance rsi = new RunScriptInstance(scriptItems, map, null);
        rsi.RunNext();
    }

    public void Run(Map map, ServerPersonBehaviour p)
    {
        RunScriptInstance rsi = new RunScriptInstance(scriptItems, map, p);
        rsi.RunNext();
    }
}

abstract class ItemScript
{
    public abstract void Run(Map map, RunScriptInstance rsi);

    public static ItemScript Create(XmlNode xmlNode)
    {
        switch(xmlNode.Name)
        {
            case "Sleep":
                return new SleepScript(xmlNode);

            case "SetVariableActor":
                return new SetVariableActor(xmlNode);

            case "BigJump":
                return new BigJump(xmlNode);

            case "BigRandomJump":
                return new BigRandomJump(xmlNode);

            case "SendStartGameObjectState":
                return new SendStartGameObjectState(xmlNode);

            case "SetBoolForGameObject":
                return new SetBoolForGameObject(xmlNode);

            case "SetMapObjectState":
                return new SetMapObjectState(xmlNode);

            case "PlaySound":
                return new PlaySound(xmlNode);
            case "SetStateForGameObject":
                return new SetStateForGameObject(xmlNode);
            default:
                return null;
        }
    }
}

class RunScriptInstance
{
    /// <summary>
    /// The constructor replaces this with the caller's list, so every run of one RunScript reads
    /// the same parsed items.
    /// </summary>
    private readonly List<ItemScript> scriptItems = new List<ItemScript>();
    private int codeIndex = 0;
    private Map map;
    public ServerPersonBehaviour actor;

    public RunScriptInstance(List<ItemScript> scriptItems, Map map, ServerPersonBehaviour p)
    {
        this.scriptItems = scriptItems;
        this.map = map;
        this.actor = p;
    }

    /// <summary>
    /// The index is advanced before the item runs, because the item's own call to RunNext must move
    /// on to the next entry; reaching the end simply returns. Items that call it at once turn the
    /// whole run into a nested chain of calls.
    /// </summary>
    public void RunNext()
    {
        if(codeIndex == scriptItems.Count)
            return;
        ItemScript itemScript = scriptItems[codeIndex++];
        itemScript.Run(map, this);
    }
}

class CurrentStateForGameObject : ItemCondition
{
    readonly string tag;
    readonly string name;
    readonly string stateName;
    
    public CurrentStateForGameObject(XmlNode xmlNode)
    {
        name = XmlUtils.getString(xmlNode, "Name", string.Empty);
        tag = XmlUtils.getString(xmlNode, "Tag", string.Empty);
        stateName = XmlUtils.getString(xmlNode, "StateName", string.Empty);
    }

    public override bool Check(Map map, LobbyPerson p)
    {
        UnityEngine.GameObject go = null;
        // When several tagged objects share the name, the last one found is used.
        foreach(var g in UnityEngine.GameObject.FindGameObjectsWithTag(tag))
        {
            if(g.name == name)
                go = g;
        }
        if(go == null)
            return false;
        var aniMapObj = go.GetComponent<AnimatedMapObjectBehaviour>();
        return aniMapObj.CurrentState() == stateName;
    }
}

class ExistVariableActor : ItemCondition
{
    readonly string NPCName;
    readonly string Variable;
    readonly string Value;
    
    public ExistVariableActor(XmlNode xmlNode)
    {
        Variable = XmlUtils.getString(xmlNode, "Variable", string.Empty);
        Value = XmlUtils.getString(xmlNode, "Value", string.Empty);
    }

    public override bool Check(Map map, LobbyPerson p)
    {
        string s;
        // A variable the person has no entry for counts as "false", so Value "false" matches both
        // an explicit false and an unset variable.
        if(p.ScenarioData.TryGetValue(Variable, out s))
            return s == Value;
        else
            return "false" == Value;
    }
}



class BigJump : ItemScript
{
    readonly UnityEngine.Vector3 endPoint;

    public BigJump(XmlNode xmlNode)
    {
        // Coordinates are read as integers, with -1 passed as each default.
        var x = XmlUtils.getInt(xmlNode, "x", -1);
        var y = XmlUtils.getInt(xmlNode, "y", -1);
        var z = XmlUtils.getInt(xmlNode, "z", -1);
        endPoint = new UnityEngine.Vector3(x, y, z);
    }
    
    public override void Run(Map map, RunScriptInstance rsi)
    {
        map.SendRPC("LongJump", rsi.actor.View, endPoint);
        rsi.RunNext();
    }
}

class BigRandomJump : ItemScript
{
    readonly List<UnityEngine.Vector3> endPoints = new List<UnityEngine.Vector3>();
    
    public BigRandomJump(XmlNode xmlNode)
    {
        foreach(XmlNode node in xmlNode.ChildNodes)
        {
            if(node.Name == "Point")
            {
                var pos = XmlUtils.getVector3(node);
                endPoints.Add(pos);
            }
        }
    }

    public override void Run(Map map, RunScriptInstance rsi)
    {
        // Random.Range with integer arguments excludes the upper bound, so any listed point can be
        // picked.
        var endPoint = endPoints[UnityEngine.Random.Range(0, endPoints.Count)];
        map.SendRPC("LongJump", rsi.actor.View, endPoint);

        rsi.RunNext();
    }
}

class PlaySound : ItemScript
{
    readonly string name;
    
    public PlaySound(XmlNode xmlNode)
    {
        name = XmlUtils.getString(xmlNode, "Name", string.Empty);
    }
    
    public override void Run(Map map, RunScriptInstance rsi)
    {
        // A null view is passed here, unlike the jump and state items, which address the actor's
        // view.
        map.SendRPC("PlaySound", null, name);
        rsi.RunNext();
    }
}

class SendStartGameObjectState: ItemScript
{
    readonly string tag;
    readonly string name;
    
    public SendStartGameObjectState(XmlNode xmlNode)
    {
        name = XmlUtils.getString(xmlNode, "Name", string.Empty);
        tag = XmlUtils.getString(xmlNode, "Tag", string.Empty);
    }

    public override void Run(Map map, RunScriptInstance rsi)
    {
        // Stops at the first tagged object with the matching name, then sends that object's
        // current animation state and time through the actor's view; a missing object or component
        // only produces a log message, and the script continues either way.
        UnityEngine.GameObject go = null;
        foreach(var g in UnityEngine.GameObject.FindGameObjectsWithTag(tag))
        {
            if(g.name == name)
            {
                go = g;
                break;
            }
        }
        if(go != null)
        {
            var amob = go.GetComponent<AnimatedMapObjectBehaviour>();
            if(amob != null)
            {
                var stName = amob.CurrentState();
                var stTime = amob.CurrentStateTime();
                map.SendRPC("SetMapObjectState", rsi.actor.View, name, stName, stTime);
            }
            else
            {
                map.logger.Send("SendStartGameObjectState no component AnimatedMapObjectBehaviour for go.name = " + go.name);
            }
        }
        else if(map != null && map.logger != null)
        {
            map.logger.Send("Can not found object with tag = " + tag + " and name = " + name);
        }
        rsi.RunNext();
    }
}
