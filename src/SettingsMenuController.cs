/*
 * Binds the settings and controls menus to the save entry of the pause menu's player. When a menu
 * is shown, saved values are loaded into its elements and both sliders, and only then are change
 * handlers attached. Every element change or slider move writes straight into that player's save
 * entry. When a menu is hidden, the handlers come off and the global save data is written out; for
 * the settings menu, quality is also reset to a default.
 */
using UnityEngine;
using System.Collections.Generic;


public class SettingsMenuController : MonoBehaviour
{
	public Menu pauseMenu;
	
	[SerializeField]
	Menu _settingsMenu;
	
	[SerializeField]
	Menu _controlsMenu;
	
	[SerializeField]
	MenuElement _invertAim, _lookSensitivity, _lookSpring, _autoAim, _musicVolume, _soundVolume, _qualityValue, _brightness, _controllerConfig;

	[SerializeField]
	MenuElementBase _musicElement, _soundElement, _qualityElement, _brightnessElement, _controllerConfigElement, _layoutMenuElementBase;

	[SerializeField]
	AudioClip onSoundVolumeChangeAudioClip;

	[SerializeField]
	TwoDimentionalSlider _fireButtonSlider, _moveButtonSlider;
	
	[SerializeField]
	MenuElement _useStaticMoveControlToggle;
	
	/// <summary>
	/// These are the elements whose onValueChanged is hooked on show and unhooked on hide; an
	/// element left out of this list never reaches OnValueChanged.
	/// </summary>
	IEnumerable<MenuElement> MenuElements()
	{
		yield return _invertAim;
		yield return _lookSensitivity;
		yield return _lookSpring;
		yield return _autoAim;
		yield return _musicVolume;
		yield return _soundVolume;
		yield return _qualityValue;
		yield return _brightness;
		yield return _useStaticMoveControlToggle;
		yield return _controllerConfig;
	}
	
	/// <summary>
	/// Save data is indexed by the pause menu's player, so each local player edits its own entry.
	/// </summary>
	public int playerIndex
	{
		get
		{
			return pauseMenu.playerIndex;
		}
	}

	void OnValueChanged( MenuElement menuElement )
	{
		// Look, aim, move-stick and gamepad settings are saved for any player; music, sound,
		// brightness and quality change only when player 0 edits them.
		var isFirstPlayer = playerIndex == 0;

		if ( menuElement == _lookSensitivity )
		{
			SaveGameManager.instance.globalSaveData[playerIndex].lookSensitivity = menuElement.intValue;
		}
		else if ( menuElement == _invertAim )
		{
			SaveGameManager.instance.globalSaveData[playerIndex].invertAim = menuElement.booleanValue;
			
			DebugUtils.Log( "player ", playerIndex, " invertAim: ", SaveGameManager.instance.globalSaveData[playerIndex].invertAim );
		}
		else if ( menuElement == _lookSpring )
		{
			SaveGameManager.instance.globalSaveData[playerIndex].lookSpring = menuElement.booleanValue;
		}
		else if ( menuElement == _autoAim )
		{
			SaveGameManager.instance.globalSaveData[playerIndex].autoAim = menuElement.booleanValue;
		}
		else if ( menuElement == _autoAim )
		{
			SaveGameManager.instance.globalSaveData[playerIndex].autoAim = menuElement.booleanValue;
		}
		else if ( menuElement == _useStaticMoveControlToggle)
		{
			SaveGameManager.instance.globalSaveData[playerIndex].useStaticMoveStick = menuElement.booleanValue;
			// The movable move-stick slider is shown only while the static move stick is in use.
			_moveButtonSlider.gameObject.SetActive( menuElement.booleanValue );
		}
		else if ( menuElement == _controllerConfig )
		{
			SaveGameManager.instance.globalSaveData[playerIndex].gamepadConfiguration = (GamepadConfiguration)menuElement.intValue;
		}
		else if( isFirstPlayer )
		{
			if ( menuElement == _musicVolume )
			{
				TastySoundManager.instance.MusicLevel = menuElement.percentageValue;
				SaveGameManager.instance.globalSaveData[playerIndex].musicVolume = menuElement.percentageValue;
			}
			else if ( menuElement == _soundVolume )
			{
				TastySoundManager.instance.SoundLevel = menuElement.percentageValue;
				SaveGameManager.instance.globalSaveData[playerIndex].soundVolume = menuElement.percentageValue;

                TastySoundManager.instance.PlaySound( onSoundVolumeChangeAudioClip );
			}
			else if ( menuElement == _brightness )
			{
				// The element runs in whole percent and the save holds a fraction, so 75 becomes
				// 0.75. DontRequireReceiver keeps cameras that lack an OnBrightnessChanged handler
				// from raising an error.
				SaveGameManager.instance.globalSaveData[playerIndex].brightness = menuElement.intValue / 100.0f;

				foreach ( var camera in FindObjectsOfType( typeof ( Camera ) ) )
				{
					( camera as Camera ).SendMessage( "OnBrightnessChanged", SendMessageOptions.DontRequireReceiver );
				}
			}
			else if ( menuElement == _qualityValue )
			{
				SaveGameManager.instance.globalSaveData[playerIndex].quality = menuElement.intValue;
			}
		}
	}
	
