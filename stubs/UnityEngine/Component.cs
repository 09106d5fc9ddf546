// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour with their engine messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Component : Object
	{
		internal GameObject m_GameObject;
		internal bool m_EngineAwoken;

		public GameObject gameObject { get { return m_GameObject; } }

		public Transform transform { get { return m_GameObject == null ? null : m_GameObject.transform; } }

		public string tag
		{
			get { return m_GameObject.tag; }
			set { m_GameObject.tag = value; }
		}

		public bool CompareTag(string tag) { return m_GameObject.CompareTag(tag); }

		public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return m_GameObject.GetComponent(type); }
		public Component[] GetComponents(Type type) { return m_GameObject.GetComponents(type); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public Component GetComponentInChildren(Type type) { return m_GameObject.GetComponentInChildren(type); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return m_GameObject.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public Component GetComponentInParent(Type type) { return m_GameObject.GetComponentInParent(type); }
		public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
		public Component[] GetComponentsInParent(Type type, bool includeInactive = false) { return m_GameObject.GetComponentsInParent(type, includeInactive); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInParent<T>(includeInactive); }

		public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { m_GameObject.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_GameObject.SendMessageUpwards(methodName, value, options); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { m_GameObject.SendMessageUpwards(methodName, options); }
		public void BroadcastMessage(string methodName) { m_GameObject.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object parameter) { m_GameObject.BroadcastMessage(methodName, parameter); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { m_GameObject.BroadcastMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_GameObject.BroadcastMessage(methodName, parameter, options); }

		internal virtual void EngineActivate()
		{
			m_EngineAwoken = true;
		}

		internal virtual void EngineDeactivate() { }

		internal virtual void EngineDestroy(bool wasActive)
		{
			if (!(this is Transform)) m_GameObject.RemoveComponent(this);
			base.DestroyNow();
		}

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			if (this is Transform) return;
			EngineDestroy(m_GameObject != null && m_GameObject.activeInHierarchy);
		}
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (m_EngineAwoken && !m_Destroyed && gameObject.activeInHierarchy) OnEngineEnabledChanged(value);
			}
		}

		public bool isActiveAndEnabled { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; } }

		internal virtual void OnEngineEnabledChanged(bool value) { }
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> m_EngineCoroutines = new List<Coroutine>();
		internal bool m_EngineStarted;

		public bool useGUILayout { get; set; } = true;

		public static void print(object message) { Debug.Log(message); }

		internal override void EngineActivate()
		{
			bool first = !m_EngineAwoken;
			m_EngineAwoken = true;
			if (first)
			{
				EngineHost.Register(this);
				EngineHost.Invoke(this, "Awake", null, false);
				if (m_Destroyed || !gameObject.activeInHierarchy) return;
			}
			if (enabled) EngineHost.Invoke(this, "OnEnable", null, false);
		}

		internal override void EngineDeactivate()
		{
			if (m_EngineAwoken && enabled) EngineHost.Invoke(this, "OnDisable", null, false);
			StopAllCoroutines();
		}

		internal override void OnEngineEnabledChanged(bool value)
		{
			EngineHost.Invoke(this, value ? "OnEnable" : "OnDisable", null, false);
		}

		internal override void EngineDestroy(bool wasActive)
		{
			if (wasActive && m_EngineAwoken && enabled) EngineHost.Invoke(this, "OnDisable", null, false);
			StopAllCoroutines();
			if (m_EngineAwoken) EngineHost.Invoke(this, "OnDestroy", null, false);
			EngineHost.Unregister(this);
			base.EngineDestroy(wasActive);
		}

		// ---- Coroutines --------------------------------------------------------------------

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new ArgumentNullException("routine");
			var co = new Coroutine(this, routine);
			if (m_Destroyed || !gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				co.m_Done = true;
				return co;
			}
			m_EngineCoroutines.Add(co);
			co.Step();
			return co;
		}

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			object result = EngineHost.InvokeResult(this, methodName, value);
			if (result is IEnumerator e) return StartCoroutine(e);
			Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
			return null;
		}

		public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine co in m_EngineCoroutines.ToArray())
			{
				if (co.methodName == methodName) co.Stop();
			}
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine co in m_EngineCoroutines.ToArray())
			{
				if (co.m_Root == routine) co.Stop();
			}
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null) routine.Stop();
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine co in m_EngineCoroutines.ToArray()) co.Stop();
		}

		// ---- Invoke ------------------------------------------------------------------------

		public void Invoke(string methodName, float time)
		{
			InvokeRepeating(methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			// Invokes run as coroutines here, so StopAllCoroutines also cancels them, unlike
			// Unity, where Invoke is kept apart from coroutines.
			Coroutine co = StartCoroutine(InvokeRoutine(methodName, time, repeatRate));
			co.m_InvokeName = methodName;
		}

		IEnumerator InvokeRoutine(string methodName, float time, float repeatRate)
		{
			if (time > 0f) yield return new WaitForSeconds(time);
			else yield return null;
			do
			{
				EngineHost.Invoke(this, methodName, null, false);
				if (repeatRate < 0f) yield break;
				yield return new WaitForSeconds(repeatRate);
			}
			while (true);
		}

		public void CancelInvoke()
		{
			foreach (Coroutine co in m_EngineCoroutines.ToArray())
			{
				if (co.m_InvokeName != null) co.Stop();
			}
		}

		public void CancelInvoke(string methodName)
		{
			foreach (Coroutine co in m_EngineCoroutines.ToArray())
			{
				if (co.m_InvokeName == methodName) co.Stop();
			}
		}

		public bool IsInvoking(string methodName)
		{
			return m_EngineCoroutines.Exists(co => co.m_InvokeName == methodName);
		}
	}
}
