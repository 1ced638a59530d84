/*
 * Loads a level in stages, driven by resource events. StartLoading requests the scene bundle or
 * reuses a preloaded one. It also requests one animator controller per person type, the location
 * GUI and, on clients only, the settings XML. When the scene is ready, InitMap finds the level
 * root by name, mutes ambient audio, applies the skybox and loads the level XML. The server then
 * reads respawn and booster points and sets up controllers and platforms; clients set up water and
 * occlusion instead. IsReady polls the map root, the GUI form and the controller count. Dispose
 * unloads every path collected in resources.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.CommonServerData.Entries;
using System.Xml;
using System.Globalization;

//Load map, person, animation

class LevelLoadingManager
{
	#region constants
	/// <summary>
	/// Tag names for FindGameObjectsWithTag; WATER is also the element name read from the level
	/// XML.
	/// </summary>
	private const string CONTROLLER = "controller";
	private const string PLATFORM = "platform";
	private const string WATER = "water";
	/// <summary>
	/// Number of animator controllers CheckReady waits for when animations are loaded.
	/// </summary>
	private const int PERSONS_COUNT = 6;
	private const string GuiName = "GuiLocation";
	#endregion

	private IResourceManager resourceManager;
	private IPathBuilder pathBuilder;
	private FormManager formManager;
	private EntityManager entityManager;
	private ServerDatabaseManager database;
	private InstanceGameManager instManager;
	private PreloadManager preloadManager;
	/// <summary>
	/// Root object of the loaded level, found by the level's name; it stays null until InitMap
	/// succeeds, and CheckReady reports false until then.
	/// </summary>
	private GameObject map;
	private bool isServer;
	private NetworkManager networkManager;
	private OcclusionBehaviour occlusion;

	/// <summary>
	/// Tagged scene objects cached for AnimateMapObj lookups by name.
	/// </summary>
	private GameObject[] controllersLvl;
	private GameObject[] platformsLvl;

	private string levelName = string.Empty;
	/// <summary>
	/// Every path added here is unloaded by Dispose, including the caller's assetsToUnload.
	/// </summary>
	private List<string> resources = new List<string >();
	private bool loadAnim;
	
	private ILogger logger;
	
	AppConfig config;
	#region constructor
	public LevelLoadingManager(IResourceManager resourceManager, FormManager formManager, EntityManager entityManager, IPathBuilder pathBuilder, bool isServer, ServerDatabaseManager database, InstanceGameManager instManager, NetworkManager networkManager, PreloadManager preloadManager, ILogger logger, OcclusionBehaviour occlusion, AppConfig config)
	{
		this.resourceManager = resourceManager;
		this.pathBuilder = pathBuilder;
		this.formManager = formManager;
		this.entityManager = entityManager;
		this.isServer = isServer;
		this.database = database;
		this.instManager = instManager;
		this.networkManager = networkManager;
		this.preloadManager = preloadManager;

		this.logger = logger;
		this.occlusion = occlusion;

		this.config = config;
	}
	
	#endregion
	/// <summary>
	/// Static, so this list is shared by every instance and kept from level to level; its count is
	/// what CheckReady compares with PERSONS_COUNT.
	/// </summary>
	private static List<RuntimeAnimatorController> controllers = new List<RuntimeAnimatorController>();
	public string LevelName
	{
		get { return levelName; }
	}

	public bool IsReady
	{
		get { return CheckReady(); }
	}
	
	private string GetGuiName()
	{
		return GuiName;
	}
	
	#region load
	/// <summary>
	/// Load the specified name, loadAnim, and assetsToUnload.
	/// </summary>
	/// <param name='name'>
	/// Name.
	/// </param>
	/// <param name='loadAnim'>
	/// Load person animations
	/// </param>
	/// <param name='assetsToUnload'>
	/// Assets to unload.
	/// </param>
	public void StartLoading(string name, bool loadAnim, List<string> assetsToUnload)
	{
		// Kept so CheckReady knows whether to wait for animator controllers.
		this.loadAnim = loadAnim;
		if (assetsToUnload != null)
		{
			// The caller's paths are appended so Dispose unloads them together with this level's
			// assets.
			for (int i = 0; i < assetsToUnload.Count; i++)
            {
				resources.Add(assetsToUnload[i]);
			}
		}
			
		levelName = name; //update name to newest level

        if (formManager != null)
        {
            formManager.LoadPersistentItems();
        }
		
        string path = pathBuilder.GetScenePath(LevelName);
		
		// Three cases: a path not being preloaded gets a fresh load; a preloaded, finished path
		// goes straight to InitMap; a path still preloading only gets handlers attached, and the
		// preloader's load is expected to raise them.
		if (preloadManager == null || !preloadManager.IsLoading(path))
        {
			
			if (preloadManager != null)
			{
				List<string> ql = preloadManager.LoadingQueue;
				// This loop only logs; a queued path containing "zone" is reported as an error
				// alongside the map now requested.
				for (int i = 0; i < ql.Count; i++)
				{
					if (logger != null)
					{
						logger.Send("Preloading ~ To preload " + ql[i], ErrorLevel.trace);
						if (ql[i].Contains("zone"))
						{
							logger.Send("Preloading ~ Server sent different types of maps at different loading stages", 
							            "First map = " + ql[i] + ", second map = " + path , ErrorLevel.error);
						}
					}
				}
			}
			IResource map = resourceManager.GetSceneAssetBundle(path, LevelName);
            // Handlers are attached before Load so a load that completes at once still reaches
            // OnMapReady.
            map.OnReady += new EventHandler(OnMapReady);
            map.OnError += new EventHandler(OnMapError);
            map.Load();
		
		} else if (preloadManager.IsReady(path))
		{
			if (logger != null)
			{
				logger.Send("Preloading ~ Resource " + path + " is ready", ErrorLevel.trace);
			}
			// No resource object is passed here; InitMap finds the map root by name.
			InitMap(null);
		} else
		{
			if (logger != null)
			{
				logger.Send("Preloading ~ Resource " + path + " still isn't ready", ErrorLevel.error);
			}
			// Load is not called here; the handlers wait for the preloader's own load to finish.
			IResource preloaded = resourceManager.GetSceneAssetBundle(path, LevelName);
			preloaded.OnReady += new EventHandler(OnMapReady);
			preloaded.OnError += new EventHandler(OnMapError);
		}
		
		// The scene path is recorded for unloading whichever branch ran.
		resources.Add(path);


		if (loadAnim)
		{
			// One controller bundle per person type; CustomData carries the person name so
			// InitAnimation can find the matching prefab.
			for (int i = 0; i < entityManager.Persons.Count; i++)
			{
				PersonType type = entityManager.Persons[i];
				
				string namePerson = Utils3D.GetPersonNameByType(type);
				// Types with no name are skipped, so fewer controllers reach the list that
				// CheckReady counts.
				if (string.IsNullOrEmpty(namePerson)) continue;
				string pathController = pathBuilder.GetControllerPath(Utils3D.GetPersonNameByType(type));
			if (preloadManager == null || !preloadManager.IsLoading(pathController))
				{
					// Only this fresh-load branch records the controller path for Dispose.
					resources.Add(pathController);

	                IResource controller = resourceManager.GetAssetBundle(pathController);
	                controller.OnReady += new EventHandler(OnControllerReady);
					controller.OnError += new EventHandler(OnControllerError);
	                controller.CustomData = namePerson;
					controller.Load();
				} else if (preloadManager.IsReady(pathController))
				{
					if (logger != null)
					{
						logger.Send("Preloading ~ Resource " + pathController + " is ready", ErrorLevel.trace);
					}
					
					IResource controller = resourceManager.GetAssetBundle(pathController);
					
					// A preloaded controller that is already finished is applied at once, without
					// events.
					InitAnimation(controller);
				} else
				{
					if (logger != null)
					{
						logger.Send("Preloading ~ Resource " + pathController + " still isn't ready", ErrorLevel.error);
					}
					IResource controller = resourceManager.GetAssetBundle(pathController);
					controller.OnReady += new EventHandler(OnControllerReady);
					controller.OnError += new EventHandler(OnControllerError);
				}
			}
		}
        if (formManager != null)
        {
            // The GUI scene is requested last; CheckReady waits until the form manager reports it
            // ready.
            formManager.LoadScene(GetGuiName(), GuiSceneType.Location);
        }
		
		// Camera, crosshair and bullet settings are only read on clients.
		if (!isServer)
		{
			string settingsPath = pathBuilder.GetSettingsPath();
			IResource settings = resourceManager.GetStreamXml(settingsPath);
            settings.OnReady += new EventHandler(OnSettingsReady);
            settings.OnError += new EventHandler(OnSettingsError);
            settings.Load();
		}
	}
	
	private void OnSettingsReady(object sender, EventArgs e)
	{
        // Handlers are removed first so a later reload of the same resource does not call this
        // twice. A new delegate matches the attached one because delegate equality compares target
        // and method.
        IResource map = sender as IResource;
		
		map.OnReady -= new EventHandler(OnSettingsReady);
		map.OnError -= new EventHandler(OnSettingsError);
		
		XmlDocument doc = map.Xml;
        if (doc == null)
        {
            return;
        }

        //reading data
        XmlNode root = doc["settings"];
        if (root == null)
        {
            return;
        }

        //camera settings
		if (config == null)
		{
			return;
		}
        XmlNode camSetings = root["camera"];
        if (camSetings != null)
        {
            foreach (XmlNode node in camSetings.ChildNodes)
            {
				// A missing attribute leaves its axis at 0; <sniper yoffset="1.5"/> gives (0, 1.5,
				// 0).
				float xOffset = 0, yOffset = 0, zOffset = 0;

                if (node.Attributes["xoffset"] != null)
                {
                    // Values are parsed with the invariant culture, so "0.5" reads the same in
                    // every locale.
                    xOffset = Convert.ToSingle(node.Attributes["xoffset"].Value, CultureInfo.InvariantCulture);
                }

                if (node.Attributes["yoffset"] != null)
                {
                    yOffset = Convert.ToSingle(node.Attributes["yoffset"].Value, CultureInfo.InvariantCulture);
                }

                if (node.Attributes["zoffset"] != null)
                {
                    zOffset = Convert.ToSingle(node.Attributes["zoffset"].Value, CultureInfo.InvariantCulture);
                }
				
				// Element names outside the switch fall back to Machinegunner.
				PersonType type = PersonType.Machinegunner;
				switch (node.Name)
				{
					case "machinegunner":
						type = PersonType.Machinegunner;
					break;
					
					case "rocketeer":
						type = PersonType.Rocketeer;
					break;
					
					case "flamethrower":
						type = PersonType.Flamethrower;
					break;
					
					case "plasmagunner":
						type = PersonType.Plasmagun;
					break;
					
					case "shotgunner":
						type = PersonType.Shotgun;
					break;
					
					case "sniper":
						type = PersonType.Sniper;
					break;
				}
				
				config.AddCameraPosition(type, new Vector3(xOffset, yOffset, zOffset));
            }
        }
		
		// Crosshair offsets are 2D and use the same element-name-to-type mapping as the camera
		// section.
		XmlNode crosshairSetings = root["crosshair"];
        if (crosshairSetings != null)
        {
            foreach (XmlNode node in crosshairSetings.ChildNodes)
            {

				float xOffset = 0, yOffset = 0;
				
                if (node.Attributes["xoffset"] != null)
                {
                    xOffset = Convert.ToSingle(node.Attributes["xoffset"].Value, CultureInfo.InvariantCulture);
                }

                if (node.Attributes["yoffset"] != null)
                {
                    yOffset = Convert.ToSingle(node.Attributes["yoffset"].Value, CultureInfo.InvariantCulture);
                }

				
				PersonType type = PersonType.Machinegunner;
				switch (node.Name)
				{
					case "machinegunner":
						type = PersonType.Machinegunner;
					break;
					
					case "rocketeer":
						type = PersonType.Rocketeer;
					break;
					
					case "flamethrower":
						type = PersonType.Flamethrower;
					break;
					
					case "plasmagunner":
						type = PersonType.Plasmagun;
					break;
					
					case "shotgunner":
						type = PersonType.Shotgun;
					break;
					
					case "sniper":
						type = PersonType.Sniper;
					break;
				}
				
				config.AddCrosshairPosition(type, new Vector2(xOffset, yOffset));
            }
        }
		
		// Each child's speed attribute, default 0, is stored per person type; xOffset here holds
		// the speed.
		XmlNode bulletSpeed = root["bullet_speed"];
        if (bulletSpeed != null)
        {
			foreach (XmlNode node in bulletSpeed.ChildNodes)
			{
				float xOffset = 0;
				
				if (node.Attributes["speed"] != null)
				{
					xOffset = Convert.ToSingle(node.Attributes["speed"].Value, CultureInfo.InvariantCulture);
				}
				
				PersonType type = PersonType.Machinegunner;
				switch (node.Name)
				{
					case "machinegunner":
						type = PersonType.Machinegunner;
					break;
					
					case "rocketeer":
						type = PersonType.Rocketeer;
					break;
					
					case "flamethrower":
						type = PersonType.Flamethrower;
					break;
					
					case "plasmagunner":
						type = PersonType.Plasmagun;
					break;
					
					case "shotgunner":
						type = PersonType.Shotgun;
					break;
					
					case "sniper":
						type = PersonType.Sniper;
					break;
				}
				
				config.AddBulletSpeed(type, xOffset);
			}
		}
	}

    private void OnSettingsError(object sender, EventArgs e)
    {
        // Only detaches the handlers; config keeps whatever values it already had.
        IResource map = sender as IResource;
        map.OnReady -= new EventHandler(OnSettingsReady);
        map.OnError -= new EventHandler(OnSettingsError);
    }
	
	private void InitAnimation(IResource r)
	{
		// Anything that is not an animator controller is ignored and not counted.
		RuntimeAnimatorController controller = r.Data as RuntimeAnimatorController;
		if (controller != null)
		{
			string name = r.CustomData.ToString();   
			
			if (!string.IsNullOrEmpty(name))
			{
				// The controller is counted before the prefab lookup, so it counts toward
				// readiness even when no prefab with that name exists.
				controllers.Add(controller);
				GameObject p = networkManager.FindPrefab(name);
				if (p != null)
				{
					Animator anim = p.GetComponent<Animator>();
					if (anim != null)
					{
						anim.runtimeAnimatorController = controller;
					}
				}
			}
		}
		
	}
	
	private void OnControllerReady(object sender, EventArgs e)
    {
        // Senders that are not asset bundle resources are ignored and stay subscribed.
        AssetBundleResource controller = sender as AssetBundleResource;
        if (controller == null)
        {
            return;
        }
		
		controller.OnReady -= new EventHandler(OnControllerReady);
        controller.OnError -= new EventHandler(OnControllerError);

		InitAnimation(controller);
	}
	
	private void OnControllerError(object sender, EventArgs e)
    {
        AssetBundleResource controller = sender as AssetBundleResource;
        if (controller == null)
        {
            return;
        }

		controller.OnReady -= new EventHandler(OnControllerReady);
        controller.OnError -= new EventHandler(OnControllerError);
	}
	
	private void OnMapReady(object sender, EventArgs e)
    {
        // The scene resource's handlers are detached before InitMap, which may attach them again.
        SceneAssetBundleResource map = sender as SceneAssetBundleResource;
		
		map.OnReady -= new EventHandler(OnMapReady);
		map.OnError -= new EventHandler(OnMapError);

		InitMap(map);		
	}	
	
	private void InitMap(SceneAssetBundleResource resource)
	{
		// If the level root is not in the scene yet, the prefab is instantiated and OnMapReady is
		// expected to fire again, repeating this lookup.
		map = GameObject.Find(LevelName);
		if (map != null)
        {            
			// Ambient sound under the level root starts muted.
			SetAmbientVolume(0);
			
			ApplyRenderSettings();
			
			//reading data
			LoadXMLData();
			
			if (isServer)
			{
                // The server also loads the scenario XML for this level.
                instManager.serverMap.Load(resourceManager, pathBuilder.GetScenarioXml(LevelName));
			}
		} else {
			resource.OnReady += new EventHandler(OnMapReady);
            resource.OnError += new EventHandler(OnMapError);
			resource.InstantiatePrefab();
		}
	}
	
	private void ApplyRenderSettings()
	{
		if (map == null)
        {
			return;
		}
		
		// The skybox material comes from a child named "skybox" under the level root; the render
		// settings are left as they were if it is absent.
		Transform skyboxTransform = Utils3D.FindTransformByName(map.transform, "skybox");
		if (skyboxTransform != null)
		{
			Skybox skybox = skyboxTransform.GetComponent<Skybox>();
			if (skybox != null)
            {
				RenderSettings.skybox = skybox.material;
			}
		}
		
	}
	
	private void OnMapError(object sender, EventArgs e)
    {
        // Only detaches the handlers; map stays null, so IsReady keeps returning false.
        IResource resource = sender as IResource;
        
		if (resource != null)
        {
			resource.OnReady -= new EventHandler(OnMapReady);
            resource.OnError -= new EventHandler(OnMapError);
		}
	}
	
	#endregion
	
	public void Dispose()
    {
        // Forms are unloaded first, then the level root is destroyed, then every recorded path is
        // unloaded and the list emptied for the next level.
        if (formManager != null)
        {
            formManager.UnloadAll();
        }
		
		if (map != null)
		{
			GameObject.Destroy(map);
			map = null;
		}

		if (resourceManager != null)
        {
            for(int i = 0; i < resources.Count; i++)
            {
                resourceManager.Unload(resources[i]);
            }
        }
        resources.Clear();
        // The next level's platforms are collected again.
        platformsLvl = null;
    }

    private void LoadXMLData()
    {
        // The level XML is requested only after the map root is found, so the tagged objects it
        // refers to already exist.
        string path = pathBuilder.GetSceneXMLPath(LevelName);
        IResource r = resourceManager.GetStreamXml(path);
        r.OnReady += new EventHandler(OnMapXMLReady);
        r.OnError += new EventHandler(OnMapXMLError);
        r.Load();
    }

    private void OnMapXMLReady(object sender, EventArgs e)
    {
        XmlStreamResource r = sender as XmlStreamResource;
        if (r == null)
        {
            return;
        }
        r.OnReady -= new EventHandler(OnMapXMLReady);
        r.OnError -= new EventHandler(OnMapXMLError);
        XmlDocument doc = r.Xml;
        if (doc == null)
        {
            return;
        }

        //reading data
        XmlNode root = doc["zone"];
        if (root == null)
        {
            return;
        }

        // The server reads gameplay points and sets up moving objects; clients only set up water
        // and occlusion.
        if (isServer)
        {
            XmlNode respawnPoints = root["respawn_points"];
            if (respawnPoints != null)
            {
                ReadRespawnPoints(respawnPoints);
            }

            XmlNode boosterPoints = root["booster_points"];
            if (boosterPoints != null)
            {
                ReadBoosterPoints(boosterPoints);
            }

            XmlNode controllers = root["controllers"];
            if (controllers != null)
            {
                // The element's presence only acts as a switch; the objects themselves are found
                // by tag.
                ReadControllers(null);
            } 
            
            XmlNode platforms = root["platforms"];
            if (platforms != null)
            {
                ReadPlatforms(null);
            }
        }
        else
        {
            XmlNode waterNode = root["water_objects"];
            if (waterNode != null)
            {
                ReadWaterObjects(waterNode);
            }
			
			if (occlusion != null)
			{
				// root["occlusion"] is null when the element is absent, and that null is passed on
				// as is.
				occlusion.ReadData(root["occlusion"]);
			}
        }
    }

    private void OnMapXMLError(object sender, EventArgs e)
    {
        IResource r = sender as IResource;
        if (r != null)
        {
            r.OnReady -= new EventHandler(OnMapXMLReady);
            r.OnError -= new EventHandler(OnMapXMLError);
        }
    }

    private void ReadControllers(XmlNode node)
    {
        // Each object tagged controller gets a new IControllerBehaviour component.
        GameObject[] controllers = GameObject.FindGameObjectsWithTag(CONTROLLER);
        foreach (GameObject go in controllers)
        {
            if (go == null)
            {
                continue;
            }

            IControllerBehaviour cb = go.AddComponent<IControllerBehaviour>();
        }
    }

    private void ReadPlatforms(XmlNode node)
    {
        // Each object tagged platform gets an AnimatedMapObjectBehaviour initialised with the
        // logger.
        GameObject[] platforms = GameObject.FindGameObjectsWithTag(PLATFORM);
        foreach (GameObject go in platforms)
        {
            if (go == null)
            {
                continue;
            }

            AnimatedMapObjectBehaviour cb = go.AddComponent<AnimatedMapObjectBehaviour>();
			cb.Init(logger);
        }
    }

    private void ReadWaterObjects(XmlNode node)
    {
        if (node == null)
        {
            return;
        }

        // Names of water elements from the XML; only the keys are checked below, and a repeated
        // name is stored once.
        Dictionary<string, int> waterArray = new Dictionary<string, int>();
        int i = 0;
        foreach (XmlNode childNode in node.ChildNodes)
        {
            if (childNode.Name != WATER)
            {
                continue;
            }

            if (childNode.Attributes["name"] == null)
            {
                continue;
            }

            waterArray[childNode.Attributes["name"].Value] = i++;
        }

        GameObject[] waters = GameObject.FindGameObjectsWithTag(WATER);
        for (i = 0; i < waters.Length; i++)
        {
            GameObject go = waters[i];
            if (go == null)
            {
                continue;
            }

            // Only tagged objects whose name is listed are set up. Removing the name means a
            // second object with the same name is skipped.
            if (!waterArray.ContainsKey(waters[i].name))
            {
                continue;
            }

            waterArray.Remove(waters[i].name);

            // Any existing Water component is removed so the added one starts with only the
            // settings below.
            Water water = go.GetComponent<Water>();
            if (water != null)
            {
                GameObject.Destroy(water);
            }

            water = go.AddComponent<Water>();
            // Reflection and refraction render the same six layers; Wall, UI and Platform are left
            // out.
            water.m_ReflectLayers = LayerMask.GetMask(LayerUtils.GROUND, LayerUtils.HERO,
                LayerUtils.BULLET, LayerUtils.CONTENDER, LayerUtils.BIRD, LayerUtils.TRANSPARENT_FX);
			
			water.m_RefractLayers = LayerMask.GetMask(LayerUtils.GROUND, LayerUtils.HERO,
                LayerUtils.BULLET, LayerUtils.CONTENDER, LayerUtils.BIRD, LayerUtils.TRANSPARENT_FX);
			
            water.m_WaterMode = Water.WaterMode.Simple;
        }
    }

    private void ReadRespawnPoints(XmlNode node)
    {
        if (node == null)
        {
            return;
        }

        // Only respawn elements that have a name and all of x, y and z are used; Convert.ToSingle
        // throws on text that is not a number.
        foreach (XmlNode childNode in node.ChildNodes)
        {
            if (childNode.Name != "respawn")
            {
                continue;
            }

            if (childNode.Attributes["name"] == null)
            {
                continue;
            }

            if ((childNode.Attributes["x"] != null) && (childNode.Attributes["y"] != null)
                && (childNode.Attributes["z"] != null))
            {
                float x = Convert.ToSingle(childNode.Attributes["x"].Value, CultureInfo.InvariantCulture);
                float y = Convert.ToSingle(childNode.Attributes["y"].Value, CultureInfo.InvariantCulture);
                float z = Convert.ToSingle(childNode.Attributes["z"].Value, CultureInfo.InvariantCulture);
                float angle = (childNode.Attributes["angle"] != null) ?
                    Convert.ToSingle(childNode.Attributes["angle"].Value, CultureInfo.InvariantCulture) : 0;

				// A missing team stays -1; a team value that fails to parse becomes 0, because
				// TryParse sets its output to 0 on failure.
				int team = -1;
				if (childNode.Attributes["team"] != null)
				{
					int.TryParse(childNode.Attributes["team"].Value, out team);
				}

                if (database != null)
                {
                    database.AddRespawnPoint(new Vector3(x, y, z), angle, team);
                }
            }
        }
    }
	
	private void ReadBoosterPoints(XmlNode node)
    {
        if (node == null)
        {
            return;
        }

        // Booster elements follow the same name and x, y, z filter, but only the position is
        // stored.
        foreach (XmlNode childNode in node.ChildNodes)
        {
            if (childNode.Name != "booster")
            {
                continue;
            }

            if (childNode.Attributes["name"] == null)
            {
                continue;
            }

            if ((childNode.Attributes["x"] != null) && (childNode.Attributes["y"] != null)
                && (childNode.Attributes["z"] != null))
            {
                float x = Convert.ToSingle(childNode.Attributes["x"].Value, CultureInfo.InvariantCulture);
                float y = Convert.ToSingle(childNode.Attributes["y"].Value, CultureInfo.InvariantCulture);
                float z = Convert.ToSingle(childNode.Attributes["z"].Value, CultureInfo.InvariantCulture);
				
                if (database != null)
                {
                    database.boosterPoints.Add(new Vector3(x, y, z));
                }
            }
        }
    }

    private bool CheckReady()
	{
		// Readiness needs all three: the map root is found, the GUI form is ready, and, when
		// animations load, at least PERSONS_COUNT controllers are present; with 5 controllers it
		// returns false.
		if (map == null)
        {
			return false;
		}
		
		if (formManager != null && !formManager.IsReady(GetGuiName()))
		{
		    return false;
		}
		
		if (loadAnim && controllers.Count < PERSONS_COUNT)
		{
		    return false;
		}

		return true;
	}

   
    public void PlaySound(string name)
	{
		// Finds the first object with that name anywhere in the scene and plays its AudioSource,
		// if it has one.
		GameObject go = GameObject.Find(name);
		if (go != null)
		{
			AudioSource source = go.GetComponent<AudioSource>();
			if (source != null)
			{
				source.Play();
			}
		}
	}
	
	public void AnimateMapObj(string name, string condition, float time)
	{
		// A platform with the given name is tried first; otherwise the name is looked up among
		// controllers.
		if (platformsLvl == null)
		{
			// Platforms are collected once a level and cached. Objects added later are not found.
			platformsLvl = GameObject.FindGameObjectsWithTag(PLATFORM);
		}
		GameObject o = FindPlatform(name);
		if (o != null)
		{
			AnimatedMapObjectBehaviour b = o.GetComponent<AnimatedMapObjectBehaviour>();
			if (b == null)
			{
				// The behaviour is added on first use for objects that did not get one while the
				// level loaded.
				b = o.AddComponent<AnimatedMapObjectBehaviour>();
				b.Init(logger);
			}
			
			b.SetState(condition, time);
		} else
		{
			// Unlike platforms, controllers are searched again on every call.
			controllersLvl = GameObject.FindGameObjectsWithTag(CONTROLLER);
			GameObject go = FindController(name);
			if (go != null)
			{
				IControllerBehaviour cb = go.GetComponent<IControllerBehaviour>();
				if (cb == null)
				{
					cb = go.AddComponent<IControllerBehaviour>();
				}
				
				// Controllers take only a flag: a time of 0 or more passes true, a negative time
				// passes false.
				cb.SetState(condition, (time >= 0));
			}
		}
	}
	
	private GameObject FindPlatform(string name)
	{
		// Linear search by exact name; the first match wins, and null is returned if nothing
		// matches or nothing is cached.
		if (platformsLvl != null)
        {
			for (int i = 0; i < platformsLvl.Length; i++)
            {
				if (platformsLvl[i].name == name)
				{
					return platformsLvl[i];
				}
			}
		}
		return null;
	}
	
	private GameObject FindController(string name)
	{
		if (controllersLvl != null)
		{
			for (int i = 0; i < controllersLvl.Length; i++)
			{
				if (controllersLvl[i].name == name)
				{
					return controllersLvl[i];
				}
			}
		}
		return null;
	}
	
	public void SetAmbientVolume(float volume)
	{
		
		if (map != null)
		{
			// GetComponentsInChildren skips inactive objects by default, so sources on disabled
			// children keep their volume.
			AudioSource[] sources = map.GetComponentsInChildren<AudioSource>();
			if (sources != null)
			{
				for (int i = 0; i < sources.Length; i++)
				{
					sources[i].volume = volume;
				}
			}
		}
	}
}
