// Stand-in for the Unity engine: ParticleSystem. No particles are simulated; the system keeps its settings and its
// play state, and one that does not loop stops once its duration and its particles' lifetime have passed.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		bool m_Playing;
		float m_StartTime;

		public float duration { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public bool playOnAwake { get; set; } = true;
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public float emissionRate { get; set; } = 10f;
		public bool enableEmission { get; set; } = true;
		public float playbackSpeed { get; set; } = 1f;

		public float time { get { return m_Playing ? Time.time - m_StartTime : 0f; } }

		public bool isPlaying
		{
			get
			{
				if (m_Playing && !loop && time >= duration + startLifetime) m_Playing = false;
				return m_Playing;
			}
		}

		public bool isStopped { get { return !isPlaying; } }

		public int particleCount { get { return 0; } }

		ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}

		public void Play() { Play(true); }

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				if (ps.isPlaying) continue;
				ps.m_Playing = true;
				ps.m_StartTime = Time.time;
			}
		}

		public void Stop() { Stop(true); }

		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren)) ps.m_Playing = false;
		}

		/// <summary>Removes the particles; none are simulated here.</summary>
		public void Clear() { }

		public void Clear(bool withChildren) { }

		public void Emit(int count) { }

		internal override void EngineActivate()
		{
			bool first = !m_EngineAwoken;
			base.EngineActivate();
			if (first && playOnAwake) Play(false);
		}
	}
}
