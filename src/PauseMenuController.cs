/*
 * Runs the pause and title menu. Each time the menu is shown, it enables or disables its buttons
 * from the session state: whether a single-player save exists, whether a player session is
 * running, whether the title screen is present, and whether the game is unlocked. Its handlers
 * continue, quit, return to the title, open the debug scene or show achievements. Quitting and the
 * multiplayer return to the title wait for a confirmation dialog whose OK action does the work.
 */
using UnityEngine;
using System;

public class PauseMenuController : MonoBehaviour
{
	// Outlets.
	[SerializeField]
	public GameStarter _gameStarter;
	
	[SerializeField]
	public Menu pauseMenu;
	
	[SerializeField]
	public SelectSlotController _selectSlotController;
	
	[SerializeField]
	private MenuElement continueButton;
	
	[SerializeField]
	private MenuElement newGameButton;
	
	[SerializeField]
	private MenuElement loadGameButton;
	
	[SerializeField]
	private MenuElement multiplayerButton;
	
	[SerializeField]
	private MenuElement buyFullGameButton;

	[SerializeField]
	private MenuElement quitButton;
	
	[SerializeField]
	private MenuElement backToTitleButton;
	
	[SerializeField]
	private DialogController _googlePlaySignInDialog;
	
	// Lifecycle.
	void Start()
	{
	}
	
	// Callbacks.
	void LoadGameSelected()
	{
		// Records on the shared slot controller that the slot menu was entered to load a game;
		// NewGameSelected records the opposite.
		_selectSlotController.newGameSelected = false;
	}
	
	void NewGameSelected()
	{
		_selectSlotController.newGameSelected = true;
	}
	
	void ContinuePressed()
	{
		// A PlayerManager instance means a session is already running, so hiding the menu resumes
		// it; otherwise the game starter resumes the single-player save.
		if (PlayerManager.hasInstance)
		{
			// Continue game.
			pauseMenu.menuManager.Hide();
		}
		else
		{
			// If demo and next level is a full version level then show the demo screen instead
			// of continuing the game.
			if (!GameSession.isGameUnlocked)
			{
				LevelMetadata.LevelDetails currentLevel = LevelMetadata.instance.GetCurrentLevel(SaveGameManager.instance.currentSave.currentLevel);
				// A null lookup, meaning the saved level is unknown, does not block continuing.
				if (currentLevel != null && currentLevel.fullversionLevel)
				{
					pauseMenu.menuManager.ShowBuyNowScreen();
					// Returning here stops a locked game from starting a full-version level after
					// the buy screen is shown.
					return;
				}
			}
			
			_gameStarter.ContinueSinglePlayerGame();
		}
	}
	
	private void OnQuitPressed()
	{
		Action onOk = delegate {
			DebugUtils.Log("Quitting");
			Application.Quit();
		};
		
		pauseMenu.menuManager.dialogController.ShowDialog(
			"UI_QUIT_TEXT", DialogController.DialogType.OkBack, onOk, null, "UI_QUIT_CONFIRM", "UI_QUIT_BACK");
	}
	
	private void OnBackToTitlePressed()
	{
		// Multiplayer asks for confirmation and loads the title without saving; other modes save
		// and leave at once.
		if (GameSession.instance.gameMode == GameSession.GameMode.Multiplayer)
		{
			Action onOk = delegate {
				_gameStarter.LoadTitleScreen();
			};
			
			pauseMenu.menuManager.dialogController.ShowDialog(
				"UI_BACK_TO_TITLE_TEXT", DialogController.DialogType.OkBack, onOk, null, "UI_DIALOG_OK", "UI_DIALOG_BACK");
		}
		else
		{
			_gameStarter.LoadTitleScreen(save: true);
		}
	}
	
	private void OnMenuHidden()
	{
		DebugUtils.LogWarning("Pause menu hidden: ", pauseMenu.menuManager.beingBroughtInMenu);
		if (TitleMenu.hasInstance)
		{
			TitleMenu.instance.PlayInbetweens = false;
		}
	}
	
