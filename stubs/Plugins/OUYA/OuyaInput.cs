// Stand-in for the OUYA SDK: OuyaInput, the controllers of up to four players read by axis and
// button code. No controller is connected unless a host or a test connects one and sets its state
// through the Host* methods between frames; a button counts as down or up during the next frame.
using System.Collections.Generic;
using UnityEngine;

public static class OuyaInput
{
	const int MaxControllers = 4;

	static readonly bool[] s_Connected = new bool[MaxControllers];
	static readonly Dictionary<int, float>[] s_Axes = NewTables<float>();
	static readonly Dictionary<int, bool>[] s_Buttons = NewTables<bool>();
	static readonly Dictionary<int, int>[] s_ButtonFrames = NewTables<int>();

	static Dictionary<int, T>[] NewTables<T>()
	{
		Dictionary<int, T>[] tables = new Dictionary<int, T>[MaxControllers];
		for (int i = 0; i < MaxControllers; i++)
		{
			tables[i] = new Dictionary<int, T>();
		}
		return tables;
	}

	static bool Valid(int player)
	{
		return player >= 0 && player < MaxControllers && s_Connected[player];
	}

	public static bool IsControllerConnected(int player)
	{
		return Valid(player);
	}

	public static float GetAxis(int player, int axis)
	{
		float value;
		return Valid(player) && s_Axes[player].TryGetValue(axis, out value) ? value : 0f;
	}

	public static bool GetButton(int player, int button)
	{
		bool pressed;
		return Valid(player) && s_Buttons[player].TryGetValue(button, out pressed) && pressed;
	}

	public static bool GetButtonDown(int player, int button)
	{
		return GetButton(player, button) && ChangedThisFrame(player, button);
	}

	public static bool GetButtonUp(int player, int button)
	{
		return Valid(player) && !GetButton(player, button) && ChangedThisFrame(player, button);
	}

	static bool ChangedThisFrame(int player, int button)
	{
		int frame;
		return s_ButtonFrames[player].TryGetValue(button, out frame) && frame == Time.frameCount;
	}

	/// <summary>
	/// Host-facing: plugs a controller in for player (true) or pulls it out (false, clearing its state).
	/// </summary>
	public static void HostConnect(int player, bool connected)
	{
		s_Connected[player] = connected;
		if (!connected)
		{
			s_Axes[player].Clear();
			s_Buttons[player].Clear();
			s_ButtonFrames[player].Clear();
		}
	}

	/// <summary>
	/// Host-facing: moves an axis of player's controller.
	/// </summary>
	public static void HostSetAxis(int player, int axis, float value)
	{
		s_Axes[player][axis] = value;
	}

	/// <summary>
	/// Host-facing: presses or releases a button of player's controller.
	/// </summary>
	public static void HostSetButton(int player, int button, bool pressed)
	{
		if (GetButton(player, button) != pressed)
		{
			s_ButtonFrames[player][button] = Time.frameCount + 1;
		}
		s_Buttons[player][button] = pressed;
	}
}
