using UnityEngine;

namespace Framework
{
	/// <summary>
	/// base class for stepped behaviours
	/// </summary>
	public abstract class SteppedBehaviour : MonoBehaviour
	{
		[SerializeField]
		float _defaultStepFrequency = 1f;
		
		/// <summary>
		/// sets gets the default frequency the SteppedUpdate will be executed. If set to 1 it will be executed every frame.
		/// </summary>
		public virtual float stepFrequency
		{
			get { return _defaultStepFrequency; }
			set
			{
				_defaultStepFrequency = value;
				
				// re-register with the new value if already registered
				if( enabled && SteppedUpdateManager.hasInstance )
				{
					// Removing first takes the function out of its old frequency bucket before it
					// joins the bucket for the new value.
					SteppedUpdateManager.instance.UnregisterSteppedUpdate( GetType(), SteppedUpdate );
					SteppedUpdateManager.instance.RegisterSteppedUpdate( GetType(), SteppedUpdate, stepFrequency );
				}
			}
		}
		
		/// <summary>
		/// timeDelta is the time gathered since this function last ran, which can span several
		/// frames.
		/// </summary>
		protected abstract void SteppedUpdate( float timeDelta );
		
		
		void OnEnable()
		{
			// Nothing registers if no manager exists yet, so the behaviour is only stepped after
			// it is enabled again once a manager exists.
			if( SteppedUpdateManager.hasInstance )
				SteppedUpdateManager.instance.RegisterSteppedUpdate( GetType(), SteppedUpdate, stepFrequency );
		}
		
		
		void OnDisable()
		{
			if( SteppedUpdateManager.hasInstance )
				SteppedUpdateManager.instance.UnregisterSteppedUpdate( GetType(), SteppedUpdate );
		}

	}
}
