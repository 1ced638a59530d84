/*
 * Keeps tutorial session flags and holds a hero's creation parameters until the tutorial finishes.
 * SetHeroParams stores an id, position and rotation; FinishTutorial marks the tutorial finished
 * and raises OnDeferredCreateHero with them. Readiness comes from FormManager, and the beginner
 * check comes from counters in AppConfig.
 */
using UnityEngine;

class TutorialManager
{
    public delegate void DeferredCreateHeroHandler(int id, Vector3 position, Quaternion rotation);
    public event DeferredCreateHeroHandler OnDeferredCreateHero;

    FormManager formManager;
    AppConfig config;
    ILogger logger;

    public System.EventHandler OnGuiReady;
    public System.EventHandler OnGuiError;

    //DeferredHeroContructor
    int deferreadId = -1;
    /// <summary>
    /// Until SetHeroParams runs, FinishTutorial sends id -1, a zero vector and an all-zero
    /// quaternion.
    /// </summary>
    Vector3 deferredPosition;
    Quaternion deferredRotation;

    private bool isTutorialFinished = false;

    private bool isTutorialActiveInGameSession = true;
    public bool IsTutorialActiveInGameSession
    {
        get
        {
            return isTutorialActiveInGameSession;
        }
        set
        {
            isTutorialActiveInGameSession = value;
        }
    }


    public TutorialManager(FormManager formManager, AppConfig config, ILogger logger)
    {
        this.formManager = formManager;
        this.logger = logger;
        this.config = config;
    }

    /// <summary>
    /// False when no FormManager was given.
    /// </summary>
    public bool IsReady()
    {
        if (formManager != null)
        {
            return formManager.IsTutorialReady();
        }
        return false;
    }

    /// <summary>
    /// Defaults to true when there is no config or settings. With a counter of 2 and a maximum of 3
    /// it returns true; at a counter of 3 it returns false.
    /// </summary>
    public bool IsBeginnersTutorial()
    {
        bool result = true;

        if (config != null && config.Settings != null)
        {
            result = config.Settings.TutorialGameSessionCounter < config.MaxBeginnersTutorialCounter;
        }

        return result;
    }

    /// <summary>
    /// Without config settings the tutorial is never shown. Otherwise it is shown until
    /// FinishTutorial runs.
    /// </summary>
    public bool NeedShowTutorial()
    {
        if (config != null && config.Settings != null)
        {
            return !isTutorialFinished;
        }

        return false;
    }

    public void SetHeroParams(int id, Vector3 position, Quaternion rotation)
    {
        deferreadId = id;
        deferredPosition = position;
        deferredRotation = rotation;
    }

    /// <summary>
    /// Starts invisiable tutorial while loading map.
    /// </summary>
    public void StartTutorial()
    {
        isTutorialFinished = false;
    }

    /// <summary>
    /// Stops invisiable tutorial while loading map.
    /// </summary>
    public void FinishTutorial()
    {
        isTutorialFinished = true;
        // Raised on every FinishTutorial call, each time with the last stored parameters.
        if (OnDeferredCreateHero != null)
            OnDeferredCreateHero(deferreadId, deferredPosition, deferredRotation);
    }
}
