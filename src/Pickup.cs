/*
 * A collectible that grants health, ammo or a weapon to a local player who enters its trigger,
 * then either hides until a respawn timer ends or, if temporary, is destroyed. OnTriggerEnter
 * checks canPickup and CanReward, then applies the reward through OnPickedUp. Offline, it applies
 * the reward directly. Online, the view's owner applies it and broadcasts OnRemoteWasPickedUp,
 * while any other peer sends OnPickupRequested to the owner, which broadcasts to all. canPickup is
 * the shared state that gates the trigger and drives Update's two timers, and
 * OnSerializeMultiplayerView copies it from the owner to other peers.
 */
using UnityEngine;
using Framework;

public class Pickup : MonoBehaviour 
{
	public enum RewardType
	{
		Health,
		Weapon,
		Ammo
	}
	
	[SerializeField]
	private RewardType _rewardType;
	
	[SerializeField]
	private Weapon _rewardedWeapon;
	
	[SerializeField]
	private int _rewardedHealth = 25;
		
	[SerializeField]
	private float _respawnTime = 10.0f;
	
	[SerializeField]
	private GameObject _model;
	
	[SerializeField]
	private int _rewardedAmmo = 20;
	
	[SerializeField]
	private AudioClip _pickupSound;
	
	[SerializeField]
	private bool _isTemporaryPickup;
	
	[SerializeField]
	private float _temporaryPickupDuration = 15.0f;
	
	
	private GameTimer _respawnTimer;
	private GameTimer _temporaryPickupTimer;
	
	private MultiplayerView _multiplayerView;
	private DissolveEffect _dissolveEffect;
	
	public bool canPickup
	{
		get;
		private set;
	}
	
	public float timeToRespawn
	{
		get
		{
			return _respawnTimer.GetTimeRemaining();
		}
	}
	
	/// <summary>
	/// Doubles the ammo reward outside multiplayer on Easy or Nightmare, so a base of 20 becomes
	/// 40. With no GameSession instance it returns the base amount.
	/// </summary>
	int adjustedRewardedAmmo
	{
		get
		{
			if ((GameSession.hasInstance) && (GameSession.instance.gameMode != GameSession.GameMode.Multiplayer))
			{
				if ((GameSession.instance.difficulty == GameSession.Difficulty.Easy) || 
					(GameSession.instance.difficulty == GameSession.Difficulty.Nightmare))
				{
					return _rewardedAmmo * 2;
				}
			}
			return _rewardedAmmo;
		}
	}
	
	void Awake()
	{
		_multiplayerView = GetComponent<MultiplayerView>();
		_dissolveEffect = GetComponent<DissolveEffect>();
	}
	
