/*
 * Holds per-clip lists of extra events set in the inspector and prepares them at Start. Each
 * event's eventTime is read as whole seconds plus a fractional frame count and turned into seconds
 * with the clip's frame rate; sound events call a method named PlaySound, which this component
 * provides, and events without a target point at this GameObject. GetEventsForClip hands out the
 * prepared array, and FireEvent delivers an event by SendMessage with its string parameter.
 */
using UnityEngine;

public class AnimationEventController : MonoBehaviour {

	[System.Serializable]
	public class AddedAnimationEvent {
		public enum AddedEventType { SoundEffect = 0, FunctionCall = 1}

		// We're using a type instead of 2 booleans, this will ensure that the user can't select more than one flag and break the system
		public AddedEventType eventType;
		public float eventTime;
		public string stringParameter;
		public string functionName;
		public GameObject targetObject;

		public void FireEvent()
		{
			// Events with no target or an empty function name are skipped; a target lacking the
			// method is ignored because of DontRequireReceiver.
			if (targetObject != null && functionName != string.Empty)
			{
				this.targetObject.SendMessage (this.functionName, stringParameter, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	[System.Serializable]
	public class AnimationEventGroup {
		public string clipName;
		public AddedAnimationEvent[] events;
	}

	[SerializeField]
	private Animation subject;

	[SerializeField]
	private AnimationEventGroup[] _eventGroups;

	// Private memeber data
	private Animation _animation;

	void Awake()
	{
		_animation = subject;
	}

	void Start()
	{
		// Do the proper set up for our events
		foreach( var eventGroup in _eventGroups )
		{
			var clip = _animation.GetClip(eventGroup.clipName);
			if( clip == null )
			{
				DebugUtils.LogWarning("Unable to find animation clip named: " + eventGroup.clipName);
				continue;
			}

			foreach( var animationEvent in eventGroup.events )
			{
				// E.g. 1.12 on a 30 fps clip: seconds 1, frames about 12, giving 1 + 12/30 = 1.4
				// seconds.
				var seconds = Mathf.FloorToInt(animationEvent.eventTime);
				var frames = (animationEvent.eventTime - seconds) * 100;

				// The converted value overwrites eventTime, so running this setup twice would
				// convert it again.
				animationEvent.eventTime = seconds + (frames / clip.frameRate);

				if( animationEvent.eventType == AnimationEventController.AddedAnimationEvent.AddedEventType.SoundEffect )
				{
					animationEvent.functionName = "PlaySound";
				}

				if( animationEvent.targetObject == null )
				{
					animationEvent.targetObject = this.gameObject;
				}
			}
		}
	}

	// Public member functions
	public AddedAnimationEvent[] GetEventsForClip(string clipName)
	{
		foreach( var eventGroup in _eventGroups )
		{
			if( eventGroup.clipName == clipName )
			{
				return eventGroup.events;
			}
		}

		// No group with that clip name gives null.
		return null;
	}

	public void PlaySound(string soundEvent)
	{
		if( SoundController.hasInstance )
		{
			SoundController.FireEvent(soundEvent, -1);
		}
	}
}
