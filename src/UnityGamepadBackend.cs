/*
 * Reads gamepads through Unity's Input manager, using a per-player GamepadMapping.Map to turn
 * generic buttons into KeyCodes and generic axes into numbered input axes named like "Joy1 Axis
 * 3". GetButtonMapping fetches mappings and fetches them again every three seconds. Buttons the
 * mapping gives no KeyCode for fall back to axes, with thresholds for the D-pad and triggers.
 * Press and release edges for those compare the current reading with the cache that LateUpdate
 * fills at the end of each frame. Stick readings for a pad named OUYA pass through
 * OuyaControllerFilter before the dead zone.
 */
using UnityEngine;

public class UnityGamepadBackend : AutoSingletonBehaviour<UnityGamepadBackend>, IGamepadBackend
{
    /// <summary>
    /// maxControllers bounds GetButtonMapping's player range. mappingPollFrequency is the number of
    /// real seconds after which a cached mapping is fetched again.
    /// </summary>
    private const int maxControllers = 4;
    private const float mappingPollFrequency = 3f;

    /// <summary>
    /// One filter for all players. It keeps separate state per player, per stick axis and per sign
    /// of the value.
    /// </summary>
    private OuyaControllerFilter _filter = new OuyaControllerFilter();
    
    private const int _numberOfJoysticks = 4;
    private const int _numberOfAxes = 10;
    /// <summary>
    /// Static, so every instance shares one table, which each constructor rebuilds. It is indexed
    /// as [joystick - 1, axis - 1].
    /// </summary>
    private static string[,] _axisNames = new string[_numberOfJoysticks, _numberOfAxes];
    
    protected GamepadMapping.Map[] _gamepadMapping;
    private float[] _lastMappingCheck;
    /// <summary>
    /// Previous-frame raw axis values at player * 10 + zero-based axis. For player 1 and mapping
    /// axis number 3, the slot is 1 * 10 + 2 = 12.
    /// </summary>
    private float[] _axisCache;

    /// <summary>
    /// Sizes the mapping arrays and fills the axis-name table. GetButtonMapping also recreates the
    /// arrays if they are null.
    /// </summary>
    public UnityGamepadBackend()
    {
        _gamepadMapping = new GamepadMapping.Map[_numberOfJoysticks];
        _lastMappingCheck = new float[_numberOfJoysticks];
        CreateAxisNames();

        Debug.Log("Creating Unity Gamepad Backend");
    }

    public override void Awake()
    {
        base.Awake();
        // Only the singleton instance allocates the cache that GetLastRawAxis reads and LateUpdate
        // writes.
        if (this == UnityGamepadBackend.instance)
        {
            _axisCache = new float[_numberOfJoysticks * _numberOfAxes];
        }
    }
    
    private void CreateAxisNames()
    {

        for (int i = 0; i < _numberOfJoysticks; ++i)
        {
            for (int j = 0; j < _numberOfAxes; ++j)
            {
                // Names are one-based: i = 0 and j = 2 give "Joy1 Axis 3".
                _axisNames[i, j] = "Joy" + (i + 1) + " Axis " + (j + 1);
            }
        }

    }
    
    public Gamepad.GamepadType GetGamepadType(int playerNumber)
    {
        GamepadMapping.Map mapping = GetButtonMapping(playerNumber);
        // A mapping equal to GamepadMapping.nullMapping counts as no recognized gamepad, here and
        // in GetGamepadName and IsGamepadAvailable.
        if (mapping != GamepadMapping.nullMapping)
            return mapping.type;
        return Gamepad.GamepadType.Unknown;
    }
    
    public string GetGamepadName(int playerNumber)
    {
        GamepadMapping.Map mapping = GetButtonMapping(playerNumber);
        if (mapping != GamepadMapping.nullMapping)
            return mapping.name;
        return null;
    }

    public bool IsGamepadAvailable(int playerNumber)
    {
        return GetButtonMapping(playerNumber) != GamepadMapping.nullMapping;
    }

