using UnityEngine;

/// <summary>
/// Game time: the engine's frame time with the game's own scale on top, for slow motion that
/// reaches gameplay and not menus.
/// </summary>
public static class GameTime
{
	private static float _timeScale = 1f;

	public static float timeScale
	{
		get { return _timeScale; }
		set { _timeScale = Mathf.Max(0f, value); }
	}

	public static float deltaTime
	{
		get { return Time.deltaTime * _timeScale; }
	}
}
