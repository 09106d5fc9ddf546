/*
 * Starts the first state of this object's Animation normally, then blends every later state
 * additively on top of it, once at start.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class AnimationBlend : MonoBehaviour
{
	
	// Use this for initialization
	void Start ()
	{
		bool firstStateCreated = false;
		foreach(AnimationState state in animation)
		{
			if (!firstStateCreated)
			{
				animation.Play(state.name);
				firstStateCreated = true;
			}
			else
			{
				animation[state.name].blendMode = AnimationBlendMode.Additive;
				animation.Blend(state.name);
			}
		}
	}
	
	void Update ()
	{
	    
	}
}
