// Stand-in for the EZ GUI plug-in: UIButton. When the event named by whenToInvoke arrives (a tap
// by default) it calls methodToInvoke on scriptWithMethodToInvoke, then its value changed delegates.
using System.Reflection;
using UnityEngine;

public class UIButton : AutoSpriteControlBase
{
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = string.Empty;
	public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
	public SpriteText spriteText;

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

	public override void OnInput(ref POINTER_INFO ptr)
	{
		if (!m_controlIsEnabled)
		{
			return;
		}
		base.OnInput(ref ptr);
		if (ptr.evt != whenToInvoke)
		{
			return;
		}
		if (scriptWithMethodToInvoke != null && !string.IsNullOrEmpty(methodToInvoke))
		{
			MethodInfo method = scriptWithMethodToInvoke.GetType().GetMethod(methodToInvoke,
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
			if (method == null)
			{
				Debug.LogError("UIButton " + name + ": no method " + methodToInvoke + " on " + scriptWithMethodToInvoke.GetType());
			}
			else
			{
				method.Invoke(scriptWithMethodToInvoke, null);
			}
		}
		FireValueChanged();
	}
}
