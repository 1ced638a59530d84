/*
 * Drives a continuous area attack fixed to the attacker's fire point instead of a flying
 * projectile. Create builds or reactivates an invisible kinematic trigger box in front of the
 * weapon. The public OnEnter, OnHit and OnExit handle objects entering, staying in and leaving
 * that area. They keep a victims list, skip victims hidden from the camera by ground, and limit
 * Stay reports to one per victim every half second. Update only drives the shot animation and
 * fades the sound in. BeginDestroy fades out over about a second, Restore resumes a fade, and
 * OnFinish destroys the box.
 */
using System.Collections.Generic;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;
using NetworkView = uLink.NetworkView;
using RPCMode = uLink.RPCMode;

internal class FlameBehaviour : BulletBehaviour
{
	/// <summary>
	/// time is when the victim was added or last reported. AllowOnHit and the elapsed value in
	/// OnHitTarget measure from it.
	/// </summary>
	protected class VictimInfo
	{
		public GameObject obj;

		public float time;
	}

	protected enum HitType
	{
		Enter,
		Stay,
		Exit,
		FLOOR
	}

	/// <summary>
	/// Minimum seconds between two Stay reports for the same victim.
	/// </summary>
	private const float DAMAGE_RATE = 0.5f;

	private const float FX_FADE_TIME = 1f;

	private const float VOLUME_SPEED = 2f;

	/// <summary>
	/// Length of the damage box, 6 by default, replaced by the attacker's DamageRange when that is
	/// positive. It is separate from the base class's private approach distance.
	/// </summary>
	private float distance = 6f;

	/// <summary>
	/// Width of the damage box, replaced by a positive DamageArea.
	/// </summary>
	private float width = 3f;

	/// <summary>
	/// Seconds spent fading out in BeginDestroy, and 0 while firing. HitTarget blocks damage while
	/// it is nonzero, and Restore clears it.
	/// </summary>
	protected float fadeTime;

	protected GameObject flameBoundObj;

	/// <summary>
	/// Gates contact reports. OnEnter and Restore set it. A forced send clears it, so one final
	/// report goes out and further Contender contacts fall through to OnCreateHole until the next
	/// OnEnter.
	/// </summary>
	protected bool notityServer = true;

	protected List<VictimInfo> victims = new List<VictimInfo>();

	private AudioSource audioSource;

	private bool DEBUG;

	public FlameBehaviour(EntityManager entityManager, Entity attacker, FxManager fxManager, AppConfig appConfig)
		: base(entityManager, attacker, fxManager, appConfig)
	{
	}

	/// <summary>
	/// Built once and then reused: later calls only reactivate the box, and OnFinish nulls it so
	/// that a rebuild follows. The kinematic, gravity-free Rigidbody lets this moving trigger
	/// report contacts without being pushed by physics.
	/// </summary>
	private GameObject CreateDamageArea(WeaponBehaviour weapon)
	{
		if (flameBoundObj == null)
		{
			flameBoundObj = GameObject.CreatePrimitive(PrimitiveType.Cube);
			flameBoundObj.transform.parent = weapon.FirePoint;
			flameBoundObj.renderer.enabled = false;
			SetDirection(weapon);
			flameBoundObj.collider.isTrigger = true;
			FlameTrigger flameTrigger = flameBoundObj.AddComponent<FlameTrigger>();
			if (flameTrigger != null)
			{
				flameTrigger.Init(this);
			}
			Rigidbody rigidbody = flameBoundObj.AddComponent<Rigidbody>();
			if (rigidbody != null)
			{
				rigidbody.isKinematic = true;
				rigidbody.useGravity = false;
			}
		}
		else
		{
			flameBoundObj.SetActive(true);
		}
		return flameBoundObj;
	}

