/*
 * Treats the built-in controls of an Android device whose model string contains "R800" as player
 * 0's gamepad. Buttons are read as KeyCodes from GamepadMapping.xperiaMapping. The two sticks are
 * emulated from touches on the secondary touch surface, each half of the surface serving one
 * stick. Any other player or device gets no gamepad and neutral input.
 */
using UnityEngine;

public class XperiaPlayGamepadBackend : IGamepadBackend
{
    private bool _isXperiaPlay;

    public XperiaPlayGamepadBackend()
    {
        // Decided once at construction and reused by every method.
        _isXperiaPlay = Application.platform == RuntimePlatform.Android && SystemInfo.deviceModel.Contains("R800");
    }

    public bool IsGamepadAvailable(int playerNumber)
    {
        return _isXperiaPlay && playerNumber == 0;
    }
    
    public string GetGamepadName(int playerNumber)
    {
        if (_isXperiaPlay && playerNumber == 0)
            return "Xperia Play";
        return null;
    }

    public Gamepad.GamepadType GetGamepadType(int playerNumber)
    {
        if (_isXperiaPlay && playerNumber == 0)
            return Gamepad.GamepadType.XPeriaPlay;
        return Gamepad.GamepadType.Unknown;
    }

    public Vector2 GetAnalogStick(Gamepad.AnalogStick analogStick, int playerNumber)
    {
        if (_isXperiaPlay && playerNumber == 0)
        {
            Vector2 analogOrigin;
            switch (analogStick)
            {
            case Gamepad.AnalogStick.LeftAnalog:
                // Stick centres sit at 20% and 80% of the surface width, halfway up its height.
                analogOrigin = new Vector2(AndroidInput.secondaryTouchWidth * 0.2f, AndroidInput.secondaryTouchHeight * 0.5f);
                break;
            case Gamepad.AnalogStick.RightAnalog:
                analogOrigin = new Vector2(AndroidInput.secondaryTouchWidth * 0.8f, AndroidInput.secondaryTouchHeight * 0.5f);
                break;
            default:
                return Vector2.zero;
            }
            for (int i = 0; i < AndroidInput.touchCountSecondary; ++i)
            {
                Touch touch = AndroidInput.GetSecondaryTouch(i);

                // Only touches in the stick's own half count. A touch exactly on the middle line
                // belongs to neither stick.
                switch (analogStick)
                {
                case Gamepad.AnalogStick.LeftAnalog:
                    if (touch.position.x >= AndroidInput.secondaryTouchWidth * 0.5f)
                        continue;
                    break;
                case Gamepad.AnalogStick.RightAnalog:
                    if (touch.position.x <= AndroidInput.secondaryTouchWidth * 0.5f)
                        continue;
                    break;
                }

                Vector2 touchPos = new Vector2(touch.position.x, touch.position.y);

                // A quarter of the surface height is full deflection. On a 960 by 360 surface the
                // left centre is (192, 180), so a touch at (282, 180) gives (90, 0) / 90 = (1, 0).
                Vector2 result = (touchPos - analogOrigin) / (AndroidInput.secondaryTouchHeight * 0.25f);

                // Longer vectors are cut to length 1. The first touch in the stick's half decides
                // the result, and later touches are ignored.
                if (result.sqrMagnitude > 1)
                {
                    result.Normalize();
                }
                return result;
            }
        }
        return Vector2.zero;
    }
    
    public bool GetButton(Gamepad.Button button, int playerNumber)
    {
        if (_isXperiaPlay && playerNumber == 0)
            return Input.GetKey(GamepadMapping.xperiaMapping.buttons[button]);

        return false;
    }
    
    public bool GetButtonUp(Gamepad.Button button, int playerNumber)
    {
        if (_isXperiaPlay && playerNumber == 0)
            return Input.GetKeyUp(GamepadMapping.xperiaMapping.buttons[button]);

        return false;
    }
    
    public bool GetButtonDown(Gamepad.Button button, int playerNumber)
    {
        if (_isXperiaPlay && playerNumber == 0)
            return Input.GetKeyDown(GamepadMapping.xperiaMapping.buttons[button]);

        return false;
    }
}
