/*
 * Third-person chase camera for the hero, run from LateUpdate. Each frame it line-casts from a
 * camera spot to the hero's look node and to the near-clip corners. When blocked, it pulls the
 * camera in. When it cannot get closer, it switches to a first-person view. When space frees up,
 * it eases back out toward the default distance. State carried across frames (distance, obstacle,
 * restorePosition, restoreTime, isFirstPerson) picks the branch. A sinusoidal sideways shake from
 * the camera's CameraShake component is added on top while that component is enabled. StartClient
 * places the camera and adds the shake component, and StartServer sets a fixed top-down view.
 */
using UnityEngine;
using System;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;

class CameraBehaviour : IBehaviour
{
	private enum Obstacle
	{
		None,
		Left,
		Right,
		Back
	}
	
	/// <summary>
	/// Degrees of downward pitch that ComputeRotation adds when the camera is not free.
	/// </summary>
	private const float DEFAULT_SLOPE_ANGLE = 15.0f;
	/// <summary>
	/// Used as Slerp factor dTime * 30. Slerp clamps at 1, so any frame longer than about 0.033 s
	/// snaps the rotation fully.
	/// </summary>
	private const float SPIN_SPEED = 30.0f;
	private const float MOVE_SPEED = 30.0f;
	/// <summary>
	/// Units per second by which distance shrinks while blocked; also the position lerp rate in the
	/// four-argument Approach.
	/// </summary>
	private const float APPROACH_SPEED = 15.0f;
	/// <summary>
	/// Lerp rate per second toward the free distance while restoring.
	/// </summary>
	private const float RESTORE_SPEED = 5.0f;
	private const float DEFAULT_DISTANCE = 5.0f;
	/// <summary>
	/// With 0, restoring starts on the first frame after restoreTime was set, because that frame's
	/// difference is exactly 0 and the test is strict.
	/// </summary>
	private const float RESTORE_DELAY = 0.0f;
	/// <summary>
	/// Closest the camera is pulled to the look node, and the boom length used when leaving first
	/// person.
	/// </summary>
	private const float APPROACH_THRESHOLD = 1.5f;

	private EntityManager entityManager;
	
	private Transform cachedTransform = null;
	private float lastTime = 0;

    private CameraShake shaker = null;

    /// <summary>
    /// Shake state; -1 means never started. shakesLeft counts remaining sine periods, and hitTime
    /// is the start of the current one.
    /// </summary>
    private float hitTime = -1f;
    private int shakesLeft = -1;
    private float shakeDistance = -1f;
    private float shakeStartTime = -1f;

    /// <summary>
    /// Current boom length. It shrinks while blocked and lerps back toward the longest free length
    /// afterwards.
    /// </summary>
    private float distance;
    private PersonDataReceiver heroData;
	private ILogger logger;
	/// <summary>
	/// True while easing back out. UpdateCamera skips its obstacle probe while it is set.
	/// </summary>
	private bool restorePosition;
	/// <summary>
	/// Time.time when free space was first seen; 0 means not seen.
	/// </summary>
	private float restoreTime;
	private AppConfig cfg;
	/// <summary>
	/// Last obstacle side detected. While not None, UpdateCamera stays in the recovery branch until
	/// distance is back at the default.
	/// </summary>
	private Obstacle obstacle = Obstacle.None;
	private bool isFirstPerson = false;

	/// <summary>
	/// Progress from 0 to 1 of the jump blend in ComputePosition; 0 means no blend is running.
	/// </summary>
	private float lerpTime = 0;
	private Vector3 lastPosition;
	private Vector3 originalPosition;

    public CameraBehaviour(EntityManager entityManager, ILogger logger, AppConfig cfg)
	{
		this.entityManager = entityManager;
		this.logger = logger;
		this.cfg = cfg;
	}

	/// <summary>
	/// Returns type of behaviour.
	/// </summary>
	public override BehaviourType Type
	{
		get { return BehaviourType.Camera; }
	}

