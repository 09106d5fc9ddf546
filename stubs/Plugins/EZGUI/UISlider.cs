// Stand-in for the EZ GUI plug-in: UISlider, a value from 0 to 1. Setting Value from code moves
// the knob and calls no delegate; a drag by the user (Slide) calls the input delegates, then the
// value changed delegates.
using UnityEngine;

public class UISlider : AutoSpriteControlBase
{
	[SerializeField]
	protected float defaultValue;

	protected float m_value;
	private bool m_valueSet;

	public float Value
	{
		get { return m_valueSet ? m_value : defaultValue; }
		set
		{
			m_value = Mathf.Clamp01(value);
			m_valueSet = true;
		}
	}

	/// <summary>
	/// Host-facing: the user drags the knob to value and lets go.
	/// </summary>
	public void Slide(float value)
	{
		if (!m_controlIsEnabled)
		{
			return;
		}
		Value = value;
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.active = true;
		ptr.evt = POINTER_INFO.INPUT_EVENT.DRAG;
		OnInput(ref ptr);
		FireValueChanged();
		ptr.active = false;
		ptr.evt = POINTER_INFO.INPUT_EVENT.RELEASE;
		OnInput(ref ptr);
	}
}
