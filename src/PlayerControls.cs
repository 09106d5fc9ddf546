/*
 * Collects one player's input each frame and exposes it as movement, look, trigger, revive and
 * weapon selection, with aim assistance applied on request. Update takes the sources in order:
 * local touch input from the HUD, a gamepad, a PlayerBot, then a debug oscillation, and each later
 * source overwrites the earlier ones. Every third rendered frame it also refreshes the soft-lock
 * target. Look input is buffered as a per-second rate or as summed per-frame deltas, and
 * GetFrameLookDelta converts it and passes it through soft lock and auto-aim.
 * SerializeMultiplayerView carries only movement and the trigger across the network.
 */
using UnityEngine;
using Framework;

public class PlayerControls : MonoBehaviour {
    [SerializeField] private float _lookSpeed = 7f;
    [SerializeField] private float _softLockSpeed = 1f;
    [SerializeField] private float _softLockStrength = 0.3f;
    [SerializeField] private Vector2 _gamepadLookSpeedMultiplier = new Vector2(0.4f, 0.1f);
    /// <summary>
    /// Seconds of moving without vertical aim input before look spring can activate.
    /// </summary>
    [SerializeField] private float _lookSpringTime = 0.25f;
    /// <summary>
    /// While the aim stick is almost fully deflected, the turn multiplier ramps from 1 toward this
    /// value at _turnAcceleration per second; with the defaults it reaches 2 in one second.
    /// </summary>
    [SerializeField] private float _maxTurnMultiplier = 2f;
    [SerializeField] private float _turnAcceleration = 1f;
    [SerializeField] private Light _debugSpotlight;

    private Player _player;
    private GameTimer _lookSpringTimer;
    /// <summary>
    /// True when the buffered look value is a per-second rate to scale by deltaTime (gamepad,
    /// debug); false when it is already a per-frame delta to sum (touch, bot).
    /// </summary>
    private bool _lookDeltaRequiresTimeDelta;
    /// <summary>
    /// Look input waiting for GetFrameLookDelta: in rate mode each Update overwrites it; in delta
    /// mode it accumulates and is cleared on read.
    /// </summary>
    private Vector2 _lookDeltaBuffer;
    private bool _shouldPerformSoftLock;
    private bool _shouldPerformAutoAim;
    private float _turnMultiplier = 1f;
    private Actor _currentTarget;
    [SerializeField] private LayerMask _targetMask;

    public bool debugTest = false;

    [SerializeField]
    bool forceTouchControls = false;

    public Vector2 lookDelta
    {
        get; private set;
    }

    public Vector2 movement
    {
        get; private set;
    }

    public bool isTriggerPulled
    {
        get; private set;
    }

    public bool isRevivePressed
    {
        get; private set;
    }

    public int selectedWeaponIndex
    {
        get; private set;
    }

    public bool lookSpringActivated
    {
        get; private set;
    }

    public bool isFacingBuddy
    {
        get; private set;
    }

    public Actor softLockTarget
    {
        get
        {
            return _currentTarget;
        }
    }

    private void Awake() {
        _player = GetComponent<Player>();
        _lookSpringTimer = new GameTimer(_lookSpringTime);
        _currentTarget = null;

        // Layers that block line of sight in the target visibility raycasts.
        _worldLayers = LayerPresets.WorldMask | LayerPresets.DoorMask | LayerPresets.PropMask;
    }

    private void Start() {
        _shouldPerformSoftLock = false;
        _lookDeltaBuffer = Vector2.zero;
        movement = Vector2.zero;
        isTriggerPulled = false;
        isRevivePressed = false;
        selectedWeaponIndex = -1;
        lookSpringActivated = false;

        DebugUtils.Log(_softLockSpeed);
    }

    private int _worldLayers;
    /// <summary>
    /// Assist weight that falls by 0.5 per second toward 0, is raised to at least 0.5 by any look
    /// input and is set to 1 while the trigger is held.
    /// </summary>
    private float _currentSoftLockStrength;

