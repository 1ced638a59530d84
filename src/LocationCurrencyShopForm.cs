/*
 * Reuses the lobby currency shop in the location scene under its own form type; all shop behavior
 * is inherited from LobbyCurrencyShopForm.
 */
using System;
using UnityEngine;

internal class LocationCurrencyShopForm : LobbyCurrencyShopForm
{
    public LocationCurrencyShopForm(FormManager formManager, EntityManager entityManager, NetworkManager networkManager,
                               AppConfig config, PlayerPersistentData playerData, GameAnalytics gameAnalytics, IInAppPurchaseManager inAppPurchasing)
        : base(formManager, entityManager, networkManager, config, playerData, gameAnalytics, inAppPurchasing)
    { 
    }

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Location;
        }
    }

    public override FormType Type
    {
        get { return FormType.LocationCurrencyForm; }
    }
}
