using UnityEngine;

/// <summary>
/// Marks around the crosshair that light up on the side a hit came from and fade away. The
/// segments go clockwise from straight ahead.
/// </summary>
public class DamageIndicator : MonoBehaviour
{
	[SerializeField]
	private Renderer[] _segments;

	/// <summary>
	/// Damage that lights a segment fully; less lights it in proportion.
	/// </summary>
	[SerializeField]
	private float _fullIntensityDamage = 25f;

	[SerializeField]
	private float _fadeTime = 1f;

	private float[] _intensities;

	private void Awake()
	{
		_intensities = new float[_segments.Length];
		Reset();
	}

	/// <summary>
	/// Lights the segment towards the attack. Only the horizontal angle between the view and the
	/// direction to the attacker counts: with four segments, an attacker to the right lights
	/// segment 1.
	/// </summary>
	public void Hit(Vector3 viewForward, Vector3 directionToAttacker, float damageAmount)
	{
		viewForward.y = 0f;
		directionToAttacker.y = 0f;
		float angle = Vector3.Angle(viewForward, directionToAttacker);
		if (Vector3.Cross(viewForward, directionToAttacker).y < 0f)
		{
			angle = 360f - angle;
		}
		float segmentAngle = 360f / _segments.Length;
		int segment = Mathf.RoundToInt(angle / segmentAngle) % _segments.Length;
		_intensities[segment] = Mathf.Max(_intensities[segment], Mathf.Clamp01(damageAmount / _fullIntensityDamage));
		UpdateSegments();
	}

	public void Reset()
	{
		for (int i = 0; i < _intensities.Length; i++)
		{
			_intensities[i] = 0f;
		}
		UpdateSegments();
	}

	private void Update()
	{
		for (int i = 0; i < _intensities.Length; i++)
		{
			_intensities[i] = Mathf.MoveTowards(_intensities[i], 0f, Time.deltaTime / _fadeTime);
		}
		UpdateSegments();
	}

	private void UpdateSegments()
	{
		for (int i = 0; i < _segments.Length; i++)
		{
			_segments[i].enabled = _intensities[i] > 0f;
			if (_segments[i].enabled)
			{
				Color color = _segments[i].material.color;
				color.a = _intensities[i];
				_segments[i].material.color = color;
			}
		}
	}
}