    public virtual Vector2 GetAnalogStick(Gamepad.AnalogStick analogStick, int playerNumber = 0)
    {
        GamepadMapping.Map gamepadMapping = GetButtonMapping(playerNumber);
        Vector2 ret = Vector2.zero;
        int axisX, axisY;
        switch (analogStick)
        {
        case Gamepad.AnalogStick.LeftAnalog:
            // Mapping axis numbers are one-based, and so are joystick numbers in GetAxisName,
            // hence playerNumber + 1.
            ret.x = Input.GetAxisRaw(GetAxisName(playerNumber + 1, gamepadMapping.axis[Gamepad.AnalogAxis.LeftAnalogX]));
            ret.y = Input.GetAxisRaw(GetAxisName(playerNumber + 1, gamepadMapping.axis[Gamepad.AnalogAxis.LeftAnalogY]));
            // axisX and axisY are the filter's own axis ids: 0 and 1 for the left stick, 2 and 3
            // for the right. The filter combines each id with the sign of the value to pick its
            // state.
            axisX = 0;
            axisY = 1;
            break;
        case Gamepad.AnalogStick.RightAnalog:
            ret.x = Input.GetAxisRaw(GetAxisName(playerNumber + 1, gamepadMapping.axis[Gamepad.AnalogAxis.RightAnalogX]));
            ret.y = Input.GetAxisRaw(GetAxisName(playerNumber + 1, gamepadMapping.axis[Gamepad.AnalogAxis.RightAnalogY]));
            axisX = 2;
            axisY = 3;
            break;
        default:
            return Vector2.zero;
        }

        // The check uses the name Gamepad reports for this player, compared with the exact string
        // "OUYA".
        if (Gamepad.GetGamepadName(playerNumber) == "OUYA")
        {
            // on ouya we have to filter the analog axis or else we'll get jittery results
            
            // This filter uses buckets for storing non-linear values
            // and remaps / scales them before passing them out.
            ret.x = _filter.getFilteredAxisValue(playerNumber,axisX,ret.x);
            ret.y = _filter.getFilteredAxisValue(playerNumber,axisY,ret.y);
        }

        // The dead zone runs after filtering, on each axis separately: 0.6 becomes 0.5, and 0.1
        // becomes 0.
        ret.x = GamepadUtils.ApplyDeadZone(ret.x);
        ret.y = GamepadUtils.ApplyDeadZone(ret.y);
        
        return ret;
    }
    
    protected string GetAxisName(int joystickNumber, int axisNumber)
    {
        // Both numbers are one-based. Joystick 1 to 4 and axis 1 to 10 are the valid range of the
        // table.
        return _axisNames[joystickNumber-1, axisNumber-1];

    }
    
    protected static KeyCode TranslateKeycode(KeyCode keycode, int playerNumber)
    {
        // Generic joystick buttons become the per-joystick KeyCode at the same offset, so
        // JoystickButton3 for player 1 becomes Joystick2Button3. Other keycodes, and players
        // outside 0 to 3, pass through unchanged.
        if (keycode >= KeyCode.JoystickButton0 && keycode <= KeyCode.JoystickButton19)
        {
            switch (playerNumber)
            {
            case 0:
                return keycode - KeyCode.JoystickButton0 + KeyCode.Joystick1Button0;
            case 1:
                return keycode - KeyCode.JoystickButton0 + KeyCode.Joystick2Button0;
            case 2:
                return keycode - KeyCode.JoystickButton0 + KeyCode.Joystick3Button0;
            case 3:
                return keycode - KeyCode.JoystickButton0 + KeyCode.Joystick4Button0;
            default:
                return keycode;
            }
        }
        else
        {
            return keycode;
        }
    }

