using UnityEngine;

public class WeaponSwitcher : MonoBehaviour {
	
	[SerializeField]
	private HUD _playerHUD = null;
	
	[SerializeField]
	private UIButton _leftButton = null;
	
	[SerializeField]
	private UIButton _rightButton = null;
	
	private bool _isPressing = false;
	
	// During experimental trial, users had trouble hitting the buttons accurately in the heat of battle,
	// this is a solid block that covers the entire left or right half of the screen and adjusts weapon accordingly.
	
	// Select the next weapon
	private void SelectNext(ref POINTER_INFO ptr) {
		
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			_playerHUD.touchScreenInput.weaponSelectionDelta = 1;
		}
	}
	
	// Select the previous weapon
	private void SelectPrevious(ref POINTER_INFO ptr) {
		
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			_playerHUD.touchScreenInput.weaponSelectionDelta = -1;
		}
	}
	
	void Awake() {
		_leftButton.AddInputDelegate(SelectPrevious);
		_rightButton.AddInputDelegate(SelectNext);
		// Each button has two delegates: one for taps and one for swipes.
		_leftButton.AddInputDelegate(InputDelegate);
		_rightButton.AddInputDelegate(InputDelegate);
	}
	
	void InputDelegate(ref POINTER_INFO ptr) {
		switch(ptr.evt) {
		case POINTER_INFO.INPUT_EVENT.PRESS:
			_isPressing = true;
			break;
		case POINTER_INFO.INPUT_EVENT.MOVE:
		case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
		case POINTER_INFO.INPUT_EVENT.DRAG:
			if(_isPressing) {
				// A swipe of more than 10 pixels selects a weapon once; the press flag is then
				// cleared so a long drag does not cycle through weapons.
				float delta = ptr.devicePos.x - ptr.origPos.x;
				// In tablet split screen each player's view is rotated, so the swipe is read on y,
				// reversed for the second player.
				if(GameSession.instance.isTabletSplitScreen) {
					if(_playerHUD.playerIndex == 0)
						delta = ptr.devicePos.y - ptr.origPos.y;
					else
						delta = ptr.origPos.y - ptr.devicePos.y;
				}
				
				if(delta > 10f) {
					_playerHUD.touchScreenInput.weaponSelectionDelta = 1;
					_isPressing = false;
				} else if(delta < -10f) {
					_playerHUD.touchScreenInput.weaponSelectionDelta = -1;
					_isPressing = false;
				}
			}
			break;
		case POINTER_INFO.INPUT_EVENT.RELEASE:
		case POINTER_INFO.INPUT_EVENT.TAP:
		case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
			_isPressing = false;
			break;
		}
	}
}
