using UnityEngine;

/// <summary>
/// The health of one actor. Only this class sends OnDamageInflicted, OnDowned, OnRevived, OnDeath,
/// OnResurrection and OnHealthRewarded to its object, and NotifyHit and OnKilledActor to the
/// attacker. Online, the owner's machine decides: a network clone passes hits on to the owner, and
/// the owner tells the clones of deaths and resurrections.
/// </summary>
public class ActorHealth : DamageReceiver
{
	[SerializeField]
	private float _startingHealth = 100f;

	[SerializeField]
	private float _maxHealth = 100f;

	/// <summary>
	/// Seconds a downed actor lasts before dying when nobody revives it.
	/// </summary>
	[SerializeField]
	private float _bleedOutTime = 15f;

	/// <summary>
	/// Seconds the revive button must be held to bring a downed actor back.
	/// </summary>
	[SerializeField]
	private float _reviveTime = 2f;

	[SerializeField]
	private float _revivedHealth = 50f;

	private Actor _actor;
	private MultiplayerView _multiplayerView;
	private float _bleedOut;
	private float _reviveProgress;
	private Actor _downedBy;
	private int _downedByWeapon;

	public float health { get; private set; }

	public bool isDead { get; private set; }

	public bool isDowned { get; private set; }

	public bool isBeingRevived { get; private set; }

	/// <summary>
	/// While downed, the part of the bleed-out time left, from 1 to 0; during a revival, the
	/// revival's progress, from 0 to 1.
	/// </summary>
	public float downedHealth
	{
		get
		{
			return isBeingRevived ? _reviveProgress : _bleedOut;
		}
	}

	private bool isNetworkClone
	{
		get
		{
			return _actor != null && _actor.isNetworkClone;
		}
	}

	private void Awake()
	{
		_actor = GetComponent<Actor>();
		_multiplayerView = GetComponent<MultiplayerView>();
		health = _startingHealth;
	}

	public override void InflictDamage(DamageInfo damageInfo)
	{
		if (isDead || isDowned || !IsHarmedBy(damageInfo.attackingActor))
		{
			return;
		}

		if (isNetworkClone)
		{
			// Only the owner's machine changes health; the new value comes back through the view.
			_multiplayerView.RPC("OnRemoteDamageInflicted", _multiplayerView.owner, damageInfo.damageAmount, damageInfo.attackVector,
				damageInfo.impactPosition, damageInfo.fromPosition, GetViewID(damageInfo.attackingActor), damageInfo.weaponIndex);
			NotifyAttacker(damageInfo.attackingActor);
			return;
		}

		damageInfo.damageAmount *= GetDifficultyMultiplier(damageInfo.attackingActor);
		// Health is not clamped at zero, so receivers can tell an overkill.
		health -= damageInfo.damageAmount;

		SendMessage("OnDamageInflicted", damageInfo, SendMessageOptions.DontRequireReceiver);
		NotifyAttacker(damageInfo.attackingActor);

		if (health <= 0f)
		{
			if (_actor != null && _actor.isRevivable)
			{
				GoDown(damageInfo.attackingActor, damageInfo.weaponIndex);
			}
			else
			{
				Die(damageInfo.attackingActor, damageInfo.weaponIndex);
			}
		}
	}

	/// <summary>
	/// Co-op partners cannot hurt each other, and in Mutant mode, once there is a mutant, only
	/// fights involving the mutant do damage.
	/// </summary>
	private bool IsHarmedBy(Actor attacker)
	{
		Player victim = _actor as Player;
		Player attackingPlayer = attacker as Player;
		if (victim == null || attackingPlayer == null || victim == attackingPlayer)
		{
			return true;
		}
		if (GameSession.instance.gameMode == GameSession.GameMode.Coop)
		{
			return false;
		}
		if (GameSession.isMutant && GameController.hasInstance && !GameController.instance.nobodyIsMutant)
		{
			return victim.isMutant || attackingPlayer.isMutant;
		}
		return true;
	}

	/// <summary>
	/// Difficulty scales only the damage players take outside multiplayer: their own damage by the
	/// self multiplier, anything else but another player's by the received multiplier.
	/// </summary>
	private float GetDifficultyMultiplier(Actor attacker)
	{
		if (!(_actor is Player) || GameSession.instance.gameMode == GameSession.GameMode.Multiplayer)
		{
			return 1f;
		}
		LevelMetadata.DifficultyMultipliers multipliers = GameSession.CurrentDifficultyMultipliers;
		if (attacker == _actor)
		{
			return multipliers.playerDamageSelfMultiplier;
		}
		return (attacker is Player) ? 1f : multipliers.playerDamageReceivedMultiplier;
	}

