/*
 * Base component for person behaviours: Init stores the logger, database, listening network view
 * and game manager for derived classes, and Listener exposes that view read-only.
 */
using System;
using Assets.Scripts.CommonServerData.Entries;
using uLink;
using UnityEngine;

using Object = System.Object;


internal class INetworkPersonBehaviour : uLink.MonoBehaviour
{
    protected ILogger logger;
    protected ServerDatabaseManager database;
    protected uLink.NetworkView listener;
    protected InstanceGameManager instanceGameManager;

    public virtual void Init(ILogger logger, ServerDatabaseManager database, uLink.NetworkView listener, InstanceGameManager instanceGameManager)
    {
        this.logger = logger;
        this.database = database;
        this.listener = listener;
        this.instanceGameManager = instanceGameManager;
    }

    /// <summary>
    /// Null until Init has been called.
    /// </summary>
    public uLink.NetworkView Listener
    {
        get { return listener; }
    }
}
