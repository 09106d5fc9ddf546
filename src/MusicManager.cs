/*
 * Keeps the id of the current music event and routes every music command through
 * SoundController.FireEvent. New music is started with id -1, while fades and stops use the stored
 * id. Start methods stop existing music first and store the new id; stops store whatever FireEvent
 * returns.
 */
using UnityEngine;

public class MusicManager : SingletonBehaviour<MusicManager> {

	/// <summary>
	/// -1 means no music id is recorded.
	/// </summary>
	private int _musicId = -1;
	
	public void StartLevelMusic()
	{
		StopMusic();
		
		// No music starts when level details are missing or the music name is empty. Example: the
		// name "Factory" fires "Music_Factory_Start".
		if ( LevelMetadata.instance.currentLevelDetails != null )
		{
			string musicName = LevelMetadata.instance.currentLevelDetails.musicName;
			if ( musicName != string.Empty )
			{
				string startMusicEvent = "Music_" + musicName + "_Start";
				_musicId = SoundController.FireEvent( startMusicEvent, -1 );
			}
		}
	}
	
	public int StartMusic( string musicEvent )
	{
		StopMusic();
		
		_musicId = SoundController.FireEvent( musicEvent, -1 );
		return _musicId;
	}
	
	public void FadeMusicOnAlarm()
	{
		SoundController.FireEvent( "Music_Game_FadeOnAlarm", _musicId );
	}
	
	public void FadeMusic( string musicEvent )
	{
		SoundController.FireEvent( musicEvent, _musicId );
	}
	
	public void FadeMusicIntoMenu()
	{
		SoundController.FireEvent( "Music_Game_FadeIntoMenu", _musicId );
	}
	
	public void FadeMusicOutOfMenu()
	{
		// The alarm variant is used only when a level exists and its alarm is triggered.
		if ( !LevelManager.hasInstance || !LevelManager.instance.isAlarmTriggered )
		{
			SoundController.FireEvent( "Music_Game_FadeOutOfMenu", _musicId );
		}
		else
		{
			SoundController.FireEvent( "Music_Game_FadeOutOfMenu_Alarm", _musicId );
		}
	}
	
	/// <summary>
	/// Returns false and sends nothing when no id is recorded; otherwise it sends the stop event
	/// and keeps the id FireEvent returns.
	/// </summary>
	public bool StopMusic()
	{
		if ( _musicId != -1 )
		{
			_musicId = SoundController.FireEvent( "Music_MainMenu_Stop", _musicId );
			return true;
		}
		return false;
	}
	
	public void StopLevelMusic()
	{
		_musicId = SoundController.FireEvent( "Music_Stop", _musicId );		
	}
	
	public void StartMenuMusic()
	{
		StopMusic();
		
		_musicId = SoundController.FireEvent( "Music_MainMenu_Start", -1 );
	}
	
	public void StopMenuMusic()
	{
		_musicId = SoundController.FireEvent( "Music_MainMenu_Stop", _musicId );
	}
	
	public void StartBossMusic()
	{
		StopMusic();
		
		_musicId = SoundController.FireEvent( "Music_Boss_Start", -1 );
	}
	
	public void StartMiniBossMusic()
	{
		StopMusic();

		_musicId = SoundController.FireEvent( "Music_MiniBoss_Start", -1 );
	}
	
	public void StartBossEscapeMusic()
	{
		StopMusic();

		_musicId = SoundController.FireEvent( "Music_Boss_Escape_Start", -1 );
	}
	
	public void StartLevelEndMusic()
	{
		StopMusic();
		
		_musicId = SoundController.FireEvent( "Music_Level_End_Start", -1 );
	}
	
	/// <summary>
	/// Slow and fast stops share the same guard and return value as StopMusic.
	/// </summary>
	public bool StopMusicSlow()
	{
		if ( _musicId != -1 )
		{
			_musicId = SoundController.FireEvent( "Music_Stop_Slow", _musicId );
			return true;
		}
		return false;
	}
	
	public bool StopMusicFast()
	{
		if ( _musicId != -1 )
		{
			_musicId = SoundController.FireEvent( "Music_Stop_Fast", _musicId );
			return true;
		}
		return false;
	}
}
