/*
 * Tests Gamepad and GamepadMapping against simulated joysticks. It covers the mapping each pad
 * name gets per platform, per-player button edges, and the stick dead zone with one pad kind's
 * stretching. It also covers touch input on one Android device model, and pads read through
 * OuyaInput and MogaInput. The first test drives a whole InputRig level, so pad input reaches
 * PlayerControls, weapon selection and the pause menu.
 */
using UnityEngine;
using Xunit;

public class GamepadTests : InputTest
{
	[Fact]
	public void APadMovesAimsFiresRevivesSwitchesWeaponsAndPauses()
	{
		Player player = InputRig.Level();
		// Index 1 is the shotgun, which the rig's prefab keeps locked; it is unlocked and given
		// ammo so the switch can select it.
		Weapon shotgun = player.inventory.GetWeaponFromIndex(1);
		player.inventory.UnlockWeapon(shotgun);
		player.inventory.SetAmmoCount(shotgun, 10);
		Input.SetJoystickNames("Controller (Xbox 360 For Windows)");
		PlayerControls controls = player.GetComponent<PlayerControls>();
		// One frame with only the pad connected, before any axis or button is set.
		EngineHost.Frame();

		Input.SetAxis("Joy1 Axis 1", 1f);
		Input.SetAxis("Joy1 Axis 4", -1f);
		Input.SetAxis("Joy1 Axis 3", -1f);
		Input.SetAxis("Joy1 Axis 6", 1f);
		Input.SetKey(KeyCode.Joystick1Button0, true);
		EngineHost.Frame();
		EngineHost.Frame();

		// In the default layout, axis 1 at +1 gives movement (1, 0).
		Assert.Equal(new Vector2(1f, 0f), controls.movement);
		Assert.True(controls.lookDelta.x < 0f);
		Assert.True(controls.isTriggerPulled);
		Assert.True(controls.isRevivePressed);
		Assert.Same(shotgun, player.playerWeapon.selectedWeapon);

		// Southpaw: the right stick moves and the left one aims.
		SaveGameManager.instance.globalSaveData[0].gamepadConfiguration = GamepadConfiguration.SouthPaw;
		EngineHost.Frame();
		Assert.Same(shotgun, player.playerWeapon.selectedWeapon);
		// In southpaw, axis 4 at -1 becomes movement (-1, 0), and axis 1 at +1 turns the aim the
		// other way.
		Assert.Equal(new Vector2(-1f, 0f), controls.movement);
		Assert.True(controls.lookDelta.x > 0f);

		Input.SetKey(KeyCode.Joystick1Button7, true);
		// Button 7 opens the pause menu, with up to 120 frames to do so.
		Assert.True(EngineHost.RunUntil(() => player.playerMenu.currentMenu == player.playerMenu.pauseMenu, 120));
		EngineHost.Frame();
		// While paused, movement reads zero although the stick is still held.
		Assert.Equal(Vector2.zero, controls.movement);
	}

	[Fact]
	public void EachPadGetsTheLayoutItsNameAndThePlatformPick()
	{
		// The fourth, empty name stands for a slot with no pad.
		Input.SetJoystickNames("Controller (Xbox 360 For Windows)", "NVIDIA SHIELD", "Sony PLAYSTATION(R)3 Controller", "");

		Assert.Same(GamepadMapping.xboxPCMapping, GamepadMapping.GetButtonMapping(0));
		Assert.Same(GamepadMapping.nvidiaShieldMapping, GamepadMapping.GetButtonMapping(1));
		Assert.Same(GamepadMapping.ps3PCMapping, GamepadMapping.GetButtonMapping(2));
		Assert.Equal(Gamepad.GamepadType.NVIDIA, Gamepad.GetGamepadType(1));
		Assert.False(Gamepad.IsGamepadAvailable(3));
		Assert.Equal("None", Gamepad.GetGamepadName(3));

		// On Android, the first and third names map to other tables, and an unrecognized name gets
		// ps3OuyaMapping.
		Application.platform = RuntimePlatform.Android;
		Assert.Same(GamepadMapping.xboxOuyaMapping, GamepadMapping.GetButtonMapping(0));
		Assert.Same(GamepadMapping.ps3OuyaMapping, GamepadMapping.GetButtonMapping(2));
		Input.SetJoystickNames("Unknown pad");
		Assert.Same(GamepadMapping.ps3OuyaMapping, GamepadMapping.GetButtonMapping(0));
	}

	[Fact]
	public void ButtonsAreReadOnTheirOwnPlayersJoystickWithEdges()
	{
		Input.SetJoystickNames("Controller (Xbox 360 For Windows)", "NVIDIA SHIELD");

		// Player 0's Shield-numbered button is not player 1's Start.
		Input.SetKey(KeyCode.Joystick1Button10, true);
		EngineHost.Frame();
		// Player 1's Start is read only on joystick 2, so button 10 held on joystick 1 leaves it
		// up.
		Assert.False(Gamepad.GetButton(Gamepad.Button.Start, 1));

		Input.SetKey(KeyCode.Joystick2Button10, true);
		EngineHost.Frame();
		// Down holds only on the first frame the button is held.
		Assert.True(Gamepad.GetButtonDown(Gamepad.Button.Start, 1));
		Assert.False(Gamepad.GetButton(Gamepad.Button.Start, 0));
		// On a second frame held, the button is no longer down but still held.
		EngineHost.Frame();
		Assert.False(Gamepad.GetButtonDown(Gamepad.Button.Start, 1));
		Assert.True(Gamepad.GetButton(Gamepad.Button.Start, 1));

		Input.SetKey(KeyCode.Joystick2Button10, false);
		EngineHost.Frame();
		// Up holds on the frame of release.
		Assert.True(Gamepad.GetButtonUp(Gamepad.Button.Start, 1));
		Assert.False(Gamepad.GetButton(Gamepad.Button.NullButton, 1));
	}

