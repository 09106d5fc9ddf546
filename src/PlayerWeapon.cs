using UnityEngine;

/// <summary>
/// Fires the player's current weapon while the trigger is held: ammo, refire time, charged shots,
/// hits on what the shot meets, tracers and projectiles. A network clone's shots are only for show;
/// the owner's machine deals the damage.
/// </summary>
public class PlayerWeapon : MonoBehaviour
{
	[SerializeField]
	private Camera _weaponCamera;

	/// <summary>
	/// Seconds from choosing a weapon to holding it.
	/// </summary>
	[SerializeField]
	private float _switchTime = 0.3f;

	/// <summary>
	/// Part of a full charge that a charged shot has at least, however briefly it was charged.
	/// </summary>
	[SerializeField]
	private float _minimumCharge = 0.25f;

	private Player _player;
	private PlayerControls _controls;
	private PlayerInventory _inventory;
	private PlayerAnimation _playerAnimation;
	private float _refireTimer;
	private float _switchTimer;
	private float _charge;

	public Weapon currentWeapon { get; private set; }

	/// <summary>
	/// The weapon being switched to, or the current one when no switch is under way.
	/// </summary>
	public Weapon selectedWeapon { get; private set; }

	public Camera weaponCamera
	{
		get
		{
			return _weaponCamera;
		}
	}

	private void Awake()
	{
		_player = GetComponent<Player>();
		_controls = GetComponent<PlayerControls>();
		_inventory = GetComponent<PlayerInventory>();
		_playerAnimation = GetComponent<PlayerAnimation>();
	}

	/// <summary>
	/// Holds the weapon at once, showing only its models among the player's weapons.
	/// </summary>
	public void EquipWeapon(Weapon weapon)
	{
		if (weapon == null)
		{
			return;
		}
		if (currentWeapon != null)
		{
			currentWeapon.isTriggerPulled = false;
			currentWeapon.isCharging = false;
		}
		currentWeapon = weapon;
		selectedWeapon = weapon;
		_switchTimer = 0f;
		_charge = 0f;

		foreach (Weapon carried in GetComponentsInChildren<Weapon>(true))
		{
			foreach (Renderer weaponRenderer in carried.GetComponentsInChildren<Renderer>(true))
			{
				weaponRenderer.enabled = (carried == weapon);
			}
		}
	}

	/// <summary>
	/// Starts a switch to the player's own copy of the weapon. Locked weapons, the weapon already
	/// chosen, and switches during a charging shot are ignored.
	/// </summary>
	public void SwitchToWeapon(Weapon weapon)
	{
		weapon = _inventory.GetWeaponFromIndex(_inventory.GetWeaponIndex(weapon));
		if (weapon == null || weapon == selectedWeapon || !_inventory.IsWeaponAvailable(weapon) || (currentWeapon != null && currentWeapon.isCharging))
		{
			return;
		}
		if (currentWeapon != null)
		{
			currentWeapon.isTriggerPulled = false;
		}
		selectedWeapon = weapon;
		_switchTimer = _switchTime;
		if (weapon.weaponDrawSound != null)
		{
			_player.audioSource.PlayOneShot(weapon.weaponDrawSound);
		}
	}

	public void DissolveWeaponIn()
	{
		DissolveEffect dissolveEffect = (currentWeapon != null) ? currentWeapon.GetComponent<DissolveEffect>() : null;
		if (dissolveEffect != null)
		{
			dissolveEffect.DissolveIn();
		}
	}

	private void Update()
	{
		if (currentWeapon == null)
		{
			return;
		}

		if (_switchTimer > 0f)
		{
			_switchTimer -= Time.deltaTime;
			if (_switchTimer <= 0f)
			{
				EquipWeapon(selectedWeapon);
			}
			return;
		}

		// Nobody fires while dead, downed, reviving or paused; a charge in progress is dropped.
		if (_player.actorHealth.isDead || _player.actorHealth.isDowned || _player.isReviving || Time.deltaTime <= 0f)
		{
			currentWeapon.isTriggerPulled = false;
			currentWeapon.isCharging = false;
			_charge = 0f;
			return;
		}

		bool triggerPulled = _controls.isTriggerPulled;
		currentWeapon.isTriggerPulled = triggerPulled;
		_refireTimer -= Time.deltaTime;
		bool hasAmmo = _player.isNetworkClone || _inventory.GetAmmoCount(currentWeapon) >= currentWeapon.ammoPerShot;

		if (currentWeapon.chargeTime > 0f)
		{
			if (triggerPulled && hasAmmo && _refireTimer <= 0f)
			{
				currentWeapon.isCharging = true;
				_charge = Mathf.Min(1f, _charge + Time.deltaTime / currentWeapon.chargeTime);
			}
			else if (currentWeapon.isCharging)
			{
				// Releasing the trigger lets the charged shot go.
				currentWeapon.isCharging = false;
				Fire(Mathf.Max(_minimumCharge, _charge));
				_charge = 0f;
			}
		}
		else if (triggerPulled && hasAmmo && _refireTimer <= 0f)
		{
			Fire(1f);
		}

		// An empty weapon is swapped for the best one that still has ammo.
		if (!_player.isNetworkClone && _inventory.GetAmmoCount(currentWeapon) < currentWeapon.ammoPerShot)
		{
			SwitchToWeapon(_inventory.GetBestWeapon());
		}
	}

