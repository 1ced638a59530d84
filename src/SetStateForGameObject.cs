/*
 * A script step that finds a scene object by tag and name and, if it has an
 * AnimatedMapObjectBehaviour, sets that component's state to the Param string. The chain continues
 * whether or not the object or the component exists.
 */
using System.Xml;
using Assets.Scripts.Utils.Common;
using UnityEngine;

internal class SetStateForGameObject : ItemScript
{
    private readonly string tag;
    private readonly string name;
    private readonly string param;
    public SetStateForGameObject(XmlNode xmlNode)
    {
        this.name = XmlUtils.getString(xmlNode, "Name", string.Empty);
        this.tag = XmlUtils.getString(xmlNode, "Tag", string.Empty);
        this.param = XmlUtils.getString(xmlNode, "Param", string.Empty);
    }

    public override void Run( Map map, RunScriptInstance rsi )
    {
        GameObject gameObject = null;
        // If names repeat among the tagged objects, the last match wins.
        GameObject[] gameObjects = GameObject.FindGameObjectsWithTag(this.tag);
        for (int i = 0; i < gameObjects.Length; i++)
        {
            if (gameObjects[i].name == this.name)
            {
                gameObject = gameObjects[i];
            }
        }

        AnimatedMapObjectBehaviour an = gameObject != null ? gameObject.GetComponent<AnimatedMapObjectBehaviour>() : null;
        if (an != null)
        {
            an.SetState(this.param);
        }

        rsi.RunNext();
    }
}
