/*
 * Renders a set of cameras into a reduced-size render texture, blurs it with passes of a
 * post-process material, and copies the result into a new Texture2D. It returns the fallback
 * texture instead when render textures are unsupported or the GameSession build check fails.
 * Cameras draw in depth order into the same target; each is temporarily set to a full rect with
 * default aspect and projection, then restored. Update can capture the first local player's
 * cameras every frame and show the result on a debug renderer.
 */
using UnityEngine;
using System.Collections.Generic;

public class CaptureBlurredShot : MonoBehaviour
{
	[SerializeField] private Texture _fallbackTexture;
    [SerializeField] private int _sizeReductionFactor = 4;
    [SerializeField] private int _numIterations = 3;
    [SerializeField] private Material _postProcessMaterial;
    [SerializeField] private Renderer _debugTargetRenderer;
	
	/// <summary>
	/// Set only while Capture runs past its early returns; cleared just before the texture is
	/// returned.
	/// </summary>
	public static bool capturingShot = false;

    private Texture _debugTexture;

    public Texture Capture(params Camera[] inputCameras)
	{
		if (!SystemInfo.supportsRenderTextures)
		{
			return _fallbackTexture;
		}

		if (!GameSession.isOuyaBuild)
		{
			return _fallbackTexture;
		}

		capturingShot = true;

		// Sort input cameras
		List<Camera> cameraList = new List<Camera>(inputCameras);

		cameraList.RemoveAll(cam => cam == null);
		// Ascending depth means later cameras draw over earlier ones, as they do on screen.
		cameraList.Sort((x, y) => x.depth.CompareTo(y.depth));

		float width = Screen.width;
		float height = Screen.height;

		// With more than one local player, the capture covers one player's share of the screen.
		// Tablet split screen uses height by half-width, so 1280x720 gives 720 by 640. Otherwise
		// the first camera's viewport fraction applies, so a rect width of 0.5 gives 640 by 720.
		if (GameSession.instance.numLocalPlayers > 1 && cameraList.Count > 0 && cameraList[0] != null)
        {
            if (GameSession.instance.isTabletSplitScreen)
            {
                width = Screen.height;
                height = Screen.width / 2;
            }
            else
            {
                width *= cameraList[0].rect.width;
                height *= cameraList[0].rect.height;
            }
		}

        // With _sizeReductionFactor 4, a 1280x720 screen gives a 320x180 target. It gets a 16-bit
        // depth buffer for the camera renders; the second buffer only takes blits and has none.
        var destination = RenderTexture.GetTemporary(
			Mathf.RoundToInt(width / _sizeReductionFactor),
			Mathf.RoundToInt(height / _sizeReductionFactor),
			16);
        var temporary = RenderTexture.GetTemporary(destination.width, destination.height, 0);

		foreach (var camera in cameraList)
		{
			if (camera != null)
			{
				RenderTexture originalTargetTexture = camera.targetTexture;
				Rect originalRect = camera.rect;
				Matrix4x4 originalProjectionMatrix = camera.projectionMatrix;
				float originalAspect = camera.aspect;

				// Reset so the projection follows the full texture's aspect instead of the
				// camera's own viewport.
				camera.ResetAspect();
				camera.ResetProjectionMatrix();
				camera.rect = new Rect(0, 0, 1, 1);

                destination.MarkRestoreExpected();
				camera.targetTexture = destination;
				camera.Render();

				camera.aspect = originalAspect;
				camera.rect = originalRect;
				camera.targetTexture = originalTargetTexture;
				camera.projectionMatrix = originalProjectionMatrix;
			}
		}


        // Blits alternate between the two buffers, and toggle true reads from destination. With 3
        // iterations of pass 0, the writes go to temporary, destination, then temporary. Pass 1
        // then writes destination, and the final flip leaves toggle true, so source is
        // destination.
        bool toggle = true;

        for (int i = 0; i < _numIterations; i++)
        {
            // Discarding tells the GPU the target's old contents are not needed before the blit
            // overwrites it.
            if (toggle) { temporary.DiscardContents(); } else { destination.DiscardContents(); }
            Graphics.Blit(toggle ? destination : temporary, toggle ? temporary : destination, _postProcessMaterial, 0);
            toggle = !toggle;
        }

        if (toggle) { temporary.DiscardContents(); } else { destination.DiscardContents(); }
        Graphics.Blit(toggle ? destination : temporary, toggle ? temporary : destination, _postProcessMaterial, 1);
        toggle = !toggle;

		RenderTexture source = toggle ? destination : temporary;
		// Each call allocates a new texture that is not released here; Update destroys its
		// previous one before capturing again.
		Texture2D overlayTexture = new Texture2D(source.width, source.height, TextureFormat.ARGB32, false);

		// Set up overlayTexture to be pretty-styled-snapshot
		RenderTexture lastRenderTexture = RenderTexture.active;

		RenderTexture.active = source;

		overlayTexture.ReadPixels(new Rect(0, 0, source.width, source.height), 0, 0);
		overlayTexture.Apply();

		RenderTexture.active = lastRenderTexture;

        RenderTexture.ReleaseTemporary(destination);
        RenderTexture.ReleaseTemporary(temporary);

        capturingShot = false;

		return overlayTexture;
	}

    private void Update()
    {
        if (_debugTargetRenderer != null)
        {
            var p = PlayerManager.instance.GetLocalPlayer(0);
            if (p != null)
            {
                // Each capture but the fallback is a new texture, so the last one is destroyed first.
                if (_debugTexture != null && _debugTexture != _fallbackTexture)
                {
                    Destroy(_debugTexture);
                }
                _debugTexture = Capture(CameraController.instance.GetPlayerCamera(0), p.GetComponent<PlayerWeapon>().weaponCamera);
                _debugTargetRenderer.material.mainTexture = _debugTexture;
                _debugTargetRenderer.GetComponent<Sprite>().SetUVs(new Rect(0, 0, 1, 1));
            }
        }
    }
}
