/*
 * Drives a Player without input. A coroutine state machine picks a node, a movement vector and a
 * look point on each step, and exposes them as movement, lookDelta and isTriggerPulled. Idle hands
 * straight to Pathing, which follows the level's current AINodePath and presses an unpressed
 * EndSwitch in sight. Wandering roams neighbouring nodes scored by recent visits and sight.
 * Attacking moves between combat nodes around the nearest visible threat. Pathing and Wandering
 * switch to Attacking once CheckForThreats finds a target, and Attacking returns to Idle when none
 * remain. FixedUpdate turns the stored look point into a clamped turn for each step.
 */
using UnityEngine;

[RequireComponent(typeof(Player))]
public class PlayerBot : MonoBehaviour
{
	public enum State
	{
		Idle,
		Pathing,
		Wandering,
		Attacking
	}

	Player _player;
	public FSM<PlayerBot.State> stateMachine;
	Vector2 _lookDelta;
	Vector2 _movement;
	AINode _previousNode;
	AINode _currentNode;
	Vector3 _targetLookPosition;
	Actor _currentTarget;
	float _targetLockTime;
	float _enteredNodeTime;
	float _enterStateTime;
	bool _isTriggerPulled;
	/// <summary>
	/// Both are keyed by AINode index: the last time each node was visible from a chosen wander
	/// node, and the last time each node was chosen while wandering.
	/// </summary>
	System.Collections.Generic.Dictionary<int, float> _wanderSightTime;
	System.Collections.Generic.Dictionary<int, float> _wanderVisitTime;
	
	public Vector2 lookDelta
	{
		get { return _lookDelta; }
	}
	
	public Vector2 movement
	{
		get { return _movement; }
	}
	
	public bool isTriggerPulled
	{
		get { return _isTriggerPulled; }
	}
	
	public BotInfo botInfo
	{
		// Indexed by this player's local index into PlayerManager's bot list; the skill found
		// there scales aim error in AttackingUpdate.
		get { return PlayerManager.instance.botInfo[_player.playerInfo.localPlayerIndex]; }
	}
	
	/// <summary>
	/// Setting a different node stamps _enteredNodeTime and keeps the old node in _previousNode;
	/// assigning the same node changes nothing, so the one-second node timers keep running.
	/// </summary>
	AINode currentNode
	{
		get { return _currentNode; }
		set
		{
			if (value != _currentNode)
			{
				_enteredNodeTime = Time.timeSinceLevelLoad;
				_previousNode = currentNode;
				_currentNode = value;
			}
		}
	}
	
	void Awake()
	{
		_player = GetComponent<Player>();
		stateMachine = new FSM<State>(State.Idle);
		stateMachine.onStateEnter += OnStateEnter;
		stateMachine.onStateUpdate[State.Idle] = IdleUpdate;
		stateMachine.onStateUpdate[State.Pathing] = PathingUpdate;
		stateMachine.onStateUpdate[State.Attacking] = AttackingUpdate;
		stateMachine.onStateUpdate[State.Wandering] = WanderingUpdate;
		stateMachine.enabled = GameSession.instance.enableBotAI;
		_wanderVisitTime = new System.Collections.Generic.Dictionary<int, float>();
		_wanderSightTime = new System.Collections.Generic.Dictionary<int, float>();
		_isTriggerPulled = false;
		_lookDelta = Vector2.zero;
		_movement = Vector2.zero;
		currentNode = null;
	}
	
	void Start()
	{
		StartCoroutine(stateMachine.UpdateRoutine());
	}
	
	/// <summary>
	/// Every state change restarts the state clock and clears currentNode, so each state picks its
	/// own starting node on its next update.
	/// </summary>
	void OnStateEnter(PlayerBot.State oldState, PlayerBot.State newState)
	{
		_enterStateTime = Time.timeSinceLevelLoad;
		currentNode = null;
	}
	
