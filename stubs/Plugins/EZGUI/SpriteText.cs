// Stand-in for the EZ GUI plug-in: SpriteText, a line of bitmap-font text. Keeps the text, its
// colour, size, spacing, alignment and visibility (hiding turns its renderer off); draws nothing.
// A localized text holds a string tag and shows the string the game's Language has for it.
using UnityEngine;

public class SpriteText : MonoBehaviour
{
	public enum Alignment_Type
	{
		Left,
		Center,
		Right
	}

	public enum Anchor_Pos
	{
		Upper_Left,
		Upper_Center,
		Upper_Right,
		Middle_Left,
		Middle_Center,
		Middle_Right,
		Lower_Left,
		Lower_Center,
		Lower_Right
	}

	[SerializeField]
	protected string text = string.Empty;

	public bool localized;
	public Color color = Color.white;
	public float characterSize = 1f;
	public float characterSpacing = 1f;
	public float lineSpacing = 1.1f;
	public float maxWidth;
	public Alignment_Type alignment = Alignment_Type.Left;
	public Anchor_Pos anchor = Anchor_Pos.Upper_Left;

	protected string m_localizedTag;
	protected bool m_hidden;

	public string Text
	{
		get { return text; }
		set { text = value ?? string.Empty; }
	}

	/// <summary>
	/// The string tag of a localized text; setting it shows the string for the tag.
	/// </summary>
	public string LocalizedTag
	{
		get { return m_localizedTag; }
		set
		{
			m_localizedTag = value;
			Text = Localize(value);
		}
	}

	public Color Color
	{
		get { return color; }
		set { SetColor(value); }
	}

	/// <summary>
	/// A localized text placed in a scene holds its tag as its text until it starts.
	/// </summary>
	protected virtual void Start()
	{
		if (localized && m_localizedTag == null)
		{
			LocalizedTag = text;
		}
	}

	static string Localize(string tag)
	{
		return tag;
	}

	public void SetAlignment(Alignment_Type a)
	{
		alignment = a;
	}

	public void SetColor(Color c)
	{
		color = c;
	}

	public void Hide(bool tf)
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
}
