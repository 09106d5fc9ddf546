using System.Reflection;

/// <summary>
/// A fresh run for the input tests: no gamepad backends made yet, no OUYA or MOGA controller
/// plugged in.
/// </summary>
public abstract class InputTest : EngineTest
{
	protected InputTest()
	{
		typeof(Gamepad).GetField("_gamepadBackends", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		MogaInput.HostConnect(false, MogaInput.MogaVersion);
		for (int i = 0; i < 4; i++)
		{
			OuyaInput.HostConnect(i, false);
		}
	}
}
