/*
 * Specializes the bullet behaviour for rockets with a fixed speed of 40 and area damage. Create
 * stores the weapon's fire point and aim direction; Raycast sweeps the flight so far and, on a
 * networked object or on ground along the stored aim ray, switches to Explode and marks the hit.
 * OnFinish spawns the explosion at the last position, finds networked colliders inside the
 * attacker's damage area and sends each living person an explosion RPC to the server before
 * marking the target hit.
 */
using UnityEngine;
using uLink;
using System;

class RocketBehaviour : BulletBehaviour
{
	const float RocketSpeed = 40f;
	protected const float DAMAGE_RADIUS = 0.2f;
	protected const bool DEBUG = false;

	protected GameObject debug;
	protected Vector3 currPos;
    private Vector3 cameraPos;
    private Vector3 cameraDir;
	/// <summary>
	/// hitObject is set only by Raycast hits and gates the explosion vibration.
	/// </summary>
	private bool hitObject = false;

	public RocketBehaviour(EntityManager entityManager, Entity attacker, FxManager fxManager,AppConfig appConfig) :
		base(entityManager, attacker, fxManager, appConfig)
	{
	}

	public override void Create(Entity owner) {
		base.Create(owner);

		var cam = Utils3D.FindCamera();
		// The fire point and aim are sampled only when a camera exists; otherwise both keep their
		// zero defaults.
		if (cam != null) { 
            var wp = attacker.GetWeapon();
            cameraPos = wp.FirePoint.position;             
            bool penetration = false;
            float range = 0;
            cameraDir = wp.ComputeDirection(ref penetration, ref range, AmmoType.Rocket);
		}
	}

	
	protected override void OnFinish()
	{
		var entity = GetOwner();
		if (entity == null || attacker == null || attacker.RpgData == null) 
		{
			return;
		}

		CreateExplosion(currPos);
		
		int mask = LayerUtils.GroundMask() | (1 << LayerMask.NameToLayer("Contender"));
		
		// Each reported distance runs from the network view's transform to the explosion point,
		// not from the collider's surface.
		var colliders = Physics.OverlapSphere(currPos, attacker.RpgData.DamageArea, mask);
		
		foreach (var collider in colliders)
		{
			if (collider == null)
				continue;
			
			var view = collider.GetComponent<uLink.NetworkView>();
			if (view != null)
			{
				var diff = view.transform.position - currPos;
				
				OnHitByExplosion(view, currPos, diff.magnitude);
			}
		}

		// hitTarget is set after the loop because OnHitByExplosion returns early once it is true.
		hitTarget = true;

		base.OnFinish();
	}

	private void OnHitByExplosion(uLink.NetworkView view, Vector3 center, float distance)
	{
		if (hitTarget)
		{
			return;
		}

		var entity = GetOwner();
		if (entity == null) 
		{
			return;
		}

		if (view != null)
		{
			var person = view.GetComponent<PersonDataReceiver>();
			if (person != null && !person.IsDead)
			{
                // Blood is shown for enemies, and for anyone when either team ID is zero or below.
                if (attacker.RpgData.TeamID != person.TeamID || person.TeamID <= 0 || attacker.RpgData.TeamID <= 0)
				    CreateBloodFx(view);

				ILogger.Instance.Send("Send OnHitTarget: ammoType = " + AmmoType + ", distance = " + distance + ", elapsed = 0, victims num = 1");
				
				// Remaining game time in whole milliseconds, sent with a signature computed from
				// it; 12.3456 s gives 12345.
				int signTime = (int) (attacker.RpgData.RemainingGameTimeSec * 1000f);
				
				view.RPC("OnHitByExplosion", uLink.RPCMode.Server, new object[] { 
					entity.Direction,
					AmmoType,
					center,
					attacker.RpgData.ViewID,
					distance,
                    attacker.Position,
					person.transform.position,
					signTime,
					Utils.ComputeShotSignature(signTime)
				});
			}
		}
	}

	protected override AmmoType AmmoType
	{
		get { return AmmoType.Rocket; }
	}

	protected override void CreateHole(Vector3 position, Vector3 normal, Transform surface)
	{
		FxDesc hole = fxManager.Config.Get("eff_rocketlauncher_dirtexpl");
		if (hole != null)
		{
			string soundObjName = Utils3D.GetSoundObjName(surface);
			
			fxManager.Create(new FxDescInstance() { 
				Name = "eff_rocketlauncher_dirtexpl", 
				Time = hole.Time, 
				Position = position, 
				Normal = normal,
				FxId = hole.Id,
				SoundObj = soundObjName
			});
		}
	}

	protected virtual void CreateExplosion(Vector3 position)
	{
		if (fxManager != null && fxManager.Config != null)
		{
			FxDesc exp = fxManager.Config.Get("eff_rocketlauncher_explod_01");
			if (exp != null)
			{
				fxManager.Create(new FxDescInstance() { 
					Name = "eff_rocketlauncher_explod_01", 
					Time = exp.Time, 
					Position = position, 
					FxId = exp.Id
				});
			}
		}

		if (hitObject)
		{
			VibrationManager.Instance.Play(VibrationManager.Gameplay.Explosion);
		}
        
	}

	protected override float GetSpeed()
	{
		return RocketSpeed;
	}

    protected override float GetScale()
    {
        return 1f;
    }

	protected override void Raycast()
	{
		var entity = GetOwner();
		if (entity == null) 
		{
			return;
		}

		if (debug != null)
		{
			debug.transform.position = entity.Position;
		}

		int mask = LayerUtils.GroundMask() | (1 << LayerMask.NameToLayer("Contender"));

		currPos = entity.Position;
		
		var diff = currPos - startPosition;

		float dist = diff.magnitude;

		Debug.DrawRay(startPosition, entity.Direction * dist, Color.red, 3f);

        RaycastHit hit;
		// The capsule runs from startPosition one unit along the flight direction and is swept by
		// the distance travelled so far, so each call retests the whole path from the start.
		if (Physics.CapsuleCast(startPosition, startPosition+entity.Direction, DAMAGE_RADIUS, entity.Direction, out hit, dist, mask))
		{
			var view = hit.transform.GetComponent<uLink.NetworkView>();

			if (view != null)
			{
				state = Stage.Explode;
				hitObject = true;
			}
			else
			{
                Debug.DrawRay(cameraPos, cameraDir * 10000f, Color.yellow, 3f);
                RaycastHit camHit;                
                // When the capsule hits something without a network view, a ground ray along the
                // stored aim supplies the impact point and a hole; if that ray misses, flight
                // continues.
                if (Physics.Raycast(new Ray(cameraPos, cameraDir), out camHit, dist, LayerUtils.GroundMask()))
                {
                    currPos = camHit.point;
				    CreateHole(currPos, camHit.normal, camHit.transform);

				    state = Stage.Explode;
				    hitObject = true;
                }
			}
		}
	}

	public override void Dispose()
	{
		if (debug != null)
		{
			UnityEngine.Object.Destroy(debug);
			debug = null;
		}

		base.Dispose ();
	}

	protected override void ApplyUpgrade()
	{
		if (owner != null && animator != null)
		{
			// Maps AmmoRank onto 0..1 in quarters, capped at rank 4; rank 2 gives 0.5.
			float upgrade = Mathf.Min(1.0f, owner.RpgData.AmmoRank / 4f);
		
			animator.SetFloat("upgrade", upgrade);
		}
	}
}
