/*
 * Connects a MOGA controller to the Gamepad backend interface on Android. Start registers axis and
 * button names with MogaInput, polls the connection and registers this backend with Gamepad;
 * Update re-polls on a fixed real-time interval, and OnDestroy unregisters. Every query reads the
 * cached connection state, answers only for player 0, and otherwise returns false, Vector2.zero or
 * null. Off Android, _mogaInput stays null, so the backend is still registered but never reports a
 * gamepad or input.
 */
using UnityEngine;

public class MogaGamepadBackend : MonoBehaviour, IGamepadBackend
{
    private bool IsDPad(Gamepad.Button button)
    {
        return button == Gamepad.Button.DPadDown || button == Gamepad.Button.DPadUp || button == Gamepad.Button.DPadLeft || button == Gamepad.Button.DPadRight;
    }
    // in seconds.
    private const float _pollingFrequency = 2f;
    private const int ControllerConnected = 1;
    private const int MogaVersion = 0;
    private const int MogaProVersion = 1;
    private MogaInput _mogaInput;
    private int _cachedControllerState;
    private float _lastControllerStateTime;

    private void Start()
    {
        if(Application.platform == RuntimePlatform.Android)
        {
            _mogaInput = gameObject.AddComponent<MogaInput>();
            // The names registered here are the strings later queried. Button names must equal the
            // Gamepad.Button enum names, because the button methods look them up with
            // button.ToString().
            MogaInput.RegisterInputAxis("Joy1 Axis 1", 0);
            MogaInput.RegisterInputAxis("Joy1 Axis 2", 1);
            MogaInput.RegisterInputAxis("Joy1 Axis 3", 11);
            MogaInput.RegisterInputAxis("Joy1 Axis 4", 14);
            MogaInput.RegisterInputButton("Cross", 96);
            MogaInput.RegisterInputButton("Square", 99);
            MogaInput.RegisterInputButton("Triangle", 100);
            MogaInput.RegisterInputButton("Circle", 97);
            MogaInput.RegisterInputButton("Start", 108);
            MogaInput.RegisterInputButton("Select", 109);
            MogaInput.RegisterInputButton("DPadLeft", 21);
            MogaInput.RegisterInputButton("DPadRight", 22);
            MogaInput.RegisterInputButton("DPadUp", 19);
            MogaInput.RegisterInputButton("DPadDown", 20);
            MogaInput.RegisterInputButton("LeftStick", 106);
            MogaInput.RegisterInputButton("RightStick", 107);
            MogaInput.RegisterInputButton("LeftShoulder", 102);
            MogaInput.RegisterInputButton("LeftTrigger", 104);
            MogaInput.RegisterInputButton("RightShoulder", 103);
            MogaInput.RegisterInputButton("RightTrigger", 105);

            // Polling at once makes IsGamepadAvailable correct before the first interval in Update
            // elapses.
            PollControllerState();
        }

        // Registration happens on every platform, not only Android.
        Gamepad.RegisterBackend(this);
    }

    private void PollControllerState()
    {
        _cachedControllerState = _mogaInput.PollConnectionState();
        // The MogaInput component is enabled only while the polled state equals
        // ControllerConnected.
        _mogaInput.enabled = (_cachedControllerState == ControllerConnected);
        _lastControllerStateTime = Time.realtimeSinceStartup;
    }

    private void Update()
    {
        if(Application.platform == RuntimePlatform.Android)
        {
            // Real time is used, so a zero timeScale does not stop polling. For example, with the
            // last poll at 10.0, the next one runs on the first Update after 12.0.
            if (Time.realtimeSinceStartup > (_lastControllerStateTime + _pollingFrequency))
            {
                PollControllerState();
            }
        }
    }

    private void OnDestroy()
    {
        Gamepad.UnregisterBackend(this);
    }

    #region IGamepadBackend implementation
    public bool IsGamepadAvailable(int playerNumber)
    {
        // The null check makes non-Android platforms report unavailable, and only player 0 is ever
        // supported.
        if(_mogaInput != null && playerNumber == 0)
        {
            return _cachedControllerState == ControllerConnected;
        }

        return false;
    }

    public Gamepad.GamepadType GetGamepadType(int playerNumber)
    {
        // The Moga type is returned for any player number, even when no controller is available.
        return Gamepad.GamepadType.Moga;
    }

    public string GetGamepadName(int playerNumber)
    {
        string gamepadName = null;
        if(IsGamepadAvailable(playerNumber))
        {
            // A version equal to neither constant leaves the name null even when a controller is
            // connected.
            if(MogaInput.GetControllerSupportedVersion() == MogaProVersion)
            {
                gamepadName = "MOGA Pro";
            }
            else if(MogaInput.GetControllerSupportedVersion() == MogaVersion)
            {
                gamepadName = "MOGA";
            }
        }
        return gamepadName;
    }

    public Vector2 GetAnalogStick(Gamepad.AnalogStick analogStick, int playerNumber)
    {
        if(_mogaInput != null && playerNumber == 0 && IsGamepadAvailable(0))
        {
            switch(analogStick)
            {
                case Gamepad.AnalogStick.LeftAnalog:
                {
                    return new Vector2(MogaInput.GetAxis("Joy1 Axis 1"), MogaInput.GetAxis("Joy1 Axis 2"));
                }
                case Gamepad.AnalogStick.RightAnalog:
                {
                    return new Vector2(MogaInput.GetAxis("Joy1 Axis 3"), MogaInput.GetAxis("Joy1 Axis 4"));
                }
            }
        }
        return Vector2.zero;
    }

    public bool GetButton(Gamepad.Button button, int playerNumber)
    {
        if(_mogaInput != null && playerNumber == 0 && IsGamepadAvailable(0))
        {
            // D-pad buttons always read false unless the controller reports the Pro version; the
            // same check appears in GetButtonUp and GetButtonDown.
            if(MogaInput.GetControllerSupportedVersion() != MogaProVersion && IsDPad(button))
            {
                return false;
            }
            return MogaInput.GetButton(button.ToString());
        }
        return false;
    }

    public bool GetButtonUp(Gamepad.Button button, int playerNumber)
    {
        if(_mogaInput != null && playerNumber == 0 && IsGamepadAvailable(0))
        {
            if(MogaInput.GetControllerSupportedVersion() != MogaProVersion && IsDPad(button))
            {
                return false;
            }
            return MogaInput.GetButtonUp(button.ToString());
        }
        return false;
    }

    public bool GetButtonDown(Gamepad.Button button, int playerNumber)
    {
        if(_mogaInput != null && playerNumber == 0 && IsGamepadAvailable(0))
        {
            if (MogaInput.GetControllerSupportedVersion() != MogaProVersion && IsDPad(button))
                {
                    return false;
                }
            return MogaInput.GetButtonDown(button.ToString());
        }
        return false;
    }
#endregion
}
