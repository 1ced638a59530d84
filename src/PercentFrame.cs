/*
 * Sign frame of type SignType.Percent loaded from the "PercentFrame" prefab, with all other
 * behaviour coming from BaseSignFrame.
 */
using UnityEngine;

internal class PercentFrame : BaseSignFrame
{
    public PercentFrame(FormManager formManager) : base(formManager)
    {
    }

    public override string PrefabName
    {
        get
        {
            return "PercentFrame";
        }
    }

    public override SignType Sign
    {
        get { return SignType.Percent; }
    }
}
