// Stand-in for the Unity engine: renderers. They keep their materials and state and draw nothing.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		bool m_InstancedMaterials;

		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		public bool useLightProbes { get; set; }
		public Transform lightProbeAnchor { get; set; }
		public int lightmapIndex { get; set; } = -1;
		public Vector4 lightmapTilingOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";

		/// <summary>Whether some camera sees it: true while it is enabled on an active object.</summary>
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0) m_Materials = new Material[1];
				else m_Materials = (Material[])m_Materials.Clone();
				m_Materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_InstancedMaterials = false; }
		}

		/// <summary>The renderer's own copies of its materials, made on first use as Unity makes them.</summary>
		public Material material
		{
			get { return materials.Length > 0 ? m_Materials[0] : null; }
			set { sharedMaterial = value; m_InstancedMaterials = true; }
		}

		public Material[] materials
		{
			get
			{
				if (!m_InstancedMaterials)
				{
					m_Materials = Array.ConvertAll(m_Materials, m => m == null ? null : new Material(m) { name = m.name + " (Instance)" });
					m_InstancedMaterials = true;
				}
				return (Material[])m_Materials.Clone();
			}
			set { sharedMaterials = value; m_InstancedMaterials = true; }
		}

		/// <summary>
		/// Bounds here are only a box centred on the transform with its lossy scale as size, unlike
		/// Unity, which gives the world-space box of what the renderer draws.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }
		public bool updateWhenOffscreen { get; set; }
	}

	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[0];

		public bool useWorldSpace { get; set; } = true;
		internal Color m_StartColor = Color.white, m_EndColor = Color.white;
		internal float m_StartWidth = 1f, m_EndWidth = 1f;

		public void SetVertexCount(int count) { Array.Resize(ref m_Positions, Math.Max(0, count)); }

		public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }

		public void SetColors(Color start, Color end)
		{
			m_StartColor = start;
			m_EndColor = end;
		}

		public void SetWidth(float start, float end)
		{
			m_StartWidth = start;
			m_EndWidth = end;
		}
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; }
		public bool autodestruct { get; set; }
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

		public Mesh mesh
		{
			get
			{
				// The mesh getter here returns the shared mesh itself and only makes a new empty
				// one when none is set, unlike Unity, which gives the filter its own copy on first
				// use.
				if (m_Mesh == null) m_Mesh = new Mesh();
				return m_Mesh;
			}
			set { m_Mesh = value; }
		}
	}
}
