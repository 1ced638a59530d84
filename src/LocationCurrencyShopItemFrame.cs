/*
 * Reuses the currency shop item frame and its "CurrencyShopItemFrame" prefab in the location
 * scene, passing every constructor dependency to the base unchanged.
 */
using UnityEngine;

internal class LocationCurrencyShopItemFrame : CurrencyShopItemFrame
{
    public LocationCurrencyShopItemFrame(FormManager formManager, LocalizationManager localizationManager, AppConfig config, IInAppPurchaseManager inAppPurchasing)
        : base(formManager, localizationManager, config, inAppPurchasing)
    {
    }

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Location;
        }
    }

    public override string PrefabName
    {
        get
        {
            return "CurrencyShopItemFrame";
        }
    }
}
