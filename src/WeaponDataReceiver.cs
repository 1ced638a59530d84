/*
 * Parents a networked weapon to its person's rhand_point child and resets its local pose; the
 * person's view id comes from the weapon's initial data.
 */
using UnityEngine;

class WeaponDataReceiver : INetworkDataReceiver
{
    protected override void Attach(uLink.NetworkMessageInfo info)
    {
        if (info != null && info.networkView != null && info.networkView.initialData != null)
        {
            uLink.NetworkViewID personViewId = info.networkView.initialData.ReadNetworkViewID();

            uLink.NetworkView personView = uLink.NetworkView.Find(personViewId);

            if (personView != null)
            {
                Transform weaponPoint = Utils3D.FindTransformByName(personView.transform, "rhand_point");

                if (weaponPoint != null)
                {
                    transform.parent = weaponPoint.transform;
                }

                // Runs even when rhand_point is missing, zeroing the pose relative to the weapon's
                // current parent.
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
            }
        }
    }
}
