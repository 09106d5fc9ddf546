using UnityEngine;

public static class GameObjectExtensions
{
	/// <summary>
	/// The first T on the object or up its parents, null when none has one.
	/// </summary>
	public static T GetComponentInParents<T>(this GameObject gameObject) where T : Component
	{
		for (Transform t = gameObject.transform; t != null; t = t.parent)
		{
			T component = t.GetComponent<T>();
			if (component != null)
			{
				return component;
			}
		}
		return null;
	}
}
