/*
 * Configures the shared sign frame to load the ExclamationFrame prefab and to report the
 * exclamation sign type.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

internal class ExclamationFrame : BaseSignFrame
{
    public ExclamationFrame(FormManager formManager) : base(formManager)
    {

    }

    public override string PrefabName 
    {
        get 
        {
            return "ExclamationFrame";
        }
    }

    public override SignType Sign 
    {
        get 
        {
            return SignType.Exclamation;
        }
    }
}
