/*
 * Lists four gamepad layout choices: Default, SouthPaw, and Legacy forms of each.
 */
using UnityEngine;

public enum GamepadConfiguration
{
	Default,
	
	SouthPaw,
	
	Legacy,
	
	LegacySouthPaw,
}