    /// <summary>
    /// Keeps the current target while the trigger is held and the target is alive, or while it is a
    /// downed player in coop. It must also lie within about 26 degrees of the eye's forward (dot
    /// above 0.9) with no _worldLayers hit on the line to it. Otherwise a sphere cast of radius 1,
    /// up to 50 units along the eye's forward, takes the first Actor on _targetMask that has a
    /// clear line of sight; hits closer than 0.1 are ignored.
    /// </summary>
    private Actor FindCurrentTarget()
    {
        if(isTriggerPulled && _currentTarget != null && _currentTarget.health != null && !_currentTarget.health.isDead || (_currentTarget is Player && GameSession.instance.gameMode == GameSession.GameMode.Coop && _currentTarget.health.isDowned))
        {
            Vector3 aimPosition = _currentTarget.autoTargetPosition != null ? _currentTarget.autoTargetPosition.position : _currentTarget.transform.position;
            Vector3 targetDir = aimPosition - _player.eyePosition.position;
            float targetDist = targetDir.magnitude;
            targetDir /= targetDist;

            float eyeDot = Vector3.Dot(targetDir, _player.eyePosition.forward);

            if(eyeDot > 0.9f && !Physics.Raycast(_player.eyePosition.position, targetDir, targetDist, _worldLayers))
            {
                return _currentTarget;
            }
        }

        RaycastHit hit;

        if(Physics.SphereCast(_player.eyePosition.position, 1f, _player.eyePosition.forward, out hit, 50f, _targetMask))
        {
            Actor target = hit.collider.GetComponent<Actor>();

            if(target != null && hit.distance > 0.1f)
            {
                Vector3 aimPosition = target.autoTargetPosition != null ? target.autoTargetPosition.position : target.transform.position;
                Vector3 targetDir = aimPosition - _player.eyePosition.position;
                float targetDist = targetDir.magnitude;

                if(!Physics.Raycast(_player.eyePosition.position, targetDir / targetDist, targetDist, _worldLayers))
                {
                    return target;
                }
            }
        }

        return null;
    }

