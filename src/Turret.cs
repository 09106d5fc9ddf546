using UnityEngine;

/// <summary>
/// A gun hidden until the level's alarm. Then it turns to the nearest living player in sight and
/// range and, after aiming for a moment, shoots; difficulty sets its aim time and rate of fire.
/// </summary>
public class Turret : MonoBehaviour
{
	[SerializeField]
	private GameObject _model;

	[SerializeField]
	private Transform _gun;

	[SerializeField]
	private float _range = 30f;

	[SerializeField]
	private float _damage = 5f;

	/// <summary>
	/// Seconds between shots, divided by the difficulty's ranged rate of fire.
	/// </summary>
	[SerializeField]
	private float _fireInterval = 0.5f;

	/// <summary>
	/// Seconds a new target is aimed at before the first shot, times the difficulty's aim time.
	/// </summary>
	[SerializeField]
	private float _aimTime = 1f;

	[SerializeField]
	private GameObject _tracerPrefab;

	[SerializeField]
	private MultiAudioSource _audioSource;

	[SerializeField]
	private AudioClip _fireSound;

	private bool _active;
	private Player _target;
	private float _aimTimer;
	private float _fireTimer;

	private void Awake()
	{
		_model.SetActive(false);
	}

	public void Activate()
	{
		_active = true;
		_model.SetActive(true);
	}

	private void Update()
	{
		if (!_active || Time.deltaTime <= 0f)
		{
			return;
		}

		Player target = FindTarget();
		if (target != _target)
		{
			_target = target;
			_aimTimer = _aimTime * GameSession.CurrentDifficultyMultipliers.aimTime;
		}
		if (_target == null)
		{
			return;
		}

		Vector3 aimPosition = (_target.autoTargetPosition != null) ? _target.autoTargetPosition.position : _target.transform.position;
		Vector3 direction = (aimPosition - _gun.position).normalized;
		_gun.rotation = Quaternion.LookRotation(direction);

		_aimTimer -= Time.deltaTime;
		_fireTimer -= Time.deltaTime;
		if (_aimTimer <= 0f && _fireTimer <= 0f)
		{
			_fireTimer = _fireInterval / GameSession.CurrentDifficultyMultipliers.rangedRateOfFire;
			_target.actorHealth.InflictDamage(new DamageInfo(_damage, direction, aimPosition, _gun.position, null, -1));
			if (_tracerPrefab != null)
			{
				GameObject tracer = ObjectTracker.TrackedInstantiate(_tracerPrefab, _gun.position, Quaternion.identity);
				tracer.GetComponent<Tracer>().Init(_gun.position, aimPosition);
			}
			if (_audioSource != null && _fireSound != null)
			{
				_audioSource.PlayOneShot(_fireSound);
			}
		}
	}

	private Player FindTarget()
	{
		Player best = null;
		float bestDistance = _range;
		foreach (GameObject playerObject in PlayerManager.instance.GetPlayerObjects())
		{
			Player player = playerObject.GetComponent<Player>();
			float distance = Vector3.Distance(_gun.position, player.transform.position);
			if (player.actorHealth.isDead || player.actorHealth.isDowned || distance > bestDistance || !PlayerUtils.IsVisible(_gun.position, player))
			{
				continue;
			}
			best = player;
			bestDistance = distance;
		}
		return best;
	}

	private void OnRestartLevel()
	{
		_active = false;
		_target = null;
		_model.SetActive(false);
	}
}
