/*
 * Shared base for music events, adding fade time, start and end volumes, and looping, each read
 * from an XML attribute.
 */
using UnityEngine;
using System.Xml;

public abstract class MusicEvent : SoundEvent
{
	#region public properties
	public float fadeTime = 1.0f;
	public Vector2 startEndVolume = new Vector2(0.0f, 1.0f);
	public bool loop = true;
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
			case "fadeTime" : fadeTime = System.Convert.ToSingle(attr.Value); break;
			case "startEndVolume" : 
			
				// Applied only when exactly two numbers come back; otherwise the default of 0 to 1
				// stays.
				float[] floats = GetFloatValues(attr.Value);
				if( floats.Length == 2 )
				{
					startEndVolume.x = floats[0];
					startEndVolume.y = floats[1];
				}
			
			break;
			case "loop" : loop = System.Convert.ToBoolean(attr.Value); break;
		}
	}
	#endregion
}
