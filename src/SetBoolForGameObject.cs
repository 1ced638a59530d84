/*
 * A script step that sets one bool parameter on the Animator of a scene object chosen by tag and
 * name, then continues the script chain. Value defaults to true when the XML omits it.
 */
using System.Xml;
using Assets.Scripts.Utils.Common;
using UnityEngine;

internal class SetBoolForGameObject : ItemScript
{
    private readonly string tag;
    private readonly string name;
    private readonly string param;
    private readonly bool value;

    public SetBoolForGameObject(XmlNode xmlNode)
    {
        this.name = XmlUtils.getString(xmlNode, "Name", string.Empty);
        this.tag = XmlUtils.getString(xmlNode, "Tag", string.Empty);
        this.param = XmlUtils.getString(xmlNode, "Param", string.Empty);
        this.value = XmlUtils.GetBoolean(xmlNode, "Value", true);
    }

    public override void Run( Map map, RunScriptInstance rsi )
    {
        GameObject gameObject = null;
        GameObject[] gameObjects = GameObject.FindGameObjectsWithTag(this.tag);
        // If names repeat among the tagged objects, the last match in the array is used.
        for (int i = 0; i < gameObjects.Length; i++)
        {
            if (gameObjects[i].name == this.name)
            {
                gameObject = gameObjects[i];
            }
        }

        if (gameObject != null)
        {
            Animator an = gameObject.GetComponent<Animator>();
            an.SetBool(this.param, this.value);
        }

        // The chain continues after the animator parameter is set, or when no matching object is found.
        rsi.RunNext();
    }
}
