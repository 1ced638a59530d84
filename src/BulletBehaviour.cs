/*
 * Drives one pooled projectile on the client. Create sizes, tints and times it from the ammo
 * config, and runs one linecast toward the first Contender ahead. Update moves and stretches it
 * each frame while Raycast checks the path swept since launch. A hit either reports damage to the
 * server by RPC or spawns a wall-hole effect, and switches the state from Fly to Explode. The next
 * Update, or running past timeToLive, calls OnFinish, which requests a server destroy, mutes and
 * unsyncs the bullet and pushes its loader back into AmmoPool.
 */
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;
using Network = uLink.Network;
using NetworkStateSynchronization = uLink.NetworkStateSynchronization;
using NetworkStatus = uLink.NetworkStatus;
using NetworkView = uLink.NetworkView;
using Object = UnityEngine.Object;
using RPCMode = uLink.RPCMode;

internal class BulletBehaviour : IBehaviour
{
	/// <summary>
	/// None is only the default before Create. Create sets Fly, and OnHit switches to Explode so
	/// that the next Update finishes the bullet.
	/// </summary>
	protected enum Stage
	{
		None,
		Fly,
		Explode
	}

	protected const float RayLenght = 1f;

	/// <summary>
	/// Base growth of the bullet's z scale per second. GetScale shrinks it by the same
	/// remaining-distance ratio as the speed.
	/// </summary>
	private const float ScaleSpeed = 120f;

	private const bool DEBUG = false;

	protected EntityManager entityManager;

	protected FxManager fxManager;

	protected AppConfig appConfig;

	/// <summary>
	/// Seconds flown since Create, compared against timeToLive on each Fly update.
	/// </summary>
	protected float lifeTime;

	protected Entity attacker;

	protected Stage state;

	/// <summary>
	/// Taken from the ammo description. If none is found it keeps its previous value, which is 0 on
	/// a fresh instance, so the bullet finishes on its first Fly update.
	/// </summary>
	protected float timeToLive;

	/// <summary>
	/// Set once a damage RPC is sent, so the base OnHitTarget reports at most one hit per bullet.
	/// This class never clears it.
	/// </summary>
	protected bool hitTarget;

	/// <summary>
	/// Remaining approach distance, shortened by each frame's step in Update.
	/// </summary>
	private float distance;

	/// <summary>
	/// Approach distance at launch. 0 means no Contender was found ahead.
	/// </summary>
	private float maxDist;

	/// <summary>
	/// Launch point. Every Raycast sweeps from here to the bullet tip, so the whole path flown so
	/// far is tested each frame.
	/// </summary>
	protected Vector3 startPosition;

	protected Material mat;

	private GameObject debug;

	private MeshRenderer renderer;

	private Transform possibleTarget;

	private NetworkView view;

	protected Animator animator;

	public override BehaviourType Type
	{
		get
		{
			return BehaviourType.Ammo;
		}
	}

	/// <summary>
	/// attacker is the shooter: its person type sets the speed, and its team, view ID and position
	/// go into hit reports.
	/// </summary>
	public BulletBehaviour(EntityManager entityManager, Entity attacker, FxManager fxManager, AppConfig appConfig)
	{
		this.entityManager = entityManager;
		this.attacker = attacker;
		this.fxManager = fxManager;
		this.appConfig = appConfig;
	}

