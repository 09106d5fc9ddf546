/*
 * Fades a sprite's alpha from 1 to 0 over _fadeDuration seconds after each enable, optionally
 * tinting it first from the lighting sampled at its position and facing.
 */
using UnityEngine;

public class DecalGlowFadeEffect : MonoBehaviour
{
	[SerializeField] private bool _sampleLighting = true;
	[SerializeField] private float _fadeDuration = 1.0f;

	private float _fadeAlpha;

	private Sprite _sprite;

	private void Awake()
	{
		_sprite = GetComponent<Sprite>();
	}

	private void OnEnable()
	{
		_fadeAlpha = 1.0f;
		if (_sampleLighting) { _sprite.Color = LightUtils.SampleLight(renderer, transform.position, transform.forward); }
	}

	private void OnDisable()
	{
		_fadeAlpha = 0;
	}

	private void Update()
	{
		if (_fadeAlpha > 0 && Time.deltaTime > 0)
		{
			// With a 1-second duration at 60 frames per second, alpha drops about 0.0167 per frame
			// and reaches 0 after about 60 frames. A zero deltaTime, as when paused, leaves it
			// unchanged.
			_fadeAlpha = Mathf.Clamp01(_fadeAlpha - Time.deltaTime / _fadeDuration);

			var color = _sprite.Color;
			color.a = _fadeAlpha;
			_sprite.Color = color;
		}
	}
}