    public void StartClient()
    {
        distance = DEFAULT_DISTANCE;
        Entity hero = GetHero();
        // A dTime of 1000 drives the Slerp factor far past 1, so the camera snaps straight to the
        // hero's rotation.
        if (hero != null)
            Chase(hero, 1000f, distance);
        GameObject cam = Utils3D.FindCamera();
        // The component is added once and disabled; LateUpdate shakes only while it is enabled.
        if (cam != null && shaker == null)
        {
            shaker = cam.AddComponent<CameraShake>();
            shaker.enabled = false;
        }
    }
    public void StartServer()
    {
        GameObject cam = Utils3D.FindCamera();
        if (cam != null)
        {
            // Fixed overhead spot looking straight down.
            cam.transform.position = new Vector3(-7.5f, 58f, 5.7f);
            cam.transform.rotation = Quaternion.LookRotation(Vector3.down);
        }
    }

	private Entity GetHero()
	{
		// Returns null until the hero has RpgData, which ComputeRotation and DesiredOffset read.
		if (entityManager == null || entityManager.Hero == null || entityManager.Hero.RpgData == null)
			return null;
		return entityManager.Hero;
	}

	public override void LateUpdate()
	{
		Entity hero = GetHero();
		if (hero != null) 
		{
			// Time since the last frame that had a hero. On the first such frame lastTime is 0, so
			// delta is the whole Time.time and rotation snaps.
			float delta = Time.time - lastTime;
			UpdateCamera(hero, delta);

            // This local shadows the field; GetShaker also fills the field on first success.
            CameraShake shaker = GetShaker();
            if (shaker != null && (shaker.enabled == true))
            {
                Shake(shaker);
            }

			lastTime = Time.time;
		}
	}

    private void Shake(CameraShake shaker)
    {
        // The shakeCamera flag starts a sequence through ShakeCamera, which ignores it while one
        // is running.
        if (shaker.shakeCamera && Time.time >= shakeStartTime)
            ShakeCamera(shaker);

        if (shakesLeft > 0)
        {
            Transform cameraTransform = Transform;

            // x is the phase in radians of the current period. The offset goes along the camera's
            // local x on top of the position UpdateCamera just set.
            float x = (Time.time - hitTime) * shaker.shakeSpeed;
            Vector3 newPos = new Vector3(Mathf.Sin(x) * shakeDistance, 0, 0);
            cameraTransform.position += cameraTransform.rotation * newPos;

            // One period ends at 2π. Example: shakeSpeed 20 gives periods of about 0.31 s.
            // Amplitude 0.5 with factor 0.5 gives 0.5, then 0.25, then 0.125. After numberOfShakes
            // periods the component turns itself off.
            if (x > 2.0f * Mathf.PI)
            {
                hitTime = Time.time;
                shakeDistance *= shaker.decreasePersentage;

                shakesLeft--;
                if (shakesLeft == 0)
                {
                    shaker.shakeCamera = false;
                    shaker.enabled = false;
                }
            }
        }
    }

    private void ShakeCamera(CameraShake shaker)
    {
        // Keeps a running sequence from being restarted.
        if (shakesLeft > 0)
            return;

        Transform cameraTransform = Transform;
        // This gates the next ShakeCamera call, so shakeDelay postpones only a later sequence.
        // This one starts at once because hitTime is now.
        shakeStartTime = Time.time + shaker.shakeDelay;
        hitTime = Time.time;
        originalPosition = cameraTransform.position;
        shakesLeft = shaker.numberOfShakes;
        shakeDistance = shaker.shakeAmplitude;
    }

