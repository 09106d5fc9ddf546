/*
 * Tracks, per weapon slot, whether the weapon is unlocked and how much ammo it holds, resolving
 * every weapon argument to a slot by name. Each frame Update recharges unlocked rechargeable
 * weapons, pauses that recharge while the held weapon fires, and applies the first local player's
 * numbered selection. Cycling and best-weapon queries prefer unlocked slots with ammo. Save and
 * load copy the parallel arrays slot by slot.
 */
using UnityEngine;
using Framework;

public class PlayerInventory : MonoBehaviour 
{
    /// <summary>
    /// Slot order matters: it sets the array indices, the cycling order and the ranking used by
    /// GetBestWeapon, where later slots rank higher.
    /// </summary>
    [SerializeField]
    private Weapon[] _selectableWeapons;
    private bool[] _isWeaponAvailable;
    private int[] _weaponAmmoCount;

    private Player _player;
    private PlayerControls _playerControls;
    private PlayerWeapon _playerWeapon;
    private GameTimer[] _weaponRechargeTimers;
    
    private void Awake()
    {
        _player = GetComponent<Player>();
        _playerControls = GetComponent<PlayerControls>();
        _playerWeapon = GetComponent<PlayerWeapon>();

        // The availability, ammo and timer arrays are parallel to _selectableWeapons, so every
        // index into one is valid for the others; timers start null and are created lazily in
        // Update.
        _isWeaponAvailable = new bool[_selectableWeapons.Length];
        _weaponAmmoCount = new int[_selectableWeapons.Length];

        _weaponRechargeTimers = new GameTimer[_selectableWeapons.Length];
    }

    public void Reset()
    {
        for (int i = 0; i < _isWeaponAvailable.Length; ++i)
        {
            _isWeaponAvailable[i] = false;
            _weaponAmmoCount[i] = 0;
        }
    }

    public void UnlockWeapon(Weapon weapon)
    {
        _isWeaponAvailable[GetWeaponIndex(weapon)] = true;
    }

    public void GiveAmmo(Weapon weapon, int ammo)
    {
        // Clamps to the weapon's adjusted maximum; for example with max 50, 45 held and 10 given,
        // the count becomes 50.
        _weaponAmmoCount[GetWeaponIndex(weapon)] = Mathf.Min(weapon.adjustedMaxAmmo, _weaponAmmoCount[GetWeaponIndex(weapon)] + ammo);
    }

    /// <summary>
    /// Matches by name rather than reference; a null or unmatched weapon falls back to slot 0, so
    /// callers never get -1.
    /// </summary>
    public int GetWeaponIndex(Weapon weapon)
    {
        for (int i = 0; i < _selectableWeapons.Length; ++i)
            if (weapon != null && weapon.name == _selectableWeapons[i].name)
                return i;

        return 0;
    }

    public Weapon GetWeaponFromIndex(int index)
    {
        if (index >= 0 && index < _selectableWeapons.Length)
            return _selectableWeapons[index];
        return null;
    }

    public bool IsWeaponAvailable(int index)
    {
        if (index >= 0 && index < _selectableWeapons.Length)
            return _isWeaponAvailable[index];
        return false;
    }

    public bool IsWeaponAvailable(Weapon weapon)
    {
        return _isWeaponAvailable[GetWeaponIndex(weapon)];
    }

    public int GetAmmoCount(Weapon weapon)
    {
        return _weaponAmmoCount[GetWeaponIndex(weapon)];
    }

    public void SetAmmoCount(Weapon weapon, int ammo)
    {
        _weaponAmmoCount[GetWeaponIndex(weapon)] = ammo;
    }

    public Weapon GetBestWeapon()
    {
        // Scans from the last slot down to slot 1 and returns the first unlocked slot with ammo;
        // slot 0 is returned as the fallback without checking its availability or ammo.
        for (int i = _selectableWeapons.Length-1; i > 0; i--)
        {
            if (IsWeaponAvailable(i) && GetAmmoCount(GetWeaponFromIndex(i)) > 0)
                return GetWeaponFromIndex(i);
        }

        return GetWeaponFromIndex(0); 
    }