	System.Collections.IEnumerator IdleUpdate()
	{
		// Idle does no work of its own; it moves to Pathing at once.
		stateMachine.state = State.Pathing;
		yield break;
	}
	
	System.Collections.IEnumerator WanderingUpdate()
	{
		// Wandering never fires, so the trigger is released on every update.
		_isTriggerPulled = false;
		if (currentNode == null)
		{
			currentNode = _player.GetClosestNode();
		}
		CheckForThreats();
		if (_currentTarget != null)
		{
			stateMachine.state = State.Attacking;
			yield break;
		}
		// A node not reached within one second is dropped for a random neighbour of the node
		// closest to the bot.
		if (currentNode != null && Time.timeSinceLevelLoad - _enteredNodeTime > 1f)
		{
			AINode closestNode = AINodeMap.instance.GetClosestNode(transform.position);
			currentNode = AINodeMap.instance.GetNode(closestNode.neighbours[Random.Range(0, closestNode.neighbours.Length)]);
		}
		if (currentNode != null)
		{
			MoveTowardsPosition(currentNode.position);
			Vector3 lookPosition = currentNode.position;
			lookPosition.y = _player.eyePosition.position.y;
			LookAtPosition(lookPosition);
			// Within 1.5 units the node counts as reached, and GetWanderNode picks the next one by
			// score.
			if (Vector3.Distance(currentNode.position, transform.position) < 1.5f)
			{
				currentNode = GetWanderNode(currentNode);
			}
		}
		AINodePath currentPath = LevelManager.instance.GetCurrentPath();
		// Wandering lasts at least three seconds before an available path sends the bot back to
		// Pathing.
		if (currentPath != null && Time.timeSinceLevelLoad - _enterStateTime > 3f)
		{
			stateMachine.state = State.Pathing;
			yield break;
		}
		// Moving toward its own position normalizes a zero vector, so movement becomes zero and
		// the bot stands still whenever the game is not in Playing.
		if (GameController.instance.stateMachine.state != GameController.State.Playing)
		{
			MoveTowardsPosition(transform.position);
		}
	}
	
	System.Collections.IEnumerator PathingUpdate()
	{
		_isTriggerPulled = false;
		if (currentNode == null)
		{
			currentNode = AINodeMap.instance.GetClosestNode(transform.position);
		}
		CheckForThreats();
		if (_currentTarget != null)
		{
			stateMachine.state = State.Attacking;
			yield break;
		}
		AINodePath currentPath = LevelManager.instance.GetCurrentPath();
		// Without a current path, the bot falls back to Wandering.
		if (currentPath == null)
		{
			stateMachine.state = State.Wandering;
			yield break;
		}
		// If the node is not reached within a second, Pathing gives up and hands over to
		// Wandering.
		if (currentNode != null && Time.timeSinceLevelLoad - _enteredNodeTime > 1f)
		{
			currentNode = null;
			stateMachine.state = State.Wandering;
			yield break;
		}
		if (currentPath != null && currentNode != null)
		{
			// Looks at the path's best node visible from the current node, held at eye height so
			// the bot does not pitch.
			AINode lookNode = currentPath.GetBestVisibleTargetNode(currentNode);
			if (lookNode != null)
			{
				Vector3 lookPosition = lookNode.position;
				lookPosition.y = _player.eyePosition.position.y;
				LookAtPosition(lookPosition);
			}
			// A node more than 5 units away is replaced by the closest node; one under 1.5 units
			// counts as reached, and the path's next node is taken.
			if (Vector3.Distance(currentNode.position, transform.position) > 5f)
			{
				currentNode = AINodeMap.instance.GetClosestNode(transform.position);
			}
			if (Vector3.Distance(currentNode.position, transform.position) < 1.5f)
			{
				currentNode = currentPath.GetNextNode(currentNode);
			}
			if (currentNode != null)
			{
				MoveTowardsPosition(currentNode.position);
			}
		}
		// FindObjectOfType scans the scene on every Pathing update.
		EndSwitch endSwitch = FindObjectOfType(typeof(EndSwitch)) as EndSwitch;
		if (endSwitch != null && endSwitch.isPressed == false)
		{
			Vector3 endSwitchPosition = endSwitch.transform.position + Vector3.up;
			if (HasFineLineOfSight(endSwitch.gameObject, endSwitchPosition))
			{
				LookAtPosition(endSwitchPosition);
				// Fires only on even frames, so the trigger alternates between pressed and
				// released from one frame to the next.
				if (IsAimingAtTarget(endSwitch.gameObject) && (Time.frameCount & 1) == 0)
				{
					_isTriggerPulled = true;
				}
			}
		}
		yield break;
	}
	
