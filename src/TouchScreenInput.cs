/*
 * Turns one local player's touches into look, movement, trigger, revive, score-tab, pause and
 * weapon-switch input. Each frame, Update swaps and pulses the revive button and fades the virtual
 * stick, then calls ProcessTouchEvents. That method first publishes the smoothed look delta
 * gathered so far, then walks Input.touches. It gives each new finger the roles it hits and
 * updates or releases those roles as fingers move or lift. Positions are mapped into a per-player
 * window that is rotated in tablet split screen. Reset clears finger state when a non-score menu
 * opens, on enable, and when touch controls are toggled.
 */
using System.Collections.Generic;
using UnityEngine;

public class TouchScreenInput : MonoBehaviour
{
	private const int _smoothingHistorySize = 3;
	
	/// <summary>
	/// Each *FingerIndex field holds a Touch.fingerId, or -1 when no finger has that role.
	/// </summary>
	private int _moveFingerIndex = -1;
	
	private int _lookFingerIndex = -1;
	
	private int _shootButtonFingerIndex = -1;
	
	private int _weaponSwitcherFingerIndex = -1;
	
	private int _scoreTabFingerIndex = -1;
	
	private int _reviveButtonFingerIndex = -1;
	
	/// <summary>
	/// These are defaults. Start replaces the size with the screen or the split-screen half, and
	/// Awake takes Screen.dpi when it is non-zero.
	/// </summary>
	private float _windowHeight = 768f;
	
	private float _windowWidth = 1024f;
	
	private float _windowDPI = 132f;
	
	private Vector2 _weaponSwitcherFingerStartPosition;
	
	private Vector2 _lastLookFingerPosition;
	
	private Vector2 _movementStickAnchor;
	
	/// <summary>
	/// Holds up to _smoothingHistorySize recent look samples. _smoothingTotal is kept equal to
	/// their sum, so the average needs no loop.
	/// </summary>
	private List<Vector2> _smoothingHistory;
	
	private Vector2 _smoothingTotal;
	
	private Vector3 _moveButtonOriginalLocation;
	
	private Vector3 _fireButtonOriginalLocation;
	
	[SerializeField]
	private Vector2 _nonLinearTerms = new Vector2(1.6f, 1.1f);
	
	[SerializeField]
	private Vector2 _sensitivityMultiplier = new Vector2(0.3f, 0.3f);
	
	[SerializeField]
	private UIButton _shootButton;
	
	[SerializeField]
	private UIButton _reviveButton;
	
	[SerializeField]
	private Camera _hudCamera;
	
	[SerializeField]
	private GameObject _virtualMoveBase;
	
	[SerializeField]
	private GameObject _virtualMoveStick;
	
	[SerializeField]
	private PackedSprite _virtualMoveBaseGraphic;
	
	[SerializeField]
	private PackedSprite _virtualMoveStickGraphic;
	
	[SerializeField]
	private GameObject _scoreTabButton;
	
	[SerializeField]
	private Transform _moveButton;
	
	[SerializeField]
	private Transform _fireButton;
	
	[SerializeField]
	private GameObject _pauseButton;
	
	[SerializeField]
	private GameObject _weaponSwitcherButton;
	
	[SerializeField]
	private GameObject[] _elementsToDisable;
	
	public int playerIndex;
	
	public Vector2 lookDelta { get; private set; }
	
	public Vector2 movement { get; private set; }
	
	public bool isLookFingerActive
	{
		get
		{
			return _lookFingerIndex != -1;
		}
	}
	
	public bool isTriggerPulled { get; private set; }
	
	/// <summary>
	/// Set to -1, 0 or +1 when a weapon-switcher finger lifts; nothing in this class clears it.
	/// </summary>
	public int weaponSelectionDelta { get; set; }
	
	public bool scoreTabPressed { get; set; }
	
