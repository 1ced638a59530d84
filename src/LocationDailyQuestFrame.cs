/*
 * Places the daily quest frame in the location scene under the same "DailyQuestFrame" prefab name,
 * forwarding every constructor argument to the base.
 */
using UnityEngine;

internal class LocationDailyQuestFrame : DailyQuestFrame
{
    public LocationDailyQuestFrame(FormManager formManager, LocalizationManager localizationManager, AppConfig config)
        : base(formManager, localizationManager, config)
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
            return "DailyQuestFrame";
        }
    }
}
