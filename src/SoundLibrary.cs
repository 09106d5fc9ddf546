using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Named sound banks. A merged library holds the banks of several libraries, so one lookup covers
/// them all, and a library merged in can be taken out again.
/// </summary>
public class SoundLibrary : MonoBehaviour
{
	#region public functions
	/// <summary>
	/// Adds the banks of each library. A bank whose name is already held replaces the older one, so
	/// the library merged last wins.
	/// </summary>
	public void MergeLibraries(SoundLibrary[] libraries)
	{
		foreach(SoundLibrary library in libraries)
		{
			if(library == null || library == this)
			{
				continue;
			}
			
			foreach(SoundBank bank in library._soundBanks)
			{
				_soundBanks.RemoveAll(held => held.name == bank.name);
				_soundBanks.Add(bank);
			}
		}
	}
	
	/// <summary>
	/// Takes out the banks that came from the library.
	/// </summary>
	public void RemoveLibrary(SoundLibrary library)
	{
		if(library == null || library == this)
		{
			return;
		}
		
		foreach(SoundBank bank in library._soundBanks)
		{
			_soundBanks.Remove(bank);
		}
	}
	
	/// <summary>
	/// A bank hands out its clips in turn. An empty name gives null. A name no bank holds gives a
	/// blank placeholder clip of one second (the game's art is not here), made once per name.
	/// </summary>
	public AudioClip GetSoundFromLibrary(string soundName)
	{
		if(string.IsNullOrEmpty(soundName))
		{
			return null;
		}
		
		foreach(SoundBank bank in _soundBanks)
		{
			if(bank.name == soundName)
			{
				return bank.GetRandomClip();
			}
		}
		
		AudioClip placeholder;
		if(!_placeholders.TryGetValue(soundName, out placeholder))
		{
			DebugUtils.LogWarning("Sound not in the library, using a blank placeholder: " + soundName);
			placeholder = AudioClip.Create(soundName, 44100, 1, 44100, false, false);
			_placeholders[soundName] = placeholder;
		}
		
		return placeholder;
	}
	#endregion
	
	#region Private variable declarations
	[SerializeField]
	private List<SoundBank> _soundBanks = new List<SoundBank>();
	
	private Dictionary<string, AudioClip> _placeholders = new Dictionary<string, AudioClip>();
	#endregion
}
