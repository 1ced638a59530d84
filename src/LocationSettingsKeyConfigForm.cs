/*
 * Location key config form: the lobby key config form reporting SettingsKeyConfigLocation as its
 * type, with everything else inherited.
 */
using UnityEngine;

class LocationSettingsKeyConfigForm : LobbySettingsKeyConfigForm
{
    public LocationSettingsKeyConfigForm(FormManager formManager, AppConfig config, NetworkManager networkManager, EntityManager entityManager, PlayerPersistentData playerData) : 
        base(formManager, config, networkManager, entityManager, playerData) 
    {
    }

    public override FormType Type { get { return FormType.SettingsKeyConfigLocation; } }
}