	/// <summary>
	/// Scales the unit cube to width × 1 × distance and turns it toward LookTarget in fire-point
	/// space. Offsetting the centre by half the length along that rotation puts the near face on
	/// the fire point. Example: distance 6 gives a centre 3 units out. Without a LookTarget the box
	/// points along the fire point's forward axis.
	/// </summary>
	private void SetDirection(WeaponBehaviour weapon)
	{
		flameBoundObj.transform.localScale = new Vector3(width, 1f, distance);
		Quaternion rotation = Quaternion.identity;
		if (weapon.LookTarget != null)
		{
			Vector3 vector = weapon.LookTarget.position - weapon.FirePoint.position;
			Vector3 vector2 = weapon.FirePoint.InverseTransformDirection(vector);
			vector2.Normalize();
			rotation = Quaternion.LookRotation(vector2);
		}
		flameBoundObj.transform.localRotation = rotation;
		flameBoundObj.transform.localPosition = rotation * new Vector3(0f, 0f, distance / 2f);
	}

	/// <summary>
	/// Chooses a vibration by the attacker's person type. Other types get none.
	/// </summary>
	private void Vibrate()
	{
		switch (attacker.RpgData.PersonType)
		{
		case PersonType.Flamethrower:
			VibrationManager.Instance.Play(VibrationType.Fire);
			break;
		case PersonType.Plasmagun:
			VibrationManager.Instance.Play(VibrationType.Плазма);
			break;
		case PersonType.Shotgun:
			VibrationManager.Instance.Play(VibrationType.ОпытнаяСтрельбаИзДробовика);
			break;
		}
	}

	/// <summary>
	/// Does not call the base Create, so the config lookup, network sync, scaling and
	/// ComputeDistance are all skipped, and state is not set here.
	/// </summary>
	public override void Create(Entity owner)
	{
		this.owner = owner;
		Vibrate();
		if (attacker.RpgData.DamageRange > 0f)
		{
			distance = attacker.RpgData.DamageRange;
		}
		if (attacker.RpgData.DamageArea > 0f)
		{
			width = attacker.RpgData.DamageArea;
		}
		WeaponBehaviour weapon = attacker.GetWeapon();
		if (weapon != null)
		{
			flameBoundObj = CreateDamageArea(weapon);
		}
		audioSource = owner.GetComponent<AudioSource>();
		if (audioSource != null)
		{
			audioSource.enabled = true;
			// Streaming ammo starts with the loop silent and one random start sound playing.
			// IncreaseSound then raises the loop volume on each Update.
			if (IsFlux)
			{
				AudioSource randomStartSound = GetRandomStartSound();
				if (randomStartSound != null)
				{
					if (appConfig != null)
					{
						randomStartSound.volume = appConfig.Settings.SoundValue;
					}
					randomStartSound.Play();
				}
				audioSource.volume = 0f;
			}
			else
			{
				audioSource.volume = appConfig.Settings.SoundValue;
			}
		}
	}

	/// <summary>
	/// Index 0 is never chosen, so the first AudioSource serves as the loop and the start sound
	/// comes from the rest. Returns null when there is only one source.
	/// </summary>
	private AudioSource GetRandomStartSound()
	{
		AudioSource[] components = owner.GetComponents<AudioSource>();
		if (components.Length > 1)
		{
			int num = Random.Range(1, components.Length);
			return components[num];
		}
		return null;
	}

	protected virtual bool IsFlux
	{
		get
		{
			return true;
		}
	}

	protected override AmmoType AmmoType
	{
		get
		{
			return AmmoType.Flame;
		}
	}

	/// <summary>
	/// Linear search by reference that returns null when the object is not listed.
	/// </summary>
	protected VictimInfo GetVictim(GameObject go)
	{
		for (int i = 0; i < victims.Count; i++)
		{
			if (victims[i].obj == go)
			{
				return victims[i];
			}
		}
		return null;
	}

	/// <summary>
	/// A forced report goes out before the victim is dropped, so its last contact counts even if
	/// the half-second wait has not passed.
	/// </summary>
	public virtual void OnExit(GameObject obj)
	{
		OnHit(obj, true, HitType.Exit);
		VictimInfo victim = GetVictim(obj);
		if (victim != null)
		{
			victims.Remove(victim);
		}
	}

