/*
 * Places an accessory object on a named bone of another networked object. The network path reads
 * the owner's view id and an accessory id from the spawn's initial data, finds that view and
 * passes both to the shared attach step. Initialize reaches the same step directly with a view and
 * id already in hand.
 */
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;


internal class AccessoryPartDataReceiver : INetworkDataReceiver
{
    public AccessoryPartDataReceiver()
    {

    }


    //NETWORK' STUFF
    protected override void Attach(uLink.NetworkMessageInfo info)
    {
        if (info != null && info.networkView != null && info.networkView.initialData != null)
        {
            // The reads must follow the order the spawner wrote them: view id first, then
            // accessory id.
            uLink.NetworkViewID viewId = info.networkView.initialData.ReadNetworkViewID();
            int accessoryPartId = info.networkView.initialData.ReadInt32();

            uLink.NetworkView networkView = uLink.NetworkView.Find(viewId);
            if (networkView != null)
            {
                Attach(networkView, accessoryPartId);
            }
        }
    }
    //END NETWORK' STUFF

    private void Attach(uLink.NetworkView attackerView, int accessoryPartId)
    {
        if (PersonConfig != null)
        {
            var attackerDataReceiver = attackerView.GetComponent<PersonDataReceiver>();
            if (attackerDataReceiver != null)
            {
                var desc = PersonConfig.GetAccessoryPart(accessoryPartId);
                if (desc != null)
                {
                    var parent = desc.parent;
                    var parentTransform = Utils3D.FindTransformByName(attackerView.transform, parent);
                    if (parentTransform != null)
                    {
                        // If the named bone isn't found the parent is left as it is, yet the local
                        // offset and rotation below are still reset.
                        transform.parent = parentTransform.transform;
                    }

                    transform.localPosition = Vector3.zero;
                    transform.localRotation = Quaternion.identity;
                }
            }
        }
    }

    public void Initialize(uLink.NetworkView attackerView, int accessoryPartId)
    {
        // Does nothing unless PersonConfig is set, the view carries a PersonDataReceiver and the
        // id resolves to an accessory.
        Attach(attackerView, accessoryPartId);
    }
}
