/*
 * Loads a scenario XML through a resource manager and passes its Scenarios root to ScenarioLoader,
 * which builds the map. Update must be called every frame: it runs the registered per-frame
 * actions and fires delayed actions whose time has passed. SendRPC sends to one client or to all
 * others through the shared listener view.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

// генерирует карту и содержит необходимые для карты объекты
class Map {
	public ILogger logger;
	private uLink.NetworkView listener;
	
    [Obsolete] public List<ScenarioObject> objects = new List<ScenarioObject>();
    private List<TimeAction> afterActions = new List<TimeAction>();
    private List<Action> everyFrameActions = new List<Action>();

	public Map(ILogger logger) {
		this.logger = logger;
	}

    internal void Load(IResourceManager resourceManager, string scenarioXmlPath) {
        IResource resource = resourceManager.GetStreamXml(scenarioXmlPath);
        // Both handlers detach themselves on either outcome, so neither stays subscribed after the
        // first result.
        resource.OnReady += OnSuccessLoad;
        resource.OnError += OnErrorLoad;
        resource.Load();
    }

    void OnSuccessLoad(object sender, EventArgs e) {
        IResource resource = sender as IResource;
        resource.OnReady -= OnSuccessLoad;
        resource.OnError -= OnErrorLoad;
        Init(resource);
    }

    /// <summary>
    /// A failed load leaves the map without scenario objects and logs nothing.
    /// </summary>
    void OnErrorLoad(object sender, EventArgs e) {
        IResource resource = sender as IResource;
        resource.OnReady -= OnSuccessLoad;
        resource.OnError -= OnErrorLoad;
    }

    /// <summary>
    /// Does nothing unless the resource is an XmlStreamResource with a loaded document and a
    /// Scenarios root.
    /// </summary>
    internal void Init(IResource resource) {
        XmlStreamResource xmlStreamResource = resource as XmlStreamResource;
        if (xmlStreamResource == null)
            return;
        XmlDocument doc = xmlStreamResource.Xml;
        if (doc == null)
            return;
        XmlNode rootNode = doc["Scenarios"];
        if (rootNode != null)
            ScenarioLoader.Load(rootNode, this);
    }

    public void Update() {
        // Runs over a copy so that actions can start or stop per-frame actions while the loop
        // runs.
        foreach (Action action in everyFrameActions.ToArray()) {
            action();
        }
        // Walks backwards so removing a fired action does not shift entries not yet visited; an
        // action fires only once Time.time is past its target.
        for (int i = afterActions.Count - 1; i >= 0; i--) {
            TimeAction timeAction = afterActions[i];
            if (timeAction.time < Time.time) {
                timeAction.action();
                afterActions.Remove(timeAction);
            }
        }
    }

    /// <summary>
    /// Example: 1500 ms at Time.time 10 runs on the first Update after 11.5 s, so precision depends
    /// on the frame rate.
    /// </summary>
    public void AfterMilliSec(int timeMS, Action a) {
        TimeAction aa = new TimeAction(Time.time + timeMS * 0.001f, a);
        afterActions.Add(aa);
    }

    public void StartEveryFrame(Action a) {
        everyFrameActions.Add(a);
    }

    public void StopEveryFrame(Action a) {
        everyFrameActions.Remove(a);
    }

    private struct TimeAction {
        public float time;
        public Action action;
        public TimeAction(float t, Action a) {
            this.time = t;
            this.action = a;
        }
    }

    /// <summary>
    /// Unlike GameTypeManager.SendRPC, a missing listener is checked before the view, so nothing is
    /// sent without one.
    /// </summary>
    public void SendRPC(string sRpcEnum, uLink.NetworkView view, params object[] args) {
		if (Listener != null) {
			if (view == null) {
				// пришлось сделать так, чтобы выбрать супертип
				Listener.RPC(sRpcEnum, uLink.RPCMode.Others, args);
			} else {
				Listener.RPC(sRpcEnum, view.owner, args);
			}
		} else if (logger != null) {
			logger.Send("Map.SendRPC Error: Cannot notify clients", ErrorLevel.error);
		}
	}
	
	/// <summary>
	/// Same caching as in GameTypeManager: the scene lookup repeats until the listener is found.
	/// </summary>
	private uLink.NetworkView Listener { 
		get {
			if (listener == null) {
				GameObject sharedData = GameObject.Find("SharedData");
				if (sharedData != null) {
					SharedGameData sgd = sharedData.GetComponent<SharedGameData>();
					if (sgd != null)
						listener = sgd.Listener;
				}
			}
			return listener; 
		}
	}
}
