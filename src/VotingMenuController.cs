/*
 * Shows a multiplayer vote among up to three game modes or maps and places a tick for each
 * player's vote under the chosen option. On show it subscribes to MultiplayerVotingSystem events,
 * loads the current options and votes, and builds the ticks. On hide it destroys the ticks, drops
 * both dictionaries and unsubscribes. Later votes arrive through onVoteCasted and rebuild the
 * layout in RefreshTicks. Update refreshes the status line, lock icons and four player avatars
 * every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VotingMenuController : MonoBehaviour
{
	[SerializeField]
	GameObject _playerTickPrefab, _tickPrefab;
	
	[SerializeField]
	Transform[] _tickTransformsOnMap;
	
	/// <summary>
	/// Maps each player index to the option index that player voted for; it is null until the menu
	/// is shown and again after it is hidden.
	/// </summary>
	Dictionary<int, int> _playerToSelectedMap;
	
	/// <summary>
	/// Holds one tick object per voting player, created lazily in RefreshTicks and destroyed when
	/// that player's vote goes or the menu hides.
	/// </summary>
	Dictionary<int, GameObject> _playerToTickObject;

    [SerializeField]
    MeshRenderer[] playerAvatars;
	
	[SerializeField]
	SpriteText[] _playerNames;
	
	[SerializeField]
	MenuManager _menuManager;
	
	[SerializeField]
	SpriteText _status;

	[SerializeField]
	MeshRenderer[] _mapImages;

	[SerializeField]
	SpriteText[] _mapNames;

	[SerializeField]
	int _tickSeparation = 60;

	[SerializeField]
	MeshRenderer _leftLockIcon, _rightLockIcon;

    [SerializeField]
    Shader _defaultAvatarShader;

    [SerializeField]
    Shader _customAvatarShader;

    [SerializeField]
    Texture2D _defaultAvatarTexture;

	void Awake()
	{
        // Each avatar gets its own copy of its material, so Update's changes to sharedMaterial
        // tint only that avatar and not every renderer sharing the asset.
        for ( int i = 0; i < playerAvatars.Length; i++ )
        {
            playerAvatars[i].sharedMaterial = new Material( playerAvatars[i].sharedMaterial );
        }
    }

	/// <summary>
	/// There is one tick anchor per option, so vote values are used as indexes into
	/// _tickTransformsOnMap.
	/// </summary>
	int numberOfMaps
	{
		get
		{
			return _tickTransformsOnMap.Length;
		}
	}

	void OnMenuShown()
	{
		DebugUtils.Log( "OnMenuShown" );
		
		_playerToTickObject = new Dictionary<int, GameObject>();
		_playerToSelectedMap = new Dictionary<int, int>();

		// Option images stay hidden until OnMultiplayerVotingOptionsSet enables the slots that
		// have an option.
		for ( int i = 0; i < 3 && i < _mapImages.Length; i++ )
		{
			_mapImages[i].renderer.enabled = false;
		}

		MultiplayerVotingSystem.instance.onVoteCasted += OnMultiplayerVoteCast;
		MultiplayerVotingSystem.instance.onVotingResults += OnMultiplayerVoteResults;
		MultiplayerVotingSystem.instance.onVotingOptionsSet += OnMultiplayerVotingOptionsSet;
		// Called directly once so that options set before the subscription are shown too.
		OnMultiplayerVotingOptionsSet( MultiplayerVotingSystem.instance.GetVotingOptions () );
		var votes = MultiplayerVotingSystem.instance.GetVotes();
		foreach ( int playerIndex in votes.Keys )
		{
			_playerToSelectedMap[playerIndex] = votes[playerIndex];
		}
		
		RefreshTicks();
	}

	void OnMultiplayerVotingOptionsSet( List<int> votingOptions )
	{
		// Slot i shows option i: a game-mode icon and localized name, or a map image and display
		// name when isMapPoll is set. An option index past the metadata array skips that slot's
		// material and name, and slots beyond the option count are hidden.
		for ( int i = 0; i < 3; i++ )
		{
			if ( i < votingOptions.Count )
			{
				_mapImages[i].renderer.enabled = true;
				
				if ( !MultiplayerVotingSystem.instance.isMapPoll )
				{
					if ( votingOptions[i] >= GameModeMetadata.instance.gameModes.Length )
						continue;

					_mapImages[i].material = GameModeMetadata.instance.gameModes[votingOptions[i]].iconImage;
					_mapNames[i].Text = Language.Get( GameModeMetadata.instance.gameModes[votingOptions[i]].nameTag );
				}
				else
				{
					if ( votingOptions[i] >= LevelMetadata.instance.multiplayerMaps.Length )
						continue;

					_mapImages[i].material = LevelMetadata.instance.multiplayerMaps[votingOptions[i]].mapImage;
					_mapNames[i].Text = LevelMetadata.instance.multiplayerMaps[votingOptions[i]].displayName;
				}
				
				_mapNames[i].renderer.enabled = true;
			}
			else
			{
				_mapImages[i].renderer.enabled = false;
				_mapNames[i].renderer.enabled = false;
			}
		}
	}

    void SetAvatar(int playerIndex, Texture2D texture)
    {
        // A null texture leaves the avatar unchanged.
        if (texture != null)
        {
            playerAvatars[playerIndex].material.mainTexture = texture;
        }
    }
	
	void OnMenuHidden()
	{
		DebugUtils.Log ( "Voting menu hidden" );

		if ( _playerToTickObject != null )
		{
			foreach ( GameObject t in _playerToTickObject.Values )
			{
				Destroy ( t );
			}
		}
		
		_playerToTickObject = null;
		_playerToSelectedMap = null;

		// The poll flag is reset so the next showing uses game modes unless isMapPoll is set
		// again.
		MultiplayerVotingSystem.instance.isMapPoll = false;
		
		MultiplayerVotingSystem.instance.onVoteCasted -= OnMultiplayerVoteCast;
		MultiplayerVotingSystem.instance.onVotingResults -= OnMultiplayerVoteResults;
		MultiplayerVotingSystem.instance.onVotingOptionsSet -= OnMultiplayerVotingOptionsSet;
	}
	
	void MapSelectedBy( int playerIndex, int mapIndex )
	{
		// Votes arriving while the menu is hidden are dropped, because the dictionary is null
		// then.
		if ( _playerToSelectedMap != null )
		{
			_playerToSelectedMap[playerIndex] = mapIndex;

			RefreshTicks();
		}
	}
	
	void RefreshTicks()
	{
		// Players are grouped by the option they voted for, and the local player is inserted first
		// so its tick sits at the anchor itself. Tick n is placed n * _tickSeparation to the
		// right, so with a separation of 60 the third tick sits at x = 120.
		var playersToMap = new List<int>[numberOfMaps];
		for ( int i = 0; i < numberOfMaps; i++ )
		{
			playersToMap[i] = new List<int>();
		}
		foreach ( int playerIndex in _playerToSelectedMap.Keys )
		{
			var mapIndex = _playerToSelectedMap[playerIndex];
			if ( playerIndex == Multiplayer.player.playerIndex)
            {
                playersToMap [mapIndex].Insert (0, playerIndex);
			}
            else
            {
                playersToMap [mapIndex].Add (playerIndex);
            }
		}
		for ( int i = 0; i < numberOfMaps; i++ )
		{
			for ( int index = 0; index < playersToMap[i].Count; index++ )
			{
				int playerIndex = playersToMap[i][index];
				if ( !_playerToTickObject.ContainsKey( playerIndex ) )
				{
					// The local player's tick uses its own prefab.
					_playerToTickObject[playerIndex] = Instantiate( playerIndex == Multiplayer.player.playerIndex ? _playerTickPrefab : _tickPrefab ) as GameObject;
				}
				DebugUtils.Log( playerIndex, " placed under ", i );
				_playerToTickObject[playerIndex].transform.parent = _tickTransformsOnMap[i];
				_playerToTickObject[playerIndex].transform.localPosition = Vector3.right * _tickSeparation * index;
				_playerToTickObject[playerIndex].transform.localScale = Vector3.one;
			}
		}

		// Ticks of players without a vote are collected first and removed afterwards, since
		// removing entries while enumerating the dictionary would throw.
		List<int> playersToRemove = new List<int>();
		foreach ( int playerIndex in _playerToTickObject.Keys )
		{
			if ( !_playerToSelectedMap.ContainsKey(playerIndex) )
			{
				playersToRemove.Add ( playerIndex );
			}
		}
		
		foreach ( int playerIndex in playersToRemove )
		{
			Destroy ( _playerToTickObject[playerIndex] );
			_playerToTickObject.Remove ( playerIndex );
		}
	}
	
	public void ResetTicks()
	{
		if ( _playerToSelectedMap != null )
		{
			// With no votes left, RefreshTicks destroys every tick.
			_playerToSelectedMap.Clear();
			RefreshTicks();
		}
	}
	
	public void StartMapVote()
	{
		_menuManager.logoElement.SetHeadingText( "UI_MULTIPLAYER_VOTE_MAP", null );
	}

	void Map0Selected()
	{
		// Options 0 and 2 accept a vote only once some client has unlocked the game, while option
		// 1 is always open; Update shows the lock icons in that locked state.
		if (GameSession.instance.anyClientsUnlockedGame)
		{
			MultiplayerVotingSystem.instance.CastVote( 0 );
		}
	}
	
	void Map1Selected()
	{
		MultiplayerVotingSystem.instance.CastVote( 1 );
	}
	
	void Map2Selected()
	{
		if (GameSession.instance.anyClientsUnlockedGame)
		{
			MultiplayerVotingSystem.instance.CastVote( 2 );
		}
	}

	void OnMultiplayerVoteCast( int playerIndex, int voteValue )
	{
		MapSelectedBy( playerIndex, voteValue );
	}

	void OnMultiplayerVoteResults( int result )
	{
	}

	void Update()
	{
		_status.Text = MultiplayerVotingSystem.instance.GetStatusString();
		var enableLockIcons = !GameSession.instance.anyClientsUnlockedGame;
		_leftLockIcon.gameObject.SetActive(enableLockIcons);
		_rightLockIcon.gameObject.SetActive(enableLockIcons);

		if ( GameSession.instance.connectivity != GameSession.Connectivity.Offline )
		{
			// Four fixed player slots are refreshed each frame; an empty slot clears its name and
			// hides its avatar, and offline sessions leave the avatars untouched.
			for ( var playerIndex = 0; playerIndex < 4; playerIndex++ )
			{
				var player = Multiplayer.GetPlayerFromIndex( playerIndex );
				if ( player != null )
				{
					playerAvatars[playerIndex].gameObject.SetActive( true );
					if (player.state == MultiplayerPlayer.ConnectionState.Connecting)
					{
						_playerNames[playerIndex].Text = "Connecting..";
					}
					else
					{
						_playerNames[playerIndex].Text = player.name;
					}

					var avatarMaterial = playerAvatars[playerIndex].sharedMaterial;

					// A profile picture is shown through the custom shader with a mid-grey tint;
					// otherwise the default texture is coloured with the player's primary,
					// secondary and illumination colours.
					if (player.profilePicture != null)
					{
						avatarMaterial.mainTexture = player.profilePicture;
                        avatarMaterial.shader = _customAvatarShader;
                        avatarMaterial.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
					}
					else
					{
                        avatarMaterial.mainTexture = _defaultAvatarTexture;
                        avatarMaterial.shader = _defaultAvatarShader;

                        var colors = GameSession.instance.GetMultiplayerColours(player);

                        avatarMaterial.SetColor("_Color", colors.primaryColour);
                        avatarMaterial.SetColor("_SecondaryColor", colors.secondaryColour);
                        avatarMaterial.SetColor("_IllumColor", colors.illuminationColour);
					}
				}
				else
				{
					_playerNames[playerIndex].Text = string.Empty;
					playerAvatars[playerIndex].gameObject.SetActive( false );
				}
			}
		}
	}

	void DisconnectPressed()
	{
		// The disconnect and navigation run only when the dialog is confirmed. In a running game
		// the title screen is loaded; otherwise the menu history is cleared and the pause menu is
		// shown without recording history.
		_menuManager.dialogController.ShowDialog( "UI_MULTIPLAYER_ASK_DISCONNECT", DialogController.DialogType.OkBack, delegate {
			Multiplayer.Disconnect();
			if ( GameController.hasInstance )
			{
				var gameStarter = _menuManager.GetComponentInChildren<GameStarter>();
				if ( gameStarter != null )
				{
					gameStarter.LoadTitleScreen( false );
				}
			}
			else
			{
				_menuManager.ClearHistory();
				_menuManager.Show( _menuManager.pauseMenu, MenuManager.MenuChangeOption.DoNotRecordHistory );
			}
		}, null );
	}
	
	void OnMultiplayerDisconnected( Multiplayer.Error error )
	{
		// A clean disconnect (Error.NoError) stays on this menu; the dialog handler above does its
		// own navigation.
		if ( error != Multiplayer.Error.NoError )
		{
			if ( GameController.hasInstance )
			{
				var gameStarter = _menuManager.GetComponentInChildren<GameStarter>();
				if ( gameStarter != null )
				{
					gameStarter.LoadTitleScreen( false );
				}
			}
			else
			{
				_menuManager.ClearHistory();
				_menuManager.Show( _menuManager.pauseMenu, MenuManager.MenuChangeOption.DoNotRecordHistory );
			}
		}
	}
	
	void OnMultiplayerPlayerLeft( MultiplayerPlayer player )
	{
		// Removing the leaver's vote and refreshing destroys that player's tick.
		if ( _playerToSelectedMap.ContainsKey( player.playerIndex ) )
		{
			_playerToSelectedMap.Remove( player.playerIndex );
			RefreshTicks();
		}
	}
	
}