	private void UpdateCamera(Entity hero, float dTime)
	{
		Transform cameraTransform = Transform;

		if (!isFirstPerson)
		{
			Obstacle curObstacle = Obstacle.None;
			// While easing back, no probe is made, so the camera is not pushed in again partway
			// through a restore.
			if (!restorePosition)
			{
				curObstacle = CheckObstacle(hero, cameraTransform.position);
			}

			if (curObstacle != Obstacle.None)
			{
				obstacle = curObstacle;
				
				// Still farther than 1.5 from the look node, so the boom shrinks by 15 ×
				// deltaTime. At 0.02 s frames that is 0.3 per frame, which takes 5 down to 1.5 in
				// about 12 frames.
				if (CanApproach(hero))
				{
					distance -= APPROACH_SPEED * Time.deltaTime;
					distance = Mathf.Max(0, distance);
					
					Approach(hero, dTime, distance);
				}
				else
				{
					// Cannot get closer. The spot at a boom of at least 1.5 is tested: if it is
					// blocked too, the view goes first person; otherwise only the rotation
					// follows.
					distance = Mathf.Max(APPROACH_THRESHOLD, distance);
					Vector3 originalPos = ComputeOriginalPosition(hero, distance);
					if (CheckObstacle(hero, originalPos) != Obstacle.None)
					{
						isFirstPerson = true;
					}
					else
					{
						Quaternion rotation = ComputeRotation(hero);
						cameraTransform.rotation = Quaternion.Slerp(cameraTransform.rotation, rotation, dTime * SPIN_SPEED);
					}
				}
			}
			else if (obstacle != Obstacle.None)
			{
				float maxDistance = 0;
				// maxDistance receives the longest free boom among 5, 2.5 and about 1.67.
				bool isFree = CanRestorePosition(hero, ref maxDistance);
				if (isFree)
				{
					if (restoreTime == 0)
						restoreTime = Time.time;
				}
				else
				{
					restorePosition = false;
					restoreTime = 0;
				}
				
				
				// Example: if only 2.5 is free, distance settles near 2.5, never comes within 0.01
				// of 5, and this branch keeps running each frame until 5 becomes free.
				if (restorePosition || (isFree && (Time.time - restoreTime) > RESTORE_DELAY))
				{
					// k = deltaTime × 5. At 0.02 s frames each step covers 10% of the gap to
					// maxDistance.
					float k = Time.deltaTime * RESTORE_SPEED;
					distance = Mathf.Lerp(distance, maxDistance, k);
					float delta = Mathf.Abs(distance - DEFAULT_DISTANCE);
					if (delta < 0.01f)
					{
						obstacle = Obstacle.None;
						restorePosition = false;
					}
					else
					{
						RestorePosition(hero, dTime, distance);
						restorePosition = true;
					}
				}
				else
				{
					// Not restoring yet: chase at the shortened boom, or go first person if
					// already within 1.5.
					if (CanApproach(hero))
						Chase(hero, dTime, distance);
					else
						isFirstPerson = true;
				}
			}
			else 
				Chase(hero, dTime, distance);
		}
		else
		{
			// First person ends once the spot 1.5 behind the look node is clear; the camera then
			// snaps there.
			bool isFree = CanRestorePosition(hero, APPROACH_THRESHOLD);
			if (isFree)
			{
				Vector3 originalPos = ComputeOriginalPosition(hero, APPROACH_THRESHOLD);
				cameraTransform.position = originalPos;
				
				isFirstPerson = false;
			}
			else
				UpdateFirstPerson(hero, dTime);
		}

		// The near-clip frustum is drawn as debug lines every frame.
		Camera camera = Transform.camera;
		ClipPlane clipPlane = new ClipPlane(cameraTransform.position, camera);
		DrawFrustum(clipPlane, cameraTransform.position);
	}

	private PersonDataReceiver GetHeroData(Entity hero)
	{
		if (hero == null) return null;
		if (heroData == null)
		{
			// Cached from the first hero passed in and returned for any later hero.
			heroData = hero.GetComponent<PersonDataReceiver>();
		}
		return heroData;
	}

	private bool CanRestorePosition(Entity hero, ref float maxDistance)
	{
		// Tries booms of 5/i for i = 1 to 3, never testing below 1.5. The first clear one wins, so
		// the longest free boom is reported.
		for (int i = 1; i <= 3; i++)
		{
			Vector3 originalPos = ComputeOriginalPosition(hero, Mathf.Max(APPROACH_THRESHOLD, DEFAULT_DISTANCE / i));
			if (CheckObstacle(hero, originalPos) == Obstacle.None)
			{
				maxDistance = DEFAULT_DISTANCE/i;
				return true;
			}
		}
		
		return false;
	}

	private bool CanRestorePosition(Entity hero, float distance)
	{
		Vector3 originalPos = ComputeOriginalPosition(hero, distance);
		if (CheckObstacle(hero, originalPos) == Obstacle.None)
		{
			return true;
		}
		
		return false;
	}

	private Vector3 ComputeOriginalPosition(Entity hero, float distance)
	{
		Transform cameraTransform = Transform;
		// Uses the camera's current rotation rather than the target rotation. The class offset is
		// rotated into camera space at full size.
		return hero.CameraLookNode.position - distance * cameraTransform.forward + cameraTransform.rotation * DesiredOffset(hero);
	}

