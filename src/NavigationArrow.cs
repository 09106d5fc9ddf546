/*
 * Each frame, this component picks a target node and points the HUD arrow at it. If the co-op
 * buddy is downed, the buddy's closest node is the target. Otherwise, when the level has a path,
 * the path's best visible node from the player's closest node is the target. With no path, the
 * target is cleared. The target's position is smoothed toward the node, and the arrow turns only
 * around the vertical axis, in the player's local space. The renderer is hidden whenever there is
 * no player, no level manager or no target.
 */
using UnityEngine;

public class NavigationArrow : MonoBehaviour {

	[SerializeField] HUD _hud = null;
	[SerializeField] Renderer _arrowRenderer = null;
	
	[SerializeField] float _waypointLerpSpeed = 3f;
	[SerializeField] float _arrowLerpSpeed = 30f;
	
	AINode _currentPlayerNode = null;
	AINode _currentWaypoint = null;
	Vector3 _currentWaypointPosition = new Vector3();
	
	void Update ()
	{
		if(_hud.player != null && LevelManager.hasInstance)
		{
			AINodePath path = LevelManager.instance.GetCurrentPath();
			
			Player buddy = _hud.player.GetCoopBuddy();
			if(buddy != null && buddy.health.isDowned) {
				_currentWaypoint = buddy.GetClosestNode();
				// Clearing the player node makes the path target be re-queried as soon as the
				// buddy is no longer downed.
				_currentPlayerNode = null;
			} else if(path != null) {
				AINode node = _hud.player.GetClosestNode();
				// The path target is only re-queried when the player's closest node changes, or
				// when the arrow has led elsewhere or nowhere since.
				if(_currentPlayerNode != node)
				{
					_currentPlayerNode = node;
					AINode waypoint = path.GetBestVisibleTargetNode(node);
					if(waypoint != null)
					{
						// The first target snaps the smoothed position, so the arrow doesn't swing
						// in from a stale or zero point.
						if(_currentWaypoint == null)
							_currentWaypointPosition = waypoint.position;
						_currentWaypoint = waypoint;
					}
				}
			} else {
				_currentWaypoint = null;
				_currentPlayerNode = null;
			}
			
			if(_currentWaypoint != null) {
				// The lerp factor is the frame time times the speed. At 60 fps with speed 3 it is
				// 0.05, so each frame covers 5% of the remaining gap.
				_currentWaypointPosition = Vector3.Lerp(_currentWaypointPosition, _currentWaypoint.position, Time.deltaTime * _waypointLerpSpeed);
				
				// Show navigation arrow
				Transform playerTrans = _hud.player.transform;
				Vector3 playerPos = playerTrans.position;
				Vector3 pointFromPlayerToWayPoint = _currentWaypointPosition - playerPos;
				// Dropping the height difference keeps the arrow level even when the waypoint is
				// above or below the player.
				pointFromPlayerToWayPoint.y = 0;
				
				Vector3 localPlayerSpaceDirectionToWayPoint = playerTrans.InverseTransformDirection(pointFromPlayerToWayPoint.normalized);
				Quaternion localPlayerSpaceRotationalOffsetToWaypoint = Quaternion.LookRotation(localPlayerSpaceDirectionToWayPoint, Vector3.up);
				// When the arrow first appears, it snaps to the new direction instead of slerping
				// from a rotation it held while hidden.
				if(!_arrowRenderer.enabled) {
					transform.localRotation = localPlayerSpaceRotationalOffsetToWaypoint;
					_arrowRenderer.enabled = true;
				} else {
					transform.localRotation = Quaternion.Slerp(transform.localRotation, localPlayerSpaceRotationalOffsetToWaypoint, Time.deltaTime * _arrowLerpSpeed);
				}
				// Returning here skips the hiding step at the end.
				return;
			}
		}
		
		_arrowRenderer.enabled = false;
	}
}
