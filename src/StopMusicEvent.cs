/*
 * Fades out the music channel started under a given id and forgets it. The id is removed from
 * _channelRefs before fading, so a second stop with the same id only logs a warning. The target
 * volume comes from the targetVolume attribute and is 0 when absent. It always returns -1.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class StopMusicEvent : MusicEvent
{
	#region public properties
	#endregion
	
	#region public functions
	#endregion
	
	#region protected functions
	#endregion
	
	#region SoundEvent functions
	protected override void DeserializeAttribute(XmlAttribute attr)
	{
		base.DeserializeAttribute(attr);	
		
		switch(attr.Name)
		{
			case "targetVolume" : targetVolume = System.Convert.ToSingle(attr.Value); break;
		}
	}
	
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
				TastySoundManager.instance.FadeMusic( channel, targetVolume, fadeTime, false );
			}
			else
			{
				DebugUtils.LogWarning("Trying to stop music that hasn't been stored: " + name);	
			}
		}

		return -1;
	}
	#endregion
	
	#region Private variable declarations
	private float targetVolume;
	#endregion
}
