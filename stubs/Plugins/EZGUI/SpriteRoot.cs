// Stand-in for the EZ GUI plug-in: SpriteRoot, the base of every sprite. Keeps colour, size,
// UVs and visibility; hiding turns the sprite's renderer off, as EZ GUI does. Draws nothing.
using UnityEngine;

public abstract class SpriteRoot : MonoBehaviour
{
	public enum ANCHOR_METHOD
	{
		UPPER_LEFT,
		UPPER_CENTER,
		UPPER_RIGHT,
		MIDDLE_LEFT,
		MIDDLE_CENTER,
		MIDDLE_RIGHT,
		BOTTOM_LEFT,
		BOTTOM_CENTER,
		BOTTOM_RIGHT,
		TEXTURE_OFFSET
	}

	public ANCHOR_METHOD anchor = ANCHOR_METHOD.MIDDLE_CENTER;
	public Color color = Color.white;
	public float width;
	public float height;

	protected bool m_hidden;
	protected Rect m_uvRect = new Rect(0, 0, 1, 1);

	public Color Color
	{
		get { return color; }
		set { SetColor(value); }
	}

	public Rect uvRect
	{
		get { return m_uvRect; }
	}

	public virtual void SetColor(Color c)
	{
		color = c;
	}

	public virtual void Hide(bool tf)
	{
		m_hidden = tf;
		Renderer r = GetComponent<Renderer>();
		if (r != null)
		{
			r.enabled = !tf;
		}
	}

	public bool IsHidden()
	{
		return m_hidden;
	}

	public void SetUVs(Rect uv)
	{
		m_uvRect = uv;
	}

	public void SetSize(float w, float h)
	{
		width = w;
		height = h;
	}
}
