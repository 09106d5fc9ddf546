/*
 * Reads OUYA controllers through OuyaInput and exposes them as an IGamepadBackend. Sticks are read
 * as two raw axes and passed through GamepadUtils.ApplyDeadZone, and generic buttons are
 * translated to OuyaInput codes. The two analog triggers act as buttons with a 0.6 threshold.
 * Trigger press and release edges compare the current reading with a per-player cache that
 * LateUpdate fills at the end of each frame, so during Update the cache still holds the previous
 * frame's values. Awake allocates that cache, so it must run before LateUpdate or the edge checks.
 */
using UnityEngine;

public class OuyaGamepadBackend : AutoSingletonBehaviour<OuyaGamepadBackend>, IGamepadBackend
{
        /// <summary>
        /// Players covered by the trigger cache in LateUpdate.
        /// </summary>
        private const int _numberOfJoysticks = 4;
        /// <summary>
        /// Number of cached axes per player: only the two triggers, not the stick axes, so four
        /// joysticks give an eight-float cache.
        /// </summary>
        private const int _numberOfAxes = 2;

        /// <summary>
        /// Axis and button codes passed to OuyaInput. TranslateButton maps the generic
        /// Gamepad.Button values onto the button codes, and the trigger entries are read as axes
        /// rather than buttons.
        /// </summary>
        private const int AxisLeftStickX = 0;
        private const int AxisLeftStickY = 1;
        private const int AxisRightStickX = 11;
        private const int AxisRightStickY = 14;
        private const int AxisLeftTrigger = 17;
        private const int AxisRightTrigger = 18;
        private const int ButtonO = 96;
        private const int ButtonA = 97;
        private const int ButtonU = 99;
        private const int ButtonY = 100;
        private const int ButtonDPadUp = 19;
        private const int ButtonDPadDown = 20;
        private const int ButtonDPadLeft = 21;
        private const int ButtonDPadRight = 22;
        private const int ButtonL1 = 102;
        private const int ButtonR1 = 103;
        private const int ButtonL3 = 106;
        private const int ButtonR3 = 107;
        private const int ButtonMenu = 82;

        private float _lastLeftTrigger;
        private float _lastRightTrigger;
        /// <summary>
        /// Previous-frame trigger values. The left trigger is at player * 2 and the right at player
        /// * 2 + 1, so player 2's right trigger is slot 5.
        /// </summary>
        private float[] _axisCache;

        public override void Awake()
        {
            base.Awake();
            // Only the object that is the singleton instance allocates the cache that GetLastAxis
            // and LateUpdate index.
            if (this == OuyaGamepadBackend.instance)
            {
                _axisCache = new float[_numberOfJoysticks * _numberOfAxes];
            }
        }
        
        public Gamepad.GamepadType GetGamepadType(int playerNumber)
        {
            // The type depends only on the platform, not on the player number or on whether a
            // controller is connected.
            if (Application.platform == RuntimePlatform.Android)
                return Gamepad.GamepadType.OUYA;
            return Gamepad.GamepadType.Unknown;
        }
        
        public string GetGamepadName(int playerNumber)
        {
            return "OUYA";
        }

        public bool IsGamepadAvailable(int playerNumber)
        {
            // Player 0 is reported as available without asking OuyaInput; other players depend on
            // OuyaInput's connection state.
            if (playerNumber == 0)
                return true;
        
            return OuyaInput.IsControllerConnected(playerNumber);
        }
        
        public Vector2 GetAnalogStick(Gamepad.AnalogStick analogStick, int playerNumber)
        {
            Vector2 retValue = Vector2.zero;
            switch (analogStick)
            {
            case Gamepad.AnalogStick.LeftAnalog:
                retValue.x = OuyaInput.GetAxis(playerNumber,AxisLeftStickX);
                retValue.y = OuyaInput.GetAxis(playerNumber,AxisLeftStickY);
                break;
            case Gamepad.AnalogStick.RightAnalog:
                retValue.x = OuyaInput.GetAxis(playerNumber,AxisRightStickX);
                retValue.y = OuyaInput.GetAxis(playerNumber,AxisRightStickY);
                break;
            default:
                return Vector2.zero;
            }
            
            // Each axis gets the default 0.2 dead zone separately: 0.6 becomes (0.6 - 0.2) / 0.8 =
            // 0.5, and anything whose magnitude is under 0.2 becomes 0.
            retValue.x = GamepadUtils.ApplyDeadZone(retValue.x);
            retValue.y = GamepadUtils.ApplyDeadZone(retValue.y);

            return retValue;
        }
        
        public bool GetButton(Gamepad.Button button, int playerNumber)
        {
            switch (button)
            {
                case Gamepad.Button.LeftTrigger:
                    // Triggers are analog axes, so they count as held only above 0.6.
                    // TranslateButton returns the trigger axis code for them, which is read with
                    // GetAxis rather than GetButton.
                    return OuyaInput.GetAxis(playerNumber,TranslateButton(Gamepad.Button.LeftTrigger)) > 0.6f;
                case Gamepad.Button.RightTrigger:
                    return  OuyaInput.GetAxis(playerNumber,TranslateButton(Gamepad.Button.RightTrigger)) > 0.6f;
                // Other buttons go straight to OuyaInput. TranslateButton returns 0 for buttons it
                // does not map, and Start and Select both map to the menu button.
                default:
                    return OuyaInput.GetButton(playerNumber,TranslateButton(button));
            }
        }
        