	/// <summary>
	/// A Contender is reported only if notityServer is set, it is alive, a camera exists, no ground
	/// lies between the camera and its hit point, and it is in victims. Entering contacts skip the
	/// rate check. Non-Contenders, or any object while notityServer is off, go to OnCreateHole
	/// instead.
	/// </summary>
	protected virtual void OnHit(GameObject obj, bool forceSend, HitType hitType)
	{
		if (obj == null)
		{
			return;
		}
		if (DEBUG)
		{
			MeshRenderer component = obj.GetComponent<MeshRenderer>();
			if (component != null)
			{
				component.material.color = Color.red;
			}
		}
		if (obj.layer == LayerMask.NameToLayer("Contender") && notityServer)
		{
			PersonDataReceiver component2 = obj.GetComponent<PersonDataReceiver>();
			if (component2 != null && !component2.IsDead)
			{
				GameObject gameObject = Utils3D.FindCamera();
				if (gameObject != null)
				{
					if (!Physics.Linecast(gameObject.transform.position, component2.GetHitPoint(attacker).position, LayerUtils.GroundMask()))
					{
						VictimInfo victim = GetVictim(obj);
						if (victim != null)
						{
							if (AllowOnHit(victim, forceSend) || hitType == HitType.Enter)
							{
								notityServer = !forceSend;
								NetworkView component3 = obj.GetComponent<NetworkView>();
								if (component3 != null)
								{
									OnHitTarget(component3);
								}
								// Updated after OnHitTarget, so the RPC carries the gap since the
								// previous report, and the half-second wait restarts from now.
								victim.time = Time.time;
							}
						}
						else if (AmmoType != AmmoType.Plasma)
						{
							ILogger.Instance.Send("FlameBehaviour.OnHit() Victim not found", ErrorLevel.debug);
						}
					}
					else
					{
						ILogger.Instance.Send("Your enemy behind the wall");
					}
				}
			}
		}
		else
		{
			OnCreateHole(obj);
		}
	}

	protected virtual void OnCreateHole(GameObject obj)
	{
	}

	/// <summary>
	/// Example: with a last report at t = 10.0, a Stay at 10.3 is refused and one at 10.6 passes.
	/// forceSend always passes.
	/// </summary>
	protected virtual bool AllowOnHit(VictimInfo victim, bool forceSend)
	{
		return Time.time - victim.time > DAMAGE_RATE || forceSend;
	}

	/// <summary>
	/// A new living Contender is added once with the current time. The Enter hit that follows
	/// bypasses the rate check, so it is reported at once.
	/// </summary>
	public virtual void OnEnter(GameObject obj)
	{
		VictimInfo victim = GetVictim(obj);
		if (victim == null && obj.layer == LayerMask.NameToLayer("Contender"))
		{
			PersonDataReceiver component = obj.GetComponent<PersonDataReceiver>();
			if (component != null && !component.IsDead)
			{
				ILogger.Instance.Send("Add victim " + obj.name);
				victims.Add(new VictimInfo
				{
					obj = obj,
					time = Time.time
				});
			}
		}
		notityServer = true;
		OnHit(obj, false, HitType.Enter);
	}

	public virtual void OnHit(GameObject obj)
	{
		// Stay contacts force a send only while the stream is fading out.
		OnHit(obj, fadeTime > 0f, HitType.Stay);
	}

	/// <summary>
	/// Empty, so this ammo shows no blood effect.
	/// </summary>
	protected override void CreateBloodFx(NetworkView view)
	{
	}

