using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ends the level once every player known to PlayerManager is standing inside this trigger.
/// </summary>
public class LevelExit : MonoBehaviour
{
	private List<Player> _playersInExit;
	
	private void Awake()
	{
		_playersInExit = new List<Player>();
	}
	
	private void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.layer == LayerPresets.Player)
		{
			Player component = other.gameObject.GetComponent<Player>();
			// A player is listed once for each of its colliders inside, so it stays listed until the
			// last of them has left.
			if (component != null)
			{
				_playersInExit.Add(component);
			}
			// Checked on every player entry, so the last player to arrive is what ends the level.
			CheckForAllPlayers();
		}
	}
	
	private void OnTriggerExit(Collider other)
	{
		if (other.gameObject.layer == LayerPresets.Player)
		{
			Player component = other.gameObject.GetComponent<Player>();
			if (component != null && _playersInExit.Contains(component))
			{
				_playersInExit.Remove(component);
			}
		}
	}
	
	private void CheckForAllPlayers()
	{
		bool flag = true;
		foreach (GameObject playerObject in PlayerManager.instance.GetPlayerObjects())
		{
			Player player = playerObject.GetComponent<Player>();
			// Player objects without a Player component are skipped and do not block the exit.
			if (!(player != null) || _playersInExit.Contains(player))
			{
				continue;
			}
			flag = false;
			break;
		}
		// With no player objects at all the flag stays true and the level ends.
		if (flag)
		{
			GameController.instance.EndLevel();
		}
	}
}