        public bool GetButtonUp(Gamepad.Button button, int playerNumber)
        {
            switch (button)
            {
                case Gamepad.Button.LeftTrigger:
                    // A release is a cached previous value above 0.6 with a current value below
                    // it. A value exactly equal to 0.6 counts as neither side, so that frame
                    // reports no edge.
                    return GetLastAxis(Gamepad.AnalogAxis.LeftTrigger, playerNumber) > 0.6f &&
                            OuyaInput.GetAxis(playerNumber,TranslateButton(Gamepad.Button.LeftTrigger)) < 0.6f;
                case Gamepad.Button.RightTrigger:
                    return GetLastAxis(Gamepad.AnalogAxis.RightTrigger, playerNumber) > 0.6f &&
                            OuyaInput.GetAxis(playerNumber,TranslateButton(Gamepad.Button.RightTrigger)) < 0.6f;
                default:
                    return OuyaInput.GetButtonUp(playerNumber,TranslateButton(button));
            }
        }
        
        public bool GetButtonDown(Gamepad.Button button, int playerNumber)
        {
            switch (button)
            {
                case Gamepad.Button.LeftTrigger:
                    // A press is a previous value below 0.6 with a current value above it. A
                    // cached 0.4 and a current 0.8 report true for that frame; after LateUpdate
                    // caches 0.8, the next frame reports false.
                    return GetLastAxis(Gamepad.AnalogAxis.LeftTrigger, playerNumber) < 0.6f &&
                            OuyaInput.GetAxis(playerNumber,TranslateButton(Gamepad.Button.LeftTrigger)) > 0.6f;
                case Gamepad.Button.RightTrigger:
                    return GetLastAxis(Gamepad.AnalogAxis.RightTrigger, playerNumber) < 0.6f &&
                            OuyaInput.GetAxis(playerNumber,TranslateButton(Gamepad.Button.RightTrigger)) > 0.6f;
                default:
                    return OuyaInput.GetButtonDown(playerNumber,TranslateButton(button));
            }
        }
        
        private int TranslateButton(Gamepad.Button button)
        {
            switch (button)
            {
                case Gamepad.Button.Cross:
                    return ButtonO;
                case Gamepad.Button.Circle:
                    return ButtonA;
                case Gamepad.Button.Square:
                    return ButtonU;
                case Gamepad.Button.Triangle:
                    return ButtonY;
                case Gamepad.Button.DPadDown:
                    return ButtonDPadDown;
                case Gamepad.Button.DPadLeft:
                    return ButtonDPadLeft;
                case Gamepad.Button.DPadRight:
                    return ButtonDPadRight;
                case Gamepad.Button.DPadUp:
                    return ButtonDPadUp;
                case Gamepad.Button.LeftShoulder:
                    return ButtonL1;
                case Gamepad.Button.RightShoulder:
                    return ButtonR1;
                case Gamepad.Button.LeftTrigger:
                    return AxisLeftTrigger;
                case Gamepad.Button.RightTrigger:
                    return AxisRightTrigger;
                case Gamepad.Button.LeftStick:
                    return ButtonL3;
                case Gamepad.Button.RightStick:
                    return ButtonR3;
                case Gamepad.Button.Start:
                case Gamepad.Button.Select:
                    return ButtonMenu;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns the trigger value LateUpdate cached for this player; any axis other than the two
        /// triggers gives 0.
        /// </summary>
        private float GetLastAxis(Gamepad.AnalogAxis axis, int playerNumber)
        {
            if (axis == Gamepad.AnalogAxis.LeftTrigger ||
                axis == Gamepad.AnalogAxis.RightTrigger) {
                int offset = 0;
                switch (axis) {
                    case Gamepad.AnalogAxis.LeftTrigger:
                        offset = 0;
                        break;
                    case Gamepad.AnalogAxis.RightTrigger:
                        offset = 1;
                        break;
                }
                return _axisCache[playerNumber * _numberOfAxes + offset];
            }
            return 0;
        }
        
        private void LateUpdate()
        {
            // Runs after every Update, so GetButtonDown and GetButtonUp in the next frame see
            // these values as the previous ones. Players that are not available keep whatever
            // value was cached last.
            for (int playerNumber = 0; playerNumber < _numberOfJoysticks; ++playerNumber)
            {
                if (IsGamepadAvailable(playerNumber))
                {
                    _axisCache[playerNumber * _numberOfAxes] = OuyaInput.GetAxis(playerNumber,AxisLeftTrigger);
                    _axisCache[playerNumber * _numberOfAxes + 1] = OuyaInput.GetAxis(playerNumber,AxisRightTrigger);
                }
            }
        }
}
