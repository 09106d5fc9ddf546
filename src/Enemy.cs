using UnityEngine;

/// <summary>
/// A monster of the campaign. It goes for the nearest living player it can see within its sight
/// range and hits at close range, harder on harder difficulties. Its death scores a kill for the
/// player who killed it, and a level restart brings it back where it started.
/// </summary>
public class Enemy : Actor
{
	[SerializeField]
	private float _sightRange = 25f;

	[SerializeField]
	private float _attackRange = 2f;

	[SerializeField]
	private float _moveSpeed = 3f;

	[SerializeField]
	private float _attackDamage = 10f;

	/// <summary>
	/// Seconds between two attacks.
	/// </summary>
	[SerializeField]
	private float _attackInterval = 1f;

	private CharacterController _characterController;
	private Vector3 _startPosition;
	private Quaternion _startRotation;
	private int _startLayer;
	private float _attackTimer;

	protected override void Awake()
	{
		base.Awake();
		_characterController = GetComponent<CharacterController>();
		_startPosition = transform.position;
		_startRotation = transform.rotation;
		_startLayer = gameObject.layer;
	}

	private void Update()
	{
		if (health.isDead || Time.deltaTime <= 0f)
		{
			return;
		}

		Player target = FindTarget();
		if (target == null)
		{
			return;
		}

		Vector3 toTarget = target.transform.position - transform.position;
		toTarget.y = 0f;
		if (toTarget.sqrMagnitude > 0.0001f)
		{
			transform.rotation = Quaternion.LookRotation(toTarget);
		}

		_attackTimer -= Time.deltaTime;
		if (toTarget.magnitude > _attackRange)
		{
			Vector3 step = toTarget.normalized * _moveSpeed * Time.deltaTime;
			if (_characterController != null)
			{
				_characterController.Move(step);
			}
			else
			{
				transform.position += step;
			}
		}
		else if (_attackTimer <= 0f)
		{
			_attackTimer = _attackInterval;
			Vector3 hitPosition = (target.autoTargetPosition != null) ? target.autoTargetPosition.position : target.transform.position;
			float damage = _attackDamage * GameSession.CurrentDifficultyMultipliers.meleeDamage;
			target.actorHealth.InflictDamage(new DamageInfo(damage, transform.forward, hitPosition, transform.position, this, -1));
		}
	}

	/// <summary>
	/// Downed players are left alone.
	/// </summary>
	private Player FindTarget()
	{
		Player best = null;
		float bestDistance = _sightRange;
		Vector3 eye = (autoTargetPosition != null) ? autoTargetPosition.position : transform.position + Vector3.up;
		foreach (GameObject playerObject in PlayerManager.instance.GetPlayerObjects())
		{
			Player player = playerObject.GetComponent<Player>();
			float distance = Vector3.Distance(transform.position, player.transform.position);
			if (player.actorHealth.isDead || player.actorHealth.isDowned || distance > bestDistance || !PlayerUtils.IsVisible(eye, player))
			{
				continue;
			}
			best = player;
			bestDistance = distance;
		}
		return best;
	}

	private void OnDeath(DeathInfo deathInfo)
	{
		Player killer = deathInfo.killer as Player;
		if (killer != null && ScoreController.hasInstance)
		{
			ScoreController.instance.ScoreKill(killer.playerInfo, null, killer.inventory.GetWeaponFromIndex(deathInfo.weaponIndex));
		}

		// The body stays but no longer blocks or draws fire.
		gameObject.layer = LayerPresets.Corpse;
		SetCollidersEnabled(false);
	}

	private void OnResurrection(ResurrectionInfo info)
	{
		transform.position = info.position;
		transform.rotation = info.rotation;
		gameObject.layer = _startLayer;
		SetCollidersEnabled(true);
		_attackTimer = 0f;
	}

	private void SetCollidersEnabled(bool collidersEnabled)
	{
		foreach (Collider enemyCollider in GetComponentsInChildren<Collider>())
		{
			enemyCollider.enabled = collidersEnabled;
		}
	}

	private void OnRestartLevel()
	{
		health.Resurrect(_startPosition, _startRotation, true);
	}
}
