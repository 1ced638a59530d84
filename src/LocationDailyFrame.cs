/*
 * Places the daily frame in the location scene, with everything else inherited from DailyFrame.
 */
using UnityEngine;

internal class LocationDailyFrame : DailyFrame
{
    public LocationDailyFrame(FormManager formManager, LocalizationManager localizationManager)
        : base(formManager, localizationManager)
    {
    }

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Location;
        }
    }
}
