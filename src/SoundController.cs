/*
 * Keeps the named sound events built from the SoundEvents XML resource. Awake merges any assigned
 * library collection into one SoundLibrary, then turns each root child node into the matching
 * event type, keyed by its name. Callers fire events by name through the static FireEvent and pass
 * the returned id to later stop or fade events. Update lets SoundEvent clean up its channels each
 * frame.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class SoundController : SingletonBehaviour<SoundController> 
{
	#region public properties
	public SoundLibrary library
	{
		get { return _library; }
		set { _library = value; }
	}
	#endregion
	
	#region public functions
	#endregion
	
	#region protected functions
	private static int GetSoundID()
	{
		// Pre-increments, so ids start at 1.
		_soundIDCounter++;
		return _soundIDCounter;
	}
	#endregion
	
	#region SingletonBehaviour functions
	public override void Awake() 
	{
		base.Awake();
		
		if(_libraryCollection != null)
		{
			if(_library == null)
			{
				// The GameObject constructor adds the SoundLibrary component, which GetComponent
				// then fetches; parenting keeps it under this controller.
				GameObject go = new GameObject("Merged sound library", new System.Type[] {typeof(SoundLibrary)});
				go.transform.parent = transform;
				
				_library = go.GetComponent<SoundLibrary>();
			}
			
			_library.MergeLibraries(_libraryCollection);	
		}
		
		DeserializeSoundEvents("SoundEvents");
	}
	
	public void AddLibraries(params SoundLibrary[] libraries)
	{
		_library.MergeLibraries(libraries);
		// Re-parses the XML so events can resolve clips from the newly merged libraries.
		DeserializeSoundEvents("SoundEvents");
	}
	
	public void RemoveLibrary( SoundLibrary library )
	{
		_library.RemoveLibrary(library);
	}
	#endregion
	
	#region MonoBehavior functions
	#endregion
	
	#region private functions
	private void DeserializeSoundEvents(string filename)
	{
		// load XML file from the Resources directory
		TextAsset data = Resources.Load(filename, typeof(TextAsset)) as TextAsset;
		
		if(data == null)
		{
			DebugUtils.LogError("Unable to find " + filename + ".xml in the Resources folder");
			return;	
		}
		
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(data.text);
		
		// traverse sound events and create sound event data for each node
		foreach(XmlNode node in doc.LastChild.ChildNodes) 
		{
			SoundEvent soundEvent = null;
			
			// Node names not listed here produce no event and are skipped.
			switch(node.Name)
			{
				case "PlaySound":
					soundEvent = new PlaySFXEvent();
				break;
				case "StartSoundLoop":
					soundEvent = new StartSFXLoopEvent();
				break;
				case "StopSoundLoop":
					soundEvent = new StopSFXLoopEvent();
				break;
				case "StartMusic":
					soundEvent = new StartMusicEvent();
				break;
				case "StopMusic":
					soundEvent = new StopMusicEvent();
				break;
				case "FadeMusic":
					soundEvent = new FadeMusicEvent();
				break;
			}
			
			if(soundEvent != null)
			{
				soundEvent.Deserialize(node);
				
				// A repeated name keeps the first event object and refreshes only its clip and
				// library, so the newer node's other attributes are dropped.
				if( _eventsDict.ContainsKey( soundEvent.name ) )
				{
					_eventsDict[soundEvent.name].clip = _library.GetSoundFromLibrary(soundEvent.soundName);
					_eventsDict[soundEvent.name].library = _library;
					
				} else {
					
					soundEvent.clip = _library.GetSoundFromLibrary(soundEvent.soundName);
					soundEvent.library = _library;
					
					_eventsDict.Add(soundEvent.name, soundEvent);
				}
			}
		}
	}
	
	public static AudioChannel GetAudioChannel(int id)
	{
		return SoundEvent.GetAudioChannel(id);
	}
	
	/// <summary>
	/// Returns the id the event gives back, or the id passed in when the controller or event is
	/// missing. For example, a StartMusic event returns a new id, which a StopMusic event needs
	/// later.
	/// </summary>
	public static int FireEvent(string eventName, int id = -1)
	{
		SoundController instance =  SoundController.instance;

		if( instance != null )
		{
			if( instance._eventsDict.ContainsKey(eventName) ) 
			{
				SoundEvent soundEvent = instance._eventsDict[eventName];
				id = soundEvent.FireEvent(id);
			}
			else
			{
				DebugUtils.LogWarning("Warning: Firing sound event that doesn't exist - " + eventName);	
			}
		}
		
		return id;
	}
	
	void Update()
	{
		// Runs every frame so SoundEvent can tidy its channel map between fires.
		SoundEvent.CleanUpChannels();
	}
	#endregion
	
	#region DEBUG functions
	#endregion
	
	#region Inspector script assigned variables
	#endregion
	
	#region Properties
	#endregion
	
	#region Private variable declarations
	private static int 					_soundIDCounter = 0;
	
	private Dictionary<string, SoundEvent>	_eventsDict = new Dictionary<string, SoundEvent>();
	
	[SerializeField]
	private SoundLibrary 					_library;
	
	[SerializeField]
	private SoundLibrary[]					_libraryCollection;
	#endregion
}
