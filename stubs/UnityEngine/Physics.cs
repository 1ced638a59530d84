// Stand-in for the Unity engine (UnityEngine): colliders, rigidbodies, layers and physics queries that test the enabled colliders' world bounds; nothing is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		// Unity's built-in layers; the project's own layers follow from 8 on.
		private static readonly string[] s_names =
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Ground", "Platform", "Wall", "Contender", "Hero", "Bullet", "Bird"
		};

		private int m_Mask;

		public int value
		{
			get { return m_Mask; }
			set { m_Mask = value; }
		}

		public static implicit operator int(LayerMask mask)
		{
			return mask.m_Mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask m;
			m.m_Mask = intVal;
			return m;
		}

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			return Array.IndexOf(s_names, layerName);
		}

		public static string LayerToName(int layer)
		{
			return layer >= 0 && layer < s_names.Length ? s_names[layer] : string.Empty;
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				if (layer >= 0)
				{
					mask |= 1 << layer;
				}
			}
			return mask;
		}
	}

	public class Collider : Component
	{
		private bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}

		public bool isTrigger { get; set; }

		public Rigidbody attachedRigidbody
		{
			get { return GetComponentInParent<Rigidbody>(); }
		}

		// The axis-aligned box around the collider's local shape.
		internal virtual Bounds LocalBounds
		{
			get { return new Bounds(Vector3.zero, Vector3.one); }
		}

		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds;
				Vector3 mn = local.min;
				Vector3 mx = local.max;
				Transform t = transform;
				Bounds world = new Bounds(t.TransformPoint(mn), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z);
					world.Encapsulate(t.TransformPoint(corner));
				}
				return world;
			}
		}

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			return bounds.ClosestPoint(position);
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return Physics.RayAgainst(this, ray, maxDistance, 0f, out hitInfo);
		}
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds LocalBounds
		{
			get { return new Bounds(center, size); }
		}
	}

	public sealed class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override Bounds LocalBounds
		{
			get { return new Bounds(center, Vector3.one * radius * 2f); }
		}
	}

	public sealed class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;

		internal override Bounds LocalBounds
		{
			get
			{
				Vector3 size = Vector3.one * radius * 2f;
				size[direction] = Mathf.Max(height, radius * 2f);
				return new Bounds(center, size);
			}
		}
	}

	public sealed class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public bool convex { get; set; }

		internal override Bounds LocalBounds
		{
			get { return sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero); }
		}
	}

	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	public sealed class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool detectCollisions { get; set; } = true;

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public void MovePosition(Vector3 position)
		{
			// The transform moves at once in this stub, whereas Unity applies a MovePosition
			// during the next physics update.
			transform.position = position;
		}

		public void MoveRotation(Quaternion rot)
		{
			transform.rotation = rot;
		}

		// Forces change the stored velocity; nothing moves the body by it.
		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic)
			{
				return;
			}
			switch (mode)
			{
				case ForceMode.Impulse:
					velocity += force / mass;
					break;
				case ForceMode.VelocityChange:
					velocity += force;
					break;
				case ForceMode.Acceleration:
					velocity += force * Time.fixedDeltaTime;
					break;
				default:
					velocity += force / mass * Time.fixedDeltaTime;
					break;
			}
		}

		public void AddForce(Vector3 force)
		{
			AddForce(force, ForceMode.Force);
		}

		public void Sleep()
		{
			velocity = Vector3.zero;
			angularVelocity = Vector3.zero;
		}

		public void WakeUp()
		{
		}
	}

	public struct RaycastHit
	{
		internal Collider m_Collider;

		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }

		public Collider collider
		{
			get { return m_Collider; }
		}

		public Transform transform
		{
			get { return m_Collider != null ? m_Collider.transform : null; }
		}

		public Rigidbody rigidbody
		{
			get { return m_Collider != null ? m_Collider.attachedRigidbody : null; }
		}
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~4;
		public const int AllLayers = ~0;
		public const int IgnoreRaycastLayer = 4;

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		private static List<Collider> Colliders(int layerMask)
		{
			List<Collider> result = new List<Collider>();
			foreach (GameObject go in GameObject.AllLive())
			{
				if (!go.activeInHierarchy || ((1 << go.layer) & layerMask) == 0)
				{
					continue;
				}
				foreach (Component c in go.m_components)
				{
					Collider col = c as Collider;
					if (col != null && col.enabled)
					{
						result.Add(col);
					}
				}
			}
			return result;
		}

		internal static bool RayAgainst(Collider c, Ray ray, float maxDistance, float radius, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			// The ray is tested against the collider's world axis-aligned box, and the normal
			// comes from a face of that box. For a sphere or a rotated collider, this can give
			// other hits, points and normals than Unity, which tests the exact collider shape.
			Bounds b = c.bounds;
			if (radius > 0f)
			{
				// For a sphere cast the box grows by the radius on each side, and the hit point
				// lies on that grown box. Unity sweeps a true sphere and reports the point on the
				// collider's surface.
				b.Expand(radius * 2f);
			}
			float d;
			// As in Unity, a collider that the ray starts inside (or on) is not hit.
			if (b.Contains(ray.origin) || !b.IntersectRay(ray, out d) || d > maxDistance)
			{
				return false;
			}
			Vector3 p = ray.GetPoint(d);
			hit.m_Collider = c;
			hit.distance = d;
			hit.point = p;
			hit.normal = FaceNormal(b, p, ray.direction);
			return true;
		}

		private static Vector3 FaceNormal(Bounds b, Vector3 p, Vector3 dir)
		{
			Vector3 rel = p - b.center;
			Vector3 ext = b.extents;
			int axis = 0;
			float best = -1f;
			for (int i = 0; i < 3; i++)
			{
				float v = ext[i] > 0f ? Mathf.Abs(rel[i]) / ext[i] : 0f;
				if (v > best)
				{
					best = v;
					axis = i;
				}
			}
			Vector3 n = Vector3.zero;
			n[axis] = rel[axis] != 0f ? Mathf.Sign(rel[axis]) : -Mathf.Sign(dir[axis]);
			return n;
		}

		private static bool Cast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			bool any = false;
			foreach (Collider c in Colliders(layerMask))
			{
				RaycastHit h;
				if (RayAgainst(c, ray, maxDistance, radius, out h) && (!any || h.distance < hitInfo.distance))
				{
					hitInfo = h;
					any = true;
				}
			}
			return any;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction)
		{
			RaycastHit h;
			return Cast(new Ray(origin, direction), 0f, out h, Mathf.Infinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
		{
			RaycastHit h;
			return Cast(new Ray(origin, direction), 0f, out h, maxDistance, DefaultRaycastLayers);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			RaycastHit h;
			return Cast(new Ray(origin, direction), 0f, out h, maxDistance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
		{
			return Cast(new Ray(origin, direction), 0f, out hitInfo, Mathf.Infinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
		{
			return Cast(new Ray(origin, direction), 0f, out hitInfo, maxDistance, DefaultRaycastLayers);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Cast(new Ray(origin, direction), 0f, out hitInfo, maxDistance, layerMask);
		}

		public static bool Raycast(Ray ray)
		{
			RaycastHit h;
			return Cast(ray, 0f, out h, Mathf.Infinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, float maxDistance)
		{
			RaycastHit h;
			return Cast(ray, 0f, out h, maxDistance, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, float maxDistance, int layerMask)
		{
			RaycastHit h;
			return Cast(ray, 0f, out h, maxDistance, layerMask);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			return Cast(ray, 0f, out hitInfo, Mathf.Infinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return Cast(ray, 0f, out hitInfo, maxDistance, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Cast(ray, 0f, out hitInfo, maxDistance, layerMask);
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Colliders(layerMask))
			{
				RaycastHit h;
				if (RayAgainst(c, ray, maxDistance, 0f, out h))
				{
					hits.Add(h);
				}
			}
			return hits.ToArray();
		}

		public static RaycastHit[] RaycastAll(Ray ray)
		{
			return RaycastAll(ray, Mathf.Infinity, DefaultRaycastLayers);
		}

		public static bool Linecast(Vector3 start, Vector3 end)
		{
			return Linecast(start, end, DefaultRaycastLayers);
		}

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask)
		{
			RaycastHit h;
			return Linecast(start, end, out h, layerMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo)
		{
			return Linecast(start, end, out hitInfo, DefaultRaycastLayers);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
		{
			Vector3 d = end - start;
			return Cast(new Ray(start, d), 0f, out hitInfo, d.magnitude, layerMask);
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Cast(ray, radius, out hitInfo, maxDistance, layerMask);
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance)
		{
			return Cast(ray, radius, out hitInfo, maxDistance, DefaultRaycastLayers);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Cast(new Ray(origin, direction), radius, out hitInfo, maxDistance, layerMask);
		}

		// The capsule is swept as a sphere from the middle of its two end points.
		public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			Vector3 half = (point2 - point1) * 0.5f;
			return Cast(new Ray((point1 + point2) * 0.5f, direction), radius + half.magnitude, out hitInfo, maxDistance, layerMask);
		}

		public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
		{
			return CapsuleCast(point1, point2, radius, direction, out hitInfo, maxDistance, DefaultRaycastLayers);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			return OverlapSphere(position, radius, AllLayers);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			List<Collider> result = new List<Collider>();
			foreach (Collider c in Colliders(layerMask))
			{
				// Distance is measured to the collider's bounds box, so near a corner of a round
				// or rotated collider a sphere can count as overlapping where Unity's exact shape
				// test would not.
				if (c.bounds.SqrDistance(position) <= radius * radius)
				{
					result.Add(c);
				}
			}
			return result.ToArray();
		}

		public static bool CheckSphere(Vector3 position, float radius)
		{
			return CheckSphere(position, radius, DefaultRaycastLayers);
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask)
		{
			foreach (Collider c in Colliders(layerMask))
			{
				if (c.bounds.SqrDistance(position) <= radius * radius)
				{
					return true;
				}
			}
			return false;
		}

		public static bool CheckCapsule(Vector3 start, Vector3 end, float radius)
		{
			return CheckCapsule(start, end, radius, DefaultRaycastLayers);
		}

		public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask)
		{
			foreach (Collider c in Colliders(layerMask))
			{
				Bounds b = c.bounds;
				if (SegmentDistanceSq(b, start, end) <= radius * radius)
				{
					return true;
				}
			}
			return false;
		}

		// Squared distance from the segment to the box, sampled along the segment.
		private static float SegmentDistanceSq(Bounds b, Vector3 start, Vector3 end)
		{
			float best = float.PositiveInfinity;
			const int steps = 16;
			for (int i = 0; i <= steps; i++)
			{
				best = Mathf.Min(best, b.SqrDistance(Vector3.Lerp(start, end, (float)i / steps)));
			}
			return best;
		}

		/// <summary>
		/// This is empty in this stub: the pair is not recorded and nothing is simulated, whereas
		/// Unity stores it and its simulated contacts then skip the pair.
		/// </summary>
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
		{
		}

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
		{
		}
	}
}