	/// <summary>
	/// If the entity manager or its config is missing, the sound, sync, sizing and distance setup
	/// is skipped, but the bullet still enters Fly.
	/// </summary>
	public override void Create(Entity owner)
	{
		base.Create(owner);
		if (owner != null && entityManager != null && entityManager.Config != null)
		{
			if (view == null)
			{
				view = owner.GetComponent<NetworkView>();
			}
			if (view != null)
			{
				// Sync stays unreliable while flying. FinishAndPush turns it off before the bullet
				// returns to the pool.
				view.stateSynchronization = NetworkStateSynchronization.Unreliable;
			}
			if (appConfig != null)
			{
				AudioSource component = owner.GetComponent<AudioSource>();
				if (component != null)
				{
					component.volume = appConfig.Settings.SoundValue;
					component.enabled = true;
				}
			}
			PersonsConfig.AmmoDesc ammoDesc = entityManager.Config.GetAmmoDesc(owner.RpgData.AmmoId);
			if (ammoDesc != null)
			{
				timeToLive = ammoDesc.timeToLive;
			}
			// Recorded before ComputeDistance because that cast starts from this point.
			startPosition = owner.Position;
			if (AmmoType == AmmoType.Bullet && owner.RpgData.IsReady)
			{
				// Width on x comes from the ammo rank. z is reset to 1 so that the stretching in
				// Update starts from scratch on a reused bullet.
				owner.Transform.localScale = new Vector3(EntityRpgData.GetAmmoScale(owner.RpgData.AmmoRank), 1f, 1f);
				renderer = GetRenderer();
				if (renderer != null && owner.RpgData.IsVisible)
				{
					Color ammoColor = EntityRpgData.GetAmmoColor(owner.RpgData.AmmoRank);
					renderer.material.SetColor("_TintColor", ammoColor);
					renderer.enabled = true;
				}
			}
			ComputeDistance();
		}
		animator = owner.GetComponent<Animator>();
		lifeTime = 0f;
		state = Stage.Fly;
	}

	private void ComputeDistance()
	{
		// Example: if Contender is layer 8, the mask is 1 << 8 = 256.
		int layerMask = 1 << LayerMask.NameToLayer("Contender");
		RaycastHit hitInfo;
		// The line ends at start plus 1000 times the direction. It only looks
		// for Contender colliders. When nothing is hit, maxDist stays 0 and speed and scale keep
		// their full base values.
		if (Physics.Linecast(startPosition, startPosition + 1000f * owner.Direction, out hitInfo, layerMask))
		{
			possibleTarget = hitInfo.transform;
			Vector3 vector = possibleTarget.position - startPosition;
			// Both fields start at 80% of the range. Example: a Contender 50 units away gives
			// distance = maxDist = 40, so the bullet starts at full speed.
			maxDist = (distance = vector.magnitude * 0.8f);
		}
	}

	public override void Restart(Entity owner)
	{
		base.Restart(owner);
		ComputeDistance();
	}

	/// <summary>
	/// Base speed is 120 for a Machinegunner, 110 for a Sniper and 0 for any other type. It is
	/// multiplied by the fraction of the approach distance left, so the bullet slows as it closes
	/// in. Example: maxDist 40 and distance 10 give 10/40 × 120 = 30.
	/// </summary>
	protected virtual float GetSpeed()
	{
		float num = 0f;
		switch (attacker.RpgData.PersonType)
		{
		case PersonType.Machinegunner:
			num = 120f;
			break;
		case PersonType.Sniper:
			num = 110f;
			break;
		}
		if (maxDist <= 0f)
		{
			return num;
		}
		return distance / maxDist * num;
	}

	/// <summary>
	/// 120 per second when no target was found. Example: with half the approach distance left it
	/// gives 60.
	/// </summary>
	protected virtual float GetScale()
	{
		if (maxDist <= 0f)
		{
			return ScaleSpeed;
		}
		return distance / maxDist * ScaleSpeed;
	}