	System.Collections.IEnumerator AttackingUpdate()
	{
		// A target is held for at most one second. Clearing it first makes CheckForThreats restamp
		// the lock time even when it picks the same actor again.
		if (_currentTarget != null && Time.timeSinceLevelLoad - _targetLockTime > 1f)
		{
			_currentTarget = null;
		}
		if (_currentTarget == null || _currentTarget.health.isDead)
		{
			CheckForThreats();
		}
		if (_currentTarget == null)
		{
			stateMachine.state = State.Idle;
			yield break;
		}
		// On reaching a combat node, the node just left becomes _previousNode, which
		// FindCombatNode penalises.
		if (currentNode != null)
		{
			MoveTowardsPosition(currentNode.position);
			if (Vector3.Distance(currentNode.position, transform.position) < 1.5f)
			{
				AINode oldCurrentNode = currentNode;
				currentNode = FindCombatNode(currentNode);
				_previousNode = oldCurrentNode;
			}
		}
		else
		{
			currentNode = AINodeMap.instance.GetClosestNode(transform.position);
		}
		// Error grows as skill falls: skill 0.5 and Random.value 0.8 give 30 × 0.8 × 0.5 = 12,
		// raised to 18 for raycast weapons; half of it, 9 degrees, is then turned left or right.
		float aimingRandomness = 30f * Random.value * (1f - botInfo.skill);
		if (_player.currentWeapon.type == Weapon.WeaponType.Raycast)
		{
			aimingRandomness *= 1.5f;
		}
		// The error is applied as a yaw turn about the bot's eye, so it is an angle off the target.
		LookAtPosition(_player.eyePosition.position + Quaternion.Euler(0f, aimingRandomness * 0.5f * (new Random().CoinToss() ? 1 : -1), 0f) * (_currentTarget.autoTargetPosition.position - _player.eyePosition.position));
		// Fires only while the eye ray hits the target, and only on even frames.
		_isTriggerPulled = IsAimingAtTarget(_currentTarget) && (Time.frameCount & 1) == 0;
		yield break;
	}
	
	void MoveTowardsPosition(Vector3 position)
	{
		// Flattens the direction onto the ground plane and converts it to the bot's local axes,
		// giving x as the local right component and y as the local forward component, each within
		// -1 to 1.
		Vector3 playerDirection = position - transform.position;
		playerDirection.y = 0f;
		playerDirection = playerDirection.normalized;
		playerDirection = transform.InverseTransformDirection(playerDirection);
		_movement = new Vector2(playerDirection.x, playerDirection.z);
	}

	/// <summary>
	/// Only stores the point; SetLookDelta turns toward it on each FixedUpdate.
	/// </summary>
	void LookAtPosition(Vector3 targetPosition)
	{
		_targetLookPosition = targetPosition;
	}
	
	void FixedUpdate()
	{
		SetLookDelta();
	}
	
