// Stand-in for the EZ GUI plug-in: IUIObject, what every control offers.
using UnityEngine;

public interface IUIObject
{
	GameObject gameObject { get; }
	bool controlIsEnabled { get; set; }
	void OnInput(ref POINTER_INFO ptr);
	void AddInputDelegate(EZInputDelegate del);
	void RemoveInputDelegate(EZInputDelegate del);
	void AddValueChangedDelegate(EZValueChangedDelegate del);
	void RemoveValueChangedDelegate(EZValueChangedDelegate del);
}
