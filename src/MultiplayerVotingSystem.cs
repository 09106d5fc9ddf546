/*
 * Runs networked votes in two stages, first a game mode and then a map, with the host as the
 * authority. The host picks up to three options, validates incoming votes and relays each one to
 * the others. Clients send their votes to the server and request the mode, options, poll type and
 * existing votes when a poll begins. Update counts down a 30-second overall timer and, while every
 * connected player has voted, a 3-second timer; when either reaches zero on the host, EndPoll
 * picks and broadcasts the winner. OnPollHasEnded turns a mode result into the map poll and a map
 * result into a game start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MultiplayerVotingSystem : SingletonBehaviour<MultiplayerVotingSystem>
{
	/// <summary>
	/// The short countdown that runs only while all votes are in; debug bots also vote after this
	/// delay.
	/// </summary>
	private const float _pollTimeoutDuration = 3.0f;
	private const float _overallTimeoutDuration = 30.0f;
	private MultiplayerView _multiplayerView;
	
	/// <summary>
	/// Player index to a position in _votingOptions, not to a metadata index; EndPoll converts the
	/// winning position.
	/// </summary>
	private Dictionary<int, int> _votes;
	private List<int> _votingOptions;
	
	/// <summary>
	/// Held at its full value whenever some vote is missing.
	/// </summary>
	private float _pollTimeoutRemaining;
	private float _overallTimeoutRemaining;
	
	public bool isMapPoll;

	public bool pollIsOpen { get; private set; }
	public event Action<int, int> onVoteCasted;
	public event Action<int> onVotingResults;
	public event Action<List<int>> onVotingOptionsSet;

	/// <summary>
	/// True only while the poll is open and every listed player is Connected and has a vote
	/// recorded.
	/// </summary>
	public bool allVotesCasted
	{
		get
		{
			if ( pollIsOpen )
			{
				for ( int a = 0; a < Multiplayer.players.Count; ++a )
				{
					if ( Multiplayer.players[a].state != MultiplayerPlayer.ConnectionState.Connected )
						return false;
					
					if ( _votes.ContainsKey( Multiplayer.players[a].playerIndex ) == false )
						return false;
				}

				return true;
			}

			return false;
		}
	}
	
	public bool myVoteCasted { get { return pollIsOpen && _votes.ContainsKey( Multiplayer.player.playerIndex ); } }

	public override void Awake()
	{
		base.Awake();

		// Only the instance that is the singleton sets up its collections.
		if ( this == MultiplayerVotingSystem.instance )
		{
			_multiplayerView = GetComponent<MultiplayerView>();
			_votes = new Dictionary<int, int>();
			_votingOptions = new List<int>();
			pollIsOpen = false;
		}
	}

	/// <summary>
	/// Clears state and opens the poll on every peer. The host picks options and tells the others
	/// to begin. A client instead asks the server for the multiplayer mode and the full poll state.
	/// </summary>
	public void BeginPoll()
	{
		ResetPoll();
		
		MenuManagerFactory.instance.GetMenuManager().votingMenuController.ResetTicks();
		
		// Host picks the voting options, everyone else will get it from host if there is nobody else with a connected status
		if ( Multiplayer.isHost )
		{
			RandomPickVotingOptions();
			_multiplayerView.RPC( "OnRemoteBeginPoll", RPCMode.Others );
		}
		else
		{
			RequestMultiplayerMode();
			RequestPollState();
		}
		
		// Connect remaining bots
		if ( Debug.isDebugBuild && GameSession.instance.autoEnableBots )
		{
			// In debug builds with autoEnableBots, casts a random vote of 0, 1 or 2 after the
			// short poll delay.
			CoroutineUtils.AfterSecondsCoroutine( _pollTimeoutDuration,
				() => 
				{
					CastVote( UnityEngine.Random.Range( 0, 3 ) );
				});
		}
	}
	
	/// <summary>
	/// Picks up to three distinct indices into the map list or game mode list, depending on
	/// isMapPoll; duplicates are drawn again. When the game is unlocked every pick is random.
	/// Otherwise the first and third come from 1..n-1 and the second is 0. Example with 5 locked
	/// modes: [3, 0, 1].
	/// </summary>
	private void RandomPickVotingOptions()
	{
		if ( Multiplayer.isHost == false )
			return;

		List<int> indices = new List<int>();
		
		int numOptions = isMapPoll ? LevelMetadata.instance.multiplayerMaps.Length : GameModeMetadata.instance.gameModes.Length;
		
		// random three votes
		while ( indices.Count < 3 && indices.Count < numOptions )
		{
			int randomIndex;
			if ( GameSession.isGameUnlocked )
			{
				randomIndex = UnityEngine.Random.Range( 0, numOptions );
			}
			else
			{
				// we want Arcade in the queue too for new players that don't have game upside, so the second one added should still be Arcade
				if ( indices.Count == 1 )
				{
					randomIndex = 0;
				}
				else
				{
					// otherwise pick random from the rest
					randomIndex = UnityEngine.Random.Range( 1, numOptions );
				}
			}
			
			if ( !indices.Contains( randomIndex ) )
			{
				indices.Add( randomIndex );
			}
		}
		
		// Replaces the list object, so a list obtained earlier from GetVotingOptions is no longer
		// the live one.
		_votingOptions = indices;
		
		if ( onVotingOptionsSet != null )
			onVotingOptionsSet( _votingOptions );
	}
	
	private void ResetPoll()
	{
		// Restores both timers, empties options and votes, and opens the poll.
		_pollTimeoutRemaining = _pollTimeoutDuration;
		_overallTimeoutRemaining = _overallTimeoutDuration;
		
		_votingOptions.Clear();
		_votes.Clear();
		
		pollIsOpen = true;
	}
	
	public void ClosePoll()
	{
		pollIsOpen = false;
		_votes.Clear();
	}
	
	[RPC]
	private void OnRemoteVote( MultiplayerPlayer player, int votingValue )
	{
		if ( pollIsOpen == false )
			return;

		if ( player == null )
			return;

		if ( Multiplayer.isHost && IsValidVote( votingValue ) == false )
			return;

		_votes[player.playerIndex] = votingValue;

		// propagate the RPC if you're the host			
		if ( Multiplayer.isHost )
		{
			_multiplayerView.RPC( "OnRemoteVote", RPCMode.Others, player, votingValue );
		}

		if ( onVoteCasted != null )
			onVoteCasted( player.playerIndex, votingValue );
	}
	
	[RPC]
	private void OnRemoteSetPollMode( bool mapPoll )
	{
		isMapPoll = mapPoll;

		if ( isMapPoll )
		{
			MenuManager menuManager = MenuManagerFactory.instance.GetMenuManager();
			menuManager.votingMenuController.StartMapVote();
		}
	}
	
	[RPC]
	private void OnRemoteClearVotingOptions()
	{
		_votingOptions.Clear();
	}
	
	[RPC]
	private void OnRemoteAddVotingOption( int option )
	{
		_votingOptions.Add( option );
	}
	
	[RPC]
	private void OnRemoteVotingOptionsSet()
	{
		if ( onVotingOptionsSet != null )
			onVotingOptionsSet( _votingOptions );
	}
	
	public void RequestMultiplayerMode()
	{
		// The RPC name matches the method below as spelled.
		_multiplayerView.RPC( "SendMulitplayerMode", RPCMode.Server, Multiplayer.player );
	}
	
	[RPC]
	private void SetMultiplayerMode( int mode )
	{
		GameSession.instance.multiplayerMode = ( GameSession.MultiplayerMode ) mode;
		MenuManagerFactory.instance.GetMenuManager().multiplayerMenuController.selectedMultiplayerMode = ( GameSession.MultiplayerMode ) mode;
	}

	[RPC]
	private void SendMulitplayerMode( MultiplayerPlayer player )
	{
		if ( Multiplayer.isHost )
		{
			_multiplayerView.RPC( "SetMultiplayerMode", player, (int)GameSession.instance.multiplayerMode );
		}
	}
	
	// GETTERS
	public List<int> GetVotingOptions() { return _votingOptions; }
	public Dictionary<int, int> GetVotes() { return _votes; }
	
	// SETTERS
	public void CastVote( int votingValue )
	{
		int playerIndex = Multiplayer.player.playerIndex;

		if ( pollIsOpen == false )
			return;
		
		// do nothing if the player was already voting for this
		if ( _votes.ContainsKey( playerIndex ) && _votes[playerIndex] == votingValue )
			return;
		
		if ( Multiplayer.isHost )
		{
			_votes[playerIndex] = votingValue;
			
			_multiplayerView.RPC( "OnRemoteVote", RPCMode.Others, Multiplayer.player, votingValue );

			if ( onVoteCasted != null )
				onVoteCasted( Multiplayer.player.playerIndex, votingValue );
		}
		else
		{
			_multiplayerView.RPC( "OnRemoteVote", RPCMode.Server, Multiplayer.player, votingValue );
		}
	}
	
	[RPC]
	private void OnRemoteBeginPoll()
	{
		BeginPoll();
	}
	
	[RPC]
	private void OnRemoteSendPollState( MultiplayerPlayer player )
	{
		// send voting options
		_multiplayerView.RPC( "OnRemoteClearVotingOptions", player );
		for ( int a = 0; a < _votingOptions.Count; ++a )
		{
			_multiplayerView.RPC( "OnRemoteAddVotingOption", player, _votingOptions[a] );
		}
		_multiplayerView.RPC( "OnRemoteVotingOptionsSet", player );
		
		// send poll mode
		_multiplayerView.RPC( "OnRemoteSetPollMode", player, isMapPoll );
		
		// send votes
		foreach ( int key in _votes.Keys )
		{
			_multiplayerView.RPC( "OnRemoteVote", player, Multiplayer.GetPlayerFromIndex( key ), _votes[key] );
		}
	}

	private bool IsValidVote( int votingValue )
	{
		// Valid votes are positions in the current options; with 3 options only 0, 1 and 2 pass.
		return votingValue >= 0 && votingValue < _votingOptions.Count;
	}

	private void RequestPollState()
	{
		if ( Multiplayer.isHost == false )
		{
			_multiplayerView.RPC( "OnRemoteSendPollState", RPCMode.Server, Multiplayer.player );
		}
	}
		
	[RPC]
	private void OnRemotePollEnded( int result )
	{
		if ( onVotingResults != null )
			onVotingResults( result );
		OnPollHasEnded( result );
		pollIsOpen = false;
	}
	
	/// <summary>
	/// Resets the overall timer to 30 whenever any player is not connected. Once all votes are in,
	/// it shows the smaller of the two countdowns, rounded up. Example: overall 25.3 and poll 1.2
	/// show 2. Above 10 seconds the text is the waiting message.
	/// </summary>
	public string GetStatusString()
	{
		if ( pollIsOpen )
		{
			for ( int a = 0; a < Multiplayer.players.Count; ++a )
			{
				if ( Multiplayer.players[a].state != MultiplayerPlayer.ConnectionState.Connected )
					_overallTimeoutRemaining = _overallTimeoutDuration;
			}
			
			int timeRemaining = Mathf.CeilToInt( _overallTimeoutRemaining );
			
			// let overall time remaining go down faster if everyone has voted
			if ( allVotesCasted )
				timeRemaining = Mathf.Min( timeRemaining, Mathf.CeilToInt( _pollTimeoutRemaining ) );
			
			// begin timeout status text if time remaining is 10 or fewer
			// map vote uses a different message than a gametype vote
			if ( timeRemaining <= 10 )
				return isMapPoll ? Language.Get( "UI_MULTIPLAYER_STARTING_IN" ).Replace( "<TIME>", timeRemaining.ToString() ) : Language.Get( "UI_MULTIPLAYER_VOTE_ENDING_IN" ).Replace( "<TIME>", timeRemaining.ToString() );
			return Language.Get( "UI_MULTIPLAYER_WAITING_FOR_PLAYERS" );
		}

		return string.Empty;
	}
	
	/// <summary>
	/// Counts only valid votes, keeps every option tied at the highest count and picks one of those
	/// at random. With no votes, or none valid, it picks a random position. Example: votes 0, 2, 2,
	/// 1, 0 give counts 2, 2, 1, so the winner is 0 or 2.
	/// </summary>
	private void EndPoll()
	{
		int winner = 0;
		
		if ( _votes.Count > 0 )
		{
			Dictionary<int, int> voteCounts = new Dictionary<int, int>();
			int maxVotes = 0;
			foreach ( int vote in _votes.Values )
			{
				if ( IsValidVote( vote ) == false )
					continue;

				if ( voteCounts.ContainsKey( vote ) )
				{
					voteCounts[vote]++;
				}
				else 
				{
					voteCounts[vote] = 1;
				}

				maxVotes = Mathf.Max( maxVotes, voteCounts[vote] );
			}
			
			foreach( int vote in _votes.Values )
			{
				if ( voteCounts.ContainsKey( vote ) && voteCounts[vote] < maxVotes )
				{
					voteCounts.Remove( vote );
				}
			}
			
			List<int> votedFor = new List<int>( voteCounts.Keys );
			if ( votedFor.Count > 0 )
			{
				winner = votedFor[UnityEngine.Random.Range( 0, votedFor.Count )];
			}
			else
			{
				winner = UnityEngine.Random.Range( 0, _votingOptions.Count );
			}
		}
		else
		{
			// random the winner if not enough votes
			winner = UnityEngine.Random.Range( 0, _votingOptions.Count );
		}

		// randomize the gametype if votes were unresolved at the last minute
		if ( _votingOptions.Count < 3 )
		{
			RandomPickVotingOptions();
		}

		// Converts the winning position into a map or game mode index.
		winner = _votingOptions[winner];

		_votes.Clear();
		
		pollIsOpen = false;
		
		// propagate the result
		_multiplayerView.RPC( "OnRemotePollEnded", RPCMode.Others, winner );
		
		if ( onVotingResults != null )
			onVotingResults( winner );
		OnPollHasEnded( winner );
	}

	/// <summary>
	/// Every peer counts down the overall timer, but only the host ends the poll. The short timer
	/// counts down only while all votes are in and snaps back to 3 seconds otherwise.
	/// </summary>
	private void Update()
	{
		if ( pollIsOpen )
		{
			_overallTimeoutRemaining = Mathf.Max( 0.0f, _overallTimeoutRemaining - Time.deltaTime );
			
			// host can prematurely end the poll
			if ( Multiplayer.isHost && _overallTimeoutRemaining <= 0.0f )
			{
				EndPoll();	
			}
			else
			{
				if ( allVotesCasted )
				{
					_pollTimeoutRemaining = Mathf.Max( 0.0f, _pollTimeoutRemaining - Time.deltaTime );
					
					// host can prematurely end the poll
					if ( Multiplayer.isHost && _pollTimeoutRemaining <= 0.0f )
					{
						EndPoll();
					}
				}
				else
				{
					_pollTimeoutRemaining = _pollTimeoutDuration;
				}
			}
		}
	}

	/// <summary>
	/// A game mode result sets the mode and flips isMapPoll before the host begins the next poll,
	/// so RandomPickVotingOptions draws from the map list. A map result stores the scene name and
	/// starts a game only when no GameController exists. Each call toggles isMapPoll, keeping the
	/// stages alternating.
	/// </summary>
	void OnPollHasEnded( int result )
	{
		MenuManager menuManager = MenuManagerFactory.instance.GetMenuManager();
		
		if ( isMapPoll == false )
		{
			isMapPoll = true;
			menuManager.multiplayerMenuController.selectedMultiplayerMode = GameModeMetadata.instance.gameModes[result].mode;
			GameSession.instance.multiplayerMode = GameModeMetadata.instance.gameModes[result].mode;

			// If you're host, immediately begin map poll
			if ( Multiplayer.isHost )
			{
				BeginPoll();
				menuManager.votingMenuController.StartMapVote();
			}
		}
		else
		{
			isMapPoll = false;
			LevelMetadata.MultiplayerLevelDetails details = LevelMetadata.instance.multiplayerMaps[result];

			GameSession.instance.votedMap = details.sceneName;

			// start game here
			if ( GameController.hasInstance == false )
			{
				menuManager.gameStarter.StartNewMultiplayerGame( GameSession.instance.connectivity, GameSession.GameMode.Multiplayer, menuManager.multiplayerMenuController.selectedMultiplayerMode, numLocalPlayers: 1, numBots: 0, fragLimit: 15, multiplayerLevelDetails: details );
			}	
		}
	}

	/// <summary>
	/// The host replays existing votes to a new player.
	/// </summary>
	void OnMultiplayerPlayerJoined( MultiplayerPlayer player )
	{
		// keep new players up to date on votes
		if ( Multiplayer.isHost )
		{
			foreach ( int key in _votes.Keys )
			{
				_multiplayerView.RPC( "OnRemoteVote", player, Multiplayer.GetPlayerFromIndex( key ), _votes[key] );
			}
		}
	}

	/// <summary>
	/// A departing player's vote stops counting toward the tally and toward allVotesCasted.
	/// </summary>
	void OnMultiplayerPlayerLeft( MultiplayerPlayer player )
	{
		if ( _votes.ContainsKey( player.playerIndex ) )
		{
			_votes.Remove( player.playerIndex );
		}
	}

	/// <summary>
	/// Restarts the short countdown. A new host fills in options if it has fewer than three.
	/// </summary>
	void OnMultiplayerHostMigrated( MultiplayerPlayer newHost )
	{
		if ( pollIsOpen )
		{
			_pollTimeoutRemaining = _pollTimeoutDuration;
		}

		if ( newHost == Multiplayer.player )
		{
			if ( _votingOptions.Count < 3 )
			{
				RandomPickVotingOptions();
			}
		}
	}
		
	void OnMultiplayerDisconnected( Multiplayer.Error error )
	{
		ClosePoll();
	}
	
	/// <summary>
	/// Both timers go through the view's serialization so peers share one countdown.
	/// </summary>
	void OnSerializeMultiplayerView( MultiplayerBuffer buffer )
	{
		buffer.Serialize( ref _pollTimeoutRemaining );
		buffer.Serialize( ref _overallTimeoutRemaining );
	}
}
