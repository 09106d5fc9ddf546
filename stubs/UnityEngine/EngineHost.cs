// Stand-in for the Unity engine: the frame loop and message dispatch. EngineHost is not a Unity API: it is the
// one host-facing entry point, through which a host program or a test advances frames as the engine would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		internal enum Phase { AfterFixedUpdate, AfterUpdate, EndOfFrame }

		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo[]> s_Methods = new Dictionary<string, MethodInfo[]>();
		static string s_PendingLevel;
		static AsyncOperation s_PendingOperation;
		static readonly List<Action> s_NextFrame = new List<Action>();
		static readonly Dictionary<string, int> s_LevelIndices = new Dictionary<string, int>();

		/// <summary>Advances the engine by one frame of <paramref name="deltaTime"/> unscaled seconds.</summary>
		public static void Frame(float deltaTime = 1f / 60f)
		{
			Time.Advance(deltaTime);
			Input.NewFrame();
			RunNextFrameActions();
			RunStarts();
			while (Time.NextFixedStep())
			{
				Broadcast("FixedUpdate");
				ResumeCoroutines(Phase.AfterFixedUpdate);
			}
			RunStarts();
			Broadcast("Update");
			ResumeCoroutines(Phase.AfterUpdate);
			Animation.AdvanceAll(Time.deltaTime);
			Broadcast("LateUpdate");
			Camera.RenderAll();
			GUI.s_Drawn.Clear();
			Broadcast("OnGUI");
			drawnGUI = GUI.s_Drawn.ToArray();
			ResumeCoroutines(Phase.EndOfFrame);
			ProcessDestroyQueue();
			ProcessLevelLoad();
		}

		/// <summary>Runs frames until <paramref name="condition"/> holds or <paramref name="maxFrames"/> have run.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames = 600, float deltaTime = 1f / 60f)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition()) return true;
				Frame(deltaTime);
			}
			return condition();
		}

		/// <summary>Makes a GameObject that stands for a prefab asset: it is outside the scene, gets no messages and
		/// survives level loads, and Instantiate makes live copies of it.</summary>
		public static GameObject NewPrefab(string name)
		{
			var go = new GameObject(name, true);
			go.m_DontDestroyOnLoad = true;
			return go;
		}

		/// <summary>The texts of the labels, boxes and buttons that OnGUI drew in the last frame.</summary>
		public static IList<string> drawnGUI { get; private set; } = new string[0];

		/// <summary>Makes the next GUI button drawn with this text return true, once, as a click on it would.</summary>
		public static void ClickGUIButton(string label)
		{
			GUI.s_Clicks.Add(label);
		}

		/// <summary>Destroys every object and clears the engine's state, as a fresh start of the program would.</summary>
		public static void Reset()
		{
			foreach (GameObject go in GameObject.s_All.ToArray())
			{
				if (go.transform.parent == null) go.DestroyNow();
			}
			foreach (Object o in Object.s_Live.ToArray()) o.DestroyNow();
			s_Behaviours.Clear();
			s_DestroyQueue.Clear();
			s_PendingLevel = null;
			s_PendingOperation = null;
			Time.Reset();
			Application.s_LoadedLevelName = "";
			Application.s_LoadedLevel = 0;
			Application.isQuitting = false;
			Application.platform = RuntimePlatform.LinuxPlayer;
			Input.Reset();
			PlayerPrefs.Reload();
			s_NextFrame.Clear();
			GUI.s_Clicks.Clear();
			drawnGUI = new string[0];
			Network.Reset();
			MasterServer.Reset();
			Social.Reset();
			QualitySettings.Reset();
			SystemInfo.deviceModel = "Stand-in";
		}

		/// <summary>Runs an engine action at the start of the next frame, as network events arrive.</summary>
		internal static void AtNextFrame(Action action)
		{
			s_NextFrame.Add(action);
		}

		static void RunNextFrameActions()
		{
			Action[] actions = s_NextFrame.ToArray();
			s_NextFrame.Clear();
			foreach (Action a in actions) a();
		}

		/// <summary>Sends a message to every script of every active object, as Unity sends network messages.</summary>
		internal static void SendToAll(string message, object value)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (!mb.m_Destroyed && mb.gameObject.activeInHierarchy) Invoke(mb, message, value, true);
			}
		}

		internal static void Register(MonoBehaviour mb)
		{
			s_Behaviours.Add(mb);
		}

		internal static void Unregister(MonoBehaviour mb)
		{
			s_Behaviours.Remove(mb);
		}

		static void RunStarts()
		{
			bool again = true;
			while (again)
			{
				again = false;
				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				{
					if (mb.m_EngineStarted || mb.m_Destroyed || !mb.isActiveAndEnabled) continue;
					mb.m_EngineStarted = true;
					again = true;
					Invoke(mb, "Start", null, false);
				}
			}
		}

		static void Broadcast(string message)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.m_EngineStarted && !mb.m_Destroyed && mb.isActiveAndEnabled) Invoke(mb, message, null, false);
			}
		}

		static void ResumeCoroutines(Phase phase)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				foreach (Coroutine co in mb.m_EngineCoroutines.ToArray())
				{
					if (co.CanResume(phase)) co.Step();
				}
			}
		}

		internal static void QueueDestroy(Object obj, float time)
		{
			s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, time));
		}

		static void ProcessDestroyQueue()
		{
			foreach (KeyValuePair<Object, float> pair in s_DestroyQueue.ToArray())
			{
				if (pair.Value > Time.time) continue;
				s_DestroyQueue.Remove(pair);
				if (pair.Key != null) pair.Key.DestroyNow();
			}
		}

		// ---- Levels ------------------------------------------------------------------------

		internal static AsyncOperation QueueLevelLoad(string name)
		{
			s_PendingLevel = name;
			s_PendingOperation = new AsyncOperation();
			return s_PendingOperation;
		}

		internal static int LevelIndex(string name)
		{
			if (!s_LevelIndices.TryGetValue(name, out int index))
			{
				index = s_LevelIndices.Count;
				s_LevelIndices[name] = index;
			}
			return index;
		}

		internal static string LevelName(int index)
		{
			foreach (KeyValuePair<string, int> pair in s_LevelIndices)
			{
				if (pair.Value == index) return pair.Key;
			}
			return "Level" + index;
		}

		static void ProcessLevelLoad()
		{
			if (s_PendingLevel == null) return;
			string level = s_PendingLevel;
			AsyncOperation op = s_PendingOperation;
			s_PendingLevel = null;
			s_PendingOperation = null;
			foreach (GameObject go in GameObject.s_All.ToArray())
			{
				if (!go.m_Destroyed && go.transform.parent == null && !go.m_DontDestroyOnLoad && (go.hideFlags & HideFlags.DontSaveInBuild) == 0) go.DestroyNow();
			}
			Application.s_LoadedLevelName = level;
			Application.s_LoadedLevel = LevelIndex(level);
			Time.OnLevelLoaded();
			op.m_IsDone = true;
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (!mb.m_Destroyed && mb.gameObject.activeInHierarchy) Invoke(mb, "OnLevelWasLoaded", Application.s_LoadedLevel, false);
			}
		}

		// ---- Messages ----------------------------------------------------------------------

		internal static Type FindType(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name, false);
				if (t != null) return t;
			}
			return null;
		}

		static MethodInfo[] FindMethods(Type type, string name)
		{
			string key = type.AssemblyQualifiedName + ":" + name;
			if (s_Methods.TryGetValue(key, out MethodInfo[] found)) return found;
			var list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsAbstract || m.ContainsGenericParameters || m.GetParameters().Length > 1) continue;
					if (list.Exists(o => o.GetParameters().Length == m.GetParameters().Length && m.GetBaseDefinition() == o.GetBaseDefinition())) continue;
					list.Add(m);
				}
			}
			found = list.ToArray();
			s_Methods[key] = found;
			return found;
		}

		static MethodInfo Choose(MonoBehaviour target, string name, object value)
		{
			MethodInfo none = null, one = null;
			foreach (MethodInfo m in FindMethods(target.GetType(), name))
			{
				ParameterInfo[] p = m.GetParameters();
				if (p.Length == 0) none = none ?? m;
				else if (one == null && (value == null ? !p[0].ParameterType.IsValueType || value == null : p[0].ParameterType.IsInstanceOfType(value))) one = m;
			}
			return value != null ? one ?? none : none ?? one;
		}

		/// <summary>Calls a message on a behaviour, as the engine does; true if it has such a method.</summary>
		internal static bool Invoke(MonoBehaviour target, string name, object value, bool isMessage)
		{
			MethodInfo m = Choose(target, name, value);
			if (m == null) return false;
			Call(target, m, value);
			return true;
		}

		internal static object InvokeResult(MonoBehaviour target, string name, object value)
		{
			MethodInfo m = Choose(target, name, value);
			if (m == null) return null;
			object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
			return m.Invoke(target, args);
		}

		static void Call(MonoBehaviour target, MethodInfo m, object value)
		{
			ParameterInfo[] p = m.GetParameters();
			object[] args = null;
			if (p.Length == 1)
			{
				object arg = value;
				if (arg == null && p[0].ParameterType.IsValueType) arg = Activator.CreateInstance(p[0].ParameterType);
				args = new[] { arg };
			}
			try
			{
				object result = m.Invoke(target, args);
				if (result is IEnumerator routine && !target.m_Destroyed && target.gameObject.activeInHierarchy) target.StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}
	}
}
