/*
 * Keeps one copy of this object per name. The first copy renames itself with the suffix, can
 * survive scene loads, and creates its prefabs as children. Any later copy finds that renamed
 * object, then disables and destroys itself.
 */
using UnityEngine;

public class EnforceUnique : MonoBehaviour {
	private const string nameSuffix = " (Unique)";

	[SerializeField]
	private bool _dontDestroyOnLoad;

	[SerializeField]
	private GameObject[] _prefabsToLoad;

	void Awake () {
		string name = gameObject.name + nameSuffix;
		GameObject other = GameObject.Find(name);
		if(other != null) {
			// Destroy is deferred until the end of the frame, so the object is also disabled to
			// stop it acting in the meantime.
			gameObject.SetActive(false);
			Destroy(gameObject);
		} else {
			gameObject.name = name;
			if(_dontDestroyOnLoad) {
				DontDestroyOnLoad(gameObject);
			}
			foreach(GameObject prefab in _prefabsToLoad) {
				GameObject prefabObject = Instantiate(prefab) as GameObject;
				prefabObject.transform.parent = transform;
			}
		}
	}
}
