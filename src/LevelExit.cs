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
			Player player = other.gameObject.GetComponent<Player>();
			// A player is listed once for each of its colliders inside, so it stays listed until the
			// last of them has left.
			if (player != null)
			{
				_playersInExit.Add(player);
			}
			// Checked on every player entry, so the last player to arrive is what ends the level.
			CheckForAllPlayers();
		}
	}
	
	private void OnTriggerExit(Collider other)
	{
		if (other.gameObject.layer == LayerPresets.Player)
		{
			Player player = other.gameObject.GetComponent<Player>();
			if (player != null && _playersInExit.Contains(player))
			{
				_playersInExit.Remove(player);
			}
		}
	}
	
	private void CheckForAllPlayers()
	{
		bool allPlayersInExit = true;
		foreach (GameObject playerObject in PlayerManager.instance.GetPlayerObjects())
		{
			Player player = playerObject.GetComponent<Player>();
			// Player objects without a Player component are skipped and do not block the exit.
			if (player == null || _playersInExit.Contains(player))
			{
				continue;
			}
			allPlayersInExit = false;
			break;
		}
		// With no player objects at all this stays true and the level ends.
		if (allPlayersInExit)
		{
			GameController.instance.EndLevel();
		}
	}
}
