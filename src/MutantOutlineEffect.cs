using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// This is an image effect to draw a mutation outline for the player sprite when another full screen effect is enabled.
/// </summary>
public class MutantOutlineEffect : MonoBehaviour
{
	//-----------------
	// INSPECTOR PROPERTIES
	//-----------------

	[SerializeField]
	private Shader _replacementShader;
	public LayerMask drawLayers;

	//-----------------
	// FIELDS
	//-----------------

	// Lazy load Player to reduce load time.
	private Player _player;

	//-----------------
	// PRIVATE PROPERTIES
	//-----------------

	private Dictionary<Camera, Camera> _effectCameraDictionary;
    
	/// <summary>
	/// Static, so one render pass by any instance blocks all instances from nesting another render
	/// inside it.
	/// </summary>
	private static bool _insideEffect = false;


	//-----------------
	// MONOBEHAVIOUR METHODS
	//-----------------

	/// <summary>
	/// OnPostRender is called after a camera has finished rendering the scene.
	/// </summary>
	void OnPostRender()
	{
        ScreenEffects effects = GetComponent<ScreenEffects>();
        if (effects == null || !effects.enabled)
        {
		    // When ScreenEffects is present and enabled, this step is left to that component's own
		    // call to RenderImageEffect.
		    RenderImageEffect(Camera.current.targetTexture);        
        }
	}


	//-----------------
	// PUBLIC METHODS
	//-----------------

	/// <summary>
	/// Executes the image effect.
	/// </summary>
	/// <param name='targetTexture'>Target render texture.</param>
	public void RenderImageEffect(RenderTexture targetTexture)
	{
		// The guard matters because RenderWithShader below triggers render callbacks again.
		if (_insideEffect || !GameSession.isMutant)
			return;

		// First time, just get the player
		if (_player == null)
			_player = gameObject.GetComponentInParents<Player>();

		else if (_player.isMutant)
        {
			_insideEffect = true;
		    Camera effectCamera = GetEffectCamera(Camera.current);
			effectCamera.targetTexture = targetTexture;
            if (effectCamera.targetTexture != null)
            {
                // A camera rendering into a texture fills it whole, overriding the sub-rect copied
                // from the input camera.
                effectCamera.rect = new Rect(0,0,1,1);
            }
			effectCamera.RenderWithShader(_replacementShader, "RenderType");
			_insideEffect = false;
		}
	}

	//-----------------
	// PRIVATE METHODS
	//-----------------

	/// <summary>
	/// Gets the temporary effect camera. Generates the camera if it doesn't already exist.
	/// </summary>
	/// <returns>The effect camera.</returns>
	/// <param name='inputCamera'>The camera we're modifing an effect on.</param>
	private Camera GetEffectCamera(Camera inputCamera)
	{
		Camera effectCamera;
		
		if (_effectCameraDictionary == null)
			_effectCameraDictionary = new Dictionary<Camera, Camera>();

		if (!_effectCameraDictionary.ContainsKey(inputCamera))
		{
			var go = new GameObject("Coop effect Camera id" +GetInstanceID()+ " for " + inputCamera.GetInstanceID(), typeof(Camera));
			effectCamera = go.camera;
			// Starts disabled; it only draws through the explicit RenderWithShader call.
			effectCamera.backgroundColor = Color.magenta;
			effectCamera.clearFlags = CameraClearFlags.Nothing;
			effectCamera.useOcclusionCulling = false;
			effectCamera.enabled = false;
			_effectCameraDictionary[inputCamera] = effectCamera;
		}
		else
			effectCamera = _effectCameraDictionary[inputCamera];

		// Base new camera on old camera
		effectCamera.transform.position = transform.position;
		effectCamera.transform.rotation = transform.rotation;

		// Copying both matrices makes the outline match the input camera's view, whatever the
		// transform holds.
		effectCamera.worldToCameraMatrix = inputCamera.worldToCameraMatrix;
		effectCamera.projectionMatrix = inputCamera.projectionMatrix;
		// Draws only layers that are both in drawLayers and visible to the input camera.
		effectCamera.cullingMask = (int)drawLayers & inputCamera.cullingMask;

		effectCamera.rect = inputCamera.rect;

		return effectCamera;
	}
}
