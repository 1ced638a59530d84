/*
 * Runs short-lived visual effects. Start loads an XML effect config asynchronously into the
 * FxConfig made in the constructor. Create picks a behaviour class from the description's
 * FxBehaviour, creates the behaviour and adds it to the active list. Each Update advances every
 * effect, then disposes and removes those whose Update returned false. The Destroy overloads only
 * call Destroy on matching effects and never remove them, so removal happens only in Update or
 * Dispose. All behaviours share one FxPool for reusing effect game objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class FxManager : IFxManager
{        
    private IResourceManager resourceManager;
    private IPathBuilder pathBuilder;
    private FxConfig config;
    private AppConfig appConfig;
    private FxPool fxPool;
    private List<BaseFxBehaviour> behaviours = new List<BaseFxBehaviour>();
    private List<BaseFxBehaviour> finished = new List<BaseFxBehaviour>();
    
    public FxManager(IResourceManager resourceManager, IPathBuilder pathBuilder, AppConfig appConfig, ILogger logger)
        : base(logger)
    {
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        this.appConfig = appConfig;
        // The config exists before the XML loads, so effects created earlier work with it unread.
        this.config = new FxConfig();
        this.fxPool = new FxPool();
    }

    public override FxConfig Config { get { return config; } }

    public override void Start()
    {
        base.Start();

        if (pathBuilder != null && resourceManager != null)
        {
            string path = pathBuilder.GetFxXml();
            IResource res = resourceManager.GetStreamXml(path);
            // Handlers are attached before Load so that a completion raised during the Load call
            // is not missed.
            res.OnReady += OnConfigReady;
            res.OnError += OnConfigError;
            res.Load();
        }
    }

    private void OnConfigReady(object sender, EventArgs e)
    {
        IResource res = sender as IResource;
        if (res != null)
        {
            // Both handlers are detached on either outcome, so the resource keeps no reference to
            // this manager.
            res.OnReady -= OnConfigReady;
            res.OnError -= OnConfigError;
        }
        config.Read(res);
    }

    /// <summary>
    /// On error the config stays unread, and no retry is made.
    /// </summary>
    private void OnConfigError(object sender, EventArgs e)
    {
        IResource res = sender as IResource;
        if (res != null)
        {
            res.OnReady -= OnConfigReady;
            res.OnError -= OnConfigError;
        }
    }

    private BaseFxBehaviour CreareBehaviour(FxBehaviour type)
    {
        // Four effect kinds share the plain base behaviour; a value with no case returns null.
        switch (type)
        {
            case FxBehaviour.Base:
            case FxBehaviour.PlasmaRay:
            case FxBehaviour.ShotFx:
            case FxBehaviour.Flame:
                {
                    return new BaseFxBehaviour(resourceManager, pathBuilder, config, appConfig, fxPool);
                }
            case FxBehaviour.FireTarget:
            case FxBehaviour.FireTargetMovable:
                {
                    return new FireTargetFxBehaviour(resourceManager, pathBuilder, config, appConfig, fxPool);
                }
            case FxBehaviour.StandBy:
                {
                    return new StandByBehaviour(resourceManager, pathBuilder, config, appConfig, fxPool);
                }
        }

        return null;
    }

    public override BaseFxBehaviour Create(FxDescInstance fxDesc)
    {
        BaseFxBehaviour behaviour = CreareBehaviour(fxDesc.Behaviour);
        behaviour.Create(fxDesc);

        behaviours.Add(behaviour);
        return behaviour;
    }    

    /// <summary>
    /// byServer selects which id is compared: ServerId when set, ClientId otherwise. Every matching
    /// effect is destroyed, not only the first.
    /// </summary>
    public override void Destroy(int instanceId, bool byServer)
    {              
        bool found = false;
        for (int i = 0; i < behaviours.Count; ++i)
        {
            BaseFxBehaviour behaviour = behaviours[i];
            if (behaviour == null) continue;

            if (byServer)
            {
                if (behaviour.ServerId == instanceId)
                {
                    found = true;
                    behaviour.Destroy();
                }               
            }
            else
            {
                if (behaviour.ClientId == instanceId)
                {
                    found = true;
                    behaviour.Destroy();
                }
            }            
        }
    }

    /// <summary>
    /// Disposes and removes at once; it is called only from Update, after the main loop.
    /// </summary>
    private void DestroyImmediate(BaseFxBehaviour fx)
    {        
        if (fx != null)
        {
            fx.Dispose();
            behaviours.Remove(fx);
        }
    }

    public override void Destroy(BaseFxBehaviour fx)
    {
        if (fx != null)
        {
            fx.Destroy();
        }
    }

    /// <summary>
    /// Every effect with this name is destroyed, whereas Find returns only the first.
    /// </summary>
    public override void Destroy(string name)
    {
        for (int i = 0; i < behaviours.Count; ++i)
        {
            BaseFxBehaviour behaviour = behaviours[i];
            if (behaviour == null) continue;

            if (behaviour.Name == name)
            {
                behaviour.Destroy();
            }
        }
    }

    public override void Update()
    {
        for (int i = 0; i < behaviours.Count; ++i)
        {
            BaseFxBehaviour behaviour = behaviours[i];
            if (behaviour == null) continue;

            if (!behaviour.Update())
            {
                finished.Add(behaviour);
            }
        }

        // Removal is deferred to this second loop so the indices of the first loop stay valid.
        for (int i = 0; i < finished.Count; ++i) 
        {
            BaseFxBehaviour fx = finished[i];
            if (fx == null) continue;

            DestroyImmediate(fx);
        }
        if (finished.Count > 0)
        {            
            finished.Clear();
        }
    }

    public override void Dispose()
    {        
        for (int i = 0; i < behaviours.Count; ++i )
        {
            BaseFxBehaviour behaviour = behaviours[i];
            if (behaviour == null) continue;

            behaviour.Dispose();
        }
        behaviours.Clear();

        for (int i = 0; i < finished.Count; ++i)
        {
            BaseFxBehaviour behaviour = finished[i];
            if (behaviour == null) continue;

            behaviour.Dispose();
        }
        finished.Clear();

        // The pool is emptied only after every behaviour is disposed, and the base class is
        // disposed last.
        if (fxPool != null)
        {
            fxPool.Dispose();
        }
        
        base.Dispose();
    }

    public BaseFxBehaviour Find(string name)
    {
        for (int i = 0; i < behaviours.Count; ++i)
        {
            BaseFxBehaviour behaviour = behaviours[i];
            if (behaviour == null) continue;

            if (behaviour.Name == name)
            {
                return behaviour;
            }
        }

        return null;
    }

    /// <summary>
    /// The same pool object stays in use afterwards. Its Dispose empties it, so later effects are
    /// instantiated afresh.
    /// </summary>
    public override void DestroyFxPool() 
    {
        if (fxPool != null)
        {
            fxPool.Dispose();
        }
    }
}
