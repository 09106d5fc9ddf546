using UnityEngine;

/// <summary>
/// A settings asset of which the game has one, loaded from Resources by the class name on first
/// use.
/// </summary>
public class ScriptableObjectSingleton<T> : ScriptableObject where T : ScriptableObjectSingleton<T>
{
	private static T _instance;

	public static T instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = Resources.Load<T>(typeof(T).Name);
				if (_instance == null)
				{
					// A missing asset is a build fault; the defaults keep the game running.
					DebugUtils.LogError("No " + typeof(T).Name + " asset in Resources, using defaults");
					_instance = CreateInstance<T>();
				}
			}
			return _instance;
		}
	}
}
