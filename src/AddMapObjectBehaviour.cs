/*
 * Attaches an AnimatedMapObjectBehaviour to one scene object chosen by tag and name, both read
 * from the scenario XML node. Init searches the objects with that tag. If none has the name, it
 * logs an error through the map's logger and stops. Otherwise it adds the component and hands it
 * the same logger.
 */
using System.Xml;
using Assets.Scripts.Utils.Common;
using Jboy;
using UnityEngine;


///<summary>
/// Добавляет компонетну анимации к карте
///</summary>
internal class AddMapObjectBehaviour : Scenario
{
    private string _name = string.Empty;
    private string _tag = string.Empty;

    public AddMapObjectBehaviour( XmlNode xmlNode )
    {
        _name = XmlUtils.getString( xmlNode, "Name", string.Empty );
        _tag = XmlUtils.getString( xmlNode, "Tag", string.Empty );
    }

    public override void Init( Map serverMap )
    {
        GameObject gameObject = null;
        GameObject[] gameObjects = GameObject.FindGameObjectsWithTag( _tag );
        // If several tagged objects share the name, each match overwrites the previous one, so the
        // last one in the returned array wins.
        for ( int i = 0; i < gameObjects.Length; i++ )
        {
            if ( gameObjects[ i ].name == _name )
            {
                gameObject = gameObjects[ i ];
            }
        }
        if ( gameObject == null )
        {
            serverMap.logger.Send( "AddLevelObjectBehaviour -> Can't find GameObject", "tag = " + _tag + "; name = " + _name, ErrorLevel.error );
            return;
        }

        AnimatedMapObjectBehaviour mob = gameObject.AddComponent<AnimatedMapObjectBehaviour>();
        mob.Init( serverMap.logger );
    }
}
