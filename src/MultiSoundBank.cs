/*
 * Holds clips, a volume and a pitch range. GetClip picks any clip at random, and GetPitch returns
 * a pitch between _minPitch and _maxPitch.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Framework/Multi Audio/Sound Bank")]
public class MultiSoundBank : MonoBehaviour
{
	[SerializeField]
	private List<AudioClip> _clips;

	public float volume = 1.0f;
	[SerializeField]
	private float _minPitch = 1.0f;
	[SerializeField]
	private float _maxPitch = 1.0f;

	public AudioClip GetClip()
	{
		// The integer Random.Range excludes Count, so the index is always valid. An empty list
		// throws.
		return _clips[Random.Range(0, _clips.Count)];
	}

	public float GetPitch()
	{
		return Random.Range(_minPitch, _maxPitch);
	}
}