	public bool isRevivePressed
	{
		get
		{
			return _reviveButtonFingerIndex != -1;
		}
	}
	
	public bool touchControlsEnabled { get; private set; }
	
	private void Awake()
	{
		_moveButtonOriginalLocation = _moveButton.localPosition;
		_fireButtonOriginalLocation = _fireButton.localPosition;
		lookDelta = Vector2.zero;
		movement = Vector2.zero;
		scoreTabPressed = false;
		isTriggerPulled = false;
		if (Screen.dpi != 0f)
		{
			_windowDPI = Screen.dpi;
		}
		_smoothingHistory = new List<Vector2>(_smoothingHistorySize);
		_smoothingTotal = Vector2.zero;
		_scoreTabButton.renderer.enabled = false;
		// Touch controls start off only for one platform string from BuildPrefs;
		// SetTouchControlsEnabled can change this later.
		touchControlsEnabled = BuildPrefs.GetString("platform", string.Empty) != "OUYA";
	}
	
	private void Start()
	{
		if (GameSession.instance.isTabletSplitScreen)
		{
			// In tablet split-screen each player's half is rotated, so the window width comes from
			// screen height and the height from half the screen width. Screen.width / 2 is
			// integer division.
			_windowWidth = Screen.height;
			_windowHeight = Screen.width / 2;
			_windowDPI /= 2f;
		}
		else
		{
			_windowWidth = Screen.width;
			_windowHeight = Screen.height;
		}
		DebugUtils.Log("Screen's DPI is ", Screen.dpi);
		DebugUtils.Log(_nonLinearTerms);
	}
	
	/// <summary>
	/// A press pulls the trigger, and any kind of release (a tap, or sliding off the button) lets
	/// it go.
	/// </summary>
	private void ShootButtonDelegate(ref POINTER_INFO ptr)
	{
		switch (ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.PRESS:
			isTriggerPulled = true;
			break;
		case POINTER_INFO.INPUT_EVENT.RELEASE:
		case POINTER_INFO.INPUT_EVENT.TAP:
		case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
			isTriggerPulled = false;
			break;
		}
	}
	
	private bool CheckForButtonPressed(GameObject button, Vector2 screenPosition)
	{
		// An inactive button, or one with a disabled renderer, never counts as pressed.
		if (!button.activeSelf || !button.activeInHierarchy || (button.renderer != null && !button.renderer.enabled))
		{
			return false;
		}
		Ray ray = _hudCamera.ScreenPointToRay(screenPosition);
		RaycastHit hitInfo;
		int mask = 1 << button.layer;
		// Only a hit on the button's own collider counts. The ray goes through the raw screen
		// position, not the window position.
		if (Physics.Raycast(ray, out hitInfo, mask) && hitInfo.collider == button.collider)
		{
			return true;
		}
		return false;
	}
	
	private int CheckForWeaponSwitcherDirection(Vector2 screenPosition)
	{
		Ray ray = _hudCamera.ScreenPointToRay(screenPosition);
		RaycastHit hitInfo;
		int mask = 1 << _weaponSwitcherButton.layer;
		if (Physics.Raycast(ray, out hitInfo, mask) && hitInfo.collider == _weaponSwitcherButton.collider)
		{
			Vector3 hitOffset = hitInfo.point - _weaponSwitcherButton.transform.position;
			float side = Vector3.Dot(_weaponSwitcherButton.transform.right, hitOffset.normalized);
			// The sign of the hit point's offset along the button's right axis decides the result:
			// right side gives +1, left side -1, and a miss 0.
			return (side > 0f) ? 1 : -1;
		}
		return 0;
	}
	
