using UnityEngine;

/// <summary>
/// A siren hidden until the level's alarm; then it shows, turns and wails until the level restarts.
/// </summary>
public class AlarmSiren : MonoBehaviour
{
	/// <summary>
	/// The siren's models and lights, shown only while it sounds.
	/// </summary>
	[SerializeField]
	private GameObject[] _objectsToShow;

	[SerializeField]
	private Transform _rotatingPart;

	[SerializeField]
	private float _rotationSpeed = 360f;

	[SerializeField]
	private MultiAudioSource _audioSource;

	[SerializeField]
	private AudioClip _sirenLoop;

	private bool _active;

	private void Awake()
	{
		SetSounding(false);
	}

	public void Activate()
	{
		SetSounding(true);
	}

	private void SetSounding(bool sounding)
	{
		_active = sounding;
		foreach (GameObject shown in _objectsToShow)
		{
			shown.SetActive(sounding);
		}
		if (_audioSource != null)
		{
			if (sounding)
			{
				_audioSource.clip = _sirenLoop;
				_audioSource.loop = true;
				_audioSource.Play();
			}
			else
			{
				_audioSource.Stop();
			}
		}
	}

	private void Update()
	{
		if (_active && _rotatingPart != null)
		{
			_rotatingPart.Rotate(0f, _rotationSpeed * Time.deltaTime, 0f);
		}
	}

	private void OnRestartLevel()
	{
		SetSounding(false);
	}
}
