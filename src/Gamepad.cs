/*
 * Gives one static input API over a priority list of IGamepadBackend implementations. Each query
 * walks the list in order and answers from the first backend that reports a gamepad for the
 * requested player. When none does, it falls back to a neutral result: zero vector, false, "None"
 * or Unknown. The list is built lazily on first access, and backends registered at run time go to
 * the front, ahead of the built-in ones. Two equality comparers for the axis and button enums
 * follow.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Gamepad
{
    /// <summary>
    /// NullAnalog and NullButton sit at -1, outside the 0-based range of the real members.
    /// </summary>
    public enum AnalogStick
    {
        NullAnalog = -1,
        LeftAnalog,
        RightAnalog
    }

    public enum Button
    {
        NullButton = -1,
        Start,
        Select,
        Cross,
        Square,
        Triangle,
        Circle,
        LeftShoulder,
        RightShoulder,
        LeftTrigger,
        RightTrigger,
        DPadLeft,
        DPadRight,
        DPadUp,
        DPadDown,
        LeftStick,
        RightStick,
        BackButton
    }

    public enum AnalogAxis : int
    {
        LeftAnalogX,
        LeftAnalogY,
        RightAnalogX,
        RightAnalogY,
        DPadX,
        DPadY,
        LeftTrigger,
        RightTrigger
    }

    public enum GamepadType
    {
        /// <summary>
        /// Unknown is 0 and is what GetGamepadType returns when no backend has a gamepad for the
        /// player.
        /// </summary>
        Unknown = 0,
        PS3,
        Xbox,
        OUYA,
        Moga,
        XPeriaPlay,
        PSVita,
        GSGamepad,
        Apple,
        NVIDIA,
        iCade
    }
    
    private static List<IGamepadBackend> _gamepadBackends;

    /// <summary>
    /// Built lazily with the Unity backend ahead of the OUYA backend (on OUYA builds) and the Xperia
    /// Play backend; RegisterBackend puts new ones in front of them.
    /// </summary>
    private static List<IGamepadBackend> gamepadBackends
    {
        get
        {
            if(_gamepadBackends == null)
            {
                _gamepadBackends = new List<IGamepadBackend>();
                _gamepadBackends.Add(UnityGamepadBackend.instance);
                if(GameSession.isOuyaBuild)
                    _gamepadBackends.Add(OuyaGamepadBackend.instance);
                _gamepadBackends.Add(new XperiaPlayGamepadBackend());
            }

            return _gamepadBackends;
        }
    }

    public static float analogDeadzone = 0.35f;
    public static bool isGamepadEnabled = true;

    public static bool IsGamepadAvailable(int playerNumber = 0)
    {
        // Reading Count through the property in the loop condition builds the list before
        // _gamepadBackends is indexed directly. Every query below depends on this same ordering.
        for (int i = 0; i < gamepadBackends.Count; ++i)
        {
            IGamepadBackend backend = _gamepadBackends[i];

            if (backend.IsGamepadAvailable(playerNumber))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Vectors longer than 1 are scaled to unit length: a backend reading of (0.9, 0.9), with
    /// squared length 1.62, comes back as about (0.71, 0.71). Shorter vectors pass through
    /// unchanged.
    /// </summary>
    public static Vector2 GetAnalogStick(AnalogStick analogStick, int playerNumber = 0)
    {
        for (int i = 0; i < gamepadBackends.Count; ++i)
        {
            IGamepadBackend backend = _gamepadBackends[i];

            if (backend.IsGamepadAvailable(playerNumber))
            {
                Vector2 analog = backend.GetAnalogStick(analogStick, playerNumber);

                if (analog.sqrMagnitude > 1.0f)
                    return analog.normalized;

                return analog;
            }
        }

        return Vector2.zero;
    }

    /// <summary>
    /// Builds the direction from the four d-pad buttons. Opposite buttons cancel, Left plus Up
    /// normalizes to about (-0.71, 0.71), and with nothing held the zero vector stays zero.
    /// </summary>
    public static Vector2 GetDPad(int playerNumber = 0)
    {
        Vector2 dPad = Vector2.zero;

        if (GetButton(Button.DPadLeft, playerNumber))
            dPad.x -= 1;
        if (GetButton(Button.DPadRight, playerNumber))
            dPad.x += 1;
        if (GetButton(Button.DPadDown, playerNumber))
            dPad.y -= 1;
        if (GetButton(Button.DPadUp, playerNumber))
            dPad.y += 1;

        return dPad.normalized;
    }

    /// <summary>
    /// Same composition as GetDPad, but from GetButtonDown instead of GetButton.
    /// </summary>
    public static Vector2 GetDPadDown(int playerNumber = 0)
    {
        Vector2 dPad = Vector2.zero;

        if (GetButtonDown(Button.DPadLeft, playerNumber))
            dPad.x -= 1;
        if (GetButtonDown(Button.DPadRight, playerNumber))
            dPad.x += 1;
        if (GetButtonDown(Button.DPadDown, playerNumber))
            dPad.y -= 1;
        if (GetButtonDown(Button.DPadUp, playerNumber))
            dPad.y += 1;

        return dPad.normalized;
    }

    /// <summary>
    /// The first available backend's answer is final, even when it is false; later backends are not
    /// asked.
    /// </summary>
    public static bool GetButton(Button button, int playerNumber = 0)
    {
        for (int i = 0; i < gamepadBackends.Count; ++i)
        {
            IGamepadBackend backend = _gamepadBackends[i];

            if (backend.IsGamepadAvailable(playerNumber))
                return backend.GetButton(button, playerNumber);
        }

        return false;
    }

    public static bool GetButtonDown(Button button, int playerNumber = 0)
    {
        for (int i = 0; i < gamepadBackends.Count; ++i)
        {
            IGamepadBackend backend = _gamepadBackends[i];

            if (backend.IsGamepadAvailable(playerNumber))
                return backend.GetButtonDown(button, playerNumber);
        }

        return false;
    }

    public static bool GetButtonUp(Button button, int playerNumber = 0)
    {
        for (int i = 0; i < gamepadBackends.Count; ++i)
        {
            IGamepadBackend backend = _gamepadBackends[i];

            if (backend.IsGamepadAvailable(playerNumber))
                return backend.GetButtonUp(button, playerNumber);
        }

        return false;
    }

    public static string GetGamepadName(int playerNumber)
    {
        for (int i = 0; i < gamepadBackends.Count; ++i)
        {
            IGamepadBackend backend = _gamepadBackends[i];

            if (backend.IsGamepadAvailable(playerNumber))
                return backend.GetGamepadName(playerNumber);
        }

        return "None";
    }

    public static GamepadType GetGamepadType(int playerNumber)
    {
        for (int i = 0; i < gamepadBackends.Count; ++i)
        {
            IGamepadBackend backend = _gamepadBackends[i];

            if (backend.IsGamepadAvailable(playerNumber))
                return backend.GetGamepadType(playerNumber);
        }

        return GamepadType.Unknown;
    }

    /// <summary>
    /// Inserting at index 0 gives the newest backend the highest priority. Registering the same
    /// backend twice adds it twice.
    /// </summary>
    public static void RegisterBackend(IGamepadBackend backend)
    {
        gamepadBackends.Insert(0, backend);
    }

    public static void UnregisterBackend(IGamepadBackend backend)
    {
        // List.Remove drops only the first matching entry and does nothing if the backend is
        // absent.
        gamepadBackends.Remove(backend);
    }
}

/// <summary>
/// Compares axes by value and hashes each one to its underlying int, so RightAnalogX hashes to 2.
/// </summary>
class AxisEnumComparer : IEqualityComparer<Gamepad.AnalogAxis>
{
    public static readonly AxisEnumComparer instance = new AxisEnumComparer();

    public bool Equals(Gamepad.AnalogAxis x, Gamepad.AnalogAxis y)
    {
        return x == y;
    }

    public int GetHashCode(Gamepad.AnalogAxis obj)
    {
        return (int) obj;
    }
}

/// <summary>
/// Same scheme for buttons: Start hashes to 0 and NullButton to -1.
/// </summary>
class ButtonEnumComparer : IEqualityComparer<Gamepad.Button>
{
    public static readonly ButtonEnumComparer instance = new ButtonEnumComparer();

    public bool Equals(Gamepad.Button x, Gamepad.Button y)
    {
        return x == y;
    }

    public int GetHashCode(Gamepad.Button obj)
    {
        return (int) obj;
    }
}
