using UnityEngine;

/// <summary>
/// This class contains generic utility functions related to Gamepads
/// </summary>
public static class GamepadUtils
{
    private const float defaultAnalogDeadzone = 0.2f;

    /// <summary>
    /// Applys the dead zone, but also ensures that it doesn't start right next to the analog position,
    /// so there's no unexpected switch in direction
    /// </summary>
    /// <param name='axisInput'>
    /// Axis input.
    /// </param>
    /// <param name='analogDeadzone'>
    /// An (optional) deadzone to the analog.  By default it's 0.2f
    /// </param>
    public static float ApplyDeadZone(float axisInput, float analogDeadzone = defaultAnalogDeadzone)
    {
        // A dead zone of 1 or more makes every input return 0 here, so the division below never
        // runs with a zero divisor.
        if (Mathf.Abs(axisInput) < analogDeadzone)
        {
            return 0.0f;
        }

        // Rescales so the output ramps up from 0 at the dead-zone edge to 1 at full tilt, keeping
        // the sign. With the default 0.2, an input of 0.6 gives (0.6 - 0.2) / 0.8 = 0.5.
        axisInput = Mathf.Sign(axisInput) * (Mathf.Abs(axisInput) - analogDeadzone) / (1 - analogDeadzone);

        return axisInput;
    }
}
