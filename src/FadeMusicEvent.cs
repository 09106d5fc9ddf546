/*
 * Fades a playing music channel, found by the id a StartMusic event returned, to targetVolume over
 * fadeTime. Unlike StopMusicEvent, it leaves the id registered, so the same channel can be faded
 * again later. It always returns -1, and an unknown id only logs a warning.
 */
using UnityEngine;
using System.Xml;

public class FadeMusicEvent : MusicEvent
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
			}
			
			if(channel != null)
			{
				TastySoundManager.instance.FadeMusic( channel, targetVolume, fadeTime, true );
			}
			else
			{
				DebugUtils.LogWarning("Trying to fade music that hasn't been stored: " + name);	
			}
		}
		
		return -1;
	}
	#endregion
	
	#region Private variable declarations
	private float targetVolume;
	#endregion
}
