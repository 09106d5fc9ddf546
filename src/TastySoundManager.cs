using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Plays sound effects and music on pooled AudioSources under this object and hands back their
/// AudioChannels. A channel's m_volume is its own volume; the source plays it scaled by SoundLevel
/// (effects and registered external sources) or MusicLevel (music). A channel whose sound has
/// finished or been stopped is released: its m_source becomes null and the source returns to the
/// pool.
/// </summary>
public class TastySoundManager : SingletonBehaviour<TastySoundManager>
{
	#region public properties
	/// <summary>
	/// Raised with the new level whenever SoundLevel is set.
	/// </summary>
	public event Action<float> onSoundLevelChanged;
	
	/// <summary>
	/// Global effects volume, 0 to 1.
	/// </summary>
	public float SoundLevel
	{
		get { return _soundLevel; }
		set
		{
			_soundLevel = Mathf.Clamp01(value);
			
			foreach(ChannelState state in _channels)
			{
				if(!state.music)
				{
					ApplyVolume(state);
				}
			}
			
			foreach(KeyValuePair<AudioSource, float> external in _externalSources)
			{
				if(external.Key != null)
				{
					external.Key.volume = external.Value * _soundLevel;
				}
			}
			
			if(onSoundLevelChanged != null)
			{
				onSoundLevelChanged(_soundLevel);
			}
		}
	}
	
	/// <summary>
	/// Global music volume, 0 to 1.
	/// </summary>
	public float MusicLevel
	{
		get { return _musicLevel; }
		set
		{
			_musicLevel = Mathf.Clamp01(value);
			
			foreach(ChannelState state in _channels)
			{
				if(state.music)
				{
					ApplyVolume(state);
				}
			}
		}
	}
	#endregion
	
	#region public functions
	/// <summary>
	/// Plays the clip as a 3D sound at a world position, after delay seconds of game time. A null
	/// clip plays nothing and gives a null channel.
	/// </summary>
	public AudioChannel PlaySoundAt(AudioClip clip, Vector3 position, float volume, float pitch, bool loop, float delay = 0.0f)
	{
		if(clip == null)
		{
			DebugUtils.LogWarning("PlaySoundAt called without a clip");
			return null;
		}
		
		ChannelState state = StartChannel(clip, volume, pitch, loop, false, delay);
		state.channel.m_source.panLevel = 1.0f;
		state.channel.m_source.transform.position = position;
		return state.channel;
	}
	
	/// <summary>
	/// Plays the clip once as a 2D sound at full volume, e.g. a menu sound.
	/// </summary>
	public AudioChannel PlaySound(AudioClip clip)
	{
		if(clip == null)
		{
			DebugUtils.LogWarning("PlaySound called without a clip");
			return null;
		}
		
		ChannelState state = StartChannel(clip, 1.0f, 1.0f, false, false, 0.0f);
		state.channel.m_source.panLevel = 0.0f;
		return state.channel;
	}
	
	/// <summary>
	/// Plays music in 2D, its volume going from startVolume to endVolume over fadeTime real seconds
	/// (music fades on while the game is paused).
	/// </summary>
	public AudioChannel PlayMusic(AudioClip clip, float startVolume, float endVolume, float fadeTime, bool loop)
	{
		if(clip == null)
		{
			DebugUtils.LogWarning("PlayMusic called without a clip");
			return null;
		}
		
		ChannelState state = StartChannel(clip, startVolume, 1.0f, loop, true, 0.0f);
		state.channel.m_source.panLevel = 0.0f;
		BeginFade(state, endVolume, fadeTime, false);
		return state.channel;
	}
	
	/// <summary>
	/// Fades a playing channel from its current volume to targetVolume over fadeTime real seconds.
	/// With keepPlaying false the channel is stopped and released when the fade ends.
	/// </summary>
	public void FadeMusic(AudioChannel channel, float targetVolume, float fadeTime, bool keepPlaying)
	{
		ChannelState state = FindState(channel);
		
		if(state == null)
		{
			DebugUtils.LogWarning("Trying to fade a channel that is not playing");
			return;
		}
		
		BeginFade(state, targetVolume, fadeTime, !keepPlaying);
	}
	
	/// <summary>
	/// Stops the channel at once and releases it.
	/// </summary>
	public void StopChannel(AudioChannel channel)
	{
		ChannelState state = FindState(channel);
		
		if(state != null)
		{
			Release(state);
		}
	}
	
	/// <summary>
	/// An AudioSource played by its own object. Its volume as registered is kept and played scaled
	/// by SoundLevel.
	/// </summary>
	public void RegisterExternalSource(AudioSource source)
	{
		if(source == null || _externalSources.ContainsKey(source))
		{
			return;
		}
		
		_externalSources[source] = source.volume;
		source.volume = source.volume * _soundLevel;
	}
	