    private Weapon GetNextWeapon(int direction)
    {
        var idx = GetWeaponIndex(_playerWeapon.selectedWeapon);
        var nextIdx = idx + direction;
        // Visits at most one full lap of slots, wrapping at either end; for example with 4 slots,
        // index 3 and direction 1, it tries 0, 1, 2 then 3.
        for (int i = 0; i < _selectableWeapons.Length; ++i)
        {
            if (nextIdx >= _selectableWeapons.Length)
                nextIdx = 0;
            if (nextIdx < 0)
                nextIdx = _selectableWeapons.Length - 1;

            var nextWeapon = GetWeaponFromIndex(nextIdx);
            if (IsWeaponAvailable(nextWeapon) && GetAmmoCount(nextWeapon) > 0)
                return nextWeapon;

            nextIdx += direction;
        }

        // There are no other weapons available.
        return _playerWeapon.selectedWeapon;
    }

    public Weapon GetPreviousWeapon()
    {
        return GetNextWeapon(-1);
    }

    public Weapon GetNextWeapon()
    {
        return GetNextWeapon(1);
    }

    private void Update()
    {
        if (!_player.actorHealth.isDead && !_player.actorHealth.isDowned && !_player.isNetworkClone)
        {
            int currentIndex = GetWeaponIndex(_playerWeapon.currentWeapon);

            for (int i = 0; i < _selectableWeapons.Length; ++i)
            {
                if (_selectableWeapons[i].hasRechargeableAmmo && _isWeaponAvailable[i])
                {
                    // Timers are created on first need, sized by the weapon's recharge rate, and
                    // started.
                    if (_weaponRechargeTimers[i] == null)
                    {
                        _weaponRechargeTimers[i] = new GameTimer(_selectableWeapons[i].rechargeAmmoRate);
                        _weaponRechargeTimers[i].StartTimer();
                    }

                    _weaponRechargeTimers[i].Update(Time.deltaTime);

                    // Holding the trigger on the current weapon with ammo left restarts the timer,
                    // so recharge only progresses while that weapon is not being fired.
                    if (currentIndex == i && _playerWeapon != null && _playerWeapon.currentWeapon != null && _playerWeapon.currentWeapon.isTriggerPulled && _weaponAmmoCount[i] > 0)
                    {
                        _weaponRechargeTimers[i].Reset();
                    }

                    if (_weaponRechargeTimers[i].hasFinished)
                    {
                        // The sound plays only if the weapon was below its maximum before this
                        // increment.
                        if (_weaponAmmoCount[i] != _selectableWeapons[i].adjustedMaxAmmo)
                            MultiAudioManager.instance.PlayOneShot(_selectableWeapons[i].rechargeSound, transform.position);
                        _weaponAmmoCount[i] = Mathf.Min(_selectableWeapons[i].adjustedMaxAmmo, _weaponAmmoCount[i] + 1);
                        _weaponRechargeTimers[i].Reset();
                    }
                }
            }

            // Number-key selection is read only for local player index 0, and is applied only when
            // that slot is unlocked; -1 means no selection.
            if (_player.playerInfo != null && _player.playerInfo.localPlayerIndex == 0)
            {
                if (_playerControls.selectedWeaponIndex != -1 && IsWeaponAvailable(_playerControls.selectedWeaponIndex))
                    _playerWeapon.SwitchToWeapon(_selectableWeapons[_playerControls.selectedWeaponIndex]);
            }
        }
    
     
        if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.Y))
        {
            foreach (var selectableWeapon in _selectableWeapons)
            {
                UnlockWeapon(selectableWeapon);
                SetAmmoCount(selectableWeapon, selectableWeapon.adjustedMaxAmmo);
            }
        }
    }

    public void PopulateSaveData(SaveGame.PlayerSave saveData)
    {
        saveData.inventoryDetails = new SaveGame.InventorySave[_selectableWeapons.Length];
        for (int i = 0; i < saveData.inventoryDetails.Length; ++i)
        {
            saveData.inventoryDetails[i] = new SaveGame.InventorySave();
            saveData.inventoryDetails[i].available = _isWeaponAvailable[i];
            saveData.inventoryDetails[i].ammoCount = _weaponAmmoCount[i];
        }
    }

    public void LoadFromSaveData(SaveGame.PlayerSave saveData)
    {
        // Iterates over the save's entry count, so entries are applied to slots by position.
        for (int i = 0; i < saveData.inventoryDetails.Length; ++i)
        {
            _isWeaponAvailable[i] = saveData.inventoryDetails[i].available;
            _weaponAmmoCount[i] = saveData.inventoryDetails[i].ammoCount;
        }
    }
}
