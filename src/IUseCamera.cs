/*
 * Lets a component take a render camera, either passed in or through a parameterless SetCamera.
 */
using UnityEngine;

public interface IUseCamera
{
	void SetCamera();
	void SetCamera( Camera c );
	Camera RenderCamera { get; set; }
}