	private void NotifyAttacker(Actor attacker)
	{
		if (attacker != null && attacker != _actor)
		{
			attacker.SendMessage("NotifyHit", _actor, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void GoDown(Actor attacker, int weaponIndex)
	{
		isDowned = true;
		isBeingRevived = false;
		_bleedOut = 1f;
		_downedBy = attacker;
		_downedByWeapon = weaponIndex;
		SendMessage("OnDowned", SendMessageOptions.DontRequireReceiver);
	}

	private void Die(Actor killer, int weaponIndex)
	{
		isDead = true;
		isDowned = false;
		isBeingRevived = false;

		SendMessage("OnDeath", new DeathInfo(killer, weaponIndex), SendMessageOptions.DontRequireReceiver);
		if (killer != null && killer != _actor)
		{
			killer.SendMessage("OnKilledActor", _actor, SendMessageOptions.DontRequireReceiver);
		}

		if (Multiplayer.isConnected && !isNetworkClone && _multiplayerView != null)
		{
			_multiplayerView.RPC("OnRemoteDeath", RPCMode.Others, GetViewID(killer), weaponIndex);
		}
	}

	public void KillImmediate()
	{
		if (isDead || isNetworkClone)
		{
			return;
		}
		health = Mathf.Min(health, 0f);
		// A downed actor that dies this way still counts as killed by whoever downed it.
		if (isDowned)
		{
			Die(_downedBy, _downedByWeapon);
		}
		else
		{
			Die(null, -1);
		}
	}

	public void BeginRevival()
	{
		if (isDowned && !isBeingRevived)
		{
			isBeingRevived = true;
			_reviveProgress = 0f;
		}
	}

	/// <summary>
	/// The bleed-out carries on from where it paused.
	/// </summary>
	public void CancelRevival()
	{
		isBeingRevived = false;
	}

	private void Update()
	{
		if (!isDowned || isNetworkClone)
		{
			return;
		}

		if (isBeingRevived)
		{
			_reviveProgress = Mathf.MoveTowards(_reviveProgress, 1f, Time.deltaTime / _reviveTime);
			if (_reviveProgress >= 1f)
			{
				isDowned = false;
				isBeingRevived = false;
				health = _revivedHealth;
				SendMessage("OnRevived", SendMessageOptions.DontRequireReceiver);
			}
		}
		else
		{
			_bleedOut = Mathf.MoveTowards(_bleedOut, 0f, Time.deltaTime / _bleedOutTime);
			if (_bleedOut <= 0f)
			{
				Die(_downedBy, _downedByWeapon);
			}
		}
	}

	/// <summary>
	/// Brings the actor back with its starting health. A living actor is left alone unless forced,
	/// as a level restart does.
	/// </summary>
	public void Resurrect(Vector3 position, Quaternion rotation, bool force = false)
	{
		if (!isDead && !isDowned && !force)
		{
			return;
		}

		health = _startingHealth;
		isDead = false;
		isDowned = false;
		isBeingRevived = false;

		SendMessage("OnResurrection", new ResurrectionInfo(position, rotation), SendMessageOptions.DontRequireReceiver);

		if (Multiplayer.isConnected && !isNetworkClone && _multiplayerView != null)
		{
			_multiplayerView.RPC("OnRemoteResurrection", RPCMode.Others, position, rotation);
		}
	}

	/// <summary>
	/// Heals up to the maximum health; the dead cannot be healed.
	/// </summary>
	public void RewardHealth(int healthAmount)
	{
		if (isDead)
		{
			return;
		}
		health = Mathf.Min(_maxHealth, health + healthAmount);
		SendMessage("OnHealthRewarded", healthAmount, SendMessageOptions.DontRequireReceiver);
	}

	public void LoadFromSaveData(SaveGame.PlayerSave saveData)
	{
		health = saveData.playerHealth;
	}

	public void SerializeMultiplayerView(MultiplayerBuffer stream)
	{
		float syncedHealth = health;
		stream.Serialize(ref syncedHealth);
		if (stream.isReading)
		{
			health = syncedHealth;
		}
	}

	private static int GetViewID(Actor actor)
	{
		MultiplayerView view = (actor != null) ? actor.GetComponent<MultiplayerView>() : null;
		return (view != null) ? view.viewID : MultiplayerView.unallocatedID;
	}

	private static Actor FindActor(int viewID)
	{
		MultiplayerView view = (viewID != MultiplayerView.unallocatedID) ? MultiplayerView.Find(viewID) : null;
		return (view != null) ? view.GetComponent<Actor>() : null;
	}

	[RPC]
	private void OnRemoteDamageInflicted(float damageAmount, Vector3 attackVector, Vector3 impactPosition, Vector3 fromPosition, int attackerViewID, int weaponIndex)
	{
		InflictDamage(new DamageInfo(damageAmount, attackVector, impactPosition, fromPosition, FindActor(attackerViewID), weaponIndex));
	}

	[RPC]
	private void OnRemoteDeath(int killerViewID, int weaponIndex)
	{
		if (isNetworkClone && !isDead)
		{
			Die(FindActor(killerViewID), weaponIndex);
		}
	}

	[RPC]
	private void OnRemoteResurrection(Vector3 position, Quaternion rotation)
	{
		if (isNetworkClone)
		{
			Resurrect(position, rotation, true);
		}
	}
}