	private void RestorePosition(Entity hero, float dTime, float distance)
	{
		Quaternion rotation = ComputeRotation(hero);
		
		Transform cameraTransform = Transform;
		cameraTransform.rotation = Quaternion.Slerp(cameraTransform.rotation, rotation, dTime * SPIN_SPEED);
		// Rotation eases in, while position is set outright for the given boom.
		cameraTransform.position = ComputePosition(hero, -distance * cameraTransform.forward, distance);
	}

	private bool CanApproach(Entity hero)
	{
		Transform cameraTransform = Transform;
		// Straight-line distance from the camera to the look node must exceed 1.5 for pulling in
		// to continue.
		float dist = (cameraTransform.position - hero.CameraLookNode.position).magnitude;
		if (dist > APPROACH_THRESHOLD)
			return true;
		
		return false;
	}
	
	private void Approach(Entity hero, float dTime, float distance)
	{
		Quaternion rotation = ComputeRotation(hero);
		
		Transform cameraTransform = Transform;
		cameraTransform.rotation = Quaternion.Slerp(cameraTransform.rotation, rotation, dTime * SPIN_SPEED);
		cameraTransform.position = ComputePosition(hero, -distance * cameraTransform.forward, distance);
	}
	
	private void Approach(Entity hero, Vector3 offset, float dTime, float distance)
	{
		Quaternion rotation = ComputeRotation(hero);
		
		Transform cameraTransform = Transform;
		cameraTransform.rotation = Quaternion.Slerp(cameraTransform.rotation, rotation, dTime * SPIN_SPEED);
		
		Vector3 position = ComputePosition(hero, offset, distance);
		// Unlike the other movers, the position is eased toward the target rather than set.
		cameraTransform.position = Vector3.Lerp(cameraTransform.position, position, Time.deltaTime * APPROACH_SPEED);
	}

    private CameraShake GetShaker()
    {
        GameObject cameraGO = Utils3D.FindCamera();
        // Looks the component up only while the field is empty.
        if (cameraGO != null && shaker == null)
        {
            shaker = cameraGO.GetComponent<CameraShake>();
        }
        return shaker; 
    }
	
	private Transform Transform
	{
		get 
		{
			// FindCamera is retried on each access until a camera is found; until then the
			// property returns null.
			if (cachedTransform == null)
			{
				GameObject cameraGO = Utils3D.FindCamera();
				if (cameraGO != null)
				{
					cachedTransform = cameraGO.transform;
				}
			}
			return cachedTransform;
		}
	}
	
	
	private Obstacle CheckObstacle(Entity hero, Vector3 position)
	{
		// Ground layers plus the Contender and Wall layers block the camera.
		int mask = (LayerUtils.GroundMask()) | (1 << LayerMask.NameToLayer("Contender")) | (1 << LayerMask.NameToLayer("Wall"));
		RaycastHit hitInfo;
		Obstacle type = Obstacle.None;
		float minDistance = -1f;
		// The look line is cast both ways, because a linecast does not report a collider it starts
		// inside. A hit either way counts as Back.
		if (Physics.Linecast(position, hero.CameraLookNode.position, out hitInfo, mask))
		{
            Debug.DrawLine(position, hero.CameraLookNode.position, Color.red, 0.5f);
			minDistance = hitInfo.distance;
			type = Obstacle.Back;
		}
		
		// This hit distance is measured from the look node, yet it is compared with distances
		// measured from the camera spot.
		if (Physics.Linecast(hero.CameraLookNode.position, position, out hitInfo, mask))
		{
            Debug.DrawLine(position, hero.CameraLookNode.position, Color.green, 0.5f);
			float distance = hitInfo.distance;
			if (distance < minDistance || minDistance < 0)
			{
				minDistance = distance;
				type = Obstacle.Back;
			}
		}
		
		Camera camera = Transform.camera;
		ClipPlane clipPlane = new ClipPlane(position, camera);
		
		// The four corner casts classify the two left corners as Left and the two right corners as
		// Right. The nearest hit overall decides the type, and -1 means no hit yet. Example: Back
		// at 3.0 and upper-left at 0.2 gives Left.
		if (Physics.Linecast(position, clipPlane.upperLeft, out hitInfo, mask))
		{
			float distance = hitInfo.distance;
			if (distance < minDistance || minDistance < 0)
			{
				minDistance = hitInfo.distance;
				type = Obstacle.Left;
			}
		}

		
		if (Physics.Linecast(position, clipPlane.lowerLeft, out hitInfo, mask))
		{
			float distance = hitInfo.distance;
			if (distance < minDistance || minDistance < 0)
			{
				minDistance = distance;
				type = Obstacle.Left;
			}
		}
		
		if (Physics.Linecast(position, clipPlane.lowerRight, out hitInfo, mask))
		{
			float distance = hitInfo.distance;
			if (distance < minDistance || minDistance < 0)
			{
				minDistance = distance;
				type = Obstacle.Right;
			}
		}
		
		if (Physics.Linecast(position, clipPlane.upperRight, out hitInfo, mask))
		{
			float distance = hitInfo.distance;
			if (distance < minDistance || minDistance < 0)
			{
				minDistance = distance;
				type = Obstacle.Right;
			}
		}
		
		return type;
	}

