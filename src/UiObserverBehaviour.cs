/*
 * Pauses the player's controls while certain forms or chat are open. Show and hide notices for a
 * fixed set of thirteen form types set a per-type shown flag, and other form types are ignored.
 * IsPaused is true while any flag is set or chat is active. CanPlay then refuses movement,
 * rotation, attacks, jumps and reloads, and allows everything else.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.CommonServerData;

class UiObserverBehaviour : IBehaviour
{
    /// <summary>
    /// One entry per form type, holding whether it is currently shown.
    /// </summary>
    class UiInfo 
    { 
        public FormType ftype; 
        public bool isShown;
    }

    private bool isChatActive = false;
    private bool isTutorialActive = false;
    /// <summary>
    /// Gains at most one entry per listed form type, and entries are never removed, so flags are
    /// reused.
    /// </summary>
    private List<UiInfo> displayFlags = new List<UiInfo>();

    public UiObserverBehaviour()
    {
    }

    public override BehaviourType Type { get { return BehaviourType.UiObserver; } }

    public override bool Update()
    {
        return true;
    }

    private UiInfo Find(FormType ftype)
    {
        for (int i = 0; i < displayFlags.Count; i++)
        {
            if (displayFlags[i].ftype == ftype)
                return displayFlags[i];
        }
        return null;
    }

    public override void OnShowForm(FormType formType)
    {
        switch (formType)
        {
            case FormType.RatingLocation:
            case FormType.RankLocation:
            case FormType.Respawn:
            case FormType.SettingsKeyConfigLocation:
            case FormType.MessageBox:
            case FormType.NotEnough:
            case FormType.LocationCurrencyForm:
            case FormType.RatingTutorial:
            case FormType.LocationDailyQuestForm:
            case FormType.SettingsControlsLocation:
            case FormType.SettingsSoundLocation:
            case FormType.Pause:
            case FormType.PaymentConfirm:
                // The first show adds an entry; later shows set the flag again.
                UiInfo info = Find(formType);
                if (info == null)
                {
                    info = new UiInfo() { ftype = formType, isShown = true };
                    displayFlags.Add(info);
                }
                else 
                    info.isShown = true;
                break;
        }
    }

    public override void OnHideForm(FormType formType)
    {
        switch (formType)
        {
            case FormType.RatingLocation:
            case FormType.RankLocation:
            case FormType.Respawn:
            case FormType.SettingsKeyConfigLocation:
            case FormType.MessageBox:
            case FormType.NotEnough:
            case FormType.LocationCurrencyForm:
            case FormType.RatingTutorial:
            case FormType.LocationDailyQuestForm:
            case FormType.SettingsControlsLocation:
            case FormType.SettingsSoundLocation:
            case FormType.Pause:
            case FormType.PaymentConfirm:
                // A hide that arrives before any show adds an entry that starts with isShown
                // false, so a later show finds and sets it.
                UiInfo info = Find(formType);
                if (info == null)
                {
                    info = new UiInfo() { ftype = formType };
                    displayFlags.Add(info);
                }
                else
                    info.isShown = false;
                break;
        }
    }

    public override bool CanPlay(BehaviourType state)
    {
        switch (state)
        {
            case BehaviourType.Move:
            case BehaviourType.Rotate:
            case BehaviourType.Attack:
            case BehaviourType.Jump:
            case BehaviourType.Reload:
            case BehaviourType.ExtraAttack:
                // Example: while Pause is shown, Move is refused. Once Pause is hidden, Move is
                // allowed again unless another listed form or the chat is still open.
                return !IsPaused;
            default:
                return true;
        }
    }

    public bool IsPaused
    {
        get 
        {
            // Any shown form pauses; otherwise chat decides.
            for (int i = 0; i < displayFlags.Count; i++)
            {
                if (displayFlags[i].isShown)
                    return true;
            }

            return isChatActive;
        }
    }

    public override void OnChatShow()
    {
        isChatActive = true;
    }

    public override void OnChatHide()
    {
        isChatActive = false;
    }

    public override void OnTutorialShow()
    {
        isTutorialActive = true;
    }

    public override void OnTutorialHide()
    {
        isTutorialActive = false;
    }
} 
