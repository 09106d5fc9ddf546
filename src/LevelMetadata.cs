/*
 * Holds campaign episodes, multiplayer maps, per-difficulty multipliers, default player colours
 * and customization saturation and brightness in one singleton asset, and looks levels up in it by
 * scene name. Each lookup walks episodes and their levels in order and returns the first match, so
 * when a scene name appears twice the earlier entry wins. currentLevelDetails resolves the loaded
 * scene, and currentEpisodeDetails then finds that entry's episode by reference. GetNextLevel
 * steps to the following entry within the same episode.
 */
using System;
using UnityEngine;

public class LevelMetadata : ScriptableObjectSingleton<LevelMetadata>
{
	[Serializable]
	public class DifficultyMultipliers
	{
		public float spawnsPerSpawnPoint = 1f;
		public float meleeDamage = 1f;
		public float rangedRateOfFire = 1f;
		public float aimTime = 1f;
		public float playerDamageReceivedMultiplier = 1f;
		public float playerDamageSelfMultiplier = 1f;
	}

	[Serializable]
	public class LevelDetails
	{
		public string sceneName;
		public string musicName;
		public string levelIntroDialog;
		public bool isCutscene;
		public NSDialogSystem.Character dialogCharacter = NSDialogSystem.Character.AI;
		public bool fullversionLevel = true;
	}
	
	[Serializable]
	public class MultiplayerLevelDetails : LevelDetails
	{
		public string nameTag = string.Empty;
		public Material mapImage;

		/// <summary>
		/// Translates nameTag through Language.Get on every read.
		/// </summary>
		public string displayName
		{
			get { return Language.Get(nameTag); }
		}
	}

	[Serializable]
	public class EpisodeDetails
	{
		public LevelDetails[] levels;
	}

	public DifficultyMultipliers easyDifficultyMultipliers;
	public DifficultyMultipliers hardDifficultyMultipliers;
	public DifficultyMultipliers nightmareDifficultyMultipliers;
	public EpisodeDetails[] episodes;
	public PlayerColours defaultPlayer1Colours;
	public PlayerColours defaultPlayer2Colours;
	public PlayerColours defaultPlayer3Colours;
	public PlayerColours defaultPlayer4Colours;
	public int defaultCustomizationPrimarySaturation;
	public int defaultCustomizationPrimaryBrightness;
	public int defaultCustomizationSecondarySaturation;
	public int defaultCustomizationSecondaryBrightness;
	public int defaultCustomizationIlluminationSaturation;
	public int defaultCustomizationIlluminationBrightness;
	public MultiplayerLevelDetails[] multiplayerMaps;
	public string titleScreenSceneName;
	public Shader dissolveShader;
	public Texture2D dissolveTexture;
	public float dissolveSpeed = 1f;

	/// <summary>
	/// Normal difficulty has no asset entry: each read builds a new instance whose multipliers are
	/// all 1.
	/// </summary>
	public DifficultyMultipliers normalDifficultyMultipliers
	{
		get { return new DifficultyMultipliers(); }
	}
	
	public LevelDetails currentLevelDetails
	{
		get { return GetCurrentLevel(Application.loadedLevelName); }
	}
	
	public EpisodeDetails currentEpisodeDetails
	{
		get 
		{
			int episodeIndex, levelIndex;
			GetLevelIndex(currentLevelDetails, out episodeIndex, out levelIndex);
			// A multiplayer map or an unknown scene leaves episodeIndex at -1, so this yields
			// null.
			return (episodeIndex >= 0 && episodeIndex < episodes.Length) ? episodes[episodeIndex] : null;
		}
	}
	
	/// <summary>
	/// Compares scene names ignoring case and checks campaign levels before multiplayer maps;
	/// returns null when nothing matches.
	/// </summary>
	public LevelDetails GetCurrentLevel(string sceneName)
	{
		foreach (EpisodeDetails episodeDetail in episodes)
		{
			foreach (LevelDetails level in episodeDetail.levels)
			{
				if (level.sceneName.ToUpper() == sceneName.ToUpper())
				{
					return level;
				}
			}
		}
		foreach (MultiplayerLevelDetails multiplayerDetail in multiplayerMaps)
		{
			if (multiplayerDetail.sceneName.ToUpper() == sceneName.ToUpper())
			{
				return multiplayerDetail;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Unlike GetCurrentLevel, this matches the scene name exactly, case included, and searches
	/// campaign episodes only; on no match both indices stay -1 and null is returned.
	/// </summary>
	public LevelDetails GetLevelIndex(string sceneName, out int episodeIndex, out int levelIndex)
	{
		episodeIndex = -1;
		levelIndex = -1;
		for (int i = 0; i < episodes.Length; i++)
		{
			for (int j = 0; j < episodes[i].levels.Length; j++)
			{
				if (episodes[i].levels[j].sceneName == sceneName)
				{
					episodeIndex = i;
					levelIndex = j;
					return episodes[i].levels[j];
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Matches by reference, so only an entry taken from this asset is found; for any other object
	/// both indices stay -1.
	/// </summary>
	public void GetLevelIndex(LevelDetails level, out int episodeIndex, out int levelIndex)
	{
		episodeIndex = -1;
		levelIndex = -1;
		for (int i = 0; i < episodes.Length; i++)
		{
			for (int j = 0; j < episodes[i].levels.Length; j++)
			{
				if (episodes[i].levels[j] == level)
				{
					episodeIndex = i;
					levelIndex = j;
					return;
				}
			}
		}
	}
	
	/// <summary>
	/// For example, the third level of a three-level episode gives levelIndex 2; 3 is not below 3,
	/// so the result is null, and the walk never crosses into the next episode.
	/// </summary>
	public LevelDetails GetNextLevel(LevelDetails level)
	{
		int episodeIndex, levelIndex;
		GetLevelIndex(level, out episodeIndex, out levelIndex);
		return (episodeIndex != -1 && levelIndex != -1 && levelIndex + 1 < episodes[episodeIndex].levels.Length) ? episodes[episodeIndex].levels[levelIndex + 1] : null;
	}
	
	/// <summary>
	/// Exact, case-sensitive match over multiplayer maps only; null when absent.
	/// </summary>
	public MultiplayerLevelDetails GetMultiplayerDetails(string sceneName)
	{
		foreach (MultiplayerLevelDetails multiplayerDetail in multiplayerMaps)
		{
			if (multiplayerDetail.sceneName == sceneName)
			{
				return multiplayerDetail;
			}
		}
		return null;
	}
}
