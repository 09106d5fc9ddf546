/*
 * Keeps single-player and co-op saves in parallel slot arrays and keeps per-player global
 * settings, mapping each slot to a numbered storage slot of Framework.SaveSystem. Start must load
 * the slots before anything reads currentSave. It then restores the last single-player slot from
 * PlayerPrefs, loads and rewrites the global data, and selects a single-player slot when the
 * stored one is unusable. Every read goes through IsSaveValid, so an invalid stored game looks the
 * same as an empty slot. Save builds a fresh SaveGame from the live players and writes it to the
 * selected slot for the session's mode, both in memory and in storage.
 */
using UnityEngine;

public class SaveGameManager : SingletonBehaviour<SaveGameManager>
{
	/// <summary>
	/// Storage layout: the global data sits in slot 59, and game slots start at 60.
	/// </summary>
	private const int internalSaveSlot = 60;
	private const int globalSaveSlot = 59;

	private SaveGame[] _saveSlots;
	private SaveGame[] _multiplayerSaveSlots;

	[SerializeField] private int _numSaveSlots = 3;

	private int _currentSingleplayerSlot = -1;
	private int _currentMultiplayerSlot  = -1;

	/// <summary>
	/// Only entry 0 is loaded and saved; entries 1–3 are recreated with defaults on every load.
	/// </summary>
	public GlobalSaveData[] globalSaveData = new GlobalSaveData[4];

	public SaveGame currentSave
	{
		get
		{
			// Only Coop uses the co-op slots; every other mode, and a missing GameSession, reads
			// the single-player slot.
			if (GameSession.hasInstance && GameSession.instance.gameMode == GameSession.GameMode.Coop)
				return currentMultiplayerSave;
			else
				return currentSingleplayerSave;
		}
	}
	
	public SaveGame currentSingleplayerSave
	{
		get { return GetSingleplayerSaveGame(_currentSingleplayerSlot); }
	}

	public SaveGame currentMultiplayerSave
	{
		get { return GetMultiplayerSaveGame(_currentMultiplayerSlot); }
	}

	public string PlayerName
	{
		get
		{
			// An empty stored name reads back as "Player"; the setter writes only while
			// UsingEditableName, which is always true here.
			if (globalSaveData[0].playerName != string.Empty)
				return globalSaveData[0].playerName;
			else
				return "Player";
		}
		set
		{
			if (UsingEditableName)
				globalSaveData[0].playerName = value;
		}
	}

	public bool UsingEditableName { get { return true; } }
	
	void Start()
	{
		LoadSlots();
		
		// Only the single-player choice persists across runs; -1 means nothing was stored.
		_currentSingleplayerSlot = PlayerPrefs.GetInt("CURRENT_SAVE_SLOT", -1);

		LoadGlobal();
		
		if (currentSave == null)
		{
			// We have no selected save, so select the first valid one

			int firstValid = 0;
			
			for (int i = 0; i < _numSaveSlots; i++)
			{
				if (GetSingleplayerSaveGame(i) != null)
				{
					firstValid = i;
					break;
				}
			}
			
			// If no slot holds a valid save, slot 0 is still selected.
			SelectSlot(false, firstValid);
		}
	}

	public void LoadSlots()
	{
		_saveSlots = new SaveGame[_numSaveSlots];
		_multiplayerSaveSlots = new SaveGame[_numSaveSlots];

		for (int i = 0; i < _numSaveSlots; i++)
		{
			// Each slot is read only if storage reports it used; anything else stays null.
			if (Framework.SaveSystem.SaveSlotUsed(GetSaveSlotIndex(false, i)))
				_saveSlots[i] = Framework.SaveSystem.LoadGameData<SaveGame>(GetSaveSlotIndex(false, i));
			else
				_saveSlots[i] = null;
				
			if (_saveSlots[i] != null)
				DebugUtils.Log("Single player save slot " + i + " valid? " + IsSaveValid(_saveSlots[i], 1));
			else
				DebugUtils.Log("Single player save slot " + i + " is empty");

			if (Framework.SaveSystem.SaveSlotUsed(GetSaveSlotIndex(true, i)))
				_multiplayerSaveSlots[i] = Framework.SaveSystem.LoadGameData<SaveGame>(GetSaveSlotIndex(true, i));
			else
				_multiplayerSaveSlots[i] = null;
		}
	}
	
	public void LoadGlobal()
	{
		// A first run creates defaults and turns ads on when the build uses ads; the result is
		// written back immediately.
		if (Framework.SaveSystem.SaveSlotUsed(globalSaveSlot))
		{
			globalSaveData[0] = Framework.SaveSystem.LoadGameData<GlobalSaveData>(globalSaveSlot);
		}
		else
		{
			globalSaveData[0] = new GlobalSaveData();
			
			if (BuildPrefs.GetBool("isUsingAds", false))
			{
				globalSaveData[0].shouldShowAds = true;
			}
		}

		Debug.Log("Should show ads: " + globalSaveData[0].shouldShowAds);
		globalSaveData[1] = new GlobalSaveData();
		globalSaveData[2] = new GlobalSaveData();
		globalSaveData[3] = new GlobalSaveData();

		SaveGlobalData();
	}

