using UnityEngine;

public class CreatePrefabOnAwake : MonoBehaviour {

	[SerializeField] GameObject _prefabToCreate;
	
	// Use this for initialization
	void Awake () {
		
		// Parented at the origin with unit local scale; rotation is left as instantiated.
		GameObject obj = Instantiate(_prefabToCreate) as GameObject;
		obj.transform.parent = transform;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;
		
	}
}
