/*
 * Draws a debug-only overlay listing the platform build setting, each connected joystick with its
 * gamepad type, and which buttons and axes of the first two joysticks are active right now. OnGUI
 * does all the work on every GUI event and calls DisplayMappings inside its own layout area, so
 * the mapping labels stack below the gamepad list. No state is kept between calls, so every label
 * reflects input at the moment it is drawn.
 */
using UnityEngine;

public class DebugDisplay : MonoBehaviour
{
	void Awake()
	{
	}

	void OnGUI()
	{
		// Debug.isDebugBuild is true in the editor and in development builds, so release players
		// draw nothing and never poll input here.
		if (!Debug.isDebugBuild)
			return;

		// A fixed 1000 by 1000 pixel area at the top-left corner; GUILayout stacks the labels
		// vertically inside it, and anything below its bottom edge is clipped.
		GUILayout.BeginArea(new Rect(10, 10, 1000, 1000));
		
		// Falls back to an empty string, so the label reads "Platform: " with nothing after it
		// when the setting is missing.
		GUILayout.Label("Platform: " + BuildPrefs.GetString("platform", string.Empty));
		
		// Index i is the joystick slot, and the same index is passed to Gamepad.GetGamepadType so
		// that each name is paired with the type reported for that slot.
		for (int i = 0; i < Input.GetJoystickNames().Length; i++)
		{
			GUILayout.Label("Gamepad  " + i + ": " + Input.GetJoystickNames()[i] + " - Type: " + Gamepad.GetGamepadType(i));
		}
		
		// Must be called before EndArea so its labels stay inside the same layout area.
		DisplayMappings();
		
		GUILayout.EndArea();
	}

