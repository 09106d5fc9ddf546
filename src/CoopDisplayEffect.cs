/*
 * In coop mode only, re-renders the current camera's view with a replacement shader, drawing
 * selected layers over what is already in its target. Each input camera gets its own hidden,
 * disabled effect camera, created on first use and kept in a dictionary. Before each render it
 * copies the input camera's matrices, viewport and shared layers. The effect runs after the camera
 * renders unless a ScreenEffects component on the same object is enabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoopDisplayEffect : MonoBehaviour
{
	/// <summary>
	/// Static, so while any instance renders its effect camera, a nested call from any instance
	/// returns at once.
	/// </summary>
	private static bool _insideEffect = false;

	public LayerMask drawLayers;
	[SerializeField] private Shader _replacementShader;

	private Dictionary<Camera, Camera> _effectCameraDictionary;

	private void OnPostRender()
	{
		ScreenEffects screenEffect = GetComponent<ScreenEffects>();
		
		if (screenEffect == null || !screenEffect.enabled)
		{
			RenderImageEffect(Camera.current.targetTexture);
		}
	}

	public void RenderImageEffect(RenderTexture targetTexture)
	{
		if (_insideEffect || GameSession.instance.gameMode != GameSession.GameMode.Coop)
		{
			return;
		}
		else
		{
			
			_insideEffect = true;
			
			var effectCamera = GetEffectCamera(Camera.current);

			// With a target texture, the effect camera fills it; with none, it keeps the input
			// camera's viewport rect set by GetEffectCamera.
			effectCamera.targetTexture = targetTexture;

			if (effectCamera.targetTexture != null)
			{
				effectCamera.rect = new Rect(0, 0, 1, 1);
			}

			// Only objects whose RenderType tag has a matching subshader in the replacement shader
			// are drawn.
			effectCamera.RenderWithShader(_replacementShader, "RenderType");

			_insideEffect = false;
		}
	}

	private Camera GetEffectCamera(Camera inputCamera)
	{
		if (_effectCameraDictionary == null) { _effectCameraDictionary = new Dictionary<Camera, Camera>(); }

		Camera effectCamera;

		if (!_effectCameraDictionary.ContainsKey(inputCamera))
		{
			GameObject effectCameraObj = new GameObject("Coop effect Camera id" + GetInstanceID() + " for " + inputCamera.GetInstanceID(), typeof(Camera));

			effectCamera = effectCameraObj.camera;
			effectCamera.backgroundColor = Color.magenta;
			// Clearing nothing makes the effect draw on top of the input camera's image; the
			// camera is disabled so it renders only when asked.
			effectCamera.clearFlags = CameraClearFlags.Nothing;
			effectCamera.useOcclusionCulling = false;
			effectCamera.enabled = false;
			effectCameraObj.hideFlags = HideFlags.HideAndDontSave;

			_effectCameraDictionary[inputCamera] = effectCamera;
		}
		else
		{
			effectCamera = _effectCameraDictionary[inputCamera];
		}

		effectCamera.transform.position = transform.position;
		effectCamera.transform.rotation = transform.rotation;

		effectCamera.worldToCameraMatrix = inputCamera.worldToCameraMatrix;
		effectCamera.projectionMatrix = inputCamera.projectionMatrix;

		// Only layers in both masks are drawn, so drawLayers 0b0110 with camera mask 0b0011 gives
		// 0b0010.
		effectCamera.cullingMask = (int)drawLayers & inputCamera.cullingMask;

		effectCamera.rect = inputCamera.rect;

		return effectCamera;
	}

	private void OnDestroy()
	{
		// The hidden effect cameras outlive scene loads, so they go with this component.
		if (_effectCameraDictionary != null)
		{
			foreach (Camera effectCamera in _effectCameraDictionary.Values)
			{
				Destroy(effectCamera.gameObject);
			}
		}
	}
}
