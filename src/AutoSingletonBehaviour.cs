using UnityEngine;

/// <summary>
/// A singleton behaviour that makes itself when first asked for: reading instance with none live
/// creates a game object holding T, kept across level loads.
/// </summary>
public class AutoSingletonBehaviour<T> : SingletonBehaviour<T> where T : AutoSingletonBehaviour<T>
{
	public static new T instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject(typeof(T).Name);
				DontDestroyOnLoad(go);
				// Awake registers the new component as the instance.
				go.AddComponent<T>();
			}
			return _instance;
		}
	}
}
