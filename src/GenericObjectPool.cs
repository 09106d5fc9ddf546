using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Copies of a prefab made up front and reused: Instantiate hands out a pooled copy, making one
/// more when all are out, and Destroy takes it back.
/// </summary>
public class GenericObjectPool<T> where T : Object
{
	protected readonly T _prefab;
	protected Transform _poolRoot;
	private readonly Stack<T> _pooled = new Stack<T>();
	private int _created;

	public GenericObjectPool(T prefab, int numPoolItems)
	{
		_prefab = prefab;
		for (int i = 0; i < numPoolItems; i++)
		{
			_pooled.Push(CreateItem(_created++));
		}
	}

	protected virtual T CreateItem(int index)
	{
		if (_poolRoot == null)
		{
			_poolRoot = new GameObject(_prefab.name + " pool").transform;
		}
		T item = (T)Object.Instantiate(_prefab);
		item.name = _prefab.name + " " + index;
		return item;
	}

	public virtual T Instantiate(Vector3 position, Quaternion rotation)
	{
		// Items destroyed with their scene are skipped.
		while (_pooled.Count > 0)
		{
			T item = _pooled.Pop();
			if (item != null)
			{
				return item;
			}
		}
		return CreateItem(_created++);
	}

	public virtual void Destroy(T item)
	{
		_pooled.Push(item);
	}
}
