/*
 * Serializable shapes for stored data. SaveGame holds one campaign save: the level's scene name,
 * the difficulty, and per-player health, current weapon and inventory entries. GlobalSaveData
 * holds settings for one player, such as volumes, brightness, controls, customization hues and the
 * ads flag.
 */
using System;
using UnityEngine;

[Serializable]
public class SaveGame
{
	[Serializable]
	public class InventorySave
	{
		public bool available;
		public int ammoCount;
	}

	[Serializable]
	public class PlayerSave
	{
		public SaveGame.InventorySave[] inventoryDetails;
		public int currentWeaponIndex;
		public float playerHealth;
	}

	/// <summary>
	/// Two entries, enough for co-op; SaveGameManager requires one or two of them to be valid.
	/// </summary>
	public SaveGame.PlayerSave[] players = new SaveGame.PlayerSave[2];
	public string currentLevel = string.Empty;
	public GameSession.Difficulty difficulty = GameSession.Difficulty.Medium;
}

[Serializable]
public class GlobalSaveData
{
	public string playerName = string.Empty;
	public float musicVolume = 1f;
	public float soundVolume = 1f;
	public float brightness = 1.4f;
	public int quality = 1;
	public Vector2 fireButtonOffset = Vector2.zero;
	public Vector2 moveStickOffset = Vector2.zero;
	public bool boughtFullGameOnOUYA;
	public bool useStaticMoveStick;
	public int lookSensitivity = 30;
	public bool autoAim = true;
	public bool invertAim;
	public bool lookSpring;
	public GamepadConfiguration gamepadConfiguration;
	/// <summary>
	/// Hues in the 0–255 range, matching PlayerColours.CreateFromHues.
	/// </summary>
	public int primaryColourHue;
	public int secondaryColourHue;
	public int illuminationColourHue;
	public bool shouldShowAds;
}
