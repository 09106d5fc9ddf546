/*
 * Draws a tick box from a frame sprite and an inner mark. Selecting it only shows or hides the
 * inner sprite's renderer, while the alpha fades both sprites together.
 */
using UnityEngine;

public class PackedSpriteTickBox : MonoBehaviour
{
	[SerializeField]
	PackedSprite frame;
	[SerializeField]
	PackedSprite inner;
	
	public void SetSelected(bool selected)
	{
		inner.renderer.enabled = selected;
	}
	
	public void SetAlpha(float alpha)
	{
		Color frameColor = frame.color;
		frameColor.a = alpha;
		frame.SetColor(frameColor);
		
		Color innerColor = inner.color;
		innerColor.a = alpha;
		inner.SetColor(innerColor);
	}
}
