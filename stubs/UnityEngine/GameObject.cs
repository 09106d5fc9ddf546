// Stand-in for the Unity engine: GameObject with components, active state through the hierarchy, tags and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class GameObject : Object
	{
		internal static readonly List<GameObject> s_All = new List<GameObject>();

		internal readonly List<Component> m_Components = new List<Component>();
		bool m_ActiveSelf = true;
		internal bool m_IsPrefab;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, new Type[0]) { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			s_All.Add(this);
			m_Components.Add(new Transform { m_GameObject = this });
			foreach (Type t in components) AddComponent(t);
		}

		internal GameObject(string name, bool prefab) : this(name)
		{
			m_IsPrefab = prefab;
		}

		public GameObject gameObject { get { return this; } }

		public Transform transform { get { return (Transform)m_Components[0]; } }

		/// <summary>
		/// Any int is kept here, unlike Unity, where a layer outside 0 to 31 is rejected with an
		/// error.
		/// </summary>
		public int layer { get; set; }

		public string tag
		{
			get { return m_Tag; }
			// Any string is accepted here, unlike Unity, which throws a UnityException when the
			// tag is not defined in the tag manager.
			set { m_Tag = value; }
		}

		public bool CompareTag(string tag) { return m_Tag == tag; }

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed || !m_ActiveSelf) return false;
				Transform parent = transform.parent;
				return parent == null ? !m_IsPrefab : parent.gameObject.activeInHierarchy;
			}
		}

		[Obsolete("Use activeSelf, activeInHierarchy or SetActive")]
		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public bool isStatic { get; set; }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			bool wasActive = activeInHierarchy;
			m_ActiveSelf = value;
			if (wasActive != activeInHierarchy) OnHierarchyActiveChanged(!wasActive);
		}

		public void SetActiveRecursively(bool state)
		{
			foreach (Transform t in GetComponentsInChildren<Transform>(true)) t.gameObject.SetActive(state);
		}

		internal void OnHierarchyActiveChanged(bool nowActive)
		{
			foreach (Component c in m_Components.ToArray())
			{
				// A component that switches its object off while waking stops the others waking.
				if (nowActive && !activeInHierarchy) return;
				if (c.m_Destroyed) continue;
				if (nowActive) c.EngineActivate();
				else c.EngineDeactivate();
			}
			foreach (Transform child in transform.ChildrenSnapshot())
			{
				if (nowActive && !activeInHierarchy) return;
				if (child.gameObject.m_ActiveSelf) child.gameObject.OnHierarchyActiveChanged(nowActive);
			}
		}

		internal void AwakeHierarchy()
		{
			if (activeInHierarchy) OnHierarchyActiveChanged(true);
		}

		// ---- Components --------------------------------------------------------------------

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform)) return transform;
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Object.FillSerializedDefaults(c, 0);
			c.m_GameObject = this;
			m_Components.Add(c);
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (needed != null && GetComponent(needed) == null) AddComponent(needed);
				}
			}
			if (activeInHierarchy) c.EngineActivate();
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(string className)
		{
			Type t = EngineHost.FindType(className);
			return t == null ? null : AddComponent(t);
		}

		internal Component CloneComponentShell(Component original)
		{
			if (original is Transform) return transform;
			Component c = (Component)Activator.CreateInstance(original.GetType(), true);
			c.m_GameObject = this;
			m_Components.Add(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && c.GetType().Name == type) return c;
			}
			return null;
		}

		public Component[] GetComponents(Type type)
		{
			var list = new List<Component>();
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
			}
			return list.ToArray();
		}

		public T[] GetComponents<T>()
		{
			return Array.ConvertAll(GetComponents(typeof(T)), c => (T)(object)c);
		}

		public Component GetComponentInChildren(Type type)
		{
			Component[] found = GetComponentsInChildren(type, false);
			return found.Length > 0 ? found[0] : null;
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T));
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var list = new List<Component>();
			CollectInChildren(type, includeInactive, list);
			return list.ToArray();
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !activeInHierarchy) return;
			list.AddRange(GetComponents(type));
			foreach (Transform child in transform.ChildrenSnapshot()) child.gameObject.CollectInChildren(type, includeInactive, list);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)(object)c);
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				Component c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
		{
			var list = new List<Component>();
			for (Transform t = transform; t != null; t = t.parent)
			{
				if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents(type));
			}
			return list.ToArray();
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			return Array.ConvertAll(GetComponentsInParent(typeof(T), includeInactive), c => (T)(object)c);
		}

		// ---- Messages ----------------------------------------------------------------------

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = activeInHierarchy && Deliver(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				if (t.gameObject.activeInHierarchy) received |= t.gameObject.Deliver(methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }

		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = false;
			foreach (Transform t in GetComponentsInChildren<Transform>(false)) received |= t.gameObject.Deliver(methodName, parameter);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		internal bool Deliver(string methodName, object value)
		{
			bool received = false;
			foreach (Component c in m_Components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.m_Destroyed) received |= EngineHost.Invoke(mb, methodName, value, true);
			}
			return received;
		}

		// ---- Finding -----------------------------------------------------------------------

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject go in s_All.ToArray())
				{
					if (go.activeInHierarchy && go.transform.parent == null && go.name == parts[0])
					{
						Transform found = parts.Length > 1 ? go.transform.Find(parts[1]) : go.transform;
						if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
					}
				}
				return null;
			}
			foreach (GameObject go in s_All.ToArray())
			{
				if (go.activeInHierarchy && go.name == name) return go;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		/// <summary>
		/// Any tag can be searched for here, and a tag no object carries just gives an empty array,
		/// while Unity throws a UnityException for a tag that is not defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return s_All.FindAll(go => go.activeInHierarchy && go.m_Tag == tag).ToArray();
		}

		// ---- Engine internals --------------------------------------------------------------

		internal static GameObject CloneHierarchy(GameObject original, Transform parent, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(original.name);
			copy.m_ActiveSelf = original.m_ActiveSelf;
			copy.m_Tag = original.m_Tag;
			copy.layer = original.layer;
			copy.isStatic = original.isStatic;
			map[original] = copy;
			if (parent != null) copy.transform.EngineSetParent(parent);
			foreach (Component c in original.m_Components)
			{
				if (!c.m_Destroyed) map[c] = copy.CloneComponentShell(c);
			}
			foreach (Transform child in original.transform.ChildrenSnapshot()) CloneHierarchy(child.gameObject, copy.transform, map);
			return copy;
		}

		internal void RemoveComponent(Component c)
		{
			m_Components.Remove(c);
		}

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			bool wasActive = activeInHierarchy;
			foreach (Transform child in transform.ChildrenSnapshot()) child.gameObject.DestroyNow();
			foreach (Component c in m_Components.ToArray())
			{
				if (!c.m_Destroyed && !(c is Transform)) c.EngineDestroy(wasActive);
			}
			Transform t = transform;
			t.EngineSetParent(null);
			s_All.Remove(this);
			base.DestroyNow();
			t.EngineDestroy(wasActive);
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}
}
