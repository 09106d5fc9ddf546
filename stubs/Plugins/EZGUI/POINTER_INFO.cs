// Stand-in for the EZ GUI plug-in: POINTER_INFO, the pointer event a control receives.
using UnityEngine;

public struct POINTER_INFO
{
	public enum INPUT_EVENT
	{
		NO_CHANGE,
		PRESS,
		RELEASE,
		TAP,
		MOVE,
		MOVE_OFF,
		RELEASE_OFF,
		DRAG
	}

	public INPUT_EVENT evt;
	public bool active;
	public Vector3 devicePos;
	public Vector3 origPos;
	public RaycastHit hitInfo;
	public IUIObject targetObj;
}