	/// <summary>
	/// Gives the source back its registered volume.
	/// </summary>
	public void DeregisterExternalSource(AudioSource source)
	{
		float baseVolume;
		
		if(source != null && _externalSources.TryGetValue(source, out baseVolume))
		{
			source.volume = baseVolume;
			_externalSources.Remove(source);
		}
	}
	#endregion
	
	#region MonoBehaviour functions
	public override void Awake()
	{
		base.Awake();
		_lastRealtime = Time.realtimeSinceStartup;
	}
	
	private void Update()
	{
		float realDelta = Time.realtimeSinceStartup - _lastRealtime;
		_lastRealtime = Time.realtimeSinceStartup;
		
		for(int i = _channels.Count - 1; i >= 0; i--)
		{
			ChannelState state = _channels[i];
			AudioSource source = state.channel.m_source;
			
			if(source == null)
			{
				Release(state);
				continue;
			}
			
			if(state.delay > 0.0f)
			{
				state.delay -= Time.deltaTime;
				
				if(state.delay <= 0.0f)
				{
					source.Play();
				}
				continue;
			}
			
			if(state.fading)
			{
				state.fadeElapsed += realDelta;
				float t = state.fadeTime > 0.0f ? Mathf.Clamp01(state.fadeElapsed / state.fadeTime) : 1.0f;
				state.channel.m_volume = Mathf.Lerp(state.fadeFrom, state.fadeTo, t);
				ApplyVolume(state);
				
				if(t >= 1.0f)
				{
					state.fading = false;
					
					if(state.stopAfterFade)
					{
						Release(state);
						continue;
					}
				}
			}
			
			if(!source.isPlaying && !state.channel.m_paused)
			{
				Release(state);
			}
		}
	}
	#endregion
	
	#region private functions
	private ChannelState StartChannel(AudioClip clip, float volume, float pitch, bool loop, bool music, float delay)
	{
		AudioSource source = null;
		
		while(source == null && _freeSources.Count > 0)
		{
			source = _freeSources.Pop();
		}
		
		if(source == null)
		{
			GameObject go = new GameObject("Audio channel");
			go.transform.parent = transform;
			source = go.AddComponent<AudioSource>();
			source.playOnAwake = false;
		}
		
		source.gameObject.SetActive(true);
		source.clip = clip;
		source.pitch = pitch;
		source.loop = loop;
		source.maxDistance = _defaultMaxDistance;
		
		ChannelState state = new ChannelState();
		state.channel = new AudioChannel();
		state.channel.m_source = source;
		state.channel.m_volume = volume;
		state.music = music;
		state.delay = delay;
		ApplyVolume(state);
		
		if(delay <= 0.0f)
		{
			source.Play();
		}
		
		_channels.Add(state);
		return state;
	}
	
	private void BeginFade(ChannelState state, float targetVolume, float fadeTime, bool stopAfterFade)
	{
		state.fading = true;
		state.fadeFrom = state.channel.m_volume;
		state.fadeTo = targetVolume;
		state.fadeTime = fadeTime;
		state.fadeElapsed = 0.0f;
		state.stopAfterFade = stopAfterFade;
		
		// A fade of no length takes effect at once.
		if(fadeTime <= 0.0f)
		{
			state.channel.m_volume = targetVolume;
			ApplyVolume(state);
			state.fading = false;
			
			if(stopAfterFade)
			{
				Release(state);
			}
		}
	}
	
	private void ApplyVolume(ChannelState state)
	{
		if(state.channel.m_source != null)
		{
			state.channel.m_source.volume = state.channel.m_volume * (state.music ? _musicLevel : _soundLevel);
		}
	}
	
	private ChannelState FindState(AudioChannel channel)
	{
		foreach(ChannelState state in _channels)
		{
			if(state.channel == channel)
			{
				return state;
			}
		}
		
		return null;
	}
	
	private void Release(ChannelState state)
	{
		_channels.Remove(state);
		AudioSource source = state.channel.m_source;
		state.channel.m_source = null;
		
		if(source != null)
		{
			source.Stop();
			source.clip = null;
			source.gameObject.SetActive(false);
			_freeSources.Push(source);
		}
	}
	#endregion
	
	#region Private variable declarations
	private class ChannelState
	{
		public AudioChannel channel;
		public bool music;
		public float delay;
		public bool fading;
		public float fadeFrom;
		public float fadeTo;
		public float fadeTime;
		public float fadeElapsed;
		public bool stopAfterFade;
	}
	
	private const float _defaultMaxDistance = 500.0f;
	
	private float _soundLevel = 1.0f;
	private float _musicLevel = 1.0f;
	private float _lastRealtime;
	
	private List<ChannelState> _channels = new List<ChannelState>();
	private Stack<AudioSource> _freeSources = new Stack<AudioSource>();
	private Dictionary<AudioSource, float> _externalSources = new Dictionary<AudioSource, float>();
	#endregion
}
