// Stand-in for the Unity engine: Camera, with real projection maths from its transform, rect and the screen.
// It draws nothing; rendering a camera sends the render messages with Camera.current set.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	public enum TransparencySortMode { Default = 0, Perspective = 1, Orthographic = 2 }

	public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }

	public sealed class Camera : Behaviour
	{
		internal static readonly List<Camera> s_Cameras = new List<Camera>();
		Matrix4x4? m_Projection, m_WorldToCamera;
		float? m_Aspect;

		public Camera() { s_Cameras.Add(this); }

		public static Camera current { get; private set; }

		public static Camera main
		{
			get { return s_Cameras.Find(c => !c.m_Destroyed && c.isActiveAndEnabled && c.CompareTag("MainCamera")); }
		}

		public static Camera[] allCameras { get { return s_Cameras.FindAll(c => !c.m_Destroyed && c.isActiveAndEnabled).ToArray(); } }

		public static int allCamerasCount { get { return allCameras.Length; } }

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture { get; set; }
		public bool useOcclusionCulling { get; set; } = true;
		public bool hdr { get; set; }
		public TransparencySortMode transparencySortMode { get; set; }
		public DepthTextureMode depthTextureMode { get; set; }
		public float[] layerCullDistances { get; set; } = new float[32];

		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				Rect r = rect;
				return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
			}
			set
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
			}
		}

		public float pixelWidth { get { return pixelRect.width; } }
		public float pixelHeight { get { return pixelRect.height; } }

		public float aspect
		{
			get { return m_Aspect ?? (pixelHeight > 0f ? pixelWidth / pixelHeight : 1f); }
			set { m_Aspect = value; }
		}

		public void ResetAspect() { m_Aspect = null; }

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (m_Projection.HasValue) return m_Projection.Value;
				if (!orthographic) return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
				float h = orthographicSize, w = h * aspect;
				return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
			}
			set { m_Projection = value; }
		}

		public void ResetProjectionMatrix() { m_Projection = null; }

		/// <summary>World to camera space, in which the camera looks down -z as in OpenGL.</summary>
		public Matrix4x4 worldToCameraMatrix
		{
			get { return m_WorldToCamera ?? Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix; }
			set { m_WorldToCamera = value; }
		}

		public void ResetWorldToCameraMatrix() { m_WorldToCamera = null; }

		public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

		// ---- Space conversions -------------------------------------------------------------

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfH = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
			float halfW = halfH * aspect;
			float x = halfW == 0f ? 0f : local.x / halfW;
			float y = halfH == 0f ? 0f : local.y / halfH;
			return new Vector3((x + 1f) * 0.5f, (y + 1f) * 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float x = position.x * 2f - 1f, y = position.y * 2f - 1f;
			float halfH = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * position.z;
			var local = new Vector3(x * halfH * aspect, y * halfH, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.width == 0f ? 0f : (position.x - r.x) / r.width, r.height == 0f ? 0f : (position.y - r.y) / r.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

		public Ray ViewportPointToRay(Vector3 position)
		{
			position.z = nearClipPlane;
			Vector3 origin = ViewportToWorldPoint(position);
			Vector3 direction = orthographic ? transform.forward : origin - transform.position;
			return new Ray(origin, direction);
		}

		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

		// ---- Rendering ---------------------------------------------------------------------

		/// <summary>Draws nothing: sends the render messages a real render would, with Camera.current set.</summary>
		public void Render()
		{
			if (m_Destroyed) return;
			Camera previous = current;
			current = this;
			try
			{
				Notify(gameObject, "OnPreCull");
				Notify(gameObject, "OnPreRender");
				foreach (Renderer r in Object.FindObjectsOfType<Renderer>())
				{
					// Unity sends OnWillRenderObject only for renderers the camera would draw.
					// Here every enabled renderer on a layer in cullingMask gets it, with no
					// frustum or visibility test.
					if (r.enabled && (cullingMask & (1 << r.gameObject.layer)) != 0) Notify(r.gameObject, "OnWillRenderObject");
				}
				Notify(gameObject, "OnPostRender");
				SendRenderImage();
			}
			finally
			{
				current = previous;
			}
		}

		// Render messages reach enabled scripts only.
		static void Notify(GameObject go, string message)
		{
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
			{
				if (mb.isActiveAndEnabled) EngineHost.Invoke(mb, message, null, false);
			}
		}

		void SendRenderImage()
		{
			foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
			{
				if (!mb.isActiveAndEnabled) continue;
				MethodInfo m = mb.GetType().GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (m == null || m.GetParameters().Length != 2) continue;
				// Unity chains OnRenderImage effects, so one effect's destination feeds the next.
				// Here each script gets its own fresh temporary of the camera's pixel size as
				// source and targetTexture as destination, and the temporary is released after the
				// call.
				RenderTexture source = RenderTexture.GetTemporary((int)pixelWidth, (int)pixelHeight);
				try
				{
					m.Invoke(mb, new object[] { source, targetTexture });
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException ?? e);
				}
				RenderTexture.ReleaseTemporary(source);
			}
		}

		/// <summary>
		/// Unity renders with shaders replaced by the tag, but this stub ignores both arguments and
		/// does only what Render does.
		/// </summary>
		public void RenderWithShader(Shader shader, string replacementTag) { Render(); }

		/// <summary>
		/// This is empty in this stub, whereas Unity keeps the replacement shader for later
		/// renders.
		/// </summary>
		public void SetReplacementShader(Shader shader, string replacementTag) { }

		public void ResetReplacementShader() { }

		public void CopyFrom(Camera other)
		{
			Object.CopyFields(other, this, new Dictionary<Object, Object>());
		}

		internal static void RenderAll()
		{
			List<Camera> cameras = new List<Camera>(allCameras);
			cameras.Sort((a, b) => a.depth.CompareTo(b.depth));
			foreach (Camera c in cameras) c.Render();
		}

		internal override void EngineDestroy(bool wasActive)
		{
			s_Cameras.Remove(this);
			base.EngineDestroy(wasActive);
		}
	}
}
