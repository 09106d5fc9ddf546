/*
 * Holds the settings of the current play session (mode, connectivity, difficulty, player and bot
 * counts) on one object kept across scene loads, which other code reads mostly through static
 * shorthand properties. The Setup methods fill these fields for single player, coop or
 * multiplayer. In multiplayer a client calls RequestSessionDetailsFromHost, and the host answers
 * by RPC with mode, frag limit, voted map and compatibility version, then replays its ready state.
 * Ready, colour and unlock flags travel by RPC into private collections that Awake creates, so
 * those paths depend on Awake having run on the kept instance.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GameSession : SingletonBehaviour<GameSession> {
	// Offline means singleplayer or splitscreen
	public enum Connectivity {
		Offline, LAN, Online
	}

	public enum MultiplayerMode {
		Deathmatch, 
		Instakill,
		Mutant
	}

	public enum GameMode {
		SinglePlayer,
		Coop,
		Multiplayer
	}

	public enum Difficulty {
		Easy = 0,
		Medium = 1,
		Hard = 2,
		Nightmare = 3
	}
	
	public event Action OnSessionDetailsReceived;

	public bool enableBotAI = true;
	public GameMode gameMode;
	public MultiplayerMode multiplayerMode;
	public bool isObserver;
	public bool autoEnableBots;
	public int numLocalPlayers = 1;
	public int fragLimit = 1;
	public int playerLimit = 6;
	public Connectivity connectivity;
	public Difficulty difficulty;
	public int numBots;
	public string votedMap {get;set;}
	public bool useTabletSplitScreenInEditor = true;

	/// <summary>
	/// Stores player indices, not player objects, so ready checks compare playerIndex values.
	/// </summary>
	private HashSet<int> _readyPlayers;
	private MultiplayerView _multiplayerView;
	/// <summary>
	/// Filled only by colours that other players send; the local player's colours are always read
	/// from save data in GetMultiplayerColours.
	/// </summary>
	private Dictionary<MultiplayerPlayer, PlayerColours> _playerColours;
	/// <summary>
	/// One unlock flag per remote player, set by OnRemoteFullGameSet and read by
	/// anyClientsUnlockedGame.
	/// </summary>
	private Dictionary<MultiplayerPlayer, bool> _fullGameClients;

	public static bool isOffline {
		get {
			return instance.connectivity == Connectivity.Offline;
		}
	}

	/// <summary>
	/// Bots only count in Multiplayer mode, so a leftover numBots from an earlier session does not
	/// make a coop game a botmatch.
	/// </summary>
	public static bool isBotmatch {
		get {
			return instance.gameMode == GameMode.Multiplayer && instance.numBots > 0;
		}
	}

	public static bool isInstakill {
		get {
			return instance.gameMode == GameMode.Multiplayer && instance.multiplayerMode == MultiplayerMode.Instakill;
		}
	}

	public static bool isDeathmatch {
		get {
			return instance.gameMode == GameMode.Multiplayer && instance.multiplayerMode == MultiplayerMode.Deathmatch;
		}
	}

	public static bool isMutant {
		get {
			return instance.gameMode == GameMode.Multiplayer && instance.multiplayerMode == MultiplayerMode.Mutant;
		}
	}

	public static KeyCode BackButton {
		get {
			// Checked first, so on OUYA the editor and Escape cases are never reached.
			if (isOuyaBuild) {
				return KeyCode.None;
			}
			if (Application.isEditor) {
				return KeyCode.Backspace;
			}
			else {
				return KeyCode.Escape;
			}
		}
	}

	/// <summary>
	/// Set once in Awake from the "platform" build pref, and false before that.
	/// </summary>
	public static bool isOuyaBuild {
		get;
		private set;
	}

	public static bool isConsoleBuild {
		get {
			return BuildPrefs.GetBool("isConsoleBuild", false);
		}
	}

	public static bool isGameUnlocked {
		get {
			// Builds other than OUYA always count as unlocked; OUYA reads the purchase flag from
			// the first global save slot.
			if (isOuyaBuild) {
				return SaveGameManager.instance.globalSaveData[0].boughtFullGameOnOUYA;
			}

			return true;
		}
	}

	// This is for Multiplayer ONLY, and will be called by the game lead (host).  If any of the clients unlocked the full game, then everybody in the session can
	// play through the full set of maps, even if the host didn't unlock the game.
	public bool anyClientsUnlockedGame {
		get {
			if (isGameUnlocked) {
				return true;
			}

			// With two clients mapped to false and one to true, this returns true.
			return _fullGameClients.ContainsValue(true);
		}
	}

	public bool isTabletSplitScreen {
		get {
			// Both conditions must pass: not OUYA, and the pref, which defaults to true when
			// missing, still enabled. Only then does exactly two local players count.
			if (isOuyaBuild || !BuildPrefs.GetBool("isTabletSplitScreen", true)) {
				return false;
			}

			return numLocalPlayers == 2;
		}
	}

	public static LevelMetadata.DifficultyMultipliers CurrentDifficultyMultipliers {
		get {
			// With no session object yet, fresh default multipliers are returned rather than a
			// level's set.
			if (!GameSession.hasInstance){
				return new LevelMetadata.DifficultyMultipliers();
			}

			switch (instance.difficulty){
			case Difficulty.Easy:
				return LevelMetadata.instance.easyDifficultyMultipliers;
			case Difficulty.Medium:
				// Medium uses the level's "normal" multipliers.
				return LevelMetadata.instance.normalDifficultyMultipliers;
			case Difficulty.Hard:
				return LevelMetadata.instance.hardDifficultyMultipliers;
			case Difficulty.Nightmare:
				return LevelMetadata.instance.nightmareDifficultyMultipliers;
			}
			// Reached only for an int cast to Difficulty outside the four defined values.
			return null;
		}
	}

	public static string networkCompatibilityVersion {
		get {
			// The version is picked by backend type and compared as an exact string against the
			// host's in OnSessionDetailsRequestResponse; any other backend falls back to "1.1".
			if (Multiplayer.backend is UnityMultiplayerBackend) {
				return BuildPrefs.GetString("unityNetworkCompatibilityVersion", "1.1");
			}
			else if (Multiplayer.backend is GameCenterMultiplayerBackend) {
				return BuildPrefs.GetString("gameCenterNetworkCompatibilityVersion", "1.1");
			}
			else if (Multiplayer.backend is GPGSMultiplayerBackend) {
				return BuildPrefs.GetString("googlePlayNetworkCompatibilityVersion", "1.2");
			}
			return "1.1";
		}
	}
	
	#region Setup
	public void SetupSessionForSinglePlayer(Difficulty difficulty) {
		gameMode = GameMode.SinglePlayer;
		connectivity = Connectivity.Offline;
		numLocalPlayers = 1;
		this.difficulty = difficulty;
		// Single player clears bots; coop does not set numBots, so it keeps whatever the last
		// session left.
		numBots = 0;
		Analytics.Event("SinglePlayerGame:"+difficulty.ToString());
	}
	
	public void SetupSessionForCoop(Difficulty difficulty) {
		gameMode = GameMode.Coop;
		connectivity = Connectivity.Offline;
		numLocalPlayers = 2;
		this.difficulty = difficulty;
		DisableScreenRotation();
		Analytics.Event("CoopGame:"+difficulty.ToString());
	}

	public void SetupSessionForMultiplayer(GameMode gameMode, MultiplayerMode multiplayerMode, Connectivity connectivity, int numPlayers, int numBots, int fragLimit) {
		this.multiplayerMode = multiplayerMode;
		this.gameMode = gameMode;
		this.connectivity = connectivity;
		this.numBots = numBots;
		this.fragLimit = fragLimit;
		numLocalPlayers = numPlayers;
		enableBotAI = true;

		// For example, 2 local players with 0 bots locks the orientation, while 2 players with 1
		// bot leave it as it was.
		if (numLocalPlayers > 1 && numBots < 1) {
			DisableScreenRotation();
		}

		Analytics.Event("MultiplayerGame:"+connectivity.ToString());
	}
	#endregion
	
	public override void Awake() {
		base.Awake();
		// A duplicate instance skips all setup, so its collections stay null.
		if (this == instance) {
			DontDestroyOnLoad(gameObject);

			_multiplayerView = GetComponent<MultiplayerView>();
			votedMap = string.Empty;
			_readyPlayers = new HashSet<int>();
			_playerColours = new Dictionary<MultiplayerPlayer, PlayerColours>();
			_fullGameClients = new Dictionary<MultiplayerPlayer, bool>();

			isOuyaBuild = BuildPrefs.GetString("platform",string.Empty) == "OUYA";
			if (isOuyaBuild) {
				Debug.Log("<<<<<<<<<<  RETRIVING RESOURCES... >>>>>>>>");
			}
		}
	}
	
	/// <summary>
	/// Runs as a coroutine: analytics and rotation are set up first, then it waits one frame and,
	/// on OUYA, one frame at a time until IAP setup reports complete.
	/// </summary>
	IEnumerator Start() {
		//init flurry
		if (BuildPrefs.HasKey("flurryKey")) {
			FlurryAnalyticsBackend.Init(BuildPrefs.GetString("flurryKey", string.Empty));
		}
		Analytics.StartGame();
		EnableScreenRotation();
		yield return null;
		Debug.Log("Game Session Start");
		if (isOuyaBuild) {
			while (!OuyaSDK.isIAPInitComplete()) {
				yield return 0;
			}

			if (Application.isEditor) {
				DummyPurchaseSystem.CreateSystem();
			}
			else {
				OUYAPurchaseSystem.CreateSystem();
				// Subscribes only while still locked. After products arrive, restored purchases
				// are searched for the unlock product, and when found the save flag is set and
				// written, which makes isGameUnlocked true from then on.
				if (!isGameUnlocked) {
					(PurchaseSystem.instance as OUYAPurchaseSystem).onRequestProductsSuccess += () => {
						//request products complete
						Debug.Log("!!!!!!!!!!!!!!!!!!!!!!!Request products completed");

						PurchaseSystem.instance.RestoreTransactions((success, list) => {
							Debug.Log("!!!!!!!!!!!!!!!!!!!!!!!!!!!!Restore purchases response: "+ success);
							foreach(PurchaseDatabase.Product product in list) {
								if (product.id == "IAP_FULL_GAME_UNLOCK") {
									//unlock full game
									Debug.Log("UNLOCKING FULL GAME");
									SaveGameManager.instance.globalSaveData[0].boughtFullGameOnOUYA = true;
									SaveGameManager.instance.SaveGlobalData();
								}
							}
						});
					};
				}
			}
		}
	}
	
	public static void EnableScreenRotation(){
		// Lets the screen turn between the two landscape sides but never into portrait.
		Screen.orientation = ScreenOrientation.AutoRotation;
		Screen.autorotateToLandscapeLeft = true;
		Screen.autorotateToLandscapeRight = true;
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false;
	}
	
	public static void DisableScreenRotation(){
	    // Locks to the landscape side the device is in now; any other device orientation, such as
	    // portrait or face up, gives LandscapeRight.
	    Screen.orientation = Input.deviceOrientation == DeviceOrientation.LandscapeLeft
			? ScreenOrientation.LandscapeLeft : ScreenOrientation.LandscapeRight;
	}
	
	#region Rpc (Host Delegation)
	[RPC]
	void OnSessionDetailsRequest(MultiplayerPlayer fromPlayer) {
		_multiplayerView.RPC("OnSessionDetailsRequestResponse", fromPlayer,(int)gameMode,(int)multiplayerMode,fragLimit,votedMap,networkCompatibilityVersion);
		_multiplayerView.RPC("OnRemoteAllPlayersReady", fromPlayer, allPlayersReady);
		// Sync player ready messages
		foreach (int index in _readyPlayers) {
			MultiplayerPlayer p = Multiplayer.GetPlayerFromIndex(index);
			// An index that no longer maps to a player is skipped.
			if (p != null) {
				_multiplayerView.RPC("OnRemotePlayerReady", fromPlayer, p);
			}
		}
	}
	
	[RPC]
	void OnSessionDetailsRequestResponse(int receivedGameMode, int receivedMultiplayerMode, int receivedFragLimit,string receivedVotedMap, string versionNumber) {

		string clientCompatibility = networkCompatibilityVersion;
		// The comparison is on strings, so "1.1" and "1.10" count as a mismatch even though both
		// parse to the same number.
		if (versionNumber != clientCompatibility)
		{
			//update the MenuManager if we got a compatibility error
			Multiplayer.Disconnect();
		
			MenuManager manager = MenuManagerFactory.instance.GetMenuManager();
			// Passes true when the local version is lower than the host's, for example local "1.1"
			// against host "1.2".
			manager.multiplayerMenuController.ShowVersionError(float.Parse(clientCompatibility) < float.Parse(versionNumber));
			return;
		}

		gameMode = (GameMode)receivedGameMode;
		multiplayerMode = (MultiplayerMode)receivedMultiplayerMode;
		fragLimit = receivedFragLimit;
		votedMap = receivedVotedMap;

		// The event fires only after the host's values have been applied, never on a version
		// mismatch.
		if (OnSessionDetailsReceived != null) {
			OnSessionDetailsReceived();
		}
	}
	
	public void RequestSessionDetailsFromHost() {
		// Only a connected client asks; the host already holds the details.
		if (Multiplayer.isConnected && !Multiplayer.isHost) {
			_multiplayerView.RPC("OnSessionDetailsRequest", RPCMode.Server, Multiplayer.player);
		}
	}
	#endregion
	#region Ready Status
	public bool allPlayersReady {
		get;
		private set;
	}
	/// <summary>
	/// Called on connect so ready marks from a previous session do not carry over.
	/// </summary>
	public void ResetPlayerReadyMessages() {
		_readyPlayers.Clear();
		allPlayersReady = false;
	}
	[RPC]
	void OnRemoteAllPlayersReady(bool areReady) {
		allPlayersReady = areReady;
		DebugUtils.Log("Session: all players are ready? ", areReady);
	}
	[RPC]
	void OnRemotePlayerReady(MultiplayerPlayer player) {
		// Null players are ignored. Every peer records the mark, but only the host recomputes the
		// overall ready state.
		if (player != null) {
			DebugUtils.Log("Session: player ", player.name, " => ", player.playerIndex, " is ready");
			_readyPlayers.Add(player.playerIndex);
			if (Multiplayer.isHost) {
				CheckIfAllPlayersAreReady();
			}
		}
	}
	[RPC]
	void OnRemotePlayerSetColours(MultiplayerPlayer player, int primary, int secondary, int illum) {
		_playerColours[player] = PlayerColours.CreateFromHues(primary, secondary, illum);
	}
	[RPC]
	void OnRemoteFullGameSet(MultiplayerPlayer player, bool unlocked) {
		_fullGameClients[player] = unlocked;
	}
	/// <summary>
	/// Includes every player in Multiplayer.players, host too; one missing index leaves ready
	/// false. Only true is ever broadcast from here, and clearing happens in
	/// ResetPlayerReadyMessages.
	/// </summary>
	private void CheckIfAllPlayersAreReady() {
		bool ready = true;
		for (int i=0; i<Multiplayer.players.Count; i++) {
			if (!_readyPlayers.Contains(Multiplayer.players[i].playerIndex)) {
				ready = false;
			}
		}
		if (ready) {
			_multiplayerView.RPC("OnRemoteAllPlayersReady", RPCMode.All, true);
		}
	}
	public void SendPlayerReadyMessage() {
		_multiplayerView.RPC("OnRemotePlayerReady", RPCMode.All, Multiplayer.player);
	}
	private void SendPlayerColours() {
		var globalData = SaveGameManager.instance.globalSaveData[0];
		_multiplayerView.RPC("OnRemotePlayerSetColours", RPCMode.All, Multiplayer.player, 
		                     globalData.primaryColourHue,
		                     globalData.secondaryColourHue,
		                     globalData.illuminationColourHue);
	}
	#endregion
	
	#region Multiplayer Delegate
	private void OnMultiplayerConnected() {
		ResetPlayerReadyMessages();
		// Colours are broadcast after the ready state is cleared, so peers can show this player's
		// colours.
		SendPlayerColours();
	}
	private void OnMultiplayerDisconnected(Multiplayer.Error error) {
		// The ready set is not cleared here; the next connect clears it.
		instance.votedMap = string.Empty;
		_playerColours.Clear();
		_fullGameClients.Clear();
	}
	/// <summary>
	/// A joining player missed earlier broadcasts, so the local colours and unlock flag are sent
	/// straight to that player.
	/// </summary>
	private void OnMultiplayerPlayerJoined(MultiplayerPlayer player) {
		var globalData = SaveGameManager.instance.globalSaveData[0];
		_multiplayerView.RPC("OnRemotePlayerSetColours", player, Multiplayer.player,
		                     globalData.primaryColourHue,
		                     globalData.secondaryColourHue,
		                     globalData.illuminationColourHue);
		_multiplayerView.RPC("OnRemoteFullGameSet", player, Multiplayer.player, isGameUnlocked);
	}
	private void OnMultiplayerPlayerLeft(MultiplayerPlayer player) {
		// After removal the host checks again, because the leaving player may have been the only
		// one not ready.
		_readyPlayers.Remove(player.playerIndex);
		_fullGameClients.Remove(player);
		
		if (Multiplayer.isHost) {
			CheckIfAllPlayersAreReady();
		}
	}
	private void OnMultiplayerHostMigrated(MultiplayerPlayer newHost) {
		// Ready checks run only on the host, so the new host takes them over.
		if (Multiplayer.isHost) {
			CheckIfAllPlayersAreReady();
		}
	}
	#endregion
	
	#region Invite
	public enum InviteStatus {
		None,
		Invited,
		InviteAccepted
	}
	
	public InviteStatus inviteStatus {
		get;
		set;
	}
	
	public string awaitingInviteId {
		get;
		set;
	}
	
	private void OnMultiplayerInvited(string invitationId) {
		// Once an invite is accepted, later invitations do not overwrite its status or id.
		if (inviteStatus != InviteStatus.InviteAccepted) {
			inviteStatus = InviteStatus.Invited;
			awaitingInviteId = invitationId;
		}
	}
	
	public PlayerColours GetMultiplayerColours(MultiplayerPlayer player) {
		// The local player is always built from saved hues; unknown remote players fall back to
		// the default player-one colours.
		if (player == Multiplayer.player) {
			GlobalSaveData globalData = SaveGameManager.instance.globalSaveData[0];
			PlayerColours colours = PlayerColours.CreateFromHues(globalData.primaryColourHue,
			                                        globalData.secondaryColourHue,
			                                        globalData.illuminationColourHue);
			return colours;
		}
		if (_playerColours.ContainsKey(player)) {
			return _playerColours[player];
		}
		return LevelMetadata.instance.defaultPlayer1Colours;
	}
	
	public void ShowInviteDialog() {
		// Status resets to None when the dialog opens. OK hides it and marks the invite accepted
		// after 0.25 real seconds, while Back has no handler.
		inviteStatus = InviteStatus.None;
		MenuManager menuManager = MenuManagerFactory.instance.GetMenuManager();
		menuManager.dialogController.ShowDialog("UI_INVITED_TO_MULTIPLAYER", DialogController.DialogType.OkBack,
		                                     delegate {
													menuManager.dialogController.HideDialog();
													CoroutineUtils.AfterRealSecondsCoroutine(0.25f, delegate {
														inviteStatus = InviteStatus.InviteAccepted;
													});
												},
		                                     null, "UI_DIALOG_OK", "UI_DIALOG_BACK",
		                                     SpriteText.Alignment_Type.Center, MenuManager.MenuChangeOption.None);
	}
	#endregion
	

	void LateUpdate() {
	}

	public static void UnlockAchievement(string achievementId) {
		// Only outside OUYA, with a GPGManager in the scene, and on Android; any exception from
		// the unlock call is logged and not rethrown.
		if (!isOuyaBuild) {
			GPGManager gpg = FindObjectOfType(typeof(GPGManager)) as GPGManager;
			if (gpg != null) {
				DebugUtils.Log("Unlocking achievement ", achievementId);
				if (Application.platform == RuntimePlatform.Android) {
					try {
						gpg.UnlockAchievement(achievementId);
					}
					catch (Exception e) {
						Debug.LogException(e);
					}
				}
			}
		}
	}
}
