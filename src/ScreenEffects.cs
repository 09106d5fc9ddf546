/*
 * Runs as an image effect on this camera. It draws distortion-layer objects and any higher-depth
 * extra cameras into the frame, then applies a colour-balance material for brightness, saturation
 * and a blended mutant look, with an outline effect and a screen melt hooked in. Brightness comes
 * from the first global save slot, and draw distance and fog come from QualityController; both are
 * reapplied on enable, on quality change and on level load. The component disables itself when
 * image effects are unsupported, when the debug flag is set, or at quality level 0 or 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScreenEffects : MonoBehaviour
{
	[SerializeField] private Material _screenEffectMaterial;
	[SerializeField] private Shader _replacementShader;
	[SerializeField] private LayerMask _distortionCameraCullingMask;
	[SerializeField] private Material _colourBalanceMaterial;
	[SerializeField] private int _distortionBufferSize = 256;
	
	private float _saturation = 1f;
	public float saturation
	{
		get { return _saturation; }
		// Before Start has run, only the field is stored; Start pushes the value to the material
		// two frames later.
		set
		{
			_saturation = value;
			if (_started)
			{
				_colourBalanceMaterial.SetFloat("_Saturation", _saturation);
			}
		}
	}
	[SerializeField] private float _mutantSaturation = 2;
	[SerializeField] private float _mutantBrightness = 0.5f;
	[SerializeField] private bool _debugForceFallback;
	public List<Camera> additionalCameras;
	/// <summary>
	/// Maps each camera seen in OnRenderImage to its own hidden distortion camera, which
	/// GetEffectCamera builds lazily and OnDestroy destroys.
	/// </summary>
	private Dictionary<Camera, Camera> _effectCameraDictionary;
	private bool _started;
	
	private CoopDisplayEffect _coopDisplayEffect;
	private MutantOutlineEffect _mutantOutlineEffect;

	private void Awake()
	{
		// Works on a private copy so that brightness and saturation changes never touch the shared
		// material asset.
		_colourBalanceMaterial = new Material(_colourBalanceMaterial);
		_coopDisplayEffect = GetComponent<CoopDisplayEffect>();
		_mutantOutlineEffect = GetComponent<MutantOutlineEffect>();
		Shader.SetGlobalFloat("_mutantPreyVision", 0);
	}

	private IEnumerator Start()
	{
		UpdateDrawDistance();
		if (!CheckIsSupported())
		{
			enabled = false;
		}

		_started = true;
		yield return null;
		yield return null;
		OnBrightnessChanged();
		_colourBalanceMaterial.SetFloat("_Saturation", _saturation);
	}
	
	private void OnEnable()
	{
		if (_started)
		{
			OnBrightnessChanged();
			UpdateDrawDistance();
			_colourBalanceMaterial.SetFloat("_Saturation", _saturation);
		}
	}

	private IEnumerator LerpInMutant()
	{
		Duration transitionDuration = new Duration(1, true);
		// Each frame blends brightness from the saved value, and saturation from the normal value,
		// toward the mutant values by the elapsed proportion. For example, halfway through, with
		// brightness 1 and a mutant value of 0.5, the result is 0.75.
		while (!transitionDuration.isElapsed)
		{
			_colourBalanceMaterial.SetFloat("_Brightness", Mathf.Lerp(SaveGameManager.instance.globalSaveData[0].brightness, _mutantBrightness, transitionDuration.proportionElapsed));
			_colourBalanceMaterial.SetFloat("_Saturation", Mathf.Lerp(_saturation, _mutantSaturation, transitionDuration.proportionElapsed));
			_colourBalanceMaterial.SetFloat("_Mutant", transitionDuration.proportionElapsed);
			Shader.SetGlobalFloat("_mutantPreyVision", transitionDuration.proportionElapsed);
			yield return null;
		}

		// The last loop frame can stop short of the end values, so they are written exactly here.
		_colourBalanceMaterial.SetFloat("_Brightness", _mutantBrightness);
		_colourBalanceMaterial.SetFloat("_Saturation", _mutantSaturation);
		_colourBalanceMaterial.SetFloat("_Mutant", 1);
		Shader.SetGlobalFloat("_mutantPreyVision", 1);
	}

	/// <summary>
	/// The reverse of LerpInMutant: brightness and saturation fade from the mutant values back to
	/// the normal ones as the mutant weight counts down.
	/// </summary>
	private IEnumerator LerpOutMutant()
	{
		Duration transitionDuration = new Duration(1, true);
		while (!transitionDuration.isElapsed)
		{
			_colourBalanceMaterial.SetFloat("_Brightness", Mathf.Lerp(_mutantBrightness, SaveGameManager.instance.globalSaveData[0].brightness, transitionDuration.proportionElapsed));
			_colourBalanceMaterial.SetFloat("_Saturation", Mathf.Lerp(_mutantSaturation, _saturation, transitionDuration.proportionElapsed));
			_colourBalanceMaterial.SetFloat("_Mutant", 1 - transitionDuration.proportionElapsed);
			Shader.SetGlobalFloat("_mutantPreyVision", 1 - transitionDuration.proportionElapsed);
			yield return null;
		}

		_colourBalanceMaterial.SetFloat("_Brightness", SaveGameManager.instance.globalSaveData[0].brightness);
		_colourBalanceMaterial.SetFloat("_Saturation", _saturation);
		_colourBalanceMaterial.SetFloat("_Mutant", 0);
		Shader.SetGlobalFloat("_mutantPreyVision", 0);
	}

	public void SetMutant(bool mutant)
	{
		if (mutant)
		{
			StartCoroutine(LerpInMutant());
		}
		else
		{
			StartCoroutine(LerpOutMutant());
		}
	}

	public bool CheckIsSupported()
	{
		// Quality levels 0 and 1 count as unsupported, as do hardware without image effects and
		// the debug flag.
		if (!SystemInfo.supportsImageEffects || _debugForceFallback || QualitySettings.GetQualityLevel() <= 1)
		{
			return false;
		}

		return true;
	}
	
	private void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		if (!CheckIsSupported())
		{
			enabled = false;
			return;
		}

		// _insideEffect is static, so while any ScreenEffects instance is inside this method, a
		// nested render reaching another instance returns at once.
		if (_insideEffect)
		{
			return;
		}

		if (CaptureBlurredShot.capturingShot)
		{
			Graphics.Blit(source, destination);
			return;
		}

		_insideEffect = true;

		if (_mutantOutlineEffect != null
			&& _mutantOutlineEffect.enabled)
		{
			_mutantOutlineEffect.RenderImageEffect(source);
		}
		
		// Distortion pass: the frame is copied into a small square buffer, for example 256 by 256,
		// and exposed globally as _FrameBuffer. The hidden camera then draws only distortion-layer
		// objects onto source.
		if (QualitySettings.GetQualityLevel() >= 2)
		{
			var distCamera = GetEffectCamera(Camera.current);
			var tempSource = RenderTexture.GetTemporary(_distortionBufferSize, _distortionBufferSize);
			Graphics.Blit(source, tempSource);
			Shader.SetGlobalTexture("_FrameBuffer", tempSource);
			// The main camera drops the distortion layer, so those objects are drawn only by the
			// hidden camera pass.
			camera.cullingMask &= ~LayerPresets.DistortionMask;
			distCamera.cullingMask = LayerPresets.DistortionMask;
			source.MarkRestoreExpected();
			distCamera.targetTexture = source;
			distCamera.useOcclusionCulling = false;
			distCamera.Render();
			RenderTexture.ReleaseTemporary(tempSource);
		}
		
		// Rendering to the target camera's normal render texture does not work as it ignores what we rendered using our replacement shader
		for(int i = 0; i < additionalCameras.Count; i++)
		{
			Camera cam = additionalCameras[i];
			// Only active cameras of higher depth without their own target texture are drawn into
			// source, at full rect, so the colour balance below covers them too. Their rect and
			// target are restored afterwards.
			if (cam != null && cam.depth > camera.depth && cam.gameObject.activeInHierarchy && cam.targetTexture == null)
			{
				var oldRect = cam.rect;
				source.MarkRestoreExpected();
				cam.targetTexture = source;
				cam.rect = new Rect(0, 0, 1, 1);
				cam.Render();
				cam.targetTexture = null;
				cam.rect = oldRect;
			}
		}

		if (_colourBalanceMaterial != null)
		{
			if (source != null)
			{
				source.MarkRestoreExpected();
			}
			if (destination != null)
			{
				destination.MarkRestoreExpected();
			}

			Graphics.Blit(source, destination, _colourBalanceMaterial);
		}
		else
		{
			Graphics.Blit(source, destination);
		}

		// The melt is drawn after the colour-balance blit, through this call, on every frame the
		// ScreenMelt is enabled.
		ScreenMelt melt = GetComponent<ScreenMelt>();
		if (melt != null && melt.enabled)
		{
			melt.RenderImageEffect();
		}
		
		_insideEffect = false;
	}
	
	static bool _insideEffect = false;
	
	public void OnBrightnessChanged()
	{
		if (_colourBalanceMaterial != null && SaveGameManager.hasInstance)
		{
			_colourBalanceMaterial.SetFloat("_Brightness", SaveGameManager.instance.globalSaveData[0].brightness);
		}
	}

	public void OnQualitySettingsChanged()
	{
		UpdateDrawDistance();
	}
	
	private void UpdateDrawDistance()
	{
		if (QualityController.hasInstance && QualityController.instance.customSettings != null)
		{
			float drawDistance = QualityController.instance.customSettings.drawDistance;
			camera.farClipPlane = drawDistance;
			// 32 = 1 / (1 << 5) got from a calculator
			RenderSettings.fogDensity = Mathf.Sqrt(-Mathf.Log(0.03125f)) / drawDistance;
			RenderSettings.fog = QualityController.instance.customSettings.enableFog;
		}
	}
	
	private Camera GetEffectCamera(Camera inputCamera)
	{
		if (_effectCameraDictionary == null)
		{
			_effectCameraDictionary = new Dictionary<Camera, Camera>();
		}
		
		Camera camOutput;
		if (!_effectCameraDictionary.ContainsKey(inputCamera))
		{
			// Creates one hidden camera per input camera. It starts disabled so it renders only
			// when called, does not clear so it draws over existing contents, and its hide flags
			// keep it out of the scene and out of saved data.
			GameObject distortionCamera = new GameObject(" camera id" + GetInstanceID() + " for " + inputCamera.GetInstanceID(), typeof(Camera));
			camOutput = distortionCamera.camera;
			camOutput.useOcclusionCulling = true;
			camOutput.clearFlags = CameraClearFlags.Nothing;
			camOutput.enabled = false;
			distortionCamera.hideFlags = HideFlags.HideAndDontSave;
			_effectCameraDictionary[inputCamera] = camOutput;
		}
		else
		{
			camOutput = _effectCameraDictionary[inputCamera];
		}
		
		// Every call resyncs pose, matrices and clip planes with the input camera so that
		// distortion objects line up with the frame. OnRenderImage replaces the mask set here with
		// the distortion mask.
		camOutput.transform.position = transform.position;
		camOutput.transform.rotation = transform.rotation;
		camOutput.worldToCameraMatrix = inputCamera.worldToCameraMatrix;
		camOutput.projectionMatrix = inputCamera.projectionMatrix;
		camOutput.cullingMask = (int)_distortionCameraCullingMask;
		camOutput.nearClipPlane = inputCamera.nearClipPlane;
		camOutput.farClipPlane = inputCamera.farClipPlane;
		return camOutput;
	}

	private void OnDestroy()
	{
		// The hidden distortion cameras outlive scene loads, so they go with this component.
		if (_effectCameraDictionary != null)
		{
			foreach (Camera effectCamera in _effectCameraDictionary.Values)
			{
				Destroy(effectCamera.gameObject);
			}
		}
	}

	private void OnPreRender()
	{
		// Active extra cameras below this camera's depth are rendered by hand before it each
		// frame; higher ones are handled inside OnRenderImage.
		for(int i = 0; i < additionalCameras.Count; i++)
		{
			Camera cam = additionalCameras[i];
			if (cam != null && cam.depth < camera.depth && cam.gameObject.activeInHierarchy)
			{
				cam.Render();
			}
		}
	}
	
	public void AddCamera(Camera cam)
	{
		if (additionalCameras.Contains(cam) || cam == camera || cam == null)
		{
			return;
		}
		additionalCameras.Add(cam);
		// The list is kept sorted by depth so that these loops render in depth order. The camera
		// is disabled so Unity never renders it on its own, only through these manual Render
		// calls.
		additionalCameras.Sort((Camera x, Camera y) => x.depth.CompareTo(y.depth));
		cam.enabled = false;
	}
	
	public void RemoveCamera(Camera cam)
	{
		additionalCameras.Remove(cam);
	}

	private void OnLevelWasLoaded(int level)
	{
		UpdateDrawDistance();
	}
}
