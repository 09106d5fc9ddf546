/*
 * Sets the HUD face texture by health bracket, or shows a helmet in place of the face when both
 * the session and the caller flag mutant mode.
 */
using UnityEngine;

public class HUDFace: MonoBehaviour
{
	[System.Serializable]
	public class FaceState
	{
		public int minHealth;
		public Texture2D displayTexture;
	}
	[SerializeField] FaceState[] _faceStates;
	
	[SerializeField] MeshRenderer _faceMesh;
	[SerializeField] MeshRenderer _helmetMesh;

	FaceState _currentFaceState;
	float _lastHealth;
	
	void Start()
	{
		_lastHealth = -1.0f;	
		_currentFaceState = null;
	}
	
	/// <summary>
	/// The first entry is always taken as the candidate. A later entry replaces it only if its
	/// minHealth is at most health and above the candidate's. With thresholds [0, 25, 50, 75] and
	/// health 60, the result is 50. An empty array gives null.
	/// </summary>
	FaceState ChooseFaceState(float health)
	{
		FaceState newState = null;
		foreach(FaceState state in _faceStates)
		{
			if(newState == null || 
			   (health >= state.minHealth && state.minHealth > newState.minHealth))
			{	
				newState = state;				
			}
		}		
		
		return newState;	
	}
	
	public  void UpdateHealth(float health, bool isMutant)
	{
		if(GameSession.isMutant && isMutant)
        {
            if(_helmetMesh != null)
                _helmetMesh.enabled = true;

            if(_faceMesh != null)
                _faceMesh.enabled = false;
        }
        else
        {
            if(_helmetMesh != null)
                _helmetMesh.enabled = false;

            if(_faceMesh != null)
                _faceMesh.enabled = true;

		    if (health != _lastHealth)
		    {
			    _lastHealth = health;
			
			    var state = ChooseFaceState(health);
			    if (state != _currentFaceState)
			    {
				    _currentFaceState = state;
                    if(_faceMesh != null)
				        _faceMesh.material.mainTexture = _currentFaceState.displayTexture;
			    }
		    }
        }
	}	
}
