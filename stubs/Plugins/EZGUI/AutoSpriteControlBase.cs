// Stand-in for the EZ GUI plug-in: AutoSpriteControlBase, the base of the sprite controls.
// OnInput is where the UI manager hands a control its pointer events; a host or a test calls it
// (or Tap) to do the UI manager's part. A disabled control ignores input.
using UnityEngine;

public abstract class AutoSpriteControlBase : AutoSpriteBase, IUIObject
{
	[SerializeField]
	protected bool m_controlIsEnabled = true;

	protected EZInputDelegate inputDelegate;
	protected EZValueChangedDelegate changeDelegate;

	public virtual bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public virtual void OnInput(ref POINTER_INFO ptr)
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
	}

	/// <summary>
	/// Host-facing: a finger pressed and lifted on the control, as the UI manager reports it.
	/// </summary>
	public void Tap()
	{
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.active = true;
		ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
		OnInput(ref ptr);
		ptr.active = false;
		ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
		OnInput(ref ptr);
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

	public void SetValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate = del;
	}

	protected void FireValueChanged()
	{
		if (changeDelegate != null)
		{
			changeDelegate(this);
		}
	}
}
