/*
 * Stores each bot's colours, name and skill (default 0.5) in one singleton asset.
 */
using System;
using UnityEngine;

[Serializable]
public class BotInfo
{
	public PlayerColours colours;
	public string name = "BOT";
	public float skill = 0.5f;
}

public class BotData : ScriptableObjectSingleton<BotData>
{
	public BotInfo[] bots;
}
