/*
 * On Awake, creates the assigned prefab as a child placed at this object's origin with unit local
 * scale.
 */
using UnityEngine;

public class CreatePrefabOnAwake : MonoBehaviour {

	[SerializeField] GameObject _prefabToCreate;
	
	// Use this for initialization
	void Awake () {
		
		GameObject created = Instantiate(_prefabToCreate) as GameObject;
		created.transform.parent = transform;
		created.transform.localPosition = Vector3.zero;
		created.transform.localScale = Vector3.one;
		
	}
}
