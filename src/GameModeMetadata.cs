/*
 * Singleton asset listing each multiplayer mode with its display name, name tag and icon material.
 */
using System;
using UnityEngine;

public class GameModeMetadata : ScriptableObjectSingleton<GameModeMetadata>
{
	[Serializable]
	public class GameModeDetails
	{
		public string name;
		public GameSession.MultiplayerMode mode;
		public string nameTag;
		public Material iconImage;
	}
	
	public GameModeDetails[] gameModes;
}