    public GamepadMapping.Map GetButtonMapping(int playerNumber)
    {
        // Player numbers outside 0 to 3 get null instead of a mapping.
        if (playerNumber >= 0 && playerNumber < maxControllers)
        {
            if (_gamepadMapping == null)
            {
                _gamepadMapping = new GamepadMapping.Map[maxControllers];
                _lastMappingCheck = new float[maxControllers];
            }

            // Fetches again when there is no mapping yet or when more than three real seconds have
            // passed; realtimeSinceStartup ignores time scaling. If the mapping was fetched at
            // 10.0, a call at 12.5 reuses it and a call at 13.1 fetches again.
            if (_gamepadMapping[playerNumber] == null || Time.realtimeSinceStartup - 
                _lastMappingCheck[playerNumber] > mappingPollFrequency)
            {
                _gamepadMapping[playerNumber] = GamepadMapping.GetButtonMapping(playerNumber);
                _lastMappingCheck[playerNumber] = Time.realtimeSinceStartup;
            }
            return _gamepadMapping[playerNumber];
        }
        return null;
    }
    
    protected KeyCode TranslateButton(Gamepad.Button button, int playerNumber)
    {
                // The mapping's button table gives the generic KeyCode, and TranslateKeycode then
                // ties it to this player's joystick.
                KeyCode keycode = GetButtonMapping(playerNumber).buttons[button];
                return TranslateKeycode(keycode, playerNumber);
    }
    
    public bool GetButton(Gamepad.Button button, int playerNumber = 0)
    {
        if (button == Gamepad.Button.NullButton)
            return false;

        KeyCode keycode = TranslateButton(button, playerNumber);
        // A real KeyCode wins. Only KeyCode.None falls through to the axis checks below.
        if (keycode != KeyCode.None)
            return Input.GetKey(keycode);

        GamepadMapping.Map gamepadMapping = GetButtonMapping(playerNumber);

        // The D-pad is read as axes only when the mapping has both DPadX and DPadY, with 0.5 as
        // the threshold. Up is the negative Y side and down the positive.
        if (gamepadMapping.axis.ContainsKey(Gamepad.AnalogAxis.DPadX) &&
            gamepadMapping.axis.ContainsKey(Gamepad.AnalogAxis.DPadY))
        {
            switch (button)
            {
            case Gamepad.Button.DPadLeft:
                return GetRawAxis(Gamepad.AnalogAxis.DPadX, playerNumber) < -0.5f;
            case Gamepad.Button.DPadRight:
                return GetRawAxis(Gamepad.AnalogAxis.DPadX, playerNumber) > 0.5f;
            case Gamepad.Button.DPadUp:
                return GetRawAxis(Gamepad.AnalogAxis.DPadY, playerNumber) < -0.5f;
            case Gamepad.Button.DPadDown:
                return GetRawAxis(Gamepad.AnalogAxis.DPadY, playerNumber) > 0.5f;
            }
        }
        // Triggers are read as axes only when both trigger entries are mapped, with 0.6 as the
        // hold threshold.
        if (gamepadMapping.axis.ContainsKey(Gamepad.AnalogAxis.LeftTrigger) && 
                 gamepadMapping.axis.ContainsKey(Gamepad.AnalogAxis.RightTrigger))
        {
            switch (button)
            {
            case Gamepad.Button.LeftTrigger:
                return GetRawAxis(Gamepad.AnalogAxis.LeftTrigger, playerNumber) > 0.6f;
            case Gamepad.Button.RightTrigger:
                // When both triggers share one axis, the left trigger is its positive side and the
                // right trigger its negative side. A reading of -0.7 holds the right trigger, and
                // 0.7 holds the left.
                if (gamepadMapping.axis[Gamepad.AnalogAxis.LeftTrigger] == gamepadMapping.axis[Gamepad.AnalogAxis.RightTrigger])
                    return GetRawAxis(Gamepad.AnalogAxis.RightTrigger, playerNumber) < -0.6f;
                else
                    return GetRawAxis(Gamepad.AnalogAxis.RightTrigger, playerNumber) > 0.6f;
            }
        }

        // A button with no KeyCode and no matching axis case is not held.
        return false;
    }
    