	/// <summary>
	/// A slot counts only if it names a level and each of the first numRequiredPlayers entries
	/// exists with health above 0 and at most 100 and at least four inventory entries; null yields
	/// false.
	/// </summary>
	private bool IsSaveValid(SaveGame saveGame, int numRequiredPlayers)
	{
		if (saveGame == null)
			return false;
			
		if (saveGame.currentLevel == null || saveGame.currentLevel == string.Empty) // Level that doesn't exist
			return false;
			
		if (saveGame.players == null || saveGame.players.Length < numRequiredPlayers) // No save details for the players
			return false;
			
		for (int i = 0; i < numRequiredPlayers; i++)
		{
			// Basic validity checks for the player's save
			
			if (saveGame.players[i] == null)
				return false;
				
			if (saveGame.players[i].playerHealth <= 0.0f || saveGame.players[i].playerHealth > 100.0f) // Dead, and you should not be able to dead if you construct a save
				return false;
			
			if (saveGame.players[i].inventoryDetails == null || saveGame.players[i].inventoryDetails.Length < 4) // Inventory incomplete
				return false;
		}
		
		return true;
	}

	public SaveGame GetSingleplayerSaveGame(int slotIndex)
	{
		if (slotIndex >= 0 && slotIndex < _numSaveSlots && IsSaveValid(_saveSlots[slotIndex], 1))
			return _saveSlots[slotIndex];
		else
			return null;
	}

	public SaveGame GetMultiplayerSaveGame(int slotIndex)
	{
		if (slotIndex >= 0 && slotIndex < _numSaveSlots && IsSaveValid(_multiplayerSaveSlots[slotIndex], 2))
			return _multiplayerSaveSlots[slotIndex];
		else
			return null;
	}

	public void SelectSlot(bool isCoop, int slotIndex)
	{
		// Out-of-range indices are ignored, and only the single-player choice is written to
		// PlayerPrefs.
		if (slotIndex >= 0 && slotIndex < _numSaveSlots)
		{
			if (isCoop)
				_currentMultiplayerSlot = slotIndex;
			else
			{
				_currentSingleplayerSlot = slotIndex;

				PlayerPrefs.SetInt("CURRENT_SAVE_SLOT", _currentSingleplayerSlot);
			}
		}
	}

	public void Clear(bool isCoop, int slotIndex)
	{
		if (isCoop)
			_multiplayerSaveSlots[slotIndex] = null;
		else
			_saveSlots[slotIndex] = null;
			
		Framework.SaveSystem.ClearGameData(GetSaveSlotIndex(isCoop, slotIndex));
	}

	private int GetSaveSlotIndex(bool isCoop, int slotIndex)
	{
		// With three slots, single-player slots 0–2 map to 60–62 and co-op slot 1 maps to 60 + 3 +
		// 1 = 64; an out-of-range index gives -1.
		if (slotIndex >= 0 && slotIndex < _numSaveSlots)
		{
			int coopOffset = isCoop ? _numSaveSlots : 0;
			return internalSaveSlot + coopOffset + slotIndex;
		}
		else
			return -1;
	}
	
	public void SaveCurrentSlot()
	{
		// Picks the co-op or single-player slot to match currentSave, which this writes.
		int currentSlot = GameSession.instance.gameMode == GameSession.GameMode.Coop ? _currentMultiplayerSlot : _currentSingleplayerSlot;
		
		Framework.SaveSystem.SaveGameData(GetSaveSlotIndex(GameSession.instance.gameMode == GameSession.GameMode.Coop, currentSlot), currentSave);
	}

	public void SaveGlobalData()
	{
		Framework.SaveSystem.SaveGameData(globalSaveSlot, globalSaveData[0]);
	}
	
	public void Save(LevelMetadata.LevelDetails level)
	{
		if (level == null)
		{
			DebugUtils.LogError("Level or player not valid, cannot save");
			return;
		}
		
		// Saving needs a selected slot for the current mode; otherwise an error is logged and
		// nothing is written.
		int saveSlotIndex = GameSession.instance.gameMode == GameSession.GameMode.Coop ? _currentMultiplayerSlot : _currentSingleplayerSlot;
		
		if (saveSlotIndex >= 0 && saveSlotIndex < _numSaveSlots)
		{
			SaveGame newSaveGame = new SaveGame();
			
			newSaveGame.difficulty = GameSession.instance.difficulty;
			newSaveGame.currentLevel = level.sceneName;
			
			newSaveGame.players         = new SaveGame.PlayerSave[2];
			
			// Only the first numLocalPlayers entries are filled; a missing local player leaves an
			// empty entry, which IsSaveValid later rejects for its zero health.
			for (int i = 0; i < GameSession.instance.numLocalPlayers; i++)
			{
				newSaveGame.players[i] = new SaveGame.PlayerSave();
				
				Player player = PlayerManager.instance.GetLocalPlayer(i);

				if (player != null)
				{
					player.PopulateSaveData(newSaveGame.players[i]);
				}
			}
			
			if (GameSession.instance.gameMode == GameSession.GameMode.Coop)
			{
				_multiplayerSaveSlots[_currentMultiplayerSlot] = newSaveGame;
				
				Framework.SaveSystem.SaveGameData(GetSaveSlotIndex(true, _currentMultiplayerSlot), newSaveGame);
			}
			else
			{
				_saveSlots[_currentSingleplayerSlot] = newSaveGame;
				
				Framework.SaveSystem.SaveGameData(GetSaveSlotIndex(false, _currentSingleplayerSlot), newSaveGame);
			}
		}
		else
			DebugUtils.LogError("No save slot was selected");
	}

	public bool IsSaveSlotSelected(bool isCoop)
	{
		// A slot is selected when its value is not -1.
		if (isCoop)
			return _currentMultiplayerSlot != -1;
		else
			return _currentSingleplayerSlot != -1;
	}
}
