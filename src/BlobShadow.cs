/*
 * Keeps a shadow sprite flat at a fixed floor height under a sample point, turned only about the
 * vertical axis. It also fades the sprite's alpha by the sample point's height above that floor.
 * Position and rotation are reapplied before rendering whenever they differ from the values last
 * applied.
 */
using UnityEngine;

public class BlobShadow : MonoBehaviour
{
	[SerializeField] private float _floorHeight = 0.01f;
	[SerializeField] private float _fallOff = 1;
    [SerializeField] private float _maxAlpha = 1;
    [SerializeField] private bool _updateColor = true;

	[SerializeField] private Transform _samplePosition;

	private Sprite _sprite;
	private Vector3 _lastPosition;
	private Quaternion _lastRotation;

	private Transform _transform;

	private void Awake()
	{
		_sprite = GetComponent<Sprite>();
		_transform = transform;
	}

	private void Start()
	{
		SetPositionAndColor(_transform.position);
	}
	
	private void OnWillRenderObject()
	{
        var position = _samplePosition != null ? _samplePosition.position : _transform.position;
		var rotation = _transform.rotation;

		if (_lastPosition != position || _lastRotation != rotation)
		{
			SetPositionAndColor(position);
		}
	}

	private void SetPositionAndColor(Vector3 position)
	{
		position.y = _floorHeight;
		_transform.position = position;
		var forwardFlat = _transform.forward;
		forwardFlat.y = 0;
		var rotation = Quaternion.LookRotation(forwardFlat, Vector3.up);
		_transform.rotation = rotation;

		_lastPosition = position;
		_lastRotation = rotation;

		if (_samplePosition != null && _updateColor)
        {
			float heightDifference = _samplePosition.position.y - position.y;

			SetColor(heightDifference);
		}
	}

	private void SetColor(float heightDifference)
	{
		float alpha = 1;
		
		// A sample point below the floor hides the shadow entirely.
		if (heightDifference < 0)
		{
			alpha = 0;
		}
		else
		{
			// Alpha falls with the square of the height. With fallOff 1, a height of 2 gives 1/4 =
			// 0.25, while 0.5 gives 4, which is clamped to _maxAlpha. A height of exactly 0
			// divides to infinity and also clamps to _maxAlpha.
			alpha = Mathf.Clamp(1 / (heightDifference * heightDifference * _fallOff), 0, _maxAlpha);
		}

		var color = _sprite.Color;
		color.a = alpha;
		_sprite.Color = color;
	}
}
