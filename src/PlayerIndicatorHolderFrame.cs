/*
 * Owns four indicator slots (health, energy, equip and booster) and routes item indicator updates
 * to the right one. InitFormControls finds each slot by name and creates a PlayerIndicatorFrame
 * under its transform, enabled and deactivated, then ResetData deactivates all of them again.
 * SetData turns an integer item type into its slot and either activates that slot's frame with the
 * type or deactivates it. Dispose disposes each child frame before clearing the map and calling
 * the base Dispose.
 */
using System.Collections.Generic;
using UnityEngine;

internal class PlayerIndicatorHolderFrame : GuiFrame
{
    // Ячейка для вывода иконки предмета
    private GuiControl slotHealth;
    private GuiControl slotEnergy;
    private GuiControl slotEquip;
    private GuiControl slotBooster;


    /// <summary>
    /// There is one child frame per slot, keyed by IndicatorSlot. Only slots whose transform was
    /// found get an entry, and IndicatorSlot.None never gets one.
    /// </summary>
    Dictionary<IndicatorSlot, PlayerIndicatorFrame> indicatorList = new Dictionary<IndicatorSlot, PlayerIndicatorFrame>();

    public PlayerIndicatorHolderFrame(FormManager formManager, LocalizationManager localizationManager)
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
            return "PlayerIndicatorHolderFrame";
        }
    }
    public Transform RootTransform
    {
        get
        {
            if (RootControl != null)
            {
                return RootControl.Transform;
            }
            return null;
        }
    }

    protected override void InitFormControls()
    {
        slotHealth = RootControl.Find("slotHealth");
        slotEnergy = RootControl.Find("slotEnergy");
        slotEquip = RootControl.Find("slotEquip");
        slotBooster = RootControl.Find("slotBooster");

        AddIndicator(slotHealth.Transform, IndicatorSlot.Health);
        AddIndicator(slotEnergy.Transform, IndicatorSlot.Energy);
        AddIndicator(slotEquip.Transform, IndicatorSlot.Equip);
        AddIndicator(slotBooster.Transform, IndicatorSlot.Booster);

        ResetData();
    }

    /// <summary>
    /// indicatorIndex is an IndicatorType value; -1 means there is no item, and the call returns at
    /// once.
    /// </summary>
    public void SetData(int indicatorIndex, bool isActive)
    {
        if (indicatorIndex == -1) return;
        IndicatorType indicatorType = (IndicatorType)indicatorIndex;
        IndicatorSlot indicatorSlot = IndicatorSlot.None;
        // The four jet types share Energy, the three equipment types share Equip, and HealthBottle
        // alone uses Health; no type here maps to Booster. A type with no case keeps None, which
        // has no entry, so the call then does nothing.
        switch (indicatorType)
        {
            case IndicatorType.AdrenalinJet:
            case IndicatorType.EpoJet:
            case IndicatorType.FocusJet:
            case IndicatorType.NanoCoatingJet:
                {
                    indicatorSlot = IndicatorSlot.Energy;
                    break;
                }
            case IndicatorType.FirstAidKit:
            case IndicatorType.Maximizer:
            case IndicatorType.FlakJacket:
                {
                    indicatorSlot = IndicatorSlot.Equip;
                    break;
                }
            case IndicatorType.HealthBottle:
                {
                    indicatorSlot = IndicatorSlot.Health;
                    break;
                }
        }
        // Example: SetData((int)IndicatorType.FlakJacket, true) activates the Equip frame with
        // FlakJacket and shows only that image. With isActive false, the call only sets that frame
        // to the Unlock state.
        if (indicatorList.ContainsKey(indicatorSlot))
        {
            if (isActive)
            {
                indicatorList[indicatorSlot].Activate(indicatorType);
            }
            else
            {
                indicatorList[indicatorSlot].Deactivate();
            }
        }
    }
    /// <summary>
    /// Сбросить значение индикатора
    /// </summary>
    private void ResetData()
    {
        if (indicatorList != null)
        {
            foreach (KeyValuePair<IndicatorSlot, PlayerIndicatorFrame> indivatorObject in indicatorList)
            {
                if (indivatorObject.Value != null)
                {
                    indivatorObject.Value.Deactivate();
                }
            }
        }
    }

    /// <summary>
    /// Each slot gets its own PlayerIndicatorFrame, so a slot shows at most one item image at a
    /// time. A null transform adds nothing and leaves the slot without an entry, which SetData then
    /// skips.
    /// </summary>
    private void AddIndicator(Transform parentTransform, IndicatorSlot slotType)
    {
        if(parentTransform != null)
        {
            PlayerIndicatorFrame indicatorFrame = new PlayerIndicatorFrame(formManager, localizationManager);
            indicatorFrame.SetItemFrame(parentTransform);
            indicatorFrame.Enable();
            indicatorFrame.Deactivate();
            indicatorList.Add(slotType, indicatorFrame);
        }
    }

    /// <summary>
    /// The child frames are disposed before the map is cleared, so each one is disposed while it is
    /// still reachable. The slot references are dropped before the base Dispose runs.
    /// </summary>
    public override void Dispose()
    {
        if (indicatorList != null)
        {
            foreach (KeyValuePair<IndicatorSlot, PlayerIndicatorFrame> indivatorObject in indicatorList)
            {
                if (indivatorObject.Value != null)
                {
                    indivatorObject.Value.Dispose();
                }
            }
            indicatorList.Clear();
        }
        slotHealth = null;
        slotEnergy = null;
        slotEquip = null; 
        slotBooster = null;
        base.Dispose();
    }
}
