using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Manager class to create non-interactive 2D decals.
/// </summary>
public class DecalManager : SingletonBehaviour<DecalManager> 
{
    [SerializeField] private LayerMask _decalSurfaceMask;

	// List of all of the decals the manager spawned.
	private List<GameObject> _decalList;
	
	[SerializeField] private int _maxDecals = 10;
	[SerializeField] private float _minDecalDistance = 1f;
	[SerializeField] private float _decalHoverDistance = 0.01f;
	
	
	// Use this for initialization
	void Start() 
	{
		// Must exist before any CreateDecal or Reset call, since both use it without a null check.
		_decalList = new List<GameObject>();
	}
	
	//--------------
	// PUBLIC
	//--------------	
	
	/// <summary>
	/// Clears the decal manager of all previously spawned decals.
	/// </summary>
	public void Reset()
	{
		foreach (GameObject decal in _decalList) {
			Destroy(decal);
		}
		_decalList.Clear();
	}
	
	/// <summary>
	/// Creates the decal using the prefab and position/orientation specified.
	/// </summary>
	/// <param name="prefab">
	/// The decal prefab to display.
	/// </param>
	/// <param name="hitInfo">
	/// The RaycastHit that defines the position/normal to use for the decal.
	/// </param>
	/// <returns>
	/// GameObject instance, or null if nothing gets instantiated.
	/// </returns>
	public GameObject CreateDecal(GameObject prefab, RaycastHit hitInfo)
    {
		//if paint quality setting is low, don't paint.
		if (QualitySettings.GetQualityLevel() <= 1) 
		{
			return null;
		}

        // Width and height of this component set the corner probe offsets below, so the prefab
        // must carry one.
        Sprite decalSprite = prefab.GetComponent<Sprite>();

		// The origin sits _decalHoverDistance off the surface, so a probe of twice that length
		// back along the normal reaches the surface with the same margin past it; e.g. 0.01 hover
		// gives a 0.02 probe.
		Vector3 decalOrigin = hitInfo.point + hitInfo.normal * _decalHoverDistance;
		//Check a ray to make sure the decal intersects the terrain in front of it.
		if (!Physics.Raycast(decalOrigin, -hitInfo.normal, out hitInfo, _decalHoverDistance*2.0f, _decalSurfaceMask)) 
		{
            return null;
		}

		//Add some rotation to prevent multiple decals on the same who to look the same using the decal prefab's height/width.
		Quaternion randomRotation = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.forward);
		// LookRotation points the decal's forward axis along the normal, so the random roll about
		// Vector3.forward spins it within the surface plane.
		Quaternion decalRotation = Quaternion.LookRotation(hitInfo.normal) * randomRotation;

        // Check the four corners of the decal.
        for (int x = -1; x <= 1; x += 2)
        {
            for (int y = -1; y <= 1; y += 2)
            {
                // Corners are half the sprite size out along the rotated decal plane; a 2x1 sprite
                // probes at (±1, ±0.5) before rotation.
                Vector3 testPoint = decalOrigin + (decalRotation * new Vector3(x * decalSprite.width * 0.5f, y * decalSprite.height * 0.5f, 0f));
                RaycastHit testHitInfo;
                // Each corner probe reuses the same short length, so a corner over a drop or a gap
                // of more than twice the hover distance rejects the decal.
                if (Physics.Raycast(testPoint, -hitInfo.normal, out testHitInfo, _decalHoverDistance * 2.0f, _decalSurfaceMask))
                {
                    // Test the angle of the normals to make sure the corner points hit the same surface (not a raised part of the terrain, etc.)
                    if (Vector3.Angle(testHitInfo.normal, hitInfo.normal) > 0.1f)
                    {
                        return null;
                    }
                }
                else
                {
                    // If the corner didn't hit, the decal would look weird there, so don't create it.
                    return null;
                }
            }
        }
		
		
        // Placed from the refined hit of the centre probe, not the caller's original hit.
        GameObject decal = Instantiate(prefab, hitInfo.point + hitInfo.normal * _decalHoverDistance, decalRotation) as GameObject;
		//Make it a child of this object to keep the project organized.
		decal.transform.parent = transform;
			
			
        //Remove really close decals or too many decals
		List<GameObject> eliminationList = new List<GameObject>();
		// Compares against the new decal, which is not yet in the list, so it can never eliminate
		// itself.
		foreach (GameObject otherDecals in _decalList)
        {
			if ((otherDecals.transform.position - decal.transform.position).magnitude < _minDecalDistance) 
			{
				eliminationList.Add(otherDecals);
			}
		}
			
		// Removal happens in a second pass because the list cannot change while the first loop
		// walks it.
		foreach (GameObject eliminations in eliminationList) 
		{
			Destroy(eliminations);
			_decalList.Remove(eliminations);
		}
		
		// Remove one if the list is too long.	
		if(_decalList.Count >= _maxDecals)
		{
			GameObject eliminationDecal = null;
			//look through the list for a decal that isn't on the screen anymore and remove it.
			foreach (GameObject otherDecals in _decalList) 
			{
				if(Camera.main == null)
				{
					//break out and delete a decal instead of looking for one not visible.
					eliminationDecal = otherDecals;
					break;
				}
				Vector3 viewPortCam = Camera.main.WorldToViewportPoint(otherDecals.transform.position);
				// Viewport coordinates outside 0..1 mean off screen; depth is not checked, so a
				// decal behind the camera can still count as on screen.
				if(viewPortCam.x < 0f || viewPortCam.x > 1f || viewPortCam.y < 0f || viewPortCam.y > 1f)
				{
					eliminationDecal = otherDecals;
					break;
				}
			}
			//if eliminationDecal is null then this means they are all visible on the camera so just delete the first thing.
			if(eliminationDecal == null)
			{
				// The list is in creation order, so index 0 is the oldest decal.
				eliminationDecal = _decalList[0];
			}
			_decalList.Remove(eliminationDecal);
			Destroy(eliminationDecal);
		}
		
		//add it to the end of the list.
		_decalList.Add(decal);
		
		return decal;
	}
    
    private void OnRestartLevel()
    {
        Reset();
    }
}
