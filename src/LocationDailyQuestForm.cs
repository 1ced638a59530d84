/*
 * Puts the daily quest form in the location scene under its own form type and loads the prefab
 * named DailyQuestForm; all quest behavior is inherited from DailyQuestForm.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

internal class LocationDailyQuestForm : DailyQuestForm
{
    public LocationDailyQuestForm(FormManager formManager, EntityManager entityManager, NetworkManager networkManager,
                        AppConfig config, Profiler profiler, GameAnalytics gameAnalytics, PlayerPersistentData playerData)
        : base(formManager, entityManager, networkManager, config, profiler, gameAnalytics, playerData)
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
        get { return FormType.LocationDailyQuestForm; }
    }

    public override string PrefabName
    {
        get
        {
            return "DailyQuestForm";
        }
    }
}
