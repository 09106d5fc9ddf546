/*
 * Only the singleton instance adds a camera at depth 100 that clears to black and renders no
 * layers, so it draws over other cameras. It starts disabled, and Show and Hide switch it on and
 * off to black out the screen.
 */
using UnityEngine;

public class TransitionCamera : AutoSingletonBehaviour<TransitionCamera>
{
	
	public override void Awake () {
		base.Awake();
		
		if(this == instance) {
			gameObject.AddComponent<Camera>();
			
			camera.depth = 100;
			camera.clearFlags = CameraClearFlags.Color;
			camera.backgroundColor = Color.black;
			camera.cullingMask = 0;
			
			camera.enabled = false;
		}
	}
	
	public void Show() {
		camera.enabled = true;
	}
	
	public void Hide() {
		camera.enabled = false;
	}
	
}
