/*
 * Keeps registries of listeners and MultiAudioSource components. It maps world positions into a
 * space under this manager's transform, measured relative to the nearest enabled listener.
 * One-shot sounds are placed in that space and played through TastySoundManager. Looping music
 * plays on an AudioSource on this object. Setting gameVolume, or a sound-level change reported by
 * TastySoundManager, pushes _gameVolume to every registered source as its volumeAdjustment. Start
 * subscribes to that event and OnDestroy unsubscribes.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Framework/Multi Audio/Manager")]
public class MultiAudioManager : SingletonBehaviour<MultiAudioManager>
{
	private List<MultiAudioListener> _audioListeners;
	private List<MultiAudioSource> _audioSources = new List<MultiAudioSource>();
	private Transform _transform;

	private float _baseMusicVolume = 1.0f;

	private float _gameVolume = 1.0f;

	public void PlayLoopedMusic(AudioClip clip, float baseVolume)
	{
		_baseMusicVolume = baseVolume;

		// A null clip stops any playing music. An AudioSource is added only when there is a clip
		// to play.
		if (clip == null && audio != null)
		{
			audio.Stop();
		}

		if (audio == null && clip != null)
		{
			gameObject.AddComponent<AudioSource>();
		}

		if (clip != null)
		{
			audio.clip = clip;
			audio.loop = true;
			// Music volume is the base volume times the music level, for example 0.5 × 0.8 = 0.4.
			// It is computed only here, when music starts.
			audio.volume = _baseMusicVolume * TastySoundManager.instance.MusicLevel; 
			audio.Play();
		}
	}
	public float gameVolume
	{
		get { return _gameVolume; }
		set { _gameVolume = value; SetAudioSourcesVolume(); }
	}

	public List<MultiAudioListener> listeners
	{
		get { return _audioListeners; }
	}

	private void EachListener(System.Action<MultiAudioListener> action)
	{
		foreach(MultiAudioListener listener in _audioListeners)
		{
			if (listener != null)
			{
				action(listener);
			}
		}
	}

	public override void Awake()
	{
		base.Awake();

		// Only the surviving singleton creates the listener list. On any other copy
		// _audioListeners stays null.
		if(this == MultiAudioManager.instance)
		{
			_audioListeners = new List<MultiAudioListener>();
			_transform = transform;
		}
	}

	public void Start()
	{
		TastySoundManager.instance.onSoundLevelChanged += OnSoundLevelChanged;
	}

	public override void OnDestroy()
	{
		if(TastySoundManager.hasInstance)
		{
			TastySoundManager.instance.onSoundLevelChanged -= OnSoundLevelChanged;
		}

		base.OnDestroy();
	}

	public void RegisterListener(MultiAudioListener listener)
	{
		_audioListeners.Add(listener);
	}

	public void UnregisterListener(MultiAudioListener listener)
	{
		_audioListeners.Remove(listener);
	}

	/// <summary>
	/// Finds the nearest enabled listener by squared distance, which avoids a square root and gives
	/// the same ordering.
	/// </summary>
	public Vector3 ConvertWorldToAudioPosition(Vector3 position)
	{
		MultiAudioListener closestListener = null;
		float closestSqrMagnitude = 0.0f;

		foreach(MultiAudioListener listener in listeners)
		{
			if (listener.enabled)
			{
				Vector3 delta = listener.transform.position - position;
				float sqrMagnitude = delta.sqrMagnitude;

				if (closestListener == null || sqrMagnitude < closestSqrMagnitude)
				{
					closestListener = listener;
					closestSqrMagnitude = sqrMagnitude;
				}
			}
		}

		if (closestListener != null)
		{
			// The point's offset in the nearest listener's local space is reapplied under this
			// manager's transform. With no enabled listener the world position is returned
			// unchanged.
			Vector3 localPosition = closestListener.transform.InverseTransformPoint(position);

			return _transform.TransformPoint(localPosition);
		}

		return position;
	}

	public void PlayOneShot(AudioClip clip, Vector3 position, float volume = 1, float pitch = 1, float maxDistance = 30, float delay = 0)
	{
		position = ConvertWorldToAudioPosition(position);
		AudioChannel channel = TastySoundManager.instance.PlaySoundAt(clip, position, volume, pitch, false, delay);

		// PlaySoundAt can return null, in which case no max distance is applied.
		if (channel != null)
		{
			channel.m_source.maxDistance = maxDistance;
		}
	}

	public void PlayOneShot(MultiSoundBank bank, Vector3 position, float maxDistance = 30, float delay = 0)
	{
		AudioClip clip = bank.GetClip();
		float pitch = bank.GetPitch();
		float volume = bank.volume;

		PlayOneShot(clip, position, volume, pitch, maxDistance, delay);
	}

	public void RegisterAudioSource(MultiAudioSource source)
	{
		_audioSources.Add(source);
	}

	public void DeregisterAudioSource(MultiAudioSource source)
	{
		_audioSources.Remove(source);
	}

	private void SetAudioSourcesVolume()
	{
		foreach(MultiAudioSource source in _audioSources)
		{
			source.volumeAdjustment = _gameVolume;
		}
	}

	/// <summary>
	/// The reported level is not used. Re-setting volumeAdjustment makes each source recompute its
	/// volume with the current SoundLevel.
	/// </summary>
	private void OnSoundLevelChanged(float level)
	{
		SetAudioSourcesVolume();
	}
}
