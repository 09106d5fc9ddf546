// Stand-in for the Unity engine: physics. There is no physics world: casts and overlaps test against the colliders'
// bounding boxes, colliders and bodies keep their state, a CharacterController moves its transform by the motion asked
// of it, and a rigidbody's forces change its velocity. Trigger and collision messages arrive only when the host or a
// test sends them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Ray
	{
		Vector3 m_Origin, m_Direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			m_Origin = origin;
			m_Direction = direction.normalized;
		}

		public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
		public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }

		public Vector3 GetPoint(float distance) { return m_Origin + m_Direction * distance; }

		public override string ToString() { return "Origin: " + m_Origin + ", Dir: " + m_Direction; }
	}

	public struct Bounds
	{
		Vector3 m_Center, m_Extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			m_Center = center;
			m_Extents = size * 0.5f;
		}

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
		public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
		public Vector3 min { get { return m_Center - m_Extents; } set { SetMinMax(value, max); } }
		public Vector3 max { get { return m_Center + m_Extents; } set { SetMinMax(min, value); } }

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			m_Extents = (max - min) * 0.5f;
			m_Center = min + m_Extents;
		}

		public void Encapsulate(Vector3 point) { SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point)); }

		public void Encapsulate(Bounds bounds)
		{
			Encapsulate(bounds.min);
			Encapsulate(bounds.max);
		}

		public void Expand(float amount) { m_Extents += new Vector3(amount, amount, amount) * 0.5f; }

		public bool Contains(Vector3 point)
		{
			Vector3 a = min, b = max;
			return point.x >= a.x && point.y >= a.y && point.z >= a.z && point.x <= b.x && point.y <= b.y && point.z <= b.z;
		}

		public bool Intersects(Bounds bounds)
		{
			Vector3 a = min, b = max, c = bounds.min, d = bounds.max;
			return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z;
		}

		public float SqrDistance(Vector3 point)
		{
			Vector3 closest = Vector3.Max(min, Vector3.Min(max, point));
			return (closest - point).sqrMagnitude;
		}

		public override string ToString() { return "Center: " + m_Center + ", Extents: " + m_Extents; }
	}

	public struct LayerMask
	{
		// Unity's built-in layers and the project's named ones; the others are "User Layer N" from 8 up.
		static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		static readonly string[] s_ProjectNames = { "Player1Model", "Player2Model", "Player3Model", "Player4Model" };
		const int k_FirstProjectLayer = 24;
		int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer > 31) return "";
			if (layer < s_Names.Length) return s_Names[layer];
			if (layer >= k_FirstProjectLayer && layer < k_FirstProjectLayer + s_ProjectNames.Length) return s_ProjectNames[layer - k_FirstProjectLayer];
			// Unity gives an empty string for any layer with no name set, so in Unity NameToLayer
			// and GetMask cannot find the "User Layer N" names that this stub answers to.
			return layer >= 8 ? "User Layer " + layer : "";
		}

		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < 32; i++)
			{
				if (!string.IsNullOrEmpty(layerName) && LayerToName(i) == layerName) return i;
			}
			return -1;
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				if (layer >= 0) mask |= 1 << layer;
			}
			return mask;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		/// <summary>
		/// This stub always gives the collider's transform, while Unity gives the attached
		/// rigidbody's transform when the collider has one.
		/// </summary>
		public Transform transform { get { return collider == null ? null : collider.transform; } }
		public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
	}

	public static class Physics
	{
		internal static readonly HashSet<long> s_IgnoredLayers = new HashSet<long>();
		internal static readonly HashSet<long> s_IgnoredColliders = new HashSet<long>();

		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;
		public const int IgnoreRaycastLayer = 4;

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hit;
			return Raycast(origin, direction, out hit, distance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, direction, 0f, distance, layerMask, null, out hitInfo);
		}

		public static bool Raycast(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) { return Raycast(ray.origin, ray.direction, distance, layerMask); }

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask);
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			var hits = new List<RaycastHit>();
			RaycastHit nearest;
			Cast(origin, direction, 0f, distance, layerMask, hits, out nearest);
			return hits.ToArray();
		}

		public static RaycastHit[] RaycastAll(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) { return RaycastAll(ray.origin, ray.direction, distance, layerMask); }

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, direction, radius, distance, layerMask, null, out hitInfo);
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return SphereCast(ray.origin, radius, ray.direction, out hitInfo, distance, layerMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hit;
			return Linecast(start, end, out hit, layerMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			return Colliders(layerMask).FindAll(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray();
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) { return OverlapSphere(position, radius, layerMask).Length > 0; }

		static List<Collider> Colliders(int layerMask)
		{
			var list = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0) list.Add(c);
			}
			return list;
		}

		/// <summary>
		/// Casts against the bounding box of every enabled collider on the mask's layers, grown by the radius; as in
		/// Unity, a collider the cast starts inside is not hit.
		/// </summary>
		static bool Cast(Vector3 origin, Vector3 direction, float radius, float distance, int layerMask, List<RaycastHit> all, out RaycastHit nearest)
		{
			nearest = new RaycastHit();
			bool found = false;
			Vector3 dir = direction.normalized;
			if (dir == Vector3.zero) return false;
			foreach (Collider c in Colliders(layerMask))
			{
				Bounds b = c.bounds;
				b.Expand(radius * 2f);
				if (b.Contains(origin)) continue;
				float enter = 0f, exit = distance;
				int axis = -1;
				bool miss = false;
				for (int i = 0; i < 3 && !miss; i++)
				{
					if (Mathf.Abs(dir[i]) < 1E-08f)
					{
						miss = origin[i] < b.min[i] || origin[i] > b.max[i];
						continue;
					}
					float t1 = (b.min[i] - origin[i]) / dir[i], t2 = (b.max[i] - origin[i]) / dir[i];
					if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
					if (t1 > enter) { enter = t1; axis = i; }
					exit = Mathf.Min(exit, t2);
					miss = enter > exit;
				}
				if (miss || axis < 0) continue;
				var normal = Vector3.zero;
				normal[axis] = -Mathf.Sign(dir[axis]);
				// For a sphere cast, point is where the sphere's centre reaches the grown box and
				// normal is that box face's normal, while Unity reports the point and surface
				// normal where the sphere touches the collider.
				var hit = new RaycastHit { point = origin + dir * enter, normal = normal, distance = enter, collider = c };
				if (all != null) all.Add(hit);
				if (!found || enter < nearest.distance) nearest = hit;
				found = true;
			}
			return found;
		}

		static long Pair(int a, int b) { return a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a; }

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			if (ignore) s_IgnoredLayers.Add(Pair(layer1, layer2));
			else s_IgnoredLayers.Remove(Pair(layer1, layer2));
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return s_IgnoredLayers.Contains(Pair(layer1, layer2)); }

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			long key = Pair(collider1.GetInstanceID(), collider2.GetInstanceID());
			if (ignore) s_IgnoredColliders.Add(key);
			else s_IgnoredColliders.Remove(key);
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		/// <summary>World bounds from the transform: a unit box at the object's position, scaled.</summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			RaycastHit[] hits = Physics.RaycastAll(ray, distance, 1 << gameObject.layer);
			hitInfo = Array.Find(hits, h => h.collider == this);
			return hitInfo.collider != null;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		/// <summary>
		/// Rotation is left out, so a turned box keeps the bounds of an unturned one, while Unity's
		/// bounds enclose the box as rotated.
		/// </summary>
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); } }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
				return new Bounds(transform.TransformPoint(center), Vector3.one * (r * 2f));
			}
		}
	}

	[Flags]
	public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	public class CharacterController : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public float slopeLimit { get; set; } = 45f;
		public float stepOffset { get; set; } = 0.3f;
		public bool detectCollisions { get; set; } = true;
		public Vector3 velocity { get; private set; }

		/// <summary>Whether the last move touched the ground; nothing collides here, so the host or a test sets it.</summary>
		public bool isGrounded { get; set; }

		public CollisionFlags collisionFlags { get; private set; }

		/// <summary>Moves the transform by the whole motion: there is nothing to collide with.</summary>
		public CollisionFlags Move(Vector3 motion)
		{
			transform.position += motion;
			velocity = Time.deltaTime > 0f ? motion / Time.deltaTime : Vector3.zero;
			collisionFlags = CollisionFlags.None;
			return collisionFlags;
		}

		public bool SimpleMove(Vector3 speed)
		{
			// The whole speed, y included, is applied and no gravity is added, while Unity's
			// SimpleMove ignores the y part of the speed and applies gravity itself.
			Move(speed * Time.deltaTime);
			return isGrounded;
		}

		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), new Vector3(radius * 2f, height, radius * 2f)); } }
	}

	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public bool detectCollisions { get; set; } = true;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		/// <summary>
		/// MovePosition and MoveRotation set the transform at once, while in Unity the body reaches
		/// the new position or rotation during the next physics step.
		/// </summary>
		public void MovePosition(Vector3 position) { transform.position = position; }
		public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

		/// <summary>Changes the velocity as the force applied over one physics step would.</summary>
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic) return;
			switch (mode)
			{
				case ForceMode.Force: velocity += force * (Time.fixedDeltaTime / mass); break;
				case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				default: velocity += force; break;
			}
		}

		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }

		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
		{
			Vector3 dir = position - explosionPosition;
			float falloff = explosionRadius > 0f ? Mathf.Clamp01(1f - dir.magnitude / explosionRadius) : 1f;
			// Unity applies upwardsModifier by lowering the explosion's position rather than by
			// tilting the direction, and its force can also spin the body, while here only the
			// velocity changes.
			AddForce((dir.normalized + Vector3.up * upwardsModifier).normalized * (explosionForce * falloff), mode);
		}

		public void Sleep() { velocity = angularVelocity = Vector3.zero; }
		public void WakeUp() { }
	}
}
