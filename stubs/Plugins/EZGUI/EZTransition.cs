// Stand-in for the EZ GUI plug-in: EZTransition, an animated change of a panel (move, scale,
// fade). Nothing animates here: a transition that starts ends at once and calls its end delegates.
using UnityEngine;

public class EZTransition
{
	public delegate void OnTransitionEndDelegate(EZTransition transition);

	/// <summary>
	/// One animation step of a transition; a panel's default transitions hold two (a scale and a
	/// fade), as a scene's panels do.
	/// </summary>
	public class AnimParams
	{
		public float duration = 0.5f;
		public Vector3 vec2;
	}

	public string name;
	public AnimParams[] animParams = new AnimParams[] { new AnimParams(), new AnimParams() };

	protected bool running;
	protected OnTransitionEndDelegate onEndDelegates;

	public EZTransition(string name)
	{
		this.name = name;
	}

	public bool IsRunning()
	{
		return running;
	}

	public void Start()
	{
		running = true;
		End();
	}

	/// <summary>
	/// Ends the transition if it is running and calls its end delegates.
	/// </summary>
	public void End()
	{
		if (!running)
		{
			return;
		}
		running = false;
		if (onEndDelegates != null)
		{
			onEndDelegates(this);
		}
	}

	public void AddTransitionEndDelegate(OnTransitionEndDelegate del)
	{
		onEndDelegates += del;
	}

	public void RemoveTransitionEndDelegate(OnTransitionEndDelegate del)
	{
		onEndDelegates -= del;
	}
}