    public bool GetButtonDown(Gamepad.Button button, int playerNumber = 0)
    {
        if (button == Gamepad.Button.NullButton)
            return false;

        KeyCode keycode = TranslateButton(button, playerNumber);
        // Axis-backed buttons compare the cached previous-frame value with the current one.
        // DPadLeft goes down when the last X was above -0.5 and the current X is below it, for
        // example -0.1 then -0.9.
        if (keycode == KeyCode.None)
        {
            GamepadMapping.Map gamepadMapping = GetButtonMapping(playerNumber);

            if (gamepadMapping.axis.ContainsKey(Gamepad.AnalogAxis.DPadX) &&
                gamepadMapping.axis.ContainsKey(Gamepad.AnalogAxis.DPadY))
            {
                switch (button)
                {
                case Gamepad.Button.DPadLeft:
                    return GetLastRawAxis(Gamepad.AnalogAxis.DPadX, playerNumber) > -0.5f && GetRawAxis(Gamepad.AnalogAxis.DPadX, playerNumber) < -0.5f;
                case Gamepad.Button.DPadRight:
                    return GetLastRawAxis(Gamepad.AnalogAxis.DPadX, playerNumber) < +0.5f && GetRawAxis(Gamepad.AnalogAxis.DPadX, playerNumber) > +0.5f;
                case Gamepad.Button.DPadUp:
                    return GetLastRawAxis(Gamepad.AnalogAxis.DPadY, playerNumber) > -0.5f && GetRawAxis(Gamepad.AnalogAxis.DPadY, playerNumber) < -0.5f;
                case Gamepad.Button.DPadDown:
                    return GetLastRawAxis(Gamepad.AnalogAxis.DPadY, playerNumber) < +0.5f && GetRawAxis(Gamepad.AnalogAxis.DPadY, playerNumber) > +0.5f;
                }
            }
            if (gamepadMapping.axis.ContainsKey(Gamepad.AnalogAxis.LeftTrigger) && 
                     gamepadMapping.axis.ContainsKey(Gamepad.AnalogAxis.RightTrigger))
            {
                switch (button)
                {
                case Gamepad.Button.LeftTrigger:
                    return GetLastRawAxis(Gamepad.AnalogAxis.LeftTrigger, playerNumber) < 0.6f && GetRawAxis(Gamepad.AnalogAxis.LeftTrigger, playerNumber) > 0.6f;
                case Gamepad.Button.RightTrigger:
                    // On a shared trigger axis, the right trigger is pressed when the value
                    // crosses from above -0.6 to below it.
                    if (gamepadMapping.axis[Gamepad.AnalogAxis.LeftTrigger] == gamepadMapping.axis[Gamepad.AnalogAxis.RightTrigger])
                        return GetLastRawAxis(Gamepad.AnalogAxis.RightTrigger, playerNumber) > -0.6f && GetRawAxis(Gamepad.AnalogAxis.RightTrigger, playerNumber) < -0.6f;
                    else
                        return GetLastRawAxis(Gamepad.AnalogAxis.RightTrigger, playerNumber) < 0.6f && GetRawAxis(Gamepad.AnalogAxis.RightTrigger, playerNumber) > 0.6f;
                }
            }
        }

        // Reached with a real KeyCode, or with KeyCode.None when no axis case above returned.
        return Input.GetKeyDown(keycode);
    }
    