	/// <summary>
	/// Returns true while the bullet should keep updating, and false once it has finished or has
	/// lost its owner.
	/// </summary>
	public override bool Update()
	{
		Entity owner = GetOwner();
		if (owner == null)
		{
			return false;
		}
		if (state == Stage.Fly)
		{
			ApplyUpgrade();
			// Hits are tested before moving. A hit sets Explode, but this frame's move still
			// happens, and the finish comes on the next call.
			Raycast();
			float num = GetSpeed() * Time.deltaTime;
			owner.Position += owner.Direction * num;
			distance -= num;
			if (AmmoType == AmmoType.Bullet)
			{
				// Only bullets stretch along z. Subclasses that report another AmmoType keep their
				// length.
				owner.Transform.localScale += new Vector3(0f, 0f, GetScale() * Time.deltaTime);
			}
			lifeTime += Time.deltaTime;
			if (lifeTime > timeToLive)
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

	protected virtual void ApplyUpgrade()
	{
	}

	protected virtual AmmoType AmmoType
	{
		get
		{
			return AmmoType.Bullet;
		}
	}

	/// <summary>
	/// Runs in a fixed order: destroy request, then audio off, then sync off, then the loader goes
	/// back to AmmoPool. Sync is stopped before the push so that an idle pooled bullet sends no
	/// state.
	/// </summary>
	protected virtual void FinishAndPush()
	{
		Entity owner = GetOwner();
		if (owner == null)
		{
			return;
		}
		CallDestroyRpc(owner.View);
		if (appConfig != null)
		{
			AudioSource component = this.owner.GetComponent<AudioSource>();
			if (component != null)
			{
				component.enabled = false;
			}
		}
		if (view != null)
		{
			view.stateSynchronization = NetworkStateSynchronization.Off;
		}
		AmmoPool.Instance.Push(owner.Loader);
	}

	protected virtual void OnFinish()
	{
		FinishAndPush();
	}

	/// <summary>
	/// Caches the first MeshRenderer among the children, inactive ones included. Returns null when
	/// there is no owner or no renderer.
	/// </summary>
	private MeshRenderer GetRenderer()
	{
		Entity owner = GetOwner();
		if (owner == null)
		{
			return null;
		}
		if (renderer == null)
		{
			MeshRenderer[] componentsInChildren = owner.GetComponentsInChildren<MeshRenderer>(true);
			if (componentsInChildren.Length > 0)
			{
				renderer = componentsInChildren[0];
			}
		}
		return renderer;
	}

	/// <summary>
	/// Hides the mesh. Anything carrying a NetworkView is then reported as a networked target, and
	/// any other surface gets a hole effect.
	/// </summary>
	private void OnHit(RaycastHit hit)
	{
		if (AmmoType == AmmoType.Bullet && owner.RpgData.IsReady)
		{
			renderer = GetRenderer();
			if (renderer != null)
			{
				renderer.enabled = false;
			}
		}
		NetworkView component = hit.transform.GetComponent<NetworkView>();
		if (component != null)
		{
			OnHitTarget(component);
		}
		else
		{
			CreateHole(hit.point, hit.normal, hit.transform);
		}
		state = Stage.Explode;
	}

	protected virtual void Raycast()
	{
		Entity owner = GetOwner();
		if (owner == null)
		{
			return;
		}
		int layerMask = LayerUtils.GroundMask() | (1 << LayerMask.NameToLayer("Contender"));
		RaycastHit hitInfo;
		// This is the bullet tip, half the stretched length ahead of its centre. Example: position
		// (0,0,10) facing forward with scale.z 4 gives (0,0,12).
		Vector3 vector = owner.Position + owner.Direction * owner.Transform.localScale.z / 2f;
		Debug.DrawLine(startPosition, vector, Color.red, 3f);
		if (Physics.Linecast(startPosition, vector, out hitInfo, layerMask))
		{
			OnHit(hitInfo);
		}
		// Casting back from the tip also finds colliders that the forward cast misses, such as one
		// enclosing the start point. Both casts may call OnHit in the same frame, and hitTarget
		// still limits the damage RPC to one.
		if (Physics.Linecast(vector, startPosition, out hitInfo, layerMask))
		{
			OnHit(hitInfo);
		}
	}

	/// <summary>
	/// Nothing happens unless the fx manager, its config, the surface and the eff_wall_hole
	/// description all exist. The surface also chooses the impact sound object name.
	/// </summary>
	protected virtual void CreateHole(Vector3 position, Vector3 normal, Transform surface)
	{
		if (fxManager != null && fxManager.Config != null && surface != null)
		{
			string soundObjName = Utils3D.GetSoundObjName(surface);
			FxDesc fxDesc = fxManager.Config.Get("eff_wall_hole");
			if (fxDesc != null)
			{
				fxManager.Create(new FxDescInstance
				{
					Name = "eff_wall_hole",
					Time = fxDesc.Time,
					Position = position,
					Normal = normal,
					FxId = fxDesc.Id,
					SoundObj = soundObjName
				});
			}
		}
	}

	/// <summary>
	/// Sends a zero centre and distance 0, so the base report carries distance 0.
	/// </summary>
	protected virtual void OnHitTarget(NetworkView view)
	{
		OnHitTarget(view, Vector3.zero, 0f);
	}

	/// <summary>
	/// Attaches the effect to a randomly chosen bone listed in the description. Integer
	/// Random.Range excludes the upper bound, so the index is 0 to Count-1. No effect is made if
	/// that bone is not found under the victim.
	/// </summary>
	protected virtual void CreateBloodFx(NetworkView view)
	{
		if (fxManager != null && fxManager.Config != null)
		{
			FxDesc fxDesc = fxManager.Config.Get("eff_phisic_shotdamage");
			if (fxDesc != null)
			{
				int index = Random.Range(0, fxDesc.bones.Count);
				Transform transform = Utils3D.FindTransformByName(view.transform, fxDesc.bones[index]);
				if (transform != null)
				{
					fxManager.Create(new FxDescInstance
					{
						Name = fxDesc.Name,
						Time = fxDesc.Time,
						Owner = transform,
						CastorID = view.viewID,
						BoneId = index,
						FxId = fxDesc.Id
					});
				}
			}
		}
	}

	/// <summary>
	/// Blood is shown only for enemies, or when either team ID is 0 or below. The RPC is sent for
	/// any living PersonDataReceiver, teammates included.
	/// </summary>
	protected virtual void OnHitTarget(NetworkView view, Vector3 center, float distance)
	{
		if (hitTarget)
		{
			return;
		}
		Entity owner = GetOwner();
		if (owner == null)
		{
			return;
		}
		if (view != null)
		{
			PersonDataReceiver component = view.GetComponent<PersonDataReceiver>();
			if (component != null && !component.IsDead)
			{
				if (attacker.RpgData.TeamID != component.TeamID || component.TeamID <= 0 || attacker.RpgData.TeamID <= 0)
				{
					CreateBloodFx(view);
				}
				ILogger.Instance.Send("Send OnHitTarget: ammoType = " + AmmoType + ", distance = " + distance + ", elapsed = 0, victims num = 1");
				// Remaining game time in whole milliseconds. Example: 12.3456 s becomes 12345. The
				// same number is signed by ComputeShotSignature.
				int num = (int)(attacker.RpgData.RemainingGameTimeSec * 1000f);
				// Arguments in order: direction, ammo type, shooter view ID, distance, elapsed 0,
				// one victim, shooter and victim positions, time, signature.
				view.RPC("OnHitTarget", RPCMode.Server, owner.Direction, AmmoType, attacker.RpgData.ViewID, distance, 0f, 1, attacker.Position, component.transform.position, num, Utils.ComputeShotSignature(num));
				hitTarget = true;
			}
		}
	}

	/// <summary>
	/// Sends only while uLink reports Connected. Offline nothing is sent.
	/// </summary>
	protected void CallDestroyRpc(NetworkView view)
	{
		if (Network.status == NetworkStatus.Connected)
		{
			ClientRpcListener client = INetworkManager.Instance.Client;
			client.SendDestroyBullet(view);
		}
	}

	public override void Render()
	{
	}
}
