/*
 * Tints this object's material white on press and grey on release; the Render handlers forward to
 * these.
 */
using UnityEngine;

public class DefaultButtonHighlight : MonoBehaviour
{
	void OnButtonPressed()
	{
		renderer.material.color = Color.white;
	}

	void OnButtonReleased()
	{
		renderer.material.color = Color.grey;
	}
	
	void RenderButtonPressed()
	{
		OnButtonPressed();
	}
	
	void RenderButtonReleased()
	{
		OnButtonReleased();
	}
}
