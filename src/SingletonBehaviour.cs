using UnityEngine;

/// <summary>
/// A behaviour of which one instance is live at a time. The first to wake registers itself; a later
/// copy removes its game object, so callers compare this with instance after base.Awake to tell a
/// duplicate.
/// </summary>
public class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
{
	protected static T _instance;

	public static T instance
	{
		get { return _instance; }
	}

	public static bool hasInstance
	{
		get { return _instance != null; }
	}

	public virtual void Awake()
	{
		if (_instance == null)
		{
			_instance = (T)this;
		}
		else if (_instance != this)
		{
			Destroy(gameObject);
		}
	}

	public virtual void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}
}