	/// <summary>
	/// A charge below 1 scales the damage, and the size of a projectile.
	/// </summary>
	private void Fire(float charge)
	{
		Weapon weapon = currentWeapon;
		int weaponIndex = _inventory.GetWeaponIndex(weapon);
		_refireTimer = weapon.refireTime;

		if (!_player.isNetworkClone)
		{
			_inventory.SetAmmoCount(weapon, _inventory.GetAmmoCount(weapon) - weapon.ammoPerShot);
		}

		_playerAnimation.OnWeaponFire();
		if (weapon.fireSound != null)
		{
			_player.audioSource.PlayOneShot(weapon.fireSound);
		}

		Transform eye = _player.eyePosition;
		Vector3 muzzlePosition = (weapon.muzzle != null) ? weapon.muzzle.position : eye.position;
		float damage = weapon.damage * charge * _player.damageMultiplier;

		for (int i = 0; i < weapon.shotsPerFire; i++)
		{
			Quaternion spread = Quaternion.Euler(Random.Range(-weapon.spread, weapon.spread), Random.Range(-weapon.spread, weapon.spread), 0f);
			Vector3 direction = eye.TransformDirection(spread * Vector3.forward);

			if (weapon.type == Weapon.WeaponType.Raycast)
			{
				FireRay(weapon, weaponIndex, eye.position, direction, muzzlePosition, damage);
			}
			else
			{
				GameObject spawned = ObjectTracker.TrackedInstantiate(weapon.projectilePrefab, muzzlePosition, Quaternion.LookRotation(direction));
				Projectile projectile = spawned.GetComponent<Projectile>();
				projectile.owner = _player;
				projectile.damage = damage;
				projectile.weaponIndex = weaponIndex;
				projectile.scale = charge;
				projectile.isVisualOnly = _player.isNetworkClone;
			}
		}
	}

	private void FireRay(Weapon weapon, int weaponIndex, Vector3 origin, Vector3 direction, Vector3 muzzlePosition, float damage)
	{
		int layerMask = LayerPresets.PropMask | LayerPresets.WorldMask | LayerPresets.DoorMask | LayerPresets.MonsterMask | LayerPresets.PlayerMask;
		Vector3 end = origin + direction * weapon.range;
		RaycastHit hit;

		if (Physics.Raycast(origin, direction, out hit, weapon.range, layerMask))
		{
			end = hit.point;
			DamageReceiver receiver = DamageReceiver.GetDamageReceiver(hit.collider.gameObject);
			if (receiver != null)
			{
				if (!_player.isNetworkClone && receiver.gameObject != gameObject)
				{
					receiver.InflictDamage(new DamageInfo(damage, direction, hit.point, origin, _player, weaponIndex));
				}
			}
			else if (weapon.impactDecalPrefab != null)
			{
				DecalManager.instance.CreateDecal(weapon.impactDecalPrefab, hit);
			}
		}

		if (weapon.tracerPrefab != null)
		{
			GameObject tracer = ObjectTracker.TrackedInstantiate(weapon.tracerPrefab, muzzlePosition, Quaternion.identity);
			tracer.GetComponent<Tracer>().Init(muzzlePosition, end);
		}
	}

	/// <summary>
	/// Only the current weapon's index goes over the network; a clone switches to it at once.
	/// </summary>
	public void SerializeMultiplayerView(MultiplayerBuffer stream)
	{
		int weaponIndex = _inventory.GetWeaponIndex(currentWeapon);
		stream.Serialize(ref weaponIndex);
		if (stream.isReading && weaponIndex != _inventory.GetWeaponIndex(currentWeapon))
		{
			EquipWeapon(_inventory.GetWeaponFromIndex(weaponIndex));
		}
	}
}
