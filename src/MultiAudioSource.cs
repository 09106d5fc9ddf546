/*
 * Wraps a real AudioSource that lives on its own GameObject under the MultiAudioManager. While
 * this component is enabled, the AudioSource is moved to this object's position relative to the
 * nearest enabled listener. Most property setters write both the serialized field and the
 * AudioSource, so Start must have created the source before they run. When a sound is played, its
 * volume is _volume × _volumeAdjustment × SoundLevel. The component disables itself at the end of
 * Start, and its AudioSource object is inactive while it is disabled. Play, PlayOneShot and
 * trigger entry enable it again, and Update disables it once nothing is playing and the clip
 * length has elapsed.
 */
using UnityEngine;

[AddComponentMenu("Framework/Multi Audio/Source")]
public class MultiAudioSource : MonoBehaviour
{
	private AudioSource _audioSource;

	#region Serialized fields
	[SerializeField]
	private int _priority = 128;
	[SerializeField]
	private float _volume = 1.0f;
	[SerializeField]
	private float _pitch = 1.0f;
	[SerializeField]
	private bool _playOnStart = false;
	[SerializeField]
	private AudioClip _clip;
	[SerializeField]
	private bool _loop = false;

	[SerializeField]
	private float _dopplerLevel = 1;
	[SerializeField]
	private AudioRolloffMode _rolloffMode = AudioRolloffMode.Linear;
	[SerializeField]
	private float _minDistance = 1;
	[SerializeField]
	private float _panLevel = 1.0f;
	[SerializeField]
	private float _maxDistance = 500;
	[SerializeField]
	private float _spread = 0;
	#endregion

	/// <summary>
	/// Multiplier written by the manager from its game volume.
	/// </summary>
	private float _volumeAdjustment = 1.0f;
	/// <summary>
	/// Seconds left before Update may disable this component. Playing raises it to at least the
	/// clip's length.
	/// </summary>
	private float _timeBeforeDisable = 0.0f;
	private int _soundLayer = 0;

	#region Properties
	public AudioClip clip
	{
		get { return _clip; }
		set { _clip = value; _audioSource.clip = value; }
	}

	public bool loop
	{
		get { return _loop; }
		set { _loop = value; _audioSource.loop = value; }
	}

	public int priority
	{
		get { return _priority; }
		set { _priority = value; _audioSource.priority = value; }
	}

	public float volume
	{
		get { return _volume; }
		set { _volume = value; _audioSource.volume = value * _volumeAdjustment * TastySoundManager.instance.SoundLevel; }
	}

	public float pitch
	{
		get { return _pitch; }
		set { _pitch = value; _audioSource.pitch = value; }
	}

	public float volumeAdjustment
	{
		get { return _volumeAdjustment; }
		set { _volumeAdjustment = value; _audioSource.volume = _volume * _volumeAdjustment * TastySoundManager.instance.SoundLevel; }
	}

	public float dopplerLevel
	{
		get { return _dopplerLevel; }
		set { _dopplerLevel = value; _audioSource.dopplerLevel = value; }
	}

	public AudioRolloffMode rolloffMode
	{
		get { return _rolloffMode; }
		set { _rolloffMode = value; _audioSource.rolloffMode = value; }
	}
	public float minDistance
	{
		get { return _minDistance; }
		set { _minDistance = value; _audioSource.minDistance = value; }
	}

	public float maxDistance
	{
		get { return _maxDistance; }
		set { _maxDistance = value; _audioSource.maxDistance = value; }
	}

	public float panLevel
	{
		get { return _panLevel; }
		set { _panLevel = value; _audioSource.panLevel = value; }
	}

	public float spread
	{
		get { return _spread; }
		set { _spread = value; _audioSource.spread = value; }
	}
	#endregion

	public bool isPlaying
	{
		get { return _audioSource.isPlaying; }
	}

	public void Play()
	{
		if (!enabled)
		{
			enabled = true;
		}

		UpdatePosition();
		_audioSource.volume = volume * _volumeAdjustment * TastySoundManager.instance.SoundLevel;
		_audioSource.Play();
		// Keeps the longer remaining time. For example, with 1.2 s left and a 0.8 s clip, the
		// value stays 1.2.
		_timeBeforeDisable = Mathf.Max(_timeBeforeDisable, _audioSource.clip.length);
	}

	public void Stop()
	{
		if (_audioSource != null)
		{
			_audioSource.Stop();
			// Disabling triggers OnDisable, which deactivates the audio object.
			if (enabled) enabled = false;
		}
	}

	public void Pause()
	{
		if (_audioSource != null)
		{
			_audioSource.Pause();
		}
	}

	public void PlayOneShot(AudioClip clip, float volumeScale = 1.0f)
	{
		if (_audioSource != null)
		{
			if (!enabled)
			{
				enabled = true;
			}

			UpdatePosition();
			_audioSource.volume = volume * _volumeAdjustment * TastySoundManager.instance.SoundLevel;
			_audioSource.PlayOneShot(clip, volumeScale);
			_timeBeforeDisable = Mathf.Max(_timeBeforeDisable, clip.length);
		}
	}