	private void OnMenuShown()
	{
		DebugUtils.LogWarning("Pause menu shown: ", pauseMenu.menuManager.beingBroughtInMenu);
		if (TitleMenu.hasInstance)
		{
			// On the title screen, Continue keeps no button bindings; inside a level, Circle and
			// Start are bound so either one resumes play.
			TitleMenu.instance.PlayInbetweens = true;
			
			// Don't handle input on this menu buttons.
			continueButton.boundButtons.Clear();
		}
		else
		{
			// Handle input on this menu buttons.
			continueButton.boundButtons.Add(Gamepad.Button.Circle);
			continueButton.boundButtons.Add(Gamepad.Button.Start);
		}
		
		// Update menu availability based on game type and status.
		bool canContinue = (SaveGameManager.instance.currentSingleplayerSave != null);
		bool hasPlayedMultiplayer = PlayerManager.hasInstance && GameSession.instance.gameMode != GameSession.GameMode.SinglePlayer;
		bool hasPlayedLocalMultiplayer = PlayerManager.hasInstance;
		
		// Example: a web player with a save, outside a level and with no session, gives false,
		// false and false, so Continue is disabled; a GameController instance alone enables it.
		continueButton.elementEnabled = (!Application.isWebPlayer && canContinue) || hasPlayedMultiplayer || GameController.hasInstance;
		newGameButton.elementEnabled = !hasPlayedMultiplayer;
		loadGameButton.elementEnabled = canContinue && !hasPlayedMultiplayer;
		multiplayerButton.elementEnabled = TitleMenu.hasInstance;
		
		if (hasPlayedMultiplayer)
		{
			// In a session that is not single-player, only player index 0's menu may send everyone
			// back to the title.
			backToTitleButton.elementEnabled = (pauseMenu.menuManager.playerIndex == 0);
		}
		else
		{
			backToTitleButton.elementEnabled = hasPlayedLocalMultiplayer;
		}
		
		if (TitleMenu.hasInstance)
		{
			TitleMenu.instance.FadePlayerColour(-1);
		}
		
		// Hide buy full game button if the player already bought the full version.
		if (GameSession.isGameUnlocked)
		{
			// This only disables the button; nothing here enables it again.
			buyFullGameButton.elementEnabled = false;
		}
		
		quitButton.elementEnabled = !hasPlayedLocalMultiplayer;
	}

	private void OnDebugMenuPressed()
	{
		// Teardown order: show the transition camera, drop the network, destroy the LevelCommon
		// object and hide the menu, then load the DebugMenu scene.
		TransitionCamera.instance.Show();
		Network.Disconnect();
		var level = GameObject.FindGameObjectWithTag("LevelCommon");
		Destroy(level);
		pauseMenu.menuManager.Hide();
		Application.LoadLevel("DebugMenu");
	}

	private void ShowAchievements()
	{
		DebugUtils.Log("Show achievements");
		if (!GameSession.isOuyaBuild && !GameSession.isConsoleBuild)
		{
			var gpgManager = (GPGManager) FindObjectOfType(typeof(GPGManager));
			var gpgsMultiplayerManager = (GPGSMultiplayerBackend) FindObjectOfType(typeof(GPGSMultiplayerBackend));
			if (gpgManager != null && gpgsMultiplayerManager != null)
			{
				if (!gpgsMultiplayerManager.isSignedIn)
				{
					_googlePlaySignInDialog.ShowDialog("UI_MULTIPLAYER_NOT_LOGGED_IN_GOOGLE", DialogController.DialogType.OkBack, delegate()
					{
						// While sign-in runs, a dialog with no buttons is shown. On success it is
						// hidden and achievements open; on failure an error dialog is shown on the
						// next frame.
						pauseMenu.menuManager.dialogController.ShowDialog("UI_MULTIPLAYER_CONNECTING_TO_GOOGLE_PLAY", DialogController.DialogType.None);
						gpgsMultiplayerManager.SignIn(delegate(bool successful)
						{
							if (successful)
							{
								pauseMenu.menuManager.dialogController.HideDialog();
								gpgManager.ShowAchievements();
							}
							else
							{
								CoroutineUtils.OnNextFrameCoroutine(delegate()
								{
									pauseMenu.menuManager.dialogController.ShowDialog(
										"UI_ERROR_FAILEDTOAUTHENTICATE", DialogController.DialogType.Back);
								});
							}
						});
					}, null, "UI_MULTIPLAYER_SIGNIN", "UI_DIALOG_BACK",
					SpriteText.Alignment_Type.Center, MenuManager.MenuChangeOption.DoNotRecordHistory);
				}
				else
				{
					gpgManager.ShowAchievements();
				}
			}
		}
	}
	
	// Update.
	void Update()
	{
		// The back key counts only while the pause menu is current: inside a level it closes the
		// menu, elsewhere it quits.
		if (pauseMenu.menuManager.currentMenu == pauseMenu && Input.GetKeyDown(GameSession.BackButton))
		{
			if (GameController.hasInstance)
			{
				pauseMenu.menuManager.Hide();
			}
			else
			{
				DebugUtils.Log("Quitting game");
				Application.Quit();
			}
		}
	}
}
