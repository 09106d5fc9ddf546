/*
 * Draws a two-point world-space line whose start and end colours fade to transparent over
 * _startingTimeToLive seconds, then destroys itself through ObjectTracker.
 */
using UnityEngine;

public class Tracer : MonoBehaviour
{
	[SerializeField] private float _startingTimeToLive = 0.2f;
	[SerializeField] private Color _startColor = Color.white;
	[SerializeField] private Color _endColor = Color.white;
	private LineRenderer _lineRenderer;
	
	private float _timeToLive;
	
	private void Awake()
	{
		_lineRenderer = GetComponent<LineRenderer>();
		_timeToLive = _startingTimeToLive;
	}
	
	private void OnRestartLevel()
	{
		_timeToLive = _startingTimeToLive;
	}
	
	public void Init(Vector3 start, Vector3 end)
	{
		_lineRenderer.useWorldSpace = true;
		_lineRenderer.SetVertexCount(2);
		_lineRenderer.SetPosition(0, start);
		_lineRenderer.SetPosition(1, end);
	}

	void Update ()
	{
		_timeToLive -= Time.deltaTime;
		
		// Alpha scales with remaining life. For example, with a 0.2 s lifetime and 0.05 s gone,
		// both ends keep 75% of their alpha.
		float proportionElapsed = Mathf.Clamp01(_timeToLive / _startingTimeToLive);
		Color startCol = _startColor;
		startCol.a *= proportionElapsed;
		Color endCol = _endColor;
		endCol.a *= proportionElapsed;
		
		_lineRenderer.SetColors(startCol, endCol);
		if (_timeToLive <= 0)
		{
			ObjectTracker.TrackedDestroy(gameObject);
		}
	}
}
