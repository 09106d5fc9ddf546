/*
 * Drives the character's animation tree and visuals from the owning player's movement and weapon
 * state. Start sets culling, subscribes OnAnimationUpdate to the tree's update event and syncs the
 * weapon model. Each Update feeds signed ground speed into the tree, plays footsteps and head
 * wobble, starts a weapon switch when the inventory index changes, and eases the model toward a
 * target scale. OnAnimationUpdate turns the root toward the travel direction and counter-rotates
 * the spine so the upper body keeps the look direction. _lastWeaponEquipped records which weapon
 * model is shown and which muzzle flash fires.
 */
using UnityEngine;
using System.Collections;

public class PlayerAnimation : MonoBehaviour {
	[SerializeField] private Transform _modelTransform;
	[SerializeField] private Transform _rootTransform;
	[SerializeField] private Transform _spineTransform;
    [SerializeField] private AnimationTree _animationTree;
    [SerializeField] private Animation _characterAnimation;
    [SerializeField] private Renderer _characterRenderer;
    [SerializeField] private Transform _eyePosition;
    [SerializeField] private bool _enableDebugging;
    [SerializeField] private Renderer[] _weaponRenderers;
    [SerializeField] private Renderer[] _weaponMuzzleFlashRenderers;

    [SerializeField] private MultiAudioSource _footAudioSource;
    [SerializeField] private MultiSoundBank _footBank;

    [SerializeField] private Transform _eyeRootTransform;
    [SerializeField] private Vector3 debugMovement = new Vector3(0, 0, 0);
    [SerializeField] private float _animationMovementMultiplier = 0.5f;
    [SerializeField] private float _spineRotationSpeed = 5.0f;
    /// <summary>
    /// Signed distance (speed times seconds) to cover before one footstep sound; _distanceMoved
    /// accumulates toward it.
    /// </summary>
    [SerializeField] private float _distanceMovedForFootstep = 1f;

    [SerializeField] private float _walkWobbleSpeed = 5f;
    [SerializeField] private float _walkWobbleAmount = 5f;

    /// <summary>
    /// Accumulated signed distance that drives the head wobble sine; nothing resets it, so the
    /// wobble phase carries over across stops.
    /// </summary>
    private float _stepPercentage;
	private bool _movingForwards;
    private Player _player;
    private PlayerMovement _playerMovement;
    private PlayerWeapon _playerWeapon;
    /// <summary>
    /// Starts at -1 until Start reads the inventory; each Update compares it with the current index
    /// to detect a weapon change.
    /// </summary>
    private int _lastWeaponEquipped = -1;
    private float _distanceMoved;
    private float _targetModelScale = 1f;

    private void Awake()
    {
        _player = GetComponent<Player>();
        _playerMovement = GetComponent<PlayerMovement>();
    }

    private void Start()
    {
        if(GameSession.instance.gameMode == GameSession.GameMode.Coop)
        {
            // With more than one local player, or for a player that is not local, animation keeps
            // running off screen and the tree's renderer reference is cleared.
            if(GameSession.instance.numLocalPlayers > 1 || (_player.playerInfo != null && !_player.playerInfo.isLocal))
            {
                _characterAnimation.cullingType = AnimationCullingType.AlwaysAnimate;
                _animationTree._renderer = null;
            }
        }

		_animationTree.onAnimationUpdated += OnAnimationUpdate;
		_movingForwards = true;

        int weaponIndex = _player.inventory.GetWeaponIndex(_player.currentWeapon);
        _lastWeaponEquipped = weaponIndex;
        _animationTree.ControlVariables.SetValue("currentWeapon", weaponIndex);

        UpdateWeaponModel();

        foreach (Renderer r in _weaponMuzzleFlashRenderers)
        {
            if (r != null)
            {
                r.enabled = false;
            }
        }
    }

	public void PlayFootstepSound() {
		_footAudioSource.PlayOneShot(_footBank);
	}

    private void Update()
    {
        Vector3 playerVelocity = transform.InverseTransformDirection(_playerMovement.velocity);
        // Only ground speed runs the legs and footsteps, not falling.
        playerVelocity.y = 0f;

        if (_enableDebugging)
        {
            playerVelocity = debugMovement;
        }

        float speed = playerVelocity.magnitude;
        // Backward drift down to -0.2 still counts as forwards, so slight sidestepping does not
        // reverse the legs; a local z of -0.5 flips speed negative.
        _movingForwards = playerVelocity.z >= -0.2f;

        if (!_movingForwards)
        {
            speed = -speed;
        }

        if(_characterAnimation.cullingType != AnimationCullingType.AlwaysAnimate)
        {
            // A change between forward and backward discards the partial step, so the count starts
            // fresh in the new direction; Mathf.Sign(0) is 1, so standing still does not reset a
            // forward tally.
            if(Mathf.Sign(speed) != Mathf.Sign(_distanceMoved))
            {
                _distanceMoved = 0;
            }

            _distanceMoved += speed * Time.deltaTime;

            _stepPercentage += speed * Time.deltaTime;
            _eyeRootTransform.localRotation = Quaternion.Euler(0, 0, Mathf.Sin(_stepPercentage * _walkWobbleSpeed) * _walkWobbleAmount);

            // With the default 1 unit per step, moving at 2 units per second plays a footstep
            // about every half second in either direction.
            if (Mathf.Abs(_distanceMoved) >= _distanceMovedForFootstep)
            {
                _distanceMoved = 0;
                PlayFootstepSound();
            }
        }

        _animationTree.ControlVariables.SetValue("forward", speed);
        // runSpeed is never negative: with the 0.5 multiplier, a speed of -3 gives 1.5.
        _animationTree.ControlVariables.SetValue("runSpeed", Mathf.Abs(speed * _animationMovementMultiplier));

        int weaponIndex = _player.inventory.GetWeaponIndex(_player.currentWeapon);

        if (weaponIndex != _lastWeaponEquipped)
        {
            // A visible, living character plays the switch animation; otherwise the model is
            // swapped at once. The request does not change _lastWeaponEquipped, so it is sent
            // again each frame until UpdateWeaponModel runs, for example from OnReloadAnimation.
            if(_characterRenderer.isVisible && !_player.actorHealth.isDead)
                _animationTree.SendRequest("SwitchWeapon");
            else
                UpdateWeaponModel();
        }

        // Only the x axis is tested; each frame closes 5 times deltaTime of the remaining gap on
        // all axes and stops once within 0.01.
        if(Mathf.Abs(_modelTransform.localScale.x - _targetModelScale) > 0.01f)
        {
            Vector3 currentScale = _modelTransform.localScale;

            currentScale = Vector3.Lerp(currentScale, new Vector3(_targetModelScale, _targetModelScale, _targetModelScale), Time.deltaTime * 5f);
            _modelTransform.localScale = currentScale;
        }
    }

