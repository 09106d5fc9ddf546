using UnityEngine;

public class LoadingIndicator : MonoBehaviour
{
	float _lastUpdatedTime = 0f;
	[SerializeField] float _rotationSpeed = 30.0f;
	[SerializeField] float _maxUpdateFrequency = 0.1f;
	
	void Update()
	{
		// Only rotate if the renderer is visible && not updated within the update interval
		if (renderer.isVisible && (Time.realtimeSinceStartup - _lastUpdatedTime) > _maxUpdateFrequency)
		{
			transform.Rotate(0, 0, _rotationSpeed);
			_lastUpdatedTime = Time.realtimeSinceStartup;
		}
	}
}
