/*
 * Hides and shows groups of mesh renderers depending on which zone the hero stands in. ReadData
 * builds zones from XML "zone" elements whose names match scene objects, using each object's
 * position and scale as a box. It creates one sector per distinct hidden sector name that exists
 * in the scene. After SetPlayer supplies a hero, each LateUpdate makes every zone that contains
 * the hero hide its listed sectors and show the rest. If no zone contains the hero, every sector
 * is shown.
 */
using Jboy;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

class OcclusionBehaviour : IBehaviour
{
    class OcclusionZone
    {
        private string name;
        private Bounds bbox;
        private List<string> hiddenSectors = new List<string>();

        public OcclusionZone(string name, Bounds bbox)
        {
            this.name = name;
            this.bbox = bbox;
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Tests a point one unit above the hero's position, so a hero at y=0 is tested at y=1.
        /// </summary>
        public bool Contains(Entity hero)
        {
            return bbox.Contains(hero.Position + Vector3.up);
        }

        public void AddHiddenSector(string name)
        {
            hiddenSectors.Add(name);
        }

        public bool IsHidden(string name)
        {
            return hiddenSectors.Contains(name);
        }
    }

    class OcclusionSector
    {
        private string name;
        private MeshRenderer[] mr;
        private bool isHidden;
        private ILogger logger;

        public OcclusionSector(string name, MeshRenderer[] mr, ILogger logger)
        {
            this.name = name;
            this.mr = mr;
            this.logger = logger;
        }

        public string Name
        {
            get 
            {
                return name;
            }
        }

        /// <summary>
        /// The isHidden flag makes repeated Hide or Show calls do nothing until the state changes.
        /// </summary>
        public void Hide()
        {
            if (!isHidden)
            {
                for (int i = 0; i < mr.Length; i++)
                {
                    mr[i].enabled = false;
                        
                }
                isHidden = true;
            }
        }

        /// <summary>
        /// Renderers whose names contain "_col" are not re-enabled, so they stay disabled after the
        /// sector has been hidden once.
        /// </summary>
        public void Show()
        {
            if (isHidden)
            {
                for (int i = 0; i < mr.Length; i++)
                {
                    string namesector = mr[i].name;
                    if (!namesector.Contains("_col"))
                    {
                        mr[i].enabled = true;
                    }
                }
                isHidden = false;
            }
        }
    }

	private Entity hero;
	private List<OcclusionZone> zones = new List<OcclusionZone>();
	private List<OcclusionSector> sectors = new List<OcclusionSector>();
    private ILogger logger;

    public OcclusionBehaviour(ILogger logger)
    {
        this.logger = logger;
    }

	public override BehaviourType Type 
    { 
        get 
        { 
            return BehaviourType.Occlusion; 
        } 
    }

	/// <summary>
	/// Zones are checked in list order, and each containing zone sets every sector. Where zones
	/// overlap, the last containing zone decides each sector's visibility.
	/// </summary>
	public override void LateUpdate()
	{		
		if (hero == null)return;

		bool isFound = false;
		for (int i = 0; i < zones.Count; i++)
		{
			OcclusionZone zone = zones[i];
			if (zone.Contains(hero))
			{
				for (int j = 0; j < sectors.Count; j++)
				{
					OcclusionSector sector = sectors[j];
					if (zone.IsHidden(sector.Name))
					{
						sector.Hide();
					}
					else
					{
						sector.Show();
					}
				}
				isFound = true;
			}
		}

		if (!isFound)
		{
			for (int j = 0; j < sectors.Count; j++)
			{
				OcclusionSector sector = sectors[j];
				sector.Show();
			}
		}
	}

	/// <summary>
	/// Only zones are cleared; existing sectors are kept and reused by name through FindSector. A
	/// zone still lists hidden names that have no scene object, and those names simply never toggle
	/// anything.
	/// </summary>
	public void ReadData(XmlNode data)
	{
		if (data == null)return;

		zones.Clear();
		foreach (XmlNode node in data.ChildNodes)
		{
			if (node.Name != "zone")continue;

			if (node.Attributes["name"] == null) continue;
			string name = node.Attributes["name"].Value;
			GameObject go = GameObject.Find(name);

			if (go == null)continue;

            // The box is centred on the object with size equal to its local scale. For example,
            // scale (4,2,4) at the origin spans -2 to 2 on x and z and -1 to 1 on y.
            Bounds bounds = new Bounds(go.transform.position, go.transform.localScale);

			OcclusionZone zone = new OcclusionZone(name, bounds);
			
			XmlNode tmpNode = node["hidden"];			
			if (tmpNode != null)
			{
				foreach (XmlNode nn in tmpNode.ChildNodes)
				{
					if (nn.Name != "sector")continue;

					if (nn.Attributes["name"] == null) continue;
					string sectorname = nn.Attributes["name"].Value;
					zone.AddHiddenSector(sectorname);

					OcclusionSector sector = FindSector(sectorname);
					if (sector == null)
					{
						GameObject gsector = GameObject.Find(sectorname);
						if (gsector != null)
						{
							MeshRenderer[] mr = gsector.GetComponentsInChildren<MeshRenderer>();
							sector = new OcclusionSector(sectorname, mr, logger);
							sectors.Add(sector);
						}
					}
				}
			}

			zones.Add(zone);
		}
	}

	public void SetPlayer(Entity hero)
	{
		this.hero = hero;
	}

	private OcclusionSector FindSector(string name)
	{
		for (int i = 0; i < sectors.Count; i++)
		{
			if (sectors[i].Name == name)
			{
				return sectors[i];
			}
		}
		return null;
	}
}
