using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(LightProbeGroup))]
public class GenerateLightProbes : MonoBehaviour {
	[SerializeField]
	private float _gridSize = 1f;
	
	[SerializeField]
	private float _minSpacing = 0.5f;
	
	[SerializeField]
	private int _width = 20;
	
	[SerializeField]
	private int _length = 20;
	
	[SerializeField]
	private int _height = 2;
	
	
	/// <summary>
	/// The probe is kept only if a sphere hits a wall and a cast back from the hit finds nothing on
	/// the way, so the path to the wall is open.
	/// </summary>
	private bool RayHitsWall(Vector3 position, Vector3 direction)
	{
		// Do a sphere cast to make sure no ray can pass between the walls
		RaycastHit rayCastHit;
		int mask = LayerPresets.WorldMask;
		
		// Raycast out from our sphere cast -- if it hits a wall we keep the probe
		if(Physics.SphereCast(position, 0.1f, direction, out rayCastHit, Mathf.Infinity, mask) &&
				!Physics.SphereCast(rayCastHit.point, 0.1f, -direction, out rayCastHit, rayCastHit.distance, mask))
			return true;
			
		return false;
	}
	
	/// <summary>
	/// Covers a grid from this transform's world origin, not from the object's position: with grid
	/// size 1 and a 20 by 2 by 20 grid the centres run from 0.5 to 19.5.
	/// </summary>
	public void Generate()
	{
		// We only care about collisions with the world
		int mask = LayerPresets.WorldMask;
		
		// Get the LightProbeGroup that is attached to this level
		LightProbeGroup probeGroup = GetComponent<LightProbeGroup>();
		
		// A list of our probe positions that we add to then transferr to an array at the end
		List<Vector3> probePositions = new List<Vector3>();
		
		// Iterate through each voxel (we place a probe in each)
		for(int x=0;x<_width;x++) {
			for(int y=0;y<_height;y++) {
				for(int z=0;z<_length;z++) {
					// Calculate the voxel position, and offset by half a grid size so the voxel is at the centre
					Vector3 checkPosition = new Vector3(x*_gridSize + _gridSize*0.5f, y*_gridSize + _gridSize*0.5f, z*_gridSize + _gridSize*0.5f);

					// Do the checks and only add to our probes if this voxel is a valid position
					// Do a tiny (extremely small) sphere check first to make sure it's possible to put a light probe down here
					// then we do one with our min spacing to make sure it's not too close to a wall
					// Finally we do a bunch of raycasts to create a bounding box, to determine whether there is actually a wall in all directions
					if(!Physics.CheckSphere(checkPosition, _minSpacing*0.01f, mask) &&
					   		!Physics.CheckSphere(checkPosition, _minSpacing*2f, mask) &&
							RayHitsWall(checkPosition, Vector3.left) &&
							RayHitsWall(checkPosition, Vector3.right) &&
							RayHitsWall(checkPosition, Vector3.up) &&
							RayHitsWall(checkPosition, Vector3.down) &&
							RayHitsWall(checkPosition, Vector3.forward) &&
							RayHitsWall(checkPosition, Vector3.back))
					{
						// This position passed all tests so add it to our list of probe positions
						probePositions.Add(checkPosition);
					}
				}
			}
		}
		
		// Do our optimise pass -- this is optional, but will get rid of any probes that don't really add anything
		Optimise(probePositions);
		
		// Transfer our list to an array and set the LightProbeGroup probe positions array
		probeGroup.probePositions = probePositions.ToArray();
	}
	
	/// <summary>
	/// Each probe's neighbours are counted against the list as it is now, so what is removed
	/// depends on the order.
	/// </summary>
	private void Optimise(List<Vector3> probePositions)
	{
		// We remove probe positions if they are too close to another probe
		// This is because they are redundant and don't add anything to the scene, plus
		// if there is more than 4 point intersecting they get ignored
		int i = 0;
		while(i<probePositions.Count)
		{
			bool removed = false;
			
			// Count the number of probes nearby
			int numberNearby = 0;
			foreach(Vector3 checkPosition in probePositions)
			{
				// Duplicate positions do not count as neighbours of each other.
				if(checkPosition != probePositions[i] &&
				   Vector3.Distance(probePositions[i], checkPosition) < _gridSize*1.1f)
					numberNearby++;
			}
			
			// If there are too many then we remove this one and continue on
			removed = numberNearby>=4;
			
			if(removed)
				probePositions.RemoveAt(i);
			else
				i++;
		}
	}
}
