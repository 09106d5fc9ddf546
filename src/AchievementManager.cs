/*
 * Tracks local achievement progress and keeps it in step with the social platform. Start builds
 * one AchievementProgress per child of the root node in the Achievements XML resource and overlays
 * progress restored from the save system. It then saves and asks SocialNetworkManager for platform
 * progress. That callback raises each entry to the larger of the local and platform values, saves
 * again and marks the manager initialized; until then nothing is reported. Setters and
 * incrementers find entries by id, fire onAchievementUnlocked when an entry first reaches its
 * target, and report and save unless told to bypass.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Runtime.Serialization;

public class AchievementManager : SingletonBehaviour<AchievementManager>
{
	/// <summary>
	/// The key strings written in GetObjectData must match the ones read by the protected
	/// constructor, or saved progress will not load back.
	/// </summary>
	[Serializable]
	public class AchievementProgress : ISerializable {
		public int 		progressValue;
		public int 		targetAmount;
		public string 	id = string.Empty;

		public AchievementProgress()
		{

		}

		protected AchievementProgress(SerializationInfo info, StreamingContext context)
		{
			id = (string) info.GetValue("id", typeof(string));
			progressValue = (int) info.GetValue("progressValue", typeof(int));
			targetAmount = (int) info.GetValue("targetAmount", typeof(int));
		}

		#region ISerializable implementation
		public void GetObjectData (SerializationInfo info, StreamingContext context)
		{
			if (info == null) {
				throw new System.ArgumentNullException("info");
			}
			info.AddValue("id", id, typeof(string));
			info.AddValue("progressValue", progressValue, typeof(int));
			info.AddValue("targetAmount", targetAmount, typeof(int));
		}
		#endregion
	}
	
	/// <summary>
	/// Holds the whole achievement list as the single object written to and read from the save
	/// system under SaveDataType.ACHIEVEMENTS.
	/// </summary>
	[Serializable]
	public class AchievementStore : ISerializable {
		public AchievementProgress[] 	achievements = new AchievementProgress[0];
		
		public AchievementStore()
		{}
		
		protected AchievementStore(SerializationInfo info, StreamingContext context)
		{
			achievements = (AchievementProgress[]) info.GetValue("achievements", typeof(AchievementProgress[]));	
		}
		
		#region ISerializable implementation
		public void GetObjectData (SerializationInfo info, StreamingContext context)
		{
			if (info == null) {
				throw new System.ArgumentNullException("info");
			}
			info.AddValue("achievements", achievements, typeof(AchievementProgress[]));
		}
		#endregion
	}

	AchievementStore 					_store = new AchievementStore();
	/// <summary>
	/// Set only in CompareAchievementsProgress; while it is false, Report and ReportProgressOnAll
	/// send nothing to the platform.
	/// </summary>
	bool 								_initialized = false;
	
	// Use this for initialization
	void Start () {
		
		// load Achievement definitions from XML
		TextAsset data = Resources.Load("Achievements", typeof(TextAsset)) as TextAsset;
		
		// Without the resource the store stays empty and no platform fetch is started.
		if(data == null)
		{
			DebugUtils.LogError("Unable to find Achievements.xml in the Resources folder");
			return;	
		}
		
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(data.text);
		
		// store root node for achievements
		_store.achievements = new AchievementProgress[doc.LastChild.ChildNodes.Count];
		
		var index = 0;
		// Each child of the document's last node needs an id and a target attribute; target goes
		// through int.Parse, so a non-integer value throws, and progressValue starts at 0.
		for(index = 0; index < doc.LastChild.ChildNodes.Count; index ++ )
		{
			_store.achievements[index] = new AchievementProgress();
			_store.achievements[index].id = doc.LastChild.ChildNodes[index].Attributes["id"].Value;
			_store.achievements[index].targetAmount = int.Parse(doc.LastChild.ChildNodes[index].Attributes["target"].Value);
		}

		AchievementStore achievementStore = Framework.SaveSystem.LoadGameData<AchievementStore>(SaveDataType.ACHIEVEMENTS);

		if( achievementStore != null )
		{
			DebugUtils.Log("Achievement progress exists. Loading progress from storage into memory!");
			// Restored entries are matched by id into the array just built, so targets always come
			// from the XML, and a saved id absent from the XML only logs an error. Reporting is
			// bypassed, but onAchievementUnlocked still fires for a restored entry with a target
			// above 0 that meets it, since every entry starts at 0.
			foreach(AchievementProgress prog in achievementStore.achievements)
			{
				SetProgressForAchievement(prog.id, prog.progressValue, bypassReporting:true);
			}
		} else {

			DebugUtils.Log("No achievement progress saved");
		}
		
		Save();
		
		// The fetch is asynchronous; CompareAchievementsProgress runs when it returns.
		SocialNetworkManager.instance.GetAchievementsProgress(CompareAchievementsProgress);
	}

	void CompareAchievementsProgress(UnityEngine.SocialPlatforms.IAchievement[] achievementsList)
	{
		foreach ( UnityEngine.SocialPlatforms.IAchievement achievement in achievementsList )
		{
			// percentCompleted runs from 0 to 100: 33 with a target of 10 gives 0.33 × 10 = 3.3,
			// rounded to 3, and local progress is kept if it is already higher.
			SetMaximumProgressForAchievement( achievement.id, (float)achievement.percentCompleted / 100f );
		}

		Save();

		_initialized = true;
		ReportProgressOnAll ();
	}
	
	/// <summary>
	/// Clears the platform side, which SocialNetworkManager does only when useGameCenter is set. It
	/// then zeros each local entry without per-entry reports, saves once, and reports 0% for all
	/// entries if initialized.
	/// </summary>
	public void ResetAllAchievements()
	{
		SocialNetworkManager.instance.ResetAchievements();
		
		foreach(AchievementProgress prog in _store.achievements)
		{
			SetProgressForAchievement(prog.id, 0, bypassReporting:true);	
		}
		
		Save();
		ReportProgressOnAll();
	}


	// Reset All locked acheivements back to Zero.
	public void ResetAllAchievementsManually()
	{
		DebugUtils.Log ("ResetAllAchievemntsManually: from achievement manager - Game Center");
		ResetAllAchievements (); // Handles Game Center, new default behavior

		DebugUtils.Log ("ResetAllAchievemntsManually: from achievement manager - Local Storage");

		// Writes 0 straight into each entry, which skips the unlock check in
		// SetProgressForAchievement.
		for (int i = 0; i < _store.achievements.Length; i++) {
			_store.achievements [i].progressValue = 0;	// Reset local storage back to 0
		}

		DebugUtils.Log ("ResetAllAchievemntsManually: Saving local storage \"_store\"");
		Save ();	// Need to save the local storage changes AFTER doing the for loop
	}


	public void Save()
	{	
		Framework.SaveSystem.SaveGameData<AchievementStore>(SaveDataType.ACHIEVEMENTS, _store);       
	}

	/// <summary>
	/// Only the first entry with a matching id changes, and progress never goes down here; an
	/// unknown id does nothing and logs nothing.
	/// </summary>
	public void SetMaximumProgressForAchievement( string id, float progressPercentage )
	{
		for( int i = 0; i < _store.achievements.Length; i ++ )
		{
			AchievementProgress progEntry = _store.achievements[i];
			
			if(progEntry.id == id)
			{	
				progEntry.progressValue = Mathf.Max( progEntry.progressValue, Mathf.RoundToInt(progressPercentage * (float)progEntry.targetAmount) );
				return;
			}
		}
	}

	public void ReportProgressOnAll()
	{
		if(!_initialized)
		{
			DebugUtils.Log("Not initialized -> Cannot report progress on all achievements");
			return;	
		}
		
		// SET THE ACHIEVEMENT PROGRESS WE HAVE IN MEMORY
		foreach(AchievementProgress prog in _store.achievements)
		{
			if(prog != null)
			{
				// Progress is divided by target and clamped to 0–1 before scaling, so 3 of 4
				// reports 75 and 6 of 4 reports 100.
				var percent = Mathf.Clamp01( (float) prog.progressValue / (float) prog.targetAmount );
		
				// SocialNetworkManager needs this number as 0 - 100
				percent *= 100.0f;

				SocialNetworkManager.instance.ReportAchievement( prog.id, percent );
			}
		}
	}
	
	/// <summary>
	/// Unknown ids are ignored silently, and Report itself does nothing before initialization.
	/// </summary>
	public void ReportProgressOn(string id)
	{
		for( int i = 0; i < _store.achievements.Length; i ++ )
		{
			if(_store.achievements[i].id == id)
			{
				Report( _store.achievements[i] );	
				return;
			}
		}	
	}
	
	/// <summary>
	/// The value is stored as given, with no clamping, so it may exceed targetAmount. The unlock
	/// callback fires only on the move from below target to at or above it, so setting an already
	/// completed entry does not fire it again.
	/// </summary>
	public void SetProgressForAchievement( string id, int progressValue, bool bypassReporting = false )
	{
		for( int i = 0; i < _store.achievements.Length; i ++ )
		{
			if(_store.achievements[i].id == id)
			{
				var prog = _store.achievements[i];
				var wasCompletedBeforeChange = prog.progressValue >= prog.targetAmount;
				
				prog.progressValue = progressValue;
				
				var isCompletedAfterChange = prog.progressValue >= prog.targetAmount;

				if(!wasCompletedBeforeChange && isCompletedAfterChange)
				{
					// Got achievement
					if( onAchievementUnlocked != null)
					{
						onAchievementUnlocked(prog.id);	
					}
				}
				
				// bypassReporting skips both the platform report and the save, so callers batching
				// changes must call Save themselves.
				if(!bypassReporting)
				{
					Report( _store.achievements[i] );
					Save ();
				}
				
				return;
			}
		}
		
		DebugUtils.LogError("Trying to set progress for achievement that doesn't exist: " + id);
	}
	
	// PRIVATE: Actually report progress.
	private void Report( AchievementProgress prog )
	{
		if(_initialized)
		{
			var percent = Mathf.Clamp01( (float) prog.progressValue / (float) prog.targetAmount );
			
			// SocialNetworkManager needs this number as 0 - 100
			percent *= 100.0f;
			SocialNetworkManager.instance.ReportAchievement(prog.id, percent);
		}
	}
	
	public void IncrementProgressForAchievement( string id, int incValue = 1, bool bypassReporting = false )
	{
		
		for( int i = 0; i < _store.achievements.Length; i ++ )
		{
			if(_store.achievements[i].id == id)
			{
				var prog = _store.achievements[i];
				var wasCompletedBeforeChange = prog.progressValue >= prog.targetAmount;
				
				// Clamped to 0..targetAmount: progress 4, target 5 and increment 3 give Clamp(7,
				// 0, 5) = 5, which reaches the target and fires onAchievementUnlocked.
				prog.progressValue = Mathf.Clamp( prog.progressValue + incValue , 0, prog.targetAmount );
				
				var isCompletedAfterChange = prog.progressValue >= prog.targetAmount;
				
				if(!wasCompletedBeforeChange && isCompletedAfterChange)
				{
					// Got achievement
					if( onAchievementUnlocked != null)
					{
						onAchievementUnlocked(prog.id);	
					}
				}
				
				if(!bypassReporting)
				{
					Report( prog );
					Save ();
				}
				
				return;
			}
		}
		
		DebugUtils.LogError("Trying to increment progress for achievement that doesn't exist: " + id);
	}
	
	/// <summary>
	/// Returns the live store object itself, so edits made through it skip unlock checks and
	/// saving.
	/// </summary>
	public AchievementStore achievementStore 
	{ 
		get { return _store; } 
	}
	
	/// <summary>
	/// Invoked with the id each time an entry first reaches its target; a null value means no
	/// listener.
	/// </summary>
	public Action<string> onAchievementUnlocked;
}
