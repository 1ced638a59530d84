/*
 * Flies a shell on a parabolic path from the weapon's fire point to the position of the
 * eff_firetarget effect, using a networked target view found from the owner's data. Create plays a
 * launch effect and builds the trajectory. Update moves the owner along it by lifeTime, faces it
 * along the motion and sweeps a capsule for hits. OnFinish removes the target marker and sends
 * SendSpawnBird with the final position before the base finish runs.
 */
using UnityEngine;
using NetworkView = uLink.NetworkView;

internal class FlameBirdBehaviour : RocketBehaviour
{
	/// <summary>
	/// Stays at Vector3.zero if no eff_firetarget effect is found.
	/// </summary>
	private Vector3 targetPos;

	/// <summary>
	/// Rising time of the trajectory. Surface hits are ignored until lifeTime passes it.
	/// </summary>
	private float timeUp;

	private Vector3 position;

	private ParabolicTrajectory trajectory;

	public FlameBirdBehaviour(EntityManager entityManager, Entity attacker, FxManager fxManager, AppConfig appConfig)
		: base(entityManager, attacker, fxManager, appConfig)
	{
	}

	public override void Create(Entity owner)
	{
		base.Create(owner);
		if (attacker != null)
		{
			WeaponBehaviour weapon = attacker.GetWeapon();
			if (weapon != null && weapon.FirePoint != null)
			{
				if (fxManager != null)
				{
					BaseFxBehaviour baseFxBehaviour = fxManager.Find("eff_firetarget");
					if (baseFxBehaviour != null)
					{
						targetPos = baseFxBehaviour.Position;
					}
					FxDesc fxDesc = fxManager.Config.Get("eff_flamethrower_shells_expl");
					if (fxDesc != null)
					{
						// The launch effect sits at the named parent under the attacker, or at the
						// world origin with no rotation when that transform is missing.
						Transform transform = Utils3D.FindTransformByName(weapon.Attacker, fxDesc.Parent);
						fxManager.Create(new FxDescInstance
						{
							Name = "eff_flamethrower_shells_expl",
							Time = fxDesc.Time,
							Position = ((!(transform != null)) ? Vector3.zero : transform.position),
							Rotation = ((!(transform != null)) ? Quaternion.identity : transform.rotation),
							FxId = fxDesc.Id,
							UpgradeId = owner.RpgData.BirdRank
						});
					}
				}
				NetworkView target = NetworkView.Find(owner.RpgData.TargetViewID);
				trajectory = new ParabolicTrajectory(weapon.FirePoint.position, targetPos, target, 40f);
				timeUp = trajectory.UpTime;
				position = weapon.FirePoint.position;
				// The first capsule sweep starts at the fire point.
				startPosition = position;
			}
		}
	}

	public override bool Update()
	{
		Entity owner = GetOwner();
		if (owner == null)
		{
			return false;
		}
		if (state == Stage.Fly)
		{
			// Without a trajectory, because there was no weapon or fire point at Create, the shell
			// stops at once.
			if (trajectory == null)
			{
				return false;
			}
			Debug.DrawLine(trajectory.Start, trajectory.Up, Color.green);
			Debug.DrawLine(trajectory.Up, trajectory.End, Color.green);
			Raycast();
			bool finished = false;
			bool flyed = false;
			// Takes lifeTime as it was before this frame's increment.
			position = trajectory.Update(lifeTime, ref finished, ref flyed);
			if (finished)
			{
				// Once finished is reported, the sweep start follows the last swept position, so
				// later sweeps cover only the newest segment.
				startPosition = currPos;
			}
			Vector3 normalized = (position - owner.Position).normalized;
			// Rotation is skipped when the step is zero, because LookRotation cannot use a zero
			// vector.
			if (normalized != Vector3.zero)
			{
				owner.Rotation = Quaternion.LookRotation(normalized);
			}
			owner.Position = position;
			lifeTime += Time.deltaTime;
			if (flyed)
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
		return true;
	}

	/// <summary>
	/// Casts a capsule spanning the sweep start and the current position along Direction for that
	/// same length. A networked hit explodes at any time, while another surface counts only after
	/// timeUp.
	/// </summary>
	protected override void Raycast()
	{
		Entity owner = GetOwner();
		if (owner == null)
		{
			return;
		}
		int layerMask = LayerUtils.GroundMask() | (1 << LayerMask.NameToLayer("Contender"));
		currPos = owner.Position;
		float magnitude = (currPos - startPosition).magnitude;
		RaycastHit hitInfo;
		if (Physics.CapsuleCast(startPosition, currPos, DAMAGE_RADIUS, owner.Direction, out hitInfo, magnitude, layerMask))
		{
			NetworkView component = hitInfo.transform.GetComponent<NetworkView>();
			if (component != null)
			{
				OnHitTarget(component);
				state = Stage.Explode;
			}
			else if (lifeTime > timeUp)
			{
				// The hole is placed at the shell's position rather than at the contact point.
				CreateHole(currPos, hitInfo.normal, hitInfo.transform);
				state = Stage.Explode;
			}
		}
	}

	/// <summary>
	/// Plays eff_rocketlauncher_explod_01 at the given position when its description exists.
	/// </summary>
	protected override void CreateExplosion(Vector3 position)
	{
		if (fxManager != null)
		{
			FxDesc fxDesc = fxManager.Config.Get("eff_rocketlauncher_explod_01");
			if (fxDesc != null)
			{
				fxManager.Create(new FxDescInstance
				{
					Name = "eff_rocketlauncher_explod_01",
					Time = fxDesc.Time,
					Position = position,
					FxId = fxDesc.Id
				});
			}
		}
	}

	protected override AmmoType AmmoType
	{
		get
		{
			return AmmoType.Bird_Flamethrower;
		}
	}

	/// <summary>
	/// The target marker goes first, then the spawn request if the attacker, the owner and the
	/// attacker data exist, then the base finish.
	/// </summary>
	protected override void OnFinish()
	{
		if (fxManager != null)
		{
			fxManager.Destroy("eff_firetarget");
		}
		ClientRpcListener client = INetworkManager.Instance.Client;
		if (attacker != null && owner != null && attacker.RpgData != null)
		{
			client.SendSpawnBird(owner.RpgData.Id, attacker.RpgData.ViewID, owner.Position, attacker.RpgData.BirdRank);
		}
		base.OnFinish();
	}
}
