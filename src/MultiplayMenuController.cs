/*
 * Drives the title screen's multiplayer menus: it reacts to menus being shown or hidden, keeps
 * menu elements in step with the chosen game mode, and starts, hosts or joins games.
 * Inspector-assigned Menu groups, wrapped in small serializable classes, let each handler
 * recognise which menu raised it by reference. The choices made here (mode, connectivity,
 * multiplayer mode) are copied into GameSession before a backend is switched in with
 * Multiplayer.SwitchBackend and asked to start, connect, match or accept an invite. Connection
 * progress comes back through dialog callbacks and the session-details and join handlers near the
 * end. Colour choices go into global save slot 0 and are written to disk when the customize menu
 * closes.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;

/// <summary>
/// For mapping Menu elements (importantly value changes) to scripting.
/// </summary>
public class MultiplayMenuController : MonoBehaviour
{
	/// <summary>
	/// Its onValueChanged handler is attached in Start, after which every change of its intValue is
	/// cast to GameSession.GameMode and swaps the coop and deathmatch layouts.
	/// </summary>
	[SerializeField]MenuElement _gameModeElement;
	[SerializeField]MenuElement difficultyElement;
	/// <summary>
	/// Read live by selectedNumberOfPlayers; Start caps it at 2 and sets it to 2.
	/// </summary>
	[SerializeField]MenuElement _numberOfPlayers;
	[SerializeField]MenuElement _fragLimit;
	[SerializeField]MenuElement _mapSelect;
	/// <summary>
	/// Awake activates and immediately dismisses both layouts, so neither shows until
	/// RefreshElements brings in the one matching the mode.
	/// </summary>
	[SerializeField]MenuListLayout _coopMenu;
	[SerializeField]MenuListLayout _deathmatchMenu;
	[SerializeField]MenuElementBase _numberOfPlayersContainer;
	[SerializeField]GameStarter _gameStarter;
	
	[SerializeField]Menu buyGameMenu;
	
	[SerializeField]DialogController _googlePlaySignInDialog;
	
	/// <summary>
	/// Base for the inspector groups below: each pairs a Menu with the elements this controller
	/// touches, and handlers compare an incoming Menu against the menu field to know which screen
	/// fired.
	/// </summary>
	[System.Serializable]
	abstract class SerializedMenu
	{
		public Menu menu;
	}
	
	[System.Serializable]
	class OnlineDeathmatchMenu : SerializedMenu
	{
		public MenuElement inviteFriends;
		public MenuElement viewInvitesElement;
		public MenuElement automatch;
	}
	
	[System.Serializable]
	class LanDeathmatchMenu : SerializedMenu
	{
		public MenuElement hostGameButton;
		public MenuElement joinGameButton;
	}
	
	[System.Serializable]
	class SplitScreenMenu : SerializedMenu
	{
		public MenuElement newCoopButton;
		public MenuElement loadCoopButton;
	}
	
	/// <summary>
	/// Holds only the inherited menu field; ShowBotmatchModeMenu and menu-shown comparisons need
	/// nothing more.
	/// </summary>
	[System.Serializable]
	class BotmatchModeMenu : SerializedMenu
	{	
		
	}
	
	[System.Serializable]
	class MultiplayerMenu : SerializedMenu
	{
		public MenuElement lanButton;
		public MenuElement onlineButton;
		public MenuElement splitScreenButton;
	}
	
	[System.Serializable]
	class CustomizeMenu : MultiplayMenuController.SerializedMenu
	{
		public MenuElement primarySliderElement;
		public MenuElement secondarySliderElement;
		public MenuElement illuminationSliderElement;
		public UITextField characterNameTextField;
	}
	
	[System.Serializable]
	class SplitscreenDeathmatchMenu : SerializedMenu
	{
		public MenuElementBase numberOfPlayersElement;
		public MenuElement numberOfPlayers;
		public MenuElement selectedMap;
	}
	
	[System.Serializable]
	class BotmatchMapMenu : SerializedMenu
	{
		public MenuElementBase numberOfPlayersElement;
		public MenuElement numberOfPlayers;
		public MenuElement selectedMap;
	}
	
	[SerializeField]OnlineDeathmatchMenu _onlineDeathmatchMenu;
	[SerializeField]LanDeathmatchMenu _lanDeathmatchMenu;
	[SerializeField]SplitScreenMenu _splitScreenMenu;
	[SerializeField]BotmatchModeMenu _botmatchModeMenu;
	[SerializeField]MultiplayerMenu _multiplayerMenu;
	[SerializeField]CustomizeMenu _customizeMenu;
	[SerializeField]SplitscreenDeathmatchMenu _splitscreenDeathmatchMenu;
	[SerializeField]BotmatchMapMenu _botmatchMapMenu;
	
	/// <summary>
	/// Public and set only by Awake and the SelectMulitplayerMode_ methods; hosting copies it into
	/// GameSession.instance.multiplayerMode.
	/// </summary>
	public GameSession.MultiplayerMode selectedMultiplayerMode;
	
	public int selectedNumberOfPlayers
	{
		get
		{
			return _numberOfPlayers.intValue;
		}
	}
	/// <summary>
	/// Awake starts it as SinglePlayer, Start sets Coop, and hosting, joining, matching or picking
	/// botmatch switch it to Multiplayer.
	/// </summary>
	public GameSession.GameMode selectedMode { get; private set; }
	public GameSession.Connectivity selectedConnectivity { get; private set; }
	
	/// <summary>
	/// Static fields outlive any single instance, so backend configuration and the sign-in prompt
	/// happen once per run even if the menu is created again.
	/// </summary>
	public static bool _configuredMasterServer = false;
	/// <summary>
	/// Kept across instances; Start makes a new request only when none exists or the previous one
	/// finished with a non-empty error.
	/// </summary>
	public static WWW _masterServerPingTest;
	public static bool _askedToSignInYet = false;
	
	/// <summary>
	/// Validation delegate for the name field: it stores the typed text in the save data and on the
	/// local multiplayer player, then returns it unchanged, so nothing is filtered and
	/// insertionPoint is not moved.
	/// </summary>
	public string CharacterNameValidation( UITextField field , string text , ref int insertionPoint )
	{
		SaveGameManager.instance.PlayerName = text;
		Multiplayer.player.name = text;
		
		return text;
	}
	
	/// <summary>
	/// True when the menu is one of the online or LAN deathmatch menus, or when either of them
	/// appears in the given menu's link history, so their submenus count too.
	/// </summary>
	public bool UsingCustomPlayerColours( Menu menu )
	{
		return menu == _onlineDeathmatchMenu.menu || menu == _lanDeathmatchMenu.menu ||
				menu.VerifyMenuLinkInHistory( _onlineDeathmatchMenu.menu ) || menu.VerifyMenuLinkInHistory( _lanDeathmatchMenu.menu ) ;
	}
	
	void FocusCharacterText()
	{
		Debug.Log( "FocusCharacterText" );
	}
	
	/// <summary>
	/// Runs once per shown menu; each if-block below compares against a different menu, so only the
	/// blocks matching menuShown act.
	/// </summary>
	public void OnProxyMenuShown( Menu menuShown )
	{
		DebugUtils.Log( "Multiplay menu :: OnMenuShown " , menuShown.name );
		
		if( menuShown == _customizeMenu.menu )
		{
			GlobalSaveData data = SaveGameManager.instance.globalSaveData[0];
			
			DebugUtils.Log( "Customize " , data.primaryColourHue , ":" , data.secondaryColourHue , ":" , data.illuminationColourHue );
			
			_customizeMenu.primarySliderElement.intValue = data.primaryColourHue;
			_customizeMenu.secondarySliderElement.intValue = data.secondaryColourHue;
			_customizeMenu.illuminationSliderElement.intValue = data.illuminationColourHue;
			
			_customizeMenu.characterNameTextField.Text = SaveGameManager.instance.PlayerName;
			_customizeMenu.characterNameTextField.controlIsEnabled = SaveGameManager.instance.UsingEditableName;
			// Each showing adds the delegate again; OnProxyMenuHidden removes it when this menu
			// hides, so it does not pile up across visits.
			_customizeMenu.characterNameTextField.AddValidationDelegate( CharacterNameValidation );
		}
		
		if( menuShown == _botmatchMapMenu.menu )
		{
			_botmatchMapMenu.numberOfPlayersElement.elementEnabled = true;
		}
		
		if( menuShown == _splitscreenDeathmatchMenu.menu )
		{
			_splitscreenDeathmatchMenu.numberOfPlayersElement.elementEnabled = true;
		}
		
		if( menuShown == _onlineDeathmatchMenu.menu )
		{
			// Defaults to false, which selects the Google Play Games path for online play.
			bool useUnityNetworkForAutomatch = BuildPrefs.GetBool( "useUnityNetworkForAutomatch" , false );
			
			// The sign-in attempt happens at most once per run: the flag is set just below whether
			// or not a sign-in was started.
			if( !_askedToSignInYet && !GameSession.isOuyaBuild && !GameSession.isConsoleBuild && !useUnityNetworkForAutomatch )
			{
				GPGSMultiplayerBackend backend = FindObjectOfType( typeof( GPGSMultiplayerBackend ) ) as GPGSMultiplayerBackend;
				if( backend != null && !backend.isSignedIn )
				{
					backend.SignIn(null);
				}
			}
			
			_askedToSignInYet = true;
		
			// Console builds and the Unity-network automatch path have no friend invites, so both
			// invite elements are turned off.
			if( GameSession.isConsoleBuild || useUnityNetworkForAutomatch )
			{
				_onlineDeathmatchMenu.inviteFriends.elementEnabled = false;
				_onlineDeathmatchMenu.viewInvitesElement.elementEnabled = false;
			}
		}

		// Split screen is unsupported on small screens, so hide it for those
		if( menuShown == _multiplayerMenu.menu && !GameSession.isOuyaBuild && !GameSession.isConsoleBuild && !Application.isEditor )
		{	
			// A dpi of zero means the size cannot be estimated, and the else branch then hides
			// split screen as well.
			if( Screen.dpi > 0.0f )
			{
				// Diagonal in pixels: for a 1280x720 native size the magnitude is about 1468.6,
				// and at 320 dpi that gives about 4.59 inches, under 6, so the button is disabled.
				var screenSizeInPixels = new Vector2( QualityController.nativeScreenWidth , QualityController.nativeScreenHeight).magnitude;
				var screenSizeInInches = screenSizeInPixels / Screen.dpi;
				
				DebugUtils.Log( "Estimated screen size: " , screenSizeInInches , " inches" );
				
				if( screenSizeInInches < 6.0f ) // Going by the Samsung S3 (ish)
				{
					_multiplayerMenu.splitScreenButton.elementEnabled = false;
				}
			}
			else
			{
				_multiplayerMenu.splitScreenButton.elementEnabled = false;
			}
		}
		
		
		// Player colour index 0 is faded in on the two deathmatch menus, and index -1 is passed on
		// the top multiplayer menu.
		if( TitleMenu.hasInstance )
		{
			if( menuShown == _onlineDeathmatchMenu.menu || menuShown == _lanDeathmatchMenu.menu )
			{
				TitleMenu.instance.FadePlayerColour( 0 );
			}
			
			if( menuShown == _multiplayerMenu.menu )
			{
				TitleMenu.instance.FadePlayerColour( -1 );
			}
		}
	}
	
	public void OnProxyMenuHidden( Menu menuHidden )
	{
		// Slider changes are already in memory by this point; the disk write is made once when the
		// customize menu closes.
		if( menuHidden == _customizeMenu.menu )
		{
			_customizeMenu.characterNameTextField.RemoveValidationDelegate( CharacterNameValidation );
				
			SaveGameManager.instance.SaveGlobalData();
		}
	}
	
	/// <summary>
	/// Handles all three colour sliders: it copies only the changed slider's hue into save slot 0,
	/// then rebuilds player colour 0 from all three stored hues so the title preview matches the
	/// sliders.
	/// </summary>
	void ColourSliderChanged( MenuElement menuElement )
	{
		if( menuElement == _customizeMenu.primarySliderElement )
		{
			SaveGameManager.instance.globalSaveData[0].primaryColourHue = _customizeMenu.primarySliderElement.intValue;
		}
	
		if( menuElement == _customizeMenu.secondarySliderElement )
		{
			SaveGameManager.instance.globalSaveData[0].secondaryColourHue = _customizeMenu.secondarySliderElement.intValue;
		}
	
		if( menuElement == _customizeMenu.illuminationSliderElement )
		{
			SaveGameManager.instance.globalSaveData[0].illuminationColourHue = _customizeMenu.illuminationSliderElement.intValue;
		}
		
		TitleMenu.instance.SetPlayerColour( 0, 
			PlayerColours.CreateFromHues( 
				SaveGameManager.instance.globalSaveData[0].primaryColourHue,
				SaveGameManager.instance.globalSaveData[0].secondaryColourHue,
				SaveGameManager.instance.globalSaveData[0].illuminationColourHue ) );		
	}
		
	/// <summary>
	/// Puts the controller in a known state before Start: offline single-player deathmatch
	/// defaults, both mode layouts dismissed, and host migration allowed.
	/// </summary>
	void Awake()
	{
		selectedMode = GameSession.GameMode.SinglePlayer;
		selectedMultiplayerMode = GameSession.MultiplayerMode.Deathmatch;
		selectedConnectivity = GameSession.Connectivity.Offline;
		
		// Activated before DismissImmediate so the dismiss acts on live objects; their
		// elementEnabled is then set later by RefreshElements.
		_coopMenu.gameObject.SetActive(true);
		_deathmatchMenu.gameObject.SetActive(true);
		
		_coopMenu.DismissImmediate();
		_deathmatchMenu.DismissImmediate();

		Multiplayer.allowHostMigration = true;
	}

	// Use this for initialization
	IEnumerator Start()
	{
		_customizeMenu.primarySliderElement.onValueChanged += ColourSliderChanged;
		_customizeMenu.secondarySliderElement.onValueChanged += ColourSliderChanged;
		_customizeMenu.illuminationSliderElement.onValueChanged += ColourSliderChanged;
		
		// Coop is selected before the handler is hooked up; setting intValue to Coop afterwards goes
		// through the handler, which maps it back to the game mode and refreshes the layouts.
		selectedMode = GameSession.GameMode.Coop;
		_gameModeElement.onValueChanged += HandleGameModeElementonValueChanged;
		_gameModeElement.intValue = (int)GameSession.GameMode.Coop;
		// Default menu values: difficulty 1, frag limit 10, first map, and two players with the
		// player-count container turned off.
		difficultyElement.intValue = 1;
		_fragLimit.intValue = 10;
		_mapSelect.intValue = 0;
		_numberOfPlayers.maxValue = 2;
		_numberOfPlayers.intValue = 2;
		_numberOfPlayersContainer.elementEnabled = false;
		
		// Both coop buttons ask GoToBuyScreenIfNotBoughtDelegate where to link, which sends a
		// locked game to the buy menu.
		_splitScreenMenu.newCoopButton.linkToMenuDelegate = GoToBuyScreenIfNotBoughtDelegate;
		_splitScreenMenu.loadCoopButton.linkToMenuDelegate = GoToBuyScreenIfNotBoughtDelegate;

		Multiplayer.player.name = SaveGameManager.instance.PlayerName;
		
		// Matchmaker game type, master server and facilitator settings come from BuildPrefs with
		// built-in defaults; the facilitator reuses the master server address key.
		if( _configuredMasterServer == false )
		{
			UnityMultiplayerBackend backend = FindObjectOfType( typeof( UnityMultiplayerBackend ) ) as UnityMultiplayerBackend;
			
			if( backend != null )
			{
				backend.matchmakerServerGameType	= "NEON_SHADOW_" + BuildPrefs.GetString( "unityNetworkCompatibilityVersion" , "1.1" );
				backend.masterServerAddress			= BuildPrefs.GetString( "masterServerAddress" , string.Empty );
				backend.masterServerPort			= BuildPrefs.GetInt   ( "masterServerPort" , 23466 );
				backend.facilitatorAddress			= BuildPrefs.GetString( "masterServerAddress" , string.Empty );
				backend.facilitatorPort				= BuildPrefs.GetInt   ( "facilitatorPort" , 50005 );
				backend.matchmakerServerGameName	= "NEON_SHADOW";
			}
			
			_configuredMasterServer = true;
		}
		
		if( _masterServerPingTest == null || ( _masterServerPingTest.error != null && _masterServerPingTest.error != string.Empty ) )
		{
			_masterServerPingTest = new WWW( "http://" + BuildPrefs.GetString( "masterServerAddress" , string.Empty ) );
		}
		// A single yield keeps Start a coroutine without waiting on the ping request.
		yield return null;
	}
	
	/// <summary>
	/// Returns buyGameMenu while the game is locked and null once it is unlocked.
	/// </summary>
	Menu GoToBuyScreenIfNotBoughtDelegate()
	{
		if( !GameSession.isGameUnlocked )
		{
			return buyGameMenu;
		}
		else
		{
			return null;
		}
	}
	
	/// <summary>
	/// Parameterless form always hosts on the LAN.
	/// </summary>
	void HostGame()
	{
		HostGame( GameSession.Connectivity.LAN );		
	}
	
	/// <summary>
	/// Online turns on the master server, LAN turns on the LAN matchmaker, and Offline leaves both
	/// off; the backend is switched in and the server started only when a Unity backend exists in
	/// the scene.
	/// </summary>
	public void HostGame( GameSession.Connectivity connectivity )
	{
		UnityMultiplayerBackend backend = FindObjectOfType( typeof( UnityMultiplayerBackend ) ) as UnityMultiplayerBackend;
		
		if( backend != null )
		{
			backend.useMasterServer = ( connectivity == GameSession.Connectivity.Online );
			backend.useLANMatchmaker = ( connectivity == GameSession.Connectivity.LAN );

			selectedMode = GameSession.GameMode.Multiplayer;
			selectedConnectivity = connectivity;
			
			// Set these in the Game Session since the title screen will also pick them up
			GameSession.instance.connectivity = connectivity;
			GameSession.instance.multiplayerMode = selectedMultiplayerMode;
			
			Multiplayer.SwitchBackend( backend );
			
			backend.StartServer();
		}
		else
		{
			DebugUtils.LogError( "No multiplayer backend available" );
		}
	}
	
	/// <summary>
	/// Shared by both public JoinGame overloads: a non-null ipAddress wins over hostData when the
	/// delayed connect fires, and hostData is used only when no address is given.
	/// </summary>
	public void JoinGame( HostData hostData , string ipAddress , GameSession.Connectivity connectivity )
	{
		UnityMultiplayerBackend backend = FindObjectOfType( typeof( UnityMultiplayerBackend ) ) as UnityMultiplayerBackend;
		
		if( backend != null )
		{
			backend.useMasterServer = ( connectivity == GameSession.Connectivity.Online );
			backend.useLANMatchmaker = ( connectivity == GameSession.Connectivity.LAN );

			selectedMode = GameSession.GameMode.Multiplayer;
			selectedConnectivity = connectivity;
			
			GameSession.instance.connectivity = connectivity;
			
			Multiplayer.SwitchBackend( backend );
			
			// Attempt to connect after a delay - some networks just can't negotiate instantly.
			_onlineDeathmatchMenu.menu.menuManager.dialogController.ShowDialog( "UI_MULTIPLAYER_CONNECTING" , DialogController.DialogType.Back , null ,
				delegate() {
					Multiplayer.Disconnect();
					_onlineDeathmatchMenu.menu.menuManager.dialogController.HideDialog();
				} );
			
			// The lambda captures backend and ipAddress, so the connect 0.4 real seconds later
			// uses the values from this call.
			CoroutineUtils.AfterRealSecondsCoroutine( 0.4f , () => { if( ipAddress != null ) { backend.Connect( ipAddress ); } else { backend.Connect( hostData ); } } );
		}
		else
		{
			DebugUtils.LogError( "No multiplayer backend available" );
		}
	}
		
	/// <summary>
	/// Starts an offline multiplayer game on the chosen map, passing 1 and one less than the player
	/// count as its two counts; with 4 players that is 1 and 3. Locked games cannot start a
	/// full-version map.
	/// </summary>
	void StartBotmatch()
	{
		int selectedMap = _botmatchMapMenu.selectedMap.intValue;
		
		LevelMetadata.MultiplayerLevelDetails details = LevelMetadata.instance.multiplayerMaps[ selectedMap ];
		
		if( !GameSession.isGameUnlocked && details.fullversionLevel )
		{
			return;
		}
		
		int maxPlayers = _botmatchMapMenu.numberOfPlayers.intValue;
		selectedMap = Mathf.Clamp( selectedMap, 0, LevelMetadata.instance.multiplayerMaps.Length - 1);
		
		_gameStarter.StartNewMultiplayerGame( 
			GameSession.Connectivity.Offline , 
			GameSession.GameMode.Multiplayer ,
			selectedMultiplayerMode ,
			1 , maxPlayers - 1 , 
			15 , 
			details );
	}
	
	/// <summary>
	/// Split-screen start: two players on non-console builds, the menu's player count on console
	/// builds, 0 as the second count, and the same lock check on full-version maps as botmatch.
	/// </summary>
	void StartSplitScreenMultiplayer()
	{
		int selectedMap = _splitscreenDeathmatchMenu.selectedMap.intValue;
		
		LevelMetadata.MultiplayerLevelDetails details = LevelMetadata.instance.multiplayerMaps[ selectedMap ];
		
		if( !GameSession.isGameUnlocked && details.fullversionLevel )
		{
			return;
		}		
		
		int maxPlayers = 2;
		
		if( GameSession.isOuyaBuild || GameSession.isConsoleBuild )
		{
			maxPlayers = _splitscreenDeathmatchMenu.numberOfPlayers.intValue;
		}
		else
		{
			maxPlayers = 2; // Just hardcode this today to avoid it looking like we're supporting more players :)
		}
				
		selectedMap = Mathf.Clamp( selectedMap, 0, LevelMetadata.instance.multiplayerMaps.Length - 1);
		
		_gameStarter.StartNewMultiplayerGame( 
			GameSession.Connectivity.Offline , 
			GameSession.GameMode.Multiplayer ,
			selectedMultiplayerMode ,
			maxPlayers , 0 , 
			15 , 
			details );
	}
	
	/// <summary>
	/// Outside a level (no GameController) this performs the map menu's own back action; inside a
	/// level it shows the botmatch mode menu directly.
	/// </summary>
	void BotmatchMapMenuBackPressed()
	{
		if( !GameController.hasInstance )
		{
			_botmatchMapMenu.menu.PerformBackAction();
		}
		else
		{
			ShowBotmatchModeMenu();
		}
	}
		
	void SplitScreenDeathmatchBackPressed()
	{
		// If we're in the MP menu, then this is just a link inside the menu element system.  Don't force it 
		// - if we're in a level, we're not going to pop that menu link in the menu element.
		if( !GameController.hasInstance )
		{
			_splitscreenDeathmatchMenu.menu.PerformBackAction();
		}
		else
		{
			ShowSplitScreenMenu();
		}
	}
	
	void BotmatchModeMenuBackPressed()
	{
		// If we're in the MP menu, then this is just a link inside the menu element system.  Don't force it 
		// - if we're in a level, we're not going to pop that menu link in the menu element.
		if( !GameController.hasInstance )
		{
			_multiplayerMenu.menu.PerformBackAction();
		}
		else
		{
			_gameStarter.LoadTitleScreen( true );
		}
	}
	
	void SplitscreenMenuBackPressed()
	{
		// If we're in the MP menu, then this is just a link inside the menu element system.  Don't force it 
		// - if we're in a level, we're not going to pop that menu link in the menu element.
		if( !GameController.hasInstance )
		{
			_multiplayerMenu.menu.PerformBackAction();
		}
		else
		{
			_gameStarter.LoadTitleScreen( true );
		}
	}
	
	/// <summary>
	/// Join by matchmaker HostData; the null address makes the delayed connect use hostData.
	/// </summary>
	public void JoinGame( HostData hostData , GameSession.Connectivity connectivity )
	{
		JoinGame( hostData, null , connectivity );
	}
	
	/// <summary>
	/// Join by typed address over LAN; the empty HostData is never used because the address is
	/// non-null.
	/// </summary>
	public void JoinGame( string ipAddress )
	{
		JoinGame( new HostData() , ipAddress , GameSession.Connectivity.LAN );
	}
	
	/// <summary>
	/// Clears the pending invite status first, skips any running cutscene, then marks the session
	/// as online multiplayer. The editor connects to the loopback address through the Unity
	/// backend, and other builds hand the awaiting invite id to the Google Play Games backend.
	/// </summary>
	public void JoinInvitedGame()
	{
		GameSession.instance.inviteStatus = GameSession.InviteStatus.None;
		
		if( CutsceneController.hasInstance )
		{
			CutsceneController.instance.SkipCutscene();
		}
		
		selectedMode = GameSession.GameMode.Multiplayer;
		selectedConnectivity = GameSession.Connectivity.Online;
		
		GameSession.instance.connectivity 	= selectedConnectivity;
		GameSession.instance.gameMode 		= selectedMode;
		
		if( Application.isEditor )
		{
			UnityMultiplayerBackend backend = FindObjectOfType( typeof( UnityMultiplayerBackend ) ) as UnityMultiplayerBackend;
		
			backend.useMasterServer = true;
			backend.useLANMatchmaker = false;

			Multiplayer.SwitchBackend( backend );
			
			_onlineDeathmatchMenu.menu.menuManager.dialogController.ShowDialog( "UI_MULTIPLAYER_CONNECTING" , DialogController.DialogType.Back , null ,
				delegate() {
					Multiplayer.Disconnect();
					_onlineDeathmatchMenu.menu.menuManager.dialogController.HideDialog();
				} );
			
			backend.Connect( "127.0.0.1" );
		}
		else
		{
			GPGSMultiplayerBackend backend = FindObjectOfType( typeof( GPGSMultiplayerBackend ) ) as GPGSMultiplayerBackend;
		
			Multiplayer.SwitchBackend( backend );
			
			_onlineDeathmatchMenu.menu.menuManager.dialogController.ShowDialog( "UI_MULTIPLAYER_CONNECTING_TO_GOOGLE_PLAY" , DialogController.DialogType.Back , null ,
				delegate() {
					Multiplayer.Disconnect();
					_onlineDeathmatchMenu.menu.menuManager.dialogController.HideDialog();
				} );
			
			backend.AcceptInvite( GameSession.instance.awaitingInviteId );
		}
	}
	
	/// <summary>
	/// Switches to the Google Play Games backend, shows the connecting dialog with a Back option
	/// that disconnects, then opens the backend's invite view 0.1 real seconds later.
	/// </summary>
	void ViewInvites()
	{	
		selectedMode = GameSession.GameMode.Multiplayer;
		selectedConnectivity = GameSession.Connectivity.Online;
		
		GameSession.instance.connectivity 	= selectedConnectivity;
		GameSession.instance.gameMode 		= selectedMode;
			
		GPGSMultiplayerBackend backend = FindObjectOfType( typeof( GPGSMultiplayerBackend ) ) as GPGSMultiplayerBackend;
	
		Multiplayer.SwitchBackend( backend );
		
		_onlineDeathmatchMenu.menu.menuManager.dialogController.ShowDialog( "UI_MULTIPLAYER_CONNECTING_TO_GOOGLE_PLAY" , DialogController.DialogType.Back , null ,
			delegate() {
				Multiplayer.Disconnect();
				_onlineDeathmatchMenu.menu.menuManager.dialogController.HideDialog();
			} );
		
		CoroutineUtils.AfterRealSecondsCoroutine( 0.1f , delegate() { backend.ViewInvites(); } );
	}
		
	/// <summary>
	/// Marks the session as online multiplayer, enables the master server on the Unity backend and
	/// starts FindMatch behind a cancellable searching dialog; it does nothing but log an error
	/// when no Unity backend exists.
	/// </summary>
	public void Automatch( bool inviteFriends )
	{
		selectedMode = GameSession.GameMode.Multiplayer;
		selectedConnectivity = GameSession.Connectivity.Online;
		
		GameSession.instance.connectivity = selectedConnectivity;
		GameSession.instance.gameMode = selectedMode;
		
		UnityMultiplayerBackend backend = FindObjectOfType( typeof( UnityMultiplayerBackend ) ) as UnityMultiplayerBackend;
		
		if( backend != null )
		{
			backend.useMasterServer = true;
			backend.useLANMatchmaker = false;

			Multiplayer.SwitchBackend( backend );
			
			_onlineDeathmatchMenu.menu.menuManager.dialogController.ShowDialog( "UI_MULTIPLAYER_SEARCHING" , DialogController.DialogType.Back , null ,
				delegate() {
					Multiplayer.Disconnect();
					_onlineDeathmatchMenu.menu.menuManager.dialogController.HideDialog();
				} );
			
			backend.FindMatch();
		}
		else
		{
			DebugUtils.LogError( "No multiplayer backend available" );
		}
	}
	
	/// <summary>
	/// Both this and InviteFriend run Automatch(bool), which reaches the same FindMatch call.
	/// </summary>
	void Automatch()
	{
		Automatch( false );
	}
	
	void InviteFriend()
	{
		Automatch( true );
	}
	
	/// <summary>
	/// The element's intValue is cast straight to GameSession.GameMode, so element values must
	/// match the enum's numbering.
	/// </summary>
	void HandleGameModeElementonValueChanged( MenuElement obj )
	{
		selectedMode = (GameSession.GameMode)obj.intValue;
		RefreshElements();
	}
	
	/// <summary>
	/// Exactly one layout is enabled: deathmatch when the mode is not Coop, coop when it is.
	/// </summary>
	void RefreshElements()
	{
		bool isCoop = selectedMode == GameSession.GameMode.Coop;
		
		System.Action<MenuListLayout, bool> setLayoutEnabled = delegate( MenuListLayout elementBase, bool enable )
		{
			elementBase.elementEnabled = enable;
			
			// Enabling broadcasts OnMenuShown before bringing the layout in, while disabling
			// dismisses first and then broadcasts OnMenuHidden.
			if( enable )
			{
				elementBase.BroadcastMessage( "OnMenuShown" , SendMessageOptions.DontRequireReceiver );
				elementBase.BringInImmediate();
			}
			else
			{
				elementBase.DismissImmediate();
				elementBase.BroadcastMessage( "OnMenuHidden" , SendMessageOptions.DontRequireReceiver );
			}
		};

		setLayoutEnabled( _deathmatchMenu, !isCoop );
		setLayoutEnabled( _coopMenu, isCoop );
	}
	
	/// <summary>
	/// Only toggles elementEnabled on the two layouts; unlike RefreshElements it sends no shown or
	/// hidden messages and runs no bring-in or dismiss.
	/// </summary>
	void SetConnectivity( GameSession.Connectivity connectivity )
	{
		selectedConnectivity = connectivity;
		
		bool coop = ( selectedMode == GameSession.GameMode.Coop );
		
		_coopMenu.elementEnabled = coop;
		_deathmatchMenu.elementEnabled = !coop;
	}
	/// <summary>
	/// The mode is set to Multiplayer before SetConnectivity, so the deathmatch layout is the one
	/// enabled.
	/// </summary>
	void BotmatchSelected()
	{
		selectedMode = GameSession.GameMode.Multiplayer;
		SetConnectivity( GameSession.Connectivity.Offline );
	}
	
	void SplitScreenSelected()
	{
		DebugUtils.Log( "SplitScreen selected" );
		SetConnectivity( GameSession.Connectivity.Offline );
	}
	
	void LanSelected()
	{
		DebugUtils.Log( "LAN selected" );
		SetConnectivity( GameSession.Connectivity.LAN );
	}
	
	/// <summary>
	/// If Google Play Games is the online path and the player is not signed in, a sign-in dialog
	/// replaces the menu change and the method returns early. On a successful sign-in the online
	/// menu is shown from the callback; on failure an error dialog is queued for the next frame.
	/// </summary>
	void OnlineSelected()
	{
		DebugUtils.Log( "Online selected" );
		SetConnectivity( GameSession.Connectivity.Online );
		
		bool useUnityNetworkForAutomatch = BuildPrefs.GetBool( "useUnityNetworkForAutomatch" , false );
		if( !GameSession.isOuyaBuild && !GameSession.isConsoleBuild && !useUnityNetworkForAutomatch )
		{
			GPGSMultiplayerBackend backend = FindObjectOfType( typeof( GPGSMultiplayerBackend ) ) as GPGSMultiplayerBackend;
			
			if( !backend.isSignedIn )
			{			
				_googlePlaySignInDialog.ShowDialog( "UI_MULTIPLAYER_NOT_LOGGED_IN_GOOGLE" , DialogController.DialogType.OkBack ,
					delegate() { 
						_onlineDeathmatchMenu.menu.menuManager.dialogController.ShowDialog( "UI_MULTIPLAYER_CONNECTING_TO_GOOGLE_PLAY" , DialogController.DialogType.None , null , null );						

						backend.SignIn( delegate( bool successful ) { 	
								if( successful ) 
								{ 
									_onlineDeathmatchMenu.menu.menuManager.Show( _onlineDeathmatchMenu.menu );
								}
								else
								{
									CoroutineUtils.OnNextFrameCoroutine( () => _onlineDeathmatchMenu.menu.menuManager.dialogController.ShowDialog( "UI_ERROR_FAILEDTOAUTHENTICATE" , DialogController.DialogType.Back ) );
								}
							} ); 
					} , null ,
					"UI_MULTIPLAYER_SIGNIN" , "UI_DIALOG_BACK" );
			
				return;
			}
		}
		
		_onlineDeathmatchMenu.menu.menuManager.Show( _onlineDeathmatchMenu.menu );
	}
	
	/// <summary>
	/// Subscribes only if a GameSession already exists; OnDisable mirrors the check so each add is
	/// paired with a remove.
	/// </summary>
	void OnEnable()
	{
		if( GameSession.hasInstance )
		{
			GameSession.instance.OnSessionDetailsReceived += OnSessionDetailsReceived;
		}
	}
	
	void OnDisable()
	{
		if( GameSession.hasInstance )
		{
			GameSession.instance.OnSessionDetailsReceived -= OnSessionDetailsReceived;
		}
	}
	
	/// <summary>
	/// Starts a poll on the voting system before switching to the voting menu.
	/// </summary>
	void ShowVotingMenu()
	{
		MultiplayerVotingSystem.instance.BeginPoll();
		_onlineDeathmatchMenu.menu.menuManager.Show( _onlineDeathmatchMenu.menu.menuManager.votingMenu );
	}
	
	void ShowSplitScreenMenu()
	{
		_splitScreenMenu.menu.menuManager.Show( _splitScreenMenu.menu );
	}
	
	void ShowBotmatchModeMenu()
	{
		_botmatchModeMenu.menu.menuManager.Show( _botmatchModeMenu.menu );
	}
		
	/// <summary>
	/// With a voted map, its details are looked up and a game starts with GameSession's
	/// connectivity, mode, multiplayer mode and frag limit; a missing lookup only logs. With no
	/// vote yet, the voting menu is shown and a join is requested.
	/// </summary>
	void OnSessionDetailsReceived()
	{	
		// Someone voted for a particular map - disregard the actual level they are currently on.
		if( GameSession.instance.votedMap != string.Empty )
		{
			LevelMetadata.MultiplayerLevelDetails details = LevelMetadata.instance.GetMultiplayerDetails( GameSession.instance.votedMap );
			
			if( details == null )
			{
				DebugUtils.LogError( "Could not determine level details for map " , GameSession.instance.votedMap );
			}
			else
			{
				_multiplayerMenu.menu.menuManager.gameStarter.StartNewMultiplayerGame( 
					GameSession.instance.connectivity , 
					GameSession.instance.gameMode ,
					GameSession.instance.multiplayerMode ,
					1 , 0 , 
					GameSession.instance.fragLimit , 
					details );
			}
			return;
		}
		
		ShowVotingMenu();
		Multiplayer.RequestJoin();
	}
	
	void OnMultiplayerConnected()
	{
		DebugUtils.Log( "Multiplayer is now connected!" );
	}
	
	/// <summary>
	/// Only the local player's own waiting event acts: the host requests the join and opens voting,
	/// while a client asks the host for session details, which come back through
	/// OnSessionDetailsReceived.
	/// </summary>
	void OnMultiplayerPlayerWaitingToJoin( MultiplayerPlayer player )
	{
		// If the the multiplayer authority is us, then tell the local player to start loading into the game - subsequent
		// logic in MP Game Setup will handle syncing the start time with the host
		if( player == Multiplayer.player )
		{			
			if( Multiplayer.isHost )
			{
				Multiplayer.RequestJoin();
				ShowVotingMenu();
			}
			else
			{
				DebugUtils.Log( "Requesting session details from host" );
				// If we're the client, get the host to tell us the map name, game mode etc.
				GameSession.instance.RequestSessionDetailsFromHost();
			}
		}
	}
	
	/// <summary>
	/// The dialog key is UI_ERROR_ followed by the error enum name in upper case. Pressing OK
	/// clears menu history and shows the pause menu without recording it, so Back cannot return
	/// into the failed flow.
	/// </summary>
	public void ShowConnectionError( Multiplayer.Error error )
	{
		_multiplayerMenu.menu.menuManager.dialogController.ShowDialog( "UI_ERROR_" + error.ToString().ToUpper() , DialogController.DialogType.Ok ,			
			delegate() { 
				_multiplayerMenu.menu.menuManager.ClearHistory();
				_multiplayerMenu.menu.menuManager.Show( _multiplayerMenu.menu.menuManager.pauseMenu , MenuManager.MenuChangeOption.DoNotRecordHistory ); } );
	}
	
	/// <summary>
	/// needsUpdate chooses between the version-mismatch and failed-to-connect messages; OK resets
	/// menus the same way as ShowConnectionError.
	/// </summary>
	public void ShowVersionError( bool needsUpdate )
	{
		_multiplayerMenu.menu.menuManager.dialogController.ShowDialog( needsUpdate ? "UI_ERROR_VERSION_MISMATCH" : "UI_ERROR_FAILEDTOCONNECT" , DialogController.DialogType.Ok ,			
			delegate() { 
				_multiplayerMenu.menu.menuManager.ClearHistory();
				_multiplayerMenu.menu.menuManager.Show( _multiplayerMenu.menu.menuManager.pauseMenu , MenuManager.MenuChangeOption.DoNotRecordHistory ); 
				} );
	}
	
	/// <summary>
	/// A disconnect with NoError shows nothing; any other error goes to ShowConnectionError.
	/// </summary>
	void OnMultiplayerDisconnected( Multiplayer.Error error )
	{
		if( error != Multiplayer.Error.NoError )
		{
			ShowConnectionError( error );
		}
	}
	
	/// <summary>
	/// Each mode selector sets the local field and GameSession together, so both report the same
	/// multiplayer mode.
	/// </summary>
	public void SelectMulitplayerMode_Deathmatch()
	{
		selectedMultiplayerMode = GameSession.MultiplayerMode.Deathmatch;
		GameSession.instance.multiplayerMode = selectedMultiplayerMode;
	}
	
	public void SelectMulitplayerMode_Instakill()
	{
		selectedMultiplayerMode = GameSession.MultiplayerMode.Instakill;
		GameSession.instance.multiplayerMode = selectedMultiplayerMode;
	}
	
	public void SelectMulitplayerMode_Mutant()
	{
		selectedMultiplayerMode = GameSession.MultiplayerMode.Mutant;
		GameSession.instance.multiplayerMode = selectedMultiplayerMode;
	}
}