	private void ProcessTouchEvents()
	{
		Player localPlayer = PlayerManager.instance.GetLocalPlayer(playerIndex);
		if (localPlayer != null && localPlayer.playerMenu != null && localPlayer.playerMenu.isOpen && localPlayer.playerMenu.currentMenu != localPlayer.playerMenu.scoreMenu)
		{
			// While any menu other than the score menu is open, touch state is cleared so no input
			// reaches the game behind it.
			Reset();
		}
		else
		{
			// lookDelta is published before this frame's touches are read, so it reflects samples
			// from earlier frames.
			if (_lookFingerIndex == -1)
			{
				lookDelta = Vector2.zero;
			}
			else if (_smoothingHistory.Count > 0)
			{
				// Example: samples (0.3, 0.6) and (0.6, 0) total (0.9, 0.6). Divided by 2 that is
				// (0.45, 0.3), published as (0.45, -0.3).
				Vector2 averageDelta = _smoothingTotal / _smoothingHistory.Count;
				averageDelta.y = -averageDelta.y;
				lookDelta = averageDelta;
			}
			else
			{
				lookDelta = Vector2.zero;
			}
			Touch[] touches = Input.touches;
			for (int i = 0; i < touches.Length; i++)
			{
				Touch touch = touches[i];
				Vector2 windowPosition = ScreenToWindowPosition(touch.position);
				TouchPhase phase = touch.phase;
				if (phase != TouchPhase.Began)
				{
					if (phase != TouchPhase.Moved && phase != TouchPhase.Stationary)
					{
						// A lifting finger releases every role it held. One finger can hold
						// several roles, such as look and shoot, since the look check excludes
						// only the move finger.
						if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled)
						{
							if (touch.fingerId == _lookFingerIndex)
							{
								_lookFingerIndex = -1;
								_smoothingHistory.Clear();
								_smoothingTotal = Vector2.zero;
							}
							if (touch.fingerId == _moveFingerIndex)
							{
								_moveFingerIndex = -1;
								movement = Vector2.zero;
								_virtualMoveStick.transform.localPosition = new Vector3(0f, 0f, -1f);
							}
							if (touch.fingerId == _shootButtonFingerIndex)
							{
								_shootButtonFingerIndex = -1;
								isTriggerPulled = false;
							}
							if (touch.fingerId == _weaponSwitcherFingerIndex)
							{
								// Both points are scaled to window units but not rotated, and only
								// the x difference counts.
								Vector2 startPosition = TransformPosition(_weaponSwitcherFingerStartPosition);
								Vector2 endPosition = TransformPosition(touch.position);
								float dragDistance = endPosition.x - startPosition.x;
								// A drag of more than 5 window units takes its direction from the
								// sign, so going from x 100 to 110 gives +1. A shorter touch
								// counts as a tap on the side of the button under the finger.
								if (Mathf.Abs(dragDistance) > 5f)
								{
									weaponSelectionDelta = (dragDistance > 0f) ? 1 : -1;
								}
								else
								{
									weaponSelectionDelta = CheckForWeaponSwitcherDirection(touch.position);
								}
								_weaponSwitcherFingerIndex = -1;
							}
							if (touch.fingerId == _scoreTabFingerIndex)
							{
								_scoreTabFingerIndex = -1;
								scoreTabPressed = false;
							}
							if (touch.fingerId == _reviveButtonFingerIndex)
							{
								_reviveButtonFingerIndex = -1;
							}
						}
					}
					else if (touch.fingerId == _moveFingerIndex)
					{
						// The stick has a dead zone of 10 window units and reaches full deflection
						// at 50.
						Vector2 stickOffset = windowPosition - _movementStickAnchor;
						if (stickOffset.magnitude < 10f)
						{
							stickOffset = Vector2.zero;
						}
						else
						{
							// Example: an offset of length 30 gives (30 - 10) / 40 = 0.5. Movement
							// then has length 0.5 and the stick graphic sits 20 units from the
							// base centre.
							float deflection = Mathf.Clamp01((stickOffset.magnitude - 10f) / 40f);
							stickOffset = stickOffset.normalized * deflection;
						}
						_virtualMoveStick.transform.localPosition = new Vector3(40f * stickOffset.x, 40f * stickOffset.y, -1f);
						movement = stickOffset;
					}
					else if (touch.fingerId == _lookFingerIndex)
					{
						// Stationary fingers also land here and add zero samples, so the average
						// decays to zero within three frames once the finger stops.
						if (_smoothingHistory.Count >= _smoothingHistorySize)
						{
							_smoothingTotal -= _smoothingHistory[0];
							_smoothingHistory.RemoveAt(0);
						}
						// The delta is turned into window orientation and scale, then divided by
						// DPI so it is measured relative to screen density.
						Vector2 lookSample = TransformDelta(touch.position - _lastLookFingerPosition) / _windowDPI;
						// On Android, a jump of more than a quarter of the screen width in one
						// frame becomes a zero sample, but _lastLookFingerPosition still moves.
						if (Application.platform == RuntimePlatform.Android && (touch.position - _lastLookFingerPosition).magnitude > Screen.width * 0.25f)
						{
							lookSample = Vector2.zero;
						}
						DebugUtils.Log(lookSample);
						_lastLookFingerPosition = touch.position;
						lookSample.x *= _sensitivityMultiplier.x;
						lookSample.y *= _sensitivityMultiplier.y;
						_smoothingHistory.Add(lookSample);
						_smoothingTotal += lookSample;
					}
				}
				else
				{
					// Touches outside this player's window are skipped. Example: in split screen
					// on a 2048×1536 screen, player 0's touch at x 500 maps to window y (2048 -
					// 500) / 1024 × 1024 = 1548. That is above the 1024 height, so the left half
					// belongs to the other player.
					if (windowPosition.x < 0f || windowPosition.y < 0f || windowPosition.x > _windowWidth || windowPosition.y > _windowHeight)
					{
						continue;
					}
					if (touchControlsEnabled && _shootButtonFingerIndex == -1 && CheckForButtonPressed(_shootButton.gameObject, touch.position))
					{
						_shootButtonFingerIndex = touch.fingerId;
						isTriggerPulled = true;
					}
					// The move role is offered only to a finger that did not just take the shoot
					// button.
					if (touchControlsEnabled && _moveFingerIndex == -1 && touch.fingerId != _shootButtonFingerIndex)
					{
						if (SaveGameManager.instance.globalSaveData[playerIndex].useStaticMoveStick)
						{
							// With a static stick, the finger must land on the stick base, and the
							// anchor is the move button's position in window units.
							if (CheckForButtonPressed(_virtualMoveBase, touch.position))
							{
								_moveFingerIndex = touch.fingerId;
								_movementStickAnchor = ScreenToWindowPosition(_hudCamera.WorldToScreenPoint(_moveButton.position));
							}
						}
						else if (touchControlsEnabled && windowPosition.x < _windowWidth * 0.5f && windowPosition.y < _windowHeight * 0.75f)
						{
							// With a floating stick, a touch in the left half and below three
							// quarters of the window height takes movement and anchors there. The
							// base graphic is moved under the finger at its existing depth from
							// the HUD camera.
							_moveFingerIndex = touch.fingerId;
							_movementStickAnchor = windowPosition;
							Vector3 baseScreenPosition = _hudCamera.WorldToScreenPoint(_virtualMoveBase.transform.position);
							Vector3 touchWorldPosition = _hudCamera.ScreenToWorldPoint(new Vector3(touch.position.x, touch.position.y, baseScreenPosition.z));
							_virtualMoveBase.transform.position = touchWorldPosition;
						}
					}
					// The look role goes to the first new finger that is not the move finger and
					// lies below three quarters of the window height, even with touch controls
					// off.
					if (_lookFingerIndex == -1 && touch.fingerId != _moveFingerIndex && windowPosition.y < _windowHeight * 0.75f)
					{
						_lookFingerIndex = touch.fingerId;
						_lastLookFingerPosition = touch.position;
					}
					if (touchControlsEnabled && _scoreTabFingerIndex == -1 && CheckForButtonPressed(_scoreTabButton, touch.position))
					{
						_scoreTabFingerIndex = touch.fingerId;
						scoreTabPressed = true;
					}
					// The pause button is checked even when touch controls are off.
					if (CheckForButtonPressed(_pauseButton, touch.position))
					{
						PausePressed();
					}
					if (touchControlsEnabled && CheckForButtonPressed(_reviveButton.gameObject, touch.position))
					{
						// Unlike the other roles, the revive finger is overwritten by each new
						// finger that hits the button.
						_reviveButtonFingerIndex = touch.fingerId;
					}
					if (_weaponSwitcherFingerIndex == -1 && CheckForButtonPressed(_weaponSwitcherButton, touch.position))
					{
						_weaponSwitcherFingerIndex = touch.fingerId;
						_weaponSwitcherFingerStartPosition = touch.position;
					}
				}
			}
		}
	}
	
	private void Update()
	{
		Player localPlayer = PlayerManager.instance.GetLocalPlayer(playerIndex);
		if (localPlayer == null)
		{
			return;
		}
		if (localPlayer != null && localPlayer.playerMenu != null && localPlayer.playerMenu.isOpen && localPlayer.playerMenu.currentMenu != localPlayer.playerMenu.scoreMenu)
		{
			Reset();
			return;
		}
		bool canRevive = touchControlsEnabled && localPlayer.CanPerformRevive();
		// The shoot and revive buttons swap only while the trigger is not held, so a held shoot
		// button is not hidden mid-press. Losing revive also drops the revive finger.
		if (canRevive != _reviveButton.gameObject.activeSelf && !isTriggerPulled)
		{
			_shootButton.gameObject.SetActive(!canRevive && touchControlsEnabled);
			_reviveButton.gameObject.SetActive(canRevive);
			if (!canRevive)
			{
				_reviveButtonFingerIndex = -1;
			}
		}
		if (canRevive)
		{
			if (_reviveButtonFingerIndex != -1)
			{
				_reviveButton.transform.localScale = Vector3.Lerp(_reviveButton.transform.localScale, Vector3.one, Time.deltaTime * 10f);
			}
			else
			{
				// Cos ranges from -1 to 1, so the target scale swings between 1.0 and 1.4. While
				// the button is held, it eases back to scale 1 instead.
				float pulseScale = Mathf.Cos(Time.timeSinceLevelLoad * 8f) * 0.2f + 1f + 0.2f;
				_reviveButton.transform.localScale = Vector3.Lerp(_reviveButton.transform.localScale, pulseScale * Vector3.one, Time.deltaTime * 10f);
			}
		}
		Color color = _virtualMoveBaseGraphic.Color;
		float targetAlpha = 0f;
		if (_moveFingerIndex != -1 || SaveGameManager.instance.globalSaveData[playerIndex].useStaticMoveStick)
		{
			targetAlpha = 1f;
		}
		// Alpha moves 2 per second, so the stick graphics fade fully in or out in half a second. A
		// static stick stays visible.
		color.a = Mathf.MoveTowards(color.a, targetAlpha, Time.deltaTime * 2f);
		_virtualMoveBaseGraphic.Color = color;
		_virtualMoveStickGraphic.Color = color;
		ProcessTouchEvents();
	}
	
	private Vector2 ScreenToWindowPosition(Vector2 position)
	{
		if (GameSession.instance.isTabletSplitScreen)
		{
			if (playerIndex == 0)
			{
				// Player 0's half is rotated: screen y spans the window width, and distance from
				// the right edge spans the height. Player 0 therefore owns the right half of the
				// screen, while player 1 below is mirrored and owns the left half.
				return new Vector2(position.y / Screen.height * _windowWidth, (Screen.width - position.x) / (Screen.width * 0.5f) * _windowHeight);
			}
			return new Vector2((Screen.height - position.y) / Screen.height * _windowWidth, position.x / (Screen.width * 0.5f) * _windowHeight);
		}
		return TransformPosition(position);
	}
	
	private Vector2 TransformDelta(Vector2 position)
	{
		if (GameSession.instance.isTabletSplitScreen)
		{
			if (playerIndex == 0)
			{
				// Deltas get the same quarter-turn as positions, (y, -x) for player 0 and (-y, x)
				// for player 1, and then TransformPosition's scaling.
				return TransformPosition(new Vector2(position.y, -position.x));
			}
			return TransformPosition(new Vector2(-position.y, position.x));
		}
		return TransformPosition(position);
	}
	
	private Vector2 TransformPosition(Vector2 position)
	{
		// Scales screen pixels to window units per axis. Outside split screen the window equals
		// the screen, so the input comes back unchanged.
		return new Vector2(position.x * _windowWidth / Screen.width, position.y * _windowHeight / Screen.height);
	}
	
	private void Reset()
	{
		if (_moveButton != null && SaveGameManager.hasInstance)
		{
			// Buttons return to their scene positions plus this player's saved offsets, and the
			// revive button is placed over the fire button.
			_moveButton.localPosition = _moveButtonOriginalLocation + (Vector3)SaveGameManager.instance.globalSaveData[playerIndex].moveStickOffset;
		}
		if (_fireButton != null && SaveGameManager.hasInstance)
		{
			_fireButton.localPosition = _fireButtonOriginalLocation + (Vector3)SaveGameManager.instance.globalSaveData[playerIndex].fireButtonOffset;
		}
		if (_reviveButton != null && _fireButton != null)
		{
			_reviveButton.transform.localPosition = _fireButton.transform.localPosition;
		}
		lookDelta = Vector2.zero;
		movement = Vector2.zero;
		isTriggerPulled = false;
		_lookFingerIndex = -1;
		_moveFingerIndex = -1;
		_shootButtonFingerIndex = -1;
		_smoothingTotal = Vector2.zero;
		scoreTabPressed = false;
		_reviveButtonFingerIndex = -1;
		if (_smoothingHistory != null)
		{
			_smoothingHistory.Clear();
		}
		_reviveButton.gameObject.SetActive(false);
		// The score tab shows only with touch controls on in a multiplayer session. The pause
		// button uses the same platform-string check as Awake, and the shoot button hides for the
		// session's build flag.
		_scoreTabButton.renderer.enabled = touchControlsEnabled && GameSession.hasInstance && GameSession.instance.gameMode == GameSession.GameMode.Multiplayer;
		_pauseButton.SetActive(BuildPrefs.GetString("platform", string.Empty) != "OUYA");
		if (GameSession.isOuyaBuild)
		{
			_shootButton.gameObject.SetActive(false);
		}
	}
	
	private void OnEnable()
	{
		DebugUtils.Log("Enabling touch screen input");
		Reset();
	}
	
	public void SetTouchControlsEnabled(bool controlsEnabled)
	{
		// Only an actual change toggles the listed elements and resets, so repeating the current
		// value does nothing.
		if (controlsEnabled != touchControlsEnabled)
		{
			touchControlsEnabled = controlsEnabled;
			for (int i = 0; i < _elementsToDisable.Length; i++)
			{
				_elementsToDisable[i].SetActive(touchControlsEnabled);
			}
			Reset();
		}
	}
	
	private void PausePressed()
	{
		Player localPlayer = PlayerManager.instance.GetLocalPlayer(playerIndex);
		// Opens the pause menu only when no menu is already open.
		if (localPlayer != null && localPlayer.playerMenu != null && !localPlayer.playerMenu.isOpen)
		{
			localPlayer.playerMenu.Show(localPlayer.playerMenu.pauseMenu);
		}
	}
}
