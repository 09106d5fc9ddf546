/*
 * Each frame, sets the speed of every state of the sibling Animation to a per-state speed times
 * GameTime.timeScale. Per-state speeds live in a dictionary keyed by state name, and states
 * without an entry use 1. SetSpeed and GetSpeed only add entries for names the Animation actually
 * contains, and they log a warning otherwise.
 */
using UnityEngine;
using System.Collections.Generic;

public class PausableAnimation : MonoBehaviour {
	Animation _animation;
	Dictionary<string, float> _animationStateSpeeds;
	
	public Animation animation
	{
		get { return _animation; }
	}
	
	// Use this for initialization
	void Awake() {
		_animation = GetComponent<Animation>();
		_animationStateSpeeds = new Dictionary<string, float>();
	}
	
	// Update is called once per frame
	void Update()
	{
		foreach (AnimationState state in _animation) {
			float speed = 1f;
			if (_animationStateSpeeds.ContainsKey(state.name)) {
				speed = _animationStateSpeeds[state.name];
			}
			// Example: a stored speed of 2 with timeScale 0.5 gives state.speed 1, while a
			// timeScale of 0 freezes every state.
			state.speed = speed * GameTime.timeScale;
		}
	}
	
	public void SetSpeed(string key, float speed) {
		if (_animationStateSpeeds.ContainsKey(key)) {
			_animationStateSpeeds[key] = speed;
		} else {
			bool foundState = false;
			foreach (AnimationState state in _animation) {
				if (state.name == key) {
					foundState = true;
					_animationStateSpeeds.Add(key, speed);
					break;
				}
			}
			if (!foundState) {
				DebugUtils.LogWarning("Animation state key not found");
			}
		}
	}
	
	public float GetSpeed(string key) {
		if (!_animationStateSpeeds.ContainsKey(key)) {
			bool foundState = false;
			foreach (AnimationState state in _animation) {
				if (state.name == key) {
					foundState = true;
					// Reading the speed of a known state that has no entry yet stores the default
					// of 1.
					_animationStateSpeeds.Add(key, 1f);
					break;
				}
			}
			if (!foundState) {
				DebugUtils.LogWarning("Animation state key not found");
				return 1f;
			}
		}
		
		return _animationStateSpeeds[key];
	}
}
