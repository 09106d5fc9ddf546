// Stand-in for the MOGA controller plug-in: MogaInput, one MOGA controller read through axis and
// button names registered against the controller's key codes. No controller is connected unless a
// host or a test connects one and sets its state through the Host* methods between frames; a button
// counts as down or up during the next frame.
using System.Collections.Generic;
using UnityEngine;

public class MogaInput : MonoBehaviour
{
	public const int Disconnected = 0;
	public const int Connected = 1;
	public const int MogaVersion = 0;
	public const int MogaProVersion = 1;

	static readonly Dictionary<string, int> s_AxisCodes = new Dictionary<string, int>();
	static readonly Dictionary<string, int> s_ButtonCodes = new Dictionary<string, int>();
	static readonly Dictionary<int, float> s_Axes = new Dictionary<int, float>();
	static readonly Dictionary<int, bool> s_Buttons = new Dictionary<int, bool>();
	static readonly Dictionary<int, int> s_ButtonFrames = new Dictionary<int, int>();
	static bool s_Connected;
	static int s_Version = MogaVersion;

	public static void RegisterInputAxis(string name, int axisCode)
	{
		s_AxisCodes[name] = axisCode;
	}

	public static void RegisterInputButton(string name, int keyCode)
	{
		s_ButtonCodes[name] = keyCode;
	}

	public static int GetControllerSupportedVersion()
	{
		return s_Version;
	}

	public int PollConnectionState()
	{
		return s_Connected ? Connected : Disconnected;
	}

	public static float GetAxis(string name)
	{
		int code;
		float value;
		return s_Connected && s_AxisCodes.TryGetValue(name, out code) && s_Axes.TryGetValue(code, out value) ? value : 0f;
	}

	public static bool GetButton(string name)
	{
		int code;
		return s_ButtonCodes.TryGetValue(name, out code) && Pressed(code);
	}

	public static bool GetButtonDown(string name)
	{
		int code;
		return s_ButtonCodes.TryGetValue(name, out code) && Pressed(code) && ChangedThisFrame(code);
	}

	public static bool GetButtonUp(string name)
	{
		int code;
		return s_Connected && s_ButtonCodes.TryGetValue(name, out code) && !Pressed(code) && ChangedThisFrame(code);
	}

	static bool Pressed(int code)
	{
		bool pressed;
		return s_Connected && s_Buttons.TryGetValue(code, out pressed) && pressed;
	}

	static bool ChangedThisFrame(int code)
	{
		int frame;
		return s_ButtonFrames.TryGetValue(code, out frame) && frame == Time.frameCount;
	}

	/// <summary>
	/// Host-facing: connects a controller of version (MogaVersion or MogaProVersion), or
	/// disconnects it (clearing its state).
	/// </summary>
	public static void HostConnect(bool connected, int version)
	{
		s_Connected = connected;
		s_Version = version;
		if (!connected)
		{
			s_Axes.Clear();
			s_Buttons.Clear();
			s_ButtonFrames.Clear();
		}
	}

	/// <summary>
	/// Host-facing: moves the axis with axisCode.
	/// </summary>
	public static void HostSetAxis(int axisCode, float value)
	{
		s_Axes[axisCode] = value;
	}

	/// <summary>
	/// Host-facing: presses or releases the button with keyCode.
	/// </summary>
	public static void HostSetButton(int keyCode, bool pressed)
	{
		if (Pressed(keyCode) != pressed)
		{
			s_ButtonFrames[keyCode] = Time.frameCount + 1;
		}
		s_Buttons[keyCode] = pressed;
	}
}