	void SetLookDelta()
	{
		Vector3 targetVector = (_targetLookPosition - _player.eyePosition.position).normalized;
		Vector3 localVector = _player.eyePosition.InverseTransformDirection(targetVector);
		Vector2 lookDelta = Vector2.zero;
		// Yaw is atan2 of the local x and z, clamped to ±0.02π radians (about 3.6 degrees) per
		// physics step; a target 90 degrees to the right gives π/2, clamped to about 0.063.
		lookDelta.x = Mathf.Atan2(localVector.x, localVector.z);
		lookDelta.x = Mathf.Clamp(lookDelta.x, -Mathf.PI * 0.02f, Mathf.PI * 0.02f);
		float magnitude = localVector.magnitude;
		// The normalized vector is zero when the target sits at the eye, so no pitch is computed
		// and no division by zero occurs.
		if (magnitude > 0f)
		{
			// Pitch is the arcsine of the local y, with its sign flipped when the target is
			// behind, and gets the same clamp as yaw.
			if (localVector.z > 0f)
			{
				lookDelta.y = Mathf.Asin(-localVector.y / localVector.magnitude);
			}
			else
			{
				lookDelta.y = -Mathf.Asin(-localVector.y / localVector.magnitude);
			}
			lookDelta.y = Mathf.Clamp(lookDelta.y, -Mathf.PI * 0.02f, Mathf.PI * 0.02f);
		}
		_lookDelta = lookDelta;
	}
	
	void CheckForThreats()
	{
		Actor previousTarget = _currentTarget;
		_currentTarget = null;
		System.Collections.Generic.List<Actor> foundThreats = GetThreats();
		if (foundThreats.Count > 0)
		{
			// Sorts by distance from the bot so the nearest visible threat becomes the target; a
			// new choice restamps the lock time that AttackingUpdate checks.
			foundThreats.Sort((Actor a, Actor b) => Vector3.Distance(transform.position, a.transform.position).CompareTo(Vector3.Distance(transform.position, b.transform.position)));
			_currentTarget = foundThreats[0];
			if (_currentTarget != previousTarget)
			{
				_targetLockTime = Time.timeSinceLevelLoad;
			}
		}
	}
	
	System.Collections.Generic.List<Actor> GetThreats()
	{
		// Monsters are always candidates; other players join only in Multiplayer mode.
		int layerMask = LayerPresets.MonsterMask;
		if (GameSession.instance.gameMode == GameSession.GameMode.Multiplayer)
		{
			layerMask |= LayerPresets.PlayerMask;
		}
		// Only colliders within 25 units are considered.
		Collider[] potentialThreats = Physics.OverlapSphere(transform.position, 25f, layerMask);
		System.Collections.Generic.List<Actor> threats = new System.Collections.Generic.List<Actor>();
		AINode botNode = _player.GetClosestNode();
		foreach (Collider potentialThreat in potentialThreats)
		{
			Actor actor = potentialThreat.GetComponent<Actor>();
			if (actor != null && actor != _player && actor.health != null && !actor.health.isDead)
			{
				AINode threatNode = actor.GetClosestNode();
				// Needs both a coarse node-map check between the two nearest nodes and a raycast
				// whose first hit belongs to the actor itself.
				if (AINodeMap.instance.CanSee(botNode, threatNode) && HasFineLineOfSight(actor))
				{
					// In mutant sessions, an actor counts only if the bot or that actor is the
					// mutant, or if no mutant has been chosen yet.
					if (!GameSession.isMutant)
					{
						threats.Add(actor);
					}
					else if (_player.isMutant || (actor as Player).isMutant || GameController.instance.currentMutantInfo == null)
					{
						threats.Add(actor);
					}
				}
			}
		}
		return threats;
	}
	
	bool IsAimingAtTarget(Actor potentialTarget)
	{
		return IsAimingAtTarget(potentialTarget.gameObject);
	}

