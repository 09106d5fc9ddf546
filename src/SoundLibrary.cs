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
	/// Adds the banks of each library. Lookups search the banks merged last first, so a bank of a
	/// name already held hides the older one until its library is taken out again.
	/// </summary>
	public void MergeLibraries(SoundLibrary[] libraries)
	{
		foreach(SoundLibrary library in libraries)
		{
			if(library != null && library != this)
			{
				_soundBanks.AddRange(library._soundBanks);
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
	/// A bank hands out its clips in turn. An empty name, or one that no bank holds, gives null.
	/// </summary>
	public AudioClip GetSoundFromLibrary(string soundName)
	{
		if(string.IsNullOrEmpty(soundName))
		{
			return null;
		}
		
		for(int i = _soundBanks.Count - 1; i >= 0; i--)
		{
			if(_soundBanks[i].name == soundName)
			{
				return _soundBanks[i].GetRandomClip();
			}
		}
		
		return null;
	}
	#endregion
	
	#region Private variable declarations
	[SerializeField]
	private List<SoundBank> _soundBanks = new List<SoundBank>();
	#endregion
}
