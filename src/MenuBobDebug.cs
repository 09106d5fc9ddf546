using UnityEngine;

public class MenuBobDebug : MonoBehaviour {
	
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// Uses real time, so the sway of 15 units keeps running while time scale is zero.
		transform.localPosition = Vector3.left * 15 * Mathf.Sin(Time.realtimeSinceStartup / 2f);
	}
}