	/// <summary>
	/// For joystick 1 and then joystick 2, adds a label for each of buttons 0 to 19 that is held
	/// and for each of axes 1 to 10 whose value is beyond 0.5 in either direction. The "JoyN Axis
	/// M" names must be defined in the project's Input Manager, because Input.GetAxis throws for an
	/// axis name that is not set up.
	/// </summary>
	private void DisplayMappings()
	{
		// GetKey stays true on every frame the button is held, not only on the press frame, so a
		// label remains visible for as long as the button is down.
		if (Input.GetKey(KeyCode.Joystick1Button0))
			GUILayout.Label("Button 0");
		if (Input.GetKey(KeyCode.Joystick1Button1))
			GUILayout.Label("Button 1");
		if (Input.GetKey(KeyCode.Joystick1Button2))
			GUILayout.Label("Button 2");
		if (Input.GetKey(KeyCode.Joystick1Button3))
			GUILayout.Label("Button 3");
		if (Input.GetKey(KeyCode.Joystick1Button4))
			GUILayout.Label("Button 4");
		if (Input.GetKey(KeyCode.Joystick1Button5))
			GUILayout.Label("Button 5");
		if (Input.GetKey(KeyCode.Joystick1Button6))
			GUILayout.Label("Button 6");
		if (Input.GetKey(KeyCode.Joystick1Button7))
			GUILayout.Label("Button 7");
		if (Input.GetKey(KeyCode.Joystick1Button8))
			GUILayout.Label("Button 8");
		if (Input.GetKey(KeyCode.Joystick1Button9))
			GUILayout.Label("Button 9");
		if (Input.GetKey(KeyCode.Joystick1Button10))
			GUILayout.Label("Button 10");
		if (Input.GetKey(KeyCode.Joystick1Button11))
			GUILayout.Label("Button 11");
		if (Input.GetKey(KeyCode.Joystick1Button12))
			GUILayout.Label("Button 12");
		if (Input.GetKey(KeyCode.Joystick1Button13))
			GUILayout.Label("Button 13");
		if (Input.GetKey(KeyCode.Joystick1Button14))
			GUILayout.Label("Button 14");
		if (Input.GetKey(KeyCode.Joystick1Button15))
			GUILayout.Label("Button 15");
		if (Input.GetKey(KeyCode.Joystick1Button16))
			GUILayout.Label("Button 16");
		if (Input.GetKey(KeyCode.Joystick1Button17))
			GUILayout.Label("Button 17");
		if (Input.GetKey(KeyCode.Joystick1Button18))
			GUILayout.Label("Button 18");
		if (Input.GetKey(KeyCode.Joystick1Button19))
			GUILayout.Label("Button 19");
			
		// Mathf.Abs makes the test two-sided: -0.7 shows the label just as 0.7 does, while exactly
		// 0.5 does not.
		if (Mathf.Abs(Input.GetAxis("Joy1 Axis 1"))  > 0.5f)
			GUILayout.Label("Axis 1");
		if (Mathf.Abs(Input.GetAxis("Joy1 Axis 2"))  > 0.5f)
			GUILayout.Label("Axis 2");
		if (Mathf.Abs(Input.GetAxis("Joy1 Axis 3"))  > 0.5f)
			GUILayout.Label("Axis 3");
		if (Mathf.Abs(Input.GetAxis("Joy1 Axis 4"))  > 0.5f)
			GUILayout.Label("Axis 4");
		if (Mathf.Abs(Input.GetAxis("Joy1 Axis 5"))  > 0.5f)
			GUILayout.Label("Axis 5");
		if (Mathf.Abs(Input.GetAxis("Joy1 Axis 6"))  > 0.5f)
			GUILayout.Label("Axis 6");
		if (Mathf.Abs(Input.GetAxis("Joy1 Axis 7"))  > 0.5f)
			GUILayout.Label("Axis 7");
		if (Mathf.Abs(Input.GetAxis("Joy1 Axis 8"))  > 0.5f)
			GUILayout.Label("Axis 8");
		if (Mathf.Abs(Input.GetAxis("Joy1 Axis 9"))  > 0.5f)
			GUILayout.Label("Axis 9");
		if (Mathf.Abs(Input.GetAxis("Joy1 Axis 10")) > 0.5f)
			GUILayout.Label("Axis 10");
		
		
		/////////////////
		
		
		if (Input.GetKey(KeyCode.Joystick2Button0))
			GUILayout.Label("Button 0");
		if (Input.GetKey(KeyCode.Joystick2Button1))
			GUILayout.Label("Button 1");
		if (Input.GetKey(KeyCode.Joystick2Button2))
			GUILayout.Label("Button 2");
		if (Input.GetKey(KeyCode.Joystick2Button3))
			GUILayout.Label("Button 3");
		if (Input.GetKey(KeyCode.Joystick2Button4))
			GUILayout.Label("Button 4");
		if (Input.GetKey(KeyCode.Joystick2Button5))
			GUILayout.Label("Button 5");
		if (Input.GetKey(KeyCode.Joystick2Button6))
			GUILayout.Label("Button 6");
		if (Input.GetKey(KeyCode.Joystick2Button7))
			GUILayout.Label("Button 7");
		if (Input.GetKey(KeyCode.Joystick2Button8))
			GUILayout.Label("Button 8");
		if (Input.GetKey(KeyCode.Joystick2Button9))
			GUILayout.Label("Button 9");
		if (Input.GetKey(KeyCode.Joystick2Button10))
			GUILayout.Label("Button 10");
		if (Input.GetKey(KeyCode.Joystick2Button11))
			GUILayout.Label("Button 11");
		if (Input.GetKey(KeyCode.Joystick2Button12))
			GUILayout.Label("Button 12");
		if (Input.GetKey(KeyCode.Joystick2Button13))
			GUILayout.Label("Button 13");
		if (Input.GetKey(KeyCode.Joystick2Button14))
			GUILayout.Label("Button 14");
		if (Input.GetKey(KeyCode.Joystick2Button15))
			GUILayout.Label("Button 15");
		if (Input.GetKey(KeyCode.Joystick2Button16))
			GUILayout.Label("Button 16");
		if (Input.GetKey(KeyCode.Joystick2Button17))
			GUILayout.Label("Button 17");
		if (Input.GetKey(KeyCode.Joystick2Button18))
			GUILayout.Label("Button 18");
		if (Input.GetKey(KeyCode.Joystick2Button19))
			GUILayout.Label("Button 19");
			
		// The same threshold applies to joystick 2's axes; its labels carry the same text as
		// joystick 1's, so they are told apart only by coming after joystick 1's entries.
		if (Mathf.Abs(Input.GetAxis("Joy2 Axis 1"))  > 0.5f)
			GUILayout.Label("Axis 1");
		if (Mathf.Abs(Input.GetAxis("Joy2 Axis 2"))  > 0.5f)
			GUILayout.Label("Axis 2");
		if (Mathf.Abs(Input.GetAxis("Joy2 Axis 3"))  > 0.5f)
			GUILayout.Label("Axis 3");
		if (Mathf.Abs(Input.GetAxis("Joy2 Axis 4"))  > 0.5f)
			GUILayout.Label("Axis 4");
		if (Mathf.Abs(Input.GetAxis("Joy2 Axis 5"))  > 0.5f)
			GUILayout.Label("Axis 5");
		if (Mathf.Abs(Input.GetAxis("Joy2 Axis 6"))  > 0.5f)
			GUILayout.Label("Axis 6");
		if (Mathf.Abs(Input.GetAxis("Joy2 Axis 7"))  > 0.5f)
			GUILayout.Label("Axis 7");
		if (Mathf.Abs(Input.GetAxis("Joy2 Axis 8"))  > 0.5f)
			GUILayout.Label("Axis 8");
		if (Mathf.Abs(Input.GetAxis("Joy2 Axis 9"))  > 0.5f)
			GUILayout.Label("Axis 9");
		if (Mathf.Abs(Input.GetAxis("Joy2 Axis 10")) > 0.5f)
			GUILayout.Label("Axis 10");
	}
}
