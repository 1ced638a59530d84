/*
 * Drives a planted mine from fall to landing. Each Update waits until the mine touches ground
 * after a delay set by the attacker's class, reparents it to the platform or scene root, sends one
 * spawn message to the server and sets the Grounded animator flag. Once the animator reaches its
 * loop state, a ground effect is placed once and destroyed AREA_FX_TIME seconds later. While the
 * mine sits on a Platform-layer parent, that effect is kept snapped to the ground under it. The
 * attacker's person type picks both the landing delay and the effect name.
 */
using UnityEngine;
using Assets.Scripts.CommonServerData.Entries;

class MineBirdBehaviour : IBehaviour
{
	const string MACHINEGUNNER_FX_NAME = "eff_firetarget";
	const string SNIPER_FX_NAME = "eff_shoker_target";
	private const float AREA_FX_TIME = 2f;

	/// <summary>
	/// isGrounded is set on landing and cleared on reaching the loop state, so the two branches of
	/// PlayAnimation alternate; spawnBird and playAreaFx keep the spawn message and effect creation
	/// to one time each.
	/// </summary>
	bool isGrounded = false;
	bool spawnBird = false;
	bool playAreaFx = true;
	Entity attacker;
	FxManager fxManager;
	float fxAreaTime = 0f;
	bool fxDestroyed = false;
	float plantTime = 0f;
	BaseFxBehaviour fx;

	public MineBirdBehaviour(Entity attacker, FxManager fxManager)
	{
		this.attacker = attacker;
		this.fxManager = fxManager;
	}
	
	public override BehaviourType Type
	{
		get { return BehaviourType.MineBird; }
	}
	
	private void CreateAreaFx(Vector3 position)
	{
		FxDesc desc = fxManager.Config.Get(GetFxName());
		if (desc != null) {
			// Takes the lower of the terrain height and the attacker's height, then lifts the
			// point 0.05 so the 1-unit downward ray starts just above ground; the effect is
			// created only if that ray hits ground.
			var h = attacker != null ? Mathf.Min(Utils3D.GetHeight(position), attacker.Position.y) : Utils3D.GetHeight(position);
			position = new Vector3(position.x, h + 0.05f, position.z);
			RaycastHit hit;
			if (Physics.Raycast(new Ray(position, Vector3.down), out hit, 1f, LayerUtils.GroundMask())) {
				var inst = new FxDescInstance() { 
                    Name = desc.Name,
					Time = -1f, 
					Position = position, 
					Normal = hit.normal,
					Behaviour = FxBehaviour.FireTarget,
                    FxId = desc.Id
				};
				if (attacker != null) {
					inst.BirdDamageArea = attacker.RpgData.BirdDamageArea;
				}
				fx = fxManager.Create(inst);
			}
		}
	}
	
	public override void Create(Entity owner)
	{
		base.Create(owner);

		// The plant time is what GetDelay is measured against in PlayAnimation.
		plantTime = Time.time;
    }

	private float GetDelay()
	{
		if (attacker == null || attacker.RpgData == null)
		{
			return 0f;
		}

		switch (attacker.RpgData.PersonType)
		{
			case PersonType.Machinegunner:
				{
					return 0.7f;
				}
			case PersonType.Sniper:
				{
					return 0f;
				}
		}

		return 0f;
	}

	private string GetFxName()
	{
		if (attacker == null || attacker.RpgData == null) 
		{
			return MACHINEGUNNER_FX_NAME;
		}
		
		switch (attacker.RpgData.PersonType) 
		{
			case PersonType.Machinegunner:
			{
				return MACHINEGUNNER_FX_NAME;								
			}	
			case PersonType.Sniper:
			{
				return SNIPER_FX_NAME;								
			}
		}
		
		return MACHINEGUNNER_FX_NAME;
	}

	private void PlayAnimation()
	{
		var entity = GetOwner();
		if (entity == null)
		{
			return;
		}

		var anim = entity.Animator;
		if (anim == null)
		{
			return;
		}

		if (!isGrounded)
		{
			var info = anim.GetCurrentAnimatorStateInfo(0);
			// Example: a machine-gunner mine planted at time 10 can land no earlier than 10.7, and
			// only once a 0.2-radius sphere at its position overlaps ground.
			if ( (Time.time - plantTime > GetDelay()) && Physics.CheckSphere(entity.Transform.position, 0.2f, LayerUtils.GroundMask()))
			{
				entity.Transform.parent = GetParent();

				if (!spawnBird)
				{
					if (attacker != null)
					{
						// correct bird position
						Transform bm = Utils3D.FindTransformByName(attacker.Transform, "mine_point");
						if (bm != null)
						{
							entity.Position = bm.position;
						}
					}

					ILogger.Instance.Send("Spawn mine in " + owner.RpgData.Position);

					// send spawn bird
					ClientRpcListener cl = INetworkManager.Instance.Client;
					cl.SendSpawnBird(owner.RpgData.Id, owner.RpgData.AttackerViewID, owner.Position, owner.RpgData.BirdRank);
					spawnBird = true;
				}
				anim.SetBool("Grounded", true);
				isGrounded = true;
			}
		}
		else
		{
			if (anim.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.loop"))
			{
               if (playAreaFx)
               {
                   CreateAreaFx(entity.Transform.position);
                   playAreaFx = false;
               }
				isGrounded = false;
			}

          if (!playAreaFx && !fxDestroyed)
          {
			  fxAreaTime += Time.deltaTime;
              // fxAreaTime counts frame time only after the effect exists, so with AREA_FX_TIME of
              // 2 it is destroyed about two seconds after the loop state.
              if (fxAreaTime > AREA_FX_TIME && fxManager != null)
              {
                  fxManager.Destroy(GetFxName());
                  fxDestroyed = true;
              }
          }
		}
	}

	private void UpdateCircleFx()
	{
		if (fx != null && owner != null && fx.Transform != null) 
		{
			var h = attacker != null ? Mathf.Min(Utils3D.GetHeight(owner.Position, 1f), attacker.Position.y) : Utils3D.GetHeight(owner.Position, 1f);
			var position = new Vector3(owner.Position.x, h + 0.5f, owner.Position.z);
			RaycastHit hit;
			if (Physics.Raycast(new Ray(position, Vector3.down), out hit, 1f, LayerUtils.GroundMask())) {
				fx.Transform.position = hit.point;
			}
		}
	}
	
	public override bool Update ()
	{
		if (owner.Transform != null && owner.Transform.parent != null && owner.Transform.parent.gameObject.layer == LayerMask.NameToLayer("Platform"))
		{
			UpdateCircleFx();
		}

		PlayAnimation();
		return true;
	}

	public override void Dispose()
	{
		if (fxManager != null)
		{
			// Destroys by the same name CreateAreaFx looked up, as the attacker's person type
			// picks it again here.
			fxManager.Destroy(GetFxName());
		}

		base.Dispose ();
	}

	private Transform GetParent()
	{
		// Casts down 1 unit from half a unit above the mine against the Platform layer only; a hit
		// returns the platform collider's parent so the mine moves with it, otherwise the scene
		// root.
		var ray = new Ray(owner.Position + ((0.5f) * Vector3.up), Vector3.down);

		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, 1f, 1 << LayerMask.NameToLayer("Platform")))
		{
			return hit.collider.gameObject.transform.parent;
		}

		var root = Utils3D.FindRoot();
		return root.transform;
	}
}
