/*
 * Plays the event's clip as music, fading from the start to the end volume over fadeTime, and
 * stores the channel under a new id for stop and fade events. Returns -1 when there is no clip or
 * no sound manager.
 */
using UnityEngine;

public class StartMusicEvent : MusicEvent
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
			AudioChannel newChannel = TastySoundManager.instance.PlayMusic( clip, startEndVolume.x, startEndVolume.y, fadeTime, loop );
			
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
