/*
 * Shares one animated copy of each source material among all its users. Add creates or reuses the
 * copy and counts a reference, Remove takes the copy back and destroys it when the count reaches
 * zero, and Update advances every copy's texture offset each frame. Copies are keyed by their
 * source material, and GetAnimatedMaterial accepts either the source or the copy.
 */
using System.Collections.Generic;
using UnityEngine;

public class UVAnimationManager : AutoSingletonBehaviour<UVAnimationManager>
{
	public class AnimatedMaterial
	{
		public Material sourceMaterial;
		public Material material;
		/// <summary>
		/// The number of Add calls on this source not yet matched by a Remove of the copy.
		/// </summary>
		public int refCount;
		
		public UVAnimationManager.AnimationType animationType;
		public Vector2 frameOffset;
		public float frameDuration;

		private Vector2 _currentOffset;
		private float _currentFrameTime;
		
		public AnimatedMaterial(Material source, UVAnimationManager.AnimationType animationType)
		{
			sourceMaterial = source;
			material = new Material(source);
			refCount = 0;
			_currentOffset = Vector2.zero;
			_currentFrameTime = 0;
			this.animationType = animationType;
		}

		private void SetOffset(Vector2 offset)
		{
			// The same offset goes to both _MainTex and _Illum so the two textures stay aligned.
			material.SetTextureOffset("_MainTex", offset);
			material.SetTextureOffset("_Illum", offset);
		}
		
		public void Update()
		{
			switch (animationType)
			{
			case AnimationType.RandomHorizontal:
				SetOffset(new Vector2(Random.Range(0f, 1f), 0f));
				break;
			case AnimationType.Frame:
				// Each frame either counts down or steps. Once the timer falls below zero, it
				// gains one frameDuration and the offset moves by frameOffset, wrapped into the
				// range 0 to 1. For example, a frameOffset of (0.25, 0) cycles x through 0.25,
				// 0.5, 0.75 and 0.
				if (_currentFrameTime < 0)
				{
					_currentFrameTime += frameDuration;
					_currentOffset += frameOffset;
					_currentOffset.x -= Mathf.Floor(_currentOffset.x);
					_currentOffset.y -= Mathf.Floor(_currentOffset.y);
					SetOffset(_currentOffset);
				}
				else
				{
					_currentFrameTime -= Time.deltaTime;
				}
				break;
			case AnimationType.Scroll:
				// Scroll moves the offset by frameOffset units per second, wrapped the same way,
				// so x at 0.9 plus 0.2 becomes 0.1.
				_currentOffset += frameOffset * Time.deltaTime;
				_currentOffset.x -= Mathf.Floor(_currentOffset.x);
				_currentOffset.y -= Mathf.Floor(_currentOffset.y);
				SetOffset(_currentOffset);
				break;
			}
		}
	}

	public enum AnimationType
	{
		RandomHorizontal,
		Frame,
		Scroll
	};
	
	private Dictionary<Material, AnimatedMaterial>	_animatedMaterials;

	public override void Awake()
	{
		base.Awake();
		// Only the object that is the instance builds the dictionary.
		if (this == UVAnimationManager.instance)
		{
			_animatedMaterials = new Dictionary<Material, AnimatedMaterial>();
		}
	}
	
	public Material Add(Material material, UVAnimationManager.AnimationType animationType, Vector2 frameOffset, float frameDuration)
	{
		if (!_animatedMaterials.ContainsKey(material))
		{
			AnimatedMaterial newMaterial = new AnimatedMaterial(material, animationType);
			newMaterial.frameDuration = frameDuration;
			newMaterial.frameOffset = frameOffset;
			
			_animatedMaterials[material] = newMaterial;
		}
		else
		{
			// A repeat Add keeps the first settings and only logs a mismatch, but it still counts
			// a reference.
			if (_animatedMaterials[material].animationType != animationType)
			{
				DebugUtils.LogError(material.name + " already animated with a different animation type");
			}
			
			if (_animatedMaterials[material].frameOffset != frameOffset || _animatedMaterials[material].frameDuration != frameDuration)
			{
				DebugUtils.LogWarning(material.name + " already animated with a different animation offset / duration");
			}
		}
		_animatedMaterials[material].refCount++;
		return _animatedMaterials[material].material;
	}

	public Material Add(Material material, UVAnimationManager.AnimationType animationType)
	{
		if (!_animatedMaterials.ContainsKey(material))
		{
			AnimatedMaterial newMaterial = new AnimatedMaterial(material, animationType);
			_animatedMaterials[material] = newMaterial;
		}
		else if (_animatedMaterials[material].animationType != animationType)
		{
			DebugUtils.LogError(material.name + " already animated with a different animation type. Requested " 
                         + animationType + " and has " + _animatedMaterials[material].animationType);
		}

		_animatedMaterials[material].refCount++;
		return _animatedMaterials[material].material;
	}

	public Material Remove(Material material)
	{
		// Looks up entries by the copy, not the source, and returns the source material. The
		// dictionary is changed only right before returning, so the enumeration never continues
		// after a change.
		foreach (Material otherMaterial in _animatedMaterials.Keys)
		{
			var animatedMaterial = _animatedMaterials[otherMaterial];
			if (animatedMaterial.material == material)
			{
				animatedMaterial.refCount--;
				if (animatedMaterial.refCount == 0)
				{
					_animatedMaterials.Remove(animatedMaterial.sourceMaterial);
					Destroy(animatedMaterial.material);
				}
				return otherMaterial;
			}
		}

		DebugUtils.LogWarning("Material " + material + " is not animated");
		return material;
	} 

	public AnimatedMaterial GetAnimatedMaterial(Material material)
	{
		if (_animatedMaterials.ContainsKey(material))
		{
			return _animatedMaterials[material];
		}

		foreach (Material otherMaterial in _animatedMaterials.Keys)
		{
			var animatedMaterial = _animatedMaterials[otherMaterial];
			if (animatedMaterial.material == material)
			{
				return animatedMaterial;
			}
		}
		return null;
	}

	private void Update()
	{
		foreach (AnimatedMaterial material in _animatedMaterials.Values)
		{
			material.Update();
		}
	}
}
