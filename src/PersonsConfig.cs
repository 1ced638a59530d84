/*
 * Loads definitions for character classes, projectiles, birds, boosters and accessories from an
 * XML resource and serves them by id or name. Read empties every table, then passes each section
 * found under the root element to its own reader. Each reader walks the child elements with one
 * tag name, fills a descriptor from optional attributes and stores it in a dictionary. Lookups are
 * dictionary reads or linear scans that return null for unknown keys, except GetWeaponPartUpgrade,
 * which falls back to level 1. Read must run before any lookup, because the tables start empty.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;


class PersonsConfig
{
	private static Dictionary<string, int> NameToParamMachinegunner;
	private static Dictionary<string, int> NameToParamPlasmagun;
	private static Dictionary<string, int> NameToParamRocketeer;

	/// <summary>
	/// ReadAccessories creates one of these only when id, name and parent are all present.
	/// </summary>
	public class AccessoryPart
	{
		public int id;
		public string name;
		public string parent;

		public AccessoryPart(int id, string name, string parent)
		{
			this.id = id;
			this.name = name;
			this.parent = parent;
		}
	}

	public class WeaponPart
	{
		private string name;
		public string parent;
		public int id;

		public WeaponPart(string name, string parent, int id)
		{
			this.name = name;
			this.parent = parent;
			this.id = id;
		}

		public string partName { get { return this.name; } }

		/// <summary>
		/// Joins the stored name, a literal 0 and partUpgrade, so name "barrel" with partUpgrade 2
		/// gives "barrel02", and partUpgrade 10 gives "barrel010".
		/// </summary>
		public string GetName(int upgrade, int partUpgrade)
		{
			return string.Format("{0}0{1}", this.name, partUpgrade);
		}
	}

	/// <summary>
	/// fireFx, shellFx and fxRef stay -1 when the bullet element lacks that attribute, and any
	/// scale axis that is not given stays 0.
	/// </summary>
	public class AmmoDesc
	{
		public int id;
		public AmmoType type;
		public string name;
		public Vector3 scale;
		public int fireFx = -1;
		public int shellFx = -1;
		public float timeToLive;
		public bool hasUpgrade;
		public int fxRef = -1;
	}

	public class WeaponFxDesc
	{
		public string name;
		public bool onlyLobby;
	}

	public class PartUpgradeInfo
	{
		public string name;
		public int level;
	}
	/// <summary>
	/// Filled by ReadPersonData. upgradeParts maps a weapon upgrade level to the part levels listed
	/// for that level.
	/// </summary>
	public class PersonDesc
	{
		public int primaryAmmoId;
		public int secondaryAmmoId;
		public string weapon;
		public int primaryBird;
		public List<WeaponFxDesc> weaponFx = new List<WeaponFxDesc>();
		public List<WeaponPart> weaponParts = new List<WeaponPart>();
		public Dictionary<int, List<PartUpgradeInfo>> upgradeParts = new Dictionary<int, List<PartUpgradeInfo>>();
		public List<string> extraWeapon = new List<string>();

		/// <summary>
		/// Linear scan that skips null entries and returns the first part whose id matches, or null
		/// if none does.
		/// </summary>
		public WeaponPart FindWeaponPart(int id)
		{
			for (int i = 0; i < this.weaponParts.Count; ++i)
			{
				var desc = this.weaponParts[i];
				if (desc == null) continue;
                if (desc.id == id)
					return desc;
			}
			return null;
		}

		/// <summary>
		/// Both bounds are checked. With two names, index 1 returns the second name, while 2 or -1
		/// returns an empty string instead of throwing.
		/// </summary>
		public string FindWeaponUpgrade(int index)
		{
			if (this.extraWeapon.Count > index && index >= 0)
				return this.extraWeapon[index];
			return string.Empty;
		}
	}

	/// <summary>
	/// type starts as Bullet. ReadBirds overwrites it after construction with the parsed value.
	/// </summary>
	public class BirdDesc
	{
		public int id;
		public string name;
		public string parent;
		public float timeToLive;
		public PlacementType placement;
		public BirdType type = BirdType.Bullet;

		public BirdDesc(int id, string parent, float timeToLive, PlacementType placement, string name)
		{
			this.id = id;
			this.parent = parent;
			this.timeToLive = timeToLive;
			this.placement = placement;
			this.name = name;
		}
	}

	public class BoosterDesc
	{
		public string name;
		public int id;
		public string script;
		public string scriptParent;
		public Color color;

		public BoosterDesc(int id, string name)
		{
			this.id = id;
			this.name = name;
		}
	}

	/// <summary>
	/// Keyed by class. ReadPersons maps only six fixed element names to PersonType values.
	/// </summary>
	private Dictionary<PersonType, PersonDesc> persons = new Dictionary<PersonType, PersonDesc>();

	/// <summary>
	/// The ammo, bird, booster and accessory tables are keyed by the numeric id from the XML.
	/// </summary>
	private Dictionary<int, AmmoDesc> ammo = new Dictionary<int, AmmoDesc>();

	private Dictionary<int, BirdDesc> birds = new Dictionary<int, BirdDesc>();

	private Dictionary<int, BoosterDesc> boosters = new Dictionary<int, BoosterDesc>();

	private Dictionary<int, AccessoryPart> accessories = new Dictionary<int, AccessoryPart>();

	public PersonsConfig()
	{
	}

	public void Read(IResource resource)
	{
		// Clearing first makes a second Read replace the old data instead of merging with it. Any
		// early return below leaves every table empty.
		this.persons.Clear();
		this.ammo.Clear();
		this.birds.Clear();
		this.boosters.Clear();
		this.accessories.Clear();

		// Only an XmlStreamResource carrying a document with a root element is read. Any other
		// resource yields an empty config.
		var xml = resource as XmlStreamResource;
		if (xml == null) return;
		var doc = xml.Xml;
		if (doc == null) return;
		var root = doc["root"];
		if (root == null) return;

		// Every section is optional, and a missing one leaves its table empty.
		var node = root["bullets"];
		if (node != null) ReadAmmo(node);

		var node2 = root["persons"];
		if (node2 != null) ReadPersons(node2);

		var node3 = root["birds"];
		if (node3 != null) ReadBirds(node3);

		var node4 = root["boosters"];
		if (node4 != null) ReadBoosters(node4);

		var node5 = root["accessories"];
		if (node5 != null) ReadAccessories(node5);
	}


	private void ReadAccessories(System.Xml.XmlNode accessoriesRoot)
	{
		foreach (System.Xml.XmlNode node in accessoriesRoot)
		{
			if (node.Name != "accessory")
				continue;

			// -1 marks a missing id. There is no ContainsKey check here, so a repeated id makes
			// Dictionary.Add throw ArgumentException out of Read.
			var id = -1;
			var name = string.Empty;
			var parent = string.Empty;

			if (node.Attributes["id"] != null)
				id = Convert.ToInt32(node.Attributes["id"].Value);
			if (node.Attributes["name"] != null)
				name = node.Attributes["name"].Value;
			if (node.Attributes["parent"] != null)
				parent = node.Attributes["parent"].Value;

			if (id != -1 && !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(parent))
			{
				var desc = new AccessoryPart(id, name, parent);
				this.accessories.Add(id, desc);
			}
		}
	}

	private void ReadAmmo(System.Xml.XmlNode ammoRoot)
	{
		foreach (System.Xml.XmlNode node in ammoRoot)
		{
			if (node.Name != "bullet")
				continue;
			var desc = new AmmoDesc();
			if (node.Attributes["id"] != null)
				desc.id = Convert.ToInt32(node.Attributes["id"].Value);

			if (node.Attributes["name"] != null)
				desc.name = node.Attributes["name"].Value;
			if (node.Attributes["fire_fx"] != null)
				desc.fireFx = Convert.ToInt32(node.Attributes["fire_fx"].Value);
			if (node.Attributes["shell_fx"] != null)
				desc.shellFx = Convert.ToInt32(node.Attributes["shell_fx"].Value);
			// Floats parse with the invariant culture, so "1.5" reads the same on every locale.
			// The integer conversions use Convert's current-culture default.
			if (node.Attributes["scaleX"] != null)
				desc.scale.x = Convert.ToSingle(node.Attributes["scaleX"].Value, System.Globalization.CultureInfo.InvariantCulture);
			if (node.Attributes["scaleY"] != null)
				desc.scale.y = Convert.ToSingle(node.Attributes["scaleY"].Value, System.Globalization.CultureInfo.InvariantCulture);
			if (node.Attributes["scaleZ"] != null)
				desc.scale.z = Convert.ToSingle(node.Attributes["scaleZ"].Value, System.Globalization.CultureInfo.InvariantCulture);
			// An unrecognised type string leaves desc.type at the enum's default value.
			if (node.Attributes["type"] != null)
			{
				switch (node.Attributes["type"].Value)
				{
					case "bullet":
						desc.type = AmmoType.Bullet;
						break;
					case "rocket":
						desc.type = AmmoType.Rocket;
						break;
					case "flame":
						desc.type = AmmoType.Flame;
						break;
					case "bird_machinegunner":
						desc.type = AmmoType.Bird_Machinegunner;
						break;
					case "bird_flamethrower":
						desc.type = AmmoType.Bird_Flamethrower;
						break;
					case "plasma":
						desc.type = AmmoType.Plasma;
						break;
					case "shot":
						desc.type = AmmoType.Shot;
						break;
				}
			}
			if (node.Attributes["time"] != null)
				desc.timeToLive = Convert.ToSingle(node.Attributes["time"].Value, System.Globalization.CultureInfo.InvariantCulture);
			if (node.Attributes["fx_ref"] != null)
				desc.fxRef = Convert.ToInt32(node.Attributes["fx_ref"].Value);
			if (node.Attributes["has_upgrade"] != null)
				desc.hasUpgrade = Convert.ToBoolean(node.Attributes["has_upgrade"].Value);
			// First entry wins for a repeated id. A bullet without an id attribute is stored under
			// 0.
			if (!this.ammo.ContainsKey(desc.id))
				this.ammo.Add(desc.id, desc);
		}
	}

	/// <summary>
	/// The XmlNode indexer returns the first child element with that name, so each class is read at
	/// most once. Because Read clears persons beforehand, Add never meets a duplicate key.
	/// </summary>
	private void ReadPersons(System.Xml.XmlNode personsRoot)
	{
		var node1 = personsRoot["machinegunner"];
		if (node1 != null)
		{
			var person = new PersonDesc();
			ReadPersonData(node1, person);
			this.persons.Add(PersonType.Machinegunner, person);
		}
		var node2 = personsRoot["rocketeer"];
		if (node2 != null)
		{
			var person = new PersonDesc();
			ReadPersonData(node2, person);
			this.persons.Add(PersonType.Rocketeer, person);
		}
		var node3 = personsRoot["flamethrower"];
		if (node3 != null)
		{
			var person = new PersonDesc();
			ReadPersonData(node3, person);
			this.persons.Add(PersonType.Flamethrower, person);
		}
		var node4 = personsRoot["plasmaguner"];
		if (node4 != null)
		{
			var person = new PersonDesc();
			ReadPersonData(node4, person);
			this.persons.Add(PersonType.Plasmagun, person);
		}
		var node5 = personsRoot["shotguner"];
		if (node5 != null)
		{
			var person = new PersonDesc();
			ReadPersonData(node5, person);
			this.persons.Add(PersonType.Shotgun, person);
		}
		var node6 = personsRoot["sniper"];
		if (node6 != null)
		{
			var person = new PersonDesc();
			ReadPersonData(node6, person);
			this.persons.Add(PersonType.Sniper, person);
		}
	}

	private void ReadBirds(System.Xml.XmlNode birdsRoot)
	{
		foreach (System.Xml.XmlNode node in birdsRoot)
		{
			if (node.Name != "bird")
				continue;

			var name = string.Empty;
			var parent = string.Empty;
			var timeToLive = 0f;
			// Defaults are id 0, lifetime 0, Local placement and Bullet type. Unrecognised
			// placement or type strings keep these defaults.
			var id = 0;
			var type = PlacementType.Local;
			var birdType = BirdType.Bullet;

			if (node.Attributes["id"] != null)
				id = Convert.ToInt32(node.Attributes["id"].Value);
			if (node.Attributes["name"] != null)
				name = node.Attributes["name"].Value;
			if (node.Attributes["parent"] != null)
				parent = node.Attributes["parent"].Value;
			if (node.Attributes["time"] != null)
				timeToLive = Convert.ToSingle(node.Attributes["time"].Value, System.Globalization.CultureInfo.InvariantCulture);
			if (node.Attributes["placement"] != null)
			{
				switch (node.Attributes["placement"].Value)
				{
					case "local":
						type = PlacementType.Local;
						break;
					case "world":
						type = PlacementType.World;
						break;
				}
			}
			if (node.Attributes["type"] != null)
			{
				switch (node.Attributes["type"].Value)
				{
					case "bullet":
						birdType = BirdType.Bullet;
						break;
					case "lobby":
						birdType = BirdType.Lobby;
						break;
				}
			}
			// Name is required and the first bird with a given id wins. A bird without an id
			// attribute lands at id 0.
			if (!birds.ContainsKey(id) && !string.IsNullOrEmpty(name))
			{
				var desc = new BirdDesc(id, parent, timeToLive, type, name);
				desc.type = birdType;
				birds.Add(id, desc);
			}
		}
	}

	private void ReadBoosters(System.Xml.XmlNode boosterRoot)
	{
		foreach (System.Xml.XmlNode node in boosterRoot)
		{
			if (node.Name != "booster")
				continue;

			var id = 0;
			var name = string.Empty;
			var script = string.Empty;
			var scriptParent = string.Empty;
			// Boosters without a color attribute stay white.
			var color = Color.white;

			if (node.Attributes["id"] != null)
				id = Convert.ToInt32(node.Attributes["id"].Value);
			if (node.Attributes["name"] != null)
				name = node.Attributes["name"].Value;
			if (node.Attributes["script"] != null)
				script = node.Attributes["script"].Value;
			if (node.Attributes["script_parent"] != null)
				scriptParent = node.Attributes["script_parent"].Value;
			if (node.Attributes["color"] != null)
				color = ParseColor(node.Attributes["color"].Value);
			
			if (!boosters.ContainsKey(id) && !string.IsNullOrEmpty(name))
			{
				var desc = new BoosterDesc(id, name);
				desc.script = script;
				desc.scriptParent = scriptParent;
				desc.color = color;
				boosters.Add(id, desc);
			}
		}
	}

	/// <summary>
	/// Expects at least four comma-separated integers in R,G,B,A order and divides each by 255, so
	/// "255,128,0,255" gives (1, about 0.502, 0, 1). Extra parts are ignored. Fewer than four parts
	/// throws IndexOutOfRangeException, a non-integer part throws FormatException, and either one
	/// escapes through ReadBoosters and Read.
	/// </summary>
	private Color ParseColor(string col)
	{
		var splitted = col.Split(',');
		Color result = Color.white;
		for (int i = 0; i < 4; ++i)
		{
			result[i] = (int.Parse(splitted[i])) / 255f;
		}

		return result;
	}

	/// <summary>
	/// Returns null for a class whose element was absent from the XML.
	/// </summary>
	public PersonDesc GetPersonDesc(PersonType personType)
	{
		PersonDesc desc = null;
		this.persons.TryGetValue(personType, out desc);
		return desc;
	}

	/// <summary>
	/// Looks up the part list for the class at weaponUpgradeLevel and returns the level of the
	/// first entry named partName. If level 2 lists barrel=3, then (type, 2, "barrel") returns 3,
	/// while "stock" or level 5 returns 1.
	/// </summary>
	public int GetWeaponPartUpgrade(PersonType personType, int weaponUpgradeLevel, string partName)
	{
		PersonDesc desc = null;
		if (this.persons.TryGetValue(personType, out desc))
		{
			List<PartUpgradeInfo> info = null;
			if ((desc.upgradeParts.TryGetValue(weaponUpgradeLevel, out info)) && info != null)
			{
				for (int i = 0; i < info.Count; ++i)
				{
					if (info[i].name == partName)
						return info[i].level;
				}
			}
		}
		return 1;
	}

	public AccessoryPart GetAccessoryPart(int id)
	{
		AccessoryPart desc = null;
		this.accessories.TryGetValue(id, out desc);
		return desc;
	}

	public AmmoDesc GetAmmoDesc(int realId)
	{
		AmmoDesc desc = null;
		this.ammo.TryGetValue(realId, out desc);
		return desc;
	}

	public BirdDesc GetBirdDesc(int id)
	{
		BirdDesc desc = null;
		this.birds.TryGetValue(id, out desc);
		return desc;
	}

	/// <summary>
	/// Linear scan over all birds. If two ids share a name, it returns whichever one the dictionary
	/// enumerates first.
	/// </summary>
	public BirdDesc GetBirdDesc(string name)
	{
		foreach (var desc in birds.Values)
		{
			if (desc.name == name)
				return desc;
		}
		return null;
	}

	public BoosterDesc GetBoosterDesc(int id)
	{
		BoosterDesc desc = null;
		this.boosters.TryGetValue(id, out desc);
		return desc;
	}
	
	/// <summary>
	/// Same name scan as GetBirdDesc, over boosters.
	/// </summary>
	public BoosterDesc GetBoosterDesc(string name)
	{
		foreach (var desc in boosters.Values)
		{
			if (desc.name == name)
				return desc;
		}
		return null;
	}

	private void ReadPersonData(System.Xml.XmlNode xmlNode, PersonDesc person)
	{
		var primaryAttack = xmlNode["primary_attack"];
		if (primaryAttack != null)
		{
			if (primaryAttack.Attributes["bullet"] != null)
				person.primaryAmmoId = Convert.ToInt32(primaryAttack.Attributes["bullet"].Value);
		}
		var secondryAttack = xmlNode["secondary_attack"];
		if (secondryAttack != null)
		{
			if (secondryAttack.Attributes["bullet"] != null)
				person.secondaryAmmoId = Convert.ToInt32(secondryAttack.Attributes["bullet"].Value);
		}
		var bird = xmlNode["primary_bird"];
		if (bird != null)
		{
			if (bird.Attributes["bird"] != null)
				person.primaryBird = Convert.ToInt32(bird.Attributes["bird"].Value);
		}
		// Only the first fx child is read, so weaponFx gets at most one entry per Read. An fx
		// element without a name adds nothing.
		var fxNode = xmlNode["fx"];
		if (fxNode != null)
		{
			if (fxNode.Attributes["name"] != null)
			{
				bool onlyLobby = false;
				if (fxNode.Attributes["only_lobby"] != null)
					onlyLobby = Convert.ToBoolean(fxNode.Attributes["only_lobby"].Value);
				person.weaponFx.Add(new WeaponFxDesc { name = fxNode.Attributes["name"].Value, onlyLobby = onlyLobby });
			}
		}
		var upgrades = xmlNode["upgrades"];
		if (upgrades != null)
		{
			foreach (System.Xml.XmlNode node in upgrades)
			{

				if (node.Name != "level")
					continue;

				if (node.Attributes["value"] == null)
					continue;

				// A non-numeric value makes Int32.Parse throw. A repeated level value makes
				// upgradeParts.Add throw.
				int level = Int32.Parse(node.Attributes["value"].Value);

				var parts = new List<PartUpgradeInfo>();

				foreach (System.Xml.XmlNode child in node)
				{

					// Any child element counts as a part entry if it has both name and value. Text
					// and comment nodes return null Attributes, hence the null check.
					if (child.Attributes != null && child.Attributes["name"] != null && child.Attributes["value"] != null)
					{
						var info = new PartUpgradeInfo();
						info.name = child.Attributes["name"].Value;
						info.level = Int32.Parse(child.Attributes["value"].Value);
						parts.Add(info);
					}
				}
				// A level with no valid children still stores an empty list, so
				// GetWeaponPartUpgrade returns 1 for every part at that level.
				person.upgradeParts.Add(level, parts);
			}
		}

		var weaponsNode = xmlNode["weapons"];
		
		if (weaponsNode != null)
		{
			// Names are kept in document order, so FindWeaponUpgrade(0) returns the first weapon
			// element's name.
			foreach (System.Xml.XmlNode child in weaponsNode)
			{
				if (child.Name != "weapon")
					continue;
					
				if (child.Attributes["name"] != null)
				{
					person.extraWeapon.Add(child.Attributes["name"].Value);
				}
			}
		}
	}
}