    public bool GetButtonUp(Gamepad.Button button, int playerNumber = 0)
    {
        if (button == Gamepad.Button.NullButton)
            return false;

        KeyCode keycode = TranslateButton(button, playerNumber);
        // Release tests are the press tests reversed: the previous value is past the threshold and
        // the current value is back inside it.
        if (keycode == KeyCode.None)
        {
            GamepadMapping.Map gamepadMapping = GetButtonMapping(playerNumber);

            if (gamepadMapping.axis.ContainsKey(Gamepad.AnalogAxis.DPadX) &&
                gamepadMapping.axis.ContainsKey(Gamepad.AnalogAxis.DPadY))
            {
                switch (button)
                {
                case Gamepad.Button.DPadLeft:
                    return GetLastRawAxis(Gamepad.AnalogAxis.DPadX, playerNumber) < -0.5f && GetRawAxis(Gamepad.AnalogAxis.DPadX, playerNumber) > -0.5f;
                case Gamepad.Button.DPadRight:
                    return GetLastRawAxis(Gamepad.AnalogAxis.DPadX, playerNumber) > +0.5f && GetRawAxis(Gamepad.AnalogAxis.DPadX, playerNumber) < +0.5f;
                case Gamepad.Button.DPadUp:
                    return GetLastRawAxis(Gamepad.AnalogAxis.DPadY, playerNumber) < -0.5f && GetRawAxis(Gamepad.AnalogAxis.DPadY, playerNumber) > -0.5f;
                case Gamepad.Button.DPadDown:
                    return GetLastRawAxis(Gamepad.AnalogAxis.DPadY, playerNumber) > +0.5f && GetRawAxis(Gamepad.AnalogAxis.DPadY, playerNumber) < +0.5f;
                }
            }
            if (gamepadMapping.axis.ContainsKey(Gamepad.AnalogAxis.LeftTrigger) && 
                     gamepadMapping.axis.ContainsKey(Gamepad.AnalogAxis.RightTrigger))
            {
                switch (button)
                {
                case Gamepad.Button.LeftTrigger:
                    return GetLastRawAxis(Gamepad.AnalogAxis.LeftTrigger, playerNumber) > 0.6f && GetRawAxis(Gamepad.AnalogAxis.LeftTrigger, playerNumber) < 0.6f;
                case Gamepad.Button.RightTrigger:
                    if (gamepadMapping.axis[Gamepad.AnalogAxis.LeftTrigger] == gamepadMapping.axis[Gamepad.AnalogAxis.RightTrigger])
                        return GetLastRawAxis(Gamepad.AnalogAxis.RightTrigger, playerNumber) < -0.6f && GetRawAxis(Gamepad.AnalogAxis.RightTrigger, playerNumber) > -0.6f;
                    else
                        return GetLastRawAxis(Gamepad.AnalogAxis.RightTrigger, playerNumber) > 0.6f && GetRawAxis(Gamepad.AnalogAxis.RightTrigger, playerNumber) < 0.6f;
                }
            }
        }

        return Input.GetKeyUp(keycode);
    }

    /// <summary>
    /// Returns the current raw value of a mapped axis, or 0 when the mapping has no such axis.
    /// </summary>
    private float GetRawAxis(Gamepad.AnalogAxis axis, int playerNumber)
    {
        GamepadMapping.Map gamepadMapping = GetButtonMapping(playerNumber);
        if (gamepadMapping.axis.ContainsKey(axis))
            return Input.GetAxisRaw(GetAxisName(playerNumber + 1, gamepadMapping.axis[axis]));

        return 0.0f;     
    }
    
    private float GetLastRawAxis(Gamepad.AnalogAxis axis, int playerNumber)
    {
        GamepadMapping.Map gamepadMapping = GetButtonMapping(playerNumber);
        if (gamepadMapping.axis.ContainsKey(axis))
        {
            int axisNumber = gamepadMapping.axis[axis];
            // Mapping axis numbers are one-based, so valid numbers 1 to 10 map to cache slots 0 to
            // 9. Any other number reads as 0.
            if (axisNumber > 0 && axisNumber <= _numberOfAxes)
                return _axisCache[playerNumber * _numberOfAxes + (axisNumber - 1)];
        }
        return 0.0f;
    }

    /// <summary>
    /// Fills the cache after all Update calls so that the next frame's edge checks see this frame's
    /// values. Only axes listed in the mapping's axesUsed are cached. Those entries are zero-based:
    /// for player 0, entry 2 reads "Joy1 Axis 3" and lands in slot 2, matching GetLastRawAxis for
    /// mapping axis number 3.
    /// </summary>
    private void LateUpdate()
    {
        for (int i = 0; i < _numberOfJoysticks; ++i)
        {
            if (IsGamepadAvailable(i))
            {
                GamepadMapping.Map mapping = GetButtonMapping(i);
                int count = mapping.axesUsed.Count;
                for (int j = 0; j < count; ++j)
                {
                    int axis = mapping.axesUsed[j];
                    _axisCache[i * _numberOfAxes + axis] = Input.GetAxisRaw(GetAxisName(i + 1, axis + 1));
                }
            }   
        }
    }
}
