// Stand-in for the Unity engine (UnityEngine): renderers, meshes and lights; they keep their settings and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material[] m_sharedMaterials = new Material[0];
		private bool m_instanced;

		public bool enabled { get; set; } = true;

		public bool isVisible
		{
			// True whenever the renderer is enabled and its object is active. Unity's isVisible is
			// true only while some camera actually sees the renderer.
			get { return enabled && gameObject.activeInHierarchy; }
		}

		public bool castShadows { get; set; } = true;

		public bool receiveShadows { get; set; } = true;

		public int sortingOrder { get; set; }

		public string sortingLayerName { get; set; } = "Default";

		internal override void OnCloned(Component original)
		{
			m_sharedMaterials = (Material[])m_sharedMaterials.Clone();
			m_instanced = false;
		}

		public Material sharedMaterial
		{
			get { return m_sharedMaterials.Length > 0 ? m_sharedMaterials[0] : null; }
			set { sharedMaterials = new Material[] { value }; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_sharedMaterials.Clone(); }
			set { m_sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0]; m_instanced = false; }
		}

		// The renderer's own copies of its materials, made on first use as the engine does.
		public Material material
		{
			get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
			set { materials = new Material[] { value }; }
		}

		public Material[] materials
		{
			get
			{
				if (!m_instanced)
				{
					for (int i = 0; i < m_sharedMaterials.Length; i++)
					{
						if (m_sharedMaterials[i] != null)
						{
							m_sharedMaterials[i] = m_sharedMaterials[i].Copy();
						}
					}
					m_instanced = true;
				}
				return (Material[])m_sharedMaterials.Clone();
			}
			set
			{
				m_sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
				m_instanced = true;
			}
		}

		public Bounds bounds
		{
			get
			{
				MeshFilter mf = GetComponent<MeshFilter>();
				Bounds local = mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
				// Rotation here only moves the centre, and the size is scaled but never widened
				// for a rotated box. Unity's bounds are a world-space box enclosing the rotated
				// mesh.
				return new Bounds(transform.TransformPoint(local.center), Vector3.Scale(local.size, transform.lossyScale));
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public sealed class LineRenderer : Renderer
	{
		private Vector3[] m_positions = new Vector3[2];

		internal override void OnCloned(Component original)
		{
			base.OnCloned(original);
			m_positions = (Vector3[])m_positions.Clone();
		}

		public int positionCount
		{
			get { return m_positions.Length; }
			set { System.Array.Resize(ref m_positions, System.Math.Max(0, value)); }
		}

		// Grows the line when the index is past its end, so a line set up point by point keeps every point.
		public void SetPosition(int index, Vector3 position)
		{
			if (index >= m_positions.Length)
			{
				positionCount = index + 1;
			}
			m_positions[index] = position;
		}

	}

	public sealed class Skybox : Behaviour
	{
		public Material material { get; set; }
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
	}

	public sealed class MeshFilter : Component
	{
		private Mesh m_mesh;

		public Mesh sharedMesh { get; set; }

		public Mesh mesh
		{
			get
			{
				if (m_mesh == null && sharedMesh != null)
				{
					m_mesh = Instantiate(sharedMesh);
				}
				return m_mesh ?? sharedMesh;
			}
			set
			{
				m_mesh = value;
				sharedMesh = value;
			}
		}
	}

	public sealed class Mesh : Object
	{
		private Vector3[] m_vertices = new Vector3[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])m_vertices.Clone(); }
			set { m_vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
		}

		public int[] triangles { get; set; } = new int[0];

		public Vector2[] uv { get; set; } = new Vector2[0];

		public Color[] colors { get; set; } = new Color[0];

		public Bounds bounds { get; set; }

		public int vertexCount
		{
			get { return m_vertices.Length; }
		}

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0)
			{
				bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Bounds b = new Bounds(m_vertices[0], Vector3.zero);
			foreach (Vector3 v in m_vertices)
			{
				b.Encapsulate(v);
			}
			bounds = b;
		}

		/// <summary>
		/// Does nothing in this stub, which keeps no normals, while Unity computes vertex normals
		/// from the vertices and triangles.
		/// </summary>
		public void RecalculateNormals()
		{
		}

		public void Clear()
		{
			m_vertices = new Vector3[0];
			triangles = new int[0];
			uv = new Vector2[0];
			colors = new Color[0];
			bounds = new Bounds(Vector3.zero, Vector3.zero);
		}
	}

	public enum LightType
	{
		Spot = 0,
		Directional = 1,
		Point = 2
	}

	public sealed class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
	}
}
