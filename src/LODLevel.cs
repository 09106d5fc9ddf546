/*
 * Defines three detail levels numbered 0 to 2, plus a culled level numbered 3.
 */
using UnityEngine;

public enum LODLevel
{
	LOD0 = 0,
	LOD1 = 1,
	LOD2 = 2,
	
	LODCulled = 3
}