	public void SliderMoved( TwoDimentionalSlider slider )
	{
		if ( slider == _fireButtonSlider )
		{
			SaveGameManager.instance.globalSaveData[playerIndex].fireButtonOffset = slider.SliderPosition;
		}
		
		if ( slider == _moveButtonSlider )
		{
			SaveGameManager.instance.globalSaveData[playerIndex].moveStickOffset = slider.SliderPosition;
		}
	}

	void RestoreDefaultSliderPositions()
	{
		_fireButtonSlider.SliderPosition = Vector3.zero;
		_moveButtonSlider.SliderPosition = Vector3.zero;
	}
	
	void EnableAndDismiss( MenuElementBase element, bool enabled )
	{
		// Disabling also dismisses the element at once; enabling only sets the flag and does not
		// bring the element in.
		if ( !enabled )
		{
			element.DismissImmediate();
		}
		
		element.elementEnabled = enabled;
	}
	
	void OnProxyMenuHidden( Menu menuHidden )
	{
		// Saving happens on every hide, including the controls menu, before the handlers are
		// removed.
		SaveGameManager.instance.SaveGlobalData();
		
		foreach ( MenuElement menuElement in MenuElements() )
		{
			menuElement.onValueChanged -= OnValueChanged;
		}
		
		_fireButtonSlider.OnValueChanged -= SliderMoved;
		_moveButtonSlider.OnValueChanged -= SliderMoved;
		
		if ( menuHidden == _settingsMenu )
		{
			// Quality returns to a default on leaving the settings menu; an in-game session with
			// more than one local player passes -1 instead of 0.
			if ( GameController.hasInstance && GameSession.instance.numLocalPlayers > 1 )
			{
				QualityController.instance.SetToDefaultQuality( -1 );
			}
			else
			{
				QualityController.instance.SetToDefaultQuality( 0 );
			}
		}
		
		DebugUtils.Log( "OnMenuHidden" );
	}
	
	void OnProxyMenuShown( Menu menuShown )
	{
		if ( menuShown == _settingsMenu )
		{
			var playerSaveData = SaveGameManager.instance.globalSaveData[playerIndex];
			DebugUtils.Log( "OnMenuShown " , playerSaveData.lookSensitivity );
			
			var isFirstPlayer = pauseMenu.playerIndex == 0;
			// Split screen stays false and network game is set true. As a result, the layout
			// element is enabled unless isOuya is set, and quality depends only on being player 0
			// and not isOuya.
			var isSplitScreen = false;
			var isNetworkGame = false;

			isNetworkGame = true;

            var isOuya = GameSession.isOuyaBuild;
			
			EnableAndDismiss( _musicElement, isFirstPlayer );
			EnableAndDismiss( _soundElement, isFirstPlayer );
			EnableAndDismiss( _qualityElement, isFirstPlayer && !isSplitScreen && !isOuya );
			EnableAndDismiss( _brightnessElement, isFirstPlayer );
			EnableAndDismiss( _controllerConfigElement, isOuya);
            EnableAndDismiss(_layoutMenuElementBase, ( isSplitScreen || isNetworkGame ) && !isOuya);
			
			_lookSensitivity.intValue = playerSaveData.lookSensitivity;
			_invertAim.booleanValue = playerSaveData.invertAim;
			_lookSpring.booleanValue = playerSaveData.lookSpring;
			_autoAim.booleanValue = playerSaveData.autoAim;
			
			// Audio, quality and brightness are loaded only for player 0, whose elements are the
			// only ones enabled above; a saved brightness of 0.75 shows as 75.
			if ( isFirstPlayer )
			{
				
				_musicVolume.SetIntValueFromPrecentage( playerSaveData.musicVolume );
				_soundVolume.SetIntValueFromPrecentage( playerSaveData.soundVolume );
				_qualityValue.intValue = playerSaveData.quality;
				_brightness.intValue = (int)( playerSaveData.brightness * 100 );
			}
			
			_fireButtonSlider.SliderPosition = playerSaveData.fireButtonOffset;
			_moveButtonSlider.SliderPosition = playerSaveData.moveStickOffset;
			
			_useStaticMoveControlToggle.booleanValue = playerSaveData.useStaticMoveStick;
			_moveButtonSlider.gameObject.SetActive( playerSaveData.useStaticMoveStick );
			_controllerConfig.intValue = (int)playerSaveData.gamepadConfiguration;
		}
			
		// Handlers are attached after the values are loaded, so the loading above cannot reach
		// OnValueChanged through them. They are attached for menus other than the settings menu as
		// well.
		foreach ( MenuElement menuElement in MenuElements() )
		{
			menuElement.onValueChanged += OnValueChanged;
		}
		
		_fireButtonSlider.OnValueChanged += SliderMoved;
		_moveButtonSlider.OnValueChanged += SliderMoved;
	}
}
