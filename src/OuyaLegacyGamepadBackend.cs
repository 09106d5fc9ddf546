/*
 * Acts as a backend with no devices. Every player is reported unavailable, with no name and an
 * Unknown type, and gets a zero stick vector and no button state.
 */
using UnityEngine;

public class OuyaLegacyGamepadBackend : IGamepadBackend
{
    public static float analogDeadzone = 0.35f;

    #region IGamepadBackend implementation

    public bool IsGamepadAvailable(int playerNumber)
    {
        // Returning false here means callers see no gamepad for any player number.
        return false;
    }

    public string GetGamepadName(int playerNumber)
    {
        return null;
    }

    public Gamepad.GamepadType GetGamepadType(int playerNumber)
    {
        return Gamepad.GamepadType.Unknown;
    }

    public Vector2 GetAnalogStick(Gamepad.AnalogStick analogStick, int playerNumber)
    {
        return Vector2.zero;
    }

    public bool GetButton(Gamepad.Button button, int playerNumber)
    {
        return false;
    }

    public bool GetButtonUp(Gamepad.Button button, int playerNumber)
    {
        return false;
    }

    public bool GetButtonDown(Gamepad.Button button, int playerNumber)
    {
        return false;
    }
    #endregion
}
