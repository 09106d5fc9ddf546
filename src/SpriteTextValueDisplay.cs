using UnityEngine;

/// <summary>
/// So two menu elements can be in the same menu element row I made two classes that extend MenuElementValueDisplay,
/// one is SpriteTextValueDisplay this is used with a button that just has text and a SpriteText to display,
/// this is used for the back button that has no functionality other than showing it and allow the user to navigate back.
/// </summary>
[RequireComponent(typeof(SpriteText))]
public class SpriteTextValueDisplay : MenuElementValueDisplay {
	
	private SpriteText _text;
	
	private void Start() {
		_text = GetComponent<SpriteText>();
	}
	
	// This function is called when the value of the base MenuElement is changed
	public override void OnDisplayValueChanged(MenuElement element) {
		// Start has not run yet, so the component is not cached and the update is dropped.
		if(_text == null) return;
		
		// Types other than Boolean and Ranged leave the text unchanged.
		if(element.type == MenuElement.Type.Boolean) {
			_text.Text = element.booleanValue ? "On" : "Off";
		}
		
		if(element.type == MenuElement.Type.Ranged) {
			_text.Text = string.Empty + element.intValue;
		}
		
	}
}
