/*
 * Plays a one-shot effect at a random pitch within the configured range and returns a new id
 * mapped to its channel, or -1 when nothing plays.
 */
using UnityEngine;

public class PlaySFXEvent : SFXEvent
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
		if(library != null)
		{
			// When a library is set, the clip is looked up again on every fire, so clips merged in
			// later are picked up.
			clip = library.GetSoundFromLibrary(soundName);
		}
		
		if(clip != null && TastySoundManager.hasInstance)
		{
			float pitch = Random.Range(minMaxPitchRange.x, minMaxPitchRange.y );
			AudioChannel newChannel = TastySoundManager.instance.PlaySoundAt( clip, Vector3.zero, volume, pitch, false);
			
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
