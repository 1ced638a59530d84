/*
 * Shows the same player row as RatingLocationFrame from a separate prefab, and also stores the
 * form manager in its constructor.
 */
using UnityEngine;

using Assets.Scripts.CommonServerData.Entries;

internal class RespawnResultFrame : RatingLocationFrame
{

    public override string PrefabName { get { return "RespawnResultFrame"; } }

    public RespawnResultFrame(FormManager formManager, LocalizationManager localizationManager)
        : base(formManager, localizationManager)
    {
        this.formManager = formManager;
    }
}
