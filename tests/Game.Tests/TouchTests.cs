using UnityEngine;
using Xunit;

public class TouchTests : InputTest
{
	Player _player;
	PlayerControls _controls;
	Weapon _shotgun;

	void Spawn(bool coop = false)
	{
		PhoneBuild();
		// At 1280×720 the right half starts at x = 640 and the top quarter at y = 540.
		Screen.width = 1280;
		Screen.height = 720;
		_player = InputRig.Level(coop);
		_controls = _player.GetComponent<PlayerControls>();
		_shotgun = _player.inventory.GetWeaponFromIndex(1);
		_player.inventory.UnlockWeapon(_shotgun);
		_player.inventory.SetAmmoCount(_shotgun, 10);
	}

	/// <summary>
	/// A Touch is built by hand with just its id, position and phase.
	/// </summary>
	static Touch Finger(int id, float x, float y, TouchPhase phase)
	{
		Touch touch = new Touch();
		touch.fingerId = id;
		touch.position = new Vector2(x, y);
		touch.phase = phase;
		return touch;
	}

	static void Touches(params Touch[] touches)
	{
		Input.SetTouches(touches);
		EngineHost.Frame();
	}

	UIButton SwitcherHalf(string name)
	{
		return _player.playerHUD.GetComponentInChildren<WeaponSwitcher>().transform.Find(name).GetComponent<UIButton>();
	}

	static void Drag(UIButton button, float dx)
	{
		// A press at the origin and one drag event, so dx is the whole drag distance.
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
		button.OnInput(ref ptr);
		ptr.evt = POINTER_INFO.INPUT_EVENT.DRAG;
		ptr.devicePos = new Vector3(dx, 0f, 0f);
		button.OnInput(ref ptr);
	}

	[Fact]
	public void FingersMoveAndLookAndTheSwitcherChangesWeapons()
	{
		Spawn();

		Touches(Finger(0, 100f, 100f, TouchPhase.Began), Finger(1, 900f, 100f, TouchPhase.Began));
		Touches(Finger(0, 130f, 100f, TouchPhase.Moved), Finger(1, 960f, 100f, TouchPhase.Moved));
		// Stationary frames after the move let the stick and look values settle.
		Touches(Finger(0, 130f, 100f, TouchPhase.Stationary), Finger(1, 960f, 100f, TouchPhase.Stationary));
		Touches(Finger(0, 130f, 100f, TouchPhase.Stationary), Finger(1, 960f, 100f, TouchPhase.Stationary));

		// The move finger is 30 px right of where it landed, which gives half the stick.
		Assert.Equal(new Vector2(0.5f, 0f), _controls.movement);
		Assert.True(_controls.lookDelta.x > 0f);
		// The look finger moved only along x.
		Assert.Equal(0f, _controls.lookDelta.y);

		Touches(Finger(0, 130f, 100f, TouchPhase.Ended), Finger(1, 960f, 100f, TouchPhase.Ended));
		// An empty frame after Ended clears both movement and look.
		Touches();
		Assert.Equal(Vector2.zero, _controls.movement);
		Assert.Equal(Vector2.zero, _controls.lookDelta);

		// Tapping the right half selects the next weapon, the shotgun at index 1.
		SwitcherHalf("Right").Tap();
		EngineHost.Frame();
		Assert.Same(_shotgun, _player.playerWeapon.selectedWeapon);

		Drag(SwitcherHalf("Left"), -20f);
		EngineHost.Frame();
		Assert.NotSame(_shotgun, _player.playerWeapon.selectedWeapon);
	}

	[Fact]
	public void ASwipeSwitchesOnceAndOnlyPastTenPixels()
	{
		Spawn();
		UIButton right = SwitcherHalf("Right");

		// 8 px is short of the 10-px threshold, so there is no switch.
		Drag(right, 8f);
		EngineHost.Frame();
		Assert.NotSame(_shotgun, _player.playerWeapon.selectedWeapon);

		Drag(right, 12f);
		EngineHost.Frame();
		Assert.Same(_shotgun, _player.playerWeapon.selectedWeapon);
		POINTER_INFO further = new POINTER_INFO();
		further.evt = POINTER_INFO.INPUT_EVENT.DRAG;
		// Dragging further without a new press does not switch a second time.
		further.devicePos = new Vector3(60f, 0f, 0f);
		right.OnInput(ref further);
		EngineHost.Frame();
		Assert.Same(_shotgun, _player.playerWeapon.selectedWeapon);
	}

	[Fact]
	public void TheMoveStickAnchorsWhereTheFingerLandsWithADeadZone()
	{
		Spawn();

		// Fingers landing on the right half or the top quarter do not move.
		Touches(Finger(0, 900f, 100f, TouchPhase.Began), Finger(1, 100f, 650f, TouchPhase.Began));
		// Finger 0 landed on the right half at x = 900, and finger 1 in the top quarter at y = 650
		// > 540.
		Touches(Finger(0, 1000f, 100f, TouchPhase.Moved), Finger(1, 200f, 650f, TouchPhase.Moved));
		Assert.Equal(Vector2.zero, _controls.movement);
		Touches(Finger(0, 1000f, 100f, TouchPhase.Ended), Finger(1, 200f, 650f, TouchPhase.Ended));

		Touches(Finger(2, 300f, 300f, TouchPhase.Began));
		// 8 px from the anchor is inside the dead zone.
		Touches(Finger(2, 300f, 308f, TouchPhase.Moved));
		Touches(Finger(2, 300f, 308f, TouchPhase.Stationary));
		Assert.Equal(Vector2.zero, _controls.movement);

		Touches(Finger(2, 300f, 200f, TouchPhase.Moved));
		Touches(Finger(2, 300f, 200f, TouchPhase.Stationary));
		// 108 px down from the anchor gives a full -1 on y.
		Assert.Equal(new Vector2(0f, -1f), _controls.movement);
	}

