/*
 * Captures one frame of this camera at half resolution and, while enabled, is drawn by
 * ScreenEffects through a melt material. That material's _MeltAmount rises from 0 to 1, after
 * which the component disables itself; quality levels 0 and 1 skip the melt.
 */
using UnityEngine;
using System.Collections;

public class ScreenMelt : MonoBehaviour
{
	[SerializeField] 			private Material 		_screenMeltMaterial;
	[SerializeField] 			private float			_meltSpeed = 1.0f;
	[SerializeField] 			private float 			_meltDelay = 0.3f;
	private RenderTexture 		_capturedScreen;

	private void Awake()
	{
		_screenMeltMaterial = new Material(_screenMeltMaterial);
		_capturedScreen = null;
	}

	public void RenderImageEffect()
	{
		Graphics.Blit(_capturedScreen, _screenMeltMaterial);
	}

	private void Update()
	{
	}

	public void PerformMelt()
	{
		if (QualitySettings.GetQualityLevel() <= 1)
		{
			return;
		}

		// The texture is made once at half the camera's pixel size, for example 960 by 540 for a
		// full 1920 by 1080 view, and is reused by later melts.
		if (_capturedScreen == null)
		{
			// cut down on how much we have to render, for performance 
			_capturedScreen = new RenderTexture(Mathf.RoundToInt(Screen.width * camera.rect.width * 0.5f), Mathf.RoundToInt(Screen.height * camera.rect.height * 0.5f), 16);
		}

		RenderTexture oldTarget = camera.targetTexture;
		Rect oldRect = camera.rect;

		camera.targetTexture = _capturedScreen;
		camera.rect = new Rect(0f, 0f, 1f, 1f);
		camera.Render();
		camera.targetTexture = oldTarget;
		camera.rect = oldRect;

		_screenMeltMaterial.SetTexture("_MeltTex", _capturedScreen);
		enabled = true;
		StartCoroutine(MeltRoutine());
	}

	private IEnumerator MeltRoutine()
	{
		float t = 0;
		_screenMeltMaterial.SetFloat("_MeltAmount", t);
		yield return null;
		yield return CoroutineUtils.WaitForRealSeconds(_meltDelay);
		while (t < 1)
		{
			_screenMeltMaterial.SetFloat("_MeltAmount", t);
			float startedFrame = Time.realtimeSinceStartup;
			yield return null;
			// t advances by real seconds elapsed times _meltSpeed, so the time scale does not
			// affect it; with a speed of 1 the melt lasts about one second.
			t += (Time.realtimeSinceStartup - startedFrame) * _meltSpeed;
		}

		enabled = false;
	}
}
