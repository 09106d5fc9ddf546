/*
 * Adds a pitch range, read from XML, to sound events; the playing events draw a random pitch from
 * it.
 */
using UnityEngine;
using System.Xml;

public class SFXEvent : SoundEvent
{
	#region public properties
	public Vector2 minMaxPitchRange = new Vector2(1.0f, 1.0f);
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
			// A single pitch sets both ends, so Random.Range returns exactly that value.
			// pitchRange needs two numbers and is ignored otherwise, and whichever attribute comes
			// later wins.
			case "pitch" : minMaxPitchRange.y = minMaxPitchRange.x = System.Convert.ToSingle(attr.Value); break;
			case "pitchRange" : 
			
				float[] floats = GetFloatValues(attr.Value);
				if( floats.Length == 2 )
				{
					minMaxPitchRange.x = floats[0];
					minMaxPitchRange.y = floats[1];
				}
			
			break;
		}
	}
	#endregion
}