	private void Update() {
        _shouldPerformSoftLock = false;
        _shouldPerformAutoAim = false;
        Vector2 mouseDelta = Vector2.zero;

        _currentSoftLockStrength = Mathf.MoveTowards(_currentSoftLockStrength, 0, Time.deltaTime * 0.5f);

        // The casts run only on every third rendered frame; between searches the previous target
        // stays set even if it has moved out of view.
        if (Time.renderedFrameCount % 3 == 0)
        {
            _currentTarget = FindCurrentTarget();
        }

        if(_currentTarget != null)
        {
            Debug.DrawLine(_currentTarget.transform.position, _currentTarget.transform.position + Vector3.up * 10f, Color.red);
        }

        // Devices are read only for local players. For other players, movement and trigger keep
        // what SerializeMultiplayerView last read, unless a bot or debugTest overrides them.
        if (_player.playerInfo != null && _player.playerInfo.isLocal)
        {
            // Block temporarily if the menu is open
            if (_player.playerMenu != null && _player.playerMenu.isOpen && _player.playerMenu.currentMenu != _player.playerMenu.scoreMenu)
            {
                // This early return also skips the bot and debug overrides and leaves
                // _lookDeltaBuffer as it is.
                lookDelta = Vector2.zero;
                movement = Vector2.zero;
                isTriggerPulled = false;
                isRevivePressed = false;
                lookSpringActivated = false;
                return;
            }

            GlobalSaveData gsd = SaveGameManager.instance.globalSaveData[_player.playerInfo.localPlayerIndex];

            float invertY = gsd.invertAim? -1f : 1f;
            // Sensitivity is a percentage-like value: 50 gives a multiplier of 0.5 and a lookSpeed
            // of 0.1 + 0.65 = 0.75.
            float sensitivityMultiplier = 0.01f * gsd.lookSensitivity;
            float lookSpeed = 0.1f + sensitivityMultiplier * 1.3f;
            bool lookSpring = gsd.lookSpring;
            bool allowAnalogConversion = false;
            GamepadConfiguration conf = gsd.gamepadConfiguration;

            if (Debug.isDebugBuild)
            {
                if(Input.GetKeyDown(KeyCode.F))
                {
                    _debugSpotlight.enabled = !_debugSpotlight.enabled;
                }

                if(Input.GetKey(KeyCode.X))
                {
                    _shouldPerformSoftLock = true;
                }

                if (Input.GetKey(KeyCode.P))
                    GameController.instance.RestartLevel();
            }

            // Outside the editor touch input is always read. In the editor it is read only while
            // the cursor is unlocked and the HUD and menu exist with no blocking menu open.
            if(!Application.isEditor || (!Screen.lockCursor && _player.playerHUD != null && _player.playerMenu != null && (!_player.playerMenu.isOpen || _player.playerMenu.currentMenu == _player.playerMenu.scoreMenu)))
            {
                if(!GameSession.isOuyaBuild)
                {
                    TouchScreenInput tsi = _player.playerHUD.touchScreenInput;

                    // Hack to defer one frame because the HUD is creating the touch screen input, but we
                    // need to reference it.
                    if (Time.deltaTime > 0f)
                    {
                        mouseDelta = tsi.lookDelta;
                    }
                    else
                    {
                        mouseDelta = Vector2.zero;
                    }

                    movement = tsi.movement;
                    isTriggerPulled = tsi.isTriggerPulled;
                    isRevivePressed = tsi.isRevivePressed;

                    if (tsi.weaponSelectionDelta < 0)
                    {
                        _player.playerWeapon.SwitchToWeapon(_player.inventory.GetPreviousWeapon());
                    }
                    else if(tsi.weaponSelectionDelta > 0)
                    {
                        _player.playerWeapon.SwitchToWeapon(_player.inventory.GetNextWeapon());
                    }

                    tsi.weaponSelectionDelta = 0;

                    // Touch input turns on both assists and analog conversion, and its look value
                    // is already per frame.
                    _shouldPerformAutoAim = true;
                    _shouldPerformSoftLock = true;

                    allowAnalogConversion = true;
                    _lookDeltaRequiresTimeDelta = false;
                }
            }

            if (Application.isEditor)
            {
                // Turning conversion off here also disables touch controls at the end of this
                // block.
                allowAnalogConversion = false;
            }

            lookSpringActivated = false;

            int localPlayerIndex = _player.playerInfo.localPlayerIndex;
            bool forceMouse = Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.WindowsPlayer;

            forceMouse = false;
            if (Gamepad.IsGamepadAvailable(localPlayerIndex) && !forceMouse)
            {
                Vector2 movementStick;
                Vector2 aimStick;

                Vector2 leftAnalog = Gamepad.GetAnalogStick(Gamepad.AnalogStick.LeftAnalog, localPlayerIndex);
                Vector2 rightAnalog = Gamepad.GetAnalogStick(Gamepad.AnalogStick.RightAnalog, localPlayerIndex);

                // The Legacy layouts split each stick across axes. In Legacy, horizontal movement
                // comes from the right stick and forward movement from the left, and aim takes the
                // other axes; LegacySouthPaw swaps the two. Unknown values fall through to
                // Default.
                switch (conf)
                {
                    case GamepadConfiguration.Legacy:
                        leftAnalog = SquarifyAnalogStick(leftAnalog);
                        rightAnalog = SquarifyAnalogStick(rightAnalog);
                        movementStick = new Vector2(rightAnalog.x, leftAnalog.y);
                        aimStick = new Vector2(leftAnalog.x, rightAnalog.y);
                        break;
                    case GamepadConfiguration.LegacySouthPaw:
                        leftAnalog = SquarifyAnalogStick(leftAnalog);
                        rightAnalog = SquarifyAnalogStick(rightAnalog);
                        movementStick = new Vector2(leftAnalog.x, rightAnalog.y);
                        aimStick = new Vector2(rightAnalog.x, leftAnalog.y);
                        break;
                    case GamepadConfiguration.SouthPaw:
                        movementStick = rightAnalog;
                        aimStick = leftAnalog;
                        break;
                    default:
                    case GamepadConfiguration.Default:
                        movementStick = leftAnalog;
                        aimStick = rightAnalog;
                        break;
                }

                movementStick = FilterStick(movementStick, 2.0f);
                aimStick = FilterStick(aimStick, 1.35f);

                // Multiplying by the squared magnitude cubes the response: a half-deflected stick
                // (0.5) gives 0.125, and full deflection stays 1. Reached only when the touch path
                // ran this frame.
                if (allowAnalogConversion)
                {
                    movementStick *= Mathf.Pow(movementStick.magnitude, 2);
                    aimStick *= Mathf.Pow(aimStick.magnitude, 2);

                }

                if(aimStick.magnitude > 0.95f)
                {
                    _turnMultiplier = Mathf.MoveTowards(_turnMultiplier, _maxTurnMultiplier, Time.deltaTime * _turnAcceleration);
                }
                else
                {
                    _turnMultiplier = 1f;
                }

                // The look spring timer advances while moving without vertical aim and restarts as
                // soon as any vertical aim input appears.
                if (movementStick != Vector2.zero && aimStick.y == 0)
                {
                    _lookSpringTimer.Update(Time.deltaTime);
                }

                if (aimStick.y != 0)
                {
                    _lookSpringTimer.Reset();
                }

                // The stick's y is negated to match the movement convention used by touch and bot
                // input.
                movement = new Vector2(movementStick.x, -movementStick.y);

                // Gamepad aim is used only when touch produced no look this frame; because it is a
                // rate, the buffer switches to per-second mode.
                if (mouseDelta == Vector2.zero)
                {
                    mouseDelta = aimStick * _lookSpeed * _turnMultiplier;
                    mouseDelta.x *= _gamepadLookSpeedMultiplier.x;
                    mouseDelta.y *= _gamepadLookSpeedMultiplier.y;

                    _lookDeltaRequiresTimeDelta = true;
                    _shouldPerformSoftLock = true;
                    _shouldPerformAutoAim = true;
                }

                // Any shoulder button or trigger fires.
                isTriggerPulled = Gamepad.GetButton(Gamepad.Button.LeftShoulder, localPlayerIndex) ||
                                    Gamepad.GetButton(Gamepad.Button.LeftTrigger, localPlayerIndex) ||
                                        Gamepad.GetButton(Gamepad.Button.RightShoulder, localPlayerIndex) ||
                                            Gamepad.GetButton(Gamepad.Button.RightTrigger, localPlayerIndex);

                isRevivePressed = Gamepad.GetButton(Gamepad.Button.Cross, localPlayerIndex);

                // Look spring needs the timer finished and no soft-lock target; the player's saved
                // lookSpring setting is ANDed in further down.
                lookSpringActivated = _lookSpringTimer.hasFinished && _currentTarget == null;

                if (Gamepad.GetButtonDown(Gamepad.Button.DPadLeft, localPlayerIndex) || Gamepad.GetButtonDown(Gamepad.Button.Square, localPlayerIndex))
                {
                    _player.playerWeapon.SwitchToWeapon(_player.inventory.GetPreviousWeapon());
                }
                else if (Gamepad.GetButtonDown(Gamepad.Button.DPadRight, localPlayerIndex) || Gamepad.GetButtonDown(Gamepad.Button.Circle, localPlayerIndex))
                {
                    _player.playerWeapon.SwitchToWeapon(_player.inventory.GetNextWeapon());
                }

                if (Gamepad.GetButtonDown(Gamepad.Button.Start, localPlayerIndex) && !_player.playerMenu.isOpen)
                {
                    _player.playerMenu.Show(_player.playerMenu.pauseMenu);
                }

                // Clearing the flag here means touch controls are switched off below whenever a
                // gamepad is available.
                allowAnalogConversion = false;
            }

            if(GameSession.isOuyaBuild)
            {
                allowAnalogConversion = false;
            }

            if(Input.GetKeyDown(GameSession.BackButton))
            {
                if (!_player.playerMenu.isOpen)
                {
                    _player.playerMenu.Show(_player.playerMenu.pauseMenu);
                }
            }

            // Sensitivity and inversion apply to touch and gamepad look alike; bot and debug
            // values, set later, bypass them.
            mouseDelta = new Vector2(mouseDelta.x * lookSpeed, mouseDelta.y * lookSpeed * invertY);
            lookSpringActivated = lookSpring && lookSpringActivated;

            if(_player.playerMenu != null && _player.playerMenu.isOpen && _player.playerMenu.currentMenu != _player.playerMenu.scoreMenu)
            {
                movement = Vector2.zero;
                isTriggerPulled = false;
                mouseDelta = Vector2.zero;
            }

            // Touch controls are enabled only on frames where touch input ran without a gamepad,
            // the editor or an Ouya build clearing the flag; forceTouchControls freezes their
            // current state.
            if (!forceTouchControls && _player.playerHUD != null && allowAnalogConversion != _player.playerHUD.touchScreenInput.touchControlsEnabled)
                _player.playerHUD.touchScreenInput.SetTouchControlsEnabled(allowAnalogConversion);
        }

        {
            PlayerBot bot = GetComponent<PlayerBot>();

            // An enabled bot replaces trigger, look and movement with its own per-frame values and
            // turns soft lock off; network clones ignore their bot.
            if(bot != null && !_player.isNetworkClone)
            {
                if(bot.enabled && !_player.isNetworkClone)
                {
                    isTriggerPulled = bot.isTriggerPulled;
                    mouseDelta = bot.lookDelta;
                    _lookDeltaRequiresTimeDelta = false;
                    _shouldPerformSoftLock = false;
                    movement = bot.movement;
                }
            }
        }

        if(debugTest)
        {
            // Alternates between -1 and +1 every second of level time for look and half of that
            // for forward movement.
            float val = Mathf.Repeat(Time.timeSinceLevelLoad, 2.0f) < 1.0f? -1f : 1f;
            mouseDelta = new Vector2(val, val);
            _lookDeltaRequiresTimeDelta = true;
            movement = new Vector2(0, val * 0.5f);
        }

        if(mouseDelta != Vector2.zero)
        {
            _currentSoftLockStrength = Mathf.Max(_currentSoftLockStrength, 0.5f);
        }

        if(isTriggerPulled)
        {
            _currentSoftLockStrength = 1f;
        }

        // Looking at a coop teammate switches both assists off and raises isFacingBuddy.
        if(_currentTarget != null && _currentTarget is Player && GameSession.instance.gameMode == GameSession.GameMode.Coop)
        {
            _shouldPerformAutoAim = false;
            _shouldPerformSoftLock = false;
            isFacingBuddy = true;
        }
        else
        {
            isFacingBuddy = false;
        }

        if (_lookDeltaRequiresTimeDelta)
        {
            _lookDeltaBuffer = mouseDelta;
            lookDelta = mouseDelta * Time.deltaTime;
        }
        else
        {
            _lookDeltaBuffer += mouseDelta;
            lookDelta = mouseDelta;
        }
	}

