/*
 * Whenever the menu element's value changes, moves the slider to that value expressed as a
 * percentage.
 */
using UnityEngine;

public class SliderValueDisplay : MenuElementValueDisplay {
	
	[SerializeField]
	protected UISlider _slider;
	
	
	public override void OnDisplayValueChanged(MenuElement menuElement) {
 		_slider.Value = menuElement.ValueHolder.percentageValue;
	}
}
