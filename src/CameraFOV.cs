/*
 * Sets the camera's field of view from a base value, scaled by the viewport's height-to-width
 * ratio, and animates a wider "mutant" view. The base field of view is captured once, on the first
 * Apply, which Start calls. SetMutant starts a coroutine: adding the extra field of view over half
 * a second while sliding the weapon camera forward, or removing it over one second, then calling
 * Apply. weaponCameraTrans must be assigned before SetMutant is called, because both coroutines
 * move it.
 */
using UnityEngine;
using System.Collections;

public class CameraFOV : MonoBehaviour {
	
	private bool _capturedFOV = false;
	private float _capturedCameraFOV = 90.0f;
	private Transform _weaponCameraTrans = null;
	
	[SerializeField]
	private float _additionalMutantFOV = 30f;
	
	public Transform weaponCameraTrans	{	get { return _weaponCameraTrans; }	set {	_weaponCameraTrans = value; }	}
	
	void Start () {
		Apply();
	}
	
	IEnumerator AddMutantFOV() {
		Duration duration = new Duration(0.5f);		
		float baseFOV = camera.fieldOfView;
		while(!duration.isElapsed) {
			camera.fieldOfView = baseFOV + duration.proportionElapsed * _additionalMutantFOV;
			Vector3 pos = _weaponCameraTrans.localPosition;
			pos.z = 0.15f * duration.proportionElapsed;
			_weaponCameraTrans.localPosition = pos;
			yield return null;
		}
	}
	
	IEnumerator RemoveMutantFOV() {
		Duration duration = new Duration(1f);
		float baseFOV = camera.fieldOfView;
		while(!duration.isElapsed) {
			camera.fieldOfView = baseFOV - duration.proportionElapsed * _additionalMutantFOV;
			Vector3 pos = _weaponCameraTrans.localPosition;
			// Moves the weapon camera's z back from 0.15 toward 0 as the second passes.
			pos.z = 0.15f - 0.15f * duration.proportionElapsed;
			_weaponCameraTrans.localPosition = pos;
			yield return null;
		}
		// Resets the field of view to the captured base times the ratio, wherever the time-based
		// subtraction stopped.
		Apply();
	}
	
	public void SetMutant(bool mutant) {
		if(mutant)
			StartCoroutine(AddMutantFOV());
		else
			StartCoroutine(RemoveMutantFOV());
	}
	
	public void Apply() {
		
		if(!_capturedFOV)
		{
			_capturedCameraFOV = camera.fieldOfView;
			_capturedFOV = true;
		}
		
		// For example, a viewport 0.5 high and 1 wide gives a ratio of 0.5, so a captured 60
		// becomes 30.
		float ratio = camera.rect.height / camera.rect.width;
		// Tablet split screen ignores the viewport shape and keeps the captured value.
		if(GameSession.instance.isTabletSplitScreen)
			ratio = 1f;
		
		camera.fieldOfView = _capturedCameraFOV * ratio;
	}
}