    /// <summary>
    /// Returns the look rotation for this frame: soft lock runs first, then auto-aim on its result.
    /// The assist flags from Update are ANDed with the player's saved autoAim setting, so with it
    /// off both stay off until the next Update sets them again. In rate mode the buffer is scaled
    /// by deltaTime and kept; in delta mode it is returned and cleared, so input from several
    /// Updates between reads is summed.
    /// </summary>
    public Vector2 GetFrameLookDelta()
    {
        bool autoAimEnabled = false;

        if(SaveGameManager.hasInstance && _player != null && _player.playerInfo != null)
        {
            autoAimEnabled = SaveGameManager.instance.globalSaveData[_player.playerInfo.localPlayerIndex].autoAim;
        }

        _shouldPerformAutoAim = _shouldPerformAutoAim && autoAimEnabled;
        _shouldPerformSoftLock = _shouldPerformSoftLock && autoAimEnabled;

        if (_lookDeltaRequiresTimeDelta)
        {
            return PerformAutoAim(PerformSoftLock(_lookDeltaBuffer * Time.deltaTime));
        }
        else
        {
            Vector2 result = PerformAutoAim(PerformSoftLock(_lookDeltaBuffer));
            _lookDeltaBuffer = Vector2.zero;
            return result;
        }
    }