	public void PlayOneShot(MultiSoundBank bank)
	{
		AudioClip clip = bank.GetClip();

		if (clip != null)
		{
			// Setting pitch also writes the AudioSource, so every later sound from this source
			// uses the bank's random pitch too.
			pitch = bank.GetPitch();
			// The bank's volume is the one-shot scale; the adjustment and sound level are already in
			// the source volume set inside PlayOneShot.
			PlayOneShot(clip, bank.volume);
		}
	}

	private void Start()
	{
		MultiAudioManager.instance.RegisterAudioSource(this);
		CreateAudioSource();
		SetupAudioParameters();
		
		_soundLayer = LayerPresets.Sound;

		// A static looping source gets a trigger sphere of radius _maxDistance on the sound layer.
		// The trigger callbacks then turn it on and off as colliders come within that range.
		if (gameObject.isStatic && _loop)
		{
			SphereCollider col = gameObject.AddComponent<SphereCollider>();
			col.isTrigger = true;
			col.radius = _maxDistance;

			gameObject.layer = _soundLayer;
		}

		// Start only runs while the component is enabled, so this causes OnDisable, which hides
		// the audio object until something plays.
		enabled = false;
	}

	private void OnDestroy()
	{
		if(MultiAudioManager.hasInstance)
		{
			MultiAudioManager.instance.DeregisterAudioSource(this);
		}

		if (_audioSource != null)
		{
			GameObject.Destroy(_audioSource.gameObject);
		}
	}

	private void OnEnable()
	{
		if (_audioSource != null)
		{
			_audioSource.gameObject.SetActive(true);

			if (_playOnStart)
			{
				UpdatePosition();
				Play();
			}
		}
	}

	private void OnDisable()
	{
		if (_audioSource != null)
		{
			_audioSource.gameObject.SetActive(false);
		}
	}

	private void OnTriggerEnter(Collider col)
	{
		// The layer test limits trigger handling to objects given the sound layer in Start.
		if (gameObject.layer == _soundLayer && !enabled)
		{
			enabled = true;

			if (_playOnStart)
			{
				Play();
			}
		}
	}

	private void OnTriggerStay(Collider col)
	{
		// Re-enables a source that Update disabled while a collider is still inside the sphere.
		OnTriggerEnter(col);
	}

	private void OnTriggerExit(Collider col)
	{
		if (gameObject.layer == _soundLayer && enabled)
		{
			enabled = false;
		}
	}

	private void CreateAudioSource()
	{
		if (MultiAudioManager.hasInstance)
		{
			GameObject go = new GameObject(gameObject.name + " - Audio source");
			go.transform.parent = MultiAudioManager.instance.transform;
			// The source sits _maxDistance along each axis from the manager until UpdatePosition
			// finds a listener.
			go.transform.localPosition = new Vector3(_maxDistance, _maxDistance, _maxDistance);

			_audioSource = go.AddComponent<AudioSource>();
			_audioSource.playOnAwake = false;
			UpdatePosition();
		}
	}

	private void SetupAudioParameters()
	{
		if (_audioSource != null)
		{
			_audioSource.Stop();
			// Uses the raw _volume without adjustment or sound level. Play and PlayOneShot apply
			// the scaled volume.
			_audioSource.volume = volume;
			_audioSource.loop = loop;
			_audioSource.priority = priority;
			_audioSource.clip = clip;
			_audioSource.pitch = pitch;

			_audioSource.minDistance = minDistance;
			_audioSource.maxDistance = maxDistance;
			_audioSource.panLevel = panLevel;
			_audioSource.spread = spread;
			_audioSource.rolloffMode = rolloffMode;
			_audioSource.dopplerLevel = dopplerLevel;

			// enabled is still true here, so the object is activated. The disable at the end of
			// Start deactivates it again.
			_audioSource.gameObject.SetActive(enabled);
		}
	}

	private void Update()
	{
		if (!MultiAudioManager.hasInstance)
		{
			return;
		}

		if (_audioSource != null)
		{
			if (_timeBeforeDisable > 0)
			{
				_timeBeforeDisable -= Time.deltaTime;
			}

			// A looping clip keeps isPlaying true, so only finished sounds let the component turn
			// itself off.
			if (!_audioSource.isPlaying && _timeBeforeDisable <= 0 && enabled)
			{
				enabled = false;
			}

			if (_audioSource.gameObject.activeInHierarchy)
			{
				UpdatePosition();
			}
		}
	}

	private void UpdatePosition()
	{
		MultiAudioListener closestListener = null;
		float closestSqrMagnitude = 0.0f;

		foreach(MultiAudioListener listener in MultiAudioManager.instance.listeners)
		{
			if (listener.enabled)
			{
				Vector3 delta = listener.transform.position - transform.position;
				float sqrMagnitude = delta.sqrMagnitude;

				if (closestListener == null || sqrMagnitude < closestSqrMagnitude)
				{
					closestListener = listener;
					closestSqrMagnitude = sqrMagnitude;
				}
			}
		}

		if (closestListener != null && _audioSource != null)
		{
			// The listener-local position becomes the source's local position under the manager,
			// the same mapping ConvertWorldToAudioPosition uses.
			_audioSource.transform.localPosition = closestListener.transform.InverseTransformPoint(transform.position);
		}
	}
}
