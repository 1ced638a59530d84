/*
 * Attaches a weapon part to a person, either from network initial data or directly through
 * Initialize. The attach point is not fixed. The person's PersonDataReceiver supplies its type,
 * and PersonConfig returns the description for that type. The part description found by id then
 * names the child transform to parent to.
 */
using UnityEngine;

class WeaponPartDataReceiver : INetworkDataReceiver
{
    protected override void Attach(uLink.NetworkMessageInfo info)
    {
        if (info != null && info.networkView != null && info.networkView.initialData != null)
        {
            uLink.NetworkViewID personViewId = info.networkView.initialData.ReadNetworkViewID();
            // Initial data must be written as the view id followed by an Int32 part id, in that
            // order.
            int weaponPartId = info.networkView.initialData.ReadInt32();

            uLink.NetworkView personView = uLink.NetworkView.Find(personViewId);

            if (personView != null)
            {
                Attach(personView, weaponPartId);
            }
        }
    }

    private void Attach(uLink.NetworkView attackerView, int weaponPartId)
    {
        // Each lookup below stops silently on null and leaves the part where it is.
        if (PersonConfig != null)
        {
            PersonDataReceiver personReceiver = attackerView.GetComponent<PersonDataReceiver>();

            if (personReceiver != null)
            {
                PersonsConfig.PersonDesc personDesc = PersonConfig.GetPersonDesc(personReceiver.PersonType);

                if (personDesc != null)
                {
                    PersonsConfig.WeaponPart weaponPartDesc = personDesc.FindWeaponPart(weaponPartId);

                    if (weaponPartDesc != null)
                    {
                        Transform weaponPoint = Utils3D.FindTransformByName(attackerView.transform, weaponPartDesc.parent);

                        if (weaponPoint != null)
                        {
                            transform.parent = weaponPoint.transform;
                        }

                        // Reset even when the named child is not found, so the pose is zeroed
                        // under the current parent.
                        transform.localPosition = Vector3.zero;
                        transform.localRotation = Quaternion.identity;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lets code that already holds the person view attach a part without reading initial data.
    /// </summary>
    public void Initialize(uLink.NetworkView attackerView, int weaponPartId)
    {
        Attach(attackerView, weaponPartId);
    }
}
