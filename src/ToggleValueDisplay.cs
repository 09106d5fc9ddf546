/*
 * Shows the on sprite when the element's boolean is true and the off sprite when it is false. Both
 * start hidden until the first value change, and any unassigned sprite is skipped.
 */
using UnityEngine;

public class ToggleValueDisplay : MenuElementValueDisplay {
	
	[SerializeField] private SpriteBase onSprite	= null;
	[SerializeField] private SpriteBase offSprite	= null;
	
	private void Start()
	{
		if(onSprite != null)
			onSprite.Hide(true);
		
		if(offSprite != null)
			offSprite.Hide(true);
	}
	
	public override void OnDisplayValueChanged(MenuElement element) {
		if(onSprite != null)
			onSprite.Hide(!(element.booleanValue));
		
		if(offSprite != null)
			offSprite.Hide(element.booleanValue);
	}
}
