using UnityEngine;

/// <summary>
/// Making our menu element a delegate (for the slider)
/// </summary>
public class SliderValueDisplayAndDelegate : SliderValueDisplay {
	
	[SerializeField]
	private MenuElement _element;
	
	bool dragging = false;
	
	// Make our display value a delegate
	void Start() {
		_slider.AddInputDelegate(new EZInputDelegate(OnSliderInput));
	}
	
	void OnDestroy() {
		_slider.RemoveInputDelegate(new EZInputDelegate(OnSliderInput));
	}
	
	/// <summary>
	/// Any event other than DRAG clears the flag, so a release lets the next value change move the
	/// slider again.
	/// </summary>
	void OnSliderInput(ref POINTER_INFO ptr) {
		// We want to flag so that our value isn't overridden
		dragging = ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG;
		
		// Writes the slider position back to the element while dragging and on release, including
		// a release outside the control.
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE
		|| ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF
		|| dragging) {
 			_element.ValueHolder.SetIntValueFromPrecentage(_slider.Value);
		}
	}
	
	/// <summary>
	/// While dragging the slider already shows the value, and pushing it back could fight the
	/// pointer.
	/// </summary>
	public override void OnDisplayValueChanged(MenuElement menuElement) {
		// We don't want to override this as we are the one causing the movement
		if(!dragging)
			base.OnDisplayValueChanged(menuElement);
	}
}
