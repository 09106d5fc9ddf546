/*
 * Tracks per-level state: spawn points, AI node paths, counts of enemies, items and secrets,
 * elapsed time and the alarm flag. Reset must run before the paths or spawn queries are used. It
 * gathers spawn points before building paths, because the entrance path starts from the first
 * spawn point. The entrance and exit coroutines drive the elevator shaft's texture scroll, screen
 * shake, intro dialog and doors. The exit routine then hands off to a routine that carries each
 * player's pose from the exit to the spawn point. TriggerAlarm flips isAlarmTriggered, which
 * switches GetCurrentPath from the end-switch path to the exit path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelManager : SingletonBehaviour<LevelManager> 
{
	/// <summary>
	/// Serialized, but FindSpawnPoints replaces this list with every object tagged "SpawnPoint".
	/// </summary>
	[SerializeField] private List<GameObject> _spawnPoints;
	[SerializeField] private Material _elevatorShaftMaterial;
	
	/// <summary>
	/// Maps a player id (local index offline, network index online) to the spawn transform last
	/// handed to that player; FindSpawnPoints empties it.
	/// </summary>
	private Dictionary<int, Transform> _lastPlayerSpawnPoints = new Dictionary<int, Transform>();

	public List<GameObject> spawnPoints { get { return _spawnPoints; } }
	public bool isAlarmTriggered { get; private set; }

	/// <summary>
	/// Zeroed by Reset and advanced in LateUpdate every frame, whatever the game state.
	/// </summary>
	private float _gameTimeSinceLevelStart;
	public float GameTimeSinceLevelStart { get { return _gameTimeSinceLevelStart; } }

	/// <summary>
	/// Includes each EnemySpawner's numToSpawn as well as enemies already placed.
	/// </summary>
	public int enemiesInLevel { get; private set; }
	public int itemsInLevel { get; private set; }
	public int secretsInLevel { get; private set; }

	private AINodePath _pathToLevelEntrance;
	private AINodePath _pathToLevelExit;
	private AINodePath _pathToEndSwitch;

	public AINodePath pathToLevelEntrance { get { return _pathToLevelEntrance; } }
	
	public override void OnDestroy()
	{
		// Stops the shaft scroll so the animated material is not left moving after the level goes
		// away.
		SetElevatorMovement( 0.0f );
		
		base.OnDestroy();
	}

	/// <summary>
	/// Returns null unless playing; either path may also be null when FindPaths found no target
	/// object, no node map or no nearby node.
	/// </summary>
	public AINodePath GetCurrentPath()
	{
		if ( GameController.instance.stateMachine.state != GameController.State.Playing )
		{
			return null;		
		}
		if ( isAlarmTriggered )
		{
			return _pathToLevelExit;
		}
		return _pathToEndSwitch;
	}
	
	private Door GetDoorWithTag( string tag )
	{
		GameObject doorInTheWay = GameObject.FindWithTag( tag );
		if ( doorInTheWay != null )
		{
			return doorInTheWay.GetComponent<Door>();
		}
		return null;
	}
	
	/// <summary>
	/// Writes speed into the vertical frame offset of the shaft material's animated entry; it does
	/// nothing if there is no UVAnimationManager or the material is not registered with it.
	/// </summary>
	private void SetElevatorMovement( float speed )
	{
		if ( UVAnimationManager.hasInstance )
		{
			UVAnimationManager.AnimatedMaterial elevatorShaftMaterial =
				UVAnimationManager.instance.GetAnimatedMaterial( _elevatorShaftMaterial );
			
			if ( elevatorShaftMaterial != null )
			{
				elevatorShaftMaterial.frameOffset = new Vector2( 0.0f, speed );
			}
		}
	}
	
	public void StartEntranceSequence( bool isRestartingLevel )
	{
		StartCoroutine( EnterLevelRoutine( isRestartingLevel ) );
	}
	
	/// <summary>
	/// Restarts and multiplayer skip straight to opening the entrance door. A first single-player
	/// entry scrolls the shaft for 2 s, shakes and stops it, and waits 0.5 s. It then shows the
	/// optional intro dialog with another 0.5 s wait, so the door opens after 2.5 or 3 s.
	/// </summary>
	private System.Collections.IEnumerator EnterLevelRoutine( bool isRestartingLevel )
	{
		if ( isRestartingLevel == false && GameSession.instance.gameMode != GameSession.GameMode.Multiplayer )
		{
			SetElevatorMovement( 1.0f );
			yield return new WaitForSeconds( 2.0f );

			ShakeAllPlayers( 0.1f, 0.5f );
			SetElevatorMovement( 0.0f );
			yield return new WaitForSeconds( 0.5f );

			// say dialog
			List<Player> players = PlayerManager.instance.GetLocalPlayers();
			LevelMetadata.LevelDetails details = LevelMetadata.instance.currentLevelDetails;
			// The extra half-second wait is only taken when there is an intro dialog key to show.
			if ( details != null && details.levelIntroDialog != string.Empty )
			{
				string dialog = Language.Get( details.levelIntroDialog );
				foreach ( Player p in players )
				{
					// Players without a HUD get no dialog.
					if ( p.playerHUD != null )
					{
						p.playerHUD.dialogSystem.SayOneOff( dialog, details.dialogCharacter, interrupt: true, useTail: false );
					}
				}
				yield return new WaitForSeconds( 0.5f );
			}
		}

		Door entranceDoor = GetDoorWithTag( "Entrance" );
		if ( entranceDoor != null )
		{
			entranceDoor.Open( playSound: false );
		}
	}

	public void Reset()
	{
		isAlarmTriggered = false;

		// Spawn points are found first because FindPaths reads _spawnPoints[0].
		FindSpawnPoints();	
		FindPaths();
		
		_gameTimeSinceLevelStart = 0.0f;
		
		// Example: 4 placed enemies plus two spawners with numToSpawn 3 gives enemiesInLevel 10.
		enemiesInLevel = FindObjectsOfType( typeof( Enemy ) ).Length;
		foreach( System.Object spawner in FindObjectsOfType( typeof( EnemySpawner ) ) )
		{
			enemiesInLevel += ( spawner as EnemySpawner ).numToSpawn;
		}
		itemsInLevel = FindObjectsOfType( typeof( Pickup ) ).Length;
		secretsInLevel = FindObjectsOfType( typeof( SecretDoor ) ).Length;
	}
	
	/// <summary>
	/// Rebuilds all three paths from null, each from the AI node closest to its target. A path
	/// stays null when its target object is missing, there is no AINodeMap, or no closest node is
	/// found. Only the entrance path passes true as the second AINodePath argument.
	/// </summary>
	private void FindPaths()
	{
		_pathToEndSwitch = null;
		EndSwitch endSwitch = FindObjectOfType( typeof( EndSwitch ) ) as EndSwitch;
		if ( endSwitch != null && AINodeMap.hasInstance )
		{
			AINode endNode = AINodeMap.instance.GetClosestNode( endSwitch.transform.position );
			if ( endNode != null )
			{
				_pathToEndSwitch = new AINodePath( endNode, false );
			}
		}
		
		_pathToLevelExit = null;
		LevelExit levelExit = FindObjectOfType( typeof( LevelExit ) ) as LevelExit;
		if ( levelExit != null && AINodeMap.hasInstance )
		{
			AINode exitNode = AINodeMap.instance.GetClosestNode( levelExit.transform.position );
			if ( exitNode != null )
			{
				_pathToLevelExit = new AINodePath( exitNode, false );
			}
		}
		
		_pathToLevelEntrance = null;
		// Uses whichever spawn point FindGameObjectsWithTag returned first.
		if ( _spawnPoints.Count > 0 && AINodeMap.hasInstance )
		{
			AINode entranceNode = AINodeMap.instance.GetClosestNode( _spawnPoints[0].transform.position );
			if ( entranceNode != null )
			{
				_pathToLevelEntrance = new AINodePath( entranceNode, true );
			}
		}
	}

	/// <summary>
	/// Snaps a direction to the nearest of the four horizontal axes by comparing |x| and |z|,
	/// ignoring y; ties go to the x branch. Example: (3, 0, -5) has |3| &lt; |5| and negative z, so
	/// it returns a rotation facing -forward.
	/// </summary>
	private Quaternion GetRightAngleRotation( Vector3 lookDirection )
	{
		// find the closest right angle direction the player can face to exit
		if ( Mathf.Abs( lookDirection.x ) < Mathf.Abs( lookDirection.z ) )
		{
			if ( lookDirection.z < 0.0f )
			{
				return Quaternion.LookRotation( -Vector3.forward, Vector3.up );
			}
			else
			{
				return Quaternion.LookRotation( Vector3.forward, Vector3.up );
			}
		}
		else
		{
			if ( lookDirection.x < 0.0f )
			{
				return Quaternion.LookRotation( Vector3.left, Vector3.up );
			}
			else
			{
				return Quaternion.LookRotation( Vector3.right, Vector3.up );
			}		
		}
	}

	public void FindSpawnPoints()
	{
		_lastPlayerSpawnPoints.Clear();
		_spawnPoints = new List<GameObject>( GameObject.FindGameObjectsWithTag( "SpawnPoint" ) );

		Door entranceDoor = GetDoorWithTag( "Entrance" );
		if ( entranceDoor != null )
		{
			// spawn points face away from the entrance door by default
			foreach ( GameObject spawnPoint in _spawnPoints )
			{
				// The vector runs from the spawn point to the door and is snapped to an axis by
				// GetRightAngleRotation.
				Vector3 lookDirection = entranceDoor.transform.position - spawnPoint.transform.position;
				
				spawnPoint.transform.rotation = GetRightAngleRotation( lookDirection );
			}
		}
		
		// In multiplayer this second pass overwrites the door-based rotation.
		if ( GameSession.hasInstance && GameSession.instance.gameMode == GameSession.GameMode.Multiplayer )
		{
			// spawn points point to the farthest direction they can
			int layerMask = LayerPresets.WorldMask | LayerPresets.DoorMask | LayerPresets.PropMask;
			
			RaycastHit rayHit;
			foreach ( GameObject spawnPoint in _spawnPoints )
			{
				// Rays start one unit above the point so they clear the floor.
				Vector3 spawnPos = spawnPoint.transform.position + Vector3.up;

				float bestAngle = 0.0f;
				float bestDist = 0.0f;
				// Tests 0, 90, 180 and 270 degrees and keeps the direction whose first hit is
				// farthest. A ray that hits nothing is ignored, and if no ray hits the angle stays
				// 0. Example: hits at 4, 12, 7 and none give 90 degrees.
				for ( int a = 0; a < 4; ++a )
				{
					float angle = a * 90.0f;
					if ( Physics.Raycast( spawnPos, Quaternion.AngleAxis( angle, Vector3.up ) * Vector3.forward, out rayHit, Mathf.Infinity, layerMask ) )
					{
						if ( rayHit.distance > bestDist )
						{
							bestAngle = angle;
							bestDist = rayHit.distance;
						}
					}
				}
				
				spawnPoint.transform.rotation = Quaternion.AngleAxis( bestAngle, Vector3.up );
			}
		}
	}
	
	/// <summary>
	/// Callers can yield on the returned Coroutine, but it completes when the reposition routine is
	/// started, not when it finishes.
	/// </summary>
	public Coroutine StartExitSequence()
	{
		return StartCoroutine( ExitLevelRoutine() );
	}

	/// <summary>
	/// Records each player's position and facing in the exit's local frame, then rebuilds them in
	/// the first SpawnPoint's frame so the group keeps its formation. When an exit door exists, the
	/// exit frame is snapped to face it. Offsets are taken only after the controller reaches
	/// Starting, so movement up to that point is kept.
	/// </summary>
	private System.Collections.IEnumerator RepositionPlayersRoutine()
	{
		Door exitDoor = GetDoorWithTag( "Exit" );
		LevelExit exit = FindObjectOfType( typeof( LevelExit ) ) as LevelExit;

		// save each player's position and rotation
		List<GameObject> playerObjects = PlayerManager.instance.GetPlayerObjects();
		Vector3[] playerOffsetPositions = new Vector3[playerObjects.Count];
		Vector3[] playerOffsetDirections = new Vector3[playerObjects.Count];
		
		// create a transform to represent the exit
		GameObject tempExitTransform = new GameObject( "Temporary exit transform" );
		// Parented to the manager and destroyed at the end of this routine.
		tempExitTransform.transform.parent = transform;
		tempExitTransform.transform.position = exit.transform.position;
		tempExitTransform.transform.rotation = exit.transform.rotation;

		if ( exitDoor != null )
		{
			tempExitTransform.transform.rotation = GetRightAngleRotation( exitDoor.transform.position - tempExitTransform.transform.position );
		}
		
		// wait until controller is not waiting to fade out
		while ( GameController.instance.stateMachine.state != GameController.State.Starting )
		{
			// Checks once per frame.
			yield return null;
		}
		
		// save where players are relative to exit
		for ( int a = 0; a < playerObjects.Count; a++ )
		{
			playerOffsetPositions[a] = tempExitTransform.transform.InverseTransformPoint( playerObjects[a].transform.position );
			playerOffsetDirections[a] = tempExitTransform.transform.InverseTransformDirection( playerObjects[a].transform.forward );
		}
		
		// move each player so that they are at the entrance, based on their offset
		GameObject spawnPoint = GameObject.FindGameObjectWithTag( "SpawnPoint" );
		for ( int a = 0; a < playerObjects.Count; a++ )
		{
			Vector3 newPosition = spawnPoint.transform.TransformPoint( playerOffsetPositions[a] );
			// Height is forced to 0.01 whatever the recorded offset.
			newPosition.y = 0.01f;
			playerObjects[a].transform.position = newPosition;
			playerObjects[a].transform.rotation = Quaternion.LookRotation( spawnPoint.transform.TransformDirection( playerOffsetDirections[a] ), Vector3.up );
		}
		
		// delete the temp transform
		Destroy( tempExitTransform );
	}
	
	private System.Collections.IEnumerator ExitLevelRoutine()
	{
		// Clearing the alarm here keeps GetCurrentPath on the end-switch path and keeps the alarm
		// music variant off afterwards.
		isAlarmTriggered = false;

		Door exitDoor = GetDoorWithTag( "Exit" );
		if ( exitDoor != null )
		{
			exitDoor.Close();
		}

		yield return new WaitForSeconds( 3.0f );

		// Shake the players and the elevator shaft
		ShakeAllPlayers( 0.1f, 0.5f );
		// The shaft keeps scrolling after this routine; EnterLevelRoutine or OnDestroy set it back
		// to 0.
		SetElevatorMovement( 1.0f );
		yield return new WaitForSeconds( 2.0f );
		
		yield return null;
		
		StartCoroutine( RepositionPlayersRoutine() );
	}

	/// <summary>
	/// Outside multiplayer this always returns the first spawn point, which requires at least one.
	/// In multiplayer a candidate must be unseen by players and at least 5 units from them. It must
	/// also not be anyone's last spawn point and not be visible from other players' last points,
	/// with both points tested one unit up. A random candidate wins, otherwise the farthest
	/// fallback, and the choice is recorded for this player.
	/// </summary>
	public Transform GetSpawnPosition( PlayerInfo playerInfo )
	{
		if ( GameSession.instance.gameMode != GameSession.GameMode.Multiplayer )
		{
			return _spawnPoints[0].transform;
		}
		
		int playerId = GameSession.instance.connectivity != GameSession.Connectivity.Online ? playerInfo.localPlayerIndex : playerInfo.multiplayerPlayer.playerIndex;

		// only spawn at positions that are not visible to players, and preferrably not near a player
		List<Transform> safeSpawnPoints = new List<Transform>();
		foreach ( GameObject spawnPoint in _spawnPoints )
		{
			Vector3 spawnPos = spawnPoint.transform.position + Vector3.up;
			if ( spawnPoint != null &&
				!PlayerUtils.IsVisibleToPlayers( spawnPos ) &&
				!PlayerUtils.IsNearToPlayers( spawnPos, 5.0f ) &&
				!_lastPlayerSpawnPoints.ContainsValue( spawnPoint.transform ) )
			{
				bool visibleToOtherPlayers = false;
				// This player's own previous point is skipped here but was already excluded by the
				// ContainsValue check above.
				foreach ( int otherId in _lastPlayerSpawnPoints.Keys )
				{
					Transform otherSpawnPoint = _lastPlayerSpawnPoints[otherId];
					if ( otherId != playerId && otherSpawnPoint != null )
					{
						if ( PlayerUtils.IsVisible( spawnPos, otherSpawnPoint.position + Vector3.up ) )
						{
							visibleToOtherPlayers = true;
							break;
						}
					}
				}
				if ( visibleToOtherPlayers == false )
				{
					safeSpawnPoints.Add( spawnPoint.transform );
				}
			}
		}
		
		Transform bestSpawnPoint = null;
		if ( safeSpawnPoints.Count > 0 )
		{
			// if there are safe places to spawn, spawn randomly
			bestSpawnPoint = safeSpawnPoints[UnityEngine.Random.Range( 0, safeSpawnPoints.Count )];
		}
		else
		{
			// Each point scores the smaller of its distance to the closest player and its distance
			// to other players' last spawns, and the highest score wins. Example: A scores min(10,
			// 4) = 4 and B scores min(6, 8) = 6, so B is chosen. The first point is always taken
			// at the start, so the fallback is set whenever the list is non-empty.
			DebugUtils.Log( "All spawn positions are visible or recent. Picking furthest one available" );
			GameObject fallbackPoint = null;
			float bestDist = 0.0f;
			foreach ( GameObject spawnPoint in _spawnPoints )
			{
				float dist = PlayerUtils.GetDistanceToClosestPlayer( spawnPoint.transform.position );
				foreach ( int otherId in _lastPlayerSpawnPoints.Keys )
				{
					Transform otherSpawnPoint = _lastPlayerSpawnPoints[otherId];
					if ( otherId != playerId && otherSpawnPoint != null )
					{
						dist = Mathf.Min( dist, Vector3.Distance( otherSpawnPoint.position, spawnPoint.transform.position ) );
					}
				}
				
				if ( fallbackPoint == null || bestDist < dist )
				{
					fallbackPoint = spawnPoint;
					bestDist = dist;
				}
			}
			
			bestSpawnPoint = fallbackPoint.transform;
		}
		
		// Overwrites this player's previous entry.
		_lastPlayerSpawnPoints[playerId] = bestSpawnPoint;
		return bestSpawnPoint;
	}

	private void ShakeAllPlayers( float intensity, float duration )
	{
		foreach( GameObject player in PlayerManager.instance.GetPlayerObjects() )
		{	
			Player playerComponent = player.GetComponent<Player>();
			// Expects every player object to carry a Player component.
			playerComponent.ShakeScreen( intensity, duration );
		}
	}
		
	/// <summary>
	/// Acts once until Reset or the exit routine clears the flag. It opens locked doors, unlocks
	/// spawners, activates every siren and turret, rebuilds paths and fades the music.
	/// </summary>
	public void TriggerAlarm()
	{
		if ( isAlarmTriggered == false )
		{
			isAlarmTriggered = true;

			// unlock all doors
			foreach ( System.Object door in FindObjectsOfType( typeof( Door ) ) )
			{
				Door theDoor = door as Door;
				if ( theDoor.isLocked )
				{
					theDoor.Open( playSound: false );
				}
			}
			
			// unlock enemy spawners
			foreach ( System.Object spawner in FindObjectsOfType( typeof( EnemySpawner ) ) )
			{
				( spawner as EnemySpawner ).Unlock();
			}
			
			// trigger hidden sirens
			foreach ( System.Object siren in FindObjectsOfType( typeof( AlarmSiren ) ) )
			{
				( siren as AlarmSiren ).Activate();
			}
			
			// trigger hidden turrets
			foreach ( System.Object turret in FindObjectsOfType( typeof( Turret ) ) )
			{
				( turret as Turret ).Activate();
			}
			
			// Rebuilds all three paths after the doors have been opened; GetCurrentPath now
			// returns the exit path.
			FindPaths();
			
			MusicManager.instance.FadeMusicOnAlarm();
		}	
	}
	
	private void LateUpdate()
	{
		_gameTimeSinceLevelStart += Time.deltaTime;
	}
}