	/// <summary>
	/// Has no one-hit flag and reports only victims already in victims. Distance runs from the fire
	/// point to the victim, or is 0 without a weapon or fire point. Elapsed is the time since the
	/// last report, at least 1/30 s. Example: a gap of 0.6 s sends 0.6, and a gap of 0 sends
	/// 0.0333. The victim count is sent too.
	/// </summary>
	protected override void OnHitTarget(NetworkView view, Vector3 center, float distance)
	{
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
				Vector3 toTarget = Vector3.zero;
				if (attacker != null)
				{
					WeaponBehaviour weapon = attacker.GetWeapon();
					if (weapon != null && weapon.FirePoint != null)
					{
						toTarget = view.transform.position - weapon.FirePoint.position;
						Debug.DrawLine(weapon.FirePoint.position, view.transform.position, Color.cyan, 3f);
					}
				}
				VictimInfo victim = GetVictim(view.gameObject);
				if (victim != null)
				{
					float num = Time.time - victim.time;
					if (HitTarget(num))
					{
						if (attacker.RpgData.TeamID != component.TeamID || component.TeamID <= 0 || attacker.RpgData.TeamID <= 0)
						{
							CreateBloodFx(view);
						}
						float magnitude = toTarget.magnitude;
						ILogger.Instance.Send("Send OnHitTarget: ammoType = " + AmmoType + ", distance = " + magnitude + ", elapsed = " + num + ", victims num = " + victims.Count);
						int num2 = (int)(attacker.RpgData.RemainingGameTimeSec * 1000f);
						view.RPC("OnHitTarget", RPCMode.Server, owner.Direction, AmmoType, attacker.RpgData.ViewID, magnitude, Mathf.Max(0.033333335f, num), victims.Count, attacker.Position, view.transform.position, num2, Utils.ComputeShotSignature(num2));
					}
				}
				else if (AmmoType != AmmoType.Plasma)
				{
					ILogger.Instance.Send("FlameBehaviour.OnHitTarget() Victim not found", ErrorLevel.error);
				}
			}
		}
	}

	/// <summary>
	/// False once BeginDestroy has started the fade.
	/// </summary>
	protected virtual bool HitTarget(float elapsed)
	{
		return elapsed >= 0f && fadeTime == 0f;
	}

	/// <summary>
	/// Always returns true, so the stream never ends from Update. The Animator is found lazily
	/// because this Create never sets it.
	/// </summary>
	public override bool Update()
	{
		if (animator == null && owner != null)
		{
			animator = owner.GetComponent<Animator>();
		}
		ApplyUpgrade();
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

	protected override void ApplyUpgrade()
	{
		if (owner != null && animator != null)
		{
			// Upgrade blend value, capped at 1.
			float value = Mathf.Min(1f, owner.RpgData.AmmoRank / 4);
			animator.SetFloat("upgrade", value);
		}
	}

	/// <summary>
	/// Rises by 2 per second up to the sound setting. Example: a setting of 0.8 is reached from
	/// silence in 0.4 s.
	/// </summary>
	protected void IncreaseSound()
	{
		if (audioSource != null && IsFlux && appConfig != null)
		{
			audioSource.volume += 2f * Time.deltaTime;
			audioSource.volume = Mathf.Min(audioSource.volume, appConfig.Settings.SoundValue);
		}
	}

	/// <summary>
	/// Falls by 2 per second and stops at 0.
	/// </summary>
	protected void DecreaseSound()
	{
		if (audioSource != null && IsFlux)
		{
			audioSource.volume -= 2f * Time.deltaTime;
			audioSource.volume = Mathf.Max(audioSource.volume, 0f);
		}
	}

	/// <summary>
	/// Does not call FinishAndPush, so the loader is not pooled here and sync and audio stay as
	/// they are. Only the box is destroyed and the destroy request sent.
	/// </summary>
	protected override void OnFinish()
	{
		if (flameBoundObj != null)
		{
			Object.Destroy(flameBoundObj);
			flameBoundObj = null;
		}
		Entity owner = GetOwner();
		if (owner != null)
		{
			CallDestroyRpc(owner.View);
		}
	}

	public override void Dispose()
	{
		OnFinish();
		base.Dispose();
	}

	/// <summary>
	/// Returns false while fading and true once more than one second of frame time has built up.
	/// Each call stops vibration, drops the shot blend and lowers the volume. Example: at 60 fps
	/// the 61st call returns true.
	/// </summary>
	public override bool BeginDestroy()
	{
		if (fadeTime > 1f)
		{
			return true;
		}
		VibrationManager.Instance.Stop(false);
		if (animator != null)
		{
			animator.SetFloat("shot", 0f);
		}
		DecreaseSound();
		fadeTime += Time.deltaTime;
		return false;
	}

	/// <summary>
	/// Resumes a fading stream by playing vibration and a start sound again. It clears fadeTime so
	/// damage can resume, re-enables reports and re-aims the existing box at the current look
	/// target.
	/// </summary>
	public void Restore()
	{
		Vibrate();
		AudioSource randomStartSound = GetRandomStartSound();
		if (randomStartSound != null)
		{
			if (appConfig != null)
			{
				randomStartSound.volume = appConfig.Settings.SoundValue;
			}
			randomStartSound.Play();
		}
		fadeTime = 0f;
		notityServer = true;
		WeaponBehaviour weapon = attacker.GetWeapon();
		SetDirection(weapon);
	}
}