    /// <summary>
    /// Slows look movement that heads away from a live target: the delta is scaled by 0.5 plus half
    /// the clamped dot of its direction with the on-screen direction to the target. Moving straight
    /// toward the target keeps the full speed; moving sideways or away halves it. A zero delta is
    /// left alone.
    /// </summary>
    private Vector2 PerformAutoAim(Vector2 outputLookDelta)
    {
        if (_shouldPerformAutoAim && _currentTarget != null && (_currentTarget.health == null || !_currentTarget.health.isDead))
        {
            if(outputLookDelta != Vector2.zero)
            {
                Vector3 aimTarget = (_currentTarget.autoTargetPosition != null) ? _currentTarget.autoTargetPosition.position : _currentTarget.transform.position + Vector3.up;
                Vector3 targetDir = aimTarget - _player.eyePosition.position;
                targetDir = targetDir.normalized;
                Vector3 relative = _player.eyePosition.InverseTransformDirection(targetDir);
                // The vertical component is negated to match the look delta's sign convention.
                Vector2 relative2 = new Vector2(relative.x, -relative.y).normalized;

                float dot = Vector2.Dot(outputLookDelta.normalized, relative2.normalized);

                outputLookDelta *= (0.5f + 0.5f * Mathf.Clamp01(dot));
            }
        }

        return outputLookDelta;
    }

