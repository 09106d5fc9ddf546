using UnityEngine;

/// <summary>
/// One weapon and its settings. The player's weapons sit under the player object, where the
/// inventory keeps their ammo; pickups point at weapons only for their settings. PlayerWeapon does
/// the firing.
/// </summary>
public class Weapon : MonoBehaviour
{
	public enum WeaponType
	{
		Raycast,
		Projectile
	}

	[SerializeField]
	private WeaponType _type = WeaponType.Raycast;

	/// <summary>
	/// Rank of the weapon, matching its place in the inventory; a pickup switches only to a better
	/// weapon.
	/// </summary>
	[SerializeField]
	private int _weaponIndex;

	[SerializeField]
	private float _damage = 10f;

	[SerializeField]
	private float _range = 100f;

	/// <summary>
	/// Seconds between two shots while the trigger is held.
	/// </summary>
	[SerializeField]
	private float _refireTime = 0.25f;

	[SerializeField]
	private int _shotsPerFire = 1;

	/// <summary>
	/// Largest angle in degrees between a shot and the aim.
	/// </summary>
	[SerializeField]
	private float _spread;

	[SerializeField]
	private int _maxAmmo = 50;

	[SerializeField]
	private int _ammoPerShot = 1;

	/// <summary>
	/// When above zero, holding the trigger charges the shot for up to this many seconds, and
	/// releasing it fires.
	/// </summary>
	[SerializeField]
	private float _chargeTime;

	[SerializeField]
	private bool _hasRechargeableAmmo;

	[SerializeField]
	private float _rechargeAmmoRate = 1f;

	[SerializeField]
	private GameObject _projectilePrefab;

	[SerializeField]
	private GameObject _tracerPrefab;

	[SerializeField]
	private GameObject _impactDecalPrefab;

	[SerializeField]
	private Transform _muzzle;

	[SerializeField]
	private AudioClip _fireSound;

	[SerializeField]
	private AudioClip _rechargeSound;

	[SerializeField]
	private AudioClip _weaponDrawSound;

	[SerializeField]
	private GameObject _ammoIconPrefab;

	[SerializeField]
	private GameObject _weaponIconPrefab;

	[SerializeField]
	private GameObject _droppedPickupPrefab;

	private PlayerInventory _inventory;

	public WeaponType type { get { return _type; } }
	public int weaponIndex { get { return _weaponIndex; } }
	public float damage { get { return _damage; } }
	public float range { get { return _range; } }
	public float refireTime { get { return _refireTime; } }
	public int shotsPerFire { get { return _shotsPerFire; } }
	public float spread { get { return _spread; } }
	public int ammoPerShot { get { return _ammoPerShot; } }
	public float chargeTime { get { return _chargeTime; } }
	public bool hasRechargeableAmmo { get { return _hasRechargeableAmmo; } }
	public float rechargeAmmoRate { get { return _rechargeAmmoRate; } }
	public GameObject projectilePrefab { get { return _projectilePrefab; } }
	public GameObject tracerPrefab { get { return _tracerPrefab; } }
	public GameObject impactDecalPrefab { get { return _impactDecalPrefab; } }
	public Transform muzzle { get { return _muzzle; } }
	public AudioClip fireSound { get { return _fireSound; } }
	public AudioClip rechargeSound { get { return _rechargeSound; } }
	public AudioClip weaponDrawSound { get { return _weaponDrawSound; } }
	public GameObject ammoIconPrefab { get { return _ammoIconPrefab; } }
	public GameObject weaponIconPrefab { get { return _weaponIconPrefab; } }
	public GameObject droppedPickupPrefab { get { return _droppedPickupPrefab; } }

	/// <summary>
	/// Set by PlayerWeapon every frame while this is the current weapon.
	/// </summary>
	public bool isTriggerPulled { get; set; }

	/// <summary>
	/// True while a charged shot is building up.
	/// </summary>
	public bool isCharging { get; set; }

	/// <summary>
	/// Offline, outside multiplayer, Easy and Nightmare carry twice the ammo, as pickups give twice
	/// the ammo there.
	/// </summary>
	public int adjustedMaxAmmo
	{
		get
		{
			if (GameSession.hasInstance && GameSession.instance.gameMode != GameSession.GameMode.Multiplayer)
			{
				if (GameSession.instance.difficulty == GameSession.Difficulty.Easy ||
					GameSession.instance.difficulty == GameSession.Difficulty.Nightmare)
				{
					return _maxAmmo * 2;
				}
			}
			return _maxAmmo;
		}
	}

	/// <summary>
	/// The ammo its owner's inventory holds for it; 0 for a weapon nobody carries.
	/// </summary>
	public int ammoCount
	{
		get
		{
			if (_inventory == null)
			{
				_inventory = GetComponentInParent<PlayerInventory>();
			}
			return (_inventory != null) ? _inventory.GetAmmoCount(this) : 0;
		}
	}
}
