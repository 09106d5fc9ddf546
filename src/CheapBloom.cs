/*
 * Image effect that adds a glow. The frame is blurred vertically, then horizontally, into two
 * quarter-size buffers with passes 0 and 1 of the bloom material. Pass 2 then combines the source
 * with the blurred result into the destination. It runs in edit mode too and turns itself off
 * where render textures are unsupported.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CheapBloom : MonoBehaviour
{
    [SerializeField]
    private Material _bloomMaterial;

    [SerializeField]
    private float _spreadSize = 1;

    private RenderTexture[] _bloomBuffers;

    private void OnEnable()
    {
        if (!SystemInfo.supportsRenderTextures)
        {
            enabled = false;
        }
    }

    private void OnDisable()
    {
        // The buffers are made again by the next render once enabled.
        if (_bloomBuffers != null)
        {
            foreach (RenderTexture buffer in _bloomBuffers)
            {
                DestroyImmediate(buffer);
            }
            _bloomBuffers = null;
        }
    }

    private void CreateBuffers()
    {
        // Recreates both buffers when either is missing, for example after OnDisable has destroyed
        // them.
        if (_bloomBuffers == null || _bloomBuffers.Length < 2 || _bloomBuffers[0] == null || _bloomBuffers[1] == null)
        {
            _bloomBuffers = new RenderTexture[2];
            for (int i = 0; i < 2; ++i)
            {
                _bloomBuffers[i] = new RenderTexture(Screen.width / 4, Screen.height / 4, 0);
                // DontSave keeps these runtime buffers out of the saved scene while the effect
                // runs in the editor.
                _bloomBuffers[i].hideFlags = HideFlags.DontSave;
            }
        }
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        CreateBuffers();
        
        // Offsets scale with one texel of the buffer. A 1280-wide screen gives 320-wide buffers,
        // so spread 1 yields 1/320, and the shader samples at half and twice that distance.
        float offset = _spreadSize * (1.0f / _bloomBuffers[0].width);

        _bloomMaterial.SetVector("_Offsets", new Vector4(0, offset * 0.5f, 0, offset * 2.0f));
        _bloomMaterial.SetTexture("_MainTex", source);
        Graphics.Blit(source, _bloomBuffers[0], _bloomMaterial, 0);

        _bloomMaterial.SetVector("_Offsets", new Vector4(offset * 0.5f, 0, offset * 2.0f, 0));
        _bloomMaterial.SetTexture("_MainTex", _bloomBuffers[0]);
        Graphics.Blit(_bloomBuffers[0], _bloomBuffers[1], _bloomMaterial, 1);
        
        _bloomMaterial.SetTexture("_MainTex", source);
        _bloomMaterial.SetTexture("_BloomTex", _bloomBuffers[1]);
        Graphics.Blit(source, destination, _bloomMaterial, 2);
    }
}
