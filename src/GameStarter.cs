using UnityEngine;
using System;

/// <summary>
/// Starts games from the menus of its MenuManager: sets up GameSession and the save slot, then
/// loads the level's scene behind the loading screen. On the title screen the player first walks
/// into the lift; inside a running level the scene that persists across levels is dropped, except
/// for a new multiplayer match, which GameController loads as its next level.
/// </summary>
public class GameStarter : MonoBehaviour
{
	private MenuManager _menuManager;

	private MenuManager menuManager
	{
		get
		{
			if(_menuManager == null)
			{
				for(Transform t = transform; t != null && _menuManager == null; t = t.parent)
				{
					_menuManager = t.GetComponent<MenuManager>();
				}
			}

			return _menuManager;
		}
	}

	/// <summary>
	/// Leaves for the title screen, ending any network game. With save, a single-player or co-op
	/// level in progress is saved first.
	/// </summary>
	public void LoadTitleScreen(bool save = false)
	{
		GameSession session = GameSession.instance;
		bool isCoop = session.gameMode == GameSession.GameMode.Coop;

		if(save && GameController.hasInstance && session.gameMode != GameSession.GameMode.Multiplayer && SaveGameManager.instance.IsSaveSlotSelected(isCoop))
		{
			SaveGameManager.instance.Save(LevelMetadata.instance.currentLevelDetails);
		}

		if(Multiplayer.connectionState != Multiplayer.ConnectionState.Disconnected)
		{
			Multiplayer.Disconnect();
		}

		// The title screen runs one menu set for one player.
		session.gameMode = GameSession.GameMode.SinglePlayer;
		session.connectivity = GameSession.Connectivity.Offline;
		session.numLocalPlayers = 1;
		session.numBots = 0;

		LoadScene(LevelMetadata.instance.titleScreenSceneName);
	}

	/// <summary>
	/// Carries on the selected single-player save from its level.
	/// </summary>
	public void ContinueSinglePlayerGame()
	{
		SaveGame save = SaveGameManager.instance.currentSingleplayerSave;

		if(save == null)
		{
			DebugUtils.LogError("No single player save to continue");
			return;
		}

		GameSession.instance.SetupSessionForSinglePlayer(save.difficulty);
		LoadScene(save.currentLevel);
	}

	public void LoadSinglePlayerGame(int slot)
	{
		LoadSave(false, slot);
	}

	public void LoadCoopGame(int slot)
	{
		LoadSave(true, slot);
	}

	private void LoadSave(bool isCoop, int slot)
	{
		SaveGame save = isCoop ? SaveGameManager.instance.GetMultiplayerSaveGame(slot) : SaveGameManager.instance.GetSingleplayerSaveGame(slot);

		if(save == null)
		{
			DebugUtils.LogError("No save in slot ", slot, " (coop: ", isCoop, ")");
			return;
		}

		SaveGameManager.instance.SelectSlot(isCoop, slot);

		if(isCoop)
		{
			GameSession.instance.SetupSessionForCoop(save.difficulty);
		}
		else
		{
			GameSession.instance.SetupSessionForSinglePlayer(save.difficulty);
		}

		LoadScene(save.currentLevel);
	}

	public void StartNewSinglePlayerGame(int slot, GameSession.Difficulty difficulty)
	{
		GameSession.instance.SetupSessionForSinglePlayer(difficulty);
		StartNewGame(false, slot);
	}

	public void StartNewCoopGame(int slot, GameSession.Difficulty difficulty)
	{
		GameSession.instance.SetupSessionForCoop(difficulty);
		StartNewGame(true, slot);
	}

	/// <summary>
	/// The slot is emptied, so the first level starts fresh and GameController writes the new save.
	/// </summary>
	private void StartNewGame(bool isCoop, int slot)
	{
		SaveGameManager.instance.Clear(isCoop, slot);
		SaveGameManager.instance.SelectSlot(isCoop, slot);

		LoadScene(LevelMetadata.instance.episodes[0].levels[0].sceneName);
	}

	/// <summary>
	/// Local players share the screen; bots fill the other places; the match ends at fragLimit.
	/// </summary>
	public void StartNewMultiplayerGame(GameSession.Connectivity connectivity, GameSession.GameMode gameMode, GameSession.MultiplayerMode multiplayerMode,
		int numLocalPlayers, int numBots, int fragLimit, LevelMetadata.MultiplayerLevelDetails multiplayerLevelDetails)
	{
		GameSession session = GameSession.instance;
		session.SetupSessionForMultiplayer(gameMode, multiplayerMode, connectivity, numLocalPlayers, numBots, fragLimit);
		session.votedMap = multiplayerLevelDetails.sceneName;

		if(GameController.hasInstance)
		{
			// GameController loads the voted map as its next level and sets the match up there.
			ShowLoadingScreen(delegate { GameController.instance.stateMachine.state = GameController.State.LoadingNextLevel; }, true);
		}
		else
		{
			LoadScene(multiplayerLevelDetails.sceneName);
		}
	}

	private void LoadScene(string sceneName)
	{
		DebugUtils.Log("GameStarter loading ", sceneName);

		Action load = delegate
		{
			// The objects kept across levels (GameController and its menus) belong to the running
			// game; the next scene brings its own.
			GameObject levelCommon = GameObject.FindGameObjectWithTag("LevelCommon");

			if(levelCommon != null)
			{
				Destroy(levelCommon);
			}

			ObjectTracker.Clear();
			Routine.KillAllRoutines();
			Time.timeScale = 1f;
			Application.LoadLevel(sceneName);
		};

		if(TitleMenu.hasInstance)
		{
			menuManager.Hide(MenuManager.MenuChangeOption.DismissLogo);
			TitleMenu.instance.PlayEnterElevatorAnimation(delegate { ShowLoadingScreen(load, false); }, GameSession.instance.numLocalPlayers > 1);
		}
		else
		{
			ShowLoadingScreen(load, true);
		}
	}

	/// <summary>
	/// Runs onShown once the loading screen is in, or at once if it already is.
	/// </summary>
	private void ShowLoadingScreen(Action onShown, bool showBlurredShot)
	{
		if(menuManager.currentMenu != null && menuManager.currentMenu == menuManager.loadingMenu)
		{
			onShown();
		}
		else
		{
			menuManager.ShowLoadingScreen(onShown, showBlurredShot);
		}
	}
}
