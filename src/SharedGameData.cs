/*
 * Holds references to shared services, handed in through Init and exposed read-only to other
 * components. It also keeps a deduplicated list of contender GameObjects and a settable player
 * team id. Every service getter returns null until Init has run, so callers must not read them
 * earlier.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[System.Reflection.ObfuscationAttribute(Exclude = true, ApplyToMembers = false)]
class SharedGameData : MonoBehaviour
{
    private ILogger logger;
    private PersonsConfig personConfig;
    private FxConfig fxConfig;
    private ServerDatabaseManager database;
    private uLink.NetworkView listener;
    private InstanceGameManager instanceGameManager;
    /// <summary>
    /// Created together with the object, so the contender methods work before Init; Init never
    /// resets it.
    /// </summary>
    private List<GameObject> contenders = new List<GameObject>();
    private AppConfig mainConfig;
    private ServerBirdManager birdManager;
    private int playerTeamId;

    /// <summary>
    /// Only assigns fields. Calling it again replaces every reference and leaves contenders and
    /// PlayerTeamId untouched.
    /// </summary>
    public void Init(ILogger logger, PersonsConfig personConfig, FxConfig fxConfig, ServerDatabaseManager database, uLink.NetworkView listener, InstanceGameManager instanceGameManager, AppConfig mainConfig, ServerBirdManager birdManager)
    {
        this.logger = logger;
        this.personConfig = personConfig;
        this.fxConfig = fxConfig;
        this.database = database;
        this.listener = listener;
        this.instanceGameManager = instanceGameManager;
        this.mainConfig = mainConfig;
        this.birdManager = birdManager;
    }

    //-----------------------------------
    public ILogger Logger
    {
        get
        {
            return logger;
        }
    }

    //-----------------------------------
    public PersonsConfig PersonConfig
    {
        get
        {
            return personConfig;
        }
    }

    //-----------------------------------
    public FxConfig FxConfig
    {
        get
        {
            return fxConfig;
        }
    }

    public AppConfig MainConfig
    {
        get
        {
            return mainConfig;
        }
    }

    //-----------------------------------
    public ServerDatabaseManager Database
    {
        get
        {
            return database;
        }
    }

    //-----------------------------------
    public uLink.NetworkView Listener
    {
        get
        {
            return listener;
        }
    }

    //------------------------------------
    public InstanceGameManager InstanceGameManager
    {
        get
        {
            return instanceGameManager;
        }
    }

    //------------------------------------
    public List<GameObject> GetContenders()
    {
        // Returns the live list, not a copy, so changes made through it bypass the null and
        // duplicate checks in AddContender.
        return contenders;
    }

    //------------------------------------
    public void AddContender(GameObject contender)
    {
        // The Contains check keeps each object at most once, so adding the same one twice is
        // harmless. For Unity objects, the null test also rejects destroyed ones.
        if (contender != null && !contenders.Contains(contender))
        {
            contenders.Add(contender);
        }
    }

    //------------------------------------
    public void RemoveContender(GameObject contender)
    {
        if (contender != null)
        {
            // Removing an object that is not in the list does nothing.
            contenders.Remove(contender);
        }
    }

    public ServerBirdManager BirdManager
    {
        get
        {
            return birdManager;
        }
    }

    /// <summary>
    /// Plain stored value that is 0 until set; Init does not touch it.
    /// </summary>
    public int PlayerTeamId 
    {
        get { return playerTeamId; }
        set { playerTeamId = value; } 
    }
}
