/*
 * Abstracts gamepad input by player number: it reports a pad's type, name and availability, reads
 * analog stick vectors, and reports held, released and pressed buttons.
 */
using UnityEngine;

public interface IGamepadBackend
{
	Gamepad.GamepadType GetGamepadType( int playerNumber );
	string GetGamepadName( int playerNumber );
	bool IsGamepadAvailable( int playerNumber );
	
	Vector2 GetAnalogStick( Gamepad.AnalogStick analogStick, int playerNumber );
	bool GetButton( Gamepad.Button button, int playerNumber );
	bool GetButtonUp( Gamepad.Button button, int playerNumber );
	bool GetButtonDown( Gamepad.Button button, int playerNumber );
}
