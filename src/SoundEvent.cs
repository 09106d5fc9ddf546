using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

/// <summary>
/// One named sound event from SoundEvents.xml. Subclasses read their own attributes and decide what
/// firing does. Channels of started sounds are kept by id in a table shared by all events, so a
/// later stop or fade event finds the channel that a start event made.
/// </summary>
public class SoundEvent
{
	#region public properties
	public string name;
	public string soundName;
	public AudioClip clip;
	public SoundLibrary library;
	public float volume = 1.0f;
	#endregion
	
	#region public functions
	/// <summary>
	/// Reads every attribute of the element in document order, so a later attribute overrides an
	/// earlier one.
	/// </summary>
	public void Deserialize(XmlNode node)
	{
		foreach(XmlAttribute attr in node.Attributes)
		{
			DeserializeAttribute(attr);
		}
	}
	
	/// <summary>
	/// Returns the new id of a started sound, or -1 when nothing was started.
	/// </summary>
	public virtual int FireEvent(int id)
	{
		DebugUtils.LogWarning("Sound event has no action: " + name);
		return -1;
	}
	
	/// <summary>
	/// Null when no channel is stored under the id.
	/// </summary>
	public static AudioChannel GetAudioChannel(int id)
	{
		AudioChannel channel;
		_channelRefs.TryGetValue(id, out channel);
		return channel;
	}
	
	/// <summary>
	/// Drops the ids whose channel the sound manager has released (a finished or stopped sound),
	/// so the table only holds sounds that still play.
	/// </summary>
	public static void CleanUpChannels()
	{
		List<int> finished = null;
		
		foreach(KeyValuePair<int, AudioChannel> pair in _channelRefs)
		{
			if(pair.Value == null || pair.Value.m_source == null)
			{
				if(finished == null)
				{
					finished = new List<int>();
				}
				finished.Add(pair.Key);
			}
		}
		
		if(finished != null)
		{
			foreach(int id in finished)
			{
				_channelRefs.Remove(id);
			}
		}
	}
	#endregion
	
	#region protected functions
	/// <summary>
	/// "name" is the event's name, "sound" the name of its sound in the library, "volume" its
	/// volume before the global sound or music level.
	/// </summary>
	protected virtual void DeserializeAttribute(XmlAttribute attr)
	{
		switch(attr.Name)
		{
			case "name" : name = attr.Value; break;
			case "sound" : soundName = attr.Value; break;
			case "volume" : volume = System.Convert.ToSingle(attr.Value, CultureInfo.InvariantCulture); break;
		}
	}
	
	/// <summary>
	/// Values separated by commas or spaces, e.g. "0.9, 1.1" gives two floats.
	/// </summary>
	protected float[] GetFloatValues(string value)
	{
		string[] parts = value.Split(new char[] { ',', ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
		float[] floats = new float[parts.Length];
		
		for(int i = 0; i < parts.Length; i++)
		{
			floats[i] = System.Convert.ToSingle(parts[i], CultureInfo.InvariantCulture);
		}
		
		return floats;
	}
	
	/// <summary>
	/// Ids start at 1 and are never reused while the program runs.
	/// </summary>
	protected static int GetSoundID()
	{
		_soundIDCounter++;
		return _soundIDCounter;
	}
	#endregion
	
	#region Private variable declarations
	protected static Dictionary<int, AudioChannel> _channelRefs = new Dictionary<int, AudioChannel>();
	
	private static int _soundIDCounter = 0;
	#endregion
}
