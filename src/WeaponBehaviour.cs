/*
 * Attaches a weapon model to a person entity's hand node, spawns its effects and an invisible
 * trigger volume for area damage, and each update either keeps or drops an aim target chosen
 * through an on-screen aim box around the crosshair. Create builds an EntityLoader under the hand
 * node. OnViewChanged waits until that loader is ready, then finds the muzzle, creates effects and
 * the damage volume, and queues weapon parts, whose loads repeat those steps through OnPartLoaded.
 * Update keeps the volume pointed at LookTarget and then calls TryReleaseTarget if a target is
 * held, or SearchForTarget otherwise, which falls back to a ground point. mainTarget, lookTarget
 * and personData are set together in SetTarget and cleared together in ReleaseTarget.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using uLink;

class WeaponBehaviour : IBehaviour
{
	/// <summary>
	/// Child transform on the loaded weapon model used as the muzzle; FindLinkNodes looks it up by
	/// this name.
	/// </summary>
	public const string FirePointName = "fx_bullet_point"; // for shooting
	/// <summary>
	/// Transform under the owner where Create parents the weapon object.
	/// </summary>
	public const string WeaponLinkNode = "rhand_point"; // attraction to character     
	
	/// <summary>
	/// Length of the camera linecast in ComputeDirection and the debug drawing.
	/// </summary>
	protected const float RAYCAST_DISTANCE = 10000f;
	/// <summary>
	/// Largest random rotation, in degrees per axis, that GetPrecision applies for a Machinegunner.
	/// </summary>
	protected const float PRECISION = 0.5f; // accuracy for machine gunner
	/// <summary>
	/// Range of the target and ground raycasts in SearchForTarget, and of the fallback ray in
	/// TryReleaseTarget.
	/// </summary>
	protected const float MAX_TARGET_DISTANCE = 1000f;
	/// <summary>
	/// Crosshair hits closer than this to the fire point are replaced by the plain camera ray
	/// direction in ComputeDirection.
	/// </summary>
	protected const float MIN_TARGET_DISTANCE = 0.8f;
	protected const float lerpSpeed = 20.0f;
	protected const float SWITCH_TARGET_ANGLE = 15.0f;
	protected const float SWITCH_TARGET_TIME = 0.2f;
	/// <summary>
	/// Seconds between the line-of-sight rechecks in TryReleaseTarget.
	/// </summary>
	protected const float CHECK_TARGET_TIME = 1.0f;
	protected const float DISTANCE_CORRECTION = 0.87f;
	
	private IResourceManager resourceManager;
	
	private IPathBuilder pathBuilder;
	
	protected EntityManager entityManager;
	
	private BehavioursPool behaviours;
	
	/// <summary>
	/// Loader of the weapon model; set in Create and disposed and nulled in Dispose.
	/// </summary>
	protected EntityLoader weapon;
	
	/// <summary>
	/// Effects made by CreateFx; each is destroyed and the list cleared in Dispose.
	/// </summary>
	private List<BaseFxBehaviour> fxList = new List<BaseFxBehaviour>();
	
	protected ILogger logger;
	
	/// <summary>
	/// Muzzle transform found on the loaded model or one of its parts; null until then, and the
	/// FirePoint property falls back to the owner transform.
	/// </summary>
	private Transform firePoint;
	
	/// <summary>
	/// World point hit by the ground raycast; it only counts while groundTargetPoint is true and
	/// keeps its old value otherwise.
	/// </summary>
	protected Vector3 groundTarget = Vector3.zero;
	
	private int attackerId;
	
	/// <summary>
	/// Set after the first effect is created so the repeated CreateFx calls from OnPartLoaded add
	/// nothing more; Dispose clears it.
	/// </summary>
	private bool fxAdded;
	
	/// <summary>
	/// Lets Create build the weapon outside the lobby; set by Refresh and by LoadParts, and Dispose
	/// does not clear it.
	/// </summary>
	private bool updated;
	
	protected GameObject debug;
	
	protected bool DEBUG;
	
	/// <summary>
	/// Transform of the locked contender; its collider bounds are tested each update in
	/// TryReleaseTarget.
	/// </summary>
	protected Transform mainTarget;
	
	/// <summary>
	/// Hit point on mainTarget from GetHitPoint; the damage volume and the line-of-sight ray aim at
	/// it.
	/// </summary>
	protected Transform lookTarget;
	
	protected Transform nextTarget;
	
	protected bool groundTargetPoint;
	
	/// <summary>
	/// Time.time of the last passed line-of-sight check; starting at 0, the first check runs once
	/// Time.time exceeds CHECK_TARGET_TIME.
	/// </summary>
	protected float checkTargetTime;
	
	protected float switchTargetTime;
	
	/// <summary>
	/// Half the aim box width in pixels before Bounds scales it by ScreenCoef.
	/// </summary>
	private float CROSSHAIR_SIZE_X = 40f;
	
	private float CROSSHAIR_SIZE_Y = 40f;
	
	/// <summary>
	/// Data component of mainTarget, read each update to drop a dead target.
	/// </summary>
	private PersonDataReceiver personData;

	protected AppConfig config;
	
	/// <summary>
	/// Invisible trigger cube parented to the muzzle that marks the area-damage region.
	/// </summary>
	protected GameObject flameBoundObj;
	
	/// <summary>
	/// Trigger component on flameBoundObj; while it exists CanHit takes its answer instead of
	/// checking for a target.
	/// </summary>
	protected CheckTargetTrigger checker;
	
	public WeaponBehaviour (IResourceManager resourceManager, EntityManager entityManager, BehavioursPool behaviours, IPathBuilder pathBuilder, ILogger logger, int attackerId, AppConfig config)
	{
		this.resourceManager = resourceManager;
		
		this.pathBuilder = pathBuilder;
		
		this.entityManager = entityManager;

		this.behaviours = behaviours;
		
		this.logger = logger;
		
		this.attackerId = attackerId;

		this.config = config;
	}
	
	public static bool FOLLOW_TARGET = true;

	/// <summary>
	/// Takes the tuned crosshair offset from config for the owner's PersonType; if none is tuned it
	/// falls back to a fixed pixel offset, (5, -80) for Sniper and (0, -80) for every other type.
	/// GetCrosshairPosition adds it to the screen centre, so an untuned Riflemen on a 1920x1080
	/// screen aims at (960, 460).
	/// </summary>
	protected Vector2 GetOffset()
	{
		bool isTuned = false;
		var offset = config.GetCrosshairPosition(owner.RpgData.PersonType, ref isTuned);
		if(!isTuned)
		{
			switch(owner.RpgData.PersonType)
			{
			case Assets.Scripts.CommonServerData.Entries.PersonType.Engineer: return new Vector2(0f, -80f); // HACK
			case Assets.Scripts.CommonServerData.Entries.PersonType.Grenadier: return new Vector2(0f, -80f); // HACK
			case Assets.Scripts.CommonServerData.Entries.PersonType.Healer: return new Vector2(0f, -80f); // HACK
			case Assets.Scripts.CommonServerData.Entries.PersonType.Machinegunner: return new Vector2(0f, -80f); // HACK
			case Assets.Scripts.CommonServerData.Entries.PersonType.Riflemen: return new Vector2(0f, -80f); // HACK
			case Assets.Scripts.CommonServerData.Entries.PersonType.Sniper: return new Vector2(5f, -80f); // HACK
			default: return new Vector2(0f, -80f);
			}
		}
		return offset;
	}
	
	#region IBehaviour implementation
	
	public override BehaviourType Type	
	{
		get
		{
			return BehaviourType.Weapon;
		}
	}
	
	/// <summary>
	/// Owner's transform, or null while there is no owner.
	/// </summary>
	public Transform Attacker
	{
		get
		{
			var owner = GetOwner();
			if (owner != null)
			{
				return owner.Transform;
			}
			return null;
		}
	}
	
	/// <summary>
	/// Builds the damage volume once, only after the muzzle is found and only when both DamageArea
	/// and DamageRange are non-zero; later calls return the existing cube. It is scaled DamageArea
	/// wide, 1 high and DamageRange deep, hidden, and its collider made a trigger.
	/// </summary>
	private GameObject CreateDamageArea ()
	{
		if (flameBoundObj == null && firePoint != null && this.owner.RpgData.DamageArea != 0f && this.owner.RpgData.DamageRange != 0f)
		{
			flameBoundObj = UnityEngine.GameObject.CreatePrimitive (PrimitiveType.Cube);
			flameBoundObj.transform.parent = firePoint;
			// UpdateDamageArea sets only rotation and position, so calling it before the scale is
			// set gives the same result.
			UpdateDamageArea ();
			flameBoundObj.renderer.enabled = false;
			flameBoundObj.transform.localScale = new Vector3 (this.owner.RpgData.DamageArea, 1f, this.owner.RpgData.DamageRange);
			
			flameBoundObj.collider.isTrigger = true;
			checker = flameBoundObj.AddComponent<CheckTargetTrigger> ();
			checker.Init (owner.RpgData.TeamID);
		}
		return flameBoundObj;
	}
	
	/// <summary>
	/// With a trigger volume the answer comes from it; without one, any locked target counts as
	/// hittable.
	/// </summary>
	public bool CanHit ()
	{
		if (checker != null)
		{
			return checker.CanHit;
		}
		return mainTarget != null;
	}
	
	/// <summary>
	/// Turns the target direction into the muzzle's local space, rotates the cube to face it and
	/// shifts its centre half of DamageRange along that direction, so the near face sits at the
	/// muzzle. With DamageRange 6 the centre is 3 units out and the box spans 0 to 6; with no
	/// LookTarget it points straight along the muzzle's forward axis.
	/// </summary>
	protected void UpdateDamageArea ()
	{
		if (flameBoundObj != null)
		{
			var targetRot = Quaternion.identity;
			if (LookTarget != null)
			{
				var targetDir = LookTarget.position - FirePoint.position;
				var localTargetDir = FirePoint.InverseTransformDirection (targetDir);
				localTargetDir.Normalize ();
				targetRot = Quaternion.LookRotation (localTargetDir);
			}
			
			flameBoundObj.transform.localRotation = targetRot;
			flameBoundObj.transform.localPosition = targetRot * new Vector3 (0f, 0f, this.owner.RpgData.DamageRange / 2f);
		}
	}
	
	#endregion
	
	/// <summary>
	/// Runs base.Create first, then builds the weapon only in the lobby or once updated is set;
	/// otherwise weapon stays null. With no config or description the weapon name stays empty and
	/// the ammo id 0.
	/// </summary>
	public override void Create (Entity owner)
	{
		base.Create (owner);
		if(owner.RpgData.IsLobby || updated)
		{
			// Stays unassigned when the Person entity with attackerId is not found or has no data.
			var attackerViewId = uLink.NetworkViewID.unassigned;
			if (entityManager != null)
			{
				var attacker = entityManager.GetEntity (EntityType.Person, attackerId);
				if (attacker != null && attacker.RpgData != null)
					attackerViewId = attacker.RpgData.ViewID;
			}
			string weaponName = string.Empty;
			int ammoId = 0;
			
			var config = owner.Config;
			if (config != null)
			{
				var desc = config.GetPersonDesc (owner.RpgData.PersonType);
				if (desc != null)
				{
					weaponName = desc.FindWeaponUpgrade  (owner.RpgData.WeaponUpgrade);
					ammoId = owner.RpgData.AmmoId;
				}
			}
			
			var rpgData = new EntityRpgData () { Type = EntityType.Weapon, 
				Name = weaponName, 
				Position = owner.Position, 
				AttackerViewID = attackerViewId,
				AmmoId = ammoId,
				PersonType = owner.RpgData.PersonType, 
				IsLobby = owner.RpgData.IsLobby
				};
			
			var obj = new GameObject (rpgData.Name);
			
			obj.transform.parent = Utils3D.FindTransformByName (owner.Transform, WeaponLinkNode);
			
			this.weapon = obj.AddComponent<EntityLoader> ();
			
			if (this.weapon != null)
			{
				this.weapon.Init (resourceManager, behaviours, pathBuilder, rpgData, ModelType.Complex, null);
				// Subscribed so that every view change re-seats the model; OnViewChanged removes
				// itself once the loader is ready.
				this.weapon.OnViewChanged += OnViewChanged;
			}
		}
	}
	
	/// <summary>
	/// Sets updated so that Create passes its gate even outside the lobby, then tears down and
	/// rebuilds the weapon; with no owner only the flag changes.
	/// </summary>
	public void Refresh ()
	{
		updated = true;
		Entity entity = GetOwner ();
		if (entity != null)
		{
			Dispose ();
			Create (entity);
		}
	}
	
	/// <summary>
	/// On each view change it zeroes the local position and rotation of the loader and its entity,
	/// so the model sits exactly on the hand node. Once the loader is ready it unsubscribes and
	/// runs the setup; FindLinkNodes must come before CreateDamageArea, which needs firePoint.
	/// </summary>
	protected virtual void OnViewChanged (object sender, INetworkManager network)
	{
		var loader = sender as EntityLoader;
		if (loader == null)
			return;
		
		loader.transform.localPosition = Vector3.zero;
		loader.transform.localRotation = Quaternion.identity;
		
		var weapon = loader.Entity;
		if (weapon != null)
		{
			weapon.transform.localPosition = Vector3.zero;
			weapon.transform.localRotation = Quaternion.identity;
		}
		
		if (loader.IsReady ())
		{
			loader.OnViewChanged -= OnViewChanged;
			FindLinkNodes (loader.Entity);
			CreateFx ();
			CreateDamageArea ();
			LoadParts (loader);
		}
	}
	
	/// <summary>
	/// For each weaponFx entry of the owner's description that has an entry in the effect config,
	/// it creates a buffered effect under the owner transform named by that config's Parent,
	/// skipping lobby-only effects outside the lobby. If no parent transform is found nothing is
	/// added and fxAdded stays false, so a later call tries again.
	/// </summary>
	protected virtual void CreateFx ()
	{
		var owner = GetOwner ();
		if (owner != null && !fxAdded)
		{
			if (entityManager != null && owner.RpgData != null)
			{
				PersonsConfig config = entityManager.Config;
				if (config != null)
				{
					var desc = config.GetPersonDesc (owner.RpgData.PersonType);
					if (desc != null)
					{
						for (var i=0; i < desc.weaponFx.Count; i++)
						{
							
							var fxDesc = IFxManager.Instance.Config.Get(desc.weaponFx[i].name);
							if (fxDesc != null)
							{
								if (!owner.RpgData.IsLobby && desc.weaponFx[i].onlyLobby)
									continue;
								
								var parent = Utils3D.FindTransformByName (owner.Transform, fxDesc.Parent);
								if (parent != null)
								{
									var newFx = IFxManager.Instance.Create (new FxDescInstance 
										                                            { 
										Owner = parent, 
										Name = desc.weaponFx[i].name, 
										Time = -1, 
										CastorID = owner.RpgData.ViewID, 
										IsBuffered = true,
										IsLobby = owner.RpgData.IsLobby,
										FxId = fxDesc.Id,
										Attacker = owner,
										Behaviour = fxDesc.Behaviour
									});
									fxList.Add (newFx);
									fxAdded = true;
								}
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Queues weapon parts only when the Person entity with attackerId receives data from the
	/// server or is in the lobby. The handler is removed before it is added so repeated calls never
	/// subscribe twice. Each part's name comes from the weapon upgrade and that part's own upgrade,
	/// and it is attached at part.parent.
	/// </summary>
	private void LoadParts(EntityLoader loader)
	{
		var attacker = this.entityManager.GetEntity (EntityType.Person, attackerId);
		if (attacker != null && attacker.RpgData != null)
		{
			if(attacker.RpgData.UpdateDataFromServer || attacker.RpgData.IsLobby)
			{
				var complexModel = loader.GetModel(ModelType.Complex) as ComplexModel;
				if (complexModel != null)
				{
					complexModel.LoadPartHandler -= OnPartLoaded;
					complexModel.LoadPartHandler += OnPartLoaded;
					var config = attacker.Config;
					if (config != null)
					{	
						var desc = config.GetPersonDesc (attacker.RpgData.PersonType);
						if (desc != null)
						{
							for (var i=0; i < desc.weaponParts.Count; i++)
							{
								var part = desc.weaponParts[i];
								if(part == null)
									continue;
								
								var upgrade = config.GetWeaponPartUpgrade (attacker.RpgData.PersonType, attacker.RpgData.WeaponUpgrade, part.partName);
								
								complexModel.AddPart (new EntityRpgData { Name = part.GetName(attacker.RpgData.WeaponUpgrade, upgrade), 
									Type = EntityType.WeaponPart, 
									PersonType = attacker.RpgData.PersonType, 
									AttackerViewID = attacker.RpgData.ViewID,
									WeaponPartId = part.id, 
									IsLobby = attacker.RpgData.IsLobby}, 
									part.parent);
							}
						}
						// Set once config is present, even when no description or parts are found.
						updated = true;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Keeps the first muzzle found; later part loads do not overwrite it until Dispose resets it.
	/// </summary>
	private void FindLinkNodes (Entity ent)
	{
		if (ent == null)
			return;
		
		if (firePoint == null)
			firePoint = Utils3D.FindTransformByName (ent.transform, FirePointName);
	}
	
	/// <summary>
	/// Each loaded part is searched for the muzzle, so the fire point may sit on a part; the effect
	/// and damage-volume calls do nothing once already done.
	/// </summary>
	private void OnPartLoaded (object sender, EventArgs e)
	{
		var loader = sender as EntityLoader;
		if (loader == null)
			return;
		
		FindLinkNodes (loader.Entity);
		CreateFx ();
		CreateDamageArea ();
	}
	
	public Transform FirePoint
	{
		get
		{
			if (firePoint != null)
				return firePoint;
			
			var owner = GetOwner ();
			if (owner != null)
			{
				return owner.Transform;
			}
			return null;
		}
	}
	#region IUpdatable implementation
	/// <summary>
	/// Always returns true. The damage volume is aimed before targets change, so it follows the
	/// previous frame's LookTarget, and a target released here is only replaced on the next Update.
	/// </summary>
	public override bool Update ()
	{
		UpdateDamageArea ();
		if (mainTarget != null)
		{
			TryReleaseTarget ();
		}
		else
		{
			SearchForTarget ();
		}
		return true;
	}
	#endregion
	
	/// <summary>
	/// The z value is the camera's near clip distance, so ScreenToWorldPoint on this point gives a
	/// point on the near plane.
	/// </summary>
	public Vector3 GetCrosshairPosition ()
	{
		GameObject cameraObj = Utils3D.FindCamera ();
		Vector2 offset = GetOffset ();
		return new Vector3 (Screen.width / 2f + offset.x, Screen.height / 2f + offset.y, cameraObj.camera.nearClipPlane);
	}
	
	/// <summary>
	/// Flame ammo simply fires along the muzzle's forward axis. Otherwise the camera ray through
	/// the crosshair is linecast; on a hit the shot goes from the muzzle to the hit point, jittered
	/// for a Machinegunner, and distance gets that length. The hit is rejected, falling back to the
	/// camera ray direction and clearing isVisibleHack, when it lies over 45 degrees off the muzzle
	/// axis, behind it, or nearer than MIN_TARGET_DISTANCE. A hit 20 units away and 30 degrees off
	/// is kept with distance 20.
	/// </summary>
	public virtual Vector3 ComputeDirection (ref bool isVisibleHack, ref float distance, AmmoType ammo)
	{
		var inGameCrosshair = GetCrosshairPosition ();		
		var cameraObj = Utils3D.FindCamera ();
		
		if (weapon != null)
		{
			var weaponEt = weapon.Entity;
			
			if (weaponEt != null && weaponEt.Transform != null)
			{
				
				Vector3 direction = FirePoint.forward;
				if (ammo == AmmoType.Flame)
					return direction;

				var mask = LayerUtils.GroundMask () | 1 << LayerMask.NameToLayer ("Contender");
				RaycastHit hitInfo;
				Vector3 offset;
				
				var ray = cameraObj.camera.ScreenPointToRay (inGameCrosshair);
				// Cast a 'line' into the scene to determine whether it has hit anything or not.
				if (Physics.Linecast (ray.origin, ray.origin + RAYCAST_DISTANCE * ray.direction, out hitInfo, mask))
				{
					// In case there has been a hit, calculate its distance from the weapon.
					offset = hitInfo.point - FirePoint.position;
					offset = GetPrecision () * offset;
					var dstAngle = Vector3.Angle (offset, direction);
					// HACK fix strange rays
					distance = offset.magnitude;
					offset.Normalize ();
					var dot = Vector3.Dot (direction, offset);
					if (dstAngle > 45 || dot < 0 || distance < MIN_TARGET_DISTANCE)
					{
						offset = ray.direction;
						isVisibleHack = false;
					}
				}
				else
				{
					// With no hit, distance is left as passed in.
					offset = ray.direction;
				}
				return offset;
			}
		}
		
		// HACK
		return Vector3.forward;
	}
	
	/// <summary>
	/// Camera ray through the crosshair; without a camera it returns a ray from the world origin
	/// along +Z.
	/// </summary>
	public virtual Ray ComputeDirection ()
	{
		var cameraObj = Utils3D.FindCamera ();
		if (cameraObj != null && cameraObj.camera != null)
		{
			return cameraObj.camera.ScreenPointToRay (GetCrosshairPosition ());
		}
		return new Ray (Vector3.zero, Vector3.forward);
	}

	/// <summary>
	/// A Machinegunner gets an independent random angle in [-0.5, 0.5] degrees on each axis; every
	/// other type and a missing owner get no rotation.
	/// </summary>
	private Quaternion GetPrecision ()
	{
		if (owner != null)
		{
			switch(owner.RpgData.PersonType)
			{
			case Assets.Scripts.CommonServerData.Entries.PersonType.Machinegunner: return Quaternion.Euler(UnityEngine.Random.Range(-PRECISION, PRECISION),  UnityEngine.Random.Range(-PRECISION, PRECISION),  UnityEngine.Random.Range(-PRECISION, PRECISION));
			default: return Quaternion.identity;
			}
		}
		return Quaternion.identity;
	}
	
	/// <summary>
	/// The weapon is unparented before disposal. Resetting fxAdded lets CreateFx run again after
	/// Refresh rebuilds the weapon.
	/// </summary>
	public override void Dispose ()
	{
		firePoint = null;
		if (weapon != null)
		{
			weapon.transform.parent = null;
			weapon.Dispose ();
		}
		weapon = null;
		for(var i = 0; i < fxList.Count; i++)
		{
			var fx = fxList [i];
			if (fx == null)
				continue;
			IFxManager.Instance.Destroy(fx);
		}		
		fxList.Clear ();
		fxAdded = false;
		base.Dispose ();
	}
	
	/// <summary>
	/// Moves a small debug sphere, created on first use, to the point where the crosshair linecast
	/// hits ground or a contender.
	/// </summary>
	protected void DebugTargetPosition()
	{
		var inGameCrosshair = GetCrosshairPosition ();		
		var cameraObj = Utils3D.FindCamera ();
		
		if (cameraObj != null && cameraObj.camera != null && FirePoint != null)
		{	
			RaycastHit hitInfo;
			var mask = LayerUtils.GroundMask () | 1 << LayerMask.NameToLayer ("Contender");
			var ray = cameraObj.camera.ScreenPointToRay (inGameCrosshair);
			// Cast a 'line' into the scene to determine whether it has hit anything or not.
			if (Physics.Linecast (ray.origin, RAYCAST_DISTANCE * ray.direction, out hitInfo, mask))
			{
				if (debug == null)
				{
					this.debug = GameObject.CreatePrimitive (PrimitiveType.Sphere);
					debug.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
				}
				
				debug.transform.position = hitInfo.point;
				
				(hitInfo.point - FirePoint.position).Normalize ();
			}
		}
	}
	
	/// <summary>
	/// lastPosition is not used; the result is the crosshair offset divided by ScreenCoef, e.g. (0,
	/// -80) with ScreenCoef 2 gives (0, -40). Without config or with ScreenCoef 0 it returns zero
	/// instead of dividing.
	/// </summary>
	public virtual Vector2 ComputeCrosshairPosition (Vector2 lastPosition)
	{
		if(DEBUG)
		{
			DebugTargetPosition ();
		}

		if (config == null || config.ScreenCoef == 0f)
			return Vector2.zero;
		
		Vector2 offset = GetOffset ();
		
		return new Vector2 (offset.x / config.ScreenCoef, offset.y / config.ScreenCoef);
	}
	
	/// <summary>
	/// Only in DEBUG: shades the aim box, draws a line from the muzzle to the crosshair hit, and
	/// shades the screen rectangle of each contender inside the camera frustum. The rectangles are
	/// normalized because GL.LoadOrtho maps the screen to 0..1.
	/// </summary>
	public override void Render ()
	{
		if (DEBUG)
		{
			var owner = GetOwner ();
			if (owner != null)
			{
				var material = Utils3D.CreateMaterial ();
				if (material != null)
					material.SetPass (0);
				
				var cameraObj = Utils3D.FindCamera ();
				GL.PushMatrix ();
				Rect normalized = Normalize (Bounds ());
				GL.LoadOrtho ();
				GL.Begin (GL.QUADS);
				GL.Color (new Vector4 (0f, 0f, 0.5f, 0.2f));
				GL.Vertex3 (normalized.min.x, normalized.min.y, 0f);
				GL.Vertex3 (normalized.min.x, normalized.max.y, 0f);
				GL.Vertex3 (normalized.max.x, normalized.min.y, 0f);
				GL.Vertex3 (normalized.max.x, normalized.min.y, 0f);
				GL.Vertex3 (normalized.min.x, normalized.max.y, 0f);
				GL.Vertex3 (normalized.max.x, normalized.max.y, 0f);
				GL.End ();
				GL.PopMatrix ();
				
				GL.PushMatrix ();
				var inGameCrosshair = GetCrosshairPosition ();	
				if (cameraObj != null && cameraObj.camera != null && FirePoint != null)
				{	
					RaycastHit hitInfo;
					var mask = LayerUtils.GroundMask () | 1 << LayerMask.NameToLayer ("Contender");
					var ray = cameraObj.camera.ScreenPointToRay (inGameCrosshair);
					// Cast a 'line' into the scene to determine whether it has hit anything or not.
					if (Physics.Linecast (ray.origin, RAYCAST_DISTANCE * ray.direction, out hitInfo, mask))
					{
						
						GL.Begin (GL.LINES);
						GL.Color (Color.blue);
						GL.Vertex (FirePoint.position);
						GL.Vertex (hitInfo.point);
						GL.End ();
					}
				}
				GL.PopMatrix ();
				
				GL.PushMatrix ();
				GL.LoadOrtho ();
				if (cameraObj != null && cameraObj.camera != null)
				{
					List<GameObject> contenders = INetworkManager.Instance.SharedData.GetContenders ();
					for (int i = 0; i < contenders.Count; i++)
					{
						var contender = contenders [i];
						if (contender == null || contender.collider == null)
							continue;
						if (GeometryUtility.TestPlanesAABB (GeometryUtility.CalculateFrustumPlanes (cameraObj.camera), contender.collider.bounds))
						{
							var data = contender.GetComponent<PersonDataReceiver> ();
							Rect hitRect = Normalize (BoundsToScreenRect (contender.collider.bounds, cameraObj.camera));
							GL.Begin (GL.QUADS);
							GL.Color (new Vector4 (0.2f, 0f, 0f, 0.2f));
							GL.Vertex3 (hitRect.min.x, hitRect.min.y, 0f);
							GL.Vertex3 (hitRect.min.x, hitRect.max.y, 0f);
							GL.Vertex3 (hitRect.max.x, hitRect.min.y, 0f);
							GL.Vertex3 (hitRect.max.x, hitRect.min.y, 0f);
							GL.Vertex3 (hitRect.min.x, hitRect.max.y, 0f);
							GL.Vertex3 (hitRect.max.x, hitRect.max.y, 0f);
							GL.End ();
						}
					}
				}
				GL.PopMatrix ();
			}
		}
	}
	
	/// <summary>
	/// Pixel rectangle centred on the crosshair point, 2 * 40 * ScreenCoef on each side. On
	/// 1920x1080 with ScreenCoef 1 and offset (0, -80) it is x 920, y 420, 80 by 80. Without config
	/// it is an empty rectangle.
	/// </summary>
	protected virtual Rect Bounds ()
	{
		if (config == null)
			return Rect.MinMaxRect (0, 0, 0, 0);
		Vector2 offset = GetOffset ();
		// HACK
		float width = CROSSHAIR_SIZE_X * config.ScreenCoef;
		float height = CROSSHAIR_SIZE_Y * config.ScreenCoef;

		var x_rect = Screen.width / 2f - width + offset.x;
		var y_rect = Screen.height / 2f - height + offset.y;
		var width_rect = width * 2;
		var height_rect = height * 2;

		return new Rect(x_rect, y_rect, width_rect, height_rect);
	}
	
	/// <summary>
	/// Divides by screen size to give the 0..1 coordinates that GL.LoadOrtho uses.
	/// </summary>
	protected Rect Normalize (Rect rect)
	{
		var xnorm = rect.x / Screen.width;
		var ynorm = rect.y / Screen.height;
		var wnorm = rect.width / Screen.width;
		var hnorm = rect.height / Screen.height;
		return new Rect (xnorm, ynorm, wnorm, hnorm);
	}
	
	/// <summary>
	/// Projects only the min and max corners of the box and builds a rectangle from the smaller
	/// coordinates and the absolute differences. Corners at (100, 200) and (60, 260) give x 60, y
	/// 200, 40 by 60.
	/// </summary>
	public Rect BoundsToScreenRect (Bounds bounds, Camera camera)
	{
		Vector3 point3d = camera.WorldToScreenPoint (bounds.min);
		Vector3 point3d2 = camera.WorldToScreenPoint (bounds.max);
		float x = ((point3d.x < point3d2.x) ? point3d.x : point3d2.x);
		float y = ((point3d.y < point3d2.y) ? point3d.y : point3d2.y);
		
		return new Rect (x, y, Mathf.Abs (point3d2.x - point3d.x), Mathf.Abs (point3d2.y - point3d.y));
	}
	
	/// <summary>
	/// Clears the ground flag, then looks for a contender that is alive, inside the camera frustum,
	/// on another team (or any team if the hero's TeamID is 0 or less), has a hit point for this
	/// owner and overlaps the aim box on screen. The loop does not stop at the first match, so the
	/// last qualifying contender in the list becomes the target.
	/// </summary>
	protected void SearchForTarget()
	{
		groundTargetPoint = false;
		if (entityManager != null && entityManager.Hero != null)
		{
			var cameraObj = Utils3D.FindCamera ();
			var hero = entityManager.Hero;
			if (hero.RpgData != null && !hero.RpgData.IsDead && cameraObj != null && cameraObj.camera != null && FirePoint != null)
			{
				var contenders = INetworkManager.Instance.SharedData.GetContenders ();
				if (contenders.Count > 0)
				{
					var origin = cameraObj.camera.ScreenToWorldPoint (GetCrosshairPosition ());
					for (var i = 0; i < contenders.Count; i++)
					{
						var contender = contenders [i];
						if (contender == null || contender.collider == null)
							continue;
						
						if (GeometryUtility.TestPlanesAABB (GeometryUtility.CalculateFrustumPlanes (cameraObj.camera), contender.collider.bounds))
						{
							var data = contender.GetComponent<PersonDataReceiver> ();
							if (data != null && !data.IsDead)
							{
								if (data.TeamID != hero.RpgData.TeamID || hero.RpgData.TeamID <= 0)
								{
									if (data.GetHitPoint (owner) != null)
									{
										Rect weaponBounds = Bounds ();
										Rect hitRect = BoundsToScreenRect (contender.collider.bounds, cameraObj.camera);
										if (hitRect.Overlaps (weaponBounds))
										{
											Vector3 targetDir = data.GetHitPoint(owner).position - origin;
											targetDir.Normalize ();
											
											RaycastHit hitInfo;
											var mask = LayerUtils.GroundMask () | 1 << LayerMask.NameToLayer ("Contender");
											// Only a hit whose transform is the contender's own
											// transform counts, so anything in front of it blocks
											// the lock.
											if (Physics.Raycast (new Ray (origin, targetDir), out hitInfo, MAX_TARGET_DISTANCE, mask))
											{
												if (hitInfo.transform == contender.transform)
												{
													RaycastHit hitInfo2;
													Vector3 offset = origin - data.GetHitPoint(owner).position;
													float dist = offset.magnitude;
													offset.Normalize();
													Debug.DrawLine(data.GetHitPoint(owner).position, data.GetHitPoint(owner).position + dist * offset, Color.cyan, 0.5f);
													var mask2 = LayerUtils.GroundMask () ;
													// The ray back from the hit point tests ground
													// layers only, so other contenders between do not
													// block it.
													if(!Physics.Raycast(new Ray(data.GetHitPoint(owner).position, offset), out hitInfo2, dist, mask2))
														SetTarget (contender.transform);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		
		// if there is still no target then try check for ground target
		if (mainTarget == null && entityManager != null && entityManager.Hero != null)
		{
			// Ray from the camera position through the near-plane crosshair point; a ground hit
			// within MAX_TARGET_DISTANCE becomes the ground target.
			var cameraObj = Utils3D.FindCamera ();
			var hero = entityManager.Hero;
			if (hero.RpgData != null && !hero.RpgData.IsDead && cameraObj != null && cameraObj.camera != null)
			{
				Vector3 origin = cameraObj.camera.ScreenToWorldPoint (GetCrosshairPosition ());
				Vector3 dir = origin - cameraObj.transform.position;
				dir.Normalize();
				Ray vector = new Ray(cameraObj.transform.position, dir);
				RaycastHit hit;
				var mask = LayerUtils.GroundMask ();
				if (Physics.Raycast (vector, out hit, MAX_TARGET_DISTANCE, mask))
				{
					groundTargetPoint = true;
					groundTarget = hit.point;
				}
			}
		}
	}

	protected virtual bool IsAutomatic
	{
		get { return false; }
	}

	/// <summary>
	/// A target without a PersonDataReceiver is ignored and the current target kept. lookTarget may
	/// be null if GetHitPoint returns none, and then TryReleaseTarget skips all its checks.
	/// </summary>
	protected virtual void SetTarget (Transform target) 
	{
		if (target == null)
			return;
		
		personData = target.GetComponent<PersonDataReceiver> ();
		
		if (personData == null)
			return;

        mainTarget = target;
		lookTarget = personData.GetHitPoint (owner);
		
		
		if (DEBUG)
		{
			if (debug == null)
			{
				this.debug = GameObject.CreatePrimitive (PrimitiveType.Sphere);
				debug.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
			}
			if (lookTarget != null)
				debug.transform.position = lookTarget.position;
		}
		
		if (DEBUG && logger != null)
		{
			logger.Send ("Set target");
		}
	}
	
	/// <summary>
	/// Returns true when the target was dropped. Checks run in order: hero dead, target outside the
	/// camera frustum, its screen rectangle off the aim box, line of sight every CHECK_TARGET_TIME
	/// seconds, then target dead. With no lookTarget, collider or camera it returns false and keeps
	/// the target.
	/// </summary>
	protected bool TryReleaseTarget () 
	{
		var cameraObj = Utils3D.FindCamera ();
		// HACK sometimes we have no main target
		if (mainTarget != null && lookTarget != null && mainTarget.collider != null && cameraObj != null)
		{
			if (entityManager != null && entityManager.Hero != null && entityManager.Hero.RpgData != null)
			{
				var hero = entityManager.Hero;
				if (hero.RpgData.IsDead)
				{
					ReleaseTarget ();
					return true;
				}
			}
			if (!GeometryUtility.TestPlanesAABB (GeometryUtility.CalculateFrustumPlanes (cameraObj.camera), mainTarget.collider.bounds))
			{
				if (DEBUG && logger != null)
				{
					logger.Send ("Target is out of camera frustum");
				}
				ReleaseTarget ();
				return true;
			}
			if (lookTarget != null)
			{
				Rect weaponBounds = Bounds ();
				Rect hitRect = BoundsToScreenRect (mainTarget.collider.bounds, cameraObj.camera);
				if (!hitRect.Overlaps (weaponBounds))
				{
					if (DEBUG && logger != null)
					{
						logger.Send ("Target is out of the bounds");
					}
					ReleaseTarget ();
					return true;
				}
				if (Time.time - checkTargetTime > CHECK_TARGET_TIME)
				{
					Vector3 origin = cameraObj.camera.ScreenToWorldPoint (GetCrosshairPosition ());
					Vector3 targetDir = lookTarget.position - origin;
					float dist = targetDir.magnitude;
					targetDir.Normalize ();
					Debug.DrawLine(origin, (origin + dist * targetDir), Color.yellow, 0.5f);
					RaycastHit hitInfo;
					var mask = LayerUtils.GroundMask () | 1 << LayerMask.NameToLayer ("Contender");
					// The first ray stops at the hit point's distance: hitting anything other than
					// mainTarget drops the target, and hitting nothing falls through to a longer
					// ray that must hit something.
					if (Physics.Raycast (new Ray (origin, targetDir), out hitInfo, dist, mask))
					{
						if (hitInfo.transform != mainTarget)
						{
							if (DEBUG && logger != null)
							{
								logger.Send ("Target isn't reachable");
							}
							ReleaseTarget ();
							return true;
						}
					}
					else if (!Physics.Raycast (new Ray (origin, targetDir), out hitInfo, MAX_TARGET_DISTANCE, mask))
					{
						if (DEBUG && logger != null)
						{
							logger.Send ("Ray goes to nowhere");
						}
						ReleaseTarget ();
						return true;
					}
					// Updated only when the check passes, so a newly locked target is checked
					// again at once.
					checkTargetTime = Time.time;
				}
			}
			
			if (debug != null && lookTarget != null)
			{
				debug.transform.position = lookTarget.position;
			}
			
			if (mainTarget != null && personData != null && personData.IsDead)
			{
				if (DEBUG && logger != null)
				{
					logger.Send ("Target is dead");
				}
				ReleaseTarget ();
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Clears the three target fields together; the ground target is left untouched.
	/// </summary>
	protected virtual void ReleaseTarget ()
	{
		mainTarget = null;
		lookTarget = null;
		personData = null;
		if (DEBUG && logger != null)
		{
			logger.Send ("Release target");
		}
	}
	
	#region IHuman implementation
	
	/// <summary>
	/// Meaningful only while IsGroundTargeted is true.
	/// </summary>
	public virtual Vector3 GroundTarget
	{
		get
		{
			return groundTarget;
		}
	}

	public virtual bool IsGroundTargeted
	{
		get
		{
			return groundTargetPoint;
		}
	}

	public virtual Transform MainTarget
	{
		get
		{
			return mainTarget;
		}
	}

	public virtual Transform LookTarget
	{
		get
		{
			return lookTarget;
		}
	}
	#endregion
}
