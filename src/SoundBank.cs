using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SoundBank 
{
	public string 				name;
	public AudioClip[]			_sounds;
	
	private List<AudioClip> _soundsList = new List<AudioClip>();
	
	/// <summary>
	/// Copies the clips in array order; GetRandomClip draws them from the list at random, so it
	/// hands out every clip once before repeating.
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
			int index = Random.Range(0, _soundsList.Count);
			AudioClip newClip = _soundsList[index];
			_soundsList.RemoveAt(index);
			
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
