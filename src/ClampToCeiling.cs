using UnityEngine;

[ExecuteInEditMode]
public class ClampToCeiling : MonoBehaviour {

	void Start () {
		Clamp();
	}
	
	void Clamp() {
		// Raycast up to the ceiling so the objects do not stick out
		RaycastHit hit;
		int mask = LayerPresets.WorldMask;
		Vector3 position = transform.position;
		// Casts up from just above the floor rather than from the object, so it finds the lowest
		// ceiling above it.
		position.y = 0.1f;
		if(Physics.Raycast(position, Vector3.up, out hit, float.PositiveInfinity, mask))
		{
			// With no hit the object stays where it is.
			transform.position = hit.point;
		}
	}
}
