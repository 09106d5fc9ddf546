using UnityEngine;

public class TwoDimentionalSlider : MonoBehaviour {
	
	[SerializeField]
	private AutoSpriteControlBase _control;

	[SerializeField]
	private PackedSprite _knob;

	[SerializeField]
	private Vector2 _minPosition;

	[SerializeField]
	private Vector2 _maxPosition;

	public event System.Action<TwoDimentionalSlider> OnValueChanged;

	public Vector2 SliderPosition {
		get { return _knob.transform.localPosition; }
		set {
			// Only x and y are compared. Assigning a Vector2 sets the local z to 0.
			if((Vector2)_knob.transform.localPosition != value) {
				_knob.transform.localPosition = value;
	
				if(OnValueChanged != null) {
					OnValueChanged(this);
				}
			}
		}
	}

	void Start() {
		_control.AddInputDelegate(MoveKnob);
	}

	/// <summary>
	/// A drag raises OnValueChanged only when it hits this control's own collider and actually
	/// moves the knob.
	/// </summary>
	void MoveKnob(ref POINTER_INFO ptr) {
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG
		   && ptr.hitInfo.collider == _control.collider)
		{
			// The position is recorded in world space before the move, so the check below sees
			// whether clamping left the knob where it started.
			Vector2 previousPosition = _knob.transform.position;
			// The knob is placed at the world hit point and then clamped in local space. With
			// limits of -1 to 1 on both axes, a local hit of (2, 0.5) becomes (1, 0.5).
			_knob.transform.position = ptr.hitInfo.point;
			Vector3 localPosition = _knob.transform.localPosition;
			localPosition.x = Mathf.Clamp(localPosition.x, _minPosition.x, _maxPosition.x);
			localPosition.y = Mathf.Clamp(localPosition.y, _minPosition.y, _maxPosition.y);
			_knob.transform.localPosition = localPosition;

			Vector2 currentPosition = _knob.transform.position;
			if(previousPosition != currentPosition && OnValueChanged != null) {
				OnValueChanged(this);
			}
		}
	}
}