	public void DrawFrustum(ClipPlane cp, Vector3 fromp)
	{
		Debug.DrawLine(fromp, cp.upperRight, Color.red);
		Debug.DrawLine(fromp, cp.upperLeft, Color.blue);
		Debug.DrawLine(fromp, cp.lowerRight, Color.red);
		Debug.DrawLine(fromp, cp.lowerLeft, Color.blue);
		
		Debug.DrawLine(cp.upperRight, cp.upperLeft);
		Debug.DrawLine(cp.upperRight, cp.lowerRight);
		Debug.DrawLine(cp.lowerLeft, cp.lowerRight);
		Debug.DrawLine(cp.lowerLeft, cp.upperLeft);
	}

	private Quaternion ComputeRotation(Entity hero)
	{
		// A free camera or a dead hero looks along RpgData.Direction, which StunBehaviour freezes
		// during a stun, with no extra pitch.
		if (hero.RpgData.FreeCamera || hero.RpgData.IsDead)
		{
			return Quaternion.LookRotation(hero.RpgData.Direction) * hero.RpgData.Aim;
		}
		
		return Quaternion.LookRotation(hero.Direction) * Quaternion.AngleAxis(DEFAULT_SLOPE_ANGLE, Vector3.right) * hero.RpgData.Aim;
	}
	
	private Vector3 ComputePosition(Entity hero, Vector3 cameraOffset, float distance)
	{
		Transform cameraTransform = Transform;
		// Scales the class offset with the boom. Distance 2.5 gives coef 0.5, and the 0.02 floor
		// applies at booms of 0.1 or less.
		float coef = Mathf.Max(0.02f, distance / DEFAULT_DISTANCE);
		return ComputePosition(hero) + cameraOffset + cameraTransform.rotation * DesiredOffset(hero) * coef;
	}
	
	private Vector3 ComputePosition(Entity hero)
	{
		Vector3 playerPos = hero.CameraLookNode.position;
		if (hero.IsPlaying(BehaviourType.Jump))
		{
			Transform cameraTransform = Transform;
			
			RaycastHit hitInfo;
			int mask = LayerUtils.GroundMask();
			// If the downward ray misses, the real look node is used and lerpTime is left as it
			// was.
			if (Physics.Raycast(new Ray(playerPos, Vector3.down), out hitInfo, 1000, mask))
			{
				// During a jump, while the ground below stays within 1 unit of the jump point's
				// height and no blend has begun, the look point is pinned 1.86 above that ground,
				// so the camera does not bob. Otherwise the point blends from the pinned spot to
				// the real look node at 3 per second, about a third of a second. Once begun, the
				// blend continues until the jump ends.
				if (Mathf.Abs((hero.RpgData.JumpPoint - hitInfo.point).y) < 1 && lerpTime == 0)
				{
					playerPos = hitInfo.point + 1.86f * Vector3.up;
					lastPosition = playerPos;
					lerpTime = 0;
				}
				else
				{
					playerPos = Vector3.Lerp(lastPosition, hero.CameraLookNode.position, lerpTime);
					lerpTime += Time.deltaTime * 3;
					lerpTime = Mathf.Min(1, lerpTime);
				}
			}
		}
		else
		{
			lerpTime = 0;
		}
		
		return playerPos;
	}
	
