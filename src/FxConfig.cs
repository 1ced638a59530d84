/*
 * Parses the effects XML into a list of FxDesc records and finds them by name or numeric id. Read
 * expects a root element fx_root, and each fx child becomes one FxDesc: its attributes fill the
 * scalar settings, and its nested CameraShake, state and script elements fill the sub-descriptors.
 * Every attribute is optional; a missing one, or an unrecognised placement or behaviour value,
 * leaves the property at its type default. Floats are parsed with the invariant culture, so
 * decimals must use a dot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

class CameraShakeDesc
{
    public float ShakeAmplitude { get; set; }   // "shakeAmplitude"
    public float DecreasePersentage { get; set; }   // "decreasePersentage"
    public float ShakeSpeed { get; set; }   // "shakeSpeed"
    public int NumberOfShakes { get; set; } // "numberOfShakes"
    public float ShakeRadius { get; set; }  // "shakeRadius";
    public bool OnStartTrigger { get; set; }    // "onStartTrigger";
    public float StartTriggerDelay { get; set; }    // "startTriggerDelay"
}

/// <summary>
/// ReadMecanim only fills Name; Time keeps its default of 0.
/// </summary>
class MecanimStateDesc
{
	public string Name { get; set; }
	public float Time { get; set; }
}

/// <summary>
/// Filled by ReadScript from attributes spelled like the field names; missing ones stay null or 0.
/// </summary>
class ScriptDesc
{
    public string name;
    public string target;
    public string target_transform;
    public int offset;
    public int uvTileX;
    public int uvTileY;
    public int fps;
    public string start_point;
    public string fx_end_point;
}

class FxDesc
{
	public string Name { get; set; }

	public int Id { get; set; }

	/// <summary>
	/// The first bone listed in the parent attribute, or an empty string when none was given.
	/// </summary>
	public string Parent
	{
		get
		{
			if(bones.Count > 0)
				return bones[0];
			
			return string.Empty;
		}
	}

	public List<MecanimStateDesc> states = new List<MecanimStateDesc>();

	public float Time { get; set; }

	public List<string> bones = new List<string>();

	public string Folder { get; set; }
	
	public PlacementType Placement { get; set; }
	
	public bool alignNormal { get; set; }
    
    public CameraShakeDesc CameraShake { get; set; }

    public bool IsBuffered { get; set; }

    public float DestroyTime { get; set; }

    public List<ScriptDesc> scripts = new List<ScriptDesc>();

    public bool SyncAnimation { get; set; }

    public FxBehaviour Behaviour { get; set; }

	public float MaxCircleRadius { get; set; }

    public bool PlayRandomSound { get; set; }

    public bool HasUpgrade { get; set; }

    public bool SaveParentHack { get; set; }
}

/// <summary>
/// Descriptors in document order; lookups scan this list linearly.
/// </summary>
class FxConfig
{
    private List<FxDesc> fx = new List<FxDesc>();
	
    /// <summary>
    /// Boolean attributes go through Convert.ToBoolean, which accepts "true" or "false" in any
    /// letter case and throws FormatException for anything else such as "1".
    /// </summary>
    private CameraShakeDesc ReadCameraShake(XmlNode childNode)
    {
        CameraShakeDesc res = new CameraShakeDesc();
        
        if (childNode.Attributes["shakeAmplitude"] != null)
        {
            res.ShakeAmplitude = Convert.ToSingle(childNode.Attributes["shakeAmplitude"].Value, CultureInfo.InvariantCulture);
        }
        if (childNode.Attributes["decreasePersentage"] != null)
        {
            res.DecreasePersentage = Convert.ToSingle(childNode.Attributes["decreasePersentage"].Value, CultureInfo.InvariantCulture);
        }
        if (childNode.Attributes["shakeSpeed"] != null)
        {
            res.ShakeSpeed = Convert.ToSingle(childNode.Attributes["shakeSpeed"].Value, CultureInfo.InvariantCulture);
        }
        if (childNode.Attributes["numberOfShakes"] != null)
        {
            res.NumberOfShakes = Convert.ToInt32(childNode.Attributes["numberOfShakes"].Value);
        }
        if (childNode.Attributes["shakeRadius"] != null)
        {
            res.ShakeRadius = Convert.ToSingle(childNode.Attributes["shakeRadius"].Value, CultureInfo.InvariantCulture);
        }
        if (childNode.Attributes["onStartTrigger"] != null)
        {
            res.OnStartTrigger = Convert.ToBoolean(childNode.Attributes["onStartTrigger"].Value);
        }
        if (childNode.Attributes["startTriggerDelay"] != null)
        {
            res.StartTriggerDelay = Convert.ToSingle(childNode.Attributes["startTriggerDelay"].Value, CultureInfo.InvariantCulture);
        }
        
        return res;
    }
	
	private MecanimStateDesc ReadMecanim(XmlNode childNode)
	{
		MecanimStateDesc res = new MecanimStateDesc();
		
		if (childNode.Attributes["name"] != null)
		{
			res.Name = childNode.Attributes["name"].Value;
		}

		return res;
	}
	
	/// <summary>
	/// Returns without effect unless the resource is an XmlStreamResource with a document and an
	/// fx_root element. Each call appends, so reading twice duplicates entries.
	/// </summary>
	public void Read(IResource resource)
	{
		XmlStreamResource xml = resource as XmlStreamResource;
		if(xml == null)
			return;
		
		XmlDocument fxDoc = xml.Xml;
		if(fxDoc == null)
			return;
		
		XmlNode anim = fxDoc["fx_root"];
		if(anim == null)
			return;
		
		foreach (XmlNode childNode in anim)
		{
			if (childNode.Name == "fx")
			{
				FxDesc desc = new FxDesc();
                
                // Unknown child elements are ignored; a second CameraShake element replaces the
                // first, while state and script elements accumulate.
                foreach (XmlNode item in childNode)
				{
                    if (item.Name == "CameraShake")
				    {
				        CameraShakeDesc data = ReadCameraShake(item);
				        desc.CameraShake = data;
				    }
					else if(item.Name == "state")
					{
						MecanimStateDesc state = ReadMecanim(item);
						desc.states.Add(state);
					}
					else if(item.Name == "script")
					{
						ScriptDesc script = ReadScript(item);
						desc.scripts.Add(script);
					}
                    
				}
                
				if (childNode.Attributes["name"] != null)
				{
					desc.Name = childNode.Attributes["name"].Value;
				}
				if(childNode.Attributes["parent"] != null)
				{
					// Comma-separated bone list with empty entries dropped: "spine,,hand" gives
					// bones spine and hand, and Parent returns spine.
					string[] nodes = childNode.Attributes["parent"].Value.Split(',');
					for(int i = 0; i < nodes.Length; ++i)
					{
						if(!string.IsNullOrEmpty(nodes[i]))
							desc.bones.Add(nodes[i]);
					}
				}
				if (childNode.Attributes["id"] != null)
				{
					desc.Id = Convert.ToInt32(childNode.Attributes["id"].Value);
				}
				if (childNode.Attributes["time"] != null)
				{
					desc.Time = Convert.ToSingle(childNode.Attributes["time"].Value, CultureInfo.InvariantCulture);
				}
				if (childNode.Attributes["folder"] != null)
				{
					desc.Folder = childNode.Attributes["folder"].Value;
				}

                if (childNode.Attributes["placement"] != null)
                {
                    // Matching is case-sensitive, so "Local" leaves the default placement.
                    switch (childNode.Attributes["placement"].Value)
					{
						case "local":
							desc.Placement = PlacementType.Local;
						break;
						case "world":
							desc.Placement = PlacementType.World;
						break;
					}
                }
                
				if (childNode.Attributes["align_normal"] != null)
				{
					desc.alignNormal = Convert.ToBoolean(childNode.Attributes["align_normal"].Value);
				}
                if (childNode.Attributes["buffered"] != null)
                {
                    desc.IsBuffered = Convert.ToBoolean(childNode.Attributes["buffered"].Value);
                }
                if (childNode.Attributes["destroy_time"] != null)
                {
                    desc.DestroyTime = Convert.ToSingle(childNode.Attributes["destroy_time"].Value, CultureInfo.InvariantCulture);
                }
                if (childNode.Attributes["sync_anim"] != null)
                {
                    desc.SyncAnimation = Convert.ToBoolean(childNode.Attributes["sync_anim"].Value);
                }

                if (childNode.Attributes["behaviour"] != null)
                {
                    // Maps the XML names onto FxBehaviour values; any other string leaves the
                    // default.
                    switch (childNode.Attributes["behaviour"].Value)
                    {
                        case "firetarget":
                            desc.Behaviour = FxBehaviour.FireTarget;
                            break;
                        case "standby":
                            desc.Behaviour = FxBehaviour.StandBy;
                            break;
                        case "plasma":
                            desc.Behaviour = FxBehaviour.PlasmaRay;
                            break;
						case "firetarget_movable":
							desc.Behaviour = FxBehaviour.FireTargetMovable;
						break;
                        case "shot":
                            desc.Behaviour = FxBehaviour.ShotFx;
                            break;
                        case "flame":
                            desc.Behaviour = FxBehaviour.Flame;
                            break;
                    }
                }

				if(childNode.Attributes["max_radius"] != null)
				{
					desc.MaxCircleRadius = Convert.ToSingle(childNode.Attributes["max_radius"].Value, CultureInfo.InvariantCulture);
				}

                if (childNode.Attributes["play_random_sound"] != null)
                {
                    desc.PlayRandomSound = Convert.ToBoolean(childNode.Attributes["play_random_sound"].Value);
                }

                if (childNode.Attributes["has_upgrade"] != null)
                {
                    desc.HasUpgrade = Convert.ToBoolean(childNode.Attributes["has_upgrade"].Value);
                }

                if (childNode.Attributes["save_parent_hack"] != null)
                {
                    desc.SaveParentHack = Convert.ToBoolean(childNode.Attributes["save_parent_hack"].Value);
                }

				// Added even without name or id, in which case it is found only through a null
				// name or id 0.
				fx.Add(desc);
			}
		}
	}
	
	/// <summary>
	/// Returns the first match, so with duplicate names the earliest entry wins; null when nothing
	/// matches.
	/// </summary>
	public FxDesc Get(string name)
	{
		for(int i = 0; i < fx.Count; ++i)
		{
			if(fx[i].Name == name)
				return fx[i];
		}
		
		return null;
	}
	
	/// <summary>
	/// Id 0 also matches entries that had no id attribute, since 0 is the default.
	/// </summary>
	public FxDesc Get(int id)
	{
		for(int i = 0; i < fx.Count; ++i)
		{
			if(fx[i].Id == id)
				return fx[i];
		}
		
		return null;
	}

    private ScriptDesc ReadScript(XmlNode childNode)
    {
        ScriptDesc script = new ScriptDesc();
        
        if (childNode.Attributes["name"] != null)
        {
            script.name = childNode.Attributes["name"].Value;
        }
        if (childNode.Attributes["target"] != null)
        {
            script.target = childNode.Attributes["target"].Value;
        }
        if (childNode.Attributes["target_transform"] != null)
        {
            script.target_transform = childNode.Attributes["target_transform"].Value;
        }
        if (childNode.Attributes["offset"] != null)
        {
            script.offset = Convert.ToInt32(childNode.Attributes["offset"].Value);
        }
        if (childNode.Attributes["uvTileX"] != null)
        {
            script.uvTileX = Convert.ToInt32(childNode.Attributes["uvTileX"].Value);
        }
        if (childNode.Attributes["uvTileY"] != null)
        {
            script.uvTileY = Convert.ToInt32(childNode.Attributes["uvTileY"].Value);
        }
        if (childNode.Attributes["fps"] != null)
        {
            script.fps = Convert.ToInt32(childNode.Attributes["fps"].Value);
        }
        if (childNode.Attributes["start_point"] != null)
        {
            script.start_point = childNode.Attributes["start_point"].Value;
        }
        if (childNode.Attributes["fx_end_point"] != null)
        {
            script.fx_end_point = childNode.Attributes["fx_end_point"].Value;
        }

        return script;
    }
}
