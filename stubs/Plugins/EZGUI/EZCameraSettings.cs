// Stand-in for the EZ GUI plug-in: EZCameraSettings, a camera the UI manager casts input rays from.
using UnityEngine;

public class EZCameraSettings
{
	public Camera camera;
	public int mask = -1;
	public float rayDepth = float.PositiveInfinity;
}
