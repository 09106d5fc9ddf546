using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SoundBank 
{
	public string 				name;
	public AudioClip[]			_sounds;
	
	private List<AudioClip> _soundsList = new List<AudioClip>();
	
	/// <summary>
	/// Copies the clips in array order, so GetRandomClip hands out every clip once before
	/// repeating.
	/// </summary>
	private void FillList() {
		foreach(AudioClip clip in _sounds) 
		{
			_soundsList.Add(clip);
		}
	}
	
	/// <summary>
	/// Returns null when _sounds is empty.
	/// </summary>
	public AudioClip GetRandomClip() 
	{
		if(_soundsList.Count == 0) {
			FillList();
		}
		
		if(_soundsList.Count > 0) 
		{
			AudioClip newClip = _soundsList[0];
			_soundsList.RemoveAt(0);
			
			return newClip;
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns null for an index at or past the end.
	/// </summary>
	public AudioClip GetClip(int index)
	{
		if(index < _sounds.Length)
		{
			return _sounds[index];
		}
		
		return null;
	}
}