	[Fact]
	public void TheBackKeyPausesDropsEveryFingerAndPlacesTheButtonsAtTheSavedOffsets()
	{
		Spawn();
		Transform move = _player.playerHUD.touchScreenInput.transform.Find("Move");
		Vector3 moveAt = move.localPosition;
		// The offset is set before the pause opens, where the buttons are placed.
		SaveGameManager.instance.globalSaveData[0].moveStickOffset = new Vector2(30f, 20f);

		Touches(Finger(0, 100f, 100f, TouchPhase.Began));
		Touches(Finger(0, 200f, 100f, TouchPhase.Moved));
		Assert.Equal(1f, _controls.movement.x);

		// Escape is the back key.
		Input.SetKey(KeyCode.Escape, true);
		Assert.True(EngineHost.RunUntil(() => _player.playerMenu.currentMenu == _player.playerMenu.pauseMenu, 120));
		// The finger held through the pause moves nothing.
		Touches(Finger(0, 200f, 100f, TouchPhase.Stationary));
		Assert.Equal(Vector2.zero, _player.playerHUD.touchScreenInput.movement);
		Assert.Equal(moveAt + new Vector3(30f, 20f, 0f), move.localPosition);
	}

	[Fact]
	public void AConnectedPadHidesTheTouchControlsUntilItIsGone()
	{
		Spawn();
		TouchScreenInput touch = _player.playerHUD.touchScreenInput;
		Assert.True(touch.touchControlsEnabled);

		// Any joystick name counts as a connected pad.
		Input.SetJoystickNames("Xbox 360 Wireless Receiver");
		EngineHost.Frame();
		Assert.False(touch.touchControlsEnabled);
		Assert.False(touch.transform.Find("Move").gameObject.activeSelf);

		// While a pad is in, a finger only looks.
		Touches(Finger(0, 100f, 100f, TouchPhase.Began));
		Touches(Finger(0, 200f, 100f, TouchPhase.Moved));
		Assert.Equal(Vector2.zero, touch.movement);
		Assert.True(touch.isLookFingerActive);

		Input.SetJoystickNames();
		// With the names cleared, the controls come back within 300 frames.
		Assert.True(EngineHost.RunUntil(() => touch.touchControlsEnabled, 300));
		Assert.True(touch.transform.Find("Move").gameObject.activeSelf);
	}

	/// <summary>
	/// In co-op each player's buttons answer in its half of the tablet: player 0 holds the right one.
	/// </summary>
	[Fact]
	public void FingersOnTheButtonsFireReviveAndPause()
	{
		Spawn(true);
		Weapon pistol = _player.playerWeapon.selectedWeapon;
		_player.inventory.SetAmmoCount(pistol, 10);

		// (1140, 110) lies in player 0's right half, on the fire button.
		Touches(Finger(0, 1140f, 110f, TouchPhase.Began));
		Touches(Finger(0, 1140f, 110f, TouchPhase.Stationary));
		Assert.True(_controls.isTriggerPulled);
		Assert.True(_player.inventory.GetAmmoCount(pistol) < 10);
		Touches(Finger(0, 1140f, 110f, TouchPhase.Ended));
		Touches();
		Assert.False(_controls.isTriggerPulled);

		Player buddy = PlayerManager.instance.GetLocalPlayer(1);
		// The buddy stands three units ahead of the player; 1000 damage downs him so a revive is
		// possible.
		buddy.transform.position = _player.transform.position + _player.transform.forward * 3f;
		buddy.actorHealth.InflictDamage(new DamageInfo(1000f, Vector3.forward, Vector3.zero, Vector3.zero, null, -1));
		Assert.True(EngineHost.RunUntil(() => _player.CanPerformRevive(), 10));
		// The same spot revives while a revive can be performed.
		Touches(Finger(1, 1140f, 110f, TouchPhase.Began));
		Touches(Finger(1, 1140f, 110f, TouchPhase.Stationary));
		Assert.True(buddy.actorHealth.isBeingRevived);
		Touches(Finger(1, 1140f, 110f, TouchPhase.Ended));
		Touches();
		Assert.False(buddy.actorHealth.isBeingRevived);

		// The top-right corner at (1240, 690) holds the pause button.
		Touches(Finger(2, 1240f, 690f, TouchPhase.Began));
		// There is no Frame here, so the finger stays held while RunUntil steps frames.
		Input.SetTouches(Finger(2, 1240f, 690f, TouchPhase.Stationary));
		Assert.True(EngineHost.RunUntil(() => _player.playerMenu.currentMenu == _player.playerMenu.pauseMenu, 120));
	}
}