	[Fact]
	public void SticksHaveADeadZoneAndAnOuyaPadsJitterIsStretched()
	{
		Input.SetJoystickNames("OUYA Game Controller", "Xbox 360 Wireless Receiver");

		Input.SetAxis("Joy2 Axis 1", 0.1f);
		// A reading of 0.1 falls inside the dead zone and gives zero.
		Assert.Equal(Vector2.zero, Gamepad.GetAnalogStick(Gamepad.AnalogStick.LeftAnalog, 1));

		// Readings creeping up just above one already seen count as the next one up on an OUYA pad.
		float[] readings = { 0.5f, 0.3f, 0.32f };
		Vector2 ouya = Vector2.zero, xbox = Vector2.zero;
		foreach (float reading in readings)
		{
			Input.SetAxis("Joy1 Axis 1", reading);
			Input.SetAxis("Joy2 Axis 1", reading);
			ouya = Gamepad.GetAnalogStick(Gamepad.AnalogStick.LeftAnalog, 0);
			xbox = Gamepad.GetAnalogStick(Gamepad.AnalogStick.LeftAnalog, 1);
		}
		// The last reading is the same for both pads, but only the first pad's creeping readings
		// are stretched.
		Assert.Equal(0.375f, ouya.x, 3);
		Assert.Equal(0.15f, xbox.x, 3);
	}

	[Fact]
	public void OnAnXperiaPlayTheTouchPadGivesPlayerOnesSticksAndItsKeysTheButtons()
	{
		Application.platform = RuntimePlatform.Android;
		SystemInfo.deviceModel = "R800i";
		// The secondary touch is placed where it reads as the left stick pushed fully right; the
		// right stick gets no touch.
		AndroidInput.SetSecondaryTouches(new Touch { position = new Vector2(966f * 0.2f + 90f, 180f) });
		// Button 0 of the generic joystick reads as Cross on this device model.
		Input.SetKey(KeyCode.JoystickButton0, true);
		EngineHost.Frame();

		Assert.Equal("Xperia Play", Gamepad.GetGamepadName(0));
		Assert.Equal(new Vector2(1f, 0f), Gamepad.GetAnalogStick(Gamepad.AnalogStick.LeftAnalog, 0));
		Assert.Equal(Vector2.zero, Gamepad.GetAnalogStick(Gamepad.AnalogStick.RightAnalog, 0));
		Assert.True(Gamepad.GetButtonDown(Gamepad.Button.Cross, 0));
	}

	[Fact]
	public void OnAnOuyaBuildAControllerReadThroughOuyaInputReachesTheGame()
	{
		// GameSession reads the shipped build settings on waking, and these mark the build so pads
		// come through OuyaInput.
		new GameObject("GameSession").AddComponent<GameSession>();
		// Controller 1 has axis 0 at full and button code 96 down, which read as player 1's left
		// stick right and Cross pressed.
		OuyaInput.HostConnect(1, true);
		OuyaInput.HostSetAxis(1, 0, 1f);
		OuyaInput.HostSetButton(1, 96, true);
		EngineHost.Frame();

		Assert.True(Gamepad.IsGamepadAvailable(1));
		Assert.Equal(new Vector2(1f, 0f), Gamepad.GetAnalogStick(Gamepad.AnalogStick.LeftAnalog, 1));
		Assert.True(Gamepad.GetButtonDown(Gamepad.Button.Cross, 1));
	}

	[Fact]
	public void AConnectedMogaAnswersForPlayerOneAheadOfTheJoysticks()
	{
		Application.platform = RuntimePlatform.Android;
		Input.SetJoystickNames("Xbox 360 Wireless Receiver", "Xbox 360 Wireless Receiver");
		// While connected, this pad takes player 0 ahead of both joysticks, so button 0 on
		// joystick 1 is not Cross for player 0; player 1 still reads the second joystick.
		MogaInput.HostConnect(true, MogaInput.MogaProVersion);
		new GameObject("Moga").AddComponent<MogaGamepadBackend>();
		Input.SetKey(KeyCode.Joystick1Button0, true);
		EngineHost.Frame();

		Assert.Equal("MOGA Pro", Gamepad.GetGamepadName(0));
		Assert.Equal(Gamepad.GamepadType.Xbox, Gamepad.GetGamepadType(1));
		Assert.False(Gamepad.GetButton(Gamepad.Button.Cross, 0));

		MogaInput.HostSetButton(96, true);
		EngineHost.Frame();
		Assert.True(Gamepad.GetButtonDown(Gamepad.Button.Cross, 0));

		// After the disconnect, player 0 falls back to the first joystick within 150 frames, where
		// button 0 is still held and reads as Cross.
		MogaInput.HostConnect(false, MogaInput.MogaProVersion);
		Assert.True(EngineHost.RunUntil(() => Gamepad.GetGamepadType(0) == Gamepad.GamepadType.Xbox, 150));
		Assert.True(Gamepad.GetButton(Gamepad.Button.Cross, 0));
	}
}
