using System.Collections.Generic;
using UnityEngine;

public class UVAnimationEffect : MonoBehaviour
{
	// Attach to objects to use the given UV animation type with the material
	[SerializeField] private UVAnimationManager.AnimationType	_animationType;
	[SerializeField] private Vector2							_frameOffset = Vector2.zero;
	[SerializeField] private float								_frameDuration;
	[SerializeField] private Material							_targetMaterial;

	private Material											_replacementMaterial;

	private void Start()
    {
		ReplaceSceneMaterials();
    }

	/// <summary>
	/// Swaps every scene renderer using the target material for the shared animated copy. It runs
	/// again after each level load; only the first run adds a reference, which OnDestroy removes.
	/// </summary>
	private void ReplaceSceneMaterials()
	{
		if (_replacementMaterial == null)
		{
			_replacementMaterial = UVAnimationManager.instance.Add(_targetMaterial, _animationType, _frameOffset, _frameDuration);
		}
		// Scans every renderer in the scene, which costs more as the scene grows.
		Object[] renderers = FindObjectsOfType(typeof(Renderer));
		foreach (Renderer targetRenderer in renderers)
		{
			Material[] materials = targetRenderer.sharedMaterials;
			bool modified = false;
			for (int i = 0; i < materials.Length; i++)
			{
				if (materials[i] == _targetMaterial)
				{
					materials[i] = _replacementMaterial;
					modified = true;
				}
			}
			if (modified == true)
			{
				// Assigning sharedMaterials back is required because the getter returns a copy of
				// the array.
				targetRenderer.sharedMaterials = materials;
			}				
		}
	}
	
	private void OnDestroy()
	{
		if (UVAnimationManager.hasInstance)
		{
			UVAnimationManager.instance.Remove(_replacementMaterial);
		}
	}

	private void OnLevelWasLoaded(int levelNumber)
	{
		ReplaceSceneMaterials();
	} 
}