    /// <summary>
    /// Bends the look delta toward the horizontal angle to a live target, weighted by
    /// _softLockStrength times _currentSoftLockStrength.
    /// </summary>
    private Vector2 PerformSoftLock(Vector2 outputLookDelta)
    {
        if (_currentTarget != null && (_currentTarget.health == null || !_currentTarget.health.isDead))
        {
            if (_shouldPerformSoftLock)
            {
                Vector3 aimTarget = (_currentTarget.autoTargetPosition != null) ? _currentTarget.autoTargetPosition.position : _currentTarget.transform.position + Vector3.up;

                Vector3 targetDir = aimTarget - _player.eyePosition.position;
                targetDir = targetDir.normalized;
                Vector3 relative = _player.eyePosition.InverseTransformDirection(targetDir);
                Vector2 result = Vector2.zero;
                // Horizontal angle to the target in radians: a target 45 degrees to the right
                // gives about 0.785, inside the default clamp of ±1.
                result.x = Mathf.Atan2(relative.x, relative.z);

                result.x = Mathf.Clamp(result.x, -_softLockSpeed, _softLockSpeed);
                // The target value has y = 0, so the vertical delta is also pulled toward zero by
                // the same fraction; with the trigger held, weight is 0.3 × 1 = 0.3.
                outputLookDelta = Vector2.Lerp(outputLookDelta, result, _softLockStrength * _currentSoftLockStrength);

                // A strong lock resets the ramped turn multiplier so fast turning does not
                // overshoot the target.
                if(_currentSoftLockStrength > 0.5f)
                {
                    _turnMultiplier = 1f;
                }

                return outputLookDelta;
            }
        }

        return outputLookDelta;
    }

    /// <summary>
    /// The same code path writes or reads, depending on the stream: movement is widened to a
    /// Vector3 for the stream and its z is dropped on read, and received values replace local ones
    /// only when reading.
    /// </summary>
    public void SerializeMultiplayerView(MultiplayerBuffer stream)
    {
        Vector3 syncedMovement = this.movement;
        bool triggerPulled = this.isTriggerPulled;

        stream.Serialize(ref syncedMovement);
        stream.Serialize(ref triggerPulled);

        if(stream.isReading)
        {
            movement = new Vector2(syncedMovement.x, syncedMovement.y);
            isTriggerPulled = triggerPulled;
        }
    }

    private Vector2 FilterStick(Vector2 input, float maxMagnitude)
    {
        // On a pad reporting the name OUYA, input is scaled up by maxMagnitude; in every case, the
        // result is clamped to unit length, so (0.6, 0) with 2.0 becomes (1.2, 0) and then (1, 0).
        if(Gamepad.GetGamepadName(_player.playerInfo.localPlayerIndex) == "OUYA")
        {
            input *= maxMagnitude;
        }

        if (input.sqrMagnitude > 1f)
        {
            input = input.normalized;
        }

        return input;
    }

    /// <summary>
    /// Stretches diagonal stick input toward the corners of a square. (0.7071, 0.7071) has an angle
    /// of 45 degrees and scale 1/sin(45°) ≈ 1.414, giving (1, 1). Pure axis input and scales
    /// outside [1, 2) are returned unchanged.
    /// </summary>
    private Vector2 SquarifyAnalogStick(Vector2 input)
    {
        if (input.x != 0f && input.y != 0f)
        {
            float scale;
            float angle = Mathf.Atan2(input.y, input.x);

            if (Mathf.Abs(input.x) > Mathf.Abs(input.y))
            {
                scale = Mathf.Abs(1f / Mathf.Cos(angle));
            }
            else
            {
                scale = Mathf.Abs(1f / Mathf.Sin(angle));
            }

            if (scale >= 1f && scale < 2f)
            {
                input *= scale;
            }
        }

        return input;
    }
}
