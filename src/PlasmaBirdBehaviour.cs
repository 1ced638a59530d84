/*
 * Controls a plasma bird projectile in three stages. In None it sits on the attacker's turret fire
 * point, copying its position and facing; Attack records the target's CamLookPos child and the
 * start position, stores the target view ID in RpgData and switches to Fly. In Fly it homes on
 * that point, turning toward it, and finishes on arrival or when the point is lost. Finishing
 * reports a hit, asks the ammo manager to destroy the bird and removes the trail effect.
 */
using UnityEngine;

class PlasmaBirdBehaviour : IBehaviour
{
	protected enum Stage
	{
		None,
		Fly,
		Explode
	}

	protected const float DAMAGE_RADIUS = 0.2f;
	const float APPROACH_SPEED = 15f;
	const float ROTATE_SPEED = 20f;
	Entity attacker = null;
	Transform targetLook =  null;
	FxManager fxManager = null;
	ILogger logger = null;
	Stage state = Stage.None;
    Vector3 startPosition;
	/// <summary>
	/// isTrailCreated keeps the trail to one instance though both Restart and Attack try to create
	/// it.
	/// </summary>
	bool isTrailCreated = false;
	BaseFxBehaviour trail;
	Vector3 direction;
	bool sendHit = false;
	EntityManager entityManager;
    TurretBehaviour turret;

	public PlasmaBirdBehaviour(Entity attacker, FxManager fxManager, ILogger logger, EntityManager entityManager)
    {
        this.attacker = attacker;
        this.fxManager = fxManager;
		this.logger = logger;
		this.entityManager = entityManager;
    }

	public override BehaviourType Type
	{
		get { return BehaviourType.PlasmaBird; }
	}

   void CreateTrail()
   {
       if (!isTrailCreated && fxManager != null && fxManager.Config != null)
       {
           FxDesc descTrail = fxManager.Config.Get("eff_plasmer_instal_bird_fly");
           if (descTrail != null)
           {
               // The trail attaches to the owner's child named in the effect description; without
               // that child no trail is made and a later call tries again.
               Transform parent = Utils3D.FindTransformByName(owner.Transform, descTrail.Parent);
               if (parent != null)
               {
                   trail = fxManager.Create(new FxDescInstance()
                   {
                       Owner = parent,
                       Name = "eff_plasmer_instal_bird_fly",
                       Time = descTrail.Time,
					   FxId = descTrail.Id,
					   CastorID = owner.RpgData.ViewID
                   });
                   isTrailCreated = true;
               }
           }
       }
   }

	public override void Create (Entity owner) {
		base.Create (owner);

		if (logger != null)
		{
			logger.Send("PlasmaBirdBehaviour.Create: id = " + owner.RpgData.Id);
		}

		state = Stage.None; 
	}
	
	public override void Restart(Entity owner)
	{
		base.Restart (owner);
		
		CreateTrail();
	}
		
	public void Attack(Transform target, uLink.NetworkViewID viewID)
	{
		if (target != null)
		{
            CreateTrail();
			
			var pos = target.position;
			
			// If the target has no CamLookPos child, targetLook is null and the next Fly update
			// finishes the bird.
			targetLook = Utils3D.FindTransformByName(target.transform, "CamLookPos");
			
			startPosition = owner.Position;
			
			owner.RpgData.TargetViewID = viewID;
		}

		state = Stage.Fly;
	}

	public override bool Update() {
		var entity = GetOwner();
		if (entity == null) 
		{
			return false;
		}

		if (state == Stage.Fly)
		{
            if (targetLook == null)
            {
                OnFinish();
                return false;
            }
			
			var target = targetLook.position;
			
			direction = target - owner.Position;
			
			// Arrival is within about 0.22 units (squared 0.05); each frame moves 15 units per
			// second toward the point and slerps by 20 times the frame time, so at 60 fps the
			// facing covers a third of the remaining angle.
			if (direction.sqrMagnitude > 0.05f)
		    {
				direction.Normalize();
				owner.Position += Time.deltaTime * APPROACH_SPEED * direction;
				
				owner.Rotation = Quaternion.Slerp(owner.Rotation, Quaternion.LookRotation(direction), Time.deltaTime * ROTATE_SPEED);
			}
			else
			{
			    OnFinish();
				return false;
			}
		}
		else if (state == Stage.Explode)
		{
			OnFinish();
			return false;
		}
		else if (attacker != null)
		{
			if (turret == null)
			{
				// The turret behaviour is looked up on the attacker once and cached.
				turret = attacker.FindBehaviour(BehaviourType.Turret) as TurretBehaviour;
			}

			if (turret != null && turret.FirePoint != null)
			{
				owner.Rotation = Quaternion.LookRotation(turret.FirePoint.forward);
				owner.Position = turret.FirePoint.position;
			}
		}

		return true;
	}

	void CreateExplosion(Vector3 position)
	{
		if (fxManager != null)
		{
			FxDesc exp = fxManager.Config.Get("eff_plasmer_instal_explosion");
			if (exp != null)
			{
				var upgrade = owner.RpgData.AmmoRank;
				
				fxManager.Create(new FxDescInstance() { 
					Position = position, 
					Name = "eff_plasmer_instal_explosion", 
					Time = exp.Time,
					FxId = exp.Id,
					UpgradeId = upgrade
				});
			}
		}
	}

	void Raycast()
	{
		var entity = GetOwner();
		if (entity == null)
		{
			return;
		}

		int mask = LayerUtils.GroundMask() | (1 << LayerMask.NameToLayer("Contender"));

		var diff = entity.Position - startPosition;

		float dist = diff.magnitude;

		RaycastHit hit;
		
		// Sweeps a DAMAGE_RADIUS capsule from the start position over the travelled distance
		// against ground and contenders; any hit switches to Explode, and a hit with a network
		// view also calls SendHit.
		if (Physics.CapsuleCast(startPosition, entity.Position, DAMAGE_RADIUS, entity.Direction, out hit, dist, mask))
		{
			var view = hit.transform.GetComponent<uLink.NetworkView>();
			
			
			if (view != null)
			{
				SendHit(view.viewID);
				
				state = Stage.Explode;
			}
			else
			{
				state = Stage.Explode;
			}
		}
	}

	void OnFinish()
	{
		// destroy
		if (owner != null && owner.RpgData != null)
		{
			// Each finish calls SendHit with an unassigned view ID; SendHit itself sends at most
			// once.
			SendHit(uLink.NetworkViewID.unassigned);

			if (logger != null)
			{
				logger.Send("PlasmaBirdBehaviour.DestroyBird: id = " + owner.RpgData.Id);
			}
			IAmmoManager.Instance.DestroyBird(owner.RpgData.Id);
		}

		if (trail != null && fxManager != null)
		{
			fxManager.Destroy(trail);
		}
	}

	void SendHit(uLink.NetworkViewID viewId)
	{
		if (!sendHit)
		{
			var cl = INetworkManager.Instance.Client;
			// The report goes out only when the turret entity named by AttackerId is found,
			// carrying that turret's attacker view ID and the bird's position; sendHit is set
			// either way, so it is not retried.
			var turret = entityManager.GetEntity(EntityType.Turret, owner.RpgData.AttackerId);
			if (turret != null)
			{
				cl.SendHitPlasmaBird(owner.RpgData.Id, turret.RpgData.AttackerViewID, owner.Position);

				sendHit = true;
			}
		}

		sendHit = true;
	}
}