	/// <summary>
	/// Casts along the eye's forward with unlimited range; returns true only if the first hit
	/// resolves, through its DamageReceiver, to the given object.
	/// </summary>
	bool IsAimingAtTarget(GameObject potentialTarget)
	{
		if (potentialTarget == null)
		{
			return false;
		}
		int layerMask = LayerPresets.PropMask | LayerPresets.WorldMask | LayerPresets.DoorMask | LayerPresets.MonsterMask | LayerPresets.PlayerMask;
		Vector3 eyePosition = _player.eyePosition.position;
		RaycastHit raycastHit;
		if (Physics.Raycast(eyePosition, _player.eyePosition.forward, out raycastHit, float.PositiveInfinity, layerMask))
		{
			DamageReceiver damageReceiver = DamageReceiver.GetDamageReceiver(raycastHit.collider.gameObject);
			return damageReceiver != null && damageReceiver.gameObject == potentialTarget;
		}
		return false;
	}
	
	/// <summary>
	/// Same hit test as IsAimingAtTarget, but along the ray to aimPosition and no longer than that
	/// distance; hitting nothing counts as no sight.
	/// </summary>
	bool HasFineLineOfSight(GameObject target, Vector3 aimPosition)
	{
		int layerMask = LayerPresets.PropMask | LayerPresets.WorldMask | LayerPresets.DoorMask | LayerPresets.MonsterMask | LayerPresets.PlayerMask;
		Vector3 eyePosition = _player.eyePosition.position;
		Vector3 direction = (aimPosition - eyePosition).normalized;
		RaycastHit raycastHit;
		if (Physics.Raycast(eyePosition, direction, out raycastHit, Vector3.Distance(eyePosition, aimPosition), layerMask))
		{
			DamageReceiver damageReceiver = DamageReceiver.GetDamageReceiver(raycastHit.collider.gameObject);
			return damageReceiver != null && damageReceiver.gameObject == target;
		}
		return false;
	}
	
	bool HasFineLineOfSight(Actor potentialTarget)
	{
		if (potentialTarget == null)
		{
			return false;
		}
		// Aims at autoTargetPosition when set, otherwise at one unit above the actor's origin.
		Vector3 aimPosition = (potentialTarget.autoTargetPosition != null) ? potentialTarget.autoTargetPosition.position : (potentialTarget.transform.position + Vector3.up);
		return HasFineLineOfSight(potentialTarget.gameObject, aimPosition);
	}
	
	AINode FindCombatNode(AINode current)
	{
		if (current == null)
		{
			return null;
		}
		// Scores each open neighbour of the current node and returns the highest; returns null
		// when current is null or every neighbour is closed.
		AINode targetNode = AINodeMap.instance.GetClosestNode(_currentTarget.transform.position);
		AINode bestNode = null;
		float bestWeight = 0f;
		System.Collections.Generic.List<Actor> threats = GetThreats();
		foreach (int nodeIndex in current.neighbours)
		{
			AINode node = AINodeMap.instance.GetNode(nodeIndex);
			if (!node.closed)
			{
				float weight = 0f;
				if (AINodeMap.instance.CanSee(node, targetNode))
				{
					// A neighbour that can see the target's node gains 100, which outweighs every
					// other term.
					weight += 100f;
				}
				Vector3 dir = node.position - transform.position;
				dir.y = 0f;
				dir.Normalize();
				float dist = Vector3.Distance(targetNode.position, node.position);
				// The distance score peaks at 12 units from the target node: 12 gives 5, 24 gives
				// 5 × (1 − 12/25) = 2.6, and 37 or more gives 0.
				weight += 5f * (1f - Mathf.Clamp01(Mathf.Abs(dist - 12f) / 25f));
				if (node == _previousNode)
				{
					// Stepping back to the node just left costs 50.
					weight -= 50f;
				}
				foreach (Actor threat in threats)
				{
					float threatDist = Vector3.Distance(threat.transform.position, node.position);
					if (threatDist < 15f)
					{
						// Each threat within 15 units costs however much closer than 15 it is; a
						// threat 10 units away costs 5.
						weight -= 15f - threatDist;
					}
				}
				// Because bestNode starts null, the first open neighbour is taken even with a
				// negative score, and a tie keeps the earlier neighbour.
				if (bestNode == null || weight > bestWeight)
				{
					bestNode = node;
					bestWeight = weight;
				}
			}
		}
		return bestNode;
	}
	
