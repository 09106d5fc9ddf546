/*
 * Starts a looping sound at a pitch drawn from the event's range and registers its channel under a
 * fresh id, which must be passed to a StopSoundLoop event to end it. Returns -1 when there is no
 * clip or no sound manager.
 */
using UnityEngine;

public class StartSFXLoopEvent : SFXEvent
{
	#region public properties
	#endregion
	
	#region public functions
	#endregion
	
	#region protected functions
	#endregion
	
	#region SoundEvent functions
	public override int FireEvent(int id)
	{
		if(clip != null && TastySoundManager.hasInstance)
		{
			float pitch = Random.Range(minMaxPitchRange.x, minMaxPitchRange.y );
			AudioChannel newChannel = TastySoundManager.instance.PlaySoundAt( clip, Vector3.zero, volume,pitch, true);
			
			id = GetSoundID();
			_channelRefs.Add(id, newChannel);
			return id;
		}
		else
		{
			DebugUtils.LogWarning("Warning: Couldn't find sound - " + soundName );	
		}

		return -1;
	}
	#endregion
}
