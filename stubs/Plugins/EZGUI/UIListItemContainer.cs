// Stand-in for the EZ GUI plug-in: UIListItemContainer, a scroll list item that holds other
// controls. Its text is the first SpriteText under it; input reaching the item goes to its input
// delegates.
using UnityEngine;

public class UIListItemContainer : MonoBehaviour, IUIListObject
{
	[SerializeField]
	protected SpriteText spriteText;
	[SerializeField]
	protected bool m_controlIsEnabled = true;

	protected EZInputDelegate inputDelegate;
	protected EZValueChangedDelegate changeDelegate;

	public SpriteText TextObj
	{
		get
		{
			if (spriteText == null)
			{
				spriteText = GetComponentInChildren<SpriteText>();
			}
			return spriteText;
		}
	}

	public string Text
	{
		get { return TextObj == null ? string.Empty : TextObj.Text; }
		set
		{
			if (TextObj != null)
			{
				TextObj.Text = value;
			}
		}
	}

	public bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public void OnInput(ref POINTER_INFO ptr)
	{
		if (!m_controlIsEnabled)
		{
			return;
		}
		ptr.targetObj = this;
		if (inputDelegate != null)
		{
			inputDelegate(ref ptr);
		}
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && changeDelegate != null)
		{
			changeDelegate(this);
		}
	}

	public void AddInputDelegate(EZInputDelegate del)
	{
		inputDelegate += del;
	}

	public void RemoveInputDelegate(EZInputDelegate del)
	{
		inputDelegate -= del;
	}

	public void AddValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate += del;
	}

	public void RemoveValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate -= del;
	}
}
