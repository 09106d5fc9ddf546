/*
 * Stops the looping effect registered under the given id and drops that id from the shared channel
 * map, so a repeated stop only logs a warning. It always returns -1.
 */
using UnityEngine;

public class StopSFXLoopEvent : SoundEvent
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
		if(TastySoundManager.hasInstance)
		{
			AudioChannel channel = null;
			if(_channelRefs.ContainsKey(id))
			{
				channel = _channelRefs[id];	
				_channelRefs.Remove(id);
			}
			
			if(channel != null)
			{
				TastySoundManager.instance.StopChannel(channel);
			}
			else
			{
				DebugUtils.LogWarning("Trying to stop a SFX loop that hasn't been stored: " + name);	
			}
		}

		return -1;
	}
	#endregion
}
