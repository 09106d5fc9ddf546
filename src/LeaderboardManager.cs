/*
 * This class will be used to start a high-score request to SocialNetworkManager
 *
 */

using UnityEngine;
using System.Xml.Serialization;


/// <summary>
/// Keeps a single entry, and SetScore only ever writes entries[0].
/// </summary>
public class LeaderboardManager : SingletonBehaviour<LeaderboardManager>
{
	// This class holds a name and score pair
	[SerializeField]
	public class LeaderboardEntry {
		public string 	id = string.Empty;
		public long 	score;
	}
				
	// This class holds the data for several player scores
	[SerializeField]
	public class LeaderboardStore {
		public LeaderboardEntry[] entries = new LeaderboardEntry[0];
	}

	// use the class references, start off as default values
	LeaderboardStore 					_store = new LeaderboardStore();

	void Start () {

		_store.entries = new LeaderboardEntry[1];
		_store.entries[0] = new LeaderboardEntry();
		_store.entries[0].id = "TotalScores";	// MUST be == to the GameCenter defined variable name
		_store.entries[0].score = 1;

		// A saved score replaces the default of 1 and is reported at once, possibly before
		// authentication has finished. SetScore writes "TotalScores" as the id whatever id was
		// saved.
		LeaderboardStore leaderboardStore = Framework.SaveSystem.LoadGameData<LeaderboardStore>(SaveDataType.LEADERBOARD);

		if (leaderboardStore != null ) {
			DebugUtils.Log ("Loaded Score >> lStore.entries[0].score: " + leaderboardStore.entries[0].score);	// Show it's pulling the score correctly
			DebugUtils.Log ("Score in _store,  PRIOR to 'overwrite' : " + _store.entries[0].score);

			// Store "Total Scores" (Default or Game Center Input) 
			SetScore("TotalScores", leaderboardStore.entries[0].score, bypassReporting:false);
			DebugUtils.Log ("Score in _store,  AFTER the 'overwrite': " + _store.entries[0].score );
		} else {
			DebugUtils.Log ("No leaderboard entry saved");
		}
		// Runs in both branches, so a first run stores the default entry.
		Save();	// SAVES _store

	}

	// Save the Store data to the SaveSystem
	private void Save() {
		Framework.SaveSystem.SaveGameData<LeaderboardStore>(SaveDataType.LEADERBOARD, _store);
	}

	// Manually set the score in the machine
	void SetScore(string id, long leaderboardValue,  bool bypassReporting = false )
	{
		// Only the first entry is written, so any extra entries would never change.
		_store.entries[0].id = id;					// MUST be == to the GameCenter defined variable name
		_store.entries[0].score = leaderboardValue;

		if(!bypassReporting)
		{
			ReportScore(_store.entries[0].id , _store.entries[0].score);
		}
	}

	// Get the score from Leaderboard using the SocialNetworkManager.instance 
	public void LoadScoreFromLeaderboard(string leaderboardId, long score)
	{
		SocialNetworkManager.instance.LoadScores(leaderboardId);
	}

	// Report the new score to the Leaderboard using the SocialNetworkManager.instance
	public void ReportScore(string leaderboardId, long score)
	{
		SocialNetworkManager.instance.ReportScore(leaderboardId, score);
	}
	
	/// <summary>
	/// Pushes the stored scores. Called after a successful leaderboard authentication.
	/// </summary>
	public void ReportAllScores()
	{
		if (LeaderboardManager._instance == false)
		{
			// Reporting too early, results in a crash
			return;
		}

		foreach(LeaderboardEntry entry in _store.entries)
		{
			DebugUtils.Log ("Reporting to leaderboard: " + entry.id + "  with score: " + entry.score);
			SocialNetworkManager.instance.ReportScore(entry.id, entry.score);
		}
	}
}
