/*
 * Shows a menu element's integer value as text from a list indexed from the element's minimum. For
 * example, a minimum of 1 and a value of 3 pick entry 2. Localized texts get the entry as a tag,
 * and others get it as literal text.
 */
using UnityEngine;

public class StringValueDisplay : MenuElementValueDisplay {
	
	[SerializeField]
	private SpriteText _text = null;
	
	[SerializeField]	
	private string[] _valueTextsFromMinValue = null;
		
	public override void OnDisplayValueChanged(MenuElement element)
	{
		int textIndex = element.ValueHolder.intValue - element.ValueHolder.minValue;
		// An index past the end of the list shows the index and the length as text instead of
		// throwing.
		if(textIndex >= _valueTextsFromMinValue.Length) {
			_text.Text = string.Concat
			(
				"INDEX OUT OF RANGE! (",
				textIndex,
				"/",
				_valueTextsFromMinValue.Length,
				")"
			);
			return;
		}
		
		if(_text.localized) {
			_text.LocalizedTag = _valueTextsFromMinValue[textIndex];
		} else {
			_text.Text = _valueTextsFromMinValue[textIndex];
		}
	}
	
}