    public void SetTargetModelScale(float scale)
    {
        _targetModelScale = scale;
    }

    IEnumerator FlashMuzzleRoutine(int weaponIndex)
    {
        // An index of -1 (no weapon), an out-of-range index or an empty slot shows no flash;
        // otherwise the renderer is shown for 0.15 seconds.
        if(weaponIndex >= 0 && weaponIndex < _weaponMuzzleFlashRenderers.Length && _weaponMuzzleFlashRenderers[weaponIndex] != null)
        {
            _weaponMuzzleFlashRenderers[weaponIndex].enabled = true;
            yield return new WaitForSeconds(0.15f);
            _weaponMuzzleFlashRenderers[weaponIndex].enabled = false;
        }
    }

    public void OnWeaponFire()
    {
        _animationTree.SendRequest("WeaponFire");
        StartCoroutine(FlashMuzzleRoutine(_lastWeaponEquipped));
    }

    private void OnReloadAnimation(string parameter)
    {
        UpdateWeaponModel();
    }

    /// <summary>
    /// Rereads the inventory index, records it, pushes it to the tree and enables only the renderer
    /// at that index; an index of -1 hides all of them.
    /// </summary>
    public void UpdateWeaponModel()
    {
        int weaponIndex = _player.inventory.GetWeaponIndex(_player.currentWeapon);
        _lastWeaponEquipped = weaponIndex;
        _animationTree.ControlVariables.SetValue("currentWeapon", _lastWeaponEquipped);

        for (int i = 0; i < _weaponRenderers.Length; i++)
        {
            if (_weaponRenderers[i] != null)
                _weaponRenderers[i].enabled = (_lastWeaponEquipped == i);
        }
    }

    private void OnAnimationUpdate()
    {
        // Dead, downed or reviving characters keep whatever pose the tree gives them.
        if (_player.actorHealth.isDead || _player.actorHealth.isDowned || _player.isReviving)
            return;

        Vector3 desiredDirection = transform.forward;
        desiredDirection.y = 0;
        desiredDirection = desiredDirection.normalized;

        Vector3 desiredFacing = _playerMovement.velocity;

        if (_enableDebugging)
        {
            desiredFacing = transform.TransformDirection(debugMovement);
        }

        desiredFacing.y = 0;

        Quaternion desiredRotation;

        // Below 0.5 horizontal speed the root faces the body's forward; above it, the travel
        // direction, reversed when moving backwards so the legs face forward while backpedalling.
        if (desiredFacing.magnitude > 0.5f)
        {
            desiredFacing = desiredFacing.normalized;

            if (!_movingForwards)
            {
                desiredFacing = -desiredFacing;
            }

            desiredRotation = Quaternion.LookRotation(desiredFacing, Vector3.up);
        }
        else
        {
            desiredRotation = Quaternion.LookRotation(desiredDirection, Vector3.up);
        }

        // The root turns only partway each update, at a rate set by _spineRotationSpeed.
        _rootTransform.rotation = Quaternion.Slerp(_rootTransform.rotation, desiredRotation, Time.deltaTime * _spineRotationSpeed);

        // Rotating the spine by the gap between the root's forward and the body's forward undoes
        // the root turn for the upper body; the next step adds the eye's offset from the body, so
        // the torso follows where the eye points.
        Quaternion inverseMovementQuat = Quaternion.FromToRotation(_rootTransform.forward, desiredDirection);
        _spineTransform.rotation = inverseMovementQuat * _spineTransform.rotation;

        Quaternion inverseEyePositionQuat = Quaternion.FromToRotation(transform.forward, _eyePosition.forward);
        _spineTransform.rotation = inverseEyePositionQuat * _spineTransform.rotation;
    }

    private void OnDamageInflicted(DamageInfo info)
    {
        if(!_player.actorHealth.isDead)
        {
            // Stores 1 when the attack vector points against the body's facing and 0 otherwise;
            // once dead, the last value is kept.
            bool deathDirection = Vector3.Dot(info.attackVector, transform.forward) < 0;
            _animationTree.ControlVariables.SetValue("deathDirection", deathDirection? 1f : 0f);
        }
    }

    private void OnDowned()
    {
        _animationTree.SendRequest("ToDowned");
        // Being downed always sets deathDirection to 1, whatever the last hit set.
        _animationTree.ControlVariables.SetValue("deathDirection", 1f);
    }

    private void OnRevived()
    {
        _animationTree.SendRequest("Resurrect");
    }
}
