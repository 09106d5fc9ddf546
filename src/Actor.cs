using UnityEngine;

public struct ResurrectionInfo
{
	public Vector3 position;
	public Quaternion rotation;

	public ResurrectionInfo(Vector3 p, Quaternion r)
	{
		position = p;
		rotation = r;
	}
}

public class Actor : MonoBehaviour
{
	public Transform autoTargetPosition;
	public MultiAudioSource audioSource = null;

	public bool isNetworkClone { get; protected set; }

	///For instantiated objects (i.e. drones, grenades..) this is the player that owns it
	public MultiplayerPlayer networkPlayerOwner {get; protected set;}
	
	/// Each actor has a link to its Actor Health component
	public ActorHealth health { get; private set; }
	
	/// Unique string identifying this NPC
	public string actorGUID { get; set; }

	private AINode _lastAINodeSampled;
	private Vector3 _lastPositionSampled = Vector3.zero;

	public virtual bool isRevivable { get { return false; } }
	
	// if this likely to return null due to lazyness; may yield the same results if called multiple times per frame
	public AINode GetClosestNode()
	{
		Vector3 currentPosition = transform.position;
		
		if (currentPosition != _lastPositionSampled || _lastAINodeSampled == null)
		{
			_lastPositionSampled = currentPosition;
			
			if (AINodeMap.hasInstance)
			{
				_lastAINodeSampled = AINodeMap.instance.GetClosestNode(currentPosition);
			}
			else
			{
				// Returns null when no AINodeMap exists.
				_lastAINodeSampled = null;
			}
		}
		return _lastAINodeSampled;
	}
	
	/// Find the ActorHealth component
	protected virtual void Awake()
	{
		health = GetComponent<ActorHealth>();
		actorGUID  = string.Empty;
		isNetworkClone = false;
	}

	protected virtual void OnObjectSpawned (PlayerInfo owner)
	{
		// Counts as a clone only when connected and owned by another player.
		isNetworkClone = Multiplayer.isConnected && networkPlayerOwner != Multiplayer.player;
	}

	protected virtual void Start()
	{
	}

	protected virtual void OnDestroy()
	{
	}

	// Called when Network.Instantiated
	private void OnMultiplayerInstantiate(MultiplayerPlayer owner)
	{
		DebugUtils.Log(gameObject.name, " has been instantiated by ", owner.name, " = ", owner.playerIndex);
		networkPlayerOwner = owner;
		OnObjectSpawned(PlayerManager.instance.GetPlayerInfo(owner));
	}

	private void OnLevelWasLoaded(int level)
	{
		// Clears the cache so the first query in a new level looks up the node again.
		_lastAINodeSampled = null;
		_lastPositionSampled = Vector3.zero;
	}
}
