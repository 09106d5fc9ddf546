// Stand-in for the Unity engine: audio. Sources keep their state and play nothing; a clip that is playing runs for its
// length in unscaled time and then stops, unless it loops.
using System;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	public sealed class AudioClip : Object
	{
		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;
		public bool isReadyToPlay { get { return true; } }

		/// <summary>The clip's length in seconds.</summary>
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
		}
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	public sealed class AudioSource : Behaviour
	{
		float m_StartTime;
		float m_PausedAt = -1f;
		bool m_Playing;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float panLevel { get; set; } = 1f;
		public float pan { get; set; }
		public float spread { get; set; }
		public float dopplerLevel { get; set; } = 1f;
		public AudioRolloffMode rolloffMode { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public int priority { get; set; } = 128;
		public bool ignoreListenerVolume { get; set; }
		public bool ignoreListenerPause { get; set; }
		public bool bypassEffects { get; set; }

		float Elapsed { get { return (m_PausedAt >= 0f ? m_PausedAt : Time.unscaledTime - m_StartTime) * Mathf.Abs(pitch); } }

		public bool isPlaying
		{
			get
			{
				if (!m_Playing || m_PausedAt >= 0f) return false;
				if (clip == null) return false;
				if (!loop && Elapsed >= clip.length) m_Playing = false;
				return m_Playing;
			}
		}

		/// <summary>The playback position in seconds.</summary>
		public float time
		{
			get
			{
				if (!m_Playing || clip == null || clip.length <= 0f) return 0f;
				float elapsed = Mathf.Max(0f, Elapsed);
				return loop ? elapsed % clip.length : Mathf.Min(elapsed, clip.length);
			}
			set
			{
				m_StartTime = Time.unscaledTime - value / Mathf.Max(Mathf.Abs(pitch), 0.0001f);
				if (m_PausedAt >= 0f) m_PausedAt = value;
			}
		}

		public void Play()
		{
			m_Playing = true;
			m_PausedAt = -1f;
			m_StartTime = Time.unscaledTime;
		}

		public void Play(ulong delay) { PlayDelayed(delay / 44100f); }

		/// <summary>Plays the clip after the delay in seconds; the source counts as playing from now on.</summary>
		public void PlayDelayed(float delay)
		{
			Play();
			m_StartTime += Mathf.Max(0f, delay);
		}

		public void Pause()
		{
			if (isPlaying) m_PausedAt = Time.unscaledTime - m_StartTime;
		}

		public void Stop()
		{
			m_Playing = false;
			m_PausedAt = -1f;
		}

		/// <summary>Plays a clip over whatever the source plays; the source's own state does not change.</summary>
		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null) throw new ArgumentNullException("clip");
		}

		/// <summary>Makes a one-off object that plays the clip at the point and removes itself once the clip is done.</summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			var go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.volume = volume;
			source.Play();
			Destroy(go, clip.length * Mathf.Max(1f, Time.timeScale));
		}

		internal override void EngineActivate()
		{
			bool first = !m_EngineAwoken;
			base.EngineActivate();
			if (first && playOnAwake && enabled && clip != null) Play();
		}
	}
}
