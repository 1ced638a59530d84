/*
 * Specializes the flame weapon for plasma by holding a single victim and steering the beam's end
 * point. Contender entries replace the victim when they are the weapon's main target, when none is
 * held, or when the newcomer is closer to the fire point; each entry is then reported as an enter
 * hit. Update places main_target at the fire point plus direction times a range capped by the
 * attacker's damage range, and stores that vector as the owner's ray direction.
 */
using UnityEngine;

class PlasmaBehaviour : FlameBehaviour
{
	Transform mainTarget;
	float stayTime;

	public PlasmaBehaviour(EntityManager entityManager, Entity attacker, FxManager fxManager, AppConfig appConfig) :
		base(entityManager, attacker, fxManager, appConfig)
	{
	}

	public override void Create(Entity owner)
	{
		base.Create(owner);

		// main_target is looked up once here; Update moves it only if it was found.
		mainTarget = Utils3D.FindTransformByName(owner.transform, "main_target");
	}

   public override void OnEnter(GameObject obj)
   {
		if (obj.layer == LayerMask.NameToLayer("Contender"))
		{
			var wp = attacker.GetWeapon();
			if (wp.MainTarget != null)
			{
				// While the weapon has a main target, only that object can become the victim, and
				// it becomes the sole entry.
				if (wp.MainTarget.gameObject == obj)
				{
					victims.Clear();
					AddTarget(obj);
				}
			}
			else if (victims.Count == 0)
			{
				var init = obj.GetComponent<PersonDataReceiver>();
				if (init != null && !init.IsDead)
				{
					AddTarget(obj);
				}
			}
			else
			{
				var vic = victims[0];
				if (vic.obj != obj)
				{
					var newTarget = obj.GetComponent<PersonDataReceiver>();
					if (newTarget != null && !newTarget.IsDead)
					{
						var oldTarget = vic.obj != null ? vic.obj.GetComponent<PersonDataReceiver>() : null;
						// An old victim without a receiver counts as infinitely far, so any live
						// newcomer replaces it.
						var diff1 = oldTarget != null ? (oldTarget.Hip.position - wp.FirePoint.position).magnitude : float.MaxValue;
						var diff2 = (newTarget.Hip.position - wp.FirePoint.position).magnitude;

						if (diff2 < diff1)
						{
							victims.Clear();
							AddTarget(obj);
						}
					}
				}
			}
		}

        notityServer = true;
        OnHit(obj, false, HitType.Enter);
    }
	
	public override void OnHit(GameObject obj)
	{
		if (obj.layer == LayerMask.NameToLayer("Contender"))
		{
			var wp = attacker.GetWeapon();
			if (wp.MainTarget != null && victims.Count > 0)
			{
				var vic = victims[0];
				// While a main target is set, a staying contender replaces the current victim
				// unless that victim is the main target.
				if (vic.obj != wp.MainTarget.gameObject && vic.obj != obj)
				{
					victims.Clear();
					AddTarget(obj);
				}
			}
		}
		
		base.OnHit (obj);
	}

	private void AddTarget(GameObject obj)
	{
		ILogger.Instance.Send("Add victim " + obj.name);

		victims.Add(new VictimInfo(){ obj = obj, time = Time.time });
	}
	
	protected override void OnHit(GameObject obj, bool forceSend, HitType hitType)
	{
		base.OnHit(obj, forceSend, hitType);

		if (hitType != HitType.Exit)
		{
			if (obj.layer == LayerMask.NameToLayer("Contender"))
			{
				// stayTime marks the last enter or stay hit on a contender; Update stops using
				// victims once it is over 0.1 s old.
				stayTime = Time.time;
			}
		}
	}

	public override bool Update()
	{
		if (attacker != null)
		{
			var wp = attacker.GetWeapon();

			//update target position
			if (wp != null && mainTarget != null)
			{
				bool penetration = false;
				float range = 0f;

				Vector3 direction = wp.ComputeDirection(ref penetration, ref range, AmmoType.Plasma);

				if (wp.MainTarget != null)
				{
					var person = wp.MainTarget.GetComponent<PersonDataReceiver>();
					direction = person.Hip.position - wp.FirePoint.position;
					range = Mathf.Min(attacker.RpgData.DamageRange, direction.magnitude);
				}
				else if (victims.Count == 0 || Time.time - stayTime > 0.1f)
				{
					range = Mathf.Min(range, attacker.RpgData.DamageRange);
				}
				else
				{
					// Otherwise the range reaches the nearest living victim inside damage range,
					// along the fire point's forward axis. Example: damage range 10 and victims at
					// 4 and 7 give range 4.
					GameObject target = null;
					float minDist = attacker.RpgData.DamageRange;
					for (int i = 0; i < victims.Count; ++i)
					{
						if (victims[i].obj == null)
						{
							continue;
						}

						var person = victims[i].obj.GetComponent<PersonDataReceiver>();
						if (person == null || person.IsDead)
							continue;

    					direction = wp.FirePoint.forward;

						var diff = person.Hip.position - wp.FirePoint.position;
						var dist = diff.magnitude;

						if (dist < minDist)
						{
							target = victims[i].obj;
							minDist = dist;
						}
					}

					if (target != null)
					{
						range = Mathf.Min(attacker.RpgData.DamageRange, minDist);
					}
					else
					{
						range = attacker.RpgData.DamageRange;
					}
				}
				
				direction.Normalize();
				mainTarget.position = wp.FirePoint.position + range * direction;

				owner.RpgData.RayDirection = direction * range;
			}
		}

		if (animator == null && owner != null)
		{
			animator = owner.GetComponent<Animator>();
		}
		ApplyUpgrade();
		
		// The shot animator value and sound rise only while fadeTime is at or below zero.
		if (fadeTime <= 0f)
		{
			if (animator != null)
			{
				animator.SetFloat("shot", 1f);
			}
			IncreaseSound();
		}
		
		return true;
	}

	protected override AmmoType AmmoType
	{
		get { return AmmoType.Plasma; }
	}
}
