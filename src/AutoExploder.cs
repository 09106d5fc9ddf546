/*
 * While at least one "Player"-tagged collider is inside the trigger sphere, spawns the explosion
 * prefab every _gap seconds at random points within the sphere's radius. Entries and exits keep a
 * count: the first entry starts the spawning coroutine, and the last exit or a level restart stops
 * it.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(SphereCollider))]
public class AutoExploder : MonoBehaviour
{
    [SerializeField] private float _gap = 0.25f;
    [SerializeField] private GameObject _explosionPrefab;

	private int _playersInside;

	private void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.tag == "Player")
		{
			if (_playersInside == 0) StartCoroutine(Trigger());

			++_playersInside;
		}
	}

	private void OnTriggerExit(Collider other)
	{
		// A player inside at a restart was not counted again, so its exit is not counted either.
		if (other.gameObject.tag == "Player" && _playersInside > 0)
		{
			--_playersInside;

			if (_playersInside == 0) StopAllCoroutines();
		}
	}

	private IEnumerator Trigger()
	{
		var sphere = GetComponent<SphereCollider>();

		for(;;)
		{
			Vector3 position = transform.position + Random.insideUnitSphere * sphere.radius;
			// The height is clamped to 0..6, so a point drawn at y = -1.5 is spawned at 0.
			position.y = Mathf.Clamp(position.y, 0, 6);

			ObjectTracker.TrackedInstantiate(_explosionPrefab, position, _explosionPrefab.transform.rotation);

			yield return new WaitForSeconds(_gap);
		}
	}

	private void OnRestartLevel()
	{
		StopAllCoroutines();
		_playersInside = 0;
	}
}
