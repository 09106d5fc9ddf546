/*
 * Each time a camera is about to render this object, copies that camera's rotation so the object
 * faces it.
 */
using UnityEngine;

public class AlwaysFaceCamera : MonoBehaviour {
	void OnWillRenderObject() {
		transform.rotation = Camera.current.transform.rotation;
	}
}