	private Vector3 DesiredOffset(Entity hero)
	{
		bool hasSettings = false;
		// A config entry for the class wins; the switch below is the fallback, and other classes
		// get no offset.
		Vector3 offset = cfg.GetCameraPosition(hero.RpgData.PersonType, ref hasSettings);
		if (!hasSettings)
		{
			switch (hero.RpgData.PersonType)
			{
			case PersonType.Machinegunner:
				return new Vector3(0, 1.2f, 0);					
			case PersonType.Flamethrower:
			case PersonType.Plasmagun:
			case PersonType.Shotgun:
				return new Vector3(0, 1, -1);
			case PersonType.Rocketeer:
			case PersonType.Sniper:
				return new Vector3(0, 1.6f, -1);
			}
			return Vector3.zero;
		}
		
		return offset;
	}
	
	
	private void Chase(Entity hero, float dTime, float distance)
	{
		Quaternion rotation = ComputeRotation(hero);
		
		Transform cameraTransform = Transform;
		cameraTransform.rotation = Quaternion.Slerp(cameraTransform.rotation, rotation, dTime * SPIN_SPEED);
		cameraTransform.position = ComputePosition(hero, -distance * cameraTransform.forward, distance);
	}
	
	private void UpdateFirstPerson(Entity hero, float dTime)
	{
		Transform cameraTransform = Transform;
		
		cameraTransform.rotation = ComputeRotation(hero);
		cameraTransform.position = hero.CameraLookNode.position + DesiredOffsetFirstPerson(hero);
	}
	
	private Vector3 DesiredOffsetFirstPerson(Entity hero)
	{
		Transform cameraTransform = Transform;
		
		switch (hero.RpgData.PersonType)
		{
		case PersonType.Rocketeer:
			// The Rocketeer eye is also shifted 0.5 along the camera's right.
			return 0.5f * Vector3.up + cameraTransform.rotation * Vector3.right * 0.5f;
			
		case PersonType.Machinegunner:
		case PersonType.Flamethrower:
		case PersonType.Plasmagun:
		case PersonType.Shotgun:
		case PersonType.Sniper:
			return 0.5f * Vector3.up;
		}
		return Vector3.zero;
	}
}

/// <summary>
/// Corners of the near clip plane for a camera standing at cameraPos with the given camera's
/// orientation. CheckObstacle casts toward these corners from candidate spots.
/// </summary>
struct ClipPlane
{
	public Vector3 upperLeft;
	public Vector3 upperRight;
	public Vector3 lowerLeft;
	public Vector3 lowerRight;
	
	public ClipPlane(Vector3 cameraPos, Camera camera)
	{
		if (camera == null)
		{
			// Without a camera, all corners equal cameraPos, so casts toward them have zero
			// length.
			upperRight = upperLeft = lowerRight = lowerLeft = cameraPos;
			return;
		}
		
		Transform cameraTransform = camera.transform;
		
		float nearClipPlane = camera.nearClipPlane;
		// verticalFov holds the half-height of the near plane. Example: fov 60 and near 0.3 give
		// tan 30° × 0.3 ≈ 0.173, and aspect 16/9 gives a half-width of about 0.308.
		float verticalFov = Mathf.Tan(camera.fieldOfView / 2 * Mathf.Deg2Rad) * nearClipPlane;
		float horizontalFov = verticalFov * camera.aspect;
		
		lowerRight = cameraPos + cameraTransform.right * horizontalFov - cameraTransform.up * verticalFov + cameraTransform.forward * nearClipPlane;
		lowerLeft = cameraPos - cameraTransform.right * horizontalFov - cameraTransform.up * verticalFov + cameraTransform.forward * nearClipPlane; 
		upperRight = cameraPos + cameraTransform.right * horizontalFov + cameraTransform.up * verticalFov + cameraTransform.forward * nearClipPlane;
		upperLeft = cameraPos - cameraTransform.right * horizontalFov + cameraTransform.up * verticalFov + cameraTransform.forward * nearClipPlane;
	}
}
