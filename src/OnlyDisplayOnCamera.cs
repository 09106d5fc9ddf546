/*
 * Hides the object from every camera but targetCamera by zeroing its scale before each render.
 */
using UnityEngine;

public class OnlyDisplayOnCamera : MonoBehaviour 
{
	public Camera targetCamera;
			
	void OnWillRenderObject()
	{
		if (Camera.current == targetCamera)
		{
			transform.localScale = Vector3.one;
		}
		else
		{
			transform.localScale = Vector3.zero;	
		}

	}
}
