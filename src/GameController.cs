/*
 * Runs one level's life cycle as a state machine in which each State value has a coroutine that
 * does that phase's work and then sets the next state. Single-player and coop go from setup
 * through play, the end of the level and scores to loading the next scene, then back to Starting.
 * Networked matches also pass through WaitingForPlayers and WaitingForSync, so a joining client
 * can ask the server which state it is in and enter at the matching point. Alongside this, the
 * class tracks which player is the mutant and mirrors that to other peers over RPC. It also hands
 * out spawn points: a networked client asks the server for one and queues the callback until the
 * reply comes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameController : SingletonBehaviour<GameController>
{
	/// <summary>
	/// Phases of a level. OnGameControllerStateRequested sends a state as its int value and
	/// OnGameControllerStateReceived casts it back, so reordering these values changes what the
	/// other peer reads.
	/// </summary>
	public enum State
	{
		Initialising,
		Starting,
		Playing,
		Finishing,
		DisplayScores,
		LoadingNextLevel,
		WaitingForPlayers,
		WaitingForSync,
	}

	/// <summary>
	/// Built in Awake only on the singleton instance. Every routine and RPC here moves the game on
	/// by setting its state.
	/// </summary>
	public FSM<State> stateMachine;

	public float timeRemainingToMatchRestart { get; private set; }

	/// <summary>
	/// Set by RestartLevel and passed to the entrance sequence when Playing is entered, then
	/// cleared straight after.
	/// </summary>
	public bool isRestartingLevel { get; private set; }

	public bool nobodyIsMutant { get { return currentMutantInfo == null; } }

	/// <summary>
	/// The state left at the last transition. StartingRoutine checks it for LoadingNextLevel to
	/// decide whether to run the continue flow, and DisplayScoresRoutine checks it for
	/// WaitingForSync to skip the score delay.
	/// </summary>
	private State _previousState;
	private MultiplayerView _multiplayerView;
	/// <summary>
	/// Null means nobody is the mutant. SetMutant matches this against each PlayerInfo to clear the
	/// old mutant's flag. Entering Playing, or DisplayScores in mutant mode, clears only this field
	/// and leaves the players' flags as they are.
	/// </summary>
	public PlayerInfo currentMutantInfo;
	[SerializeField]
	private float _waitDurationBeforeMatchRestart = 10f;

	/// <summary>
	/// A networked client's pending spawn request: the player it is for and the callback to run
	/// with the position and rotation the server sends back.
	/// </summary>
	public class SpawnRequest
	{
		public PlayerInfo playerInfo;
		public System.Action<Vector3, Quaternion> onRequestFulfilled;

		public SpawnRequest(PlayerInfo pi, System.Action<Vector3, Quaternion> response)
		{
			playerInfo = pi;
			onRequestFulfilled = response;
		}
	}

	/// <summary>
	/// Pending requests in the order they were sent. Replies are matched by position, first in
	/// first out, and not by player.
	/// </summary>
	private List<SpawnRequest> _spawnPositionRequests;

	/// <summary>
	/// Copied from the state machine in LateUpdate every frame, so the current state shows as a
	/// public field.
	/// </summary>
	public State __debugCurrentState;

	public override void Awake()
	{
		base.Awake();

		// Setup runs only when this object is the singleton instance after base.Awake. Any other
		// copy skips it and keeps a null state machine.
		if (this == instance)
		{
			_multiplayerView = GetComponent<MultiplayerView>();

			stateMachine = new FSM<State>(State.Initialising);
			// The enter hook runs on every transition. Each of the eight State values gets its own
			// update routine.
			stateMachine.onStateEnter += OnStateEnter;
			stateMachine.onStateUpdate[State.Initialising] = InitialisingRoutine;
			stateMachine.onStateUpdate[State.Starting] = StartingRoutine;
			stateMachine.onStateUpdate[State.Playing] = PlayingRoutine;
			stateMachine.onStateUpdate[State.Finishing] = FinishingRoutine;
			stateMachine.onStateUpdate[State.DisplayScores] = DisplayScoresRoutine;
			stateMachine.onStateUpdate[State.LoadingNextLevel] = LoadingNextLevelRoutine;
			stateMachine.onStateUpdate[State.WaitingForPlayers] = WaitingForPlayersRoutine;
			stateMachine.onStateUpdate[State.WaitingForSync] = WaitingForSyncRoutine;

			_spawnPositionRequests = new List<SpawnRequest>();

			isRestartingLevel = false;
		}

		DebugUtils.SuppressWarning(_multiplayerView);
		DebugUtils.SuppressWarning(_waitDurationBeforeMatchRestart);
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
	}

	/// <summary>
	/// Applies the mutant rules after a kill and mirrors every change to other peers unless the
	/// session is offline. For example, with no mutant, A kills B while A is alive, so A becomes
	/// the mutant. If B was the mutant and A is also dead, nobody is the mutant. A self-kill
	/// matters only when that player was the mutant, and it frees the role.
	/// </summary>
	public void TrySetMutant(PlayerInfo killerInfo, PlayerInfo victimInfo)
	{
		if (killerInfo == victimInfo)
		{ // If the player killed themselves ...
			if (killerInfo.player.isMutant)
			{ // If the player was the mutant when they died
				SetMutant(null);
				if (!GameSession.isOffline)
				{
					_multiplayerView.RPC("OnRemoteSetMutantNobody", RPCMode.Others);
				}
			}
		}
		else
		{ // The player was killed by someone else
		  // If nobody is the mutant...
			if (nobodyIsMutant && !killerInfo.player.actorHealth.isDead)
			{
				SetMutant(killerInfo);
				if (!GameSession.isOffline)
				{
					_multiplayerView.RPC("OnRemoteSetMutant", RPCMode.Others, killerInfo.multiplayerPlayer);
				}
			}

			// If the victim was the mutant
			if (victimInfo.player.isMutant)
			{
				if (!killerInfo.player.actorHealth.isDead)
				{ // If the killer isn't dead themselves then the killer becomes the mutant
					SetMutant(killerInfo);
					if (!GameSession.isOffline)
					{
						_multiplayerView.RPC("OnRemoteSetMutant", RPCMode.Others, killerInfo.multiplayerPlayer);
					}
				}
				else
				{ // If the killer was also dead then we're back to square one (no mutant)
					SetMutant(null);

					if (!GameSession.isOffline)
					{
						_multiplayerView.RPC("OnRemoteSetMutantNobody", RPCMode.Others);
					}
				}
			}
		}
	}

	/// <summary>
	/// Clears the old mutant's flag, sets the new one's and refreshes the score texts before
	/// currentMutantInfo changes. Then every player is told whether the role was free before this
	/// change.
	/// </summary>
	private void SetMutant(PlayerInfo newMutant)
	{
		List<PlayerInfo> playerInfos = PlayerManager.instance.GetAllPlayerInfos();
		for (int i = 0; i < playerInfos.Count; ++i)
		{
			if (playerInfos[i] == currentMutantInfo)
			{
				playerInfos[i].player.SetIsMutant(false, true);
			}
		}

		if (newMutant != null)
		{
			newMutant.player.SetIsMutant(true, true);
		}

		if (GameSession.isOffline)
		{
			MenuManagerFactory.instance.GetMenuManager(0).scoreMenuController.UpdateTexts();
		}
		else
		{
			MenuManagerFactory.instance.ForEachMenuManager
			(
				(manager) => {
					manager.scoreMenuController.UpdateTexts();
				}
			);
		}

		// Read before the assignment below, so it reports the state from before this change.
		bool nobodyWasMutant = nobodyIsMutant;
		currentMutantInfo = newMutant;
		for (int i = 0; i < playerInfos.Count; ++i)
		{
			playerInfos[i].player.OnMutantHasChanged(nobodyWasMutant);
		}
	}

	/// <summary>
	/// The server's answer arrives as OnRemoteSetMutant or OnRemoteSetMutantNobody.
	/// </summary>
	public void RequestMutantState()
	{
		_multiplayerView.RPC("OnMutantRequestRecieved", RPCMode.Server, Multiplayer.player);
	}

	[RPC]
	public void OnMutantRequestRecieved(MultiplayerPlayer player)
	{
		// Server side: replies only to the player who asked.
		if (nobodyIsMutant)
		{
			_multiplayerView.RPC("OnRemoteSetMutantNobody", player);
		}
		else
		{
			_multiplayerView.RPC("OnRemoteSetMutant", player, currentMutantInfo.multiplayerPlayer);
		}
	}

	[RPC]
	private void OnRemoteSetMutant(MultiplayerPlayer newMutant)
	{
		// If the lookup returns null, this has the same effect as setting nobody as the mutant.
		SetMutant(PlayerManager.instance.GetPlayerInfo(newMutant));
	}

	[RPC]
	private void OnRemoteSetMutantNobody()
	{
		SetMutant(null);
	}

	/// <summary>
	/// One-off effects of entering a state. Playing resets the mutant and, outside multiplayer,
	/// starts the entrance sequence with the restart flag. In multiplayer, DisplayScores has the
	/// host send scores, unlocks an achievement, shows the transition camera and the score menu,
	/// and frees the cursor. WaitingForPlayers swaps every menu for the loading menu.
	/// </summary>
	private void OnStateEnter(State oldState, State newState)
	{
		DebugUtils.Log("Game controller state changed from " + oldState + " to " + newState);

		if (newState == State.Playing)
		{
			currentMutantInfo = null;

			if (GameSession.instance.gameMode != GameSession.GameMode.Multiplayer)
			{
				LevelManager.instance.StartEntranceSequence(isRestartingLevel);
			}

			isRestartingLevel = false;
		}
		else if (newState == State.DisplayScores)
		{
			if (GameSession.isMutant)
			{
				currentMutantInfo = null;
			}
			if (GameSession.instance.gameMode == GameSession.GameMode.Multiplayer)
			{
				if (Multiplayer.isHost)
				{
					ScoreController.instance.SendScoresToAllPlayers();
				}

				GameSession.UnlockAchievement("<ACHIEVEMENT_ID_MULTIPLAYER_MATCH>");

				CameraController.instance.ShowTransitionCamera();
				// A client that synced straight into scores does not get the score menu from this
				// step.
				if (oldState != State.WaitingForSync)
				{
					MenuManagerFactory.instance.ForEachMenuManager(
						(manager) => {
							manager.Show(manager.scoreMenu, MenuManager.MenuChangeOption.DoNotFadeInBlur);
						});
				}
				Screen.lockCursor = false;
			}
		}
		else if (newState == State.WaitingForPlayers)
		{
			CameraController.instance.ShowTransitionCamera();
			MenuManagerFactory.instance.ForEachMenuManager(
				(manager) => {
					manager.Hide();
				});
			MenuManagerFactory.instance.ForEachMenuManager(
				(manager) => {
					manager.Show(	manager.loadingMenu,
									MenuManager.MenuChangeOption.DismissLogo,
									MenuManager.MenuChangeOption.DoNotFadeInBlur,
									MenuManager.MenuChangeOption.DoNotBringInLogo);
				});
		}

		_previousState = oldState;
	}

	void Start()
	{
		// The whole state machine runs as a coroutine on this object, so it stops if this object
		// is deactivated or destroyed. Volumes come from the first global save entry.
		StartCoroutine(stateMachine.UpdateRoutine());

		TastySoundManager.instance.MusicLevel = SaveGameManager.instance.globalSaveData[0].musicVolume;
		TastySoundManager.instance.SoundLevel = SaveGameManager.instance.globalSaveData[0].soundVolume;
	}

	IEnumerator InitialisingRoutine()
	{
		LevelManager.instance.Reset();

		// Only networked multiplayer waits for players first. Everything else, including offline
		// multiplayer, goes straight to Starting.
		if (GameSession.instance.gameMode == GameSession.GameMode.Multiplayer && GameSession.instance.connectivity != GameSession.Connectivity.Offline)
		{
			stateMachine.state = State.WaitingForPlayers;
		}
		else
		{
			stateMachine.state = State.Starting;
		}

		yield break;
	}

	IEnumerator StartingRoutine()
	{
		DebugUtils.Log("Game controller starting routine begin");

		LevelManager.instance.Reset();

		// When local player 0 already exists, as after RestartLevel, cameras and players are not
		// created again.
		if (PlayerManager.instance.GetLocalPlayer(0) == null)
		{
			CameraController.instance.CreatePlayerCameras();
			PlayerManager.instance.SpawnLocalPlayers();
		}

		if (GameSession.instance.gameMode != GameSession.GameMode.Multiplayer)
		{
			// A save made for this very scene restores each local player's data. Otherwise a new
			// save is written for the current level.
			if (SaveGameManager.instance.currentSave != null && SaveGameManager.instance.currentSave.currentLevel == Application.loadedLevelName)
			{
				for (int i = 0; i < GameSession.instance.numLocalPlayers; ++i)
				{
					Player player = PlayerManager.instance.GetLocalPlayer(i);
					if (player != null)
					{
						player.LoadFromSaveData(SaveGameManager.instance.currentSave.players[i]);
					}
				}
			}
			else
			{
				CreateSaveGame();
			}
		}

		// Runs only after finishing a level outside multiplayer. Every menu manager shows a
		// continue button, and the loop waits until the click count reaches the manager count, so
		// each split-screen player has to confirm.
		if (GameSession.instance.gameMode != GameSession.GameMode.Multiplayer && _previousState == State.LoadingNextLevel)
		{
			int clickedContinue = 0;
			MenuManagerFactory.instance.ForEachMenuManager(
				(manager) =>
				{
					manager.endOfLevelController.ShowContinueButton(() =>
					{
						++clickedContinue;
						// With more than one manager, a player who has clicked sees a waiting
						// dialog until the count is reached.
						if (MenuManagerFactory.instance.Count != 1)
						{
							manager.dialogController.ShowDialog(
								"UI_WAITING_FOR_PLAYERS",
								DialogController.DialogType.None,
								null,
								null,
								"UI_DIALOG_OK",
								"UI_DIALOG_BACK",
								SpriteText.Alignment_Type.Center,
								MenuManager.MenuChangeOption.DoNotBringInLogo
							);
						}
					});
				}
			);
			while (clickedContinue < MenuManagerFactory.instance.Count)
			{
				yield return null;
			}

			if (GameSession.instance.gameMode == GameSession.GameMode.SinglePlayer)
			{
				Ads.instance.ShowAd();
				// ShowAd gets one frame before isAdShowing is polled.
				yield return 0;
				while (Ads.instance.isAdShowing)
				{
					yield return 0;
				}
			}

			// A locked game stops before a full-version level. After a 0.25 s real-time pause the
			// buy screen is shown, and the routine waits until the game is unlocked.
			if(!GameSession.isGameUnlocked && LevelMetadata.instance.currentLevelDetails.fullversionLevel)
			{
				yield return CoroutineUtils.WaitForRealSeconds(0.25f);
				MenuManagerFactory.instance.ForEachMenuManager(
					(manager) => {
						manager.ShowBuyNowScreen();
					});
				while(!GameSession.isGameUnlocked)
				{
					yield return null;
				}
			}
		}

		MusicManager.instance.StartLevelMusic();

		ScoreController.instance.ResetScores();
		// Scores are reset locally first, and a connected multiplayer client then asks the host
		// for its copy.
		if (GameSession.instance.gameMode == GameSession.GameMode.Multiplayer && !Multiplayer.isHost && Multiplayer.isConnected)
		{
			ScoreController.instance.RequestScores();
		}

		MenuManagerFactory.instance.ForEachMenuManager (
			(manager) =>
			{
				manager.Hide();
			}
		);

		MenuManagerFactory.instance.RegenerateMenuManagers();

		// In mutant mode the host or an offline game announces the free-for-all. A client asks the
		// server who the mutant is instead.
		if (GameSession.isMutant)
		{
			if (Multiplayer.isHost || GameSession.isOffline)
			{
				CameraController.instance.playerHUDs[0].ShowCenterMessage(Language.Get("HUD_FREE_FOR_ALL"), 3f, Color.yellow);
			}
			else
			{
				RequestMutantState();
			}
		}

		stateMachine.state = State.Playing;

		yield break;
	}

	/// <summary>
	/// Acts only offline and only when no menu is open. An invite shows its dialog, while an
	/// accepted invite loads the title screen and waits as long as the status stays accepted.
	/// Leaving Playing is done by EndLevel, GameOver, RestartLevel or the remote game-over RPC.
	/// </summary>
	IEnumerator PlayingRoutine()
	{
		MenuManager menuManager = MenuManagerFactory.instance.GetMenuManager();
		if(GameSession.instance.connectivity == GameSession.Connectivity.Offline && menuManager != null && !menuManager.isOpen)
		{
			switch (GameSession.instance.inviteStatus)
			{
			case GameSession.InviteStatus.Invited:
				GameSession.instance.ShowInviteDialog();
				break;
			case GameSession.InviteStatus.InviteAccepted:
					menuManager.gameStarter.LoadTitleScreen(false);
					while (GameSession.instance.inviteStatus == GameSession.InviteStatus.InviteAccepted)
					{
						yield return null;
					}
				break;
			}
		}
	}

	IEnumerator FinishingRoutine()
	{
		if (GameSession.instance.gameMode != GameSession.GameMode.Multiplayer)
		{
			// Before a cutscene, play drops to one full-screen menu manager, and the loading
			// screen callback moves the machine on; the loop waits for that. The last level of an
			// episode has no next level and ends as any other level does.
			LevelMetadata.LevelDetails nextLevel = LevelMetadata.instance.GetNextLevel(LevelMetadata.instance.currentLevelDetails);
			if(nextLevel != null && nextLevel.isCutscene)
			{
				MenuManagerFactory.instance.RegenerateMenuManagers(1);
				MenuManager menuManager = MenuManagerFactory.instance.GetMenuManager(0);

				CameraController.RemoveCameraSplitScreen(menuManager.camera);
				menuManager.ShowLoadingScreen( () => stateMachine.state = State.LoadingNextLevel );

				DebugUtils.Log("Finished the game on ", GameSession.instance.difficulty, " difficulty");
				GameSession.UnlockAchievement("<ACHIEVEMENT_ID_FINISH_GAME>");
				// The >= checks use enum order, so any difficulty at or above Hard unlocks the
				// first achievement. The last achievement needs exactly Nightmare.
				if (GameSession.instance.difficulty >= GameSession.Difficulty.Hard)
				{
					GameSession.UnlockAchievement("<ACHIEVEMENT_ID_FINISH_HARD>");
				}
				if(GameSession.instance.difficulty >= GameSession.Difficulty.Nightmare)
				{
					GameSession.UnlockAchievement("<ACHIEVEMENT_ID_FINISH_NIGHTMARE>");
				}
				if (GameSession.instance.difficulty == GameSession.Difficulty.Nightmare)
				{
					GameSession.UnlockAchievement("<ACHIEVEMENT_ID_FINISH_NIGHTMARE_ONLY>");
				}

				while(stateMachine.state == State.Finishing)
				{
					yield return null;
				}
			}
			else
			{
				// Any other level plays its exit sequence to the end before the scores.
				yield return LevelManager.instance.StartExitSequence();

				stateMachine.state = State.DisplayScores;
			}
		}
		else
		{
			// Multiplayer tears down cameras, players, tracked objects and decals at once, then
			// drops to one full-screen manager for the scores.
			CameraController.instance.DestroyPlayerCameras();
			PlayerManager.instance.DestroyPlayerObjects();
			ObjectTracker.Clear();
			DecalManager.instance.Reset();

			MenuManagerFactory.instance.RegenerateMenuManagers(1);
			CameraController.RemoveCameraSplitScreen(MenuManagerFactory.instance.GetMenuManager(0).camera);
			stateMachine.state = State.DisplayScores;
		}

		yield break;
	}

	/// <summary>
	/// In multiplayer it waits 5 s unless it synced in, shows an ad, then offers the offline map
	/// menu (bots or split-screen) or starts an online map vote. It then idles, and the menus or
	/// OnMapVotingResults set LoadingNextLevel. Single-player and coop wait until every manager's
	/// end-of-level screen has reported back.
	/// </summary>
	IEnumerator DisplayScoresRoutine()
	{
		MusicManager.instance.StopLevelMusic();
		MusicManager.instance.StartLevelEndMusic();

		if (GameSession.instance.gameMode == GameSession.GameMode.Multiplayer)
		{
			if (_previousState != State.WaitingForSync)
			{
				yield return new WaitForSeconds(5f);
			}
			Ads.instance.ShowAd();
			yield return 0;

			if(GameSession.instance.connectivity == GameSession.Connectivity.Offline)
			{
				if(GameSession.instance.numBots > 0)
				{
					MenuManagerFactory.instance.ForEachMenuManager(
						(manager) => {
							manager.Show(manager.botmatchMapMenu, MenuManager.MenuChangeOption.DoNotFadeInBlur);
						}
					);
				}
				else
				{
					MenuManagerFactory.instance.ForEachMenuManager(
						(manager) => {
							manager.Show(manager.splitScreenDeathmatchMenu, MenuManager.MenuChangeOption.DoNotFadeInBlur);
						}
					);
				}
			}
			else
			{
				MultiplayerVotingSystem.instance.BeginPoll();
				// Removed again in OnMapVotingResults once a map poll result arrives.
				MultiplayerVotingSystem.instance.onVotingResults += OnMapVotingResults;

				MenuManagerFactory.instance.ForEachMenuManager(
					(manager) => {
						manager.Show(manager.votingMenu, MenuManager.MenuChangeOption.DoNotFadeInBlur);
					}
				);
			}

			// Never exits; the next state is set by another method.
			while (true)
			{
				yield return null;
			}
		}
		else
		{
			int endLevelScreensIn = 0;
			MenuManagerFactory.instance.ForEachMenuManager(
				(manager) =>
				{
					manager.endOfLevelController.ShowEndOfLevelScreen(() => ++endLevelScreensIn);
				}
			);
			while(endLevelScreensIn < MenuManagerFactory.instance.Count)
			{
				yield return null;
			}
		}

		stateMachine.state = State.LoadingNextLevel;

		yield break;
	}

	IEnumerator LoadingNextLevelRoutine()
	{
		string nextSceneName;
		if(GameSession.instance.gameMode == GameSession.GameMode.Multiplayer)
		{
			nextSceneName = GameSession.instance.votedMap;
		}
		else
		{
			LevelMetadata.LevelDetails nextLevelDetails = LevelMetadata.instance.GetNextLevel(LevelMetadata.instance.currentLevelDetails);
			// After the last level of an episode the game goes back to the title screen, whose
			// load ends this level's objects and this routine with them.
			if(nextLevelDetails == null)
			{
				MenuManagerFactory.instance.GetMenuManager().gameStarter.LoadTitleScreen();
				while(true)
				{
					yield return null;
				}
			}
			nextSceneName = nextLevelDetails.sceneName;
			// When a save slot is selected, the save records the next level's details before the
			// scene changes.
			if(SaveGameManager.instance.IsSaveSlotSelected(GameSession.instance.gameMode == GameSession.GameMode.Coop))
			{
				SaveGameManager.instance.Save(nextLevelDetails);
			}
		}

		ObjectTracker.Clear();
		DecalManager.instance.Reset();
		ScoreController.instance.ResetScores();
		GameSession.instance.ResetPlayerReadyMessages();

		// Other routines are stopped, then one frame passes before the Transition scene loads and
		// another before the next scene loads asynchronously.
		Routine.KillAllRoutines();

		yield return null;

		Application.LoadLevel("Transition");

		yield return null;

		DebugUtils.Log("Loading next level: ", nextSceneName);
		yield return Application.LoadLevelAsync(nextSceneName);

		// Multiplayer goes back through Initialising so a networked game waits for players again;
		// other modes go straight to Starting.
		if (GameSession.instance.gameMode == GameSession.GameMode.Multiplayer)
		{
			stateMachine.state = State.Initialising;
		}
		else
		{
			stateMachine.state = State.Starting;
		}

		yield break;
	}

	IEnumerator WaitingForSyncRoutine()
	{
		// This call also sets WaitingForSync again before the request is sent, and the routine
		// then pauses 0.5 s of real time.
		RequestGameControllerState();
		yield return CoroutineUtils.WaitForRealSeconds(0.5f);
	}

	/// <summary>
	/// A connected host that has not joined yet joins itself. A client that has not joined asks for
	/// the server's state and leaves the rest to WaitingForSync. When online but not connected, an
	/// error is shown and the routine idles. Fully offline, it falls through to Starting.
	/// </summary>
	IEnumerator WaitingForPlayersRoutine()
	{
		if (Multiplayer.isConnected)
		{
			if (Multiplayer.player.state == MultiplayerPlayer.ConnectionState.WaitingToJoin)
			{
				if (Multiplayer.isHost)
				{
					Multiplayer.RequestJoin();
				}
				else
				{
					RequestGameControllerState();
					yield break;
				}
			}

			bool waitingForPlayers = true;

			while (waitingForPlayers)
			{
				GameSession.instance.SendPlayerReadyMessage();

				bool allPlayersReady = true;

				foreach (MultiplayerPlayer player in Multiplayer.players)
				{
					if (player.state != MultiplayerPlayer.ConnectionState.Connected)
					{
						allPlayersReady = false;
					}
				}

				// For example, if everyone is Connected but the session does not yet report all
				// players ready, it sends again after 0.5 s.
				waitingForPlayers = !allPlayersReady || !GameSession.instance.allPlayersReady;

				yield return CoroutineUtils.WaitForRealSeconds(0.5f);
			}
		}
		else if(GameSession.instance.connectivity != GameSession.Connectivity.Offline)
		{
			StartCoroutine ( ShowConnectionError(Multiplayer.Error.FailedToConnect) );
			while(true)
			{
				yield return null;
			}
		}

		stateMachine.state = State.Starting;

		yield break;
	}

	public void EndLevel()
	{
		// Ignored unless playing, so repeated calls finish the level only once.
		if (stateMachine.state == State.Playing)
		{
			stateMachine.state = State.Finishing;
		}
	}

	/// <summary>
	/// Resets tracked objects and AI node occupants and sends OnRestartLevel to every active
	/// GameObject. It then reloads local players from the current save (bounded by its player
	/// array) and re-enters Starting, whose entrance sequence sees isRestartingLevel.
	/// </summary>
	public void RestartLevel()
	{
		if (stateMachine.state == State.Playing)
		{
			isRestartingLevel = true;
			ObjectTracker.Reset();

			if(AINodeMap.hasInstance)
			{
				AINodeMap.instance.ResetOccupants();
			}

			var sceneObjects = GameObject.FindObjectsOfType(typeof(GameObject));

			foreach (var sceneObject in sceneObjects)
			{
				(sceneObject as GameObject).SendMessage("OnRestartLevel", SendMessageOptions.DontRequireReceiver);
			}

			SaveGame saveData = SaveGameManager.instance.currentSave;
			if (saveData != null)
			{
				for (int i = 0; i < GameSession.instance.numLocalPlayers; ++i)
				{
					Player player = PlayerManager.instance.GetLocalPlayer(i);
					if (player != null && i < saveData.players.Length)
					{
						player.LoadFromSaveData(saveData.players[i]);
					}
				}
			}

			stateMachine.state = State.Starting;
		}
	}

	[RPC]
	private void OnRemoteGameOver()
	{
		// Sets Finishing without checking the current state.
		stateMachine.state = State.Finishing;
	}

	public void GameOver()
	{
		// Acts only offline or on the host, and only from Playing. The host also tells the others
		// and pushes the final scores.
		if (GameSession.instance.connectivity == GameSession.Connectivity.Offline || Multiplayer.isHost)
		{
			if (stateMachine.state == State.Playing)
			{
				stateMachine.state = State.Finishing;

				if (GameSession.instance.connectivity != GameSession.Connectivity.Offline)
				{
					_multiplayerView.RPC("OnRemoteGameOver", RPCMode.Others);

					ScoreController.instance.SendScoresToAllPlayers();
				}
			}
		}
	}

	IEnumerator ShowConnectionError(Multiplayer.Error error)
	{
		MenuManager manager = MenuManagerFactory.instance.GetMenuManager();
		GameStarter gameStarter = manager.transform.GetComponentInChildren<GameStarter>();

		// The dialog key is built from the error name; for example, FailedToConnect becomes
		// UI_ERROR_FAILEDTOCONNECT. OK returns to the title screen.
		manager.dialogController.ShowDialog("UI_ERROR_" + error.ToString().ToUpper(),
			DialogController.DialogType.Ok,
			() => {
				gameStarter.LoadTitleScreen(false);
		});

		yield break;
	}

	private void OnMultiplayerDisconnected(Multiplayer.Error error)
	{
		// A NoError disconnect is silent; any other error shows the dialog.
		switch (error)
		{
			case Multiplayer.Error.NoError:
				break;
			default:
				StartCoroutine(ShowConnectionError(error));
			break;
		}
	}

	[RPC]
	private void OnClientRequestSpawnPosition(MultiplayerPlayer player)
	{
		// Server side: works out a spawn point for the player who asked and sends it back only to
		// that player.
		PlayerInfo info = PlayerManager.instance.GetPlayerInfo(player);
		if (info != null)
		{
			Vector3 position;
			Quaternion rotation;
			GetSpawnPosition(info, out position, out rotation);
			DebugUtils.Log("Issuing spawn point to player ", player.playerIndex, " - ", player.name, " at ", position,
				" / ", rotation);
			_multiplayerView.RPC("OnServerIssueSpawnPosition", player, position, rotation);
		}
		else
		{
			DebugUtils.LogError("Request for spawn point for non existant player!");
		}
	}

	[RPC]
	private void OnServerIssueSpawnPosition(Vector3 spawnPosition, Quaternion spawnRotation)
	{
		// Always answers the oldest request, whichever player the reply was meant for.
		if(_spawnPositionRequests.Count > 0)
		{
			_spawnPositionRequests[0].onRequestFulfilled(spawnPosition, spawnRotation);
			_spawnPositionRequests.RemoveAt(0);
		}
		else
		{
			DebugUtils.LogWarning("Spawn position issued from server but not requested!");
		}
	}

	public void RequestSpawnPoint(PlayerInfo playerInfo, System.Action<Vector3, Quaternion> onRequestFulfilled)
	{
		// A networked client queues the callback and asks the server. The host and offline games
		// work out the spawn point and call back within this same call.
		if (GameSession.instance.connectivity != GameSession.Connectivity.Offline && !Multiplayer.isHost)
		{
			_multiplayerView.RPC("OnClientRequestSpawnPosition", RPCMode.Server, playerInfo.multiplayerPlayer);
			_spawnPositionRequests.Add(new SpawnRequest(playerInfo, onRequestFulfilled));
		}
		else
		{
			Vector3 position;
			Quaternion rotation;
			GetSpawnPosition(playerInfo, out position, out rotation);

			onRequestFulfilled(position, rotation);
		}
	}

	private void GetSpawnPosition(PlayerInfo playerInfo, out Vector3 position, out Quaternion rotation)
	{
		DebugUtils.Log("Calculating spawn position for ", playerInfo.name);

		Transform spawnPoint = LevelManager.instance.GetSpawnPosition(playerInfo);

		position = spawnPoint.position;
		rotation = spawnPoint.rotation;

		// In coop, players need to be moved to their specific spawn locations
		if (GameSession.instance.gameMode == GameSession.GameMode.Coop)
		{
			List<PlayerInfo> playerList = PlayerManager.instance.GetAllPlayerInfos();
			int index = playerList.IndexOf(playerInfo);

			Vector3 spawnPosition = Vector3.zero;
			// Corners in the spawn point's local axes: index 0 gives (-1.5, -1.5), 1 gives (1.5,
			// -1.5), 2 gives (-1.5, 1.5) and 3 gives (1.5, 1.5). Index 4 wraps back to index 0's
			// corner. If the player is missing from the list, IndexOf returns -1, and the C#
			// remainder then makes x -4.5 and z -1.5.
			spawnPosition.x = 1.5f * ((index % 2) * 2 - 1);
			spawnPosition.z = 1.5f * (((index / 2) % 2) * 2 - 1);

			// TransformDirection applies only the spawn point's rotation, so the 1.5 offsets are
			// not scaled.
			position += spawnPoint.TransformDirection(spawnPosition);
		}

		// Nudge the position slightly on the horizontal axes
		position.x += 0.001f;
		position.z += 0.001f;
	}

	private void OnMapVotingResults(int result)
	{
		// Only a map poll result received during DisplayScores counts. It unsubscribes, and every
		// menu shows a loading screen whose callback moves to LoadingNextLevel, which loads the
		// voted map. Results from other polls leave the subscription in place.
		if (stateMachine.state == State.DisplayScores)
		{
			if (MultiplayerVotingSystem.instance.isMapPoll)
			{
				MultiplayerVotingSystem.instance.onVotingResults -= OnMapVotingResults;
				MenuManagerFactory.instance.ForEachMenuManager(
					(manager) => {
						manager.ShowLoadingScreen(() => stateMachine.state = State.LoadingNextLevel);
					}
				);
			}
		}
		else
		{
			DebugUtils.LogError("Received results from a map vote but not in display scores?");
		}
	}

	[RPC]
	private void OnGameControllerStateRequested(MultiplayerPlayer fromPlayer)
	{
		// Server side: sends its own state back to the player who asked, as an int.
		_multiplayerView.RPC("OnGameControllerStateReceived", fromPlayer, (int)stateMachine.state);
	}

	[RPC]
	private void OnGameControllerStateReceived(int stateInt)
	{
		// Acts only while still in WaitingForSync, so late or repeated replies are dropped. A
		// level change can be joined only if the voted map is already loaded. The end phases go to
		// scores, phases before play wait for players, and Starting or Playing go to Starting.
		if (stateMachine.state == State.WaitingForSync)
		{
			Multiplayer.RequestJoin();

			State state = (State)stateInt;

			switch (state)
			{
				case State.LoadingNextLevel:
					if(GameSession.instance.votedMap != Application.loadedLevelName)
					{
						DebugUtils.LogError("UH OH! Tried to join the game whilst the server was switching level?");
						Multiplayer.Disconnect();
					}
					else
					{
						stateMachine.state = State.WaitingForPlayers;
					}
					break;
				case State.Finishing:
				case State.DisplayScores:
					stateMachine.state = State.DisplayScores;
					break;
				case State.Initialising:
				case State.WaitingForPlayers:
				case State.WaitingForSync:
					stateMachine.state = State.WaitingForPlayers;
					break;
				default:
					stateMachine.state = State.Starting;
					break;
			}
		}
	}

	private void RequestGameControllerState()
	{
		// WaitingForSync is set before sending so that the reply is accepted.
		stateMachine.state = State.WaitingForSync;
		_multiplayerView.RPC("OnGameControllerStateRequested", RPCMode.Server, Multiplayer.player);
	}

	private void CreateSaveGame()
	{
		// Writes a save only when a slot is selected for the current mode, and records the current
		// level.
		if (SaveGameManager.instance.IsSaveSlotSelected(GameSession.instance.gameMode == GameSession.GameMode.Coop))
		{
			SaveGameManager.instance.Save(LevelMetadata.instance.currentLevelDetails);
		}
	}

	void LateUpdate()
	{
		__debugCurrentState = stateMachine.state;
	}

	private void OnMultiplayerHostMigrated(MultiplayerPlayer newHost)
	{
		// The queue is copied and cleared first because RequestSpawnPoint adds client requests
		// back. Each request is then sent to the new server, or worked out locally if this peer is
		// now the host.
		List<SpawnRequest> tempSpawnPositionRequests = new List<SpawnRequest>(_spawnPositionRequests);
		_spawnPositionRequests.Clear();

		foreach (SpawnRequest spawnRequest in tempSpawnPositionRequests)
		{
			RequestSpawnPoint(spawnRequest.playerInfo, spawnRequest.onRequestFulfilled);
		}
	}

	[RPC]
	private void OnNetworkedExplosionCreated(int prefabIndex, int viewID, Vector3 position, float damage, int weaponIndex)
	{
		// Receiving side: when the prefab or the owner cannot be found on this peer, no explosion
		// is created.
		GameObject prefabToSpawn = MultiplayerPrefabList.instance.GetPrefabFromIndex(prefabIndex);
		MultiplayerView owner = MultiplayerView.Find(viewID);
		if(prefabToSpawn != null && owner != null)
		{
			Actor ownerActor = owner.GetComponent<Actor>();
			GameObject explosion = ObjectTracker.TrackedInstantiate(prefabToSpawn, position, prefabToSpawn.transform.rotation);
			Explosion explosionComponent = explosion.GetComponent<Explosion>();

			if(explosionComponent != null)
			{
				explosionComponent.damage = damage;
				explosionComponent.owner = ownerActor;
				explosionComponent.weaponIndex = weaponIndex;
			}
		}
	}

	public void CreateNetworkedExplosion(GameObject explosionPrefab, Actor owner, Vector3 position, float damage, int weaponIndex)
	{
		if (explosionPrefab == null || owner == null)
		{
			DebugUtils.LogError("Explosion prefab or owner is null");
			return;
		}

		int prefabIndex = MultiplayerPrefabList.instance.GetPrefabIndex(explosionPrefab);
		MultiplayerView ownerMultiplayerView = owner.GetComponent<MultiplayerView>();
		// An index of -1 means the prefab is not on the sync list. This method only notifies other
		// peers and creates nothing on the peer that calls it.
		if(prefabIndex != -1 && ownerMultiplayerView != null)
		{
			_multiplayerView.RPC
			(
				"OnNetworkedExplosionCreated",
				RPCMode.Others,
				prefabIndex,
				ownerMultiplayerView.viewID,
				position,
				damage,
				weaponIndex
			);
		}
		else
		{
			DebugUtils.LogError("Prefab ", explosionPrefab.name, " not on sync list or ",
				owner.name, " has no multiplayer view");
		}
	}

	void OnApplicationPause(bool paused)
	{
		// In offline play, pausing the app opens the pause menu on each manager that is not
		// already open.
		if(paused && stateMachine.state == State.Playing && GameSession.instance.connectivity == GameSession.Connectivity.Offline)
		{
			MenuManagerFactory.instance.ForEachMenuManager(
				(manager) => {
					if (!manager.isOpen)
					{
						manager.Show(manager.pauseMenu);
					}
				});
		}
	}
}
