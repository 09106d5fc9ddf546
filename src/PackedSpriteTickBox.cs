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
	
	/// <summary>
	/// Alpha replaces only the alpha of each sprite's current color; the RGB is kept.
	/// </summary>
	public void SetAlpha(float alpha)
	{
		Color color1 = frame.color;
		color1.a = alpha;
		frame.SetColor(color1);
		
		Color color2 = inner.color;
		color2.a = alpha;
		inner.SetColor(color2);
	}
}
