/*
 * Stands in for ScreenEffects whenever that component is disabled while this camera is enabled. A
 * brightness sprite spawned in front of the camera is shown only then, and it is moved onto a
 * layer of the last camera that renders. The extra cameras listed on ScreenEffects are rendered by
 * hand around this camera in depth order.
 */
using UnityEngine;
using System.Collections;

public class ScreenEffectsFallback : MonoBehaviour
{
	[SerializeField] private GameObject _colourBalanceFallbackSpritePrefab;
	[SerializeField] private GameObject _colourBalanceFallbackSprite;
	private ScreenEffects _screenEffectsProper;
	private OnlyDisplayOnCamera _fallbackSpriteSettings;
	
	private void Awake ()
	{
		_screenEffectsProper = GetComponent<ScreenEffects>();
	}
	
	private IEnumerator Start ()
	{
		if (_colourBalanceFallbackSpritePrefab != null && _colourBalanceFallbackSprite == null)
		{
			// The sprite is spawned one unit in front of the camera with its renderer off.
			// OnPreCull decides its visibility each frame, and brightness is applied a frame
			// later.
			_colourBalanceFallbackSprite = Instantiate(_colourBalanceFallbackSpritePrefab) as GameObject;
			_colourBalanceFallbackSprite.transform.parent = transform;
			_colourBalanceFallbackSprite.transform.localPosition = Vector3.forward;
			_colourBalanceFallbackSprite.transform.localRotation = Quaternion.identity;
			_colourBalanceFallbackSprite.transform.localScale = Vector3.one;
			_colourBalanceFallbackSprite.renderer.enabled = false;
			_colourBalanceFallbackSprite.GetComponent<OnlyDisplayOnCamera>().targetCamera = camera;
			yield return null;
			OnBrightnessChanged();
		}
	}
	
	private void OnEnable()
	{
		OnBrightnessChanged();
	}

	private void OnDisable()
	{
		if (_colourBalanceFallbackSprite != null)
		{
			_colourBalanceFallbackSprite.renderer.enabled = false;
			_colourBalanceFallbackSprite.GetComponent<OnlyDisplayOnCamera>().targetCamera = null;
		}
	}
	
	private bool ShouldFallback()
	{
		return _screenEffectsProper != null && !_screenEffectsProper.enabled && camera.enabled;
	}
	
	private void OnPreCull()
	{
		// Visibility is recomputed before every cull, and the display target is cleared whenever
		// the fallback is not needed.
		_colourBalanceFallbackSprite.renderer.enabled = ShouldFallback();
		if (_fallbackSpriteSettings == null)
		{
			_fallbackSpriteSettings = _colourBalanceFallbackSprite.GetComponent<OnlyDisplayOnCamera>();
		}

		if (!ShouldFallback())
		{
			_fallbackSpriteSettings.targetCamera = null;
		}
	}

	private void OnPreRender()
	{
		if (ShouldFallback())
		{
			for (int i = 0; i < _screenEffectsProper.additionalCameras.Count; i++)
			{
				Camera cam = _screenEffectsProper.additionalCameras[i];
				if (cam != null && cam.depth < camera.depth && cam.gameObject.activeInHierarchy)
				{
					cam.Render();
				}
			}
		}
	}

	// We need to delay assigning the OnlyDisplayOnCamera to the last camera until after they've rendered
	// and after we know where the camera was actually set to
	// Thus we need to delay assigning it until OnPostRender 
	private void OnPostRender()
	{
		if (ShouldFallback())
		{
			// Starts from this camera and ends on the highest-depth active extra camera that
			// rendered, because AddCamera keeps the list sorted by depth.
			Camera lastCam = camera;
			for (int i = 0; i < _screenEffectsProper.additionalCameras.Count; i++)
			{
				Camera cam = _screenEffectsProper.additionalCameras[i];
				if (cam != null && cam.depth > camera.depth && cam.gameObject.activeInHierarchy)
				{
					cam.Render();
					lastCam = cam;
				}
			}

			// Retargets only when the last camera has changed. The sprite goes onto the lowest
			// layer set in that camera's mask, so a mask of 0x300 (layers 8 and 9) gives layer 8.
			// An empty mask leaves the sprite as it is.
			if (lastCam != null && _fallbackSpriteSettings.targetCamera != lastCam)
			{
				int layer = lastCam.cullingMask;
				if (layer != 0)
				{
					int i = 0;
					for (; i < 32; i++)
					{
						if ((layer & 1) != 0)
						{
							break;
						}
						layer >>= 1;    
					}
					_fallbackSpriteSettings.gameObject.layer = i;
					_fallbackSpriteSettings.targetCamera = lastCam;
				}
			}
		}
	}
	
	public void OnBrightnessChanged()
	{
		if (_colourBalanceFallbackSprite != null)
		{
			_colourBalanceFallbackSprite.renderer.material.SetFloat("_Brightness", SaveGameManager.instance.globalSaveData[0].brightness);
		}
	}
	
	public void OnQualitySettingsChanged()
	{
		// Enables or disables the full effect to match whether it is supported under the new
		// quality level.
		_screenEffectsProper.enabled = _screenEffectsProper.CheckIsSupported();
	}
}
