/*
 * Displays gold, silver and bronze medal counts in the lobby. InitFormControls wraps up to three
 * panels named medalPanel0..2 in DailyQuestMedalData, and SetData writes each count with a fixed
 * medal icon id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

internal class DailyQuestMedalFrame : GuiFrame
{
    /// <summary>
    /// Item ids used as the icons of the three medal slots.
    /// </summary>
    private const int GOLD_MEDAL_ID = 317;
    private const int SILVER_MEDAL_ID = 316;
    private const int BRONZE_MEDAL_ID = 315;

    private AppConfig config;
    private List<DailyQuestMedalData> dailyQuestMedalList = new List<DailyQuestMedalData>();

    public DailyQuestMedalFrame(FormManager formManager, LocalizationManager localizationManager, AppConfig config) : base(formManager)
    {
        this.localizationManager = localizationManager;
        this.config = config;
    }

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Lobby;
        }
    }

    public override string PrefabName
    {
        get
        {
            return "DailyQuestMedalFrame";
        }
    }

    protected override void InitFormControls()
    {
        for (int i = 0; i < 3; i++)
        {
            GuiControl panel = RootControl.Find("medalPanel" + i);

            if (panel != null)
            {
                DailyQuestMedalData medalData = new DailyQuestMedalData(formManager, panel);

                dailyQuestMedalList.Add(medalData);
            }
        }
    }

    /// <summary>
    /// Slot order is fixed as gold, silver, bronze, matching medalPanel0, 1 and 2. The list is
    /// indexed directly, so all three panels must have been found.
    /// </summary>
    public void SetData(int goldMedal, int silverMedal, int bronzeMedal)
    {
        dailyQuestMedalList[0].SetData(GOLD_MEDAL_ID, goldMedal);
        dailyQuestMedalList[1].SetData(SILVER_MEDAL_ID, silverMedal);
        dailyQuestMedalList[2].SetData(BRONZE_MEDAL_ID, bronzeMedal);
    }

    /// <summary>
    /// Drops each slot's references, then hides and detaches the root before the base disposal.
    /// </summary>
    public override void Dispose()
    {
        for (int i = 0; i < dailyQuestMedalList.Count; i++)
            dailyQuestMedalList[i].Dispose();

        if (Root != null)
        {
            Root.SetActive(false);
            Root.transform.SetParent(null);
        }

        base.Dispose();
    }
}
