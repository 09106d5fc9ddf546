/*
 * Pins this object's world height to _groundHeight on Awake and every frame, in edit mode too,
 * leaving x and z as they are.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ClampToGround : MonoBehaviour {
	[SerializeField]
	float _groundHeight = 0.01f;
	
	void Awake ()
	{
		Clamp();
	}
	
	void Update() {
		Clamp();
	}
	
	void Clamp() {
		Vector3 position = transform.position;
		position.y = _groundHeight;
		transform.position = position;
	}
}
