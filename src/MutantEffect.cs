using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Manages a dissolve effect that can be triggered.  This implementation
/// uses a single Dissolve shader on each material, with a single property
/// that can be adjusted to interpolate between pseudorandom per-pixel opacity
/// and uniform per-pixel opacity.  The dissolve pattern is generated using
/// a texture provided by the user, but could just be a noise texture.  
/// 
/// The equation used is:
/// output.alpha = (_DissolveTex.r <= _Dissolve) ? 1.0 : 0.0;
/// 
/// Thus, if _Dissolve is 0, the entire object will be invisible.  If _Dissolve
/// is 1, the entire object will be visible.  The _DissolveTex texture function as a 
/// Look-Up Table, with each texel holding the "time" at which that texel should fade in.  
/// </summary>
public class MutantEffect : MonoBehaviour 
{
    [SerializeField]
	private Shader _dissolveEffectShader;
    [SerializeField]
	private Texture2D _dissolveTexture;
    [SerializeField]
	private Renderer[] _targetRenderers;
    [SerializeField]
	private float _dissolveSpeed = 1;
    [SerializeField]
	private Vector2 _dissolveTextureScale = Vector2.one;

    private bool _dissolving = false;
    private bool _dissolvingIn = false;
    private float _dissolveValue = 0;
    private Material[] _originalMaterials;
    private Material[] _dissolveMaterials;
    private Dictionary<Material, Material> _materialMapping;

	//---------------
	// PUBLIC
	//---------------

	public void Reset()
	{
		// Unlike DissolveEffect.Reset, this leaves _dissolving unchanged.
		if (_originalMaterials != null) 
		{	
			for (int i = 0; i < _targetRenderers.Length; i++) 
			{
				_targetRenderers[i].sharedMaterial = _originalMaterials[i];
			}
		}
	}

    public List<Material> GetMaterials()
    {
        List<Material> materials = new List<Material>();
        if (_originalMaterials != null)
        {
            materials.AddRange(_originalMaterials);
        }
        if (_dissolveMaterials != null)
        {
            materials.AddRange(_dissolveMaterials);
        }
        return materials;
    }
	
    private void SwitchToDisolveMaterials()
    {
        if (_dissolveMaterials == null)
        {
            // Copies are built once and cached; later calls only reassign them.
            _originalMaterials = new Material[_targetRenderers.Length];
            _dissolveMaterials = new Material[_targetRenderers.Length];
            _materialMapping = new Dictionary<Material, Material>();
            for (int i = 0; i < _targetRenderers.Length; i++)
            {
                _originalMaterials[i] = _targetRenderers[i].sharedMaterial;
                // Renderers sharing one material also share one dissolve copy.
                if (_materialMapping.ContainsKey(_targetRenderers[i].sharedMaterial))
                {
                    _dissolveMaterials[i] = _materialMapping[_targetRenderers[i].sharedMaterial];
                }
                else
                {
                    _dissolveMaterials[i] = new Material(_targetRenderers[i].sharedMaterial);
                    _dissolveMaterials[i].shader = _dissolveEffectShader;
                    _dissolveMaterials[i].SetTexture("_DissolveTex", _dissolveTexture);
                    _dissolveMaterials[i].SetTextureScale("_DissolveTex", _dissolveTextureScale);
                    _materialMapping[_targetRenderers[i].sharedMaterial] = _dissolveMaterials[i];
                }
            }
        }
        for (int i = 0; i < _targetRenderers.Length; i++)
        {
            _targetRenderers[i].sharedMaterial = _dissolveMaterials[i];
        }
    }

    public void DissolveIn()
    {
        SwitchToDisolveMaterials();
        _dissolvingIn = true;
        // An effect already running keeps its current value, so reversing mid-way continues from
        // there.
        if (!_dissolving)
        {
            _dissolving = true;
            _dissolveValue = 0;
        }
        UpdateMaterials();
    }

    public void DissolveOut()
    {
        SwitchToDisolveMaterials();
        _dissolvingIn = false;
        if (!_dissolving)
        {
            _dissolving = true;
            _dissolveValue = 1f;
        }
        UpdateMaterials();
    }
	
    private void UpdateMaterials()
    {
        for (int i = 0; i < _dissolveMaterials.Length; i++)
        {
            _dissolveMaterials[i].SetFloat("_Dissolve", _dissolveValue);
        }
    }
    
    void Update()
    {
        if (_dissolving && _dissolveMaterials != null)
        {
            // At speed 1 a full transition takes one second.
            _dissolveValue = Mathf.MoveTowards(_dissolveValue, _dissolvingIn ? 1f : 0f, _dissolveSpeed * Time.deltaTime);
            UpdateMaterials();
            // A finished fade-in only stops the update; the dissolve materials stay on at value 1
            // and the originals are not restored here.
            if (_dissolvingIn && _dissolveValue == 1f)
            {
                _dissolving = false;
            }
        }
    }
}
