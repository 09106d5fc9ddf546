// Stand-in for the EZ GUI plug-in: UITextField, a text entry. Keyboard input arrives through
// SetInputText (the UI manager's part, which a host or a test does): it passes the validation
// delegates, becomes the text and calls the value changed delegates; Commit calls the commit
// delegates.
using UnityEngine;

public class UITextField : AutoSpriteControlBase, IKeyFocusable
{
	public delegate string ValidationDelegate(UITextField field, string text, ref int insertionPoint);

	public SpriteText spriteText;

	[SerializeField]
	protected string text = string.Empty;

	protected ValidationDelegate validationDelegate;
	protected EZKeyboardCommitDelegate commitDelegate;

	public string Text
	{
		get { return text; }
		set
		{
			text = value ?? string.Empty;
			if (spriteText == null)
			{
				spriteText = GetComponentInChildren<SpriteText>();
			}
			if (spriteText != null)
			{
				spriteText.Text = text;
			}
		}
	}

	public string Content
	{
		get { return text; }
	}

	public string SetInputText(string inputText, ref int insertPt)
	{
		if (!m_controlIsEnabled)
		{
			return text;
		}
		if (validationDelegate != null)
		{
			foreach (ValidationDelegate del in validationDelegate.GetInvocationList())
			{
				inputText = del(this, inputText, ref insertPt);
			}
		}
		Text = inputText;
		FireValueChanged();
		return text;
	}

	public void Commit()
	{
		if (commitDelegate != null)
		{
			commitDelegate(this);
		}
	}

	public void AddValidationDelegate(ValidationDelegate del)
	{
		validationDelegate += del;
	}

	public void RemoveValidationDelegate(ValidationDelegate del)
	{
		validationDelegate -= del;
	}

	public void AddCommitDelegate(EZKeyboardCommitDelegate del)
	{
		commitDelegate += del;
	}

	public void RemoveCommitDelegate(EZKeyboardCommitDelegate del)
	{
		commitDelegate -= del;
	}
}
