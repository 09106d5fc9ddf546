using UnityEngine;

/// <summary>
/// A door that players open by walking into its trigger, unless it is locked. Scripts open and
/// close it too: the level's entrance and exit sequences, and the alarm, which opens locked doors.
/// </summary>
public class Door : MonoBehaviour
{
	[SerializeField]
	private bool _isLocked;

	[SerializeField]
	private Animation _animation;

	[SerializeField]
	private string _openAnimationName = "Door open";

	[SerializeField]
	private string _closeAnimationName = "Door close";

	/// <summary>
	/// The collider that blocks the way while the door is shut.
	/// </summary>
	[SerializeField]
	private Collider _blockingCollider;

	[SerializeField]
	private MultiAudioSource _audioSource;

	[SerializeField]
	private AudioClip _openSound;

	[SerializeField]
	private AudioClip _closeSound;

	private bool _startedLocked;

	public bool isLocked
	{
		get
		{
			return _isLocked;
		}
	}

	public bool isOpen { get; private set; }

	private void Awake()
	{
		_startedLocked = _isLocked;
	}

	/// <summary>
	/// Opening also unlocks the door.
	/// </summary>
	public void Open(bool playSound)
	{
		_isLocked = false;
		if (!isOpen)
		{
			isOpen = true;
			Animate(_openAnimationName, playSound ? _openSound : null);
		}
	}

	public void Close()
	{
		if (isOpen)
		{
			isOpen = false;
			Animate(_closeAnimationName, _closeSound);
		}
	}

	private void Animate(string animationName, AudioClip sound)
	{
		if (_blockingCollider != null)
		{
			_blockingCollider.enabled = !isOpen;
		}
		if (_animation != null && _animation[animationName] != null)
		{
			_animation.Play(animationName);
		}
		if (sound != null && _audioSource != null)
		{
			_audioSource.PlayOneShot(sound);
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!_isLocked && other.gameObject.layer == LayerPresets.Player)
		{
			Open(true);
		}
	}

	/// <summary>
	/// The door goes back to shut, and locked if it started locked.
	/// </summary>
	private void OnRestartLevel()
	{
		_isLocked = _startedLocked;
		Close();
	}
}
