/*
 * Provides line-of-sight, view-cone and distance queries against player eye positions. Visibility
 * is a raycast against world geometry only, and the roster-wide queries walk PlayerManager's
 * spawned objects, ignoring dead players.
 */
using UnityEngine;
using System.Collections.Generic;

public static class PlayerUtils
{
    public static Vector3 GetPlayerPosition(Player target)
    {
        // Uses the eye transform, so all checks here are eye-to-point rather than from the body
        // origin.
        return target.eyePosition.position;
    }
    
    public static bool IsVisible(Vector3 eyePosition, Player target)
    {
        return IsVisible(eyePosition, GetPlayerPosition(target));
    }

    public static bool IsVisible(Vector3 eyePosition, GameObject target)
    {
        return IsVisible(eyePosition, target.transform.position);
    }

    /// <summary>
    /// Visible means no collider in the world mask lies between the two points; colliders outside
    /// that mask do not block.
    /// </summary>
    public static bool IsVisible(Vector3 eyePosition, Vector3 target)
    {
        int layerMask = LayerPresets.WorldMask;
        Vector3 lineOfSight = target - eyePosition;
        return !Physics.Raycast(eyePosition, lineOfSight, lineOfSight.magnitude, layerMask);
    }

    public static bool InViewCone(Vector3 eyePosition, Vector3 lookVector, float coneAngle, Player target)
    {
        return InViewCone(eyePosition, lookVector, coneAngle, GetPlayerPosition(target));
    }

    public static bool InViewCone(Vector3 eyePosition, Vector3 lookVector, float coneAngle, Vector3 target)
    {
        Vector3 targetVector = target - eyePosition;
        // coneAngle is measured from the look direction, so it is a half-angle: 45 accepts targets
        // up to 45 degrees either side.
        return Vector3.Angle(targetVector, lookVector) < coneAngle;
    }

    /// <summary>
    /// Returns true as soon as any living player's eye sees the point.
    /// </summary>
    public static bool IsVisibleToPlayers(Vector3 point)
    {
        List<GameObject> players = PlayerManager.instance.GetPlayerObjects();

        foreach (var player in players)
        {
            Player p = player.GetComponent<Player>();

            if (!p.actorHealth.isDead)
            {
                if (IsVisible(GetPlayerPosition(p), point))
                    return true;
            }
        }

        return false;
    }
    
    public static bool IsNearToPlayers(Vector3 point, float withinDistance)
    {
        List<GameObject> players = PlayerManager.instance.GetPlayerObjects();
        
        foreach (var player in players)
        {
            Player p = player.GetComponent<Player>();
            
            if (!p.actorHealth.isDead)
            {
                Vector3 distance = GetPlayerPosition(p) - point;

                // Strict comparison: a player exactly withinDistance away does not count.
                if (distance.magnitude < withinDistance)
                    return true;
            }
        }
        
        return false;
    }

    public static float GetDistanceToClosestPlayer(Vector3 point)
    {
        // Starts at 1000, so the result is 1000 whenever no living player is nearer, including
        // when there are none.
        float closestDistance = 1000;

        List<GameObject> players = PlayerManager.instance.GetPlayerObjects();
        
        foreach (var player in players)
        {
            Player p = player.GetComponent<Player>();
            
            if (!p.actorHealth.isDead)
            {
                Vector3 distance = GetPlayerPosition(p) - point;

                if (distance.magnitude < closestDistance)
                    closestDistance = distance.magnitude;
            }
        }

        return closestDistance;
    }
}
