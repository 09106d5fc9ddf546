// Stand-in for the Unity engine: coroutines and the objects they yield.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
		// Tells the engine's coroutine runner whether a coroutine that yielded this may go on.
		internal virtual bool EngineKeepWaiting { get { return false; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Root;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		internal string m_InvokeName;
		object m_Wait;
		int m_YieldFrame;
		float m_ResumeTime;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_Owner = owner;
			m_Root = routine;
			m_Stack.Push(routine);
		}

		internal string methodName
		{
			get
			{
				// Compiler-made iterator classes are named "<Method>d__N".
				string n = m_Root.GetType().Name;
				int end = n.IndexOf('>');
				return n.StartsWith("<") && end > 0 ? n.Substring(1, end - 1) : n;
			}
		}

		internal override bool EngineKeepWaiting { get { return !m_Done; } }

		internal void Stop()
		{
			m_Done = true;
			m_Owner.m_EngineCoroutines.Remove(this);
		}

		internal bool CanResume(EngineHost.Phase phase)
		{
			if (m_Done) return false;
			int frame = Time.frameCount;
			if (m_Wait is WaitForFixedUpdate) return phase == EngineHost.Phase.AfterFixedUpdate && Time.fixedStepCount > m_YieldFrame;
			if (m_Wait is WaitForEndOfFrame) return phase == EngineHost.Phase.EndOfFrame;
			if (phase != EngineHost.Phase.AfterUpdate) return false;
			if (m_Wait is WaitForSeconds) return frame > m_YieldFrame && Time.time >= m_ResumeTime;
			if (m_Wait is YieldInstruction y) return !y.EngineKeepWaiting;
			return frame > m_YieldFrame;
		}

		internal void Step()
		{
			while (!m_Done)
			{
				IEnumerator top = m_Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
					more = false;
					m_Stack.Clear();
				}
				if (!more)
				{
					if (m_Stack.Count > 0) m_Stack.Pop();
					if (m_Stack.Count == 0)
					{
						Stop();
						return;
					}
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					m_Stack.Push(nested);
					continue;
				}
				m_Wait = current;
				m_YieldFrame = (current is WaitForFixedUpdate) ? Time.fixedStepCount : Time.frameCount;
				if (current is WaitForSeconds w) m_ResumeTime = Time.time + w.m_Seconds;
				return;
			}
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;

		public bool isDone { get { return m_IsDone; } }

		/// <summary>
		/// Here this is 0 before the load and 1 after it, unlike Unity, which reports partial
		/// progress while an operation runs.
		/// </summary>
		public float progress { get { return m_IsDone ? 1f : 0f; } }

		public int priority { get; set; }

		/// <summary>
		/// In this stub the property only stores the value, but in Unity false holds a scene load
		/// at progress 0.9 until it is set back to true.
		/// </summary>
		public bool allowSceneActivation { get; set; } = true;

		internal override bool EngineKeepWaiting { get { return !m_IsDone; } }
	}
}
