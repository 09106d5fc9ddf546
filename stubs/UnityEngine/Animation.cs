// Stand-in for the Unity engine: legacy animation. Nothing is posed, but the play, cross-fade, blend and queue state
// works: states advance their time as frames run, stop at the end of a clip that does not loop, fade their weights and
// fire the clips' animation events.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Animation keeps named clips and builds one AnimationState per name when the states are first
	/// asked for, putting the component's own clip first. AdvanceAll steps every awake, active
	/// Animation and drops destroyed ones. Each step advances the states, then starts at most one
	/// queued state whose layer has no other enabled state that is not fading out. AnimationCurve
	/// serves only to give clips their length, through SetCurve.
	/// </summary>
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

	public enum AnimationBlendMode { Blend = 0, Additive = 1 }

	public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1, BasedOnClipBounds = 2, BasedOnUserBounds = 3 }

	public struct Keyframe
	{
		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}

		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
	}

	/// <summary>A curve through its keys, evaluated linearly between them and clamped outside them.</summary>
	public sealed class AnimationCurve
	{
		readonly List<Keyframe> m_Keys = new List<Keyframe>();

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return m_Keys.ToArray(); }
			set
			{
				m_Keys.Clear();
				m_Keys.AddRange(value ?? new Keyframe[0]);
				m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length { get { return m_Keys.Count; } }

		public Keyframe this[int index] { get { return m_Keys[index]; } }

		public int AddKey(float time, float value)
		{
			// If a key already exists at that time, this adds a duplicate and returns the index of
			// the first key at that time. Unity adds nothing in that case and returns -1.
			m_Keys.Add(new Keyframe(time, value));
			m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
			return m_Keys.FindIndex(k => k.time == time);
		}

		public float Evaluate(float time)
		{
			if (m_Keys.Count == 0) return 0f;
			if (time <= m_Keys[0].time) return m_Keys[0].value;
			for (int i = 1; i < m_Keys.Count; i++)
			{
				Keyframe a = m_Keys[i - 1], b = m_Keys[i];
				// Tangents are ignored here and neighbouring keys are joined by straight lines.
				// Unity instead interpolates between keys using their in and out tangents.
				if (time <= b.time) return b.time > a.time ? Mathf.Lerp(a.value, b.value, (time - a.time) / (b.time - a.time)) : b.value;
			}
			return m_Keys[m_Keys.Count - 1].value;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			// This gives the same straight line as Linear. Unity's curve has flat tangents at both
			// ends, so it eases in and out.
			return Linear(timeStart, valueStart, timeEnd, valueEnd);
		}
	}

	public sealed class AnimationEvent
	{
		public float time { get; set; }
		public string functionName { get; set; }
		public string stringParameter { get; set; }
		public float floatParameter { get; set; }
		public int intParameter { get; set; }
		public Object objectReferenceParameter { get; set; }
		public SendMessageOptions messageOptions { get; set; } = SendMessageOptions.RequireReceiver;
		public AnimationState animationState { get; internal set; }
	}

	public sealed class AnimationClip : Object
	{
		readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();
		float m_Length;

		/// <summary>The clip's length in seconds: the time of the last key of its curves.</summary>
		public float length { get { return m_Length; } }

		public float frameRate { get; set; } = 60f;

		public WrapMode wrapMode { get; set; }

		public Bounds localBounds { get; set; }

		public AnimationEvent[] events
		{
			get { return m_Events.ToArray(); }
			set
			{
				m_Events.Clear();
				m_Events.AddRange(value);
			}
		}

		public void AddEvent(AnimationEvent evt) { m_Events.Add(evt); }

		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			// Only the time of the curve's last key is kept, and only to set length; the curve
			// itself is dropped, so nothing is animated. Unity stores the curve and animates the
			// property from it.
			if (curve != null && curve.length > 0) m_Length = Mathf.Max(m_Length, curve[curve.length - 1].time);
		}

		public void ClearCurves() { m_Length = 0f; }
	}

	public sealed class AnimationState
	{
		readonly List<Transform> m_Mixing = new List<Transform>();
		internal readonly Animation m_Animation;
		internal float m_TargetWeight;
		internal float m_FadeSpeed;
		internal bool m_StopWhenFaded;
		bool m_Enabled;

		internal AnimationState(Animation animation, AnimationClip clip, string name)
		{
			m_Animation = animation;
			this.clip = clip;
			this.name = name;
		}

		public string name { get; set; }
		public AnimationClip clip { get; private set; }
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public float weight { get; set; }
		public int layer { get; set; }
		public AnimationBlendMode blendMode { get; set; }
		public WrapMode wrapMode { get; set; }
		public float length { get { return clip == null ? 0f : clip.length; } }

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				m_Enabled = value;
				if (!value) m_StopWhenFaded = false;
			}
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		public float normalizedSpeed
		{
			get { return length > 0f ? speed / length : 0f; }
			set { speed = value * length; }
		}

		internal WrapMode EffectiveWrapMode
		{
			get
			{
				if (wrapMode != WrapMode.Default) return wrapMode;
				if (clip != null && clip.wrapMode != WrapMode.Default) return clip.wrapMode;
				return m_Animation.wrapMode == WrapMode.Default ? WrapMode.Once : m_Animation.wrapMode;
			}
		}

		public void AddMixingTransform(Transform mix) { AddMixingTransform(mix, true); }

		public void AddMixingTransform(Transform mix, bool recursive)
		{
			// The recursive flag is ignored and the list is never read, so mixing transforms limit
			// nothing here. In Unity they restrict the state to those transforms, and to their
			// children when recursive is true.
			if (!m_Mixing.Contains(mix)) m_Mixing.Add(mix);
		}

		public void RemoveMixingTransform(Transform mix) { m_Mixing.Remove(mix); }

		internal void FadeTo(float target, float fadeLength, bool stopWhenFaded)
		{
			m_TargetWeight = target;
			m_StopWhenFaded = stopWhenFaded;
			m_FadeSpeed = fadeLength > 0f ? 1f / fadeLength : float.PositiveInfinity;
		}

		internal void Stop()
		{
			m_Enabled = false;
			m_StopWhenFaded = false;
			time = 0f;
			weight = 0f;
		}

		internal void Advance(float deltaTime)
		{
			if (!m_Enabled) return;
			if (weight != m_TargetWeight)
			{
				weight = float.IsPositiveInfinity(m_FadeSpeed) ? m_TargetWeight : Mathf.MoveTowards(weight, m_TargetWeight, m_FadeSpeed * deltaTime);
				if (weight <= 0f && m_StopWhenFaded)
				{
					Stop();
					return;
				}
			}
			float from = time;
			time += deltaTime * speed;
			FireEvents(from, time);
			WrapMode mode = EffectiveWrapMode;
			if ((mode == WrapMode.Once || mode == WrapMode.Default) && (speed >= 0f ? time >= length : time <= 0f)) Stop();
		}

		void FireEvents(float from, float to)
		{
			if (clip == null || length <= 0f || to <= from) return;
			WrapMode mode = EffectiveWrapMode;
			bool repeats = mode == WrapMode.Loop || mode == WrapMode.PingPong;
			foreach (AnimationEvent e in clip.events)
			{
				float t = e.time;
				if (repeats)
				{
					for (float cycle = Mathf.Floor(from / length) * length; cycle + t <= to; cycle += length)
					{
						if (cycle + t > from) Fire(e);
					}
				}
				else if (t > from && t <= to || from == 0f && t == 0f)
				{
					Fire(e);
				}
			}
		}

		void Fire(AnimationEvent e)
		{
			e.animationState = this;
			// Float and int parameters are never passed: the argument is the object reference if
			// set, else the string, else the event itself. Unity instead picks the argument from
			// the parameter type of the receiving method.
			object arg = e.objectReferenceParameter != null ? (object)e.objectReferenceParameter
				: e.stringParameter != null ? e.stringParameter : (object)e;
			m_Animation.gameObject.SendMessage(e.functionName, arg, e.messageOptions);
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		internal static readonly List<Animation> s_Animations = new List<Animation>();

		// The clips travel with the component when it is instantiated; each copy makes its own states from them.
		readonly List<KeyValuePair<string, AnimationClip>> m_Clips = new List<KeyValuePair<string, AnimationClip>>();
		readonly List<AnimationState> m_EngineStates = new List<AnimationState>();
		readonly List<KeyValuePair<AnimationState, float>> m_EngineQueue = new List<KeyValuePair<AnimationState, float>>();

		public Animation() { s_Animations.Add(this); }

		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }
		public bool animatePhysics { get; set; }
		public AnimationCullingType cullingType { get; set; }
		public Bounds localBounds { get; set; }

		List<AnimationState> States
		{
			get
			{
				if (clip != null && !m_Clips.Exists(p => p.Value == clip)) m_Clips.Insert(0, new KeyValuePair<string, AnimationClip>(clip.name, clip));
				foreach (KeyValuePair<string, AnimationClip> pair in m_Clips)
				{
					if (!m_EngineStates.Exists(s => s.name == pair.Key)) m_EngineStates.Add(new AnimationState(this, pair.Value, pair.Key));
				}
				return m_EngineStates;
			}
		}

		public AnimationState this[string name] { get { return States.Find(s => s.name == name); } }

		public bool isPlaying { get { return States.Exists(s => s.enabled); } }

		public bool IsPlaying(string name)
		{
			AnimationState state = this[name];
			return state != null && state.enabled;
		}

		public IEnumerator GetEnumerator() { return States.ToArray().GetEnumerator(); }

		public int GetClipCount() { return States.Count; }

		public AnimationClip GetClip(string name)
		{
			AnimationState state = this[name];
			return state == null ? null : state.clip;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip == null) throw new ArgumentNullException("clip");
			RemoveClip(newName);
			m_Clips.Add(new KeyValuePair<string, AnimationClip>(newName, clip));
		}

		public void RemoveClip(string clipName)
		{
			m_Clips.RemoveAll(p => p.Key == clipName);
			m_EngineStates.RemoveAll(s => s.name == clipName);
		}

		public void RemoveClip(AnimationClip clip)
		{
			foreach (KeyValuePair<string, AnimationClip> pair in m_Clips.ToArray())
			{
				if (pair.Value == clip) RemoveClip(pair.Key);
			}
		}

		AnimationState Require(string name)
		{
			AnimationState state = this[name];
			if (state == null) Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!");
			return state;
		}

		void StopOthers(AnimationState keep, PlayMode mode)
		{
			foreach (AnimationState s in States)
			{
				if (s != keep && (mode == PlayMode.StopAll || s.layer == keep.layer)) s.Stop();
			}
		}

		public bool Play() { return Play(PlayMode.StopSameLayer); }

		public bool Play(PlayMode mode) { return clip != null && Play(clip.name, mode); }

		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

		/// <summary>Plays the state at full weight from where its time is and stops the others of its layer.</summary>
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState state = Require(animation);
			if (state == null) return false;
			StopOthers(state, mode);
			state.enabled = true;
			state.weight = 1f;
			state.FadeTo(1f, 0f, false);
			return true;
		}

		public void CrossFade(string animation) { CrossFade(animation, 0.3f, PlayMode.StopSameLayer); }

		public void CrossFade(string animation, float fadeLength) { CrossFade(animation, fadeLength, PlayMode.StopSameLayer); }

		/// <summary>Fades the state in and the others of its layer out, stopping them when faded.</summary>
		public void CrossFade(string animation, float fadeLength, PlayMode mode)
		{
			AnimationState state = Require(animation);
			if (state == null) return;
			foreach (AnimationState s in States)
			{
				if (s != state && s.enabled && (mode == PlayMode.StopAll || s.layer == state.layer)) s.FadeTo(0f, fadeLength, true);
			}
			if (!state.enabled) state.weight = 0f;
			state.enabled = true;
			state.FadeTo(1f, fadeLength, false);
		}

		public void Blend(string animation) { Blend(animation, 1f, 0.3f); }

		public void Blend(string animation, float targetWeight) { Blend(animation, targetWeight, 0.3f); }

		/// <summary>Fades the state towards the weight without touching the others.</summary>
		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			AnimationState state = Require(animation);
			if (state == null) return;
			if (!state.enabled) state.weight = 0f;
			state.enabled = true;
			state.FadeTo(targetWeight, fadeLength, false);
		}

		public AnimationState PlayQueued(string animation) { return CrossFadeQueued(animation, 0f, QueueMode.CompleteOthers, PlayMode.StopSameLayer); }

		public AnimationState PlayQueued(string animation, QueueMode queue) { return CrossFadeQueued(animation, 0f, queue, PlayMode.StopSameLayer); }

		public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode) { return CrossFadeQueued(animation, 0f, queue, mode); }

		public AnimationState CrossFadeQueued(string animation) { return CrossFadeQueued(animation, 0.3f, QueueMode.CompleteOthers, PlayMode.StopSameLayer); }

		public AnimationState CrossFadeQueued(string animation, float fadeLength) { return CrossFadeQueued(animation, fadeLength, QueueMode.CompleteOthers, PlayMode.StopSameLayer); }

		public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue) { return CrossFadeQueued(animation, fadeLength, queue, PlayMode.StopSameLayer); }

		/// <summary>Starts the state once the others of its layer have finished (CompleteOthers), or at once (PlayNow).</summary>
		public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue, PlayMode mode)
		{
			AnimationState state = Require(animation);
			if (state == null) return null;
			if (queue == QueueMode.PlayNow) StartQueued(state, fadeLength);
			else m_EngineQueue.Add(new KeyValuePair<AnimationState, float>(state, fadeLength));
			return state;
		}

		void StartQueued(AnimationState state, float fadeLength)
		{
			state.time = 0f;
			if (fadeLength > 0f) CrossFade(state.name, fadeLength);
			else Play(state.name);
		}

		public void Stop()
		{
			m_EngineQueue.Clear();
			foreach (AnimationState s in States) s.Stop();
		}

		public void Stop(string name)
		{
			AnimationState state = this[name];
			if (state != null) state.Stop();
		}

		public void Rewind()
		{
			foreach (AnimationState s in States) s.time = 0f;
		}

		public void Rewind(string name)
		{
			AnimationState state = this[name];
			if (state != null) state.time = 0f;
		}

		/// <summary>Applies the current states to the pose; there is no pose here.</summary>
		public void Sample() { }

		public void SyncLayer(int layer)
		{
			foreach (AnimationState s in States)
			{
				if (s.layer == layer && s.enabled) s.normalizedTime = 0f;
			}
		}

		internal void Advance(float deltaTime)
		{
			foreach (AnimationState s in States.ToArray()) s.Advance(deltaTime);
			for (int i = 0; i < m_EngineQueue.Count; i++)
			{
				KeyValuePair<AnimationState, float> queued = m_EngineQueue[i];
				if (States.Exists(s => s.enabled && s != queued.Key && s.layer == queued.Key.layer && !s.m_StopWhenFaded)) continue;
				m_EngineQueue.RemoveAt(i);
				StartQueued(queued.Key, queued.Value);
				break;
			}
		}

		internal static void AdvanceAll(float deltaTime)
		{
			foreach (Animation a in s_Animations.ToArray())
			{
				if (a.m_Destroyed) s_Animations.Remove(a);
				else if (a.isActiveAndEnabled && a.m_EngineAwoken) a.Advance(deltaTime);
			}
		}

		internal override void EngineActivate()
		{
			bool first = !m_EngineAwoken;
			base.EngineActivate();
			if (first && playAutomatically && clip != null && enabled) Play();
		}
	}
}
