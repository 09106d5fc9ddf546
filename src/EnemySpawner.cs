using System.Collections;
using UnityEngine;

/// <summary>
/// Sends enemies in, one every few seconds, once the level's alarm unlocks it.
/// </summary>
public class EnemySpawner : MonoBehaviour
{
	[SerializeField]
	private GameObject _enemyPrefab;

	[SerializeField]
	private int _spawnCount = 3;

	[SerializeField]
	private float _spawnInterval = 2f;

	private bool _unlocked;

	/// <summary>
	/// The count scaled by the difficulty's spawns per spawn point and rounded: 4 at 1.5 gives 6.
	/// </summary>
	public int numToSpawn
	{
		get
		{
			return Mathf.RoundToInt(_spawnCount * GameSession.CurrentDifficultyMultipliers.spawnsPerSpawnPoint);
		}
	}

	public void Unlock()
	{
		if (!_unlocked)
		{
			_unlocked = true;
			StartCoroutine(SpawnRoutine());
		}
	}

	private IEnumerator SpawnRoutine()
	{
		int count = numToSpawn;
		for (int i = 0; i < count; i++)
		{
			ObjectTracker.TrackedInstantiate(_enemyPrefab, transform.position, transform.rotation);
			yield return new WaitForSeconds(_spawnInterval);
		}
	}

	private void OnRestartLevel()
	{
		StopAllCoroutines();
		_unlocked = false;
	}
}
