/*
 * Shows one item indicator inside a slot. The frame holds eight child images, one for each listed
 * IndicatorType, and an Animator whose integer State parameter it sets. InitFormControls maps each
 * type to its child, sets State to Empty and hides every image. Activate then shows only the image
 * for the requested type and sets State to Lock, while Deactivate sets State to Unlock without
 * changing which image is shown.
 */
using System.Collections.Generic;
using UnityEngine;

internal class PlayerIndicatorFrame : GuiFrame
{
    /// <summary>
    /// Animator for frame
    /// </summary>
    Animator frameAnimator;

    /// <summary>
    /// List of item icons
    /// </summary>
    Dictionary<IndicatorType, GuiControl> indicatorImageList = new Dictionary<IndicatorType, GuiControl>();
    /// <summary>
    /// The frame is built on the location scene from the PlayerIndicatorFrame prefab named below.
    /// </summary>
    public PlayerIndicatorFrame(FormManager formManager, LocalizationManager localizationManager)
        : base(formManager)
    {
        this.localizationManager = localizationManager;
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
            return "PlayerIndicatorFrame";
        }
    }
    /// <summary>
    /// This returns null until the root control has been created.
    /// </summary>
    public Transform RootTransform
    {
        get
        {
            if(RootControl != null)
            {
                return RootControl.Transform;
            }
            return null;
        }
    }

    protected override void InitFormControls()
    {
        frameAnimator = RootControl.GetComponent<Animator>();

        // Each child is found by a fixed name and stored under its IndicatorType. Because Add is
        // used, each type can appear only once in the map.
        GuiControl newIndicatorGui = RootControl.Find("indicatorHealth");
        indicatorImageList.Add(IndicatorType.HealthBottle, newIndicatorGui);

        newIndicatorGui = RootControl.Find("indicatorAdrenalin");
        indicatorImageList.Add(IndicatorType.AdrenalinJet, newIndicatorGui);

        newIndicatorGui = RootControl.Find("indicatorEpo");
        indicatorImageList.Add(IndicatorType.EpoJet, newIndicatorGui);

        newIndicatorGui = RootControl.Find("indicatorFocus");
        indicatorImageList.Add(IndicatorType.FocusJet, newIndicatorGui);

        newIndicatorGui = RootControl.Find("indicatorNanoCoating");
        indicatorImageList.Add(IndicatorType.NanoCoatingJet, newIndicatorGui);

        newIndicatorGui = RootControl.Find("indicatorFirstAidKit");
        indicatorImageList.Add(IndicatorType.FirstAidKit, newIndicatorGui);

        newIndicatorGui = RootControl.Find("indicatorFlakJacket");
        indicatorImageList.Add(IndicatorType.FlakJacket, newIndicatorGui);

        newIndicatorGui = RootControl.Find("indicatorMaximizer");
        indicatorImageList.Add(IndicatorType.Maximizer, newIndicatorGui);

        
        if(frameAnimator != null)
        {
            frameAnimator.SetInteger("State", (int)IndicatorState.Empty);
        }
        foreach (KeyValuePair<IndicatorType, GuiControl> indicatorData in indicatorImageList)
        {
            indicatorData.Value.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Активация индикатора для указанного слота
    /// </summary>
    /// <param name="type">Тип активируемого индикатора</param>
    public void Activate(IndicatorType type)
    {
        // At most one image stays active: the one whose key equals type. For example,
        // Activate(EpoJet) shows indicatorEpo and hides the other seven, and a type with no entry
        // hides all eight.
        foreach (KeyValuePair<IndicatorType, GuiControl> indicatorData in indicatorImageList)
        {
            indicatorData.Value.gameObject.SetActive(indicatorData.Key == type);
        }
        if (frameAnimator != null)
        {
            frameAnimator.SetInteger("State", (int)IndicatorState.Lock);
        }
    }

    /// <summary>
    /// Приводит индикатор к неактивному состоянию
    /// </summary>
    public void Deactivate()
    {
        // Only the animator state changes here, so the image shown by the last Activate stays
        // active.
        if (frameAnimator != null)
        {
            frameAnimator.SetInteger("State", (int)IndicatorState.Unlock);
        }
    }

    public override void Dispose()
    {
        base.Dispose();        
    }
}