	AINode GetWanderNode(AINode node)
	{
		AINode bestNode = null;
		float bestWeight = 0f;
		foreach (int neighbourIndex in node.neighbours)
		{
			// Each neighbour starts at 100. A visit t seconds ago costs 50 × (1 − t/45), so a
			// visit 9 seconds ago costs 40, and visits 45 or more seconds ago cost nothing.
			float weight = 100f;
			AINode neighbour = AINodeMap.instance.GetNode(neighbourIndex);
			if (_wanderVisitTime.ContainsKey(neighbourIndex))
			{
				float timeSinceVisited = Time.timeSinceLevelLoad - _wanderVisitTime[neighbourIndex];
				weight -= 50f * Mathf.Max(0f, 1f - timeSinceVisited / 45f);
			}
			// Each node the candidate can see adds 5, unless it was seen within the last 45
			// seconds, in which case it adds nothing.
			foreach (int visibleNode in neighbour.visibleNodes)
			{
				if (_wanderSightTime.ContainsKey(visibleNode))
				{
					float timeSinceSeen = Time.timeSinceLevelLoad - _wanderSightTime[visibleNode];
					if (timeSinceSeen < 45f)
					{
						weight -= 0f * Mathf.Max(0f, 1f - timeSinceSeen / 45f);
						continue;
					}
				}
				weight += 5f;
			}
			// Each neighbour of the candidate adds 20, scaled down to 20 × t/45 when it was
			// visited t < 45 seconds ago.
			foreach (int i in neighbour.neighbours)
			{
				if (_wanderVisitTime.ContainsKey(i))
				{
					float timeSinceVisited = Time.timeSinceLevelLoad - _wanderVisitTime[i];
					if (timeSinceVisited < 45f)
					{
						weight += (20f * (timeSinceVisited / 45f));
						continue;
					}
				}
				weight += 20f;
			}
			Vector3 dir = neighbour.position - transform.position;
			dir.y = 0f;
			float forward = Vector3.Dot(dir.normalized, transform.forward);
			// Candidates behind the bot lose up to 15 (a dot product of −1 means directly behind);
			// those ahead lose nothing.
			weight += Mathf.Min(0f, forward) * 15f;
			if (bestNode == null || weight > bestWeight)
			{
				bestNode = neighbour;
				bestWeight = weight;
			}
		}
		if (bestNode != null)
		{
			// Records the chosen node's visit time and marks every node it can see as seen, which
			// feeds later scores.
			_wanderVisitTime[bestNode.index] = Time.timeSinceLevelLoad;
			foreach (int visibleNode in bestNode.visibleNodes)
			{
				_wanderSightTime[visibleNode] = Time.timeSinceLevelLoad;
			}
		}
		return bestNode;
	}

	/// <summary>
	/// The wander memory keyed by node index and the timers measured with timeSinceLevelLoad are
	/// reset together when a level loads.
	/// </summary>
	void OnLevelWasLoaded(int newLevel)
	{
		_wanderSightTime.Clear();
		_wanderVisitTime.Clear();
		_enteredNodeTime = 0f;
		_enterStateTime = 0f;
	}
	
	void OnResurrection()
	{
		// After resurrection the bot restarts from Idle, which moves straight on to Pathing.
		stateMachine.state = State.Idle;
		currentNode = null;
	}
	
	void Update()
	{
		if (currentNode != null)
		{
			// Editor-only debug line from the bot to its current node.
			Debug.DrawLine(transform.position, currentNode.position, Color.yellow);
		}
	}
}