	// Use this for initialization
	void Start () 
	{
		// Timers are built from the serialized lengths. In instakill sessions the object is
		// deactivated and canPickup stays false.
		_respawnTimer = new GameTimer(_respawnTime);
		_temporaryPickupTimer = new GameTimer(_temporaryPickupDuration);
		if (GameSession.isInstakill == false)
		{
			canPickup = true;
			_temporaryPickupTimer.StartTimer();
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
	
	[RPC]
	void OnPickupRequested(int playerViewID)
	{
		DebugUtils.Log("Received pickup request for ", playerViewID);
		if (canPickup == true)
		{
			// The owner checks canPickup, so it alone decides whether a request succeeds. It sends
			// its own _rewardedAmmo so every peer, the requester included, applies the same
			// amount.
			_multiplayerView.RPC("OnRemoteWasPickedUp", RPCMode.All, playerViewID, _rewardedAmmo);
		}
	}
	
	[RPC]
	void OnRemoteWasPickedUp(int playerViewID, int ammoAmount)
	{
		// Overwrites the local amount so adjustedRewardedAmmo here matches the sender's.
		_rewardedAmmo = ammoAmount;
		DebugUtils.Log("Pickup was made by ", playerViewID);
		// If the view or its Player can't be found, this peer neither applies the reward nor hides
		// the pickup.
		MultiplayerView view = MultiplayerView.Find(playerViewID);
		if (view != null)
		{
			Player player = view.GetComponent<Player>();
			if (player != null)
			{
				OnPickedUp(player);
			}
		}
	}
	
	void OnTriggerEnter(Collider other)
	{
		if (canPickup == true)
		{
			if (other.tag == "Player")
			{
				Player player = other.gameObject.GetComponent<Player>();
				if (player != null)
				{
					if (CanReward(player) == true)
					{
						// The owner applies the reward and tells the others, while a non-owner
						// only asks and waits for the broadcast, so the reward is not applied
						// twice.
						if ((GameSession.instance.connectivity != GameSession.Connectivity.Offline) && (_multiplayerView != null))
						{
							if (_multiplayerView.isMine)
							{
								OnPickedUp(player);
								_multiplayerView.RPC("OnRemoteWasPickedUp", RPCMode.Others, player.GetComponent<MultiplayerView>().viewID, _rewardedAmmo);
							}
							else
							{
								_multiplayerView.RPC("OnPickupRequested", _multiplayerView.owner, player.GetComponent<MultiplayerView>().viewID);
							}
						}
						else
						{
							OnPickedUp(player);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Network clones never qualify. Health needs less than 100 health, Ammo needs ammo below
	/// adjustedMaxAmmo, and Weapon outside co-op needs the weapon missing or ammo below the max.
	/// </summary>
	bool CanReward(Player player)
	{
		if (player.isNetworkClone == false)
		{
			switch (_rewardType)
			{
				case RewardType.Health:
					return (player.actorHealth.health < 100.0f);
				case RewardType.Weapon:
				{
					// In co-op, a player lacking the weapon may take it. A player who owns it is
					// refused while an existing buddy still lacks it; otherwise the ammo check
					// decides.
					if (GameSession.instance.gameMode == GameSession.GameMode.Coop)
					{
						if (player.inventory.IsWeaponAvailable(_rewardedWeapon) == false)
						{
							return true;
						}
						Player buddy = player.GetCoopBuddy();
						if (buddy != null)
						{
							if (buddy.inventory.IsWeaponAvailable(_rewardedWeapon) == false)
							{
								return false;
							}
						}
						return (player.inventory.GetAmmoCount(_rewardedWeapon) < _rewardedWeapon.adjustedMaxAmmo);
					}
					else
					{
						return (player.inventory.IsWeaponAvailable(_rewardedWeapon) == false || (player.inventory.GetAmmoCount(_rewardedWeapon) < _rewardedWeapon.adjustedMaxAmmo));
					}

				}
				case RewardType.Ammo:
					return (player.inventory.GetAmmoCount(_rewardedWeapon) < _rewardedWeapon.adjustedMaxAmmo);
			}
		}	
		return false;
	}
	
	public void OnPickedUp(PlayerInfo playerInfo)
	{
		
	}
	
	void OnPickedUp(Player player)
	{
		// Set to false when a co-op buddy still lacks the weapon, which keeps the pickup available
		// for them.
		bool respawn = true;
		// For a clone no reward is given, but the pickup still hides or is removed below, keeping
		// remote copies in step.
		if ((player != null) && (player.isNetworkClone == false))
		{
			ScoreController.instance.ScoreItemFound(player.playerInfo);
			switch (_rewardType)
			{
			case RewardType.Health:
				player.actorHealth.RewardHealth(_rewardedHealth);
				if (player.playerHUD != null)
				{
					player.playerHUD.ShowGenericMessage("[ICON] " + _rewardedHealth.ToString(), player.playerHUD.healthIcon);
				}
				break;
			case RewardType.Ammo:
			{
				PlayerInventory inventory = player.GetComponent<PlayerInventory>();
				inventory.GiveAmmo(_rewardedWeapon, adjustedRewardedAmmo); 
				if (player.playerHUD != null)
				{
					player.playerHUD.ShowGenericMessage("[ICON] " + adjustedRewardedAmmo.ToString(), _rewardedWeapon.ammoIconPrefab.GetComponent<SpriteBase>());
				}
			}
			break;
			case RewardType.Weapon:
			{
				PlayerInventory inventory = player.GetComponent<PlayerInventory>();
				if (inventory.IsWeaponAvailable(_rewardedWeapon) == false)
				{
					inventory.UnlockWeapon(_rewardedWeapon);
					if (player.playerHUD != null)
					{
						player.playerHUD.ShowGenericMessage("[ICON]", _rewardedWeapon.weaponIconPrefab.GetComponent<SpriteBase>());
					}
				}
				else
				{
					if (player.playerHUD != null)
					{
						player.playerHUD.ShowGenericMessage("[ICON] " + adjustedRewardedAmmo.ToString(), _rewardedWeapon.ammoIconPrefab.GetComponent<SpriteBase>());
					}
				}
				// Ammo is given in both branches, so a newly unlocked weapon arrives loaded.
				inventory.GiveAmmo(_rewardedWeapon, adjustedRewardedAmmo); 

				DebugUtils.Log("Player picked up ", _rewardedWeapon.name, " current weapon is ", player.currentWeapon.name);
				// Switches only to a weapon with a higher weaponIndex, and never while the current
				// one is charging. Otherwise only the draw sound plays.
				if ((player.currentWeapon.weaponIndex < _rewardedWeapon.weaponIndex) && (player.currentWeapon.isCharging == false)) 
				{
					player.GetComponent<PlayerWeapon>().SwitchToWeapon(_rewardedWeapon);
				}
				else
				{
					player.audioSource.PlayOneShot(_rewardedWeapon.weaponDrawSound, 1.0f);
				}

				if (GameSession.instance.gameMode == GameSession.GameMode.Coop)
				{
					Player buddy = player.GetCoopBuddy();
					if (buddy != null)
					{
						if (buddy.inventory.IsWeaponAvailable(_rewardedWeapon) == false)
						{
							respawn = false;
						}
					}
				}
			}
			break;
		}
			if (_pickupSound != null)
			{
				player.audioSource.PlayOneShot(_pickupSound, 1.0f);
			}
		}
		if (respawn == true)
		{
			// Temporary pickups are removed rather than hidden and timed.
			if (_isTemporaryPickup == true)
			{
				RemovePickup();
			}
			else
			{
				_model.SetActive(false);
				canPickup = false;
				// The length is reapplied from the field before each reset and restart.
				_respawnTimer.SetTimerLength(_respawnTime);
				_respawnTimer.Reset();
				_respawnTimer.StartTimer();
			}
		}
	}

	public void OnPickupRespawn()
	{
		canPickup = true;
		_model.SetActive(true);
		if (GameSession.instance.gameMode == GameSession.GameMode.Multiplayer)
		{
			if (_dissolveEffect != null)
			{
				_dissolveEffect.DissolveIn();
			}
		}
	}
	
	public void SetAmmoReward(int amount)
	{
		// Can only lower the reward: Min(5, 20) gives 5, and Min(30, 20) keeps 20.
		_rewardedAmmo = Mathf.Min(amount, _rewardedAmmo);
	}
	
	void Update () 
	{
		if (canPickup == false)
		{
			// The respawn timer advances on every peer while hidden. The owner's Update calls
			// OnPickupRespawn only in multiplayer.
			_respawnTimer.Update(Time.deltaTime);
			if (GameSession.instance.gameMode == GameSession.GameMode.Multiplayer)
			{
				if (_multiplayerView != null)
				{
					if (_multiplayerView.isMine)
					{
						if (_respawnTimer.hasFinished == true)
						{
							OnPickupRespawn();
						}
					}
				}
			}
		}
		else 
		{
			if (_rewardType == RewardType.Weapon)
			{
				// Available weapon pickups spin at 90 degrees per second.
				_model.transform.Rotate(0.0f, Time.deltaTime * 90.0f, 0.0f);
			}
			
			if (_isTemporaryPickup)
			{
				// The expiry countdown started in Start advances only while the pickup is
				// available.
				_temporaryPickupTimer.Update(Time.deltaTime);
	
				if (_temporaryPickupTimer.hasFinished)
				{
					RemovePickup();
				}
			}
		}
	}
	
	void RemovePickup()
	{
		// Online, only the owner destroys the object over the network, and other peers do nothing
		// here.
		if (GameSession.instance.connectivity != GameSession.Connectivity.Offline)
		{
			if (_multiplayerView.isMine)
			{
				Multiplayer.NetworkDestroy(gameObject);				
			}
		}
		else
		{
			Destroy(gameObject);
		}
	}
	
	void OnRestartLevel()
	{
		OnPickupRespawn();
	}
	
	void OnSerializeMultiplayerView(MultiplayerBuffer stream)
	{
		// The owner writes its canPickup. A reader applies it only when it changes, so the model
		// toggle and dissolve don't replay on every packet.
		bool newPickupState = canPickup;
		stream.Serialize(ref newPickupState);
		if ((stream.isReading == true) && (canPickup != newPickupState))
		{
			canPickup = newPickupState;
			_model.SetActive(canPickup);
			if ((canPickup == true) && (GameSession.instance.gameMode == GameSession.GameMode.Multiplayer))
			{
				if (_dissolveEffect != null)
				{
					_dissolveEffect.DissolveIn();
				}
			}
		}
	}
}
